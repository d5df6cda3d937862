using System;
using System.IO;
using System.Linq;
using System.Web;
using ValsaLia.Utils;

namespace UEditor
{
    /// <summary>
    /// action=listimage / listfile：分页列出目录（含子目录）下允许类型的文件，新文件在前
    /// </summary>
    public class ListFileManager : Handler
    {
        private string _ListPath;
        private string[] _AllowFiles;
        private UeditorConfig _Config;

        /// <param name="listPath">列出的虚拟目录，如 /Upload/image/</param>
        /// <param name="allowFiles">列出的扩展名，如 .png</param>
        /// <param name="config">编辑器配置（取默认每页条数）</param>
        public ListFileManager(HttpContext context, string listPath, string[] allowFiles, UeditorConfig config) : base(context)
        {
            _ListPath = listPath;
            _AllowFiles = allowFiles ?? new string[0];
            _Config = config;
        }

        public override void Process()
        {
            if (string.IsNullOrEmpty(_ListPath))
            {
                WriteState("未配置文件列表目录");
                return;
            }
            int start, size;
            int.TryParse(Request["start"], out start);
            if (start < 0)
            {
                start = 0;
            }
            if (!int.TryParse(Request["size"], out size) || size <= 0)
            {
                string sizeKey = _ListPath == _Config.GetString("imageManagerListPath") ? "imageManagerListSize" : "fileManagerListSize";
                size = Math.Max(_Config.GetInt(sizeKey), 1);
            }

            string root = IOHelper.MapPath(_ListPath).TrimEnd('/', '\\');
            string virtualRoot = _ListPath.TrimEnd('/');
            FileInfo[] files = Directory.Exists(root)
                ? new DirectoryInfo(root).GetFiles("*", SearchOption.AllDirectories)
                    .Where(c => _AllowFiles.Contains(c.Extension, StringComparer.OrdinalIgnoreCase))
                    .OrderByDescending(c => c.LastWriteTime)
                    .ToArray()
                : new FileInfo[0];
            var list = files.Skip(start).Take(size).Select(c => new
            {
                url = virtualRoot + c.FullName.Substring(root.Length).Replace('\\', '/'),
                mtime = new DateTimeOffset(c.LastWriteTimeUtc).ToUnixTimeSeconds()
            }).ToArray();
            WriteJson(new { state = "SUCCESS", list = list, start = start, total = files.Length });
        }
    }
}
