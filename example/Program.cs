using System;
using System.IO;
using Common;

namespace Example
{
    public static class Program
    {
        public static void Main()
        {
            // 所有文件都放在一个临时目录里
            string dir = Path.Combine(Path.GetTempPath(), "common-example") + "/";
            Directory.CreateDirectory(dir);
            PublicConfig.TempDir = dir + "temp/";
            PublicConfig.LanguageDir = dir + "lang";
            PublicConfig.LanguageSaveFile = dir + "language.txt";
            PublicConfig.HistoryPath = dir + "history.json";
            PublicConfig.HistoryListPath = dir + "historylist.json";
            PublicConfig.FFMPEGFilePath = "/usr/bin/ffmpeg";

            var day = new ChineseCalendar(new DateTime(2024, 2, 10));
            Console.WriteLine("2024-02-10: " + day.ChineseDateString + " " + day.GanZhiDateString + " " + day.AnimalString);
            Console.WriteLine("中国 -> " + PinYinConverter.Get("中国") + ", 北京 -> " + PinYinConverter.GetFirst("北京"));
            Console.WriteLine("MD5(abc) = " + NewC.Get_MD5("abc", false));
            string secret = NewC.Encrypt("hello", "key");
            Console.WriteLine("3DES: " + secret + " -> " + NewC.Decrypt(secret, "key"));
            Console.WriteLine("123456789 bytes = " + NewC.FormatFileSize(123456789));

            History.AddHistory(170001, "av", "Example video");
            Console.WriteLine("history.json: " + File.ReadAllText(PublicConfig.HistoryPath));
        }
    }
}
