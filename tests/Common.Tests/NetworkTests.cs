/*
 * Runs the network helpers of NewC, Curl and Helper against LocalServer, an HttpListener on a free
 * loopback port whose background thread answers by path. The paths give a cookie echo, a body
 * echo, a redirect, a PNG, a fixed byte file with Range support and a delayed copy of that file.
 * Each NetworkTests instance starts its own server, disposes it after the test and works in a
 * fresh subfolder of TestEnv.Dir. The file request counter lets a test show that a second download
 * came from disk.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

namespace Common.Tests
{
    /// <summary>
    /// A small HTTP server on 127.0.0.1 for the network jobs; it honours Range on /file.
    /// </summary>
    public sealed class LocalServer : IDisposable
    {
        /// <summary>
        /// 10000 bytes of a repeating pattern, so a wrong offset in a range download changes the
        /// content; index 1000 holds (byte)7000, which is 88.
        /// </summary>
        public static readonly byte[] FileBytes = Enumerable.Range(0, 10000).Select(i => (byte)(i * 7)).ToArray();
        public readonly string Url;
        /// <summary>
        /// Counts /file and /slow requests; it is bumped with Interlocked because the server thread
        /// writes it while the test thread reads it.
        /// </summary>
        public int FileRequests;
        readonly HttpListener listener = new HttpListener();

        public LocalServer()
        {
            // HttpListener prefixes must end with a slash; FreePort has already released its
            // probe, so the port is only likely to be free.
            Url = "http://127.0.0.1:" + FreePort() + "/";
            listener.Prefixes.Add(Url);
            listener.Start();
            // A background thread, so a GetContext that is still blocked does not keep the test
            // process alive.
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public static int FreePort()
        {
            // Port 0 makes the OS pick an unused port; the listener stops at once, so the number
            // also serves as a closed port in the failure tests.
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        public static byte[] Png()
        {
            using (var bmp = new Bitmap(40, 40))
            using (var ms = new MemoryStream())
            {
                using (var g = Graphics.FromImage(bmp))
                {
                    g.Clear(Color.Red);
                }
                bmp.Save(ms, ImageFormat.Png);
                return ms.ToArray();
            }
        }

        void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext c;
                try
                {
                    // GetContext throws once Dispose closes the listener, which ends the loop and
                    // the thread.
                    c = listener.GetContext();
                }
                catch
                {
                    return;
                }
                var req = c.Request;
                var res = c.Response;
                byte[] body;
                switch (req.Url.AbsolutePath)
                {
                    case "/echo":
                        body = Encoding.UTF8.GetBytes("cookies=" + req.Headers["Cookie"]);
                        break;
                    case "/post":
                        body = Encoding.UTF8.GetBytes(new StreamReader(req.InputStream).ReadToEnd());
                        break;
                    case "/302":
                        res.StatusCode = 302;
                        // An absolute target, so Get302Url can be compared with Url + "target";
                        // the target path itself falls to the 404 branch.
                        res.RedirectLocation = Url + "target";
                        body = new byte[0];
                        break;
                    case "/png":
                        body = Png();
                        break;
                    case "/slow":
                        Thread.Sleep(1000);
                        goto case "/file";
                    case "/file":
                        Interlocked.Increment(ref FileRequests);
                        body = FileBytes;
                        string range = req.Headers["Range"];
                        if (range != null)
                        {
                            // Expects "bytes=a-b" with both ends given; "bytes=1000-1999" yields r
                            // = {1000, 1999}, 1000 bytes from offset 1000, status 206 and
                            // Content-Range "bytes 1000-1999/10000".
                            long[] r = range.Substring("bytes=".Length).Split('-').Select(long.Parse).ToArray();
                            body = FileBytes.Skip((int)r[0]).Take((int)(r[1] - r[0] + 1)).ToArray();
                            res.StatusCode = 206;
                            res.AddHeader("Content-Range", string.Format("bytes {0}-{1}/{2}", r[0], r[1], FileBytes.Length));
                        }
                        break;
                    default:
                        res.StatusCode = 404;
                        body = new byte[0];
                        break;
                }
                // Errors from clients that dropped the connection are swallowed, so the serve loop
                // keeps running.
                try
                {
                    res.ContentLength64 = body.Length;
                    res.OutputStream.Write(body, 0, body.Length);
                    res.Close();
                }
                catch
                {
                }
            }
        }

        public void Dispose()
        {
            listener.Close();
        }
    }

    public class NetworkTests : IDisposable
    {
        readonly LocalServer server = new LocalServer();
        readonly string dir;

        public NetworkTests()
        {
            // Each test gets a subfolder named from eight hex digits of a new GUID, so files from
            // different tests do not collide.
            dir = TestEnv.Init() + "net" + Guid.NewGuid().ToString("N").Substring(0, 8) + "/";
        }

        public void Dispose()
        {
            server.Dispose();
        }

        [Fact]
        public void GetAndPost()
        {
            // The cookie string is sent as the Cookie header and comes back after the "cookies="
            // prefix.
            Assert.Equal("cookies=token=YWJjZA==; uid=7", NewC.GET_HTTP(server.Url + "echo", "token=YWJjZA==; uid=7"));
            Assert.Equal("cookies=token=YWJjZA==", NewC.POST_HTTP(server.Url + "echo", "a=1", "token=YWJjZA==", false));
            Assert.Equal("a=1&b=%E4%B8%AD", NewC.POST_HTTP(server.Url + "post", "a=1&b=%E4%B8%AD", "", false));
            // A port just released by FreePort has no listener, so requests fail: with false as
            // the last argument GET_HTTP returns an empty string, with true a message starting
            // "Err:".
            string closed = "http://127.0.0.1:" + LocalServer.FreePort() + "/echo";
            Assert.Equal("", NewC.GET_HTTP(closed, "", false));
            Assert.StartsWith("Err:", NewC.GET_HTTP(closed, "", true));
            Assert.StartsWith("Err:", NewC.POST_HTTP(closed, "a=1", "", true));
        }

        [Fact]
        public void RedirectAndLength()
        {
            // Get302Url returns the redirect target and an empty string for a plain 200 answer; a
            // 404 gives a file length of 0.
            Assert.Equal(server.Url + "target", NewC.Get302Url(server.Url + "302"));
            Assert.Equal("", NewC.Get302Url(server.Url + "echo"));
            Assert.Equal(10000, NewC.GetFileLength(server.Url + "file"));
            Assert.Equal(0, NewC.GetFileLength(server.Url + "missing"));
        }

        [Fact]
        public void DownFile()
        {
            // The d folder does not exist yet, so DownFile creates it; afterwards only the final
            // name exists, not the .down one.
            NewC.DownFile(server.Url + "file", dir + "d/file.bin");
            Assert.Equal(LocalServer.FileBytes, File.ReadAllBytes(dir + "d/file.bin"));
            Assert.False(File.Exists(dir + "d/file.bin.down"));

            // A partial file left by an earlier try is not kept in front of the new download.
            File.WriteAllText(dir + "d/again.bin.down", "partial");
            NewC.DownFile(server.Url + "file", dir + "d/again.bin");
            Assert.Equal(LocalServer.FileBytes, File.ReadAllBytes(dir + "d/again.bin"));
        }

        [Fact]
        public void Images()
        {
            // GetBytesImage decodes the PNG from /png; with true as the second argument the corner
            // pixel becomes fully transparent while the centre stays red.
            using (Bitmap plain = NewC.GetBytesImage(server.Url + "png"))
            {
                Assert.Equal(40, plain.Width);
                Assert.Equal(Color.Red.ToArgb(), plain.GetPixel(20, 20).ToArgb());
                byte[] jpeg = Convert.FromBase64String(NewC.GetBase64FromImage(plain));
                Assert.Equal(new byte[] { 0xFF, 0xD8 }, jpeg.Take(2).ToArray());
            }
            using (Bitmap round = NewC.GetBytesImage(server.Url + "png", true))
            {
                Assert.Equal(0, round.GetPixel(0, 0).A);
                Assert.Equal(Color.Red.ToArgb(), round.GetPixel(20, 20).ToArgb());
            }
            // A body that is not an image gives null rather than an exception.
            Assert.Null(NewC.GetBytesImage(server.Url + "echo"));

            // GetFileImage saves the image under TempDir/img/ and returns the path; the first four
            // bytes must be the PNG signature.
            string saved = NewC.GetFileImage(server.Url + "png");
            Assert.StartsWith(PublicConfig.TempDir + "/img/", saved);
            Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, File.ReadAllBytes(saved).Take(4).ToArray());
            string round2 = NewC.GetFileImage(server.Url + "png", true);
            using (var img = new Bitmap(round2))
            {
                Assert.Equal(0, img.GetPixel(0, 0).A);
            }
        }

        [Fact]
        public void CurlDownFile()
        {
            Directory.CreateDirectory(dir);
            Curl.DownFile(server.Url + "file", dir + "whole.bin");
            Assert.Equal(LocalServer.FileBytes, File.ReadAllBytes(dir + "whole.bin"));

            // Part names are built from the same three numbers passed to DownFile, ending in _part
            // or _done.
            string part = dir + "1_1_0_part";
            // The range {1000, 1999} is inclusive, so the part holds 1000 bytes from offset 1000;
            // used reports the file that actually holds the data.
            Assert.True(Curl.DownFile(server.Url + "file", part, new long[] { 1000, 1999 }, 1, 1, 0, out string used));
            Assert.Equal(part, used);
            Assert.Equal(LocalServer.FileBytes.Skip(1000).Take(1000).ToArray(), File.ReadAllBytes(part));

            // An unchanged request count shows the existing part file was reused without
            // contacting the server.
            int before = server.FileRequests;
            Assert.True(Curl.DownFile(server.Url + "file", part, new long[] { 1000, 1999 }, 1, 1, 0, out used));
            Assert.Equal(before, server.FileRequests);

            // /echo ignores the range, so every pass fails; from the fourth on, forced mode takes
            // a complete part of the same job from the folder.
            File.Copy(part, dir + "3_1_0_done");
            // ForcedEnabled is static, so the finally block resets it even when the assertion
            // throws.
            PublicConfig.ForcedEnabled = true;
            try
            {
                Assert.True(Curl.DownFile(server.Url + "echo", dir + "3_1_0_part", new long[] { 1000, 1999 }, 3, 1, 0, out used));
            }
            finally
            {
                PublicConfig.ForcedEnabled = false;
            }
            Assert.Equal(File.ReadAllBytes(part), File.ReadAllBytes(used));
        }

        [Fact]
        public void CurlTimeoutEndsCurl()
        {
            Directory.CreateDirectory(dir);
            // With DLength 0 every wait for curl times out at once; the server answers after a
            // second, so only a curl left running could write a part file.
            PublicConfig.DLength = 0;
            try
            {
                Curl.DownFile(server.Url + "slow", dir + "2_1_0_part", new long[] { 0, 999 }, 2, 1, 0, out _);
            }
            finally
            {
                // Put back to 10 so that later curl downloads are not cut short.
                PublicConfig.DLength = 10;
            }
            // Two seconds is longer than the server's one-second delay, so a curl that outlived
            // the timeout would have written its file by now.
            Thread.Sleep(2000);
            Assert.Empty(Directory.GetFiles(dir));
        }

        [Fact]
        public void DanmakuToAss()
        {
            Directory.CreateDirectory(dir);
            string xml = dir + "danmu.xml";
            // The first field of p is the start time (12.5 s and 3 s); 16711680 is 0xFF0000, which
            // ASS writes in blue-green-red order as &H0000FF&.
            File.WriteAllText(xml, "<i><d p=\"12.5,1,25,16711680,0,0,0,0\">第一条</d><d p=\"3,5,25,65280,0,0,0,0\">top</d></i>");
            PublicConfig.Danmu2AssFilePath = Path.Combine(Path.GetDirectoryName(new Uri(typeof(NetworkTests).Assembly.CodeBase).LocalPath), "Danmu2Ass.exe");
            Helper.GetAss(xml);
            // Only Dialogue lines are compared; the 3 s entry comes first although it is second in
            // the XML, so here the output is in time order.
            string[] lines = File.ReadAllLines(dir + "danmu.ass").Where(l => l.StartsWith("Dialogue:")).ToArray();
            Assert.Equal(2, lines.Length);
            Assert.StartsWith("Dialogue: 0,0:00:03.00,0:00:08.00,", lines[0]);
            Assert.EndsWith("top", lines[0]);
            Assert.Contains("0:00:12.50", lines[1]);
            Assert.Contains("\\c&H0000FF&", lines[1]);
        }
    }
}
