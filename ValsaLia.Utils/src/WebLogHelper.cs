/*
 * Records web log entries by one of two routes. One inserts a row into pa_web_log through a given
 * database context; the other posts the entry to the web API as method WebLog.Add. The Redis
 * connection handlers use the API route.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Web;

using ValsaLia.Utils.ORM;

namespace ValsaLia.Utils
{
    public class WebLogHelper
    {
        /// <summary>
        /// 记录错误日志
        /// </summary>
        public static void Add(DataBaseContext dbContext, WebLogTypeEnum webLogTypeEnum, string message, CurrentUser user = null, string url = "", string ip = "")
        {
            var data = new DbKeyValueList();
            data.Add("logType", webLogTypeEnum);
            // User id and name are written only when a user is passed.
            if (user != null)
            {
                data.Add("uid", user.Uid);
                data.Add("username", user.UserName, 50);
            }
            data.Add("url", url, 200);
            data.Add("ip", ip, 50);
            data.Add("message", message, 500);
            // The date is stored as a local-time string in "yyyy-MM-dd HH:mm:ss" form.
            data.Add("thedate", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            DbDataBasicMethod.Insert(dbContext, "pa_web_log", data, true);
        }

        public static void Add(WebLogTypeEnum webLogTypeEnum, string message, string userToken = "", string url = "", string ip = "")
        {
            var api = new WebApiHelper();
            var header = new Dictionary<string, string>();
            header.Add("usertoken", userToken);
            var post = new Dictionary<string, string>();
            post.Add("Method", "WebLog.Add");
            // The enum is sent as its integer value, and the user token travels in the usertoken
            // header rather than in the form body.
            post.Add("webLogType", ((int)webLogTypeEnum).ToString());
            post.Add("Message", message);
            post.Add("url", url);
            post.Add("ip", ip);
            api.HeaderDictionary = header;
            api.Post(post);
        }
    }
}
