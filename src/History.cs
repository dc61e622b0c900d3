/*
 * Keeps a most-recent-first history in two shared structures, the PublicVar.Histroy map from key
 * to value and the PublicVar.HistroyList order of keys, and saves both as JSON after every change.
 * Adds, trims and deletes touch both, so the map and list stay in step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web.Script.Serialization;
using Common;
using System.IO;
using System.Runtime.CompilerServices;

namespace Common
{
    public static class History
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void AddHistory(int Av, string Type, string Value)
        {
            try
            {
                // The key uses the current language's format string, so a language change can
                // change keys; a missing format makes GetMsg return an empty string, so every key
                // becomes empty.
                string Key = string.Format(Common.Language.GetMsg("HistroyKeyFormat"), Type, Av);
                if (!PublicVar.Histroy.ContainsKey(Key))
                {
                    PublicVar.Histroy.Add(Key, Value);
                }
                else
                {
                    PublicVar.Histroy[Key] = Value;
                }
                // Removes every copy of the key, so the insert below leaves it exactly once, at
                // the front.
                while (PublicVar.HistroyList.Remove(Key))
                {
                }
                PublicVar.HistroyList.Insert(0, Key);
                if (PublicVar.HistroyList.Contains(Value))
                {
                    PublicVar.HistroyList.Remove(Value);
                }
                // Only one entry is trimmed per call: with 100 keys, adding a new one gives 101,
                // and the last key is dropped from both list and map, back to 100.
                if (PublicVar.HistroyList.Count > 100)
                {
                    string DelKey = PublicVar.HistroyList[PublicVar.HistroyList.Count - 1];
                    PublicVar.HistroyList.Remove(DelKey);
                    PublicVar.Histroy.Remove(DelKey);
                }

                SaveHistory();
            }
            catch { }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void DeleteAllHistory()
        {
            PublicVar.Histroy.Clear();
            PublicVar.HistroyList.Clear();
            SaveHistory();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void DeleteHistory(string Key)
        {
            PublicVar.Histroy.Remove(Key);
            PublicVar.HistroyList.Remove(Key);
            SaveHistory();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void SaveHistory()
        {
            try
            {
                string text = JsonToDictionary.ObjectToJSON(PublicVar.Histroy);
                // Map and list go to separate files; if the second write throws, the error is
                // swallowed and the two files disagree.
                File.WriteAllText(PublicConfig.HistoryPath, text, System.Text.Encoding.UTF8);
                text = JsonToDictionary.ObjectToJSON(PublicVar.HistroyList);
                File.WriteAllText(PublicConfig.HistoryListPath, text, System.Text.Encoding.UTF8);
            }
            catch { }
        }
    }

}
