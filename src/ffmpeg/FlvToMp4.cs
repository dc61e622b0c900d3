/*
 * Converts an FLV file to MP4 by running ffmpeg as a child process that copies the audio and video
 * streams into a new file beside the source, then deletes the source. Start runs Run on a
 * background thread. Run starts the process and a second background thread running timeRead, which
 * parses ffmpeg's stderr for the total duration and the current time to update progress and
 * progressStr. Run then waits for the process and the reader, throws on a non-zero exit code, and
 * otherwise calls delFromFile. Threads share state through public flags: isComplete marks the end
 * of either path, isError and errStr describe a failure, and isExit is set once deletion ends.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Text.RegularExpressions;

namespace Common.ffmpeg
{
    public class FlvToMp4
    {
        public bool isComplete = false;
        public bool isExit = false;
        /// <summary>
        /// Set only by the catch in Run, together with isComplete.
        /// </summary>
        public bool isError = false;
        public string errStr = "";//错误描述

        public string progressStr = "";//进度
        public float progress = 0;//百分比

        //原始FLV地址
        string fromFilePath = "";
        /// <summary>
        /// 输出MP4地址
        /// </summary>
        string outputFilePath = "";
        //程序路径
        string exePath = PublicConfig.FFMPEGFilePath;

        List<string> commondList = new List<string>();

        //视频总长
        long duration = 0;

        //转换进程
        Process process = new Process();

        /// <summary>
        /// Wraps each item in spaces and joins them, so ["-i","a"] gives " -i  a ".
        /// </summary>
        string CommondStr(List<string> l)
        {
            StringBuilder sb = new StringBuilder();
            foreach (var str in l)
            {
                sb.Append(" " + str + " ");
            }
            return sb.ToString();
        }

        /// <summary>
        /// FLV转MP4
        /// </summary>
        /// <param name="_fromFilePath">原FLV地址</param>
        public FlvToMp4(string _fromFilePath)
        {
            fromFilePath = _fromFilePath;

            // Appends rather than replaces the extension, so "a.flv" becomes "a.flv.mp4".
            outputFilePath = _fromFilePath + ".mp4";//转换后文件名
        }

        public void Start()
        {
            // Start returns at once; being a background thread, the worker does not keep the
            // application alive.
            Thread thread = new Thread(this.Run);
            thread.IsBackground = true;
            thread.Start();
        }

        //启动视频转换过程
        private void Run()
        {
            NewC.CheckDownloadDir(outputFilePath);

            try
            {
                process.StartInfo.FileName = exePath;

                // "copy" for both codecs remuxes the streams without re-encoding, so only the
                // container changes.
                process.StartInfo.Arguments = string.Format("-i \"{0}\" -vcodec copy -acodec copy \"{1}\"", fromFilePath, outputFilePath);
                process.StartInfo.UseShellExecute = false;//是否使用操作系统shell启动
                process.StartInfo.CreateNoWindow = true;//不显示程序窗口
                // ffmpeg writes its header and progress lines to stderr, which timeRead reads
                // through this redirect.
                process.StartInfo.RedirectStandardError = true;

                process.Start();   //启动程序

                //开一个线程监视进度
                Thread thread = new Thread(this.timeRead);
                thread.IsBackground = true;
                thread.Start();

                // This blocks only this background thread until the converter exits, then until
                // its last progress line has been read.
                process.WaitForExit();
                thread.Join();
                if (process.ExitCode != 0)
                {
                    throw new Exception("ffmpeg 退出码：" + process.ExitCode);
                }
                process.Close();

                // 压缩完成后删除原视频
                delFromFile();
            }
            catch (Exception e)
            {
                // Setting isComplete as well stops the timeRead loop and marks the job finished;
                // isExit stays false on this path.
                isComplete = isError = true;
                errStr = e.Message;
            }
        }

        /// <summary>
        /// 视频转换进度读取
        /// </summary>
        private void timeRead()
        {
            // The loop runs until the stream ends, or until delFromFile or the error handler sets
            // isComplete.
            while (!isComplete)
            {
                try
                {
                    string line = process.StandardError.ReadLine();//StandardError
                    if (line == null)
                    {
                        break;
                    }
                    // Matches the header line "Duration: 00:08:20.04," after lowercasing,
                    // capturing the timestamp before the comma.
                    MatchCollection match = Regex.Matches(line.ToLower(), @"duration: (\d+:\d+:\d+\.\d+),+");
                    if (match.Count > 0)
                    {
                        duration = TimeSpan2Long(match[0].Groups[1].Value);
                    }
                    match = Regex.Matches(line.ToLower(), @"time=(\d+:\d+:\d+\.+\d+)");
                    if (match.Count > 0)
                    {
                        long timeNow = TimeSpan2Long(match[0].Groups[1].Value);
                        // Elapsed seconds over total seconds, so 250 of 500 gives 50.
                        progress = (float)timeNow / (float)duration * 100;
                        progressStr = string.Format(@"已经处理了{0}秒 总长{1}秒 {2}%", timeNow, duration, progress.ToString("0.00"));

                        if (match[0].ToString().Contains("END_MARKER_PLACEHOLDER"))
                        {
                            delFromFile();
                        }
                    }
                }
                catch { }
                // The loop ends with the stream. The sleep keeps the loop from spinning at full
                // speed.
                Thread.Sleep(10);
            }
        }

        private void delFromFile()
        {
            // The flag is set before deleting, so a second call returns at once and the source is
            // deleted at most once.
            if (isComplete)
            {
                return;
            }
            isComplete = true;
            // Deletion is retried until it succeeds or PublicVar.IsExit becomes true.
            while (PublicVar.IsExit == false)
            {
                try
                {
                    File.Delete(fromFilePath);
                    break;
                }
                catch
                {
                }
            }
            isExit = true;
        }

        /// <summary>
        /// 格式字符串(00:08:20.04-->500(s) )
        /// </summary>
        /// <returns></returns>
        private long TimeSpan2Long(string str)
        {
            // Rounded to whole seconds, so a last frame at 00:00:02.97 counts as 3.
            return (long)Math.Round(TimeSpan.Parse(str).TotalSeconds);
        }
    }
}
