/*
 * Admin controller for the pa_admin_menu table. It hooks into the base class's add, edit and
 * delete steps. After a save it adds default items for the menu. A delete only removes rows with
 * isSys=0 and is followed by a cleanup of invalid menu items and permission-menu sets. Every POST
 * also drops the cached pa_admin_menu_item data. ClearInvalid runs the same cleanup inside an
 * explicit transaction.
 */
using ValsaLia.Common;
using ValsaLia.Utils;
using ValsaLia.Web.Areas.Admin.Controllers;
using ValsaLia.Web.Filter;
using System.Collections.Generic;
using System.Web;
using System.Web.Mvc;

namespace ValsaLia.Web.Areas.Admin.Controllers
{
    public class AdminMenuController : DefaultBaseController
    {
        #region 构造函数

        public AdminMenuController()
            : base("pa_admin_menu", "System/Configure")
        {
            MvcContext.IsMultilevelTable = true;
            // Edit and add share one handler, so editing an existing menu also calls
            // AddDefaultItem for it.
            EditExecuted = OnAdded;
            AddExecuted = OnAdded;
            DeleteExecuting = OnDeleteExecuting;
            DeleteExecuted = OnDeleteExecuted;
            MvcContext.ListOrder = "xuhao asc";
        }

        #endregion

        protected override void OnActionExecuted(ActionExecutedContext context)
        {
            // Any POST action may change menus, so the cached item data is dropped before base
            // handling; GET requests keep the cache.
            if (context.HttpContext.Request.HttpMethod == "POST")
            {
                Utils.ORM.DbCacheHelper.Remove("pa_admin_menu_item");
            }
            base.OnActionExecuted(context);
        }

        private void OnAdded()
        {
            Utils.ORM.DataBaseContext dbContext = MvcContext.DbContext;
            BLL.AdminMenuBLL adminMenuBLL=new BLL.AdminMenuBLL(dbContext);
            // Passes the submitted form and the DetailId of the saved record.
            adminMenuBLL.AddDefaultItem(this.MvcContext.Data,MvcContext.DetailId);
        }

        private void OnDeleteExecuting()
        {
            // Gives the base delete step the condition isSys=0, so rows with any other isSys value
            // stay.
            MvcContext.SqlCondition = "isSys=0";
        }

        private void OnDeleteExecuted()
        {
            this.ClearInvalidData(MvcContext.DbContext);
        }

        [HttpPost]
        public JsonResult ClearInvalid()
        {
            // The context is disposed when the using block ends; if the cleanup throws, the commit
            // is skipped.
            using (Utils.ORM.DataBaseContext dbContext = this.MvcContext.DbContext)
            {
                dbContext.TransactionBegin();
                this.ClearInvalidData(dbContext);
                dbContext.TransactionCommit();
            }
            TipsInfo obj = new TipsInfo();
            return this.Json(obj);
        }

        private void ClearInvalidData(Utils.ORM.DataBaseContext dbContext)
        {
            BLL.AdminMenuItemBLL adminMenuItemBLL = new BLL.AdminMenuItemBLL(dbContext);
            adminMenuItemBLL.ClearInvalid();
            // The permission-menu cleanup is a static call and is not given dbContext.
            BLL.PermissionMenuSetBLL.ClearInvalid();
        }

    }
}
