/*
 * Admin controller for the pa_admin_menu_item rows of one menu. Index and list requests must carry
 * a positive menuId query value, which filters the rows and sorts them by id. Deletes only remove
 * rows with isDefault=0. The edit view receives a menu tree for picking the parent menu.
 */
using ValsaLia.BLL;
using ValsaLia.Common;
using ValsaLia.Utils;
using ValsaLia.Web.Filter;
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Mvc;
namespace ValsaLia.Web.Areas.Admin.Controllers
{
    public class AdminMenuItemController : DefaultBaseController
    {
        #region 构造函数

        public AdminMenuItemController()
            : base("pa_admin_menu_item", "System/Configure/AdminMenu")
        {
            IndexViewExecuting = GetWhere;
            ListDataExecuting = GetWhere;
            DeleteExecuting = () =>
            {
                MvcContext.SqlCondition = "isDefault=0";
            };
            EditViewExecuting = GetMenuOptions;
        }

        #endregion

        private void GetMenuOptions()
        {
            AdminMenuBLL bll = new AdminMenuBLL(MvcContext.DbContext);
            // GetOptions returns JSON text, which is parsed into TreeOptionsItem objects for the
            // view.
            ViewBag.MenuOptions = JsonHelper.JsonParse<IEnumerable<TreeOptionsItem>>(bll.GetOptions());
        }

        private void GetWhere()
        {
            int menuId = StringHelper.Format<int>(Request.QueryString["menuId"], "");
            // A menuId that does not come out as a positive int throws, so index and list never
            // run unfiltered.
            if (menuId <= 0)
            {
                throw new Exception("无效的menuId参数!");
            }
            MvcContext.SqlCondition = "menuId=" + menuId;
            MvcContext.ListOrder = "id asc";
        }


    }
}
