using System;
using System.Configuration;
using System.Data;
using System.Linq;

using ValsaLia.BLL;
using ValsaLia.Utils;
using System.IO;
using System.Web.Hosting;
using ValsaLia.Common;

namespace ValsaLia.Web.Upgrade
{
    /// <summary>
    /// 站点版本升级
    /// </summary>
    class SiteUpgrade
    {

        /// <summary>
        /// 配置站点更新
        /// </summary>
        public void Upgrade()
        {
            //升级脚本存放目录
            var updatepath = @"/AppData/Upgrade/";
            //不存在则返回
            if (!IOHelper.DirectoryIsExists(updatepath)) { return; }
            //更新版本数
            var updateCount = 0;
            //获取当前域名
            var domain = ConfigModelBase<SystemConfig>.Get().Domain;
            //获取域名限制
            var domainConstraint = System.Configuration.ConfigurationManager.AppSettings["DomainConstraint"];
            //获取安装状态
            var installEnabled = ConfigurationManager.AppSettings["InstallEnabled"];
            //未安装则返回
            if(string.IsNullOrEmpty(installEnabled))
            {
                // Upgrades run only on an installed site; an empty or missing InstallEnabled
                // setting means no install yet, so no scripts are applied.
                return;
            }
            //获取连接字符串
            var connection = ConfigurationManager.ConnectionStrings[DbConnectionEnum.Default.ToString()];
            //获取数据库对象
            var dbContext = DbHelper.DbContext();
            //获取当前版本
            var version = new Version(this.GetCurrentVersion());
            //遍历更新目录
            var dir = new System.IO.DirectoryInfo(HostingEnvironment.MapPath(updatepath));
            //读取所有子目录
            var dirs = dir.GetDirectories().OrderBy(c => ParseVersion(c.Name)).ThenBy(c => c.Name).ToArray();
            //遍历目录
            foreach (var item in dirs)
            {
                // The name is read before the try so that the catch can name the failing version
                // in its log.
                var name = item.Name;
                // Only folders whose names parse as versions take part; a name such as "abc"
                // throws here and stops the whole run.
                try
                {
                    //转为版本对象
                    var tempVersion = new Version(name);
                    //高则升级，等则忽略
                    if (tempVersion > version)
                    {
                        // Version objects compare numerically, so 1.10 is newer than 1.9, in
                        // line with the version sort above.
                        var onlineUpgradeBLL = new OnlineUpgradeBLL();
                        //升级数据库
                        onlineUpgradeBLL.RunSqlScript(item.FullName, dbContext);
                        //升级代码
                        IOHelper.CopyDirectory(item.FullName, "/", false);
                        //更新版本数
                        updateCount++;
                        // Each applied version is appended to a plain-text log at the site root,
                        // one line per version.
                        var logpath = "/upgrade.log";
                        var text = "Version:" + name + ",Date:" + DateTime.Now.ToString() + "\r\n";
                        // The first upgrade creates the log and later ones append to it.
                        if (!IOHelper.FileIsExists(logpath))
                        {
                            IOHelper.CreateFile(logpath, text, true);
                        }
                        else
                        {
                            IOHelper.AppendFile(logpath, text);
                        }

                        //更新版本
                        CommonHelper.UpdateCurrentVersion(name);
                        //保存升级日志
                        LogHelper.SaveLog(WebLogTypeEnum.L07003, "系统成功更新到" + name + "版本");
                    }

                }
                catch (Exception e)
                {
                    //保存更新失败日志
                    LogHelper.SaveLog(WebLogTypeEnum.L07003, "系统更新" + name + "版本时出错，" + e.Message);
                    // The first failure ends the run, so later folders are not applied and
                    // web.config is not refreshed.
                    return;
                }
                
            }
            //更新web.config
            if (updateCount > 0)
            {
                // Config is rewritten only when at least one version was applied, using the
                // connection, domain and constraint read before any upgrade ran.
                SystemBLL.UpdateWebConfig(connection, domain, domainConstraint, null);
            }

        }
        /// <summary>
        /// 获取当前版本
        /// </summary>
        /// <returns></returns>
        private string GetCurrentVersion()
        {
            return CommonHelper.GetCurrentVersion(true);
        }

        private static Version ParseVersion(string name)
        {
            Version parsed;
            return Version.TryParse(name, out parsed) ? parsed : null;
        }
        

    }
}
