/*
 * Installs plugin or template packages, either from a local file named in a submitted form or from
 * encrypted remote addresses that are decrypted and downloaded first. Both entry points build an
 * AppInstallInfo and pass it to UnCommpress. UnCommpress checks the folder name and any existing
 * install, extracts a zip or rar package into /AppPlugins/ or /Templates/, and deletes the
 * package. For plugins it then runs the install SQL, registers the plugin with its license and
 * reloads the plugin list. Results travel back in a TipsInfo kept in a field; failure paths set
 * State to 0 with a message and return early.
 */
using System;
using System.Web;
using System.IO;
using System.Collections.Specialized;
using ValsaLia.Utils;
using ValsaLia.Utils.ORM;
using ValsaLia.Common;

namespace ValsaLia.BLL
{
    /// <summary>
    /// 应用程序安装处理类
    /// </summary>
    public class AppInstallBLL
    {
        /// <summary>
        /// Shared by all methods of one instance: failure paths write Msg and State into it, and
        /// success paths return whatever it already holds, so values from an earlier call on the
        /// same instance carry over.
        /// </summary>
        private TipsInfo _TipsInfo;
        public AppInstallBLL()
        {
            _TipsInfo = new TipsInfo();
        }

        #region 本地安装方式
        /// <summary>
        /// 安装插件
        /// </summary>
        public TipsInfo Install(NameValueCollection form, DataBaseContext dbContext)
        {
            var tips = new TipsInfo();

            string extractCode = form["ExtractCode"];     //提取码

            string appType = form["AppType"];     //应用类别
            string packageFile = form["Package"];
            bool overlayFile = StringHelper.Format<bool>(form["OverlayFile"], "");

            //安装插件时需要设置"系统授权码"，如果没有设置则禁止安装
            if (appType == "plugin")
            {
                //先检查是否安装了"系统授权码"
                var model = ConfigModelBase<SystemConfig>.Get();
                string accessKeyId = model.AccessKeyId;
                string accessKeySecret = model.AccessKeySecret;
                // Plugin installs stop here unless the configured key pair passes
                // SystemBLL.CheckAccessKey; template installs skip this check.
                bool chk = SystemBLL.CheckAccessKey(accessKeyId, accessKeySecret);
                if (!chk)
                {
                    _TipsInfo.Msg = "请到系统设置中设置好授权AccessKeyId/AccessKeySecret信息";
                    _TipsInfo.State = 0;
                    return _TipsInfo;
                }
            }
            // Name is left unset, so UnCommpress takes the folder name from the package file, e.g.
            // "/upload/Blog.zip" installs into "/AppPlugins/Blog/"; IsLocalInstall makes
            // UnCommpress require a Description.config inside the package.
            AppInstallInfo appInstallInfo = new AppInstallInfo
            {
                Package = packageFile,
                AppType = appType,
                OverlayFile = overlayFile,                //是否覆盖文件
                IsLocalInstall = true,
            };
            //未购买相关的插件，则不能执行相关sql脚本
            if (!CheckLincese(appType))
            {
                appInstallInfo.HttpSqlFile = "";
            }
            _TipsInfo = UnCommpress(appInstallInfo, dbContext);
            return _TipsInfo;
        }
        #endregion

