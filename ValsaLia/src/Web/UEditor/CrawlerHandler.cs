using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Web;
using ValsaLia.BLL;
using ValsaLia.Common;
using ValsaLia.Utils;

namespace UEditor
{
    /// <summary>
    /// action=catchimage：下载 source[] 中的远程图片，按 catcher* 配置保存到本站，
    /// 返回 { state, list: [{ state, source, url }] }
    /// </summary>
    public class CrawlerHandler : Handler
    {
        private static readonly Random _Random = new Random();
        private UeditorConfig _Config;

        public CrawlerHandler(HttpContext context, UeditorConfig config) : base(context)
        {
            _Config = config;
        }

        public override void Process()
        {
            string fieldName = _Config.GetString("catcherFieldName");
            string[] sources = Request.QueryString.GetValues(fieldName + "[]")
                ?? Request.Form.GetValues(fieldName + "[]")
                ?? Request.QueryString.GetValues(fieldName)
                ?? Request.Form.GetValues(fieldName);
            if (sources == null || sources.Length == 0)
            {
                WriteState("参数错误：没有指定抓取源");
                return;
            }
            var list = sources.Select(c =>
            {
                string url;
                string state = Fetch(c, out url);
                return new { state = state, source = c, url = url };
            }).ToArray();
            WriteJson(new { state = "SUCCESS", list = list });
        }

        /// <summary>
        /// 抓取一张图片，成功返回 SUCCESS 并给出本站地址，否则返回错误说明
        /// </summary>
        private string Fetch(string source, out string url)
        {
            url = "";
            Uri uri;
            if (!Uri.TryCreate(source, UriKind.Absolute, out uri) || (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps))
            {
                return "链接不是http链接";
            }
            if (IsBlockedHost(uri.Host))
            {
                return "被阻止的远程主机";
            }
            int maxSize = _Config.GetInt("catcherMaxSize");
            string[] allowFiles = _Config.GetStringList("catcherAllowFiles");
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(uri);
                request.AllowAutoRedirect = false; //跳转目标未经主机检查
                request.Timeout = 15000;
                request.ReadWriteTimeout = 15000;
                request.UserAgent = "Mozilla/5.0";
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                    if (response.StatusCode != HttpStatusCode.OK)
                    {
                        return "远程地址返回 " + (int)response.StatusCode;
                    }
                    string contentType = (response.ContentType ?? "").Split(';')[0].Trim().ToLower();
                    if (!contentType.StartsWith("image/"))
                    {
                        return "远程地址不是图片";
                    }
                    //扩展名取链接中的，没有或不允许时按 Content-Type（image/png → .png）
                    string extension = Path.GetExtension(uri.AbsolutePath).ToLower();
                    if (!allowFiles.Contains(extension, StringComparer.OrdinalIgnoreCase))
                    {
                        extension = "." + contentType.Substring("image/".Length);
                    }
                    if (!allowFiles.Contains(extension, StringComparer.OrdinalIgnoreCase))
                    {
                        return "不允许的文件格式";
                    }
                    if (response.ContentLength > maxSize)
                    {
                        return "文件大小超出网站限制";
                    }

                    MemoryStream stream = new MemoryStream();
                    using (Stream remote = response.GetResponseStream())
                    {
                        byte[] buffer = new byte[8192];
                        int read;
                        while ((read = remote.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            stream.Write(buffer, 0, read);
                            if (stream.Length > maxSize)
                            {
                                return "文件大小超出网站限制";
                            }
                        }
                    }
                    stream.Position = 0;

                    string baseName = Path.GetFileNameWithoutExtension(uri.AbsolutePath);
                    string savePath = FormatPath(_Config.GetString("catcherPathFormat")) + extension;
                    IOHelper.CreateDirectory(savePath.Substring(0, savePath.LastIndexOf('/') + 1));
                    UploadDescriptor descriptor = new UploadDescriptor
                    {
                        Name = (string.IsNullOrEmpty(baseName) ? "remote" : baseName) + extension,
                        SaveFilePath = savePath,
                        FileType = "images",
                        IsEditorUpload = true
                    };
                    //自定义保存：只做本项目的文件格式检查并写到 savePath，不登记附件表
                    TipsInfo tips = new UploadBLL { IsCustomUpload = true }.Upload(descriptor, stream);
                    if (tips.State == 0)
                    {
                        return tips.Msg;
                    }
                    url = savePath;
                    return "SUCCESS";
                }
            }
            catch (WebException ex)
            {
                return "抓取错误：" + ex.Message;
            }
            catch (Exception ex)
            {
                LogHelper.SaveLog(WebLogTypeEnum.Error, ex.Message);
                return "文件保存失败";
            }
        }

        /// <summary>
        /// catcherLocalDomain 中的主机及解析到本机、内网地址的主机不抓取
        /// </summary>
        private bool IsBlockedHost(string host)
        {
            if (_Config.GetStringList("catcherLocalDomain").Contains(host, StringComparer.OrdinalIgnoreCase))
            {
                return true;
            }
            IPAddress[] addresses;
            try
            {
                addresses = Dns.GetHostAddresses(host);
            }
            catch (SocketException)
            {
                return true;
            }
            foreach (IPAddress address in addresses)
            {
                IPAddress ip = address.IsIPv4MappedToIPv6 ? address.MapToIPv4() : address;
                if (IPAddress.IsLoopback(ip) || ip.IsIPv6LinkLocal || ip.IsIPv6SiteLocal)
                {
                    return true;
                }
                byte[] b = ip.GetAddressBytes();
                if (ip.AddressFamily == AddressFamily.InterNetwork
                    && (b[0] == 0 || b[0] == 10 || (b[0] == 172 && b[1] >= 16 && b[1] <= 31) || (b[0] == 192 && b[1] == 168) || (b[0] == 169 && b[1] == 254)))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// 替换路径格式中的 {yyyy} {yy} {mm} {dd} {hh} {ii} {ss} {time} {rand:n}
        /// </summary>
        private static string FormatPath(string format)
        {
            DateTime now = DateTime.Now;
            return Regex.Replace(format, @"\{(\w+)(?::(\d+))?\}", m =>
            {
                switch (m.Groups[1].Value)
                {
                    case "yyyy": return now.ToString("yyyy");
                    case "yy": return now.ToString("yy");
                    case "mm": return now.ToString("MM");
                    case "dd": return now.ToString("dd");
                    case "hh": return now.ToString("HH");
                    case "ii": return now.ToString("mm");
                    case "ss": return now.ToString("ss");
                    case "time": return new DateTimeOffset(now).ToUnixTimeMilliseconds().ToString();
                    case "rand":
                        int length = m.Groups[2].Success ? int.Parse(m.Groups[2].Value) : 6;
                        lock (_Random)
                        {
                            return string.Concat(Enumerable.Range(0, length).Select(i => _Random.Next(10)));
                        }
                    default: return m.Value;
                }
            });
        }
    }
}
