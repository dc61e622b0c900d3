/*
 * Returns user-facing messages in the configured language, with built-in tables as a base. The
 * first GetMsg call runs LoadLang once, which reads the saved language name, merges or adds tables
 * from .json files in the language folder, and writes the default table back out. GetMsg then
 * picks a table by the trimmed, lowered language name and turns literal backslash-r-backslash-n
 * text into real line breaks.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Configuration;
using System.Runtime.CompilerServices;

namespace Common
{
    public static class Language
    {
        /// <summary>
        /// These fields must stay above LangDict, since static initializers run in textual order
        /// and LangDict reads them when it is built.
        /// </summary>
        static Dictionary<string, string> Zh_cn = Common.lang.Zh_cn.Default;
        static Dictionary<string, string> En_us = Common.lang.En_us.Default;
        static Dictionary<string, string> Zh_hk = Common.lang.Zh_hk.Default;
        static Dictionary<string, string> Ja_jp = Common.lang.Ja_jp.Default;
        static Dictionary<string, string> Zh_tw = Common.lang.Zh_tw.Default;

        /// <summary>
        /// Every name is lower case here, as lookups and file names are lowered, so a file named
        /// after a built-in language overrides that table.
        /// </summary>
        static Dictionary<string, Dictionary<string, string>> LangDict = new Dictionary<string, Dictionary<string, string>>()
        {
            {"zh-cn",Zh_cn},
            {"zh-hk",Zh_hk},
            {"zh-tw",Zh_tw},
            {"en-us",En_us},
            {"ja-jp",Ja_jp}
        };

        /// <summary>
        /// Set by the static constructor and cleared by LoadLang before any work, so loading is
        /// tried only once even if it throws.
        /// </summary>
        static bool NeedLoadLangFile;
        static Language()
        {
            NeedLoadLangFile = true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetMsg(string Key)
        {
            string MsgData;
            try
            {
                if (NeedLoadLangFile)
                {
                    LoadLang();
                }
                // "zh-cn" is the fallback table for unknown languages and for keys missing from
                // the chosen language.
                string DefaultLang = "zh-cn";
                string Lang = PublicConfig.Language.Trim().ToLower();
                if (!LangDict.ContainsKey(Lang))
                {
                    // A key absent from the fallback table throws here, and the catch below turns
                    // that into an empty string.
                    MsgData = LangDict[DefaultLang][Key].Replace(@"\r\n", "\r\n");
                    return MsgData;
                }
                if (LangDict[Lang].ContainsKey(Key))
                {
                    MsgData = LangDict[Lang][Key].Replace(@"\r\n", "\r\n");
                }
                else
                {
                    MsgData = LangDict[DefaultLang][Key].Replace(@"\r\n", "\r\n");
                }
            }
            catch
            {
                // Callers get an empty string instead of an exception for any failure, including a
                // missing key or a null configured language.
                MsgData = "";
            }
            return MsgData;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void LoadLang()
        {
            try
            {
                NeedLoadLangFile = false;
                if (File.Exists(PublicConfig.LanguageSaveFile))
                {
                    // The saved name is stored as read, untrimmed; GetMsg trims and lowers it on
                    // each lookup.
                    PublicConfig.Language = File.ReadAllText(PublicConfig.LanguageSaveFile, Encoding.UTF8);
                }
                var TmpLangDir = new DirectoryInfo(PublicConfig.LanguageDir);
                if (TmpLangDir.Exists == false)
                {
                    // In a new folder, nothing is loaded and no default file is written in this
                    // process.
                    TmpLangDir.Create();
                }
                else
                {
                    foreach (var item in TmpLangDir.GetFiles())
                    {
                        if (item.Extension.ToLower() != ".json")
                        {
                            continue;
                        }
                        try
                        {
                            // For example, "EN-US.json" gives "en-us", which matches a built-in
                            // table.
                            string LangName = item.Name.Replace(item.Extension, "").ToLower();
                            string LangData = File.ReadAllText(item.FullName, Encoding.UTF8);
                            if (LangDict.ContainsKey(LangName))
                            {
                                Dictionary<string, string> TmpLang = JsonToDictionary.JSONToObject<Dictionary<string, string>>(LangData);
                                // For a built-in language, only keys the table already has are
                                // overwritten; extra keys in the file are ignored.
                                foreach (var key in TmpLang.Keys)
                                {
                                    if (LangDict[LangName].ContainsKey(key))
                                    {
                                        LangDict[LangName][key] = TmpLang[key];
                                    }
                                }
                            }
                            else
                            {
                                // A new language gets its whole file, with no check that it holds
                                // every key; missing keys fall back to zh-cn in GetMsg.
                                LangDict.Add(LangName, JsonToDictionary.JSONToObject<Dictionary<string, string>>(LangData));
                            }
                        }
                        catch
                        {

                        }
                    }
                    foreach (string item in LangDict.Keys)
                    {
                        bool isDefaultLang = item == "zh-cn";
                        if (isDefaultLang)
                        {
                            // Writes the zh-cn table, including any overrides just merged from its
                            // file, back to zh-cn.json.
                            string LangData = JsonToDictionary.ObjectToJSON(LangDict[item]);
                            // Replaces each doubled backslash before r and before n with a single
                            // one in the serialized text.
                            LangData = LangData.Replace(@"\\r\\n", @"\r\n");
                            File.WriteAllText(PublicConfig.LanguageDir + "/" + item + ".json", LangData, Encoding.UTF8);
                        }
                    }
                }
            }
            catch { }
        }
    }
}
