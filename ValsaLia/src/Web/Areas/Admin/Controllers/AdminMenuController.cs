/*
 * Controllers for admin menu groups (pa_admin_menu) and their items (pa_admin_menu_item),
 * configured by assigning handlers to the base controller's hooks in each constructor. For menu
 * groups, every POST drops the cached pa_admin_menu_item entry. Add and edit both pass the saved
 * data to AdminMenuBLL.AddDefaultItem. Delete is limited to rows with isSys=0, and afterwards
 * invalid items and permission menu sets are cleared. For items, both the index and list hooks
 * need a positive menuId query value, which limits the rows to that menu, and delete only touches
 * items with isDefault=0.
 */
using ValsaLia.Common;
using ValsaLia.BLL;
using System.Collections.Generic;
using System.Web.Mvc;
using ValsaLia.Utils;
using ValsaLia.Web.Filter;
using ValsaLia.Utils.ORM;
using ValsaLia.Web.Controllers;

namespace ValsaLia.Web.Areas.Admin.Controllers
{
    /// <summary>
    /// 管理后台导航菜单组管理
    /// </summary>
    public class AdminMenuController : DefaultBaseController
    {
        public AdminMenuController()
            : base("pa_admin_menu", "System/Configure")
        {
            MvcContext.IsMultilevelTable = true;
            // Edit and add share one handler, so an edited menu also goes through AddDefaultItem
            // with the posted data and the saved DetailId.
            EditExecuted=AddExecuted = OnAdded;
            DeleteExecuting = OnDeleteExecuting;
            DeleteExecuted = OnDeleteExecuted;
            MvcContext.ListOrder = "xuhao asc";
        }

        /// <summary>
        /// 后台菜单修改了需重新生成菜单缓存
        /// </summary>
        /// <param name="context"></param>
        protected override void OnActionExecuted(ActionExecutedContext context)
        {
            // Only POST actions, which save or delete, remove the cache; GET pages leave it as it
            // is.
            if (context.RequestContext.HttpContext.Request.HttpMethod == "POST")
            {
                DbCacheHelper.Remove("pa_admin_menu_item");
            }
            base.OnActionExecuted(context);
        }


        /// <summary>
        /// 菜单增加时，继承父菜单的选项
        /// </summary>
        void OnAdded()
        {
            new AdminMenuBLL(MvcContext.DbContext).AddDefaultItem(MvcContext.Data, MvcContext.DetailId);
        }

        void OnDeleteExecuting()
        {
            // Narrows the base delete to rows whose isSys is 0, so system menus are left in place
            // even when their ids are posted.
            MvcContext.SqlCondition = "isSys=0";
        }

        void OnDeleteExecuted()
        {
            // Runs on the delete's own DbContext, so the cleanup sees the rows just removed.
            ClearInvalidData(MvcContext.DbContext);
        }


        /// <summary>
        /// 清除无效的菜单选项
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public JsonResult ClearInvalid()
        {
            using (DataBaseContext dbContext = MvcContext.DbContext)
            {
                // If ClearInvalidData throws, the commit is skipped and the using block only
                // disposes the context.
                dbContext.TransactionBegin();
                ClearInvalidData(dbContext);
                dbContext.TransactionCommit();
            }
            var tps = new TipsInfo();
            return Json(tps);
        }

        /// <summary>
        /// Shared by the ClearInvalid action and the delete hook. Item cleanup uses the given
        /// context, but PermissionMenuSetBLL.ClearInvalid is a static call that takes no context.
        /// </summary>
        void ClearInvalidData(DataBaseContext dbContext)
        {
            new AdminMenuItemBLL(dbContext).ClearInvalid();
            PermissionMenuSetBLL.ClearInvalid();
        }
    }

    /// <summary>
    /// 管理后台权导航菜单组项目管理
    /// </summary>
    public class AdminMenuItemController : DefaultBaseController
    {
        public AdminMenuItemController()
            : base("pa_admin_menu_item", "System/Configure/AdminMenu")
        {
            // Index and list both run GetWhere, so a bad menuId fails either page before any query
            // runs.
            IndexViewExecuting = GetWhere;
            ListDataExecuting = GetWhere;
            DeleteExecuting = () =>
            {
                MvcContext.SqlCondition = "isDefault=0";
            };

            EditViewExecuting = GetMenuOptions;
        }


        /// <summary>
        /// 获取后台菜单选项
        /// </summary>
        void GetMenuOptions()
        {
            var adminMenuBLL = new AdminMenuBLL(MvcContext.DbContext);
            // GetOptions returns a JSON string, which is parsed into TreeOptionsItem values for
            // the edit view.
            ViewBag.MenuOptions = JsonHelper.JsonParse<IEnumerable<TreeOptionsItem>>(adminMenuBLL.GetOptions());
        }

        void GetWhere()
        {
            // For example, menuId=5 gives the condition "menuId=5", while a value that does not
            // format to a positive int throws below.
            int menuId = StringHelper.Format<int>(Request.QueryString["menuId"], "");
            if (menuId <= 0)
            {
                throw new System.Exception("无效的menuId参数!");
            }
            MvcContext.SqlCondition = "menuId=" + menuId;
            MvcContext.ListOrder = "id asc";
        }
    }
}
