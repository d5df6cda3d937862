using ValsaLia.Utils;

namespace ValsaLia.Common
{
    /// <summary>
    /// CMS系统配置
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
        /// CMS通知API
        /// </summary>
        public string CmsInformationApi { get; set; }
        /// <summary>
        /// CMS公告API
        /// </summary>
        public string CmsNoticeApi { get; set; }
        /// <summary>
        /// CMS更新API
        /// </summary>
        public string CmsUpgradeApi { get; set; }
        /// <summary>
        /// 插件安装API
        /// </summary>
        public string PluginInstallApi { get; set; }
        /// <summary>
        /// 插件更新API
        /// </summary>
        public string PluginUpgradeApi { get; set; }
        /// <summary>
        /// 插件许可API
        /// </summary>
        public string PluginLicenseApi { get; set; }
    }
}
