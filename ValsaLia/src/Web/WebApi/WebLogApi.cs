/*
 * Writes one web log entry from a posted form. It maps weblogType to WebLogTypeEnum and resolves
 * the caller from a UserToken cookie or header when one is present. It then hands the message,
 * user, url and ip to WebLogHelper.Add, using the same DbContext for the user lookup and the
 * write. The response is State 1 with "success" whenever Add returns without throwing.
 */
namespace ValsaLia.Web.WebApi
{
    using System;
    using System.Web;
    using ValsaLia.BLL;
    using ValsaLia.Common;
    using ValsaLia.Utils;
    using ValsaLia.Utils.ORM;

    public class WebLogApi
    {
        [WebApi("WebLog.Add", "post", true, "发送手机短信，必传参数：webLogType，Message,选传参数:url,ip,Usertoken(放header中)")]
        public static string WebLogAdd(HttpRequestBase requestBase)
        {
            var tips = new TipsInfo();
            tips.State = 1;
            tips.Msg = "success";
            var dbContext = DbHelper.DbContext();

            var weblogType = StringHelper.Format<int>(requestBase.Form["weblogType"], "");
            // Negative values are replaced with 100. For example, -5 becomes 100.
            if (weblogType < 0)
            {
                weblogType = 100;
            }

            // Enum.ToObject does not check that the value is defined, so any non-negative integer
            // becomes a WebLogTypeEnum value.
            var webLogTypeEnum = (WebLogTypeEnum) Enum.ToObject(typeof(WebLogTypeEnum), weblogType);
            var message = requestBase.Form["Message"];
            var userToken = requestBase.Cookies["UserToken"]?.Value;
            if (string.IsNullOrEmpty(userToken))
            {
                userToken = requestBase.Headers["UserToken"];
            }
            // The user stays null for anonymous calls, and the token lookup runs only when a token
            // was found.
            var currentUser = (CurrentUser) null;
            if (!string.IsNullOrEmpty(userToken))
            {
                var bll = new LoginingUserBLL(dbContext);
                currentUser = bll.GetUserByToken(userToken);
            }
            var ip = StringHelper.Format<string>(requestBase.Form["ip"], "");
            var url = StringHelper.Format<string>(requestBase.Form["url"], "");

            WebLogHelper.Add(dbContext, webLogTypeEnum, message, currentUser, url, ip);


            return JsonHelper.JsonParse(tips);
        }
    }
}
