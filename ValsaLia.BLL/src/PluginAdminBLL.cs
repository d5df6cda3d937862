/*
 * Manages plugins stored as folders under one root directory, together with a shared Plugin.config
 * XML registry that records each plugin's enabled state, dates and license. PageList filters and
 * pages the plugin list from GetPluginsBLL using request form values. Open, Close and Uninstall
 * update the registry item, switch the admin and front-end menus through PluginMenuBLL, run
 * optional SQL scripts and plugin callbacks, and then call GetPluginsBLL.Init so the cached list
 * is reloaded. Every plugin folder path is built through GetPluginPath, which rejects names that
 * resolve outside the root. Open, Close and Uninstall all return the same instance-level
 * _TipsInfo, and they change it only when an exception is caught.
 */
using ValsaLia.Common;
using ValsaLia.DAL;
using ValsaLia.Utils;
using ValsaLia.Utils.ORM;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Xml;

namespace ValsaLia.BLL
{
    /// <summary>
    /// 插件管理BLL
    /// </summary>
    public class PluginAdminBLL
    {
        #region 获取列表

        /// <summary>
        /// 插件列表
        /// </summary>
        /// <returns></returns>
        public IEnumerable<PluginInfo> PageList(MvcControllerContext context) 
        {
            // The filter values come from the request form. pageInfo is changed in place, so the
            // caller sees the page number and page size that were applied.
            NameValueCollection form = context.Data;
            PageInfo pageInfo = context.PageInfo;  

            IEnumerable<PluginInfo> list = GetPluginsBLL.GetList();

            int currentPage = 0;
            // The page number is applied only when it parses as an int; otherwise pageInfo keeps
            // the value it already had.
            if (StringHelper.IsInt(form["currentPage"]))
            {
                currentPage = int.Parse(form["currentPage"]);
                pageInfo.CurrentPage = currentPage;
            }

            int pageSize = pageInfo.PageSize;
            if (StringHelper.IsInt(form["pagesize"]))
            {
                pageSize = int.Parse(form["pagesize"]);
                pageInfo.PageSize = pageSize;
            }

            string enabled = form["enabled"];
            if (!string.IsNullOrEmpty(enabled))
            {
                // The enabled filter is converted to a byte and matched exactly against the
                // Enabled column.
                byte byteEnabled = StringHelper.Format<byte>(enabled, "");

                // The filters are deferred LINQ predicates, and each non-empty field adds one
                // more, so all given filters must match.
                list = list.Where(c => c.Enabled == byteEnabled);
            }

            string name = form["name"];
            if (!string.IsNullOrEmpty(name))
            {              

                // Contains is an ordinal, case-sensitive substring match.
                list = list.Where(c => c.Title.Contains(name));
            }

            string author = form["author"];
            if (!string.IsNullOrEmpty(author))
            {
               
                list = list.Where(c => c.Author.Contains(author));
            }

            string introduction = form["introduction"];
            if (!string.IsNullOrEmpty(introduction))
            {
                list = list.Where(c => c.Summary.Contains(introduction));
            }

            // Sorting by InstallDate, newest first, happens before IEnumerableHelper.Split cuts
            // out the page, so page boundaries follow that order.
            list = IEnumerableHelper.Split(list.OrderByDescending(c => c.InstallDate), pageInfo);

            return list;
        }


        /// <summary>
        /// 获取插件版本号
        /// </summary>
        public string GetVersion(string PluginName, bool cache = true)
        {
            // GetPluginPath throws ArgumentException for a name that escapes the plugin root, so
            // this method can throw instead of returning null.
            string filePath = this.GetPluginPath(PluginName) + "/Version.config";

            if (!IOHelper.FileIsExists(filePath))
            {
                return null;
            }

            // The cache flag is passed straight to XmlHelper.
            return XmlHelper.NodeValue("/configuration/version", filePath, cache);
        }

