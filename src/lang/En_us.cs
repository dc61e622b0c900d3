using System.Collections.Generic;

namespace Common.lang
{
    public static class En_us
    {
        public static Dictionary<string, string> Default = new Dictionary<string, string>()
    {
        { "HistroyKeyFormat", "{0} No.{1}" },
        { "106838", "The output lasts {1} s, under 70% of the source's {0} s" },
    };
    }
}
