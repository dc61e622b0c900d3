using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text;
using Xunit;

namespace Common.Tests
{
    public class FfmpegTests
    {
        readonly string dir;

        public FfmpegTests()
        {
            dir = TestEnv.Init() + "ff" + Guid.NewGuid().ToString("N").Substring(0, 8) + "/";
            Directory.CreateDirectory(dir);
        }

        static string Run(string exe, string args)
        {
            var p = Process.Start(new ProcessStartInfo(exe, args) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true });
            string output = p.StandardOutput.ReadToEnd();
            p.StandardError.ReadToEnd();
            p.WaitForExit();
            Assert.Equal(0, p.ExitCode);
            return output.Trim();
        }

        /// <summary>Makes a 3-second clip from ffmpeg's test sources.</summary>
        string Clip(string name, string codecs = "-c:v libx264 -c:a aac")
        {
            string path = dir + name;
            Run("ffmpeg", "-y -f lavfi -i testsrc=duration=3:size=160x120:rate=25 -f lavfi -i sine=duration=3 -shortest " + codecs + " \"" + path + "\"");
            return path;
        }

        /// <summary>A Matroska clip under an .mp4 name: its PCM audio does not fit mp4 or mp3, so ffmpeg fails.</summary>
        string PcmClip(string name)
        {
            return Clip(name, "-c:v libx264 -c:a pcm_s16le -f matroska");
        }

        static double Duration(string path)
        {
            return double.Parse(Run("ffprobe", "-v error -show_entries format=duration -of csv=p=0 \"" + path + "\""), CultureInfo.InvariantCulture);
        }

        static string Streams(string path)
        {
            return Run("ffprobe", "-v error -show_entries stream=codec_type -of csv=p=0 \"" + path + "\"").Replace("\n", ",");
        }

        static List<string> TopBoxes(string path)
        {
            var boxes = new List<string>();
            byte[] data = File.ReadAllBytes(path);
            for (int pos = 0; pos + 8 <= data.Length;)
            {
                long size = (data[pos] << 24) | (data[pos + 1] << 16) | (data[pos + 2] << 8) | data[pos + 3];
                boxes.Add(Encoding.ASCII.GetString(data, pos + 4, 4));
                pos += (int)size;
            }
            return boxes;
        }

        [Fact]
        public void CffmpegMerGer()
        {
            var parts = new List<string> { Clip("a.mp4"), Clip("b.mp4") };
            Assert.True(Cffmpeg.MerGer(parts, dir + "out/joined.mp4", 0, true));
            Assert.InRange(Duration(dir + "out/joined.mp4"), 5.8, 6.2);
            Assert.False(File.Exists(parts[0]));

            var failing = new List<string> { PcmClip("c.mp4") };
            Assert.False(Cffmpeg.MerGer(failing, dir + "out/failed.mp4", 0, true));
            Assert.True(File.Exists(failing[0]));

            string ffmpeg = PublicConfig.FFMPEGFilePath;
            PublicConfig.FFMPEGFilePath = dir + "no-ffmpeg";
            try
            {
                Assert.False(Cffmpeg.MerGer(new List<string> { dir + "x.mp4" }, dir + "y.mp4"));
            }
            finally
            {
                PublicConfig.FFMPEGFilePath = ffmpeg;
            }
        }

        [Fact]
        public void CffmpegGetAudio()
        {
            string clip = Clip("song.mp4", "-c:v libx264 -c:a libmp3lame");
            Assert.True(Cffmpeg.GetAudio(clip, dir + "audio/song.mp3", new FileInfo(clip).Length));
            Assert.Equal("audio", Streams(dir + "audio/song.mp3"));
            Assert.InRange(Duration(dir + "audio/song.mp3"), 2.8, 3.2);
            Assert.False(Cffmpeg.GetAudio(PcmClip("pcm.mp4"), dir + "audio/pcm.mp3", 0));
        }

        [Fact]
        public void CffmpegFormatMp4MovesMoovFirst()
        {
            string clip = Clip("late.mp4");
            Assert.True(TopBoxes(clip).IndexOf("moov") > TopBoxes(clip).IndexOf("mdat"));
            Cffmpeg.FormatMp4(clip);
            Assert.True(TopBoxes(clip).IndexOf("moov") < TopBoxes(clip).IndexOf("mdat"));
            Assert.False(File.Exists(clip + ".mp4"));

            string pcm = PcmClip("pcm.mp4");
            long length = new FileInfo(pcm).Length;
            Cffmpeg.FormatMp4(pcm);
            Assert.Equal(length, new FileInfo(pcm).Length);
            Assert.False(File.Exists(pcm + ".mp4"));
        }