        /// <summary>
        /// 获取插件对应的名称文件
        /// </summary>
        /// <param name="pluginFolder"></param>
        /// <returns></returns>
        public string GetPluginName(string pluginFolder)
        {
            var filePath = this.GetPluginPath(pluginFolder) + "/Description.config";

            if (!IOHelper.FileIsExists(filePath))
            {
                return null;
            }

            // Null is returned both when Description.config is missing and when it has no plugin
            // node. The read here bypasses the cache.
            if (XmlHelper.IsExists("/configuration/plugin", filePath))
            {
                return XmlHelper.NodeValue("/configuration/plugin", filePath,false);
            }
            else
            {
                return null;
            }

        }

        #endregion
        /// <summary>
        /// 移动文件及
        /// </summary>
        /// <param name="pluginFolder"></param>
        /// <param name="targetFloder"></param>
        public void MoveFolder(string pluginFolder, string targetFloder)
        {
            // Both names are validated and turned into plugin paths. A case-insensitive comparison
            // treats names that differ only in case as the same folder, so nothing happens.
            pluginFolder = GetPluginPath(pluginFolder);
            targetFloder = GetPluginPath(targetFloder);

            if (!pluginFolder.Equals(targetFloder, StringComparison.OrdinalIgnoreCase))
            {
                // When the target already exists, the contents are copied into it with the
                // overwrite flag set and the source is left in place. Otherwise the folder is
                // moved.
                if (IOHelper.DirectoryIsExists(targetFloder))
                {
                    IOHelper.CopyDirectory(pluginFolder, targetFloder, true);
                }
                else
                {
                    IOHelper.MoveDirectory(pluginFolder, targetFloder);
                }
            }
        }

        /// <summary>
        /// 更新版本信息
        /// </summary>
        /// <param name="pluginName"></param>
        /// <param name="version"></param>
        public void UpdateVersion(string pluginName, string version)
        {
            var filePath = this.GetPluginPath(pluginName) + "/Version.config";

            // Nothing is written when Version.config is absent; CreateVersionConfig is what
            // creates the file.
            if (!IOHelper.FileIsExists(filePath))
            {
                return;
            }

            XmlHelper.UpdateNodeValue("/configuration/version", version, filePath);
        }

        #region 启用
        /// <summary>
        /// 启用
        /// </summary>
        public TipsInfo Open(string pluginName, DataBaseContext dbContext, string lincese, Action<string> IPluginInitialize)
        {
            try
            {
                // A remote license is fetched only when the caller passes none, and it is used
                // only when the reply has State 1. Otherwise the empty value reaches
                // SetPluginConfigItem, which then keeps the license already stored.
                if (string.IsNullOrEmpty(lincese))
                {
                    var licRes = GetRemoteLicense(pluginName);
                    if (licRes.State == 1)
                    {
                        lincese = licRes.Data;
                    }
                }
                // The registry item is set to enabled=1 with a fresh installDate before the menus,
                // SQL and callback steps, so if a later step throws, the item stays marked as
                // enabled.
                this.SetPluginConfigItem(pluginName, "open", lincese);

                //安装管理端菜单
                PluginMenuBLL menuBLL = new PluginMenuBLL(true, dbContext);
                // The constructor flag true selects the admin menu and false selects the front-end
                // navigation. An existing menu is reopened instead of added again.
                if (!menuBLL.IsExistsMenu(pluginName))
                {
                    menuBLL.AddMenu(pluginName);
                }
                else
                {
                    menuBLL.OpenMenu(pluginName);
                }

                //安装前台导航菜单
                menuBLL = new PluginMenuBLL(false, dbContext);
                if (!menuBLL.IsExistsMenu(pluginName))
                {
                    menuBLL.AddMenu(pluginName);
                }
                else
                {
                    menuBLL.OpenMenu(pluginName);
                }

                //运行插件安装sql
                RunInstallSql(pluginName, dbContext);

                //新增version.config文件
                CreateVersionConfig(pluginName);


                //运行插件初始化方法
                IPluginInitialize(pluginName);
            }
            catch (Exception ex)
            {
                _TipsInfo.State = 0;
                _TipsInfo.Msg = ex.Message;
            }

            // Init runs after both success and failure, so the cached plugin list always matches
            // the registry on disk.
            GetPluginsBLL.Init();

            return this._TipsInfo;

        }


