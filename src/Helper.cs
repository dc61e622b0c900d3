/*
 * Downloads the comment XML for a video cid over HTTP, saves it as UTF-8, then runs an external
 * converter on the saved file to produce an ASS subtitle file. DownloadXmlFile calls GetAss only
 * after the file is written, and both methods swallow exceptions.
 */
using System.Diagnostics;
using System.IO;
using System.Text;

namespace Common
{
    /// <summary>
    /// 一些通用的操作
    /// </summary>
    public static class Helper
    {
        /// <summary>
        /// 从原始数据生成xml字幕文件
        /// </summary>
        /// <param name="saveFilePath">存储位置</param>
        /// <param name="cid">视频cid</param>
        public static bool DownloadXmlFile(string saveFilePath, int cid)
        {
            string result = "";
            try
            {
                // The URL comes from the format string returned by RO5dcG2bAE(202), with
                // PublicConfig.HttpProt and cid as its first and second arguments.
                string danmuUrl = string.Format(quAV40afcPJlhTlRN5.p2GAN7oACWCJ0asQo0.RO5dcG2bAE(202), PublicConfig.HttpProt, cid);
                result = NewC.GET_HTTP(danmuUrl, "", false);

                File.WriteAllText(saveFilePath, result, Encoding.UTF8);
                // GetAss catches its own errors, so a true result only means the download and
                // write succeeded.
                GetAss(saveFilePath);
                return true;
            }
            catch
            {
                return false;
            }


        }
        /// <summary>
        /// 转化简易XML文件为A站字幕文件ass;
        /// </summary>
        /// <param name="XmlPath">xml文件路径</param>
        public static void GetAss(string XmlPath)
        {
            try
            {
                Process p = new Process();

                p.StartInfo.FileName = PublicConfig.Danmu2AssFilePath;
                p.StartInfo.Arguments = quAV40afcPJlhTlRN5.p2GAN7oACWCJ0asQo0.RO5dcG2bAE(274) + XmlPath + quAV40afcPJlhTlRN5.p2GAN7oACWCJ0asQo0.RO5dcG2bAE(282);
                p.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;

                p.Start();
                // This blocks until the converter exits, so DownloadXmlFile returns only after
                // conversion has run.
                p.WaitForExit();
                p.Close();
            }
            catch { }
        }
    }

}
