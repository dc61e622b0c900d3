// Stand-in for the outside danmaku converter that Helper.GetAss starts
// (PublicConfig.Danmu2AssFilePath). It turns a danmaku XML file, made of
// <d p="time,mode,size,color,...">text</d> elements, into an ASS subtitle file beside it
// (same name, .ass), one Dialogue line for each comment at its time.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace Danmu2Ass
{
    public static class Program
    {
        const double ShowSeconds = 5;

        public static int Main(string[] args)
        {
            string xmlPath = string.Join(" ", args).Trim().Trim('"');
            if (!File.Exists(xmlPath))
            {
                Console.Error.WriteLine("no such file: " + xmlPath);
                return 1;
            }
            StringBuilder ass = new StringBuilder();
            ass.AppendLine("[Script Info]");
            ass.AppendLine("ScriptType: v4.00+");
            ass.AppendLine("PlayResX: 1920");
            ass.AppendLine("PlayResY: 1080");
            ass.AppendLine();
            ass.AppendLine("[V4+ Styles]");
            ass.AppendLine("Format: Name, Fontname, Fontsize, PrimaryColour, Bold, Alignment");
            ass.AppendLine("Style: Default,Microsoft YaHei,50,&H00FFFFFF,0,8");
            ass.AppendLine();
            ass.AppendLine("[Events]");
            ass.AppendLine("Format: Layer, Start, End, Style, Name, MarginL, MarginR, MarginV, Effect, Text");
            var comments = XDocument.Load(xmlPath).Descendants("d")
                .Select(d => new { p = ((string)d.Attribute("p") ?? "0").Split(','), text = d.Value })
                .Select(d => new { time = double.Parse(d.p[0], CultureInfo.InvariantCulture), d.p, d.text })
                .OrderBy(d => d.time);
            foreach (var c in comments)
            {
                string mode = c.p.Length > 1 ? c.p[1] : "1";
                int color = c.p.Length > 3 ? int.Parse(c.p[3], CultureInfo.InvariantCulture) : 0xFFFFFF;
                // 4 为底部弹幕，5 为顶部弹幕，其余为滚动弹幕
                string place = mode == "4" ? "\\an2" : mode == "5" ? "\\an8" : "\\move(1920,60,0,60)";
                string bgr = string.Format("{0:X2}{1:X2}{2:X2}", color & 0xFF, (color >> 8) & 0xFF, (color >> 16) & 0xFF);
                ass.AppendFormat("Dialogue: 0,{0},{1},Default,,0,0,0,,{{{2}\\c&H{3}&}}{4}",
                    AssTime(c.time), AssTime(c.time + ShowSeconds), place, bgr, c.text.Replace("\n", "\\N"));
                ass.AppendLine();
            }
            File.WriteAllText(Path.ChangeExtension(xmlPath, ".ass"), ass.ToString(), new UTF8Encoding(true));
            return 0;
        }

        static string AssTime(double seconds)
        {
            TimeSpan t = TimeSpan.FromSeconds(seconds);
            return string.Format("{0}:{1:00}:{2:00}.{3:00}", (int)t.TotalHours, t.Minutes, t.Seconds, t.Milliseconds / 10);
        }
    }
}
