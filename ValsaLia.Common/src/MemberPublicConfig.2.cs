using ValsaLia.Utils;
using ValsaLia.Common;

namespace ValsaLia.Common
{
    /// <summary>
    /// 会员公共的信息配置
    /// </summary>
    [ConfigFile("/Config/MemberPublicConfig.config")]
    public class MemberPublicConfig : ConfigModelBase<MemberPublicConfig>
    {
        /// <summary>
        /// 是否开启Seo设置   0=未开启
        /// </summary>
        public int SeoSetEnabled { get; set; }
    }
}
