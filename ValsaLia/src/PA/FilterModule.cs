/*
 * Screens each incoming request before it is handled. It decodes the query string for GET, or the
 * form body for any other method, then lets the request through unchecked when the Member or
 * Master cookie matches the stored login key, or when the path matches a configured exclusion.
 * Otherwise a GET whose decoded query holds any entry from a fixed list, or a POST whose decoded
 * form holds any configured forbidden key, gets a fixed message and the response is ended. Init
 * must run first so that BeginRequest reaches the handler.
 */
using System;
using System.Configuration;
using System.Data.OleDb;
using System.Web;

namespace PA
{
    public class FilterModule : IHttpModule
    {
        // web.config文件中配置excludeFilterUrl    
        private static string excludeFilterUrl = ConfigurationManager.AppSettings[ @"ExcludeFilterUrl"];

        // 禁用的字符串kees;
        private static string ForbidKeys = ConfigurationManager.AppSettings[ @"ForbidKeys"];

        /// <summary>
        /// Set from the application at the start of each request and read by the rest of the
        /// handler.
        /// </summary>
        private HttpContext context;


        public void Dispose()
        {

        }

        public void Init(HttpApplication context)
        {
            context.BeginRequest += Application_BeginRequest;
        }

        public void Application_BeginRequest(object sender, EventArgs e)
        {

            HttpApplication app = sender as HttpApplication;
            context = app.Context;

            // 获得请求方式(GET,POST,和自定义的，这里我只获取GET和POST)
            string requestType = context.Request.RequestType;
            string data = "";

            // 请求的数据-如http://xxx.xxx.com/xx/news.aspx?idx=1&ot=2,则formData=idx=1&ot=2;
            if (requestType == @"GET")
            {
                // Decoded so that percent-encoded characters such as %3C are compared as the
                // characters they stand for.
                data = HttpUtility.UrlDecode(context.Request.QueryString.ToString());
            }
            else
            {
                // Any method other than GET reads the form, but only POST is checked against it
                // later, so other methods pass unchecked.
                data = HttpUtility.UrlDecode(context.Request.Form.ToString());
            }


            // 获取文件地址
            // Url= http://xxx.xxx.com/xx/news.aspx;
            // absolutePath = /xx/news.aspx;
            string absolutePath = context.Request.Url.AbsolutePath;


            // 不过滤已登录的会员或管理员（cookie中的UID与Valicate和数据库中的登录密钥相符）
            if (IsSignedIn(context.Request.Cookies[@"Member"]) || IsSignedIn(context.Request.Cookies[ @"Master"]))
            {
            }
            else
            {
                // 如果符合不过滤的Url;
                if (IsExcludeFilterUrl(absolutePath))
                {
                    // Excluded paths skip both content checks.
                    return;
                }
                // 如果不符合不过滤的Url
                else
                {
                    // 判断 Url中是否存在合乎标准的字符
                    if (IsDangerUrl(data) && requestType == @"GET")
                    {
                        context.Response.Write("对不起，您的Url请求中带了非法字符！");
                        // Ending the response stops the pipeline, so the requested page never
                        // runs.
                        context.Response.End();
                    }
                    // 禁止提交表单中出现的关键词
                    else if (requestType == @"POST" && HasForbidKeys(data))
                    {
                        context.Response.Write("对不起，您提交的内容中带了非法字符！");
                        context.Response.End();
                    }
                }
            }
        }

        /// <summary>
        /// cookie中的UID与Valicate是否和数据库中该用户的登录密钥相符（与会员和管理员的登录验证相同）
        /// </summary>
        private static bool IsSignedIn(HttpCookie cookie)
        {
            int uid;
            // A missing cookie, a missing Valicate value or a non-numeric UID fails without
            // touching the database.
            if (cookie == null || cookie.Values["Valicate"] == null || !int.TryParse(cookie.Values["UID"], out uid))
            {
                return false;
            }
            OleDbConnection conn = new ValsaLia.Conn().OleDbConn();
            conn.Open();
            try
            {
                OleDbCommand cmd = new OleDbCommand("select login_key from pa_member where id=?", conn);
                cmd.Parameters.AddWithValue("@id", uid);
                string key = Convert.ToString(cmd.ExecuteScalar());
                // A missing row or an empty login_key converts to "" and fails; otherwise Valicate
                // must equal the Md5 of the key, e.g. UID=5 passes only when Valicate equals the
                // Md5 of row 5's login_key.
                return key != "" && new ValsaLia.Md5().Get_Md5(key) == cookie.Values["Valicate"];
            }
            finally
            {
                // Closed in finally so the connection is released even when the query or the
                // hashing throws.
                conn.Close();
            }
        }

        /// <summary>
        /// 判断一个字符串是不是包含禁用字符
        /// </summary>
        /// <param name="content"></param>
        /// <returns></returns>
        protected bool HasForbidKeys(string content)
        {
            if (string.IsNullOrEmpty(ForbidKeys) || string.IsNullOrEmpty(content))
            {
                return false;
            }
            content = content.ToLower();
            string[] keys = ForbidKeys.Split(',');

            foreach (var item in keys)
            {
                // Plain substring match; the first key found returns true.
                if (content.Contains(item))
                {
                    return true;
                }
            }
            return false;
        }

        protected bool IsExcludeFilterUrl(string url)
        {
            if (string.IsNullOrEmpty(excludeFilterUrl))
            {
                return false;
            }

            //// 文件夹为以下文件夹的。不进行过滤的(本例子中为数组)
            string[] urls = excludeFilterUrl.Split(',');

            foreach (var item in urls)
            {
                // The item may appear anywhere in the path, so a setting of /admin also excludes
                // /x/admin/page.aspx.
                if (url.Contains(item))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// 检查是否存在恶意字符串
        /// </summary>
        /// <param name="paramsText">参数文本</param>
        /// <returns>如果存在恶意字符返回True，否则为False</returns>
        protected bool IsDangerUrl(string paramsText)
        {
            if (string.IsNullOrEmpty(paramsText)) return false;
            // 将所有的字符转为小写，下面和这个字符串中的每个字符比较，如果存在则为错误。
            paramsText = paramsText.ToLower();
            // The lowercased text is searched for each comma-separated entry in turn, and the
            // first hit returns true.
            string dangerChars = @"|,;,$,@,',"",<,>,(,),CR,LF,.,script,document,eval";

            string[] dangerCharAry = dangerChars.Split(',');

            for (int i = 0; i < dangerCharAry.Length; i++)
            {
                if (paramsText.IndexOf(dangerCharAry[i]) >= 0)
                {
                    return true;
                }
            }
            return false;
        }


    }
}
