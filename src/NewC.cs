/*
 * Static helpers for a downloader desktop app. They cover HTTP GET and POST through RestSharp with
 * cookie strings, file downloads with retry, marker-based substring extraction, Unix timestamp
 * conversion, MD5 hashing, TripleDES encryption wrapped as Base64 text, file name and size
 * formatting, image loading for WPF and GDI+, and registry settings. The public GET_HTTP and
 * POST_HTTP wrappers call the private RestSharp methods and turn any exception into an empty
 * string or an "Err:"-prefixed message. Settings such as user agent, folders, debug flag and the
 * expected ffmpeg hash come from PublicConfig, and SetLog also polls PublicVar.IsExit. The string
 * Encrypt/Decrypt overloads wrap the byte versions, which derive the key from an MD5 of the key
 * bytes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Net;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using System.Windows.Media;
using Microsoft.Win32;
using Mode;
using RestSharp;

namespace Common
{
    /// <summary>
    /// Has no fields. Each method builds its own clients, hashers and streams per call, so calls
    /// depend on one another only through files, the registry and the PublicConfig values they
    /// read.
    /// </summary>
    public static class NewC
    {
        /// <summary>
        /// Http Get
        /// </summary>
        /// <param name="url">网址路径</param>
        /// <param name="Cookie">cookie</param>
        /// <param name="retError">是否返回异常信息</param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GET_HTTP(string url, string Cookie = "", bool retError = false)
        {
            // The start time is taken before the request so the finally block can report elapsed
            // seconds even when the request throws.
            var sTime = DateTime.Now;
            try
            {
                // Any exception from the request, including a transport error rethrown from
                // response.ErrorException, lands in the catch below.
                return HttpYuque1(url, Cookie);
            }
            catch (Exception ex)
            {
                string err = ex.ToString();
                // With retError the caller receives "Err:" plus the full exception text (type,
                // message and stack). Otherwise a failure looks the same as an empty response
                // body.
                if (retError) { return "Err:" + err; } else { return "";}
            }
            finally
            {
                // Runs on success and failure alike, so debug mode logs the timing of every call.
                if (PublicConfig.Debug)
                {
                    Debug.WriteLine($"调试时间:{(DateTime.Now - sTime).TotalSeconds},URL:{url}");
                }
            }
        }

        /// <summary>
        /// Http Post
        /// </summary>
        /// <param name="url">POST地址</param>
        /// <param name="PostData">POST带的参数</param>
        /// <param name="Cookie">cookie</param>
        /// <param name="retError">是否返回异常信息</param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string POST_HTTP(string url, string PostData, string Cookie, bool retError)
        {
            try
            {
                // Same error contract as GET_HTTP, but without timing output and with no default
                // values for Cookie and retError.
                return POST(url, PostData, Cookie);
            }
            catch (Exception ex)
            {
                string err = ex.ToString();
                if (retError) { return "Err:" + err; } else { return ""; }
            }
        }

        /// <summary>
        /// Http Get
        /// </summary>
        /// <param name="url">网址路径</param>
        /// <param name="cookie">cookie</param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string HttpYuque1(string url, string cookie)
        {
            Uri uri = new Uri(url);
            string urlhost = uri.Scheme + "://" + uri.Host;
            RestRequest request = new RestRequest(Method.GET);
            request.AddHeader("cache-control", "no-cache");
            request.AddHeader("Referer", urlhost);
            RestClient client = new RestClient(url);
            client.UserAgent = PublicConfig.HTTP_UserAgent;
            // Both the read/write timeout and the overall timeout are 15000 ms, so a stalled
            // request is abandoned after about 15 seconds.
            client.ReadWriteTimeout = 15000;
            client.Timeout = 15000;
            // The cookie text is a header-style list such as "a=1; b=x=y". A null cookie throws
            // here, outside the per-item try, and reaches the caller's catch.
            string[] Cookie_Array = cookie.Split(';');
            for (int i = 0; i < Cookie_Array.Length; i++)
            {
                try
                {
                    // Splitting with a limit of 2 keeps any further '=' in the value, so "b=x=y"
                    // gives name "b" and value "x=y".
                    string[] Item_Array = Cookie_Array[i].Split(new char[] { '=' }, 2);
                    // Pairs whose name contains "Domain" are not sent. A piece without '=' has no
                    // Item_Array[1], so it throws and the empty catch skips it. The single empty
                    // piece produced by an empty cookie string is one such piece.
                    if (!Item_Array[0].Contains("Domain"))
                    {
                        // Trim removes the space that follows each ';' separator.
                        request.AddCookie(Item_Array[0].Trim(), Item_Array[1].Trim());
                    }
                }
                catch
                {
                }
            }
            IRestResponse response = client.Execute(request);
            // RestSharp stores transport failures on the response instead of throwing from
            // Execute, so they are rethrown here to reach the wrappers' catch blocks.
            if (response.ErrorException != null) throw response.ErrorException;
            return response.Content;
        }

        /// <summary>
        /// Http Post
        /// </summary>
        /// <param name="url">POST地址</param>
        /// <param name="PostData">POST带的参数</param>
        /// <param name="cookie">cookie</param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string POST(string url, string PostData, string cookie)
        {
            // Unlike the GET path, no user agent, Referer or timeouts are set here, so RestSharp
            // defaults apply.
            RestClient client = new RestClient(url);
            RestRequest request = new RestRequest(Method.POST);
            request.AddHeader("content-type", "application/x-www-form-urlencoded");
            request.AddHeader("cache-control", "no-cache");
            // Cookie parsing matches the GET path, except that names containing "Domain" are also
            // sent. Malformed pieces are still skipped silently.
            string[] Cookie_Array = cookie.Split(';');
            for (int i = 0; i < Cookie_Array.Length; i++)
            {
                try
                {
                    string[] Item_Array = Cookie_Array[i].Split(new char[] { '=' }, 2);
                    request.AddCookie(Item_Array[0].Trim(), Item_Array[1].Trim());
                }
                catch
                {
                }
            }
            // PostData is sent unchanged as the body, so it must already be form-encoded, for
            // example "a=1&b=2".
            request.AddParameter("application/x-www-form-urlencoded", PostData, ParameterType.RequestBody);
            IRestResponse response = client.Execute(request);
            if (response.ErrorException != null) throw response.ErrorException;
            return response.Content;
        }

        /// <summary>
        /// 公用获取字符串中间 
        /// </summary>
        /// <param name="shuju">原字符串</param>
        /// <param name="tou">开始位置</param>
        /// <param name="wei">结束位</param>
        /// <param name="pd">是否保留首尾</param>
        /// <param name="weiyi">偏移量</param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetString(string shuju, string tou, string wei, bool pd, int weiyi = 0)
        {
            // Any failure inside, such as a start delimiter that is not found, becomes an empty
            // result in the catch.
            try
            {
                string z;
                // An empty start delimiter becomes the leading marker added below, so the cut
                // starts at the beginning of the text.
                if (tou == string.Empty)
                {
                    tou = "~%¥#@!~";
                }
                // An empty end delimiter becomes the trailing marker, so the cut runs to the end
                // of the text.
                if (wei == string.Empty)
                {
                    wei = "@!#¥%~!@";
                }
                // Wrapping the text in the two fixed markers gives the empty-delimiter cases
                // something to find. The markers are stripped again before returning.
                shuju = "~%¥#@!~" + shuju + "@!#¥%~!@";
                if (pd)
                {
                    // Keeps everything from the first start delimiter onward. If the delimiter is
                    // absent, IndexOf returns -1, Substring throws, and the result is "".
                    z = shuju.Substring(shuju.IndexOf(tou), shuju.Length - shuju.IndexOf(tou));
                    // Cuts at the first end delimiter after the start, plus weiyi extra
                    // characters. For "a<b>c" with "<", ">" and weiyi 0, the tail is "<b>c" plus
                    // the marker, the end index is 2, and the length is 2 + 0 + 1 = 3, giving
                    // "<b>". With weiyi 1 the result is "<b>c".
                    z = z.Substring(0, z.IndexOf(wei) + weiyi + wei.Length);
                }
                else
                {
                    // Same cut as the pd branch; the delimiters are removed afterwards.
                    z = shuju.Substring(shuju.IndexOf(tou), shuju.Length - shuju.IndexOf(tou));
                    z = z.Substring(0, z.IndexOf(wei) + weiyi + wei.Length);
                    // The longer delimiter is removed first. Replace drops every occurrence inside
                    // the cut, not only the two ends, and Trim then strips surrounding whitespace,
                    // so "<b>" becomes "b".
                    if (tou.Length >= wei.Length)
                    {
                        z = z.Replace(tou, "").Replace(wei, "").Trim();
                    }
                    else
                    {
                        z = z.Replace(wei, "").Replace(tou, "").Trim();
                    }
                }
                // Removes any marker still present, for instance when an empty delimiter was
                // replaced by a marker and pd kept it.
                return z.Replace("@!#¥%~!@", "").Replace("~%¥#@!~", "");
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// 公用获取字符串中间（从最后一个开始位置截取）
        /// </summary>
        /// <param name="shuju">原字符串</param>
        /// <param name="tou">开始位置</param>
        /// <param name="wei">结束位</param>
        /// <param name="pd">是否保留首尾</param>
        /// <param name="weiyi">偏移量</param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetLastString(string shuju, string tou, string wei, bool pd, int weiyi)
        {
            // Works like GetString, except that the cut starts at the last start delimiter. The
            // end is still the first end delimiter after that point.
            try
            {
                if (tou == string.Empty)
                {
                    tou = "~%¥#@!~";
                }
                if (wei == string.Empty)
                {
                    wei = "@!#¥%~!@";
                }
                shuju = "~%¥#@!~" + shuju + "@!#¥%~!@";
                string str;
                if (pd)
                {
                    // For "<a>x<b>y" with "<" and ">", LastIndexOf picks the "<" before b. With pd
                    // true the result is "<b>"; with pd false it is "b".
                    str = shuju.Substring(shuju.LastIndexOf(tou), shuju.Length - shuju.LastIndexOf(tou));
                    str = str.Substring(0, str.IndexOf(wei) + weiyi + wei.Length);
                }
                else
                {
                    str = shuju.Substring(shuju.LastIndexOf(tou), shuju.Length - shuju.LastIndexOf(tou));
                    str = str.Substring(0, str.IndexOf(wei) + weiyi + wei.Length);
                    if (tou.Length >= wei.Length)
                    {
                        str = str.Replace(tou, "").Replace(wei, "").Trim();
                    }
                    else
                    {
                        str = str.Replace(wei, "").Replace(tou, "").Trim();
                    }
                }

                return str.Replace("@!#¥%~!@", "").Replace("~%¥#@!~", "");
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// a.转时间戳 本地时间转时间戳,例如：2017-07-05 03：47：12，转成时间戳格式后得时间戳为“1499198832”。数字为：从1970年1月1日0点0分0秒始计时的秒数，由于时差关系，此时间戳会有8小时的误差。
        ///   如果是毫秒（3位）则为time/1000
        /// </summary>
        /// <param name="time"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static int ConvertDateTimeInt(DateTime time)
        {
            // The epoch goes through the current time zone's conversion, so the result counts
            // seconds from the epoch as expressed in local time.
            DateTime startTime = TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1));
            TimeSpan toNow = time.Subtract(startTime);
            // The cast drops fractional seconds, so 12.9 seconds after the epoch gives 12.
            int timeStamp = (int)toNow.TotalSeconds;
            return timeStamp;
        }
        /// <summary>
        /// b.时间戳转时间 c#格式化为2017-07-05 03：47：12；js格式化为2017-07-05 11:47:12
        /// </summary>
        /// <param name="timeStamp"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static DateTime GetTime(string timeStamp)
        {
            DateTime dtStart = TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1));
            // Appending seven zeros multiplies the seconds by 10,000,000, the number of
            // 100-nanosecond ticks per second, so "1499198832" becomes 14991988320000000 ticks.
            // Empty or null input concatenates to "0000000" and returns the epoch itself.
            // Non-digit input makes Parse throw, and nothing here catches it.
            long lTime = long.Parse(timeStamp + "0000000");
            TimeSpan toNow = new TimeSpan(lTime);
            // Adds the span to the same locally converted epoch that ConvertDateTimeInt uses, so
            // the two methods round-trip whole seconds.
            return dtStart.Add(toNow);
        }

        /// <summary>
        /// 获取文件版本
        /// </summary>
        /// <param name="FilePath"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static int GetVer(string FilePath)
        {
            try
            {

                FileVersionInfo fileVersionInfo = FileVersionInfo.GetVersionInfo(FilePath);

                // Major and minor parts are joined as text before parsing, so version 2.5 yields
                // 25 and version 3.14 yields 314. Build and revision are ignored.
                return Convert.ToInt32(fileVersionInfo.FileMajorPart.ToString() + fileVersionInfo.FileMinorPart);
            }
            catch
            {
                // A missing file or any other failure yields 99999999.
                return 99999999;
            }

        }

        //GetMD5HashFromFile
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetMD5HashFromFile(string fileName, bool retError = false)
        {
            try
            {
                byte[] retVal;
                // FileShare.ReadWrite lets the file be hashed while another handle has it open for
                // writing.
                using (FileStream file = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    MD5 md5 = new MD5CryptoServiceProvider();
                    retVal = md5.ComputeHash(file);
                }

                StringBuilder sb = new StringBuilder();
                for (int i = 0; i < retVal.Length; i++)
                {
                    // "x2" writes each of the 16 hash bytes as two lowercase hex digits, giving a
                    // 32-character string.
                    sb.Append(retVal[i].ToString("x2"));
                }
                return sb.ToString();
            }
            catch (Exception ex)
            {
                // With retError the exception goes to the caller. Otherwise a failure returns "",
                // which FfmpegIsReady checks for.
                if (retError) throw ex; else return "";
            }
        }

        //Get_MD5
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string Get_MD5(string str, bool code)
        {
            if (code)
            {

                // The 32-character upper-case hex is trimmed to characters 8 through 23, the
                // 16-character middle part.
                return MD5Hash(str).ToUpper().Substring(8, 16);
            }
            else
            {
                return MD5Hash(str).ToUpper();
            }
        }
        /// <summary>
        /// 获取MD5签名结果
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string MD5Hash(string encypStr)
        {
            // The text is hashed as its UTF-8 bytes, so non-ASCII characters hash by their UTF-8
            // encoding.
            byte[] ValueByte = Encoding.GetEncoding("UTF-8").GetBytes(encypStr);

            MD5 md5 = new MD5CryptoServiceProvider();
            byte[] retVal = md5.ComputeHash(ValueByte);
            string md5Str = "";
            for (int i = 0; i < retVal.Length; i++)
            {
                // Produces lowercase hex; Get_MD5 upper-cases it.
                md5Str = md5Str + retVal[i].ToString("x2");
            }

            return md5Str;
        }

        //杀死进程
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void KillProcess(string Name)
        {
            System.Diagnostics.Process[] processes = System.Diagnostics.Process.GetProcesses();

            for (int i = 0; i < processes.Length; i++)
            {
                System.Diagnostics.Process aprocess = processes[i];

                try
                {
                    // Matching is a case-insensitive substring test. "note" matches any process
                    // whose name contains it, and an empty Name matches every process.
                    if (aprocess.ProcessName.ToLower().Contains(Name.ToLower()))
                    {
                        // Processes that cannot be read or killed, for example because they exit
                        // first or access is denied, are skipped by the empty catch.
                        aprocess.Kill();
                    }
                }
                catch
                {
                }
            }
        }

        //设置日志 
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void SetLog(int Av, double P, int Type, string Data)
        {
            string logFile;
            // Retries until a write succeeds or PublicVar.IsExit becomes true. If IsExit is
            // already true on entry, nothing is written.
            while (!PublicVar.IsExit)
            {
                try
                {
                    string AppPath = System.Windows.Forms.Application.StartupPath + "\\Log";
                    if (Directory.Exists(AppPath))
                    {
                        // There is one file per Av, Type and P: Av 123, Type 1 and P 2 append to
                        // "日志-AV123-Type1-P2.txt" in the Log folder.
                        logFile = AppPath + string.Format("\\日志-AV{0}-Type{1}-P{2}.txt", Av, Type, P);
                    }
                    else
                    {
                        Directory.CreateDirectory(AppPath);
                        logFile = AppPath + string.Format("\\日志-AV{0}-Type{1}-P{2}.txt", Av, Type, P);
                    }
                    // Each entry is a separator line, a carriage return, the timestamp and the
                    // data, appended with no trailing newline.
                    File.AppendAllText(logFile, "==================================================================================" + "\r" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + ":" + Data);
                    return;
                }
                catch
                {
                }
                // A failed attempt, such as one against a locked file, waits one second before the
                // next try.
                Thread.Sleep(1000);
            }
        }

        /// <summary>
        /// 下载文件
        /// </summary>
        /// <param name="Url"></param>
        /// <param name="FilePath"></param>
        /// <param name="maxError"></param>
        /// <param name="errorSleepTime"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void DownFile(string Url, string FilePath, int maxError = 0, int errorSleepTime = 0)
        {
            int errorCount = 0;
            // Creates the target's folder before the first attempt so the .down file can be
            // created.
            CheckDownloadDir(FilePath);
            // Allows maxError + 1 attempts, so the defaults give exactly one. After the last
            // failure the method returns without throwing, so a failed download shows only as a
            // missing or unchanged FilePath.
            while (errorCount <= maxError)
            {
                try
                {
                    HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(Url);
                    httpWebRequest.Method = "GET";
                    httpWebRequest.Headers.Set("Accept-Language", PublicConfig.Accept_Language);
                    httpWebRequest.UserAgent = PublicConfig.HTTP_UserAgent;
                    httpWebRequest.Referer = Url;
                    httpWebRequest.CookieContainer = new CookieContainer();
                    // Limits each read or write to two minutes. No overall Timeout is set, so
                    // HttpWebRequest's default applies to getting the response.
                    httpWebRequest.ReadWriteTimeout = 120000;

                    using (HttpWebResponse webResponse = (HttpWebResponse)httpWebRequest.GetResponse())
                    {
                        //创建本地文件写入流
                        // The request asks for the whole file, so each try starts a new .down file.
                        using (Stream Inputstream = webResponse.GetResponseStream())
                        using (System.IO.FileStream fs = new System.IO.FileStream(FilePath + ".down", FileMode.Create))
                        {
                            // Copies the body in 10 KB chunks until Read returns 0 at end of
                            // stream.
                            byte[] bArr = new byte[1024 * 10];
                            int size = Inputstream.Read(bArr, 0, bArr.Length);
                            while (size > 0)
                            {
                                fs.Write(bArr, 0, size);
                                size = Inputstream.Read(bArr, 0, bArr.Length);
                            }
                        }
                        webResponse.Close();
                        httpWebRequest.Abort();
                    }
                    // The using blocks have closed the .down stream by now, so it can be copied.
                    // FilePath is replaced only after a full body is written, so an interrupted
                    // download never overwrites an existing FilePath. The .down file is then
                    // deleted.
                    File.Copy(FilePath + ".down", FilePath, true);
                    File.Delete(FilePath + ".down");
                    return;
                }
                catch (Exception)
                {
                    //如果下载异常，则等待后重试
                    errorCount++;
                    // The pause follows every failure, including the last one, before the loop
                    // condition stops retrying.
                    Thread.Sleep(errorSleepTime);
                    continue;
                }
            }
        }

        #region 转换编码，用于Unicode
        /// <summary>
        /// 将 escape 字符串解码为 GB2312格式的 string
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string ToGB2312(string str)
        {
            // Finds JavaScript escape()-style sequences %uXXXX. The two groups are the high and
            // low bytes of one UTF-16 code unit.
            MatchCollection matches = Regex.Matches(str, "%u([a-fA-F0-9]{2})([a-fA-F0-9]{2})", RegexOptions.IgnoreCase | RegexOptions.Compiled);
            byte[] bytes = new byte[2];
            foreach (Match match in matches)
            {
                // Bytes are stored low byte first because Encoding.Unicode is UTF-16
                // little-endian: "%u4E2D" gives bytes 0x2D, 0x4E and the character U+4E2D.
                bytes[0] = (byte)int.Parse(match.Groups[2].Value, System.Globalization.NumberStyles.HexNumber);
                bytes[1] = (byte)int.Parse(match.Groups[1].Value, System.Globalization.NumberStyles.HexNumber);
                // Replace swaps every copy of this sequence at once, so a repeated match later in
                // the loop finds nothing left to replace.
                str = str.Replace(match.ToString(), Encoding.Unicode.GetString(bytes));
            }
            // Removes every backslash from the result, not only those next to escapes.
            return str.Replace(@"\", "");
        }
        #endregion


        /// <summary>
        /// 跳转前302URL
        /// </summary>
        /// <param name="Url"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string Get302Url(string Url)
        {
            try
            {
                HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(Url);
                httpWebRequest.Referer = Url;
                // Disabling redirects keeps the 3xx response, so its Location header can be read
                // instead of being followed.
                httpWebRequest.AllowAutoRedirect = false;
                WebResponse webResponse = httpWebRequest.GetResponse();
                using (webResponse)
                {
                    string url = webResponse.Headers["Location"];
                    if (url == null)
                    {
                        // A response without Location, such as a plain 200, yields an empty
                        // string.
                        return string.Empty;
                    }
                    return url;
                }
            }
            catch
            {
                // Request failures, including error status codes that make GetResponse throw, also
                // yield an empty string.
                return "";
            }
        }

        #region MAKEMD5加密解密

        /// <summary>
        /// 返回MD5值
        /// </summary>
        /// <param name="original"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static byte[] MakeMD5(byte[] original)
        {
            MD5CryptoServiceProvider provider = null;
            byte[] buffer;
            try
            {
                provider = new MD5CryptoServiceProvider();
                // Returns the 16-byte digest, which Encrypt and Decrypt use directly as the
                // TripleDES key.
                buffer = provider.ComputeHash(original);
            }
            finally
            {
                provider = null;
            }
            return buffer;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static byte[] Encrypt(byte[] original, byte[] key)
        {
            TripleDESCryptoServiceProvider des = new TripleDESCryptoServiceProvider();
            // A 16-byte key selects two-key TripleDES. A key of any length is first hashed to 16
            // bytes.
            des.Key = MakeMD5(key);
            // ECB mode uses no IV. Padding stays at the provider default, PKCS7, so the output is
            // a multiple of 8 bytes: 5 bytes in gives 8 out, and 8 bytes in gives 16 out.
            des.Mode = CipherMode.ECB;
            return des.CreateEncryptor().TransformFinalBlock(original, 0, original.Length);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static byte[] Decrypt(byte[] encrypted, byte[] key)
        {
            TripleDESCryptoServiceProvider des = new TripleDESCryptoServiceProvider();
            des.Key = MakeMD5(key);
            des.Mode = CipherMode.ECB;
            // Decryption needs the same key bytes. A wrong key normally fails the padding check
            // and throws, which the string Decrypt turns into "".
            return des.CreateDecryptor().TransformFinalBlock(encrypted, 0, encrypted.Length);
        }

        /// <summary>
        /// Uses the built-in key string encoded with Encoding.Default, the same key bytes the
        /// string overloads use, so byte and string results stay compatible.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static byte[] Encrypt(byte[] original) => Encrypt(original, Encoding.Default.GetBytes("ENCRYPTION-KEY-PLACEHOLDER"));

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static byte[] Decrypt(byte[] encrypted) => Decrypt(encrypted, Encoding.Default.GetBytes("ENCRYPTION-KEY-PLACEHOLDER"));

        #endregion

        #region 加密解密

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string Encrypt(string original)
        {
            try
            {
                return Encrypt(original, "ENCRYPTION-KEY-PLACEHOLDER");
            }
            catch (Exception ex)
            {
                // On failure the exception text is returned in place of ciphertext, so callers
                // receive a string either way.
                return ex.ToString();
            }
        }

        /// <summary>
        /// This overload and the two below supply the built-in key or Encoding.Default, then
        /// forward to the three-argument Decrypt.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string Decrypt(string original) => Decrypt(original, "ENCRYPTION-KEY-PLACEHOLDER", Encoding.Default);
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string Decrypt(string original, string key) => Decrypt(original, key, Encoding.Default);

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string Decrypt(string original, Encoding encoding) => Decrypt(original, "ENCRYPTION-KEY-PLACEHOLDER", encoding);


        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string Encrypt(string original, string key)
        {
            try
            {
                // Plaintext and key are both encoded with Encoding.Default, whose code page
                // depends on the machine and runtime, so the ciphertext depends on that setting
                // too.
                byte[] buf = Encoding.Default.GetBytes(original);
                byte[] bKey = Encoding.Default.GetBytes(key);
                // The ciphertext bytes are returned as Base64 text.
                return Convert.ToBase64String(Encrypt(buf, bKey));
            }
            catch (Exception ex)
            {
                return ex.ToString();
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string Decrypt(string encrypted, string key, Encoding encoding)
        {
            try
            {
                // Invalid Base64, a wrong key or bad padding all throw, and each becomes "" in the
                // catch below.
                byte[] buf = Convert.FromBase64String(encrypted);
                byte[] bKey = Encoding.Default.GetBytes(key);
                // Only the plaintext decoding can be chosen; the key is always Encoding.Default
                // bytes. Text from Encrypt(string) round-trips only when encoding matches
                // Encoding.Default.
                return encoding.GetString(Decrypt(buf, bKey));
            }
            catch
            {
                return "";
            }
        }
        #endregion

        /// <summary>
        /// 返回格式化后的文件长度
        /// </summary>
        /// <param name="len"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string FormatSize(double len)
        {
            string[] units = {"B", "K", "M", "G"};
            int unit = 0;
            // Divides by 1024 until the value is under 1024 or the unit reaches G. 1536 gives
            // "1.5K", 1048576 gives "1M", and 5 TB stays in G as "5120G".
            while (len >= 1024 && unit + 1 < units.Length)
            {
                len /= 1024;
                unit++;
            }
            // No rounding is applied, so 1000000 prints the full double, "976.5625K".
            return $"{len}{units[unit]}";
        }

        /// <summary>
        /// 文件名字符过滤器?|\/:*<>"
        /// </summary>
        /// <param name="Name"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string FormatFileName(string Name)
        {
            // Covers the characters Windows forbids in file names, plus tabs, line breaks, spaces
            // and two HTML entities.
            string[] arrRegPattern = { "?", "|", "\\", "/", ":", "*", "<", ">", "\"", "\r", "\n", "\t", " ",
                                        "&nbsp;", "&amp;"};

            foreach (string strArrRegPattern in arrRegPattern)
            {
                Name = Name.Replace(strArrRegPattern, "");
            }
            // Entities other than the two removed above are decoded here, e.g. "a&lt;b" becomes
            // "a<b", and the loop below then yields "ab".
            string str = HttpUtility.HtmlDecode(Name);
            // 解码出来的字符也要过滤
            foreach (string strArrRegPattern in arrRegPattern)
            {
                str = str.Replace(strArrRegPattern, "");
            }
            return str;
        }

        /// <summary>
        /// 预设视频路径
        /// </summary>
        /// <param name="P"></param>
        /// <param name="Name"></param>
        /// <param name="PName"></param>
        /// <param name="Av"></param>
        /// <param name="Extension"></param>
        /// <param name="dirPath"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetFilePath(double P, string Name, string PName, int Av, string Extension, string dirPath = "")
        {
            // A part title matching this pattern is dropped from the name.
            if (Regex.IsMatch(PName, "av(.*?)是哪一天"))
            {
                PName = "";
            }
            if (Name != null)
            {
                // Name is capped at 50 characters and PName at 40 before they are combined.
                if (Name.Length > 50)
                {
                    Name = Name.Substring(0, 50);
                }
            }
            if (dirPath != null)
            {
                // If the target folder path already contains the title, the title is left out of
                // the file name.
                if (dirPath.Contains(Name))
                {
                    Name = "";
                }
            }
            Name = FormatFileName(Name);
            if (PName != null)
            {
                if (PName.Length > 40)
                {
                    PName = PName.Substring(0, 40);
                }
            }
            // dirPath, or PublicConfig.DownloadDir when it is empty, is prefixed as-is, so it
            // needs a trailing separator. Dir "D:\dl\", Name "Song", PName "Intro", Av 123, P 2
            // and Extension "mp4" give "D:\dl\Song Intro.123.P2.mp4".
            string path = string.Format("{0}{1}.{2}.P{3}.{4}", string.IsNullOrEmpty(dirPath) ? PublicConfig.DownloadDir : dirPath, GetFileName(P, Name, PName), Av, P, Extension);

            return path;
        }
        /// <summary>
        /// 获取视频大小
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static long GetFileLength(string Url)
        {
            try
            {
                HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(Url);
                httpWebRequest.UserAgent = PublicConfig.HTTP_UserAgent;
                httpWebRequest.Referer = "https://www.bilibili.com";
                httpWebRequest.Headers.Add("Accept-Language", PublicConfig.Accept_Language);
                // A full GET is issued, but only the headers are used; the request is aborted
                // without reading the body.
                HttpWebResponse webResponse = (HttpWebResponse)httpWebRequest.GetResponse();
                // ContentLength is -1 when the server sends no Content-Length header. Any request
                // failure returns 0 instead.
                long ContentLength = webResponse.ContentLength;
                httpWebRequest.Abort();
                webResponse.Close();
                return ContentLength;
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// 注册URL协议
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool RegProtocol()
        {
            try
            {
                // HKEY_CLASSES_Root
                RegistryKey oRegistryKey = Microsoft.Win32.Registry.ClassesRoot.CreateSubKey("bili");
                RegistryKey RegistryKey2 = oRegistryKey.CreateSubKey("shell");
                RegistryKey RegistryKey3 = RegistryKey2.CreateSubKey("open");
                RegistryKey RegistryKey4 = RegistryKey3.CreateSubKey("command");
                // An empty "URL Protocol" value marks the bili key as a URL scheme handler, so
                // bili: links launch the command below.
                oRegistryKey.SetValue("URL Protocol", "");
                // The command is the quoted executable path followed by "%1", which Windows
                // replaces with the full link being opened.
                RegistryKey4.SetValue("", "\"" + System.Windows.Forms.Application.ExecutablePath + "\" \"%1\"");
                return true;
            }
            catch
            {
            }
            // Any registry failure, such as lacking write permission for HKEY_CLASSES_ROOT,
            // returns false.
            return false;
        }

        /// <summary>
        /// Ffmpeg是否已经下载
        /// </summary>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool FfmpegIsReady()
        {
            if (File.Exists(PublicConfig.FFMPEGFilePath))
            {
                // Both hashes are upper-cased, so the comparison ignores hex letter case. An
                // unreadable file hashes to "" and counts as not ready.
                var str = GetMD5HashFromFile(PublicConfig.FFMPEGFilePath).ToUpper();
                if (str == "")
                {
                    return false;
                }
                return (str == PublicConfig.FFMPEGFileMD5.ToUpper());
            }
            return false;
        }

        //快捷获取目录大小
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static long GetDirLength(string dirPath) => GetFileSize.GetDirectorySpace(dirPath);

        /// <summary>
        /// 返回格式化后的文件大小
        /// </summary>
        /// <param name="fileSize"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string FormatFileSize(Int64 fileSize)
        {
            if (fileSize < 0)
            {
                // Negative sizes throw instead of being formatted.
                throw new ArgumentOutOfRangeException("FileSize");
            }
            else if (fileSize >= 1024 * 1024 * 1024)
            {
                // The thresholds pick the largest unit reached and show two decimals. 1536 gives
                // "1.50 KB", 5242880 gives "5.00 MB", and 500 gives "500 B".
                return string.Format("{0:########0.00} GB", ((Double)fileSize) / (1024 * 1024 * 1024));
            }
            else if (fileSize >= 1024 * 1024)
            {
                return string.Format("{0:####0.00} MB", ((Double)fileSize) / (1024 * 1024));
            }
            else if (fileSize >= 1024)
            {
                return string.Format("{0:####0.00} KB", ((Double)fileSize) / 1024);
            }
            else
            {
                return string.Format("{0} B", fileSize);
            }
        }

        /// <summary>
        /// 明文随机数
        /// </summary>
        /// <param name="Start_Int"></param>
        /// <param name="End_Int"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static int Get_Rand_Int(int Start_Int, int End_Int)
        {
            // A fresh Random is seeded from a new GUID's hash on every call, so rapid calls do not
            // share a clock-based seed.
            Random SeedObjectA = new Random(Guid.NewGuid().GetHashCode());
            // End_Int is exclusive, so (1, 10) returns 1 to 9. A Start_Int greater than End_Int
            // throws ArgumentOutOfRangeException.
            return SeedObjectA.Next(Start_Int, End_Int);
        }

        /// <summary>
        /// 获取文件名
        /// </summary>
        /// <param name="Info"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetFileName(BiliPInfo Info)
        {
            string FileName;
            // If Name already contains PName (an empty PName always counts), the part number is
            // prefixed unless present: P 3 with Name "Album" gives "3.Album", while "3.Album"
            // stays as is. Otherwise Name and PName are joined by a space, with no character
            // filtering.
            if (Info.Name.Contains(Info.PName))
            {
                if (Info.Name.StartsWith(Info.P + "."))
                {
                    FileName = Info.Name;
                }
                else
                {
                    FileName = string.Format("{0}.{1}", Info.P, Info.Name);
                }
            }
            else
            {
                FileName = Info.Name + " " + Info.PName;
            }
            return FileName;
        }
        /// <summary>
        /// 获取文件名,预设来自临时文件
        /// </summary>
        /// <param name="P"></param>
        /// <param name="Name"></param>
        /// <param name="PName"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetFileName(double P, string Name, string PName)
        {
            // Same rule as the BiliPInfo overload, but each part goes through FormatFileName. An
            // empty Name that does not contain PName yields just the cleaned PName.
            if (Name.Contains(PName))
            {
                // The prefix check uses the unfiltered Name, so with P 2 the Name "2.Song" is kept
                // as is and "Song" becomes "2.Song".
                if (Name.StartsWith(P + "."))
                {
                    return FormatFileName(Name);
                }
                return string.Format("{0}.{1}", P, FormatFileName(Name));
            }
            else
            {
                if (Name == "")
                {
                    return FormatFileName(PName) ?? "";
                }
                return FormatFileName(Name) + " " + FormatFileName(PName);
            }
        }

        /// <summary>
        /// 获取临时文件名
        /// </summary>
        /// <param name="Pinfo"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetTempFilePath(BiliPInfo Pinfo) => $"{PublicConfig.TempDir}{Pinfo.Av}_{Pinfo.P}_{Pinfo.Cid}.xml.{Pinfo.Type.ToLower()}";
        #region
        /// <summary>
        /// 预设直辖市
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetProvinces(string name)
        {
            string result;
            // The names are checked in fixed order and the first match wins. The result is
            // PinYinConverter's output for that city name, or "" when none of the four appears.
            if (name.Contains("北京"))
            {
                result = PinYinConverter.Get("北京");
            }
            else if (name.Contains("上海"))
            {
                result = PinYinConverter.Get("上海");
            }
            else if (name.Contains("天津"))
            {
                result = PinYinConverter.Get("天津");
            }
            else if (name.Contains("重庆"))
            {
                result = PinYinConverter.Get("重庆");
            }
            else
            {
                result = "";
            }
            return result;
        }
        #endregion

        /// <summary>
        /// 图片转Image
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="Stretch"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static System.Windows.Media.ImageBrush ImageFileToImageBrush(string filePath, System.Windows.Media.Stretch Stretch = System.Windows.Media.Stretch.UniformToFill)
        {
            // FileMode.Open throws if the file does not exist, and nothing here catches it.
            using (System.IO.FileStream fs = new System.IO.FileStream(filePath, System.IO.FileMode.Open))
            {
                System.Windows.Media.Imaging.BitmapImage bitmap = new System.Windows.Media.Imaging.BitmapImage();
                {
                    bitmap.BeginInit();
                    // OnLoad reads the whole image during EndInit, so the using block can close
                    // the file stream while the bitmap stays usable.
                    bitmap.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
                    bitmap.StreamSource = fs;
                    bitmap.EndInit();
                    // Freezing makes the bitmap read-only and usable from threads other than the
                    // one that created it.
                    bitmap.Freeze();
                    System.Windows.Media.ImageBrush imageBrush = new System.Windows.Media.ImageBrush();
                    imageBrush.ImageSource = bitmap;
                    imageBrush.Stretch = Stretch;
                    return imageBrush;
                }
            }
        }

        //GetDicValue
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Object GetDicValue(Dictionary<string, object> dic, string key)
        {
            // A missing key returns string.Empty, the same value a stored empty string would give.
            // A null dic throws.
            if (dic.ContainsKey(key))
            {
                return dic[key];
            }
            else
                return string.Empty;

        }

        #region Bitmap转为ImageSource
        /// <summary>  
        /// 把Bitmap转为ImageSource  
        /// </summary>  
        /// <param name="bitmap"></param>  
        /// <returns></returns>  
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ImageSource ChangeBitmapToImageSource(Bitmap bitmap)
        {
            try
            {
                // GetHbitmap creates a GDI bitmap handle the caller owns. The pixels are copied
                // into the WPF source, then DeleteObject frees the handle to release GDI memory.
                IntPtr ptr = bitmap.GetHbitmap();
                ImageSource imageSource = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(ptr, IntPtr.Zero, System.Windows.Int32Rect.Empty, System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());
                DeleteObject(ptr);
                return imageSource;
            }
            catch
            {
                // Any failure returns null. The Bitmap passed in is not disposed here.
                return null;
            }
        }

        /// <summary>  
        /// Bitmap转ImageSource  
        /// </summary>  
        /// <param name="filePath">Bitmap图片文件</param>  
        /// <param name="delFile">转换之后是否删除文件</param>  
        /// <returns></returns>  
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ImageSource ChangeBitmapToImageSource(string filePath, bool delFile = true)
        {
            // Image.FromFile keeps the file locked until the image is disposed, so Dispose has to
            // come before the delete below.
            Bitmap bitmap = System.Drawing.Image.FromFile(filePath) as Bitmap;
            IntPtr ptr = bitmap.GetHbitmap();
            ImageSource imageSource = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(ptr, IntPtr.Zero, System.Windows.Int32Rect.Empty, System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());
            DeleteObject(ptr);
            bitmap.Dispose();
            if (delFile)
            {
                try
                {
                    // A failed delete is ignored, and the converted image is still returned.
                    File.Delete(filePath);
                }
                catch { }
            }
            return imageSource;
        }
        /// <summary>
        /// 释放GetHbitmap得到的GDI位图
        /// </summary>
        [System.Runtime.InteropServices.DllImport("gdi32.dll")]
        private static extern bool DeleteObject(IntPtr hObject);
        #endregion Bitmap转为ImageSource

        /// <summary>
        /// 系统是否Windowx xp
        /// </summary>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool IsWinXPSystem()
        {
            return true;
        }

        //格式化时间秒为含义“00:00:00”
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string FormatSecondToHHmmss(int second)
        {
            try
            {
                // TimeSpan splits the seconds, but only the Hours component (0 to 23) is printed,
                // so 90000 seconds, one day and one hour, shows as "01:00:00".
                TimeSpan timeSpan = new TimeSpan(0, 0, second);
                string text = string.Empty;
                bool hasLeadingPart = false;
                // Leading zero parts are omitted: 3725 gives "01:02:05", 65 gives "01:05" and 5
                // gives "05".
                if (timeSpan.Hours > 0)
                {
                    hasLeadingPart = true;
                    text += timeSpan.Hours.ToString("00");
                }
                // Once hours are shown, minutes are always shown, so 3605 gives "01:00:05".
                if (hasLeadingPart || timeSpan.Minutes > 0)
                {
                    if (hasLeadingPart)
                    {
                        text += ":";
                    }
                    hasLeadingPart = true;
                    text += timeSpan.Minutes.ToString("00");
                }
                if (hasLeadingPart)
                {
                    text += ":";
                }
                text += timeSpan.Seconds.ToString("00");
                return text;
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// 获取网络图片
        /// </summary>
        /// <param name="Url"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static System.Drawing.Bitmap GetBytesImage(string Url, bool CutEllipse = false)
        {
            try
            {


                RestClient client = new RestClient(Url);
                client.UserAgent = PublicConfig.HTTP_UserAgent;
                client.ReadWriteTimeout = 15000;
                client.Timeout = 15000;
                RestRequest request = new RestRequest(Method.GET);
                // This fixed Referer is sent with every image request, whatever host Url points
                // to.
                request.AddHeader("Referer", "https://www.bilibili.com");

                IRestResponse response = client.Execute(request);

                // RawBytes is null when no body was received.
                byte[] contentBytes = response.RawBytes;

                if (contentBytes == null)
                {
                    return new System.Drawing.Bitmap(0, 0);
                }
                // The MemoryStream is left open because GDI+ may read the stream again while an
                // image made from it is in use.
                MemoryStream ms = new MemoryStream(contentBytes);
                System.Drawing.Image imgPhoto = System.Drawing.Image.FromStream(ms);


                if (CutEllipse)
                {
                    //圆形图形大小
                    var val = new System.Drawing.Size(imgPhoto.Width, imgPhoto.Height);
                    //原图区域
                    var rect = new System.Drawing.Rectangle(0, 0, imgPhoto.Width, imgPhoto.Height);
                    //显示的图象 
                    var bitmap = new System.Drawing.Bitmap(val.Width, val.Height);
                    //背景画图面板
                    using (var g = System.Drawing.Graphics.FromImage(bitmap))
                    {
                        // Clamp stops the texture from tiling, and the bitmap has the image's
                        // size, so both scale factors are 1. Filling an ellipse over the whole
                        // bitmap keeps the picture inside it and leaves the corners transparent.
                        using (System.Drawing.TextureBrush brush = new System.Drawing.TextureBrush(imgPhoto, System.Drawing.Drawing2D.WrapMode.Clamp, rect))
                        {
                            brush.ScaleTransform((float)bitmap.Width / rect.Width, (float)bitmap.Height / rect.Height);
                            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                            g.FillEllipse(brush, new System.Drawing.Rectangle(System.Drawing.Point.Empty, val));
                        }
                    }
                    imgPhoto.Dispose();
                    return bitmap;
                }
                else
                {
                    // Builds a separate Bitmap from the same stream so the decoded Image can be
                    // disposed.
                    var bitmap = new System.Drawing.Bitmap(ms);
                    imgPhoto.Dispose();
                    return bitmap;
                }
            }
            catch
            {
                // Decoding or drawing failures return null to the caller.
                return null;
            }
        }

        /// <summary>
        /// 用来获取文件图片
        /// </summary>
        /// <param name="Url"></param>
        /// <param name="CutEllipse"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetFileImage(string Url, bool CutEllipse = false)
        {
            RestClient client = new RestClient(Url);
            client.UserAgent = PublicConfig.HTTP_UserAgent;
            client.ReadWriteTimeout = 15000;
            client.Timeout = 15000;
            // The image is saved under an img folder in TempDir, named by PublicConfig.Random.
            // CheckDownloadDir creates that folder first.
            string absPath = PublicConfig.TempDir + "/img/" + PublicConfig.Random.ToString();
            CheckDownloadDir(absPath);
            RestRequest request = new RestRequest(Method.GET);

            IRestResponse response = client.Execute(request);

            byte[] contentBytes = response.RawBytes;

            // When no bytes arrive, the result is null instead of a path. Unlike GetBytesImage
            // there is no catch, so decode and save errors reach the caller.
            if (contentBytes == null)
            {
                return null;
            }
            MemoryStream ms = new MemoryStream(contentBytes);
            System.Drawing.Image imgPhoto = System.Drawing.Image.FromStream(ms);

            // Same ellipse cropping as GetBytesImage, but the result is saved to disk instead of
            // returned.
            if (CutEllipse)
            {
                //圆形图形大小
                var val = new System.Drawing.Size(imgPhoto.Width, imgPhoto.Height);
                //原图区域
                var rect = new System.Drawing.Rectangle(0, 0, imgPhoto.Width, imgPhoto.Height);
                //显示的图象 
                var bitmap = new System.Drawing.Bitmap(val.Width, val.Height);
                //背景画图面板
                using (var g = System.Drawing.Graphics.FromImage(bitmap))
                {
                    using (System.Drawing.TextureBrush brush = new System.Drawing.TextureBrush(imgPhoto, System.Drawing.Drawing2D.WrapMode.Clamp, rect))
                    {
                        brush.ScaleTransform((float)bitmap.Width / rect.Width, (float)bitmap.Height / rect.Height);
                        g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                        g.FillEllipse(brush, new System.Drawing.Rectangle(System.Drawing.Point.Empty, val));
                    }
                }
                bitmap.Save(absPath);
                bitmap.Dispose();
                imgPhoto.Dispose();
                return absPath;
            }

            // Without cropping, the decoded image is saved as it is.
            imgPhoto.Save(absPath);
            imgPhoto.Dispose();
            return absPath;
        }

        /// <summary>
        /// 获取磁盘总空间大小
        /// </summary>
        /// <param name="str_HardDiskName">盘符：C,D...</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static long GetHardDiskSpace(string str_HardDiskName)
        {
            // 2147483647 is returned when no drive matches.
            long totalSize = 2147483647;
            if (str_HardDiskName.Length > 1)
            {
                // Only the first character is kept, then upper-cased and given ":\", so "d", "D:"
                // and "data" all look for drive "D:\".
                str_HardDiskName = str_HardDiskName.Substring(0, 1);
            }
            str_HardDiskName = str_HardDiskName.ToUpper() + @":\";
            DriveInfo[] drives = DriveInfo.GetDrives();

            foreach (DriveInfo drive in drives)
            {
                if (drive.Name == str_HardDiskName)
                {
                    totalSize = drive.TotalSize;
                }
            }
            return totalSize;
        }

        /// <summary>
        /// 获取磁盘剩余空间
        /// </summary>
        /// <param name="str_HardDiskName">盘符：C,D...</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static long GetHardDiskFreeSpace(string str_HardDiskName)
        {
            // Same lookup as GetHardDiskSpace, but reads TotalFreeSpace, which counts free space
            // regardless of the user's disk quota.
            long freeSpace = 2147483647;
            if (str_HardDiskName.Length > 1)
            {
                str_HardDiskName = str_HardDiskName.Substring(0, 1);
            }
            str_HardDiskName = str_HardDiskName.ToUpper() + @":\";
            DriveInfo[] drives = DriveInfo.GetDrives();
            foreach (DriveInfo drive in drives)
            {
                if (drive.Name == str_HardDiskName)
                {
                    freeSpace = drive.TotalFreeSpace;
                }
            }
            return freeSpace;
        }

        /// <summary>
        /// 检查文件所在目录，不存在则创建
        /// </summary>
        /// <param name="filePath"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void CheckDownloadDir(string filePath)
        {
            // Errors such as an invalid path or denied access are swallowed, so they show up only
            // at the later file write.
            try
            {
                // filePath is treated as a file, so its parent folder is created along with any
                // missing folders above it. A folder path without a trailing separator creates
                // only that folder's parent.
                var file = new FileInfo(filePath);

                if (!file.Directory.Exists)
                {
                    file.Directory.Create();
                }
            }
            catch
            {

            }
        }


        /// <summary>
        /// 设置浏览器版本(IE)
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void SetIEVer()
        {
            try
            {
                // The value name is the running process name plus ".exe", because ProcessName
                // omits the extension.
                string str = Process.GetCurrentProcess().ProcessName + ".exe";
                RegistryKey oRegistryKey = Microsoft.Win32.Registry.CurrentUser;
                // Opens the per-user key with write access but never creates it, so nothing is
                // written if the key is missing.
                RegistryKey f = oRegistryKey.OpenSubKey(@"SOFTWARE\Microsoft\Internet Explorer\Main\FeatureControl\FEATURE_BROWSER_EMULATION", RegistryKeyPermissionCheck.ReadWriteSubTree);
                if (f != null)
                {
                    try
                    {
                        // Writes 9999 as the value for this executable. Write errors are printed
                        // to the console, and all other errors are ignored.
                        f.SetValue(str, 9999);
                        f.Close();
                    }
                    catch (Exception e)
                    {
                        Console.Write(e.Message);
                    }
                }
            }
            catch
            {
            }
        }
        #region 图片转base64
        /// <summary>
        /// 图片转base64（去掉图片base64编码前部分。如：截取data:image/jpeg;base64, 之后的字符）
        /// </summary>
        /// <param name="bmp"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetBase64FromImage(System.Drawing.Bitmap bmp)
        {
            string base64 = "";
            try
            {

                MemoryStream memoryStream = new MemoryStream();
                // Always re-encodes as JPEG, whatever the source format, so transparency is lost.
                bmp.Save(memoryStream, System.Drawing.Imaging.ImageFormat.Jpeg);
                byte[] buff = new byte[memoryStream.Length];
                memoryStream.Position = 0;
                memoryStream.Read(buff, 0, (int)memoryStream.Length);
                memoryStream.Close();
                base64 = Convert.ToBase64String(buff);

            }
            catch (Exception)
            {
                // Any failure is replaced by a new exception with a fixed message, and the caught
                // exception is not attached.
                throw new Exception("图片转base64处理出错：");
            }
            return base64;
        }
        #endregion

    }
}
