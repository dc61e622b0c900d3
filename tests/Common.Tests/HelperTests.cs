using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using Microsoft.Win32;
using Mode;
using Xunit;

namespace Common.Tests
{
    public class HelperTests
    {
        readonly string dir;

        public HelperTests()
        {
            dir = TestEnv.Init() + "h" + Guid.NewGuid().ToString("N").Substring(0, 8) + "/";
            Directory.CreateDirectory(dir);
        }

        [Fact]
        public void GetStringBetweenEnds()
        {
            const string text = "a[x]b[y]c";
            Assert.Equal("x", NewC.GetString(text, "[", "]", false));
            Assert.Equal("[x]", NewC.GetString(text, "[", "]", true));
            Assert.Equal("y", NewC.GetLastString(text, "[", "]", false, 0));
            Assert.Equal("[y]", NewC.GetLastString(text, "[", "]", true, 0));
            Assert.Equal("a[x", NewC.GetString(text, "", "]", false));
            Assert.Equal("y]c", NewC.GetLastString(text, "[", "", false, 0));
            Assert.Equal("", NewC.GetString(text, "{", "}", false));
            Assert.Equal("", NewC.GetString(text, "[", "}", false));
        }

        [Fact]
        public void TimestampsBackAndForth()
        {
            DateTime t = new DateTime(2017, 7, 5, 11, 47, 12);
            int stamp = NewC.ConvertDateTimeInt(t);
            Assert.Equal(t, NewC.GetTime(stamp.ToString()));
            Assert.Equal(3600, NewC.ConvertDateTimeInt(t.AddHours(1)) - stamp);
        }

        [Fact]
        public void FormatSizes()
        {
            Assert.Equal("512B", NewC.FormatSize(512));
            Assert.Equal("1.5K", NewC.FormatSize(1536));
            Assert.Equal("3M", NewC.FormatSize(3 * 1024 * 1024));
            Assert.Equal("2048G", NewC.FormatSize(2048.0 * 1024 * 1024 * 1024));
            Assert.Equal("500 B", NewC.FormatFileSize(500));
            Assert.Equal("1.50 KB", NewC.FormatFileSize(1536));
            Assert.Equal("117.74 MB", NewC.FormatFileSize(123456789));
            Assert.Equal("2.00 GB", NewC.FormatFileSize(2L * 1024 * 1024 * 1024));
            Assert.Throws<ArgumentOutOfRangeException>(() => NewC.FormatFileSize(-1));
            Assert.Equal("05", NewC.FormatSecondToHHmmss(5));
            Assert.Equal("01:05", NewC.FormatSecondToHHmmss(65));
            Assert.Equal("01:01:05", NewC.FormatSecondToHHmmss(3665));
        }

        [Fact]
        public void FileNamesAndPaths()
        {
            Assert.Equal("abcdefg", NewC.FormatFileName("a?b|c\\d/e:f* <>\"&amp;&lt;g"));
            Assert.Equal("视频 第一集", NewC.GetFileName(new BiliPInfo { Name = "视频", PName = "第一集", P = 1 }));
            Assert.Equal("2.合集", NewC.GetFileName(new BiliPInfo { Name = "合集", PName = "合", P = 2 }));
            Assert.Equal("视频 第一集", NewC.GetFileName(1, "视频", "第一集"));
            Assert.Equal("3.合集", NewC.GetFileName(3, "合集", "合"));
            Assert.Equal("第一集", NewC.GetFileName(1, "", "第一集"));
            Assert.Equal("/d/视频 第一集.170001.P1.mp4", NewC.GetFilePath(1, "视/频", "第一集", 170001, "mp4", "/d/"));
            Assert.Equal(PublicConfig.DownloadDir + "1.av1是哪一天.9.P1.flv", NewC.GetFilePath(1, "av1是哪一天", "av1是哪一天", 9, "flv"));
            Assert.Equal(PublicConfig.TempDir + "170001_2_33.xml.flv",
                NewC.GetTempFilePath(new BiliPInfo { Av = 170001, P = 2, Cid = 33, Type = "FLV" }));
            Assert.Equal("中文 ok", NewC.ToGB2312("%u4E2D%u6587 ok"));
        }

        [Fact]
        public void Md5()
        {
            Assert.Equal("900150983CD24FB0D6963F7D28E17F72", NewC.Get_MD5("abc", false));
            Assert.Equal("3CD24FB0D6963F7D", NewC.Get_MD5("abc", true));
            File.WriteAllText(dir + "abc.txt", "abc");
            Assert.Equal("900150983cd24fb0d6963f7d28e17f72", NewC.GetMD5HashFromFile(dir + "abc.txt"));
            Assert.Equal("", NewC.GetMD5HashFromFile(dir + "none.txt"));
            Assert.Throws<FileNotFoundException>(() => NewC.GetMD5HashFromFile(dir + "none.txt", true));
        }

