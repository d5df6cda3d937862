using ValsaLia.Utils;

namespace ValsaLia.Common
{
    /// <summary>
    /// 请求域名映射模型
    /// </summary>
    public class DomainMapping
    {
        /// <summary>
        /// 域名，不包含端口号
        /// </summary>
        public string mainDomain { get; set; }
        /// <summary>
        /// 二级域名，如果有使用在二级域名中的独立应用，则配置到这里，支持多个二级域名共用设置
        /// </summary>
        public string[] subDomains { get; set; }
    }
}
