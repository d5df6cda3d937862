/*
 * Handles exceptions thrown by MVC actions. Every exception is logged first. Only exceptions not
 * already handled, raised while custom errors are off, mapping to HTTP 500 and matching
 * ExceptionType go on. If SystemConfig enables friendly errors, the exception is marked handled
 * and the result is replaced: POST or ajax requests get a JSON TipsInfo, and others get a script
 * that redirects to the error page.
 */
using System;
using System.Web;
using System.Web.Mvc;
using ValsaLia.Common;
using ValsaLia.Utils;

namespace ValsaLia.Web.Filter
{
    public class ExceptionAttribute : HandleErrorAttribute
    {
        public override void OnException(ExceptionContext filterContext)
        {
            //记录异常日志
            SaveLog(filterContext);

            // Logging runs before this check, so exceptions already handled elsewhere are still
            // recorded.
            if (filterContext.ExceptionHandled)
            {
                return;
            }

            if (filterContext.HttpContext.IsCustomErrorEnabled)
            {
                return;
            }
            // GetHttpCode yields the code of an inner HttpException, and 500 for any other
            // exception, so a thrown 404 HttpException stops here.
            HttpException ex = new HttpException(null, filterContext.Exception);
            int errCode = ex.GetHttpCode();
            if (errCode != (int)HttpCodeEnum.InternalServerError)
            {
                return;
            }
            if (!this.ExceptionType.IsInstanceOfType(filterContext.Exception))
            {
                return;
            }

            string controller = (string)filterContext.RouteData.Values["controller"];
            string action = (string)filterContext.RouteData.Values["action"];

            bool showfriendError = SystemConfig.Get().ExceptionHandled;
            bool isajaxcall = false;
            //是否ajax请求(post方式为ajax请求)
            if (filterContext.HttpContext.Request.HttpMethod.Equals("post", StringComparison.OrdinalIgnoreCase) || CommonHelper.IsAjaxRequest(filterContext.HttpContext.Request))
            {
                isajaxcall = true;
            }
            string errMessage = filterContext.Exception.Message;
            // With friendly errors off, the raw message is kept but never used, and
            // ExceptionHandled stays false.
            if (showfriendError)
            {
                errMessage = "抱歉，出现Http500错误。";
                if (isajaxcall)
                {
                    filterContext.HttpContext.Response.StatusCode = (int)HttpCodeEnum.InternalServerError;
                    var errorJson = new TipsInfo() { State = 0, Msg = errMessage, HttpCode = HttpCodeEnum.InternalServerError };
                    filterContext.Result = new JsonResult
                    {
                        JsonRequestBehavior = JsonRequestBehavior.AllowGet,
                        Data = errorJson
                    };
                }
                else
                {
                    filterContext.HttpContext.Response.StatusCode = (int)HttpCodeEnum.InternalServerError;
                    // The fixed error path is appended to what StringHelper.DomainFormat returns
                    // for the current absolute URL.
                    string url = StringHelper.DomainFormat(filterContext.HttpContext.Request.Url.AbsoluteUri, true) + "/e/HttpException/Error/";
                    filterContext.Result = new ContentResult
                    {
                        Content = "<script>window.location.replace(\"" + url + "\")</script>"
                    };
                }

                filterContext.ExceptionHandled = true;
            }
            // Runs whether or not a friendly result was set, discarding any output already
            // buffered.
            filterContext.HttpContext.Response.Clear();
            filterContext.HttpContext.Response.TrySkipIisCustomErrors = true;
        }
        private void SaveLog(ExceptionContext filterContext)
        {
            HttpRequestBase request = filterContext.RequestContext.HttpContext.Request;
            string logmsg = "Error：" + filterContext.Exception.Message + "(" + request.HttpMethod.ToString() + ":" + request.Url.AbsoluteUri + ")";
            LogHelper.SaveLog(WebLogTypeEnum.SystemException, logmsg, null, "", "");
        }
    }
}