        /// <summary>
        /// 运行插件sql
        /// </summary>
        public void RunInstallSql(string pluginName, DataBaseContext dbContext)
        {

            string filename = this.GetPluginPath(pluginName) + "/install.sql";
            
            if (IOHelper.FileIsExists(filename))
            {
                //检查是否有插件sql脚本，有则自动执行install.sql
                string txt = IOHelper.ReadFile(filename, "UTF-8");

                try
                {
                    DbBasicMethod.RunSqlScript(dbContext, txt);
                    // install.sql is deleted only after it runs successfully. A script that
                    // succeeded does not run again on the next Open, while a failed one is tried
                    // again.
                    IOHelper.DelFile(filename);
                }
                catch (Exception er)
                {
                    // The error is logged and not rethrown, so the caller of Open still gets the
                    // shared result without a failure state.
                    LogHelper.SaveLog(WebLogTypeEnum.Exception, "插件" + pluginName + "sql脚本运行出错：" + er.Message);
                }

            }
        }

        #endregion

        #region 关闭

        /// <summary>
        /// 关闭插件
        /// </summary>
        public TipsInfo Close(string pluginName, DataBaseContext dbContext)
        {
            try
            {
                //本地插件配置文件更新
                this.SetPluginConfigItem(pluginName, "close");

                //管理端菜单-关闭
                PluginMenuBLL menuBLL = new PluginMenuBLL(true, dbContext);
                menuBLL.CloseMenu(pluginName);

                //前台导航菜单-关闭
                menuBLL = new PluginMenuBLL(false, dbContext);
                menuBLL.CloseMenu(pluginName);
            }
            catch (Exception ex)
            {
                _TipsInfo.State = 0;
                _TipsInfo.Msg = ex.Message;
            }

            GetPluginsBLL.Init();

            return this._TipsInfo;
        }

        #endregion

        #region 卸载

        /// <summary>
        /// 卸载插件
        /// </summary>
        public TipsInfo Uninstall(string pluginName, DataBaseContext dbContext, Action<string> IPluginUnload)
        {
            try
            {
                //删除管理端菜单
                PluginMenuBLL menuBLL = new PluginMenuBLL(true, dbContext);
                // Removing the menus, unlike closing them, drops their records, so a later Open
                // goes through AddMenu again.
                menuBLL.RemoveMenu(pluginName);  //删除管理端菜单，删除后，相关信息将丢失，重新安装也将找不到菜单

                //删除前台导航菜单
                menuBLL = new PluginMenuBLL(false, dbContext);
                menuBLL.RemoveMenu(pluginName);

                //执行插件卸载操作
                IPluginUnload(pluginName);

                //执行插件uninstall.sql
                string filename = GetPluginPath(pluginName)+"/"+ "/uninstall.sql";

                if (IOHelper.FileIsExists(filename))
                {
                    //检查是否有插件sql脚本，有则自动执行uninstall.sql
                    string txt = IOHelper.ReadFile(filename, "UTF-8");


                    // Unlike install.sql, uninstall.sql is not deleted. An exception from it skips
                    // the uninstall mark below and ends in the catch.
                    DbBasicMethod.RunSqlScript(dbContext, txt);

                }

                //Plugin.config文件中将插件配置设置为已卸载
                this.SetPluginConfigItem(pluginName, "uninstall");

                
            }
            catch (Exception ex)
            {
                _TipsInfo.State = 0;
                _TipsInfo.Msg = ex.Message;
            }

            GetPluginsBLL.Init();

            return this._TipsInfo;
        }
        #endregion

        #region Plugin.config文件操作