        [Fact]
        public void CffmpegFlvToMp4()
        {
            string flv = Clip("a.flv");
            Cffmpeg.FlvToMp4(flv);
            Assert.False(File.Exists(flv));
            Assert.Equal("video,audio", Streams(flv + ".mp4"));

            string pcm = PcmClip("pcm.flv");
            Cffmpeg.FlvToMp4(pcm);
            Assert.True(File.Exists(pcm));
        }

        [Fact]
        public void FlvToMp4WithProgress()
        {
            string flv = Clip("b.flv");
            var job = new Common.ffmpeg.FlvToMp4(flv);
            job.Start();
            Assert.True(TestEnv.WaitFor(() => job.isExit || job.isError));
            Assert.False(job.isError, job.errStr);
            Assert.Equal(100f, job.progress);
            Assert.Contains("总长3秒", job.progressStr);
            Assert.False(File.Exists(flv));
            Assert.InRange(Duration(flv + ".mp4"), 2.8, 3.2);

            var missing = new Common.ffmpeg.FlvToMp4(dir + "none.flv");
            missing.Start();
            Assert.True(TestEnv.WaitFor(() => missing.isComplete));
            Assert.True(missing.isError);
            Assert.NotEqual("", missing.errStr);
        }

        [Fact]
        public void FormatMp4WithProgress()
        {
            string clip = Clip("c.mp4");
            var job = new Common.ffmpeg.FormatMp4(clip);
            job.Start();
            Assert.True(TestEnv.WaitFor(() => job.isExit || job.isError));
            Assert.False(job.isError, job.errStr);
            Assert.Equal(100f, job.progress);
            Assert.Equal("100.0000%  3/3", job.progressStr);
            Assert.False(File.Exists(clip + ".tmp"));
            Assert.InRange(Duration(clip), 2.8, 3.2);
            Assert.Throws<FileNotFoundException>(() => new Common.ffmpeg.FormatMp4(dir + "none.mp4"));

            string pcm = PcmClip("pcm.mp4");
            long length = new FileInfo(pcm).Length;
            var failing = new Common.ffmpeg.FormatMp4(pcm);
            failing.Start();
            Assert.True(TestEnv.WaitFor(() => failing.isComplete));
            Assert.True(failing.isError);
            Assert.Equal(length, new FileInfo(pcm).Length);
            Assert.False(File.Exists(pcm + ".tmp"));
        }

        [Fact]
        public void GenMp3FileWithProgress()
        {
            string clip = Clip("d.mp4");
            var job = new Common.ffmpeg.GenMp3File(clip, dir + "mp3/d.mp3");
            job.Start();
            Assert.True(TestEnv.WaitFor(() => job.isComplete));
            Assert.False(job.isError, job.errStr);
            Assert.Equal(100f, job.progress);
            Assert.EndsWith(" / 3 (100.00%)", job.progressStr);
            Assert.Equal("audio", Streams(dir + "mp3/d.mp3"));

            var missing = new Common.ffmpeg.GenMp3File(dir + "none.mp4", dir + "mp3/none.mp3");
            missing.Start();
            Assert.True(TestEnv.WaitFor(() => missing.isComplete));
            Assert.True(missing.isError);
        }

        [Fact]
        public void MergeVideoFromParts()
        {
            var parts = new List<string> { Clip("p1.ts", "-c:v libx264 -c:a aac -f mpegts"), Clip("p2.ts", "-c:v libx264 -c:a aac -f mpegts") };
            var job = new Common.ffmpeg.MergeVideo(parts, dir + "merged/all.ts");
            job.Start();
            Assert.True(TestEnv.WaitFor(() => job.isExit || job.isError));
            Assert.False(job.isError, job.errStr);
            Assert.InRange(job.progress, 95f, 100f);
            Assert.InRange(Duration(dir + "merged/all.ts"), 5.8, 6.2);
            Assert.False(File.Exists(parts[0]));
            Assert.Throws<FileNotFoundException>(() => new Common.ffmpeg.MergeVideo(new List<string> { dir + "none.ts" }, dir + "merged/none.ts"));
        }

        [Fact]
        public void MergeVideoAndAudio()
        {
            string video = Clip("v.mp4", "-map 0:v -c:v libx264");
            string audio = Clip("a.m4a", "-map 1:a -c:a aac");
            var job = new Common.ffmpeg.MergeVideo(new List<string> { video, audio }, dir + "av/both.mp4", true);
            job.Start();
            Assert.True(TestEnv.WaitFor(() => job.isExit || job.isError));
            Assert.False(job.isError, job.errStr);
            Assert.Equal(100f, job.progress);
            Assert.Equal("video,audio", Streams(dir + "av/both.mp4"));

            var missing = new Common.ffmpeg.MergeVideo(new List<string> { dir + "none.mp4", audio }, dir + "av/none.mp4", true);
            missing.Start();
            Assert.True(TestEnv.WaitFor(() => missing.isComplete));
            Assert.True(missing.isError);
        }
    }
}
