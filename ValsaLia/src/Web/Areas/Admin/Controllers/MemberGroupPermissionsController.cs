/*
 * Admin CRUD for the pa_member_group_permissions rows of one member group, built on
 * SetDataBaseController hooks. The index hook validates the group id and uses it to scope queries
 * and inserts. The edit hook extends the submitted menu ids with their parent menus before saving.
 */
using System;
using System.Web;
using System.Web.Mvc;
using ValsaLia.Utils;
using ValsaLia.BLL;
using ValsaLia.Common;

namespace ValsaLia.Web.Areas.Admin.Controllers
{
    public class MemberGroupPermissionsController : SetDataBaseController
    {
        public MemberGroupPermissionsController()
            : base("pa_member_group_permissions", "User/MemberGroup/")
        {
            IndexViewExecuting = OnGetDataing;
            // This hook fires before the edit is persisted, so the stored MenuIds include parent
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

            // Ancestor ids are added to the selected ids, so a granted submenu always keeps the
            // menus leading to it.
            menuIds = bll.GetParentIdsAdnSelf(menuIds);
            MvcContext.Data["MenuIds"] = menuIds;
        }
        private void OnGetDataing()
        {
            int memberGroupId = StringHelper.Format<int>(Request.QueryString["memberGroupId"], "");

            if (memberGroupId == 0)
            {
                throw new Exception("无效的memberGroupId参数！");
            }
            bool isExists = new MemberGroupBLL().IsExists(memberGroupId);
            if (isExists == false)
            {
                throw new Exception("memberGroupId参数值错误！");
            }

            // For memberGroupId=5 reads use "memberGroupId=5", and new rows get memberGroupId 5.
            GetDataWhere = "memberGroupId=" + memberGroupId;
            AddDbKeyValueList.Add("memberGroupId", memberGroupId);

        }
    }
}
