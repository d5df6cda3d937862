using ValsaLia.BLL;

namespace ValsaLia.Web.Areas.Admin.Controllers
{
    /// <summary>
    /// 角色管理
    /// </summary>
    public class RoleController : DefaultBaseController
    {
        public RoleController()
            : base("pa_role", "User")
        {
            DeleteExecuted = DeleteRelative;
        }

        /// <summary>
        /// 删除角色时同时删除其菜单权限及角色权限表单记录
        /// </summary>
        void DeleteRelative()
        {
            new RoleBLL(MvcContext.DbContext).DeleteRelative(MvcContext.DetailId);
            new RolePermissionsBLL(MvcContext.DbContext).DeleteByRoleId(MvcContext.DetailId);
        }
    }
}
