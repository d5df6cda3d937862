namespace ValsaLia.Common
{
    /// <summary>
    /// Cached page entry keyed by site and URL; the device fields let mobile and PC pages be stored
    /// apart.
    /// </summary>
    public class RedisHttpCache
    {
        /// <summary>
        /// 站点ID
        /// </summary>
        public int SiteId { get; set; }

        /// <summary>
        /// 页面URL
        /// </summary>
        public string Url { get; set; }

        /// <summary>
        /// 设备类型 0：PC 1：手机
        /// </summary>
        public byte VaryByDevice { get; set; }

        /// <summary>
        /// 是否是手机端
        /// </summary>
        public bool IsMobileDevice { get; set; }

        /// <summary>
        /// 存放HTML内容
        /// </summary>
        public string HtmlContent { get; set; }

        /// <summary>
        /// HTML路径
        /// </summary>
        public string HtmlPath { get; set; }

        /// <summary>
        /// 过期时间
        /// </summary>
        public long ExpireTimeSpan { get; set; }
    }
}
