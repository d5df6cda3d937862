/*
 * Writes a backend-visit log entry after an admin action has run, but only for non-GET requests
 * from a known user that are not marked as batch items. The user is read from ViewBag.CurrentUser,
 * so it must be set before the action finishes. The log records the route's controller and action,
 * the controller's namespace, the raw URL and the client IP.
 */
using System;
using System.Web.Mvc;
using ValsaLia.Common;
using ValsaLia.Utils;
using System.Web;

namespace ValsaLia.Web.Filter
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, Inherited = true)]
    public class AdminLogAttribute : ActionFilterAttribute
    {
        /// <summary>
        /// 执行写操作过后输出日志
        /// </summary>
        /// <param name="filterContext"></param>
        public override void OnActionExecuted(ActionExecutedContext filterContext)
        {
            // The verb is lowercased so that "GET" in any case returns early, and every other verb
            // goes on to be logged.
            string method = filterContext.RequestContext.HttpContext.Request.RequestType.ToLower();
            //只做提交操作
            if (method == "get")
            {
                return;
            }
            //判断是否批量操作过来的的对象，如果是批量操作则禁止输出日志
            int _multiple_number = StringHelper.Format<int>(filterContext.RequestContext.HttpContext.Request.Form["_multiple_number"], "");
            if (_multiple_number > 0)
            {
                return;
            }
            // The "as" cast gives null when ViewBag holds nothing or a different type, so requests
            // without a current user are never logged.
            var currenUser = filterContext.Controller.ViewBag.CurrentUser as CurrentUser;
            if (currenUser is null)
            {
                return;
            }
            #region 输出日志到数据库
            // This assumes the matched route supplies both a controller and an action value.
            var controller = filterContext.RouteData.Values["controller"].ToString();
            var action = filterContext.RouteData.Values["action"].ToString();
            //获取路由命名空间
            var nameSpace = filterContext.Controller.GetType().Namespace;
            LogHelper.SaveLog(WebLogTypeEnum.BackendVisit,$"控制器：{controller}，方法：{action},命名空间：{nameSpace}",currenUser, HttpContext.Current.Request.RawUrl, CommonHelper.ClientIP());
            #endregion
        }
    }
}