        /// <summary>
        /// 增加Plugin.config配置文件项，默认为禁用
        /// </summary>
        public void AddPluginConfigItem(string pluginName, string license)
        {

            // A null license becomes an empty string so the license attribute is always written.
            if (string.IsNullOrEmpty(license))
            {
                license = "";
            }

            //授权ID
            string AccessKeyId = ConfigModelBase<SystemConfig>.Get().AccessKeyId;

            string filePath = "/Config/Plugin.config";
            filePath = IOHelper.MapPath(filePath);


            XmlDocument doc = XmlHelper.LoadXmlDocument(filePath, true);

            XmlNode xnode = doc.SelectSingleNode("configuration");
            XmlNodeList xnodelist = xnode.ChildNodes;

            XmlElement xe1 = null;




            //安装日期
            string installTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");


            foreach (XmlNode xn in xnodelist)
            {
                // Items are matched by their inner text, compared case-insensitively. A matching
                // item is removed and a new one is appended, so every attribute is reset,
                // including enabled to 0 and installDate to empty.
                if (xn.InnerXml.Equals(pluginName, StringComparison.OrdinalIgnoreCase))
                {
                    xe1 = (XmlElement)xn;
                    //先删除该节点，再追加最新值
                    xe1.ParentNode.RemoveChild(xe1);

                    break;
                }
            }

            XmlElement xesub1 = doc.CreateElement("item");

            xesub1.SetAttribute("installDate", "");  //安装日期
            xesub1.SetAttribute("enabled", "0"); //默认禁用的状态
            // downloadDate records when the item is created, and installDate stays empty until the
            // plugin is opened.
            xesub1.SetAttribute("downloadDate", installTime); //下载日期
            xesub1.SetAttribute("license", license); //授权码


            //插件使用的模板是否为默认值
            xesub1.SetAttribute("TemplateReference", "1");


            xesub1.InnerText = pluginName;

            xnode.AppendChild(xesub1);
            doc.Save(filePath);

            doc.Clone();


        }

        /// <summary>
        /// 设置系统插件配置文件
        /// </summary>
        /// <param name="pluginName"></param>
        /// <param name="act"></param>
        public void SetPluginConfigItem(string pluginName, string act, string lincese = null)
        {
            string filePath = "/Config/Plugin.config";
            filePath = IOHelper.MapPath(filePath);


            // The registry is loaded from disk with a new XmlDocument instead of through
            // XmlHelper.
            XmlDocument doc = new XmlDocument();
            doc.Load(filePath);

            XmlNode xnode = doc.SelectSingleNode("configuration");
            XmlNodeList xnodelist = xnode.ChildNodes;
            bool noExist = false;
            XmlElement xe1 = null;

           
            //操作时的日期
            string installTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");


            foreach (XmlNode xn in xnodelist)
            {
                if (xn.InnerXml.Equals(pluginName, StringComparison.OrdinalIgnoreCase))
                {
                    xe1 = (XmlElement)xn;
                    noExist = true;
                    break;
                }
            }

            //不存在该节点则新增
            if (!noExist)
            {
                // A missing item is first created with the license, then this method calls itself
                // without a license. Example: Open for an unregistered "blog" with license L
                // writes an item holding L, and the recursive call finds it, sets enabled=1 and
                // installDate, and keeps L because its own license is null.
                AddPluginConfigItem(pluginName, lincese);
                SetPluginConfigItem(pluginName, act);

                return;
            }


            // act is compared case-insensitively. An unknown act changes no attribute, but the
            // document is still saved.
            if (act.Equals("open", StringComparison.OrdinalIgnoreCase))
            {
                xe1.SetAttribute("enabled", "1");  //更新状态


                // installDate is refreshed on every open, so it holds the most recent enable time.
                xe1.SetAttribute("installDate", installTime);  //安装日期

                if (!string.IsNullOrEmpty(lincese))
                {
                    xe1.SetAttribute("license", lincese); //授权码
                }
            }
            else if (act.Equals("close", StringComparison.OrdinalIgnoreCase))
            {
                xe1.SetAttribute("enabled", "0");  //更新状态
            }
            else if (act.Equals("uninstall", StringComparison.OrdinalIgnoreCase))
            {
                xe1.SetAttribute("enabled", "-1");  //更新状态
            }

            doc.Save(filePath);

            doc.Clone();



        }

