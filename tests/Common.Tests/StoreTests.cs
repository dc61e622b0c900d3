/*
 * Checks that History keeps a newest-first list of keys plus a key-to-text dictionary, saved as
 * JSON to HistoryListPath and HistoryPath and capped at a hundred entries. It also checks that
 * DownListInfo keeps and saves its list only while Start is true. Keys follow the zh-cn
 * HistroyKeyFormat, so the constructor fixes the language, and it clears history so each test
 * starts empty.
 */
using System.Collections.Generic;
using System.IO;
using Mode;
using Xunit;

namespace Common.Tests
{
    public class StoreTests
    {
        public StoreTests()
        {
            TestEnv.Init();
            PublicConfig.Language = "zh-cn";
            History.DeleteAllHistory();
        }

        static string Key(int av)
        {
            // Mirrors the zh-cn key format, so Key(7) is "av（编号7）".
            return string.Format("{0}（编号{1}）", "av", av);
        }

        static List<string> SavedList()
        {
            return JsonToDictionary.JSONToObject<List<string>>(File.ReadAllText(PublicConfig.HistoryListPath));
        }

        [Fact]
        public void AddHistoryPutsNewestFirst()
        {
            History.AddHistory(1, "av", "one");
            History.AddHistory(2, "av", "two");
            Assert.Equal(new[] { Key(2), Key(1) }, SavedList());
            // Adding an av that is already there moves its key to the front and replaces its text,
            // without a duplicate.
            History.AddHistory(1, "av", "one again");
            Assert.Equal(new[] { Key(1), Key(2) }, SavedList());
            var saved = JsonToDictionary.JSONToObject<Dictionary<string, string>>(File.ReadAllText(PublicConfig.HistoryPath));
            Assert.Equal("one again", saved[Key(1)]);
            Assert.Equal(2, saved.Count);
        }

        [Fact]
        public void AddHistoryKeepsAHundred()
        {
            // After 102 adds a hundred remain: av 1 and 2, the oldest, are gone from both the list
            // and the dictionary, while av 3 stays.
            for (int av = 1; av <= 102; av++)
            {
                History.AddHistory(av, "av", "v" + av);
            }
            Assert.Equal(100, PublicVar.HistroyList.Count);
            Assert.Equal(100, PublicVar.Histroy.Count);
            Assert.Equal(Key(102), PublicVar.HistroyList[0]);
            Assert.DoesNotContain(Key(2), PublicVar.HistroyList);
            Assert.False(PublicVar.Histroy.ContainsKey(Key(1)));
            Assert.True(PublicVar.Histroy.ContainsKey(Key(3)));
        }

        [Fact]
        public void DeleteHistory()
        {
            History.AddHistory(1, "av", "one");
            History.AddHistory(2, "av", "two");
            History.DeleteHistory(Key(1));
            Assert.Equal(new[] { Key(2) }, SavedList());
            History.DeleteAllHistory();
            Assert.Empty(SavedList());
            // Clearing writes an empty JSON object rather than an empty or missing file.
            Assert.Equal("{}", File.ReadAllText(PublicConfig.HistoryPath));
        }

        [Fact]
        public void AddHistoryWithAnUnwritableFileKeepsMemory()
        {
            string path = PublicConfig.HistoryPath;
            // A path under folders that do not exist makes the save fail; the entry must still be
            // held in PublicVar.Histroy.
            PublicConfig.HistoryPath = TestEnv.Dir + "no/such/dir/history.json";
            try
            {
                History.AddHistory(7, "av", "seven");
                Assert.Equal("seven", PublicVar.Histroy[Key(7)]);
            }
            finally
            {
                PublicConfig.HistoryPath = path;
            }
        }

        static JJDownInfo Info(int av, string name)
        {
            return new JJDownInfo { Pinfo = new BiliPInfo { Av = av, Cid = av * 10, P = 1, Name = name, PName = "p", Type = "Flv" } };
        }

        [Fact]
        public void DownListSetDelAndReload()
        {
            DownListInfo.Start = false;
            DownListInfo.Set(Info(1, "a"));
            // With Start false, Set neither adds the item nor writes the file.
            Assert.False(File.Exists(PublicConfig.DownInfoPath));
            Assert.Empty(DownListInfo.DownListInfoList);

            DownListInfo.Start = true;
            DownListInfo.Set(Info(1, "a"));
            DownListInfo.Set(Info(2, "b"));
            // A new object with the same av replaces the entry in place, keeping the count at two
            // and the item at index 0.
            JJDownInfo replaced = Info(1, "a");
            DownListInfo.Set(replaced);
            Assert.Equal(2, DownListInfo.DownListInfoList.Count);
            Assert.Same(replaced, DownListInfo.DownListInfoList[0]);
            string twoSaved = TestEnv.Dir + "downinfo-two.json";
            File.Copy(PublicConfig.DownInfoPath, twoSaved, true);

            DownListInfo.Del(Info(1, "a"));
            var saved = JsonToDictionary.JSONToObject<List<JJDownInfo>>(File.ReadAllText(PublicConfig.DownInfoPath));
            Assert.Equal(2, Assert.Single(saved).Pinfo.Av);
            DownListInfo.Del(Info(2, "b"));

            string path = PublicConfig.DownInfoPath;
            // With DownInfoPath pointing at the copy of the two-entry file, the getter returns av
            // 1 and then av 2, even though both were deleted from the live file.
            PublicConfig.DownInfoPath = twoSaved;
            try
            {
                var loaded = DownListInfo.DownListInfoList;
                Assert.Equal(new[] { 1, 2 }, loaded.ConvertAll(o => o.Pinfo.Av));
                Assert.Equal("b", loaded[1].Pinfo.Name);
                DownListInfo.Del(Info(1, "a"));
                DownListInfo.Del(Info(2, "b"));
                // A file holding JSON null reads back as an empty list.
                File.WriteAllText(twoSaved, "null");
                Assert.Empty(DownListInfo.DownListInfoList);
            }
            finally
            {
                PublicConfig.DownInfoPath = path;
                // Start is static, so it is turned off again for the tests that follow.
                DownListInfo.Start = false;
            }
        }
    }
}
