/*
 * Remuxes a media file in place with ffmpeg, copying its streams into a new container under the
 * original path. The constructor renames the source to a .tmp sibling, Start runs the conversion
 * on a background thread, and run launches ffmpeg while doFFmpegProgress parses its stderr into
 * the public progress fields. On success finish deletes the temporary source; on failure the
 * source is moved back to its own name. Callers learn the outcome by polling isComplete, isError
 * and isExit.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Diagnostics;
using System.Threading;
using System.Text.RegularExpressions;

namespace Common.ffmpeg
{
    public class FormatMp4
    {
        /// <summary>
        /// Set by finish or by the error path in run; it also ends the progress loop in
        /// doFFmpegProgress.
        /// </summary>
        public bool isComplete;
        /// <summary>
        /// Only finish sets this, so isComplete with isExit still false means the error path ran.
        /// </summary>
        public bool isExit;
        public bool isError;
        public string errStr;
        public string progressStr;
        public float progress;

        private List<string> vlist = new List<string>();


        private string restoreFilepath = "";
        private string outputFilepath = "";
        private string ffmpegFilepath = PublicConfig.FFMPEGFilePath;
        /// <summary>
        /// Whole seconds, taken from ffmpeg's "Duration:" line; it stays 0 until that line has been
        /// read.
        /// </summary>
        private long duration = 0;
        private Process process = new Process();


        public FormatMp4(string _fromFilePath)
        {
            isComplete = false;
            isExit = false;
            isError = false;
            errStr = "";
            progressStr = "";
            progress = 0;

            string tempFilepath = _fromFilePath + ".tmp";

            // File.Move throws if the destination exists, so a leftover .tmp from an earlier run
            // is removed first.
            if (File.Exists(tempFilepath))
            {
                File.Delete(tempFilepath);
            }

            // This frees the original name for ffmpeg's output and throws at once if the source is
            // missing, before any thread starts.
            File.Move(_fromFilePath, tempFilepath);

            restoreFilepath = tempFilepath;
            outputFilepath = _fromFilePath;
        }

        private string GetCopyTextByList(List<string> nlist)
        {
            StringBuilder sb = new StringBuilder();

            foreach (string nlstr in nlist)
            {
                sb.Append("file '" + nlstr + "'\r\n");
            }

            return sb.ToString();
        }


        public void Start()
        {
            // A background thread does not keep the application alive if it exits mid-conversion.
            Thread thr = new Thread(run);
            thr.IsBackground = true;
            thr.Start();
        }

        private void run()
        {
            NewC.CheckDownloadDir(outputFilepath);
            try
            {
                process.StartInfo.FileName = ffmpegFilepath;
                // "-c copy" copies the streams without re-encoding them.
                process.StartInfo.Arguments = string.Format("-i \"{0}\" -c copy \"{1}\"", restoreFilepath, outputFilepath);
                process.StartInfo.UseShellExecute = false;//不用启动外部shell
                process.StartInfo.CreateNoWindow = true;//不显示dos窗口
                process.StartInfo.RedirectStandardError = true;//输出程序运行信息
                process.Start();

                // Stderr is read on its own thread while this one waits for exit, so ffmpeg's
                // redirected output keeps draining.
                Thread thr = new Thread(doFFmpegProgress);
                thr.IsBackground = true;
                thr.Start();

                process.WaitForExit();
                // Joining lets the reader take in the last lines before finish sets isComplete.
                thr.Join();
                // A non-zero exit is sent to the catch block, which puts the source back.
                if (process.ExitCode != 0)
                {
                    throw new Exception("ffmpeg 退出码：" + process.ExitCode);
                }
                process.Close();
                finish();
            }
            catch (Exception ex)
            {
                // The source goes back to its own name, in place of any partial output.
                try
                {
                    if (File.Exists(restoreFilepath))
                    {
                        File.Delete(outputFilepath);
                        File.Move(restoreFilepath, outputFilepath);
                    }
                }
                catch
                {
                }
                isComplete = isError = true;
                errStr = ex.Message;
            }
        }




        private void doFFmpegProgress()
        {

            // The loop runs until the stream ends (ReadLine returns null), or until finish or the
            // error path sets isComplete.
            while (!isComplete)
            {
                try
                {
                    string input = process.StandardError.ReadLine();
                    if (input == null)
                    {
                        break;
                    }


                    // The text is lowered so that ffmpeg's "Duration:" matches the lowercase
                    // pattern.
                    MatchCollection Matches = Regex.Matches(input.ToLower(), "duration: (\\d{2}:\\d{2}:\\d{2}\\.\\d{2})");

                    bool haveDuration = Matches.Count > 0;

                    if (haveDuration)
                    {
                        duration = GetTimeForString(Matches[0].Groups[1].Value);
                    }

                    Matches = Regex.Matches(input.ToLower(), "(time=)(\\d{2}:\\d{2}:\\d{2}\\.\\d{2})");

                    bool haveTime = Matches.Count > 0;

                    if (haveTime)
                    {
                        // 当前时间
                        long pos = GetTimeForString(Matches[0].Groups[2].Value);
                        //计算百分比
                        progress = ((float)pos / (float)duration) * 100;

                        progressStr = string.Format("{0}%  {1}/{2}", progress.ToString("f4"), pos, duration);

                        if (Matches[0].ToString().Contains("time=00:29:16"))
                        {
                            finish();
                        }
                    }
                }
                catch
                {
                }
                Thread.Sleep(10);
            }
        }

        private void finish()
        {
            // The guard makes repeated calls harmless, since finish can be reached from both the
            // progress thread and run.
            if (isComplete)
            {
                return;
            }

            // If ffmpeg left no output file, the source is renamed back so the original name still
            // holds a file.
            if (!File.Exists(outputFilepath))
            {
                File.Move(restoreFilepath, outputFilepath);
            }

            if (File.Exists(restoreFilepath))
            {
                File.Delete(restoreFilepath);
            }

            isComplete = true;
            isExit = true;
        }

        /// <summary>
        /// TimeSpan.Parse reads "00:00:01.50" as 1.5 seconds, and Math.Round rounds halves to even,
        /// so it gives 2, while "00:00:02.50" also gives 2.
        /// </summary>
        private long GetTimeForString(string s)
        {
            // 00:08:20.04 --> 500，按整秒四舍五入
            return (long)Math.Round(TimeSpan.Parse(s).TotalSeconds);
        }
    }
}
