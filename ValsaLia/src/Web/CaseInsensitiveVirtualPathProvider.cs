using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Caching;
using System.Web.Hosting;
using ValsaLia.Utils;

namespace ValsaLia.Web
{
    /// <summary>
    /// 站点路径不区分大小写（程序按 Windows 写成，路由里的控制器、视图名大小写随网址）：在区分大小写的文件系统上，
    /// 找不到的虚拟文件按不区分大小写的同名文件提供
    /// </summary>
    public class CaseInsensitiveVirtualPathProvider : VirtualPathProvider
    {
        public override bool FileExists(string virtualPath)
        {
            return Previous.FileExists(virtualPath) || File.Exists(PhysicalPath(virtualPath));
        }

        public override VirtualFile GetFile(string virtualPath)
        {
            if (Previous.FileExists(virtualPath)) return Previous.GetFile(virtualPath);
            var path = PhysicalPath(virtualPath);
            return File.Exists(path) ? new PhysicalFile(virtualPath, path) : Previous.GetFile(virtualPath);
        }

        public override CacheDependency GetCacheDependency(string virtualPath, IEnumerable virtualPathDependencies, DateTime utcStart)
        {
            return Previous.FileExists(virtualPath) ? Previous.GetCacheDependency(virtualPath, virtualPathDependencies, utcStart) : null;
        }

        private static string PhysicalPath(string virtualPath)
        {
            return IOHelper.MapPath(VirtualPathUtility.ToAppRelative(virtualPath).TrimStart('~'));
        }

        private class PhysicalFile : VirtualFile
        {
            private readonly string _Path;

            public PhysicalFile(string virtualPath, string path) : base(virtualPath)
            {
                _Path = path;
            }

            public override Stream Open()
            {
                return File.OpenRead(_Path);
            }
        }
    }
}
