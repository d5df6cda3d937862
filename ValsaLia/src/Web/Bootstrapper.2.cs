/*
 * Runs the upgrade step at startup: the main site is upgraded first through SiteUpgrade, and then
 * the plugins are upgraded through PluginUpgrade.UpgradeAll, in that order.
 */
using ValsaLia.BLL;
using ValsaLia.Utils;
using ValsaLia.Web.Upgrade;
using System.Web;

namespace ValsaLia.Web
{
    public static class Bootstrapper
    {
        /// <summary>
        /// 初始化ValsaLia,该方法会执行一次
        /// </summary>
        /// <remarks>
        /// 1.检查程序是否需要升级，如果需要升级则调用相应的升级代码，升级包括主站和所有的插件
        /// </remarks>
        public static void Initialize()
        {
            //升级网站
            SiteUpgrade siteUpgrade = new SiteUpgrade();
            siteUpgrade.Upgrade();

            //升级插件
            PluginUpgrade pluginUpgrade = new PluginUpgrade();
            pluginUpgrade.UpgradeAll();


        }
    }
}
