/*
 * Converts a source media file by running the FFmpeg executable on a background thread, while a
 * second thread reads FFmpeg's error output to track the source duration and the current position.
 * Callers build the object with both paths, call Start, then poll the public fields, which the
 * worker threads write. After FFmpeg exits with code zero, it is run again on the output to read
 * its duration, and the job counts as an error if that duration is under 70% of the source's. Any
 * exception ends the job with isError and isComplete set and the message in errStr.
 */
namespace Common.ffmpeg
{
    using System;
    using System.Diagnostics;
    using System.Text.RegularExpressions;
    using System.Threading;

    public class GenMp3File
    {
        #region Private Member Variables
        private string fromFilePath;
        private string saveFilePath;
        private string ffmpegPath;
        /// <summary>
        /// Source length in seconds, taken from the "Duration:" line that GetProgress reads; it
        /// stays 0 if no such line appears, and then CheckOutputDuration skips its check.
        /// </summary>
        private long duration;
        /// <summary>
        /// The same Process instance runs the conversion and later the duration probe in
        /// GetOutputDuration.
        /// </summary>
        private System.Diagnostics.Process ffmpeg;
        #endregion

        #region Public Member Variables
        /// <summary>
        /// Exec sets this last on each of its exit paths, so pollers should read isError and errStr
        /// only after this becomes true.
        /// </summary>
        public bool isComplete;
        /// <summary> 執行過程中是否發生錯誤 </summary>
        public bool isError;
        /// <summary> 錯誤訊息 </summary>
        public string errStr;
        /// <summary> 進度字串 </summary>		
        public string progressStr;
        /// <summary> 進度 0.0 ~ 100.0 </summary>		
        public float progress;
        #endregion

        /// <summary> 建構子 </summary>        
        /// <param name="_fromFilePath"> 來源檔案路徑 </param>       
        /// <param name="_saveFilePath"> 存檔檔案路徑 </param>
        public GenMp3File(string _fromFilePath, string _saveFilePath)
        {
            this.isError = false;
            this.isComplete = false;
            this.progressStr = "";
            this.progress = 0;
            this.fromFilePath = "";
            this.saveFilePath = "";
            this.ffmpeg = new System.Diagnostics.Process();
            this.ffmpegPath = PublicConfig.FFMPEGFilePath;
            this.errStr = "";
            this.fromFilePath = _fromFilePath;
            this.saveFilePath = _saveFilePath;
            this.duration = 0;
        }

        #region Public Methods	
        // 開始執行作業
        public void Start()
        {
            // The thread is a background thread, so Start returns at once and the thread does not
            // keep the application alive.
            Thread t = new Thread(new ThreadStart(Exec));
            t.IsBackground = true;
            t.Start();
        }
        #endregion

        #region Private Methods
        // 執行作業
        private void Exec()
        {
            long outputDuration;
            NewC.CheckDownloadDir(this.saveFilePath);
            try
            {
                // FFmpeg 執行檔位置
                ffmpeg.StartInfo.FileName = this.ffmpegPath;
                // FFmpeg 參數：-threads 5 -i "AAAA.avi" "BBBB.mp3"            
                ffmpeg.StartInfo.Arguments = String.Format("-threads 5 -i \"{0}\" \"{1}\"", this.fromFilePath, this.saveFilePath);
                // 隱藏視窗執行
                ffmpeg.StartInfo.UseShellExecute = false;
                ffmpeg.StartInfo.CreateNoWindow = true;
                // 重新導向，用來取得標準輸出訊息
                ffmpeg.StartInfo.RedirectStandardError = true;
                // FFmpeg 執行
                ffmpeg.Start();
                // The reader thread parses output while this thread blocks on WaitForExit; Join
                // makes sure duration is final before CheckOutputDuration uses it.
                Thread t = new Thread(new ThreadStart(GetProgress));
                t.IsBackground = true;
                t.Start();
                ffmpeg.WaitForExit();
                t.Join();
                // A non-zero exit code is thrown so that the catch block records it like any other
                // failure.
                if (ffmpeg.ExitCode != 0)
                {
                    throw new Exception("ffmpeg 退出码：" + ffmpeg.ExitCode);
                }
                ffmpeg.Close();

                if (!CheckOutputDuration(out outputDuration))
                {
                    // The message template takes the source seconds as {0} and the output seconds
                    // as {1}.
                    errStr = Language.GetMsg("106838").Replace("{0}", duration.ToString()).Replace("{1}", outputDuration.ToString());
                    this.isError = true;
                    this.isComplete = true;
                    return;
                }

                // 進度100%                
                this.progress = 100;
                // 完成
                this.isComplete = true;
            }
            catch (Exception e)
            {
                this.isError = true;
                this.isComplete = true;
                this.errStr = e.Message;
            }
        }

