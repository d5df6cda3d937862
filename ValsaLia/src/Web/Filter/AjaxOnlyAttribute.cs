/*
 * Action selector that makes the marked method match a request only when Request.IsAjaxRequest()
 * is true.
 */
using System;
using System.Web.Mvc;
using System.Reflection;

namespace ValsaLia.Web.Filter
{

    /// <summary>
    /// 只允许AJAX请求的ActionMethod。
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class AjaxOnlyAttribute : ActionMethodSelectorAttribute
    {
        public override bool IsValidForRequest(ControllerContext controllerContext, MethodInfo methodInfo)
        {
            // IsAjaxRequest looks for the X-Requested-With header set to XMLHttpRequest.
            return controllerContext.RequestContext.HttpContext.Request.IsAjaxRequest();
        }
    }
}
