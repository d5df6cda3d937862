/*
 * Manages the department tree in pa_department, including custom fields, ordered by xuhao. List
 * queries are filtered by the parentId and level query values. Deleting a department also removes
 * its information-permission records. The controller also serves the tree as JSON, a selector
 * view, and permission pages that share views with the administrator controller but use the
 * Department type.
 */
using ValsaLia.Common;
using ValsaLia.BLL;
using System.Web.Mvc;
using ValsaLia.Utils;
using ValsaLia.Web.Filter;
using ValsaLia.Utils.ORM;
using ValsaLia.Web.Controllers;

namespace ValsaLia.Web.Areas.Admin.Controllers
{
    /// <summary>
    /// 会员部门模块
    /// </summary>
    public class DepartmentController : DefaultBaseController
    {
        public DepartmentController()
            : base("pa_department", "User")
        {
            MvcContext.IncludeCustomField = true;

            MvcContext.IsMultilevelTable = true;

            ListDataExecuting = GetWhere;
            MvcContext.ListOrder = "xuhao asc";
            DeleteExecuted = DeleteRelative;
        }

        /// <summary>
        /// For example, ?parentId=2&amp;level=3 builds "parentId=2 and  [level]=3". A present
        /// parentId is used whatever it formats to, while level is added only when it is above 0.
        /// </summary>
        void GetWhere()
        {
            string sqlCondition = "";
            int parentId = StringHelper.Format<int>(Request.QueryString["parentId"], "");
            if (Request.QueryString["parentId"] != null)
            {
                if (!string.IsNullOrEmpty(sqlCondition))
                {
                    sqlCondition += " and ";
                }
                // This assigns rather than appends, so it replaces the condition, which is still
                // empty at this point.
                sqlCondition = string.Format("parentId={0}", parentId);
            }

            int level = StringHelper.Format<int>(Request.QueryString["level"], "");
            if (level > 0 && Request.QueryString["level"] != null)
            {
                if (!string.IsNullOrEmpty(sqlCondition))
                {
                    sqlCondition += " and ";
                }
                sqlCondition += string.Format(" [level]={0}", level);
            }
            MvcContext.SqlCondition = sqlCondition;
        }

        /// <summary>
        /// 删除相关数据
        /// </summary>
        void DeleteRelative()
        {
            // Uses the deleted row's DetailId and the same context, so the permission rows go with
            // the department.
            new PermissionInformationSetBLL(InformationPermissionType.Department, MvcContext.DbContext).DeleteByTargetId(MvcContext.DetailId, MvcContext.DbContext);
        }

        /// <summary>
        /// 菜单树
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        [ValsaLia.Utils.NotCheckMenuItemPermissions]
        public JsonResult GetTreeData()
        {
            // Builds the tree from GetTreeList called with 0 and returns it as JSON.
            var tree = new DepartmentBLL(MvcContext.DbContext).GetTreeList(0);
            return Json(tree);
        }


        /// <summary>
        /// 管理员选择器
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        [ValsaLia.Utils.NotCheckMenuItemPermissions]
        public ActionResult Select()
        {
            // Exempt from the menu-item permission check so other pages can open the selector.
            return View();
        }

        #region 会员权限
        #region 常规权限管理
        /// <summary>
        /// 常规权限表单
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        public ActionResult MenuPermission()
        {
            return View("/Areas/Admin/Views/User/Permission/menuPermission.cshtml");
        }

        #endregion

        #region 信息权限
        /// <summary>
        /// 信息访问权限表单页
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        public ActionResult InfoPermission()
        {
            return View("/Areas/Admin/Views/User/Permission/infoPermission.cshtml");
        }

        /// <summary>
        /// 获取已有记录
        /// </summary>
        /// <param name="siteId"></param>
        /// <param name="departmentId"></param>
        /// <param name="infoTableId"></param>
        /// <returns></returns>
        [HttpGet]
        public JsonResult GetInfoPermission(int siteId, int departmentId, int infoTableId)
        {
            // The Department type makes departmentId the permission target for the shared
            // infoPermission view.
            var bll = new PermissionInformationSetBLL(InformationPermissionType.Department, MvcContext.DbContext);
            var result = bll.GetInformationPermission(siteId, departmentId, infoTableId);
            return Json(result);
        }

        /// <summary>
        /// 保存处理信息权限数据
        /// </summary>
        /// <param name="permissionInformationModel"></param>
        /// <returns></returns>
        [UpdateInformationPermissionCache]
        [HttpPost]
        public JsonResult SaveInfoPermission(PermissionInformationModel permissionInformationModel)
        {
            // Saves under the Department type, with UpdateInformationPermissionCache applied.
            var bll = new PermissionInformationSetBLL(InformationPermissionType.Department, MvcContext.DbContext);
            var tips = bll.Save(permissionInformationModel);
            return Json(tips);
        }
        #endregion

        #endregion
    }
}