        #region 远程安装方式
        /// <summary>
        /// Runs in a fixed order: fetch and run the remote SQL script, decrypt and download the
        /// package, extract it through UnCommpress, then write Description.config and open the
        /// plugin, handing the callback to PluginAdminBLL.Open.
        /// </summary>
        public TipsInfo RomoteInstall(AppInstallInfo appInstallInfo, Action<string> IPluginInitialize)
        {
            //先处理sql脚本文件
            var http = new HttpRequestHelper();
            // The one helper serves both the SQL fetch and the package download, so this timeout
            // covers each.
            http.TimeoutSecond = 3600;      //安装超时时间设置为1小时
            string httpSqlFile = appInstallInfo.HttpSqlFile;
            var dbContext = DbHelper.DbContext();
            if (!string.IsNullOrEmpty(httpSqlFile))
            {
                try
                {
                    // Any decryption exception is swallowed and reported as a parse failure
                    // without its details.
                    httpSqlFile = SystemBLL.DesDecryptHttpPackage(httpSqlFile);
                }
                catch
                {
                    _TipsInfo.Msg = "对不起，远程sql文件解析失败！";
                    _TipsInfo.State = 0;
                    return _TipsInfo;
                }
                try
                {
                    var result = http.Get(httpSqlFile);
                    // An empty HttpSqlFile skips this whole block, so no script runs.
                    DbBasicMethod.RunSqlScript(dbContext, result);
                }
                catch (Exception ex)
                {
                    _TipsInfo.Msg = "对不起，运行sql脚本失败：" + ex.Message;
                    _TipsInfo.State = 0;
                    return _TipsInfo;
                }
            }
            string httpPackage = appInstallInfo.HttpPackage;
            //远程安装包的http地址
            if (string.IsNullOrEmpty(httpPackage))
            {
                _TipsInfo.Msg = "对不起，无效的安装包!";
                _TipsInfo.State = 0;
                return _TipsInfo;
            }
            try
            {
                httpPackage = SystemBLL.DesDecryptHttpPackage(httpPackage);
            }
            catch
            {
                _TipsInfo.Msg = "对不起，远程安装包解析失败！";
                _TipsInfo.State = 0;
                return _TipsInfo;
            }
            // Decryption can succeed and still yield an empty address, which is rejected
            // separately.
            if (string.IsNullOrEmpty(httpPackage))
            {
                _TipsInfo.Msg = "对不起，远程安装包解析失败！";
                _TipsInfo.State = 0;
                return _TipsInfo;
            }

            // Name is optional here, but when given it must be a single folder name because it
            // becomes part of the save path and the install folder.
            if (!string.IsNullOrEmpty(appInstallInfo.Name) && !IsValidFolderName(appInstallInfo.Name))
            {
                _TipsInfo.Msg = "对不起，无效的名称!";
                _TipsInfo.State = 0;
                return _TipsInfo;
            }

            try
            {
                //未安装的插件先下载保存到本地
                string savePhysicalPath = "/AppPlugins/" + appInstallInfo.Name + "/" + Path.GetFileName(httpPackage);
                // The value returned by Save becomes Package, the file UnCommpress extracts and
                // then deletes.
                appInstallInfo.Package = http.Save(httpPackage, savePhysicalPath);
            }
            catch (Exception ex)
            {
                _TipsInfo.Msg = "对不起，安装包下载失败：" + ex.Message;
                _TipsInfo.State = 0;
                return _TipsInfo;
            }

            _TipsInfo = UnCommpress(appInstallInfo, dbContext);
            // Only State 1 counts as success; Description.config is written after extraction,
            // which is why UnCommpress checks for it only on local installs.
            if (_TipsInfo.State == 1)
            {
                //创建Description.config文本文件，以便写入相关插件Gid标记
                //保存购买的license应用授权码信息
                PluginAdminBLL pluginAdminBLL = new PluginAdminBLL();
                pluginAdminBLL.CreateDescriptionConfigFile(appInstallInfo);
                //远程安装，则执行初始化文件
                _TipsInfo = pluginAdminBLL.Open(appInstallInfo.Name, DbHelper.DbContext(), appInstallInfo.License, IPluginInitialize);
            }
            return _TipsInfo;
        }
        #endregion

