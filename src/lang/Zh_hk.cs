using System.Collections.Generic;

namespace Common.lang
{
    public static class Zh_hk
    {
        public static Dictionary<string, string> Default = new Dictionary<string, string>()
    {
        { "HistroyKeyFormat", "{0}（編號{1}）" },
        { "106838", "輸出檔案時長{1}秒，不足來源檔案時長{0}秒的70%" },
    };
    }
}
