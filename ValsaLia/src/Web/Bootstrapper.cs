/*
 * Runs the site upgrade and then the plugin upgrade, strictly in that order, each time Initialize
 * is called.
 */
using ValsaLia.Web.Upgrade;

namespace ValsaLia.Web
{
    public static class Bootstrapper
    {
        public static void Initialize()
        {
            SiteUpgrade upgrade = new SiteUpgrade();
            upgrade.Upgrade();

            PluginUpgrade pluginUpgrade = new PluginUpgrade();
            pluginUpgrade.UpgradeAll();
        }
    }
}
