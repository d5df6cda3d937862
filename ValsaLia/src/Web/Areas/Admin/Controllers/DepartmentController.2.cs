/*
 * Admin controller for department records in the "pa_department" table, built on the shared base
 * controller. The constructor sets list options and attaches two hooks: GetWhere builds a SQL
 * filter from the parentId and level query strings, and DeleteRelative removes the department's
 * permission rows by MvcContext.DetailId after a delete. The other actions return department tree
 * JSON, the tree-select and permission popup views, and read or save information permissions
 * through PermissionInformationSetBLL with the Department permission type.
 */
using ValsaLia.Common;
using ValsaLia.BLL;
using ValsaLia.Utils;
using System;
using System.Web;
using System.Web.Mvc;
using ValsaLia.Web.Areas.Admin.Controllers.Base;
using ValsaLia.Web.Areas.Admin.Controllers.Filter;

using WebBase = ValsaLia.Web.Areas.Admin.Controllers.Base.DefaultBaseController;

namespace ValsaLia.Web.Areas.Admin.Controllers
{
    /// <summary>
    /// 部门管理
    /// </summary>
	public class DepartmentController : DefaultBaseController
	{
        public DepartmentController()
            : base("pa_department", "User")
        {
            // Enables custom fields and multilevel handling, and orders list rows by the xuhao
            // column ascending.
            MvcContext.IncludeCustomField = true;
            MvcContext.IsMultilevelTable = true;
            // GetWhere runs as the list hook, so each list request gets MvcContext.SqlCondition
            // from its query string.
            this.ListDataExecuting = new Action(this.GetWhere);
            MvcContext.ListOrder = "xuhao asc";
            this.DeleteExecuted = DeleteRelative;
        }

        private void GetWhere()
        {
            string where = "";
            // The parentId filter is added whenever the key is present, using the parsed value.
            int parentId =StringHelper.Format<int>(Request.QueryString["parentId"], "");
            if (Request.QueryString["parentId"]!=null)
            {
                if (!string.IsNullOrEmpty(where)) where += " and ";
                where = string.Format("parentId={0}", parentId);
            }

            int level =StringHelper.Format<int>(Request.QueryString["level"], "");
            // The level filter needs the key present and a parsed value above zero; for example
            // parentId=3&level=2 gives "parentId=3 and  [level]=2".
            if (level > 0 && Request.QueryString["level"]!=null)
            {
                if (!string.IsNullOrEmpty(where)) where += " and ";
                where += string.Format(" [level]={0}", level);
            }
            MvcContext.SqlCondition = where;
        }

        /// <summary>
        /// 删除相关的信息维护权限配置表数据
        /// </summary>
        private void DeleteRelative()
        {
            // Uses the controller's own DbContext, so the permission cleanup shares the context of
            // the department delete.
            PermissionInformationSetBLL permissionInformationSetBLL = new PermissionInformationSetBLL(InformationPermissionType.Department, MvcContext.DbContext);
            permissionInformationSetBLL.DeleteByTargetId(MvcContext.DetailId, MvcContext.DbContext);
        }

        /// <summary>
        /// 返回机构下拉框json数据
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        [NotCheckMenuItemPermissions]
        public JsonResult GetTreeData()
        {
            DepartmentBLL departmentBLL = new DepartmentBLL(MvcContext.DbContext);
            // Builds the list from the 0 argument; the result is serialized as-is for the
            // dropdown.
            var list = departmentBLL.GetTreeList(0);
            return Json(list);
        }

        /// <summary>
        /// 返回机构树控件
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        [NotCheckMenuItemPermissions]
        public ActionResult Select()
        {
            return View();
        }

        #region 权限配置

        /// <summary>
        /// 部门菜单权限配置弹出页
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        public ActionResult MenuPermission()
        {
            // Reuses the permission views under the User folder rather than department-specific
            // ones.
            return View("/Areas/Admin/Views/User/Permission/menuPermission.cshtml");
        }

        /// <summary>
        /// 部门信息权限配置弹出页
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        public ActionResult InfoPermission()
        {
            return View("/Areas/Admin/Views/User/Permission/infoPermission.cshtml");
        }
        [HttpGet]
        public JsonResult GetInfoPermission(int siteId, int departmentId, int infoTableId)
        {
            PermissionInformationSetBLL permissionInformationSetBLL = new PermissionInformationSetBLL(InformationPermissionType.Department, MvcContext.DbContext);
            var a = permissionInformationSetBLL.GetInformationPermission(siteId, departmentId, infoTableId);
            return Json(a);
        }

        /// <summary>
        /// 保存部门信息权限配置信息
        /// </summary>
        /// <param name="permissionInformationModel"></param>
        /// <returns></returns>
        [UpdateInformationPermissionCacheAttribute]
        [HttpPost]
        public JsonResult SaveInfoPermission(PermissionInformationModel permissionInformationModel)
        {
            // The Department permission type scopes the save to department targets; the returned
            // tip is sent back as JSON.
            PermissionInformationSetBLL permissionInformationSetBLL = new PermissionInformationSetBLL(InformationPermissionType.Department, MvcContext.DbContext);

            var tip = permissionInformationSetBLL.Save(permissionInformationModel);

            return Json(tip);
        }
        #endregion
        }
}
