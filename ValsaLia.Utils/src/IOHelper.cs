using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.Hosting;

namespace ValsaLia.Utils
{
    /// <summary>
    /// 文件与目录操作；路径可以是站点虚拟路径（/Config/x.config、~/x）或物理路径
    /// </summary>
    public static class IOHelper
    {
        /// <summary>
        /// 站点根目录的物理路径
        /// </summary>
        private static string RootPath
        {
            get { return (HostingEnvironment.ApplicationPhysicalPath ?? AppDomain.CurrentDomain.BaseDirectory).TrimEnd('/', '\\'); }
        }

        /// <summary>
        /// 虚拟路径转物理路径；已是站点下的物理路径时原样返回。站点路径不区分大小写（/config 即 /Config），
        /// 在区分大小写的文件系统上取已存在的同名目录和文件
        /// </summary>
        public static string MapPath(string path)
        {
            if (string.IsNullOrEmpty(path)) return RootPath;
            path = path.Replace('\\', '/');
            var root = RootPath.Replace('\\', '/');
            if (path.StartsWith(root + "/", StringComparison.OrdinalIgnoreCase) || path.Equals(root, StringComparison.OrdinalIgnoreCase))
            {
                return MatchCase(root, path.Substring(root.Length));
            }
            if (Path.IsPathRooted(path) && !path.StartsWith("/"))
            {
                return path;
            }
            return MatchCase(root, path.TrimStart('~'));
        }

        private static string MatchCase(string root, string relativePath)
        {
            var result = root;
            foreach (var segment in relativePath.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var next = Path.Combine(result, segment);
                if (!File.Exists(next) && !Directory.Exists(next) && Directory.Exists(result))
                {
                    next = Directory.EnumerateFileSystemEntries(result).FirstOrDefault(c => Path.GetFileName(c).Equals(segment, StringComparison.OrdinalIgnoreCase)) ?? next;
                }
                result = next;
            }
            return relativePath.EndsWith("/") ? result + "/" : result;
        }

        public static bool FileIsExists(string path) { return File.Exists(MapPath(path)); }

        /// <summary>
        /// 路径是否为存在的文件
        /// </summary>
        public static bool IsFile(this string path) { return !string.IsNullOrEmpty(path) && FileIsExists(path); }

        public static bool DirectoryIsExists(string path) { return Directory.Exists(MapPath(path)); }

        public static void CreateDirectory(string path) { Directory.CreateDirectory(MapPath(path)); }

        /// <summary>
        /// 读取文件全文，文件不存在时返回 ""
        /// </summary>
        public static string ReadFile(string path, string encoding = "UTF-8")
        {
            path = MapPath(path);
            return File.Exists(path) ? File.ReadAllText(path, Encoding.GetEncoding(encoding)) : "";
        }

        /// <summary>
        /// 新建文件（目录不存在时建立）；文件已存在且不覆盖时不写
        /// </summary>
        public static void CreateFile(string path, string content, bool isOverride = false)
        {
            path = MapPath(path);
            if (File.Exists(path) && !isOverride) return;
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, content ?? "", new UTF8Encoding(false));
        }

        /// <summary>
        /// 覆盖写入文件
        /// </summary>
        public static void UpdateFile(string path, string content) { CreateFile(path, content, true); }

        public static void AppendFile(string path, string content)
        {
            path = MapPath(path);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.AppendAllText(path, content ?? "", new UTF8Encoding(false));
        }

        public static void DelFile(string path)
        {
            path = MapPath(path);
            if (File.Exists(path)) File.Delete(path);
        }

        public static void DelDirectory(string path, bool recursive = true)
        {
            path = MapPath(path);
            if (Directory.Exists(path)) Directory.Delete(path, recursive);
        }

        public static void MoveFile(string oldPath, string newPath) { File.Move(MapPath(oldPath), MapPath(newPath)); }

        public static void MoveDirectory(string oldPath, string newPath) { Directory.Move(MapPath(oldPath), MapPath(newPath)); }

        /// <summary>
        /// 复制目录下的全部文件和子目录到目标目录
        /// </summary>
        public static void CopyDirectory(string sourcePath, string targetPath, bool isOverride)
        {
            sourcePath = MapPath(sourcePath);
            targetPath = MapPath(targetPath);
            Directory.CreateDirectory(targetPath);
            foreach (var file in Directory.GetFiles(sourcePath))
            {
                var target = Path.Combine(targetPath, Path.GetFileName(file));
                if (isOverride || !File.Exists(target)) File.Copy(file, target, true);
            }
            foreach (var dir in Directory.GetDirectories(sourcePath))
            {
                CopyDirectory(dir, Path.Combine(targetPath, Path.GetFileName(dir)), isOverride);
            }
        }

        /// <summary>
        /// 目录下的子目录（Type 0）和文件（Type 1）
        /// </summary>
        public static IEnumerable<DirectoryItemInfo> DirectoryList(string path)
        {
            var dir = new DirectoryInfo(MapPath(path));
            if (!dir.Exists) return new List<DirectoryItemInfo>();
            return dir.GetDirectories().Select(c => new DirectoryItemInfo(c, 0))
                .Concat(dir.GetFiles().Select(c => new DirectoryItemInfo(c, 1))).ToList();
        }

        /// <summary>
        /// 扩展名（.jpg）对应的 MIME 类型
        /// </summary>
        public static string GetContentType(string extension)
        {
            return MimeMapping.GetMimeMapping("file" + extension);
        }
    }

    /// <summary>
    /// 目录项：Type 0 为目录，1 为文件
    /// </summary>
    public class DirectoryItemInfo
    {
        public DirectoryItemInfo(FileSystemInfo info, int type)
        {
            FileSystemInfo = info;
            Type = type;
        }

        [Newtonsoft.Json.JsonIgnore]
        public FileSystemInfo FileSystemInfo { get; private set; }
        public int Type { get; private set; }
        public string Name { get { return FileSystemInfo.Name; } }
        public string FullName { get { return FileSystemInfo.FullName; } }
        public string Extension { get { return FileSystemInfo.Extension; } }
        public long Size { get { return (FileSystemInfo as FileInfo)?.Length ?? 0; } }
        public DateTime CreationTime { get { return FileSystemInfo.CreationTime; } }
        public DateTime LastWriteTime { get { return FileSystemInfo.LastWriteTime; } }
    }
}