        /// <summary>
        /// 清理无效插件信息
        /// </summary>
        public void ClearInvalidPlugin()
        {
            string filePath = "/Config/Plugin.config";
            filePath = IOHelper.MapPath(filePath);


            XmlDocument doc = XmlHelper.LoadXmlDocument(filePath, true);

            XmlNode xnode = doc.SelectSingleNode("configuration");
            XmlNodeList xnodelist = xnode.ChildNodes;

            XmlElement xe1 = null;
            string dir = null;

            bool removedAny = false;
            // The child nodes are copied to a list because removing elements from the live
            // ChildNodes collection while looping over it would skip nodes.
            foreach (XmlNode xn in xnodelist.Cast<XmlNode>().ToList())
            {
                xe1 = xn as XmlElement;
                // Non-element nodes such as comments or whitespace are skipped.
                if (xe1 == null)
                    continue;

                if (xe1.GetAttribute("enabled") == "-1")
                {
                    removedAny = true;
                    xe1.ParentNode.RemoveChild(xe1);

                    // The removed node still holds its text, so the plugin folder name can be read
                    // after removal. GetPluginPath throws on a name outside the root.
                    dir = this.GetPluginPath(xn.InnerText) + "/";

                    if (IOHelper.DirectoryIsExists(dir))
                        IOHelper.DelDirectory(dir, true);
                }
            }

            // The file is saved and the cache is rebuilt only when at least one item was removed.
            if (removedAny)
            {
                doc.Save(filePath);
                doc.Clone();

                GetPluginsBLL.Init();
            }
        }


        #endregion

        /// <summary>
        /// 检查插件目录是否存在
        /// </summary>
        /// <param name="pluginName"></param>
        /// <returns></returns>
        public bool IsExists(string pluginName)
        {
            // Whether a plugin exists is judged only by its folder, not by the registry.
            return IOHelper.DirectoryIsExists(this.GetPluginPath(pluginName));
        }

        /// <summary>
        /// 检查插件描述文件是否存在
        /// </summary>
        /// <returns></returns>
        public bool HasDescriptionConfig(string pluginFolder)
        {
            bool isExist = false;

            if (IOHelper.FileIsExists(GetPluginPath(pluginFolder) + "/Description.config"))
                isExist = true;

            return isExist;
        }

        /// <summary>
        /// 新增一个插件版本文件
        /// </summary>
        public void CreateVersionConfig(string pluginName)
        {
            var filePath = this.GetPluginPath(pluginName) + "/Version.config";

            if (!IOHelper.FileIsExists(filePath))
            {
                // The default version file holds version 1.0.0 and is created only when absent, so
                // an existing version is never overwritten.
                IOHelper.CreateFile(filePath,
                    "<?xml version=\"1.0\" encoding=\"utf-8\"?>\r\n<configuration>\r\n<version>1.0.0</version>\r\n</configuration>"
                , false);
            }

        }

        /// <summary>
        /// 创建插件基本描述的配置文件
        /// </summary>
        public void CreateDescriptionConfigFile(AppInstallInfo appInstallInfo)
        {


            // Nothing is written when the install info has no name.
            if (!string.IsNullOrEmpty(appInstallInfo.Name))
            {
                var filePath = this.GetPluginPath(appInstallInfo.Name) + "/Description.config";

                // The description is written only when Description.config already exists,
                // replacing its contents.
                if (IOHelper.FileIsExists(filePath))
                {

                    // Each value is XML-escaped before being joined into the markup.
                    IOHelper.CreateFile(filePath,
                        "<?xml version=\"1.0\" encoding=\"utf-8\"?>\r\n<configuration>\r\n<title>" + FormatXmlString(appInstallInfo.Title) + "</title>\r\n<author>" + FormatXmlString(appInstallInfo.Author) + "</author>\r\n<url>" + FormatXmlString(appInstallInfo.Url) + "</url>\r\n<summary>" + FormatXmlString(appInstallInfo.Summary) + "</summary>\r\n</configuration>" , true);
                }
            }

        }


