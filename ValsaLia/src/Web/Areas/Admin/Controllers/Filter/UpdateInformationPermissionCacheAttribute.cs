/*
 * Rebuilds the information permission cache by calling GetInformationPermissionBLL.UpdateCache
 * after any POST to an action or controller carrying this attribute. The method is matched
 * case-insensitively, and GET requests leave the cache alone.
 */
using ValsaLia.BLL;
using System;
using System.Web;
using System.Web.Mvc;

namespace ValsaLia.Web.Filter
{
    /// <summary>
    /// 更新信息权限缓存
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, Inherited = true)]
    public class UpdateInformationPermissionCacheAttribute : ActionFilterAttribute
    {
        public override void OnActionExecuted(ActionExecutedContext filterContext)
        {
            if (filterContext.HttpContext.Request.HttpMethod.Equals("POST",StringComparison.OrdinalIgnoreCase)) {
                GetInformationPermissionBLL.UpdateCache();
            }
        }
    }
}
