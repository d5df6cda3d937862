/*
 * Reads parts of the URL of the current ASP.NET request through HttpContext.Current, so every
 * method needs an active request context. GetDomain combines scheme, host and any non-default port
 * into a base URL.
 */
using System;
using System.Linq;
using System.Web;

namespace ValsaLia.Utils
{
    /// <summary>
    /// 获取请求URL辅助类
    /// </summary>
    public class RequestUrlHelper
    {
        /// <summary>
        /// 获取当前Host。
        /// </summary>
        /// <returns>Host。</returns>
        public static string GetHost()
        {
            return HttpContext.Current.Request.Url.Host;
        }

        /// <summary>
        /// 获取当前端口。
        /// </summary>
        /// <returns>端口。</returns>
        public static int GetPort()
        {
            return HttpContext.Current.Request.Url.Port;
        }

        /// <summary>
        /// 当前是否Https请求。
        /// </summary>
        /// <returns>是或否。</returns>
        public static bool IsHttps()
        {
            return HttpContext.Current.Request.Url.ToString().ToLower().Contains("https://");
        }

        /// <summary>
        /// 获取当前的域名URL。
        /// </summary>
        /// <param name="appendTrailingSlash">是否需要加上尾斜线“/”。默认true。</param>
        /// <returns>域名URL。</returns>
        public static string GetDomain(bool appendTrailingSlash = true)
        {
            string url = "";
            Uri currentUri = HttpContext.Current.Request.Url;
            // Same test as IsHttps, run on the Uri captured above.
            if (currentUri.ToString().ToLower().Contains("https://"))
            {
                url = "https://";
            }
            else
            {
                url = "http://";
            }
            url += currentUri.Host;
            int port = currentUri.Port;
            switch (port)
            {
                case 80:
                    break;
                case 443:
                    break;
                default:
                    url = url + ":" + port.ToString();
                    break;
            }
            if (appendTrailingSlash)
            {
                url += "/";
            }
            return url;
        }
    }
}
