using System;
using System.IO;
using Xunit;

// The library keeps its settings in static fields, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Common.Tests
{
    /// <summary>
    /// Points PublicConfig at a folder of the test run's own, with language files in place
    /// before the library first loads them.
    /// </summary>
    public static class TestEnv
    {
        public static readonly string Dir = Path.Combine(Path.GetTempPath(), "common-tests-" + Guid.NewGuid().ToString("N")) + "/";

        /// <summary>The language that the first GetMsg read from LanguageSaveFile.</summary>
        public static readonly string LoadedLanguage;

        static TestEnv()
        {
            PublicConfig.TempDir = Dir + "temp/";
            PublicConfig.DownloadDir = Dir + "down/";
            PublicConfig.HistoryPath = Dir + "history.json";
            PublicConfig.HistoryListPath = Dir + "historylist.json";
            PublicConfig.DownInfoPath = Dir + "downinfo.json";
            PublicConfig.LanguageDir = Dir + "lang";
            PublicConfig.LanguageSaveFile = Dir + "language.txt";
            PublicConfig.FFMPEGFilePath = "/usr/bin/ffmpeg";
            PublicConfig.CurlPath = "/usr/bin/curl";
            Directory.CreateDirectory(PublicConfig.LanguageDir);
            File.WriteAllText(PublicConfig.LanguageDir + "/zh-tw.json", "{\"account.login\":\"登入系統\",\"NotInZhTw\":\"x\"}");
            File.WriteAllText(PublicConfig.LanguageDir + "/xx-yy.json", "{\"HistroyKeyFormat\":\"{0}#{1}\"}");
            File.WriteAllText(PublicConfig.LanguageSaveFile, "ja-jp");
            Language.GetMsg("HistroyKeyFormat");
            LoadedLanguage = PublicConfig.Language;
            PublicConfig.Language = "zh-cn";
        }

        public static string Init()
        {
            return Dir;
        }

        /// <summary>Waits until done() holds, at most the given seconds.</summary>
        public static bool WaitFor(Func<bool> done, int seconds = 60)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (!done() && DateTime.Now < end)
            {
                System.Threading.Thread.Sleep(50);
            }
            return done();
        }
    }
}
