// 用Process调用curl下载文件

using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.IO;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Web.Script.Serialization;
namespace Common
{
    /// <summary>
    /// Runs the external curl program, or falls back to an in-process HTTP request, to save a URL
    /// or one inclusive byte range of it to a file, retrying with fresh file names until the file
    /// reaches the expected length.
    /// </summary>
    public static class Curl
    {
        /// <summary>
        /// Read once, when the class is first used, so later changes to PublicConfig.CurlPath do
        /// not reach this default executable.
        /// </summary>
        static readonly string curlPrePath = PublicConfig.CurlPath;
        static Random r = new Random();

        static double NextRandom()
        {
            // Random is not thread-safe, and several download threads share this one.
            lock (r)
            {
                return r.NextDouble();
            }
        }

        /// <summary>
        /// Wraps a command-line argument in double quotes and turns embedded quotes into %22 so the
        /// value stays one argument; null becomes an empty quoted string, and a"b becomes "a%22b".
        /// </summary>
        static string Quote(string value)
        {
            return "\"" + (value ?? "").Replace("\"", "%22") + "\"";
        }

        /// <summary>
        /// Simple single-shot download: it waits for curl with no timeout and never checks the exit
        /// code or the resulting file.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void DownFile(string Url, string FilePath, bool Gzip = false)
        {
            Process p = new Process();
            p.StartInfo.FileName = curlPrePath;
            // With Gzip false the argument string starts with a space, which is harmless.
            p.StartInfo.Arguments = String.Concat((Gzip ? "--compressed" : ""), " -o ", Quote(FilePath), " " + Quote(Url));
            p.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
            p.Start();
            p.WaitForExit();
        }

