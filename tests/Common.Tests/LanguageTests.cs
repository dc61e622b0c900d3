/*
 * Checks that Language.GetMsg answers in the language held in PublicConfig.Language, falls back to
 * zh-cn text for unknown languages and keys, and merges the JSON files that TestEnv writes into
 * LanguageDir before the first lookup. Each test sets the language and then puts it back to zh-cn,
 * because the setting is static and shared by every test.
 */
using System.IO;
using Xunit;

namespace Common.Tests
{
    public class LanguageTests
    {
        public LanguageTests()
        {
            // Touching TestEnv runs its static constructor once, which points PublicConfig at a
            // temp folder and loads ja-jp from the save file before any test reads a message.
            TestEnv.Init();
        }

        [Fact]
        public void GetMsgGivesTheChosenLanguage()
        {
            Assert.Equal("ja-jp", TestEnv.LoadedLanguage);
            PublicConfig.Language = "en-us";
            Assert.Equal("{0} No.{1}", Language.GetMsg("HistroyKeyFormat"));
            PublicConfig.Language = "ja-jp";
            Assert.Equal("下", Language.GetMsg("Down"));
            Assert.Equal("ログ", Language.GetMsg("Log"));
            Assert.Equal("テンキー", Language.GetMsg("Numpad"));
            Assert.Equal("ブール作成", Language.GetMsg("Boolean create"));
            PublicConfig.Language = "zh-cn";
            Assert.Equal("{0}（编号{1}）", Language.GetMsg("HistroyKeyFormat"));
        }

        [Fact]
        public void GetMsgFallsBackToZhCn()
        {
            PublicConfig.Language = "fr-fr";
            Assert.Equal("{0}（编号{1}）", Language.GetMsg("HistroyKeyFormat"));
            PublicConfig.Language = "zh-tw";
            Assert.Equal(Common.lang.Zh_cn.Default["106838"], Language.GetMsg("106838"));
            Assert.Equal("", Language.GetMsg("no.such.key"));
            PublicConfig.Language = "zh-cn";
        }

        [Fact]
        public void LanguageFilesOverrideAndAdd()
        {
            PublicConfig.Language = "zh-tw";
            Assert.Equal("登入系統", Language.GetMsg("account.login"));
            Assert.Equal("尚未登入", Language.GetMsg("account.nologin"));
            Assert.Equal("", Language.GetMsg("NotInZhTw"));
            PublicConfig.Language = "xx-yy";
            Assert.Equal("{0}#{1}", Language.GetMsg("HistroyKeyFormat"));
            PublicConfig.Language = "zh-cn";
            string written = File.ReadAllText(PublicConfig.LanguageDir + "/zh-cn.json");
            Assert.Contains("HistroyKeyFormat", written);
        }
    }
}
