using ValsaLia.Utils;
using ValsaLia.Common;

namespace ValsaLia.Common
{
    /// <summary>
    /// ValsaLia后台配置文件
    /// </summary>
    [ConfigFile("/Config/CmsConfig.config")]
    public class CmsConfig : ConfigModelBase<CmsConfig>
    {
        /// <summary>
        /// 插件市场API
        /// </summary>
        public string PluginMarketApi { get; set; }

        /// <summary>
        /// 模板市场API
        /// </summary>
        public string TemplateMarketApi { get; set; }

        /// <summary>
        /// 云端信息API
        /// </summary>
        public string CmsInformationApi { get; set; }

        /// <summary>
        /// 云端公告API
        /// </summary>
        public string CmsNoticeApi { get; set; }

        /// <summary>
        /// 内核升级API
        /// </summary>
        public string CmsUpgradeApi { get; set; }

        /// <summary>
        /// 插件安装API
        /// </summary>
        public string PluginInstallApi { get; set; }

        /// <summary>
        /// 插件升级API
        /// </summary>
        public string PluginUpgradeApi { get; set; }

        /// <summary>
        /// 插件授权API
        /// </summary>
        public string PluginLicenseApi { get; set; }
    }
}