        private void GetProgress()
        {
            string readLine;
            MatchCollection mc;
            long timeNow;

            // Runs until the stream ends (ReadLine returns null) or Exec sets isComplete.
            while (!this.isComplete)
            {
                try
                {
                    readLine = ffmpeg.StandardError.ReadLine();
                    if (readLine == null)
                    {
                        break;
                    }
                    // For example, "Duration: 00:08:20.05" is lowercased and captures 00:08:20,
                    // which becomes 500 seconds; fractions of a second are dropped.
                    mc = Regex.Matches(readLine.ToLower(), @"duration:\s(\d\d:\d\d:\d\d)");


                    if (mc.Count > 0)
                    {
                        this.duration = ConvertToSecond(mc[0].Groups[1].Value);
                    }
                    mc = Regex.Matches(readLine.ToLower(), @"time=(\d\d:\d\d:\d\d)");
                    if (mc.Count > 0)
                    {
                        timeNow = ConvertToSecond(mc[0].Groups[1].Value);
                        // With duration 500 and time=00:04:10 (250 seconds), this gives 50, and
                        // progressStr becomes "250 / 500 (50.00%)".
                        this.progress = ((float)timeNow / (float)this.duration) * 100.0f;
                        this.progressStr = String.Format("{0} / {1} ({2}%)", timeNow, this.duration, this.progress.ToString("0.00"));
                    }
                }
                catch { }

                Thread.Sleep(10);
            }
        }

        // 檢查輸出檔長度是否達來源長度的 70%
        private bool CheckOutputDuration(out long outputDuration)
        {
            outputDuration = GetOutputDuration();
            // If either duration is unknown (0), the output passes without a comparison.
            if (outputDuration <= 0 || this.duration <= 0)
            {
                return true;
            }

            // With a source of 500 seconds, an output of 349 gives 69.8% and fails, while 350
            // gives exactly 70% and passes.
            return !(((float)outputDuration / (float)this.duration) * 100 < 70);
        }

        // 取得輸出檔長度（秒）
        private long GetOutputDuration()
        {
            try
            {
                ffmpeg.StartInfo.FileName = this.ffmpegPath;
                // With an input and no output file, FFmpeg prints the file's details, including
                // its Duration line, to the error stream.
                ffmpeg.StartInfo.Arguments = String.Format("-i \"{0}\"", saveFilePath);
                ffmpeg.StartInfo.UseShellExecute = false;
                ffmpeg.StartInfo.CreateNoWindow = true;
                ffmpeg.StartInfo.RedirectStandardError = true;
                ffmpeg.Start();
                ffmpeg.WaitForExit();
                string sr = ffmpeg.StandardError.ReadToEnd();


                MatchCollection mc2 = Regex.Matches(sr.ToLower(), @"duration:\s(\d\d:\d\d:\d\d)");
                if (mc2.Count > 0)
                {
                    return ConvertToSecond(mc2[0].Groups[1].Value);
                }
                return 0;
            }
            catch
            {
                // Any failure returns 0, which CheckOutputDuration treats as a pass.
                return 0;
            }
        }


        /// <summary>
        /// The value is an hh:mm:ss string captured by the Duration and time regexes, so
        /// TimeSpan.Parse reads it as hours, minutes and seconds.
        /// </summary>
        private long ConvertToSecond(string s)
        {
            // hh:mm:ss --> 秒，例如 00:08:20 --> 500
            return (long)TimeSpan.Parse(s).TotalSeconds;
        }
        #endregion
    }
}
