/*
 * Converts Chinese characters to pinyin. Each character is encoded as GB2312, its two bytes become
 * a negative code, and that code is matched against parallel code and name tables, with a separate
 * character list for the upper code range. The string overloads join the per-character results,
 * and the GetFirst pair keeps only the first letter of each. PublicVar holds process-wide mutable
 * state, all created in its static constructor.
 */
namespace Common
{
    using System;
    using System.Collections.Generic;
    using System.Text;

    public static partial class PinYinConverter
    {
        /// <summary>
        /// Get searches this as 12 blocks of 33 codes. The index of the matching code is also the
        /// index into PinYinNames.
        /// </summary>
        private static readonly int[] PinYinCodes;
        private static readonly string[] PinYinNames;
        /// <summary>
        /// SpecialChars and SpecialPinYins are parallel: the position found in the first selects
        /// the reading in the second.
        /// </summary>
        private static readonly string[] SpecialChars;
        private static readonly string[] SpecialPinYins;

        public static string GetFirst(char ch)
        {
            string str = Get(ch);
            // Characters Get leaves unconverted come back as themselves, so 'A' yields "A". Only
            // an empty result skips the Substring.
            if (!string.IsNullOrEmpty(str))
            {
                str = str.Substring(0, 1);
            }
            return str;
        }

        public static string GetFirst(string str)
        {
            if (string.IsNullOrEmpty(str))
            {
                return string.Empty;
            }
            // A character with no pinyin adds nothing, so the output can be shorter than the
            // input.
            StringBuilder builder = new StringBuilder(str.Length + 1);
            char[] chArray = str.ToCharArray();
            for (int i = 0; i < chArray.Length; i++)
            {
                builder.Append(GetFirst(chArray[i]));
            }
            return builder.ToString();
        }

        public static string Get(char ch)
        {
            // These checks run in order. Any character outside the handled range is returned
            // unchanged rather than dropped.
            if (ch <= '\x00ff')
            {
                return ch.ToString();
            }
            if (char.IsPunctuation(ch) || char.IsSeparator(ch))
            {
                return ch.ToString();
            }
            if ((ch < '\x4e00') || (ch > '\x9fa5'))
            {
                return ch.ToString();
            }
            byte[] bytes = Encoding.GetEncoding("GB2312").GetBytes(ch.ToString());
            // The two bytes are read as a big-endian value minus 65536. For example, 0xB0, 0xA1
            // gives 45217 - 65536 = -20319, the lowest code accepted below.
            int num = ((bytes[0] * 0x100) + bytes[1]) - 0x10000;
            if ((num > 0) && (num < 160))
            {
                return ch.ToString();
            }
            if ((num > -2050) || (num < -20319))
            {
                return ch.ToString();
            }
            // Codes from -20319 to -10247 use the tables. Codes from -10246 to -2050 fall through
            // to the SpecialChars lookup.
            if (num <= -10247)
            {
                // Scans the blocks from the last one down and picks the first whose start code is
                // not above num. It then scans that block backwards for the largest code not above
                // num.
                for (int i = 11; i >= 0; i--)
                {
                    int start = i * 0x21;
                    if (num >= PinYinCodes[start])
                    {
                        for (int j = start + 0x20; j >= start; j--)
                        {
                            if (PinYinCodes[j] <= num)
                            {
                                return PinYinNames[j];
                            }
                        }
                        return string.Empty;
                    }
                }
                return string.Empty;
            }
            int index = Array.IndexOf<string>(SpecialChars, ch.ToString());
            if (index != -1)
            {
                return SpecialPinYins[index];
            }
            return string.Empty;
        }

        public static string Get(string str)
        {
            if (string.IsNullOrEmpty(str))
            {
                return string.Empty;
            }
            // The capacity allows ten output characters per input character. The builder still
            // grows if more are needed.
            StringBuilder builder = new StringBuilder(str.Length * 10);
            char[] chArray = str.ToCharArray();
            for (int i = 0; i < chArray.Length; i++)
            {
                builder.Append(Get(chArray[i]));
            }
            return builder.ToString();
        }
    }

    public struct PublicVar
    {
        public static readonly object RuntimeDownloadingTask;
        public static List<string> DownloadingTask;
        public static Dictionary<string, int> DownloadingTaskProgress;
        public static List<string> DownloadWaitTask;
        public static object DownloadWaitTaskLock;
        public static List<Mode.JJDownInfo> TaskList;
        public static Dictionary<string, string> Histroy;
        public static List<string> HistroyList;
        public static Random Random;
        public static long DownLength;
        public static string User_Language;
        public static bool IsExit;
        public static Mode.BiliUserInfo UserInfo;
        public static int TaskNumberEnd;
        public static List<Mode.Ad> ADList;
        public static Dictionary<int, string> ParseType;

        /// <summary>
        /// Runs once before any member is first used, so every collection starts empty and the
        /// counters start at zero. The fields are not readonly and can still be replaced later.
        /// </summary>
        static PublicVar()
        {
            // RuntimeDownloadingTask and DownloadWaitTaskLock hold no data, so only their object
            // identity is usable.
            RuntimeDownloadingTask = new object();
            // List and Dictionary are not safe for concurrent writes, so threads sharing these
            // fields must synchronize.
            DownloadingTask = new List<string>();
            DownloadingTaskProgress = new Dictionary<string, int>();
            DownloadWaitTask = new List<string>();
            DownloadWaitTaskLock = new object();
            TaskList = new List<Mode.JJDownInfo>();
            Histroy = new Dictionary<string, string>();
            HistroyList = new List<string>();
            Random = new Random();
            DownLength = 0L;
            User_Language = "";
            IsExit = false;
            UserInfo = new Mode.BiliUserInfo();
            TaskNumberEnd = 0;
            ADList = new List<Mode.Ad>();
            ParseType = new Dictionary<int, string>();
        }
    }
}