        [Fact]
        public void TripleDes()
        {
            string secret = NewC.Encrypt("下载 list", "my key");
            Assert.Equal("下载 list", NewC.Decrypt(secret, "my key", Encoding.Default));
            Assert.Equal("", NewC.Decrypt(secret, "other key"));
            Assert.Equal("", NewC.Decrypt("not base64!", "my key"));
            Assert.Equal("data", NewC.Decrypt(NewC.Encrypt("data")));
            byte[] bytes = { 1, 2, 3, 250 };
            Assert.Equal(bytes, NewC.Decrypt(NewC.Encrypt(bytes, new byte[] { 9 }), new byte[] { 9 }));
            Assert.Equal(bytes, NewC.Decrypt(NewC.Encrypt(bytes)));
        }

        [Fact]
        public void AesRoundTrip()
        {
            string secret = Aes.Encrypt_AES("用户 token 12345");
            Assert.Equal("用户 token 12345", Aes.Decrypt_AES(secret));
            Assert.Equal("", Aes.Decrypt_AES("short"));
            Assert.Equal("", Aes.Decrypt_AES("this is not base64 text"));
        }

        [Fact]
        public void Folders()
        {
            NewC.CheckDownloadDir(dir + "a/b/file.bin");
            Assert.True(Directory.Exists(dir + "a/b"));
            File.WriteAllBytes(dir + "a/one.bin", new byte[100]);
            File.WriteAllBytes(dir + "a/b/two.bin", new byte[23]);
            Assert.Equal(123, NewC.GetDirLength(dir + "a"));
        }

        [Fact]
        public void FfmpegIsReadyChecksMd5()
        {
            string ffmpeg = PublicConfig.FFMPEGFilePath;
            string md5 = PublicConfig.FFMPEGFileMD5;
            try
            {
                File.WriteAllText(dir + "ffmpeg.exe", "abc");
                PublicConfig.FFMPEGFilePath = dir + "ffmpeg.exe";
                PublicConfig.FFMPEGFileMD5 = "900150983CD24FB0D6963F7D28E17F72";
                Assert.True(NewC.FfmpegIsReady());
                PublicConfig.FFMPEGFileMD5 = "00000000000000000000000000000000";
                Assert.False(NewC.FfmpegIsReady());
                PublicConfig.FFMPEGFilePath = dir + "none.exe";
                Assert.False(NewC.FfmpegIsReady());
            }
            finally
            {
                PublicConfig.FFMPEGFilePath = ffmpeg;
                PublicConfig.FFMPEGFileMD5 = md5;
            }
        }

        [Fact]
        public void FileVersion()
        {
            Assert.Equal(12, NewC.GetVer(new Uri(typeof(HelperTests).Assembly.CodeBase).LocalPath));
            Assert.Equal(99999999, NewC.GetVer(dir + "none.dll"));
        }

        [Fact]
        public void KillProcessByName()
        {
            string name = "zz" + Guid.NewGuid().ToString("N").Substring(0, 8);
            File.Copy("/bin/sleep", dir + name);
            Process p = Process.Start(dir + name, "60");
            Process other = Process.Start("sleep", "60");
            try
            {
                NewC.KillProcess(name);
                Assert.True(p.WaitForExit(10000));
                Assert.False(other.HasExited);
            }
            finally
            {
                other.Kill();
            }
        }

        [Fact]
        public void SetLogAppends()
        {
            NewC.SetLog(424242, 3, 1, "第一行");
            NewC.SetLog(424242, 3, 1, "second");
            string log = System.Windows.Forms.Application.StartupPath + "\\Log" + "\\日志-AV424242-Type1-P3.txt";
            string text = File.ReadAllText(log);
            File.Delete(log);
            Assert.Contains(":第一行", text);
            Assert.EndsWith(":second", text);
        }

        [Fact]
        public void Registry()
        {
            Assert.True(NewC.RegProtocol());
            using (RegistryKey command = Microsoft.Win32.Registry.ClassesRoot.OpenSubKey(@"bili\shell\open\command"))
            {
                Assert.Equal("\"" + System.Windows.Forms.Application.ExecutablePath + "\" \"%1\"", command.GetValue(""));
            }
            const string emulation = @"SOFTWARE\Microsoft\Internet Explorer\Main\FeatureControl\FEATURE_BROWSER_EMULATION";
            using (RegistryKey created = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(emulation))
            {
                created.DeleteValue(Process.GetCurrentProcess().ProcessName + ".exe", false);
            }
            NewC.SetIEVer();
            using (RegistryKey key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(emulation))
            {
                Assert.Equal(9999, key.GetValue(Process.GetCurrentProcess().ProcessName + ".exe"));
            }
        }

        [Fact]
        public void DesktopShortcut()
        {
            string desktop = Environment.GetEnvironmentVariable("XDG_DESKTOP_DIR");
            Environment.SetEnvironmentVariable("XDG_DESKTOP_DIR", dir + "desktop");
            try
            {
                Directory.CreateDirectory(dir + "desktop");
                var shortcut = new Desktop();
                shortcut.CreateShortCut();
                string lnk = dir + "desktop/Nucleus Launcher.lnk";
                Assert.Contains("TargetPath=" + System.Windows.Forms.Application.ExecutablePath, File.ReadAllLines(lnk));
                shortcut.RemoveShortCut();
                Assert.False(File.Exists(lnk));
                shortcut.RemoveShortCut();
            }
            finally
            {
                Environment.SetEnvironmentVariable("XDG_DESKTOP_DIR", desktop);
            }
        }
    }
}
