using System.Collections.Generic;

namespace Common.lang
{
    public static class Zh_cn
    {
        public static Dictionary<string, string> Default = new Dictionary<string, string>()
    {
        { "HistroyKeyFormat", "{0}（编号{1}）" },
        { "106838", "输出文件时长{1}秒，不足源文件时长{0}秒的70%" },
    };
    }
}
