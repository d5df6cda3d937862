/*
 * After any POST action it is attached to, it refreshes cached table-structure data. It clears the
 * detail model, re-initializes the field list and removes five table caches from DbCacheHelper.
 * GET requests leave all of these caches untouched.
 */
using ValsaLia.BLL;
using ValsaLia.Utils;
using ValsaLia.Utils.ORM;
using System;
using System.Web.Mvc;

namespace ValsaLia.Web.Filter
{
    /// <summary>
    /// 更新表结构数据刷新缓存
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, Inherited = true, AllowMultiple = false)]
    public class UpdateTableFieldCacheFilterAttribute : ActionFilterAttribute
    {
        public override void OnActionExecuted(ActionExecutedContext filterContext)
        {
            if (filterContext.HttpContext.Request.HttpMethod.Equals("POST",
                StringComparison.OrdinalIgnoreCase))
            {
                // The in-memory models are reset first, and then the database caches are dropped.
                DetailBLL.ClearDetailModel();
                FieldBLL.InitializeFieldList();
                DbCacheHelper.Remove("pa_field");
                DbCacheHelper.Remove("pa_info_table");
                DbCacheHelper.Remove("pa_attachment_table");
                DbCacheHelper.Remove("pa_sub_table");
                DbCacheHelper.Remove("pa_category_table");
            }
        }
    }
}
