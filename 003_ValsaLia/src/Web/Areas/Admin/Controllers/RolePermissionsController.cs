using ValsaLia.BLL;
using ValsaLia.Utils;
using ValsaLia.Utils.ORM;
using System;
using System.Web;
using System.Web.Mvc;
namespace ValsaLia.Web.Areas.Admin.Controllers
{
    /// <summary>
    /// 各角色权限管理
    /// </summary>
    public class RolePermissionsController : SetDataBaseController
    {
        public RolePermissionsController()
            : base("pa_role_permissions", "User/Role/")
        {
            IndexViewExecuting = OnGetDataing;
            EditExecuting = SetMenuIds;
        }

        private void SetMenuIds()
        {
            var Data = MvcContext.Data;
            string MenuIds = Data["MenuIds"];
            // Parent menus are added to the chosen ids so that a granted child menu keeps its
            // parents.
            MenuIds = new AdminMenuBLL().GetParentIdsAdnSelf(MenuIds);
            Data["MenuIds"] = MenuIds;
        }

        private void OnGetDataing()
        {
            int RoleId = StringHelper.Format<int>(Request.QueryString["roleId"], "");
            if (RoleId == 0)
            {
                throw new Exception("无效的roleId参数！");
            }
            if(!new RoleBLL().IsExists(RoleId))
            {
                throw new Exception("roleId参数值错误！");
            }
            // RoleId is an int, so only digits are joined into the filter text.
            this.GetDataWhere = "roleId=" + RoleId;
            // The roleId value is added to the list so that new records are tied to this role.
            AddDbKeyValueList.Add("roleId", RoleId, -1);
        }
    }
}
