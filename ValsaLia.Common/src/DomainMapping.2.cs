namespace ValsaLia.Common
{
    /// <summary>
    /// 域名映射
    /// </summary>
    public class DomainMapping
    {
        /// <summary>
        /// 主域名
        /// </summary>
        public string mainDomain { get; set; }

        /// <summary>
        /// 子域名集合
        /// </summary>
        public string[] subDomains { get; set; }
    }
}
