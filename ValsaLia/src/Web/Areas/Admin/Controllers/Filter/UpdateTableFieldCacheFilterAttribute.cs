/*
 * After a POST to an action or controller carrying this attribute, clears the cached detail
 * models, the typed FieldModel cache and five table-named caches, so later reads reload them. GET
 * requests change nothing.
 */
using ValsaLia.BLL;
using ValsaLia.Common;
using ValsaLia.Utils.ORM;
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Mvc;

namespace ValsaLia.Web.Filter
{
    /// <summary>
    /// 更新表单缓存过滤器
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, Inherited = true)]
    public class UpdateTableFieldCacheFilterAttribute : ActionFilterAttribute
    {
        public override void OnActionExecuted(ActionExecutedContext filterContext)
        {
            if (filterContext.HttpContext.Request.HttpMethod.Equals("POST",StringComparison.OrdinalIgnoreCase)) {
                // This runs after the action, so the cleared entries cover changes the action just
                // saved.
                DetailBLL.ClearDetailModel();
                //清空所有的字段缓存信息
                DbCacheHelper.Remove<FieldModel>();
                DbCacheHelper.Remove("pa_field");
                DbCacheHelper.Remove("pa_info_table");
                DbCacheHelper.Remove("pa_attachment_table");
                DbCacheHelper.Remove("pa_sub_table");
                DbCacheHelper.Remove("pa_category_table");
            }
        }
    }
}
