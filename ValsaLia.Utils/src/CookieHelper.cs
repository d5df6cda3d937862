/*
 * Reads, writes and expires cookies on the current HttpContext. Each method returns without effect
 * when there is no request, that is, when HttpContext.Current is null. Writes are appended to the
 * response and reach the browser with it, while Get reads only the cookies the request arrived
 * with.
 */
using System;
using System.Web;

namespace ValsaLia.Utils
{
    /// <summary>
    /// cookie帮助类
    /// </summary>
    public class CookieHelper
    {
        /// <summary>
        /// 获取Cookie的值
        /// </summary>
        /// <param name="cookieName">cookie的name</param>
        public static string Get(string cookieName)
        {
            if (HttpContext.Current == null) {
                return null;
            }
            if (HttpContext.Current.Request.Cookies[cookieName] == null) {
                return null;
            }
            return HttpContext.Current.Request.Cookies[cookieName].Value;
        }
        /// <summary>
        /// 添加cookie值
        /// </summary>
        /// <param name="cookieName">cookie的name</param>
        /// <param name="cookieValue">cookie的value</param>
        /// <param name="seconds">维持时间</param>
        /// <param name="path">cookie路径</param>
        /// <param name="domain">有效域名；默认当前域名；格式如：a.b.com</param>
        public static void Add(string cookieName, string cookieValue, long? seconds = null, string path = null, string domain = null)
        {
            if (HttpContext.Current == null) {
                return;
            }
            HttpCookie cookie = new HttpCookie(cookieName) { Value = cookieValue };
            // Without an explicit path, the cookie applies to the whole site under "/".
            if (path != null) 
            {
                cookie.Path = path;
            }
            else
            {
                cookie.Path = "/";
            }
            // Without seconds, the cookie has no expiry and ends with the browser session. With
            // 3600 it expires one hour from now.
            if (seconds != null) {
                cookie.Expires = DateTime.Now.AddSeconds((double)seconds);
            }
            if (domain != null) {
                // The domain is passed through StringHelper.DomainFormat before it is set.
                cookie.Domain = StringHelper.DomainFormat(domain);
            }
            HttpContext.Current.Response.AppendCookie(cookie);
        }

        /// <summary>
        /// 移除某name的Cookie
        /// </summary>
        /// <param name="name">cookie的name</param>
        public static void Remove(string name)
        {
            if (HttpContext.Current == null) {
                return;
            }
            // Only a cookie that arrived with the request gets expired.
            if (Get(name) == null) {
                return;
            }
            // A browser deletes a cookie when it receives one with the same name and an expiry in
            // the past, here one day ago.
            HttpCookie cookie = new HttpCookie(name) { Expires = DateTime.Now.AddDays(-1.0) };
            HttpContext.Current.Response.AppendCookie(cookie);
        }
    }
}
