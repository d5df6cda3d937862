/*
 * Applies pending plugin updates from /AppData/PluginUpgrade/, where each plugin folder holds
 * folders named by version. For each plugin with a recorded version, every newer version folder
 * runs in ascending order: its SQL script, a copy of its files into /AppPlugins/<name>/, a log
 * line and the new version number. Any success sets _HasUpgrade, and after all plugins have been
 * processed the application restarts once.
 */
using System;
using System.IO;
using System.Linq;
using System.Web.Hosting;
using ValsaLia.BLL;
using ValsaLia.Utils.ORM;
using ValsaLia.Common;
using ValsaLia.Utils;

namespace ValsaLia.Web.Upgrade
{
    /// <summary>
    /// 插件升级
    /// </summary>
    class PluginUpgrade
    {
        /// <summary>
        /// 升级完成，需要重启应用程序池
        /// </summary>
        bool _HasUpgrade;
        /// <summary>
        /// 插件升级入口
        /// </summary>
        public void UpgradeAll()
        {
            string upgradeFloderPath = "/AppData/PluginUpgrade/";
            if (!IOHelper.DirectoryIsExists(upgradeFloderPath))
            {
                // Without the upgrade folder there is nothing to apply, and no restart happens.
                return;
            }

            DirectoryInfo dInfo = new DirectoryInfo(HostingEnvironment.MapPath(upgradeFloderPath));
            // Plugins are processed in folder-name order.
            var pluginList = dInfo.GetDirectories().OrderBy(p => p.Name).ToArray();
            foreach (var plugin in pluginList)
            {
                string pluginName = plugin.Name;
                string currentVersion = GetCurrentVersion(pluginName);
                // A plugin without a recorded version is skipped, so update folders for plugins
                // that are not installed are ignored.
                if (currentVersion == null)
                {
                    continue;
                }
                Upgrade(pluginName);
            }
            if (this._HasUpgrade)
            {
                //重启应用程序
                CommonHelper.RestartApplication();
            }
        }
        /// <summary>
        /// 单个插件升级
        /// </summary>
        /// <param name="pluginName">插件名称</param>
        private void Upgrade(string pluginName)
        {
            string upgradeFloderPath = "/AppData/PluginUpgrade/" + pluginName + "/";

            string pluginFloderPath = "/AppPlugins/" + pluginName + "/";
            string currentVersion = GetCurrentVersion(pluginName);

            Version cVersion = new Version(currentVersion);
            if (cVersion == null)
            {
                return;
            }
            DirectoryInfo dInfo = new DirectoryInfo(HostingEnvironment.MapPath(upgradeFloderPath));
            // Folder names must parse as System.Version and are sorted numerically, so 1.10 comes
            // after 1.9.
            var versionList = dInfo.GetDirectories().OrderBy(p => new Version(p.Name)).ToArray(); ;
            PluginAdminBLL pa = new PluginAdminBLL();
            // One database context serves every version script of this plugin.
            var dataBaseContext = DbHelper.DbContext();
            foreach (var version in versionList)
            {
                string targetVersion = version.Name;
                Version tVersion = new Version(targetVersion);
                //存在高于当前版本的版本
                if (tVersion > cVersion)
                {
                    try
                    {
                        OnlineUpgradeBLL olUpgrade = new OnlineUpgradeBLL(pluginName);
                        #region 执行升级版本的SQL脚本
                        // The SQL script runs before the files are copied. A script that throws
                        // stops this version before any files change.
                        olUpgrade.RunSqlScript(version.FullName, dataBaseContext);
                        #endregion
                        #region 升级文件
                        IOHelper.CopyDirectory(version.FullName, pluginFloderPath, false);
                        #endregion
                        #region 添加升级日志
                        string filePath = pluginFloderPath + "upgrade.log";
                        string content = "Version:" + targetVersion + ",Date:" + System.DateTime.Now.ToString();
                        // The log is created on the first upgrade and appended to after that,
                        // giving one line per applied version.
                        if (!IOHelper.FileIsExists(filePath))
                        {
                            IOHelper.CreateFile(filePath, content, true);
                        }
                        else
                        {
                            IOHelper.AppendFile(filePath, content);
                        }
                        #endregion

                        #region 更新插件版本号
                        // The recorded version moves forward only after the script, the files and
                        // the log line have succeeded.
                        pa.UpdateVersion(pluginName, targetVersion);
                        #endregion
                        // This flag makes UpgradeAll restart the application once all plugins are
                        // done.
                        this._HasUpgrade = true;
                        LogHelper.SaveLog(WebLogTypeEnum.Fail, "插件(" + pluginName + "）成功更新到" + targetVersion + "版本");
                    }
                    catch (Exception ex)
                    {
                        LogHelper.SaveLog(WebLogTypeEnum.Fail, "插件(" + pluginName + "）更新到" + targetVersion + "版本失败，" + ex.Message);
                        // The loop stops at the first failed version, so later versions are never
                        // applied on top of it.
                        break;
                    }
                }
            }
        }
        /// <summary>
        /// 获取当前插件版本
        /// </summary>
        /// <param name="PluginName"></param>
        /// <returns></returns>
        private string GetCurrentVersion(string PluginName)
        {
            PluginAdminBLL pa = new PluginAdminBLL();
            var version = pa.GetVersion(PluginName, true);
            return version;
        }
    }
}
