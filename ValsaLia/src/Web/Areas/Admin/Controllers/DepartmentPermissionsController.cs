/*
 * Admin CRUD for the pa_department_permissions rows of one department, built on
 * SetDataBaseController hooks. Before the index view runs, the department id is validated and used
 * to scope reads and writes. Before an edit is saved, the posted menu ids are widened to include
 * their ancestors.
 */
using System;
using System.Web;
using System.Web.Mvc;
using ValsaLia.Utils;
using ValsaLia.BLL;

namespace ValsaLia.Web.Areas.Admin.Controllers
{
    public class DepartmentPermissionsController : SetDataBaseController
    {
        public DepartmentPermissionsController()
            : base("pa_department_permissions", "User/Department/")
        {
            IndexViewExecuting = OnGetDataing;
            // This runs before the edit is stored, so the saved MenuIds already contain the parent
            // menus.
            EditExecuting = SetMenuIds;
        }

        /// <summary>
        /// 需要更多菜单权限
        /// </summary>
        private void SetMenuIds()
        {
            string menuIds = MvcContext.Data["MenuIds"];
            MemberMenuBLL bll = new MemberMenuBLL();

            // Parent ids are added to the selection, so a child menu is never granted without the
            // menus above it.
            menuIds = bll.GetParentIdsAdnSelf(menuIds);
            MvcContext.Data["MenuIds"] = menuIds;
        }

        private void OnGetDataing()
        {
            int departmentId = StringHelper.Format<int>(Request.QueryString["departmentId"], "");

            if (departmentId == 0)
            {
                throw new Exception("无效的departmentId参数！");
            }
            bool isExists = new DepartmentBLL().IsExists(departmentId);
            if (isExists == false)
            {
                throw new Exception("departmentId参数值错误！");
            }

            // For departmentId=7 reads are filtered with "departmentId=7", and new rows get
            // departmentId 7.
            GetDataWhere = "departmentId=" + departmentId;
            AddDbKeyValueList.Add("departmentId", departmentId);

        }
    }
}
