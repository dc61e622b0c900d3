/*
 * Keeps one process-wide list of download entries and stores it as UTF-8 JSON at
 * PublicConfig.DownInfoPath. The property getter loads the list from that file whenever the list
 * is empty. Set and Del change the list under one shared lock and rewrite the whole file after
 * each change. Entries are matched by comparing the JSON of their Pinfo, and both methods ignore
 * calls until Start is true.
 */
using System.Collections.Generic;
using System.Text;
using System.Runtime.CompilerServices;
using System.IO;
using Mode;

namespace Common
{
    /// <summary>
    /// 下载队列
    /// </summary>
    public static class DownListInfo
    {
        #region 全局下载列表

        /// <summary>
        /// 保存到文件
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void SaveDownList()
        {
            try
            {
                // Overwrites the file with the whole list; any failure is swallowed, so the file
                // can fall behind the in-memory list.
                File.WriteAllText(PublicConfig.DownInfoPath, JsonToDictionary.ObjectToJSON(downList), System.Text.Encoding.UTF8);
            }
            catch
            {

            }
        }

        /// <summary>
        /// 开始状态
        /// </summary>
        public static bool Start;

        private static readonly object downListLock;

        static DownListInfo()
        {
            Start = false;
            downListLock = new object();
            downList = new List<JJDownInfo>();
        }

        public static List<JJDownInfo> DownListInfoList
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                lock (downListLock)
                {
                    // While the list is empty, each read tries the file again; a missing file
                    // leaves it empty.
                    if (downList.Count == 0)
                    {
                        LoadDownList();
                    }
                    // Returns the shared list itself, not a copy.
                    return downList;
                }
            }
        }

        private static List<JJDownInfo> downList;

        #endregion

        /// <summary>
        /// 反序列化
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void LoadDownList()
        {
            try
            {
                if (File.Exists(PublicConfig.DownInfoPath))
                {
                    downList = JsonToDictionary.JSONToObject<List<JJDownInfo>>(File.ReadAllText(PublicConfig.DownInfoPath, Encoding.UTF8));
                    // A null deserialization result is replaced by an empty list, so downList
                    // never becomes null here.
                    if (downList == null)
                    {
                        downList = new List<JJDownInfo>();
                    }
                }
            }
            catch
            {
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Set(JJDownInfo Info)
        {
            // While Start is false, the call is dropped and nothing is stored or saved.
            if (!Start)
            {
                return;
            }
            lock (downListLock)
            {
                // Two entries count as the same download when their Pinfo serialize to identical
                // JSON; the first match is replaced, otherwise Info is appended.
                int num = downList.FindIndex(o => JsonToDictionary.ObjectToJSON(o.Pinfo) == JsonToDictionary.ObjectToJSON(Info.Pinfo));
                if (num >= 0)
                {
                    downList[num] = Info;
                }
                else
                {
                    downList.Add(Info);
                }
                // Saved under the lock, so no other thread changes the list while it is
                // serialized.
                SaveDownList();
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Del(JJDownInfo Info)
        {
            if (!Start)
            {
                return;
            }
            lock (downListLock)
            {
                try
                {
                    int num = downList.FindIndex(o => JsonToDictionary.ObjectToJSON(o.Pinfo) == JsonToDictionary.ObjectToJSON(Info.Pinfo));
                    if (num >= 0)
                    {
                        downList.RemoveAt(num);
                        // Saves only when an entry was actually removed.
                        SaveDownList();
                    }
                }
                catch
                {
                }
            }
        }
    }
}
