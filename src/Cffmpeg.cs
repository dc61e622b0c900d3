/*
 * Runs an external converter executable, whose path comes from PublicConfig.FFMPEGFilePath, as a
 * hidden child process and judges each job by its exit code. MerGer has GetJoinFilesStr build a
 * list of segments, writes it to a temp file and has the converter join them into one file.
 * GetAudio extracts the audio track, and FormatMp4 and FlvToMp4 remux a file into "<path>.mp4".
 * MerGer and GetAudio retry after a timeout with a longer wait. GetAudio and FlvToMp4 run a
 * randomly named copy of the executable, and GetAudio uses KillProcessByName to end a stuck copy.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
namespace Common
{
    public static class Cffmpeg
    {
        /// <summary>
        /// 合并文件
        /// </summary>
        /// <param name="Files">文件列表</param>
        /// <param name="ToFilesPath">合并到那个文件</param>
        /// <param name="delFiles">是否删除文件列表里的文件</param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool MerGer(List<string> Files, string ToFilesPath, long FileLength = 0, bool delFiles = false)
        {
            try
            {
                NewC.CheckDownloadDir(ToFilesPath);
                // The 60000 start value is always replaced. Above 214572800 the wait is 300000 ms,
                // above 114572800 it is 150000 ms, and otherwise 100000 ms, so a FileLength of
                // 150000000 gives 150000.
                var WaitForExitMill = 60000;
                if (FileLength > 214572800L)
                    WaitForExitMill = 300000;
                else if (FileLength > 114572800L)
                    WaitForExitMill = 150000;
                else WaitForExitMill = 100000;
                // The loop ends only on a clean exit (break), a non-zero exit code (false) or an
                // exception. A run that times out every time is retried again and again.
                while (true)
                {
                    // Each try writes a fresh list file named by a random double, with no
                    // extension, under TempDir.
                    var listFile = PublicConfig.TempDir + "\\" + new Random().NextDouble();
                    NewC.CheckDownloadDir(listFile);
                    File.WriteAllText(listFile, GetJoinFilesStr(Files));
                    Process process = new Process();
                    process.StartInfo.FileName = PublicConfig.FFMPEGFilePath;
                    process.StartInfo.ErrorDialog = false;
                    // -safe 0 lets the list hold absolute paths, -y overwrites the target, -c copy
                    // joins the streams without re-encoding, and -sn drops subtitles.
                    process.StartInfo.Arguments = string.Format("-f concat -safe 0 -y -i \"{0}\" -c copy -sn \"{1}\"", listFile, ToFilesPath);
                    process.StartInfo.UseShellExecute = true;
                    process.StartInfo.CreateNoWindow = false;
                    process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                    process.Start();
                    if (!process.WaitForExit(WaitForExitMill))
                    {
                        // The merge that ran out of time is ended before the next try writes the
                        // same target.
                        process.Kill();
                        process.WaitForExit();
                        process.Close();
                        File.Delete(listFile);
                        // Each timeout adds 600 ms to the wait, so 100000 becomes 100600 and then
                        // 101200.
                        WaitForExitMill = WaitForExitMill + 600;
                        continue;
                    }
                    var exitCode = process.ExitCode;
                    process.Close();
                    File.Delete(listFile);
                    if (exitCode != 0)
                    {
                        // A failed merge keeps its segments.
                        return false;
                    }
                    break;
                }
                // Segments are deleted only after a successful merge. Each delete has its own
                // catch, so one locked file does not stop the others from being removed.
                if (delFiles)
                {
                    foreach (var item in Files)
                    {
                        try
                        {
                            File.Delete(item);
                        }
                        catch
                        { }
                    }
                }
                // True means the converter exited within the wait with exit code 0.
                return true;
            }
            catch
            {
                // Any exception, such as a missing executable or a failed write of the list file,
                // reports false and keeps the segments.
                return false;
            }
        }

        /// <summary>
        /// 获取合并后的字符串
        /// </summary>
        /// <param name="Files"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string GetJoinFilesStr(List<string> Files)
        {
            // Builds the list that the concat input reads, with one "file '<path>'" line per entry
            // ending in CRLF. For example, ["a.ts","b.ts"] gives "file 'a.ts'\r\nfile 'b.ts'\r\n".
            // The list order is the join order, and an empty list gives an empty string.
            StringBuilder s = new StringBuilder();
            foreach (var item in Files)
            {
                s.Append("file '" + item + "'\r\n");
            }
            return s.ToString();
        }

        /// <summary>
        /// 获取视频音频
        /// </summary>
        /// <param name="FilesPath"></param>
        /// <param name="ToFilesPath"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool GetAudio(string FilesPath, string ToFilesPath, long Mp4FileLength)
        {
            NewC.CheckDownloadDir(ToFilesPath);
            // Uses the same size thresholds as MerGer, applied to Mp4FileLength.
            var WaitForExitMill = 0;
            if (Mp4FileLength > 214572800L)
                WaitForExitMill = 300000;
            else if (Mp4FileLength > 114572800L)
                WaitForExitMill = 150000;
            else WaitForExitMill = 100000;

            try
            {
                while (true)
                {
                    Process Process = new Process();
                    // The random double makes the copy's name unique, so killing by that name only
                    // reaches processes started from this copy.
                    var tfile = PublicConfig.TempDir + "GetAudio" + new Random().NextDouble() + ".exe";
                    NewC.CheckDownloadDir(tfile);
                    File.Copy(PublicConfig.FFMPEGFilePath, tfile);
                    Thread.Sleep(1000);
                    Process.StartInfo.FileName = tfile;
                    // -n refuses to overwrite an existing target, -vn drops video, and -acodec
                    // copy keeps the audio stream unchanged while -f mp3 sets the container.
                    Process.StartInfo.Arguments = string.Format("-accurate_seek -n -i \"{0}\" -acodec copy -f mp3 -vn \"{1}\"", FilesPath, ToFilesPath);
                    Process.StartInfo.ErrorDialog = false;
                    Process.StartInfo.UseShellExecute = true;
                    Process.StartInfo.CreateNoWindow = false;
                    Process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                    Process.Start();
                    if (!Process.WaitForExit(WaitForExitMill))
                    {
                        WaitForExitMill = WaitForExitMill + 600;
                        // The stuck run is ended through the copy's process name, which is the
                        // file name without ".exe".
                        KillProcessByName(Path.GetFileNameWithoutExtension(tfile));
                        Process.WaitForExit();
                        Process.Close();
                        // The partial output would make the next try (-n) stop at once; it goes,
                        // and so does this try's copy of the converter.
                        File.Delete(ToFilesPath);
                        try
                        {
                            File.Delete(tfile);
                        }
                        catch
                        { }
                        continue;
                    }
                    var exitCode = Process.ExitCode;
                    Process.Close();
                    try
                    {
                        File.Delete(tfile);
                    }
                    catch
                    { }

                    // Only timeouts are retried. A run that finishes with a non-zero code returns
                    // false at once.
                    return exitCode == 0;
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// 格式化mp4文件moov
        /// </summary>
        /// <param name="FilePath"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void FormatMp4(string FilePath)
        {
            try
            {
                // The output sits beside the input with ".mp4" appended, so "a.mp4" is written to
                // "a.mp4.mp4" before being moved back.
                string rs = FilePath + ".mp4";//返回修复的文件
                Process Process = new Process();
                Process.StartInfo.FileName = PublicConfig.FFMPEGFilePath;
                // faststart puts the moov index at the front of the file, and -c copy remuxes
                // without re-encoding.
                Process.StartInfo.Arguments = string.Format("-i \"{0}\" -c copy -f mp4 -movflags faststart \"{1}\"", FilePath, rs);
                Process.StartInfo.ErrorDialog = false;
                Process.StartInfo.UseShellExecute = true;
                Process.StartInfo.CreateNoWindow = false;
                Process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                Process.Start();
                // This wait has no timeout, so the call blocks until the converter exits.
                Process.WaitForExit();
                var exitCode = Process.ExitCode;
                Process.Close();
                if (exitCode != 0)
                {
                    // A failed conversion leaves the original in place and drops its partial
                    // output, so that a later call can write it again.
                    File.Delete(rs);
                    return;
                }
                Thread.Sleep(2000);
                // The original is deleted and the remuxed file takes its name, so callers keep the
                // same path. Exceptions are swallowed, so a failure between the delete and the
                // move leaves only the ".mp4" file.
                File.Delete(FilePath);
                Thread.Sleep(1000);
                File.Move(rs, FilePath);
            }
            catch
            {
            }
        }

        /// <summary>
        /// 转为mp4格式
        /// </summary>
        /// <param name="FlvFilePath"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void FlvToMp4(string FlvFilePath)
        {
            try
            {
                // Unlike FormatMp4, the result keeps the appended suffix, so "x.flv" ends as
                // "x.flv.mp4".
                string rs = FlvFilePath + ".mp4";//返回修复的文件--如果地址不同修复后删除原文件
                Process Process = new Process();
                // This uses the same per-run copy of the executable as GetAudio, but the wait
                // below has no timeout and no retry.
                var tfile = PublicConfig.TempDir + "GetAudio" + new Random().NextDouble() + ".exe";
                NewC.CheckDownloadDir(tfile);
                File.Copy(PublicConfig.FFMPEGFilePath, tfile);
                Thread.Sleep(1000);
                Process.StartInfo.FileName = tfile;
                Process.StartInfo.Arguments = string.Format("-i \"{0}\" -c copy -f mp4 -movflags faststart \"{1}\"", FlvFilePath, rs);
                Process.StartInfo.ErrorDialog = false;
                Process.StartInfo.UseShellExecute = true;
                Process.StartInfo.CreateNoWindow = false;
                Process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                Process.Start();
                Process.WaitForExit();
                var exitCode = Process.ExitCode;
                Process.Close();
                // The two-second pause comes after the process is closed and before its executable
                // copy is deleted. A failed delete of the copy is ignored.
                Thread.Sleep(2000);
                try
                {
                    File.Delete(tfile);
                }
                catch
                { }
                // The source is removed only when the conversion succeeded.
                if (exitCode == 0)
                {
                    File.Delete(FlvFilePath);
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// 根据名称结束进程
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool KillProcessByName(string name)
        {
            try
            {
                // Matches processes by name without extension and kills each match in turn. The
                // first failure returns false and leaves later matches running, and GetAudio
                // ignores the result.
                System.Diagnostics.Process[] myproc = System.Diagnostics.Process.GetProcessesByName(name);
                foreach (System.Diagnostics.Process item in myproc)
                {
                    item.Kill();
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
