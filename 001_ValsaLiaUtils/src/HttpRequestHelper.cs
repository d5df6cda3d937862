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