        /// <summary>
        /// 开始多线程下载 
        /// 如果MaxSpeed=0就是满速
        /// </summary>
        /// <param name="Url"></param>
        /// <param name="FilePath"></param>
        /// <param name="Range">M下载的部分</param>
        /// <param name="_av">Av号</param>
        /// <param name="_p">进度</param>
        /// <param name="_type">第几个进度条，从0开始</param>
        /// <param name="outTempFileName">输出的文件名</param>
        /// <param name="newCurlPath">如果每个线程独立调用curl的exe文件，可以设置curl的路径，避免log冲突</param>
        /// <returns>如果返回true表示正常结束，返回false表示大文件分割下载出现问题</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool DownFile(string Url, string FilePath, long[] Range,
           int _av, double _p, int _type, out string outTempFileName, string newCurlPath = "")
        {
            string Referer;
            int limitRate;
            int MaxDownTime;

            // Callers read the final file name from here, because retries may move the download to
            // a randomly named file.
            outTempFileName = FilePath;

            // Stream playlist URLs get the host without a scheme as their referer; every other URL
            // gets the full http address.
            Referer = "http://pan.baidu.com";
            if (Url.Contains(".m3u8"))
            {
                Referer = "pan.baidu.com";
            }

            // Splits the speed cap among the threads (plus one), or among threads times running
            // tasks when speed mode is off; for example MaxSpeed 1000 with 4 threads gives
            // 1000*1024/5 = 204800.
            if (PublicConfig.speedMode)
            {
                limitRate = (int)(PublicConfig.MaxSpeed * 1024f / (PublicConfig.MaxDownThreadNum + 1));
            }
            else
            {
                limitRate = (int)(PublicConfig.MaxSpeed * 1024f /
                    (PublicConfig.MaxDownThreadNum * PublicConfig.NowTask + 1));
            }
            int i = 0;
            // Timeout in milliseconds, 30 seconds per DLength unit, so DLength 2 allows 60000 ms.
            MaxDownTime = (int)PublicConfig.DLength * 30 * 1000;
            NewC.SetLog(_av, _p, _type, string.Format("最长下载时间：{0}秒", MaxDownTime / 1000));

            // Range is inclusive, so a complete part is one byte longer than lsize: bytes 0-99
            // give lsize 99 and a 100-byte file, hence the Length - 1 checks.
            var lsize = Range[1] - Range[0];

            // Allows up to 101 passes; a timed-out pass advances i twice, once at the timeout log
            // and once at the loop end.
            while (i <= 100)
            {
                try
                {
                    FileInfo t = new FileInfo(FilePath);
                    // A part left complete by an earlier run is kept rather than fetched again.
                    if (t.Exists == true && t.Length - 1 == lsize)
                    {
                        NewC.SetLog(_av, _p, _type, "临时文件存在，跳过下载");
                        return true;
                    }

                    string args = string.Format("-s --keepalive-time 30 --limit-rate {0} -e {1} -o {2} -r {3}-{4} {5}",
                        limitRate,
                        Referer,
                        Quote(FilePath),
                        Range[0],
                        Range[1],
                        Quote(Url));

                    Process p = new Process();
                    // The per-thread curl copy is used only if that file exists; the default empty
                    // string falls back to the shared path.
                    p.StartInfo.FileName = File.Exists(newCurlPath) ? newCurlPath : curlPrePath;
                    p.StartInfo.Arguments = args;
                    //设置不启动cmd控制台 
                    p.StartInfo.CreateNoWindow = false;
                    p.StartInfo.UseShellExecute = true;
                    //设置隐藏窗口启动cmd 
                    p.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                    p.Start();

                    NewC.SetLog(_av, _p, _type, "开始下载：" + p.StartInfo.Arguments);
                    //等待指定时间
                    if (!p.WaitForExit(MaxDownTime))
                    {
                        NewC.SetLog(_av, _p, _type, "第" + (i + 1) + "次下载超时，尝试下一次");
                        i++;
                    }
                    try
                    {
                        // Kill ends a curl that timed out; it throws if the process has already
                        // exited, and the empty catch lets that case fall through to the size check.
                        p.Kill();
                    }
                    catch { }
                    // Re-reading FileInfo is needed because the earlier instance holds a snapshot
                    // taken before curl ran.
                    p.Close();
                    t = new FileInfo(FilePath);
                    //一般情况下
                    if (t.Exists == true && t.Length - 1 == lsize)
                    {
                        return true;
                    }

                    //如果文件不存在，或者长度不符合，就尝试下载

                    NewC.SetLog(_av, _p, _type, "文件不完整，尝试下载");

                    // Second attempt through HttpWebRequest for the same range; it logs and
                    // swallows its own errors, so control always reaches the length check below.
                    DownRange(Url, Range, FilePath, MaxDownTime, _av, _p, _type);

                    t = new FileInfo(FilePath);
                    // If neither attempt created the file, reading Length throws
                    // FileNotFoundException, and the outer catch switches to a new file name.
                    if (t.Length - 1 != lsize)
                    {
                        //边界情况处理
                        //试图找到已经下载好的文件，然后拷贝到这里
                        if (i >= 3 && PublicConfig.ForcedEnabled)
                        {
                            // After at least three passes, and only when forced mode is on, looks
                            // in the same folder for a complete part whose name starts with the
                            // av, p and type prefix, for example 12_1_0_ for av 12, p 1, type 0.
                            foreach (FileInfo fi in new FileInfo(FilePath).Directory.GetFiles())
                            {
                                // A complete part has the same length as in the checks above; once
                                // it is copied into place the part is done.
                                if (fi.Name.StartsWith(string.Format("{0}_{1}_{2}_", _av, _p, _type))
                                    && fi.Length - 1 == lsize)
                                {
                                    try
                                    {
                                        t.Delete();
                                        fi.CopyTo(FilePath);
                                    }
                                    catch
                                    {
                                        // This exception is thrown inside the outer try, so the
                                        // outer catch logs it and moves on to a new random file
                                        // name instead of leaving the method.
                                        throw new Exception("下载重试次数过多，自动修正文件名失败");
                                    }
                                    return true;
                                }
                            }
                        }

                        //文件不存在----没办法了
                        FilePath = t.DirectoryName + "/" + NextRandom().ToString() + "_";
                        outTempFileName = FilePath;

                        //换个角度下载吧--！
                        NewC.SetLog(_av, _p, _type, "放弃下载，使用" + FilePath + ",为第" + (i + 1) + "次尝试");
                    }
                    else
                    {
                        return true;
                    }
                }
                catch (Exception e)
                {
                    // Any failure in a pass, including a missing file, also moves the download to
                    // a new random name before the next pass.
                    FileInfo t = new FileInfo(FilePath);
                    FilePath = t.DirectoryName + "/" + NextRandom().ToString() + "_";
                    outTempFileName = FilePath;
                    //如果文件不完整则继续下载
                    //换个角度下载吧--！
                    NewC.SetLog(_av, _p, _type, "异常：" + e.ToString() + "放弃下载，使用" + FilePath + ",为第" + (i + 1) + "次尝试");
                }
                i++;
            }
            // Returning false tells the caller that this part was never completed.
            NewC.SetLog(_av, _p, _type, "下载次数过多，放弃：" + FilePath);
            return false;
        }
        /// <summary>
        /// Fetches the inclusive byte range with a GET carrying the configured language and
        /// user-agent headers and the fixed referer, then overwrites FilePath with the response
        /// body.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        static void DownRange(string Url, long[] Range, string FilePath, int MaxDownTime, int _av, double _p, int _type)
        {
            {
                try
                {
                    byte[] buffer;
                    HttpWebRequest myWebRequest = (HttpWebRequest)WebRequest.Create(Url);
                    myWebRequest.Method = "GET";
                    myWebRequest.Referer = "http://pan.baidu.com";
                    myWebRequest.Accept = "*/*";
                    // Bounds each read or write on the stream by the same timeout curl was given.
                    myWebRequest.ReadWriteTimeout = MaxDownTime;
                    myWebRequest.Headers.Set("Accept-Language", PublicConfig.Accept_Language);
                    myWebRequest.UserAgent = PublicConfig.HTTP_UserAgent;
                    // A new, empty cookie container on every request, so no cookies carry over
                    // between attempts.
                    myWebRequest.CookieContainer = new CookieContainer();
                    myWebRequest.AddRange(Range[0], Range[1]);

                    using (HttpWebResponse myWebResponse = (HttpWebResponse)myWebRequest.GetResponse())
                    {
                        using (Stream responseStream = myWebResponse.GetResponseStream())
                        {
                            int bufSize = 1024;  // 缓冲的大小1024
                            buffer = new byte[bufSize];  //缓冲1024byte

                            // FileMode.Create truncates any partial file left by curl, so the file
                            // holds only this response.
                            using (FileStream fileStream = new FileStream(FilePath, FileMode.Create))
                            {
                                // 从响应流中读取内容
                                int length = responseStream.Read(buffer, 0, bufSize);
                                // Copies in 1024-byte chunks until Read returns 0 at the end of
                                // the stream.
                                while (length > 0)
                                {
                                    fileStream.Write(buffer, 0, length);
                                    length = responseStream.Read(buffer, 0, bufSize);
                                }
                            }
                        }
                        myWebRequest.Abort(); //关闭请求
                    }
                }
                catch (Exception e1)
                { NewC.SetLog(_av, _p, _type, "下载突见错误" + e1.ToString()); }
            }
        }
    }
}
