/*
 * Loads template route definitions from the *Route.config files under /Templates into a static
 * collection, turns flat parent-linked tree items into nested trees, and provides general helpers.
 * The routes are read when the type is first used, and a later call to InitSiteCustomerRoute
 * rebuilds them. The helpers check IP ranges, upload extensions and passwords against
 * configuration, read and write the version file, push uploads to FTP, and resolve the client
 * address. They also restart the application, select assemblies, sign strings with HMAC-SHA1 and
 * DES-encrypt with the system secret key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Text.RegularExpressions;
using ValsaLia.Utils;
using System.IO;
using System.Reflection;
using System.Xml.Linq;
namespace ValsaLia.Common
{
    /// <summary>
    /// 自定义模板路由配置
    /// </summary>
    public class SiteCustomerRoute
    {
        public int HttpcacheSolutionId { get; set; }
        /// <summary>
        /// 路由URL规则
        /// </summary>
        public string UrlConstraint { get; set; }
        /// <summary>
        /// 该路由访问后对应的视图文件路径
        /// </summary>
        public string ViewPath { get; set; }
        /// <summary>
        /// 站点所属模板目录 /Templates/xx
        /// </summary>
        public string SiteTemplateDirectory { get; set; }
        public string Title { get; set; }
        public string Keywords { get; set; }
        public string Description { get; set; }
        public string InfoTable { get; set; }
        public int ColumnId { get; set; }
        /// <summary>
        /// Replaced as a whole by InitSiteCustomerRoute, so readers see either the old list or the
        /// finished new one, never a half-built one.
        /// </summary>
        private static IEnumerable<SiteCustomerRoute> _SiteCustomerRouteCollection;
        /// <summary>
        /// Runs before the first use of the type, so the collection is filled by then; an exception
        /// here, such as malformed XML, leaves the type unusable through
        /// TypeInitializationException.
        /// </summary>
        static SiteCustomerRoute()
        {
            InitSiteCustomerRoute();
        }
        #region 获取自定义路由集合
        /// <summary>
        /// 初始化自定义路由集合
        /// </summary>
        public static void InitSiteCustomerRoute()
        {
            var list = new List<SiteCustomerRoute>();
            var templates = IOHelper.MapPath("/Templates");
            var directoryInfo = new DirectoryInfo(templates);
            var files = new List<FileInfo>();
            // Only the direct subdirectories of /Templates are searched, and only their top level,
            // so a route file directly in /Templates or nested deeper is never read.
            foreach (var routeFiles in directoryInfo.GetDirectories().Select(c => c.GetFiles("*Route.config", SearchOption.TopDirectoryOnly)))
            {
                files.AddRange(routeFiles.ToList());
            }
            foreach (var file in files)
            {
                string file_path = file.FullName;
                // A malformed file throws here and aborts the whole load, not just that file.
                XDocument xDoc = XDocument.Load(file_path);
                // Every direct child of a configuration element becomes one candidate route,
                // whatever its element name; rejected candidates come back as null and are removed
                // after the loop.
                list.AddRange(xDoc.Descendants("configuration")?.Elements().Select(c =>
                {
                    var route = new SiteCustomerRoute();
                    var viewPath = c.Attribute("viewPath")?.Value;
                    
                    var urlConstraint = c.Attribute("urlConstraint")?.Value;
                    
                    if (string.IsNullOrEmpty(viewPath) || string.IsNullOrEmpty(urlConstraint))
                    {
                        return null;
                        
                    }
                    route.HttpcacheSolutionId = StringHelper.Format<int>(c.Attribute("httpcacheSolutionId")?.Value);
                    route.ViewPath = viewPath;
                    route.UrlConstraint = urlConstraint;
                    //解析模板对应目录名，此处分割模板目录与配置文件目录，本例demo1为模板名称，配置文件存储在/Templates/demo1目录下
                    var directoryArr = Regex.Split(Path.GetDirectoryName(file_path).Replace(templates, "").Replace(@"\", "/"), @"/", RegexOptions.IgnoreCase);
                    // A remainder with no separator yields a single piece and no template name, so
                    // that route is dropped.
                    if (directoryArr.Count() < 2)
                    {
                        return null;
                    }
                    route.SiteTemplateDirectory = "/Templates/" + directoryArr[1];

                    route.Title = c.Attribute("title")?.Value;
                    route.Keywords = c.Attribute("keywords")?.Value;
                    route.Description = c.Attribute("description")?.Value;
                    route.InfoTable = c.Attribute("infoTable")?.Value;
                    route.ColumnId = StringHelper.Format<int>(c.Attribute("columnId")?.Value);
                    
                    return route;
                }));
            }
            // Removes the nulls produced for elements missing viewPath or urlConstraint or lacking
            // a template directory.
            list.RemoveAll(c => c == null);
            _SiteCustomerRouteCollection = list;
        }

        /// <summary>
        /// Returns the shared instance itself, not a copy.
        /// </summary>
        public static IEnumerable<SiteCustomerRoute> GetCustomerRouteCollection()
        {
            return _SiteCustomerRouteCollection;
        }
        #endregion
    }
    /// <summary>
    /// 树节点模型
    /// </summary>
    [Serializable]
    public class TreeItem
    {
        /// <summary>
        /// 值
        /// </summary>
        public int value { get; set; }
        /// <summary>
        /// 标签
        /// </summary>
        public string label { get; set; }
        /// <summary>
        /// 父级
        /// </summary>
        public int parentId { get; set; }
        /// <summary>
        /// 子节点
        /// </summary>
        public IEnumerable<TreeItem> children { get; set; }
    }
    /// <summary>
    /// 树节点转换
    /// </summary>
    public class TreeConvert
    {
        #region 模型转换
        /// <summary>
        /// 模型转换
        /// </summary>
        public IEnumerable<TreeItem> Convert(IEnumerable<TreeItem> dataSource, int parentId = 0)
        {
            var list = new List<TreeItem>();
            // Picks the items whose parentId matches; the default 0 selects the roots. Example:
            // items 1 (parent 0), 2 and 3 (parent 1) give one root 1 with children 2 and 3.
            foreach (var item in dataSource.Where(c => c.parentId == parentId))
            {
                // The input items themselves are modified; a leaf's children property is left as
                // it was. An item whose parentId chain loops back to itself recurses without end.
                if (Convert(dataSource, item.value).Count() > 0)
                {
                    item.children = Convert(dataSource, item.value);
                }
                list.Add(item);
            }
            return list;
        }
        #endregion
    }
    /// <summary>
    /// Json文件上传模型
    /// </summary>
    public class FileList
    {
    }
    /// <summary>
    /// 系统公共帮助类(方法)
    /// </summary>
    public class CommerHelper
    {
        #region 创建GUID字符串
        public static string NewGuid()
        {
            // Format "N" gives 32 hex digits without hyphens.
            return Guid.NewGuid().ToString("N");
        }
        #endregion
        #region 是否为内部IP
        /// <summary>
        /// 是否为内部IP
        /// </summary>
        public static bool IsInternalIp(string str)
        {
            string[] regexArr = new string[]{
                //回环地址 127.0.0.1 - 127.255.255.255
				@"^127[.]\d{1,3}[.]\d{1,3}[.]\d{1,3}$",
                //A类私有IP 10.0.0.0-10.255.255.255
				@"^10[.]\d{1,3}[.]\d{1,3}[.]\d{1,3}$",
                //B类私有IP 172.16.0.0-172.31.255.255
				@"^172[.]((1[6-9])|(2\d)|(3[01]))[.]\d{1,3}[.]\d{1,3}$",
                //C类私有IP 192.168.0.0-192.168.255.255
				@"^192[.]168[.]\d{1,3}[.]\d{1,3}$"};
            for (int i = 0; i < regexArr.Length; i++)
            {
                // A null address is tested as an empty string, which matches no pattern and
                // returns false.
                if (Regex.IsMatch(str ?? "", regexArr[i]))
                {
                    return true;
                }
            }
            return false;
        }
        #endregion
        #region 是否可上传文件格式
        /// <summary>
        /// 是否可上传文件格式
        /// </summary>
        /// <param name="fileName">文件名</param>
        public static bool IsCanUploadExt(string fileName)
        {
            var filename_without = Path.GetFileNameWithoutExtension(fileName);
            var ext = Path.GetExtension(fileName);
            //文件名长度过长
            if (filename_without.Length > 50)
            {
                return false;
            }

            //检测文件名中是否包含unicode 截断符、 路径编码等
            if (filename_without.IndexOf(";") >= 0 || filename_without.IndexOf("0x00") >= 0 || filename_without.IndexOf("％00") >= 0)
            {
                return false;
            }

            // Path.GetExtension gives an empty string for a name without an extension, which
            // becomes "." here and passes only if the list holds ".".
            if (!ext.StartsWith("."))
            {
                ext = "." + ext;

            }
            // The allowed list is comma-separated and compared whole and case-insensitively, so
            // "photo.JPG" passes with ".jpg" listed, but an entry with surrounding spaces never
            // matches.
            if (XmlHelper.NodeValue("configuration/canUploadExt", "/Config/File.config", true).Split(',').Contains(ext, StringComparer.OrdinalIgnoreCase))
            {
                return true;
            }
            return false;
        }
        #endregion
        #region 密码是否安全
        /// <summary>
        /// 密码是否安全
        /// </summary>
        public static bool PasswordIsSecurity(string password, string passwordRegex = null)
        {
            // Starts true so that, when no pattern is configured, any non-empty password passes.
            var flag = true;
            // Only null falls back to the configured pattern; an explicit empty string skips the
            // check.
            if (passwordRegex == null)
            {
                passwordRegex = SystemConfig.Get().PasswordRegex;
            }
            if (string.IsNullOrEmpty(password))
            {
                return false;
            }
            //过滤回车换行符
            password = password.Replace("\r\n", "").Replace("\r", "").Replace("\n", "");
            if (!string.IsNullOrEmpty(passwordRegex))
            {
                // IgnorePatternWhitespace makes unescaped spaces in the pattern ignored and "#"
                // start a comment; IsMatch succeeds on a match anywhere unless the pattern is
                // anchored.
                var rg = new Regex(passwordRegex, RegexOptions.Singleline | RegexOptions.IgnorePatternWhitespace);
                flag = rg.IsMatch(password);
            }
            return flag;
        }
        #endregion
        #region 系统当前版本
        public static string GetCurrentVersion()
        {
            return XmlHelper.NodeValue("/configuration/version", "/Config/Version.config", true);
        }
        #endregion
        #region 更新系统的当前版本
        public static void UpdateCurrentVersion(string version)
        {
            XmlHelper.UpdateNodeValue("/configuration/version", version, "/Config/Version.config");
        }
        #endregion
        #region FTP配置代码

        /// <summary>
        /// 远程上传文件到FTP
        /// </summary>
        /// <param name="uploadDescriptor">需要上传的文件描述</param>
        /// <param name="ftpConfig">FTP配置，为空时读取系统配置</param>
        public static void PushFtpServer(UploadDescriptor uploadDescriptor, FtpConfig ftpConfig = null)
        {
            if (ftpConfig == null)
            {
                ftpConfig = FtpConfig.Get();
            }
            // With FTP disabled, nothing is uploaded and local files are kept.
            if (!ftpConfig.Open)
            {
                return;
            }

            // Each file gets its own FtpHelper connection, disposed right after its upload.
            using (var ftp = new FtpHelper(ftpConfig))
            {
                ftp.Upload(uploadDescriptor.SaveFilePath);
            }
            // The thumbnail is uploaded only when it is set and is a different file from the main
            // one.
            if (!string.IsNullOrEmpty(uploadDescriptor.ThumbnailPath) && uploadDescriptor.ThumbnailPath != uploadDescriptor.SaveFilePath)
            {
                using (var ftp = new FtpHelper(ftpConfig))
                {
                    ftp.Upload(uploadDescriptor.ThumbnailPath);
                }
            }
            //将本地的附件删除
            if (ftpConfig.RemoveLocalattach)
            {
                // Deletion comes after both uploads, so an upload that throws leaves the local
                // files in place.
                IOHelper.DelFile(uploadDescriptor.SaveFilePath);
                if (uploadDescriptor.ThumbnailPath != uploadDescriptor.SaveFilePath)
                {
                    IOHelper.DelFile(uploadDescriptor.ThumbnailPath);
                }

            }
        }

        #endregion
        #region 获得客户端真实IP
        /// <summary>
        /// 获得客户端真实IP
        /// </summary>
        public static string ClientIP()
        {
            // Outside a web request, such as on a background thread, the loopback address is
            // returned.
            if (HttpContext.Current == null)
            {
                return "127.0.0.1";
            }
            // REMOTE_ADDR is the direct peer; X-Forwarded-For is honoured below only when that
            // peer is a private or loopback address, since anyone can send the header.
            string ip = HttpContext.Current.Request.ServerVariables["REMOTE_ADDR"];
            if (string.IsNullOrEmpty(ip))
            {
                ip = HttpContext.Current.Request.UserHostAddress;
            }
            //仅当请求来自内部代理时才采用X-Forwarded-For中的地址
            if (IsProxyAddress(ip))
            {
                string forwarded = HttpContext.Current.Request.ServerVariables["HTTP_X_FORWARDED_FOR"];
                if (!string.IsNullOrEmpty(forwarded))
                {
                    var candidates = forwarded.Split(',').Select(c => c.Trim()).Where(c => StringHelper.IsIp(c)).ToArray();
                    var forwardedIp = candidates.LastOrDefault(c => !IsProxyAddress(c)) ?? candidates.FirstOrDefault();
                    if (!string.IsNullOrEmpty(forwardedIp))
                    {
                        ip = forwardedIp;
                    }
                }
            }
            // Any value that still is not an IP becomes loopback, so the result is always an
            // address.
            if (!StringHelper.IsIp(ip))
            {
                ip = "127.0.0.1";
            }
            return ip;
        }
        private static bool IsProxyAddress(string ip)
        {
            System.Net.IPAddress address;
            // Adds IPAddress loopback parsing to the regex check, which also covers the IPv6 "::1"
            // that the IPv4 patterns never match.
            return IsInternalIp(ip) || (System.Net.IPAddress.TryParse(ip ?? "", out address) && System.Net.IPAddress.IsLoopback(address));
        }
        #endregion
        /// <summary>
        /// 重启程序池
        /// </summary>
        public static void RestartApplication()
        {
            // ASP.NET recycles the application when Web.config changes, so touching its write time
            // triggers a restart.
            File.SetLastWriteTime(IOHelper.MapPath("/Web.config"), DateTime.Now);
            // Mono does not recycle on that change: unloaded once the current answer has been sent.
            System.Threading.Tasks.Task.Delay(1000).ContinueWith(t => System.Web.HttpRuntime.UnloadAppDomain());
        }
        /// <summary>
		/// 自定义的程序集
		/// </summary>
		public static Assembly[] GetCustomAAssembly()
        {
            // Dynamic assemblies are skipped first because reading CodeBase on them throws
            // NotSupportedException.
            return AppDomain.CurrentDomain.GetAssemblies().Where(c => !c.IsDynamic).Where(c => c.FullName.Contains("ValsaLia.") || c.CodeBase.Contains(@"App_Data\Bin")).ToArray();
        }

        #region HMAC_SHA1签名
        /// <summary>
        /// HMAC_SHA1签名
        /// </summary>
        public static string GetSignString(string str, string screctKey)
        {
            ISigner hmac = new HmacSha1();
            return hmac.SignString(str, screctKey);
        }
        #endregion
        #region 系统数据解密
        /// <summary>
        /// 系统数据加密
        /// </summary>
        public static string DesEncrypt(string str)
        {
            // Uses the configured SecretKey; changing that key makes text encrypted earlier
            // impossible to decrypt with DesDecrypt.
            return ValsaLia.Utils.EncryptHelper.DesEncrypt(str, SystemConfig.Get().SecretKey);
        }
        /// <summary>
        /// 系统数据解密
        /// </summary>
        public static string DesDecrypt(string str)
        {
            return ValsaLia.Utils.EncryptHelper.DesDecrypt(str, SystemConfig.Get().SecretKey);
        }
        #endregion
    }
}
