/*
 * Checks for and installs upgrades of either the CMS itself or one named plugin. The constructor
 * picks the mode: without arguments it reads the CMS version and leaves PluginName null, and with
 * a name it reads that plugin's version. Listing sends the site's domain, access key id, current
 * version, name and client/server IPs to a configured upgrade API and returns its JSON as
 * TipsInfo. DownLoadUpgradePackage decrypts the package URL, downloads it into a per-version
 * folder under /AppData and unpacks it. RunSqlScript then runs and removes an upgrade.sql from a
 * given folder; the class itself does not enforce this order.
 */
using ValsaLia.Common;
using ValsaLia.DAL;
using ValsaLia.Utils;
using ValsaLia.Utils.ORM;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace ValsaLia.BLL
{
    /// <summary>
    /// 在线更新
    /// </summary>
    public class OnlineUpgradeBLL
    {

        /// <summary>
        /// Null means CMS mode; it chooses the save folder and the "name" value sent to the API.
        /// </summary>
        private string PluginName { get; set; }

		/// <summary>
		/// 当前版本，如cms的版本为4.0.1或者插件GoodsShow的版本为3.0.2
		/// </summary>
        public string CurrentVserion { get; private set; }

        /// <summary>
        /// 初始化在线更新CMS
        /// </summary>
        public OnlineUpgradeBLL()
        {
            CurrentVserion = CommonHelper.GetCurrentVersion(true);
            PluginName = null;
        }

        /// <summary>
        /// 初始化，插件模式
        /// </summary>
        /// <param name="pluginName">插件名称</param>
        public OnlineUpgradeBLL(string pluginName)
        {
            if (string.IsNullOrEmpty(pluginName))
            {
                throw new Exception("无效的pluginName参数");
            }
            this.PluginName = pluginName;
            // The plugin's current version comes from PluginAdminBLL rather than CommonHelper.
            this.CurrentVserion = new PluginAdminBLL().GetVersion(PluginName, true);
        }
       
        /// <summary>
        /// 获取CMS升级列表
        /// </summary>
        /// <returns></returns>
        public TipsInfo GetCmsUpgradeList()
        {
            string upgradeApi = ConfigModelBase<CmsConfig>.Get().CmsUpgradeApi;
            return GetUpgradeList(upgradeApi, CurrentVserion);
        }

        /// <summary>
        /// 获取插件更新列表
        /// </summary>
        public TipsInfo GetPluginUpgradeList()
        {
            // An instance made with the parameterless constructor always throws here.
            if (string.IsNullOrEmpty(PluginName))
            {
                throw new Exception("请先设置插件名称");
            }
            string upgradeApi = ConfigModelBase<CmsConfig>.Get().PluginUpgradeApi;
            return GetUpgradeList(upgradeApi, CurrentVserion);
        }

        /// <summary>
        /// 获取更新列表
        /// </summary>
        /// <param name="upgradeApi">获取升级数据的接口url</param>
        /// <param name="currentVserion">当前版本号</param>
        /// <returns></returns>
        private TipsInfo GetUpgradeList(string upgradeApi, string currentVserion)
        {
            HttpRequestHelper httpHelper = new HttpRequestHelper();
            // Sixty-second timeout for the upgrade API request.
            httpHelper.TimeoutSecond = 60;
            try
            {
                var systemConfig = ConfigModelBase<ValsaLia.Utils.SystemConfig>.Get();
                string domain = systemConfig.Domain;
                string keyId = systemConfig.AccessKeyId;

                var postData = new Dictionary<string, string>();
                postData.Add("accessKeyId", keyId);
                postData.Add("domain", domain);
                postData.Add("version", currentVserion);
                // In CMS mode this value is null.
                postData.Add("name", PluginName);
                postData.Add("clientIp", StringHelper.GetClientIP());
                postData.Add("serverIp", StringHelper.GetServerIP());
                string html = httpHelper.Get(upgradeApi, postData);
                // A non-JSON response becomes State 0 rather than an exception.
                if (JsonHelper.IsJson(html))
                {
                    return JsonHelper.DeserializeObject<TipsInfo>(html);
                }
                else
                {
                    var tipsInfo = new TipsInfo();
                    tipsInfo.State = 0;
                    tipsInfo.Msg = "对不起，获取升级数据失败";
                    return tipsInfo;
                }
            }
            catch (Exception ex)
            {
                // Any failure is rethrown with a prefixed message; the original exception is not
                // attached as the inner exception.
                throw new Exception("获取更新出错：" + ex.Message);
            }        
        }

        /// <summary>
        /// 下载升级包
        /// </summary>
        /// <param name="package">升级包下载的url</param>
        /// <param name="version">版本号</param>
        public TipsInfo DownLoadUpgradePackage(string package, string version)
        {
            // Each failed step sets State 0, explains itself in Msg and returns at once; Msg stays
            // "success" only when every step passes.
            TipsInfo info = new TipsInfo { Msg = "success" };
            if (string.IsNullOrEmpty(package))
            {
                info.State = 0;
                info.Msg = "升级文件未设置！";
                return info;
            }
            package = SystemBLL.DesDecryptHttpPackage(package);
            if (package == null) 
            {
                info.State = 0;
                info.Msg = "升级文件解析失败,请确认AccessKeyId/AccessKeySecret是否填写正确！";
                return info;
            }
            if (!StringHelper.IsUrl(package))
            {
                info.State = 0;
                info.Msg = "不合法的远程文件路径！";
                return info;
            }
            // The version is placed into the folder path, so its format is checked first.
            if (!StringHelper.IsVersion(version))
            {
                info.State = 0;
                info.Msg = "版本号格式错误！";
                return info;
            }
            string savePath;
            // For version 4.0.2 the CMS uses /AppData/Upgrade/4.0.2/, and plugin GoodsShow uses
            // /AppData/PluginUpgrade/GoodsShow/4.0.2/.
            if (string.IsNullOrEmpty(PluginName))
            {
                savePath = "/AppData/Upgrade/" + version + "/";
            }
            else
            {
                savePath = "/AppData/PluginUpgrade/" + PluginName + "/" + version + "/";
            }
            // The file name is the last URL segment, so a URL ending in pkg.zip saves as
            // <folder>/pkg.zip.
            string filePath = savePath + Path.GetFileName(package);
            try
            {
                HttpRequestHelper httpHelper = new HttpRequestHelper();
                httpHelper.Save(package, filePath);
            }
            catch (Exception ex)
            {
                info.State = 0;
                info.Msg = "下载文件失败：" + ex.Message;
                return info;
            }

            try
            {
                // Lower-casing lets .ZIP or .RAR match; files with other extensions stay as
                // downloaded.
                string ext = Path.GetExtension(filePath).ToLower();
                if (ext == ".rar")
                {
                    // The archive is unpacked into its own folder and then deleted, leaving only
                    // the extracted files.
                    WinRarHelper.DeCompress(filePath, savePath);
                    IOHelper.DelFile(filePath);
                }
                else if (ext == ".zip")
                {
                    ZipHelper.DeCompress(filePath, savePath, true);
                    IOHelper.DelFile(filePath);
                }
            }
            catch (Exception ex)
            {                
                info.State = 0;
                info.Msg = "解压文件失败：" + ex.Message;
                return info;
            }

            return info;
        }

        /// <summary>
        /// 执行数据库文件 
        /// </summary>
        /// <param name="floder">目录</param>
        public void RunSqlScript(string floder, DataBaseContext dataBaseContext)
        {
            // floder is mapped to a physical path; only an upgrade.sql directly in that folder is
            // used, and its absence is not an error.
            DirectoryInfo root = new DirectoryInfo(IOHelper.MapPath(floder));
            FileInfo file = root.GetFiles("upgrade.sql", SearchOption.TopDirectoryOnly).FirstOrDefault();
            if (file == null) return;

            string sqlString = IOHelper.ReadFile(file.FullName, "UTF-8");
            DbBasicMethod.RunSqlScript(dataBaseContext, sqlString);
            // Deleting after a successful run keeps a repeated call from running the script twice;
            // if the script throws, the file remains.
            file.Delete();
        }
    }
}
