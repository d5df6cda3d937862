using ValsaLia.Utils;

namespace ValsaLia.Common
{
    /// <summary>
    /// 已登录会员通用参数
    /// </summary>
    [ConfigFile("/Config/MemberPublicConfig.config")]
    public class MemberPublicConfig: ConfigModelBase<MemberPublicConfig>
    {
        /// <summary>
        /// 是否开启SEO搜索引擎优化
        /// </summary>
        public int SeoSetEnabled { get; set; }
    }
}
