/*
 * Writes one web log entry from a POST form. It converts the posted type into a WebLogTypeEnum,
 * optionally resolves the caller from a UserToken, and hands the message, user, url and ip to
 * WebLogHelper.Add with one shared database context. The reply is always the success TipsInfo
 * created at the start.
 */
using System;
using System.Web;
using ValsaLia.Utils;
using ValsaLia.BLL;
using ValsaLia.Common;
using ValsaLia.Utils.ORM;

namespace ValsaLia.Web.WebApi
{
    /// <summary>
    /// 前台webApi 写日志
    /// </summary>
    public class WebLogApi
    {
        /// <summary>
        /// 写日志
        /// 可选参数不要传null字符串，可不传或设置为空字符串""
        /// </summary>
        /// <param name="requestBase"></param>
        /// <returns></returns>
        [WebApiAttribute("WebLog.Add", "post", true, "发送手机短信，必传参数：webLogType，Message,选传参数:url,ip,Usertoken(放header中)")]
        public static string WebLogAdd(HttpRequestBase requestBase)
        {
            TipsInfo info = new TipsInfo() { State = 1, Msg = "success" };
            DataBaseContext dbContext = DbHelper.DbContext();


            int typeId = StringHelper.Format<int>(requestBase.Form["weblogType"]);
            // A negative type falls back to 系统操作日志. Enum.ToObject does not check that a
            // non-negative typeId is a defined member, so such a number passes through as it is.
            if (typeId < 0) typeId = (int)WebLogTypeEnum.系统操作日志;
            WebLogTypeEnum logType = (WebLogTypeEnum)System.Enum.ToObject(typeof(WebLogTypeEnum), typeId);
            string message = requestBase.Form["Message"];

            string userToken = requestBase.Cookies["UserToken"]?.Value;
            if (string.IsNullOrEmpty(userToken))
            {
                userToken = requestBase.Headers["UserToken"];
            }
            // The token is optional: without one, user stays null and the entry is still written.
            CurrentUser user = null;
            if (!string.IsNullOrEmpty(userToken))
            {
                LoginingUserBLL loginBll = new LoginingUserBLL(dbContext);
                user = loginBll.GetUserByToken(userToken);
            }
            string ip = StringHelper.Format<string>(requestBase.Form["ip"]);
            string url = StringHelper.Format<string>(requestBase.Form["url"]);
            WebLogHelper.Add(dbContext, logType, message, user, url, ip);

            return JsonHelper.JsonParse(info);
        }
    }
}