        /// <summary>
        /// 获取插件目录路径，确保位于插件根目录之内
        /// </summary>
        private string GetPluginPath(string pluginFolder)
        {
            // The root is resolved to an absolute path with exactly one trailing separator, so the
            // prefix check cannot match a sibling folder whose name merely begins with the root's
            // name.
            string root = System.IO.Path.GetFullPath(IOHelper.MapPath(_PluginRootPath))
                .TrimEnd(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar)
                + System.IO.Path.DirectorySeparatorChar;
            // GetFullPath resolves ".." segments. Example: "../Config" resolves to a folder beside
            // the root, fails the prefix check and throws. A null name is treated as empty.
            string full = System.IO.Path.GetFullPath(System.IO.Path.Combine(root, pluginFolder ?? ""));

            // A name that resolves to the root itself, such as an empty string, is also rejected
            // because the full path is no longer than the root.
            if (!full.StartsWith(root, StringComparison.OrdinalIgnoreCase) || full.Length <= root.Length)
            {
                throw new ArgumentException("插件目录名称无效", "pluginFolder");
            }

            // The validated result is returned as the root-relative virtual path, not the resolved
            // absolute path.
            return _PluginRootPath + pluginFolder;
        }

        /// <summary>
        /// 格式化为xml中的字符串
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        private string FormatXmlString(string str)
        {
            // "&" is replaced first so the entities added by the later replacements are not
            // escaped again. Example: "a<b&c" becomes "a&lt;b&amp;c".
            if (string.IsNullOrEmpty(str))
                return str;
            else
                return str.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;").Replace("'", "&apos;").Replace("\"", "&quot;");
        }


        /// <summary>
        /// 获取远程license
        /// </summary>
        public TipsInfo GetRemoteLicense(string name)
        {
            TipsInfo ret = new TipsInfo();
            // The license API URL is read from CmsConfig, and the query carries the access key,
            // domain, plugin name and both IP addresses.
            string url = ConfigModelBase<CmsConfig>.Get().PluginLicenseApi;

            HttpRequestHelper hp = new HttpRequestHelper();
            Dictionary<string, string> d = new Dictionary<string, string>();
            SystemConfig s = ConfigModelBase<SystemConfig>.Get();
            d.Add("accessKeyId", s.AccessKeyId);
            d.Add("domain", ConfigModelBase<SystemConfig>.Get().Domain);
            d.Add("name", name);
            d.Add("clientIp", StringHelper.GetClientIP());
            d.Add("serverIp", StringHelper.GetServerIP());
            
            string respon = null;
            try
            {
                // A transport failure is logged and sets State 0, and the method then returns
                // early without parsing.
                respon = hp.Get(url, d);
            }
            catch (Exception er)
            {
                LogHelper.SaveLog(WebLogTypeEnum.Exception, er.Message);
                ret.State = 0;
                ret.Msg = er.Message;
            }

            if (ret.State == 0)
            {
                return ret;
            }
            // An empty response is treated as a failure with a fixed message.
            if (string.IsNullOrEmpty(respon))
            {
                ret.State = 0;
                ret.Msg = "对不起，获取license出错!";
            }
            else
            {
                try
                {
                    // The parsed JSON replaces the whole result, so State, Msg and Data come from
                    // the server. Open uses Data only when State is 1.
                    ret = JsonHelper.DeserializeObject<TipsInfo>(respon);
                }
                catch (Exception er)
                {
                    LogHelper.SaveLog(WebLogTypeEnum.Exception, er.Message);
                    ret.State = 0;
                    ret.Msg = er.Message;
                }

            }
            return ret;

        }


        /// <summary>
        /// The root is a virtual path ending in a slash, and folder names are appended to it
        /// directly.
        /// </summary>
        private string _PluginRootPath = "/AppPlugins/"; //插件根目录
        /// <summary>
        /// This is the result object shared and returned by Open, Close and Uninstall.
        /// </summary>
        private TipsInfo _TipsInfo = new TipsInfo();
    }
}