        #region 解压处理通用部分
        /// <summary>
        /// 安装插件
        /// </summary>
        private TipsInfo UnCommpress(AppInstallInfo appInstallInfo, DataBaseContext dbContext)
        {
            string packageFile = appInstallInfo.Package;      //安装包的物理绝对路径
            string configName = appInstallInfo.Name;

            #region 基本检查

            if (string.IsNullOrEmpty(configName))
            {
                configName = Path.GetFileNameWithoutExtension(packageFile);
            }
            if (!IsValidFolderName(configName))
            {
                _TipsInfo.Msg = "对不起，无效的名称!";
                _TipsInfo.State = 0;
                return _TipsInfo;
            }
            if (!IOHelper.FileIsExists(packageFile))
            {
                _TipsInfo.Msg = "对不起，无效的安装包!";
                _TipsInfo.State = 0;
                return _TipsInfo;
            }
            #endregion
            #region 检查是否存在文件了
            // An AppType other than plugin or template leaves physicalPath null, and concatenation
            // treats null as empty, so webPath becomes configName + "/".
            string physicalPath = null, webPath = null;
            string appType = appInstallInfo.AppType;
            switch (appType)
            {
                case "plugin":
                    physicalPath = "/AppPlugins/";
                    break;
                case "template":
                    physicalPath = "/Templates/";
                    break;
            }

            //已经存在 APP插件文件夹
            webPath = physicalPath + configName + "/";
            // With overlay off, an existing folder always blocks a template, but blocks a plugin
            // only when GetPluginInfo finds one registered under that name; otherwise extraction
            // goes into the existing folder.
            if (!appInstallInfo.OverlayFile && IOHelper.DirectoryIsExists(webPath))
            {
                string msg = null;
                switch (appType)
                {
                    case "plugin":
                        if (GetPluginsBLL.GetPluginInfo(configName) != null)
                        {
                            msg = "对不起，当前应用已经安装！";
                        }
                        break;
                    case "template":
                        msg = "对不起，当前模板目录已经存在!";
                        break;
                }
                if (msg != null)
                {
                    // The package is deleted on rejection as well as after extraction.
                    IOHelper.DelFile(packageFile);
                    _TipsInfo.Msg = msg;
                    _TipsInfo.State = 0;
                    return _TipsInfo;
                }
            }
            #endregion

            //3、解压缩到相应的文件夹下
            try
            {
                #region 解压缩
                //解压缩到相应的文件夹下
                if (packageFile.EndsWith(".zip", StringComparison.OrdinalIgnoreCase))
                {
                    // Extensions match ignoring case; a package with any other extension is not
                    // extracted but is still deleted below.
                    ZipHelper.DeCompress(packageFile, webPath, true);
                }
                else if (packageFile.EndsWith(".rar", StringComparison.OrdinalIgnoreCase))
                {
                    WinRarHelper.DeCompress(packageFile, webPath);
                }

                //解压缩后删除安装包文件
                IOHelper.DelFile(packageFile);
                #endregion
                #region 检查
                //Template模板
                if (appInstallInfo.AppType == "template") { return _TipsInfo; }

                // Templates have already returned, so everything from here applies to plugins
                // only.
                var pluginAdminBLL = new PluginAdminBLL();
                if (appInstallInfo.IsLocalInstall)
                {
                    //检查Config
                    if (!pluginAdminBLL.HasDescriptionConfig(configName))
                    {
                        _TipsInfo.Msg = "对不起，安装包缺少Description.config文件！";
                        _TipsInfo.State = 0;
                        // Failures after extraction remove the extracted folder before returning.
                        IOHelper.DelDirectory(webPath, true);
                        return _TipsInfo;
                    }
                    //判断Config中标识的文件名与刚解压缩的文件名 是否一致
                    //不一致时，进行判断 新解压缩的文件夹是否已经存在
                    //存在则删除文件夹，不存在则改名
                    string checkPluginName = pluginAdminBLL.GetPluginName(configName);
                    // When GetPluginName gives a different name, e.g. a package extracted to
                    // "Blog_v2" reports "Blog", the files are moved to "/AppPlugins/Blog/" and
                    // configName becomes "Blog" for the steps below.
                    if (!string.IsNullOrEmpty(checkPluginName) && !checkPluginName.Equals(configName, StringComparison.OrdinalIgnoreCase))
                    {
                        if (!IsValidFolderName(checkPluginName))
                        {
                            _TipsInfo.Msg = "对不起，无效的名称!";
                            _TipsInfo.State = 0;
                            IOHelper.DelDirectory(webPath, true);
                            return _TipsInfo;
                        }
                        webPath = physicalPath + checkPluginName + "/";
                        // Here a target folder blocks the move only if its plugin is registered
                        // and Enabled is 1; otherwise MoveFolder runs.
                        if (!appInstallInfo.OverlayFile && IOHelper.DirectoryIsExists(webPath))
                        {
                            string msg = null;
                            PluginInfo pluginInfo = GetPluginsBLL.GetPluginInfo(checkPluginName);
                            if (pluginInfo != null && pluginInfo.Enabled == 1)
                            {
                                msg = "对不起，当前应用已经安装！";
                            }
                            string webPath2 = physicalPath + configName + "/";
                            if (msg != null)
                            {
                                // Only the freshly extracted folder is removed; the existing
                                // target folder stays.
                                IOHelper.DelDirectory(webPath2, true);
                                _TipsInfo.Msg = msg;
                                _TipsInfo.State = 0;
                                return _TipsInfo;
                            }

                        }

                        pluginAdminBLL.MoveFolder(configName, checkPluginName);
                        configName = checkPluginName;
                    }
                }

                // Order matters: install SQL runs first, then the config entry with the license is
                // added, then GetPluginsBLL.Init reloads the plugin list.
                pluginAdminBLL.RunInstallSql(configName, dbContext);
                pluginAdminBLL.AddPluginConfigItem(configName, appInstallInfo.License);
                GetPluginsBLL.Init();
                #endregion
            }
            catch (Exception ex)
            {
                // Any exception from extraction or plugin setup becomes a failure message; this
                // catch does no cleanup of its own.
                _TipsInfo.Msg = "安装失败，" + ex.Message + "!";
                _TipsInfo.State = 0;
                return _TipsInfo;
            }
            return _TipsInfo;
        }

        /// <summary>
        /// 名称只能是单级文件夹名
        /// </summary>
        private static bool IsValidFolderName(string name)
        {
            // Rejects null or empty names, names that are only dots and spaces such as "..", and
            // names holding any invalid file name character, e.g. "a/b".
            return !string.IsNullOrEmpty(name)
                && name.Trim('.', ' ').Length > 0
                && name.IndexOfAny(Path.GetInvalidFileNameChars()) < 0;
        }

        /// <summary>
        /// 未购买相关的插件，则不能执行相关sql脚本
        /// </summary>
        /// <param name="pluginName">安装(包)插件的名称</param>
        private bool CheckLincese(string pluginName)
        {
            bool isLincese = false;
            // The stored license for this name is compared with a signature built from the same
            // name and the configured AccessKeyId.
            var liceseData = GetPluginsBLL.GetLicense(pluginName);
            var model = ConfigModelBase<SystemConfig>.Get();
            string accessKeyId = model.AccessKeyId;

            //验证安装的插件是否为在线验证码安装
            //加密算法原则： accessKeyId在前，安装信息在后。
            string sign = CommonHelper.GetSignString(pluginName, accessKeyId);
            // An empty signature never counts as licensed; a null stored license never equals a
            // non-empty signature, so that also yields false.
            if (string.IsNullOrEmpty(sign))
            {
                isLincese = false;
            }
            else
            {
                if (sign.Equals(liceseData, StringComparison.OrdinalIgnoreCase))
                {
                    isLincese = true;
                }
            }

            return isLincese;
        }
        #endregion
    }
}
