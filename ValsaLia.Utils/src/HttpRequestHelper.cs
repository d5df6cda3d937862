using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Web;

namespace ValsaLia.Utils
{
    /// <summary>
    /// 操作结果：State 1 成功，0 失败
    /// </summary>
    public class ResultState
    {
        public int State { get; set; }
        public string Msg { get; set; }
    }

    /// <summary>
    /// HTTP 请求（GET/POST 表单、保存到文件）
    /// </summary>
    public class HttpRequestHelper
    {
        public string Referer { get; set; }
        /// <summary>
        /// 超时秒数
        /// </summary>
        public int TimeoutSecond { get; set; } = 30;
        public Dictionary<string, string> HeaderDictionary { get; set; }
        public Dictionary<string, string> CookieDictionary { get; set; }
        public bool AllowAutoRedirect { get; set; } = true;

        public string Get(string url)
        {
            return Send(CreateRequest(url, "GET"));
        }

        /// <summary>
        /// GET，参数拼接到网址的查询串
        /// </summary>
        public string Get(string url, Dictionary<string, string> parameters)
        {
            if (parameters != null && parameters.Count > 0)
            {
                url += (url.Contains("?") ? "&" : "?") + ToQuery(parameters);
            }
            return Get(url);
        }

        /// <summary>
        /// POST application/x-www-form-urlencoded
        /// </summary>
        public string Post(string url, Dictionary<string, string> postData)
        {
            var request = CreateRequest(url, "POST");
            request.ContentType = "application/x-www-form-urlencoded";
            var body = Encoding.UTF8.GetBytes(ToQuery(postData ?? new Dictionary<string, string>()));
            using (var stream = request.GetRequestStream())
            {
                stream.Write(body, 0, body.Length);
            }
            return Send(request);
        }

        /// <summary>
        /// 下载网址内容保存为文件，返回保存的路径
        /// </summary>
        public string Save(string url, string filePath)
        {
            var savePath = filePath;
            filePath = IOHelper.MapPath(filePath);
            Directory.CreateDirectory(Path.GetDirectoryName(filePath));
            using (var response = CreateRequest(url, "GET").GetResponse())
            using (var stream = response.GetResponseStream())
            using (var file = File.Create(filePath))
            {
                stream.CopyTo(file);
            }
            return savePath;
        }

        /// <summary>
        /// 把站点内的文件以附件形式输出到当前响应，saveAs 为下载的文件名
        /// </summary>
        public ResultState Download(string file, string saveAs, int bufferSize)
        {
            var path = Path.GetFullPath(IOHelper.MapPath(file));
            if (!File.Exists(path) || !path.StartsWith(IOHelper.MapPath("/"), StringComparison.OrdinalIgnoreCase))
            {
                return new ResultState { State = 0, Msg = "文件不存在" };
            }
            var response = HttpContext.Current.Response;
            response.Clear();
            response.ContentType = IOHelper.GetContentType(Path.GetExtension(path));
            response.AddHeader("Content-Disposition", "attachment;filename=" + HttpUtility.UrlEncode(string.IsNullOrEmpty(saveAs) ? Path.GetFileName(path) : saveAs));
            using (var stream = File.OpenRead(path))
            {
                response.AddHeader("Content-Length", stream.Length.ToString());
                var buffer = new byte[bufferSize];
                int read;
                while ((read = stream.Read(buffer, 0, buffer.Length)) > 0 && response.IsClientConnected)
                {
                    response.OutputStream.Write(buffer, 0, read);
                }
            }
            response.Flush();
            return new ResultState { State = 1 };
        }

        private HttpWebRequest CreateRequest(string url, string method)
        {
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = method;
            request.Timeout = TimeoutSecond * 1000;
            request.AllowAutoRedirect = AllowAutoRedirect;
            if (!string.IsNullOrEmpty(Referer)) request.Referer = Referer;
            if (HeaderDictionary != null)
            {
                foreach (var item in HeaderDictionary.Where(c => c.Value != null)) request.Headers[item.Key] = item.Value;
            }
            if (CookieDictionary != null)
            {
                request.CookieContainer = new CookieContainer();
                foreach (var item in CookieDictionary) request.CookieContainer.Add(request.RequestUri, new Cookie(item.Key, HttpUtility.UrlEncode(item.Value ?? "")));
            }
            return request;
        }

        private static string Send(HttpWebRequest request)
        {
            using (var response = request.GetResponse())
            using (var reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }

        private static string ToQuery(Dictionary<string, string> data)
        {
            return string.Join("&", data.Select(c => HttpUtility.UrlEncode(c.Key) + "=" + HttpUtility.UrlEncode(c.Value ?? "")));
        }
    }
}
