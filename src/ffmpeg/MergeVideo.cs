/*
 * Runs ffmpeg on a background thread to join media files into one output by stream copy, either by
 * concatenating segment files listed in a text file or by passing several inputs, such as a video
 * and an audio track, to one command. A constructor fixes the inputs, the output path and a temp
 * path beside it. Start then runs DoVideo or DoVideoAndAudio, which launch ffmpeg writing to the
 * temp file while ReadProgress parses its stderr on a second thread. DealFile moves the temp file
 * onto the target and deletes the inputs; it can be reached from either thread and is guarded by
 * isComplete. Callers learn the outcome only through the public status fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Diagnostics;
using System.Text.RegularExpressions;
using System.Threading;
using System.IO;

namespace Common.ffmpeg
{
    /// <summary>
    /// 合并视频
    /// </summary>
    public class MergeVideo
    {
        /// <summary>
        /// isComplete is set when DealFile starts, before the move is tried, or on an error; isExit
        /// is set only after the move and the deletes have succeeded.
        /// </summary>
        public bool isComplete;
        public bool isExit;
        /// <summary>
        /// Set together with errStr and isComplete when ffmpeg cannot be started, throws, or exits
        /// with a nonzero code.
        /// </summary>
        public bool isError;
        public string errStr;
        public string progressStr;
        /// <summary>
        /// Percent from 0 to 100 computed by ReadProgress; progressStr shows the same figure as
        /// "size/length | percent%".
        /// </summary>
        public float progress;

        /// <summary>
        /// DealFile deletes each of these inputs after the move; with the list-file constructor it
        /// stays empty, so no inputs are deleted there.
        /// </summary>
        private List<string> files;
        /// <summary>
        /// Concat list that DoVideo passes to ffmpeg with -i; it stays empty in audio-and-video
        /// mode.
        /// </summary>
        private string fileListName;
        private string ffmpegPath, saveFilePath;
        private bool videoAndAudio;
        private string tempFilePath;
        private string ffmpeg_doexternal;
        /// <summary>
        /// Total input size in KB, compared directly with ffmpeg's kB size figures; it is 0 in
        /// audio-and-video mode.
        /// </summary>
        private long length;
        private System.Diagnostics.Process ffmpegProcess;

        /// <summary>
        /// 进度条效果
        /// </summary>
        /// <param name="_fromFilePath">文件列表路径</param>
        /// <param name="_saveFilePath">保存路径</param>
        /// <param name="_length">所有文件总大小</param>
        public MergeVideo(string _fromFilePath,string _saveFilePath,long _length)
        {
            isComplete = false;
            isExit = false;
            isError = false;
            errStr = "";
            progressStr = "";
            progress = 0;

            files = new List<string>();

            fileListName = "";
            saveFilePath = "";
            tempFilePath = "";
            videoAndAudio = false;
            ffmpeg_doexternal = "";
            ffmpegPath = PublicConfig.FFMPEGFilePath;
            length = 0;

            ffmpegProcess = new System.Diagnostics.Process();

            fileListName = _fromFilePath;
            saveFilePath = _saveFilePath;
            // Used as is as the progress denominator, with no byte-to-KB conversion like the other
            // constructor applies.
            length = _length;
            // The temp file sits in the same folder as the target.
            tempFilePath = Path.Combine(Path.GetDirectoryName(saveFilePath), PublicConfig.Random + "_temp" + Path.GetExtension(saveFilePath));
        }

        /// <summary>
        /// 进度效果
        /// </summary>
        /// <param name="_files">ts文件地址列表</param>
        /// <param name="_saveFilePath">保存路径</param>
        /// <param name="_videoAndAudio">是否是视频和音频合并</param>
        public MergeVideo(List<string> _files, string _saveFilePath,bool _videoAndAudio = false)
        {
            isComplete = false;
            isExit = false;
            isError = false;
            errStr = "";
            progressStr = "";
            progress = 0;

            files = new List<string>();

            fileListName = "";
            ffmpegPath = PublicConfig.FFMPEGFilePath;
            videoAndAudio = false;
            saveFilePath = "";
            tempFilePath = "";
            ffmpeg_doexternal = "";
            length = 0;

            ffmpegProcess = new System.Diagnostics.Process();

            this.videoAndAudio = _videoAndAudio;
            this.saveFilePath = _saveFilePath;
            this.files = _files;
            // The temp output keeps the target's extension, so ffmpeg picks the same container,
            // and it lives in the same folder as the target, so the later File.Move stays on the
            // same volume.
            tempFilePath = Path.GetDirectoryName(this.saveFilePath) + @"\mergevideo" + PublicConfig.Random + "_temp" + Path.GetExtension(this.saveFilePath);

            // Only concatenation needs a list file and a size total.
            if (!_videoAndAudio)
            {
                string fn = PublicConfig.TempDir + @"\mergevideo" + PublicConfig.Random + ".txt";
                fileListName = fn;
                NewC.CheckDownloadDir(fn);
                File.WriteAllText(fn, GetVideoTxt(_files));

                foreach (string f in _files)
                {
                    length += new System.IO.FileInfo(f).Length;
                }

                // Integer division turns bytes into KB; for example, three files of 1048576 bytes
                // give 3145728 / 1024 = 3072.
                length = length / 1024;
            }
        }

        /// <summary>
        /// Writes one "file '...'" line per path for ffmpeg's concat demuxer; each single quote in
        /// a path becomes '\'' so the quoted string stays closed.
        /// </summary>
        private string GetVideoTxt(List<string> o)
        {
            StringBuilder sb = new StringBuilder();
            foreach (string f in o)
            {
                sb.Append(@"file '" + f.Replace("'", @"'\''") + "'\r\n");
            }
            return sb.ToString();
        }
        /// <summary>
        /// 开始合并文件
        /// </summary>
        public void Start()
        {
            // Returns at once; the worker is a background thread, so it does not keep the process
            // alive on exit.
            if(this.videoAndAudio)
            {
                Thread thrdProcess = new Thread(new ThreadStart(DoVideoAndAudio));
                thrdProcess.IsBackground = true;
                thrdProcess.Start();
            }
            else
            {
                Thread thrdProcess = new Thread(new ThreadStart(DoVideo));
                thrdProcess.IsBackground = true;
                thrdProcess.Start();
            }
        }
        /// <summary>
        /// 合并视频和音频
        /// </summary>
        private void DoVideoAndAudio()
        {
            NewC.CheckDownloadDir(saveFilePath);

            string args = "";
            foreach (string f in files)
            {
                // Each file becomes its own ffmpeg input, wrapped in double quotes to keep paths
                // with spaces intact.
                args = args + @" -i """ + f + @"""";
            }
            // -c copy writes the selected streams without re-encoding, and -y lets ffmpeg
            // overwrite an existing temp file.
            args = args + @" -c copy -y """ + tempFilePath + @"""";
            
            try
            {
                ffmpegProcess.StartInfo.FileName = ffmpegPath;
                ffmpegProcess.StartInfo.Arguments = args;
                ffmpegProcess.StartInfo.UseShellExecute = false;
                ffmpegProcess.StartInfo.CreateNoWindow = true;
                ffmpegProcess.StartInfo.RedirectStandardError = true;


                ffmpegProcess.Start();

                Thread thrdProgress = new Thread(new ThreadStart(ReadProgress));
                thrdProgress.IsBackground = true;
                thrdProgress.Start();

                // WaitForExit returns once the process ends; a converter that failed is reported as
                // an error, and DealFile runs only after a clean exit.
                ffmpegProcess.WaitForExit();
                // Waits for the reader thread, which ends when stderr closes or once DealFile has
                // set isComplete.
                thrdProgress.Join();
                if (ffmpegProcess.ExitCode != 0)
                {
                    throw new Exception("ffmpeg 退出码：" + ffmpegProcess.ExitCode);
                }
                ffmpegProcess.Close();

                DealFile();
            }
            catch (Exception e)
            {
                // Marks the run as finished with an error; isExit stays false, so no output file
                // is reported as ready.
                isComplete = isError = true;
                errStr = e.Message;
                return;
            }
        }

        /// <summary>
        /// 视频
        /// </summary>
        private void DoVideo()
        {
            NewC.CheckDownloadDir(saveFilePath);

            try
            {
                ffmpegProcess.StartInfo.FileName = ffmpegPath;
                ffmpegProcess.StartInfo.UseShellExecute = false;
                ffmpegProcess.StartInfo.CreateNoWindow = true;

                // -safe 0 lets the list hold absolute paths, the whitelist allows those protocols
                // inside the list, and -c copy joins the streams without re-encoding.
                ffmpegProcess.StartInfo.Arguments = string.Format(@"-f concat -safe 0 -protocol_whitelist ""file,concat,httpproxy,httpsproxy,file,http,https,tcp,tls,crypto"" -i ""{0}"" -c copy -y ""{1}""", fileListName, tempFilePath);
                ffmpegProcess.StartInfo.RedirectStandardError = true;


                ffmpegProcess.Start();

                Thread thrdProgress = new Thread(new ThreadStart(ReadProgress));
                thrdProgress.IsBackground = true;
                thrdProgress.Start();

                ffmpegProcess.WaitForExit();
                thrdProgress.Join();
                if (ffmpegProcess.ExitCode != 0)
                {
                    throw new Exception("ffmpeg 退出码：" + ffmpegProcess.ExitCode);
                }
                ffmpegProcess.Close();

                DealFile();
            }
            catch (Exception e)
            {
                isComplete = isError = true;
                errStr = e.Message;
                return;
            }
        }

        /// <summary>
        /// 读取进度
        /// </summary>
        private void ReadProgress()
        {
            // Reading stops when DealFile sets isComplete, even if ffmpeg is still writing to
            // stderr.
            while (!isComplete)
            {
                try
                {
                    // The loop ends with the stream, when ReadLine returns null, or once
                    // isComplete is set.
                    string line = ffmpegProcess.StandardError.ReadLine();
                    if (line == null)
                    {
                        break;
                    }

                    // Matches ffmpeg status lines such as "size=    2048kB" and the final
                    // "Lsize=", which becomes "lsize=" after lowercasing; the lazy group takes the
                    // number before "kb".
                    MatchCollection output_mc = Regex.Matches(line.ToLower(), @"\s+l?size=\s*(.+?)kb");

                    if (output_mc.Count == 0)
                    {
                        output_mc = Regex.Matches(line.ToLower(), @"progress=(.+?)kb");

                        if (output_mc.Count > 0)
                        {
                            // A "progress=" line is treated as the end of the run, so the temp
                            // file is moved right away.
                            DealFile();
                        }
                    }

                    if (output_mc.Count > 0)
                    {
                        // A value that is not an integer makes Convert throw, and the empty catch
                        // skips that line; for example, size 2048 against length 4096 gives 50 and
                        // progressStr "2048/4096 | 50.0%".
                        long size = Convert.ToInt64(output_mc[0].Groups[1].Value);
                        // A positive size over a zero length gives infinity in float math, which
                        // the clamp below turns into 100.
                        progress = (float)size / (float)length * 100;

                        if (progress > 100)
                        {
                            progress = 100;
                        }

                        progressStr = string.Format("{0}/{1} | {2}%", size, length, progress.ToString("##0.0"));
                        System.Diagnostics.Debug.WriteLine(progressStr);

                        // Only the final "lsize=" line triggers the move; ordinary "size=" lines
                        // only update progress.
                        if (output_mc[0].ToString().Contains("lsize="))
                        {
                            DealFile();
                        }
                    }
                }
                catch
                {

                }

                Thread.Sleep(10);
            }
        }
        
        /// <summary>
        /// 处理临时文件
        /// </summary>
        private void DealFile()
        {
            // A call made after isComplete is already set returns at once, so the DoVideo path
            // does nothing if ReadProgress has already moved the file.
            if (isComplete) return;
            isComplete = true;

            while (true)
            {
                try
                {
                    //检查文件
                    if (File.Exists(saveFilePath))
                        File.Delete(saveFilePath);

                    // An existing target has just been deleted, since File.Move throws if the
                    // destination exists.
                    File.Move(tempFilePath, saveFilePath);


                    foreach (string f in files)
                    {
                        File.Delete(f);
                    }
                    // Signals that the merged file is in place and the inputs are gone.
                    this.isExit = true;
                }
                catch (Exception o)
                {
                    if (PublicConfig.Debug)
                    {
                        MessageBox.Show(o.ToString());
                    }

                    // Any failure is retried every second with no limit, so this thread stays here
                    // until all of these steps succeed.
                    Thread.Sleep(1000);
                    continue;
                }
                return;
            }
        }
    }
}
