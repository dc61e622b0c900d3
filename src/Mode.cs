namespace Mode
{
    /// <summary>
    /// 下载队列中的一项
    /// </summary>
    public class JJDownInfo
    {
        public BiliPInfo Pinfo { get; set; }
    }

    /// <summary>
    /// 视频分P信息
    /// </summary>
    public class BiliPInfo
    {
        public string Name { get; set; }

        public string PName { get; set; }

        public double P { get; set; }

        public int Av { get; set; }

        public int Cid { get; set; }

        public string Type { get; set; }
    }

    public class BiliUserInfo
    {
    }

    public class Ad
    {
    }
}
