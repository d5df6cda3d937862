/*
 * Admin actions for member groups stored in table "pa_member_group", built on the generic list,
 * edit and delete handling of DefaultBaseController. The constructor sets up the shared
 * MvcContext, sorting the list by rank. It also registers two delete hooks. The first limits
 * deletion to groups that are not the system default. The second hands the deleted group's id and
 * the default registration group id to MemberBLL, then drops the group's information and menu
 * permission records. The remaining actions serve the permission dialogs, read and save a group's
 * information and menu permissions through the permission BLL classes, and bulk-update display
 * ranks.
 */
using ValsaLia.BLL;
using ValsaLia.Common;
using ValsaLia.Utils;
using ValsaLia.Utils.ORM;
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Mvc;

namespace ValsaLia.Web.Areas.Admin.Controllers
{
    /// <summary>
    /// 会员组管理
    /// </summary>
    public class MemberGroupController : DefaultBaseController
    {

        public MemberGroupController()
            : base("pa_member_group", "User") 
        {
            MvcContext.IncludeCustomField = true;
            MvcContext.ListOrder = "rank asc";//排序
            // Registered with the base controller as the DeleteExecuting and DeleteExecuted
            // callbacks, so the SQL condition and cleanup below are tied to the inherited Delete.
            DeleteExecuting = new Action(OnDeleteExecuting);
            DeleteExecuted = new Action(DeleteRelative);
        }

        void OnDeleteExecuting()
        {
            // Puts "isDefault = 0" into the shared SqlCondition, so rows flagged as system default
            // groups do not match the delete.
            MvcContext.SqlCondition = "isDefault = 0";//系统默认组不能删除
        }

        public override JsonResult Delete(FormCollection form)
        {
            return base.Delete(form);
        }

        /// <summary>
        /// 删除会员组时同时删除已分配的会员角色
        /// </summary>
        void DeleteRelative()
        {
            DataBaseContext dbContext = MvcContext.DbContext;
            // DetailId in the shared context names the group being deleted, and each cleanup step
            // below is keyed by it.
            int menberGroupId = MvcContext.DetailId;

            MemberGroupBLL memberGroupBLL = new MemberGroupBLL(dbContext);
            int defaultGroupId = ConfigModelBase<MemberRegConfig>.Get().DefaultMemberGroupId;
            // If the configured default registration group does not exist, the method sets a
            // failure tip (State 0) and returns. Members and permission records of the deleted
            // group are then left untouched.
            if (!memberGroupBLL.IsExists(defaultGroupId))
            {
                MvcContext.TipsInfo.State = 0;
                MvcContext.TipsInfo.Msg = "对不起，默认注册用户组未设置！";
                return;
            }

            MemberBLL memberBLL = new MemberBLL(dbContext);
            // Passes the deleted group id and the default group id, in that order.
            memberBLL.UpdateMemberGroupId(menberGroupId, defaultGroupId);

            var permissionInformationSetBLL = new PermissionInformationSetBLL(InformationPermissionType.MemberGroupInfoPermission, dbContext);
            // Removes information permission rows of the member group type whose target is the
            // deleted group; the menu permission rows follow the same way.
            permissionInformationSetBLL.DeleteByTargetId(menberGroupId, dbContext);
            var permissionMenuSetBLL = new PermissionMenuSetBLL( MenuPermissionType.MemberGroupMenuPermission,dbContext);
            permissionMenuSetBLL.DeleteByTargetId(menberGroupId, dbContext);

        }

        [HttpGet]
        [NotCheckMenuItemPermissions]
        public ActionResult Select()
        {
            return View();
        }

        /// <summary>
        /// 修改列表显示的顺序
        /// </summary>
        /// <param name="data">{id:xh}</param>
        /// <returns></returns>
        [HttpPost]
        public JsonResult UpdataListXuhao(string data)
        {
            MvcControllerContext context = new MvcControllerContext(null);
            TipsInfo tips = new TipsInfo();

            // Expects a JSON array of objects with Id and Rank properties, for example
            // [{"Id":3,"Rank":1}].
            IEnumerable<dynamic> updateData = JsonHelper.DeserializeObject<IEnumerable<dynamic>>(data);
            string table = MvcContext.Table;
            if (!StringHelper.IsStr(table))
            {
                // With no table configured, the action returns null instead of a JSON tip.
                return null;
            }
            using (DataBaseContext dbContext = DbHelper.DbContext())
            {
                foreach (dynamic item in updateData)
                {
                    // An entry is skipped silently when either Rank or Id is not an integer, so
                    // one bad entry does not stop the rest.
                    if (StringHelper.IsInt(item.Rank.ToString()) && StringHelper.IsInt(item.Id.ToString()))
                    {
                        // For the example entry this sets Rank to 1 in the row where id=3, one
                        // update per entry.
                        DbDataBasicMethod.Update(dbContext, table, "Rank", (int)item.Rank   , "id=" + (int)item.Id);
                    }
                }


            }
            // The tip is a freshly created TipsInfo, returned the same way no matter how many rows
            // were updated.
            return Json(tips);
        }


        /// <summary>
        /// 会员组菜单权限功能模块窗口
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        public ActionResult MenuPermission()
        {
            return View("/Areas/Admin/Views/User/Permission/menuPermission.cshtml");
        }

        /// <summary>
        /// 资料权限功能模块窗口
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        public ActionResult InfoPermission()
        {
            return View("/Areas/Admin/Views/User/Permission/infoPermission.cshtml");
        }
        /// <summary>
        /// 取得会员组资料权限
        /// </summary>
        /// <param name="siteId"></param>
        /// <param name="memberGroupId"></param>
        /// <param name="infoTableId"></param>
        /// <returns></returns>
        [HttpGet]
        public JsonResult GetInfoPermission(int siteId, int memberGroupId, int infoTableId)
        {
            var permissionInfo = new PermissionInformationSetBLL(InformationPermissionType.MemberGroupInfoPermission, MvcContext.DbContext).GetInformationPermission(siteId, memberGroupId, infoTableId);
            return Json(permissionInfo);
        }

        /// <summary>
        /// 保存会员组资料权限
        /// </summary>
        /// <param name="permissionInformationModel"></param>
        /// <returns></returns>
        [HttpPost]
        [Filter.UpdateInformationPermissionCache]
        public JsonResult SaveInfoPermission(PermissionInformationModel permissionInformationModel)
        {
            TipsInfo tips = new PermissionInformationSetBLL(InformationPermissionType.MemberGroupInfoPermission, MvcContext.DbContext).Save(permissionInformationModel);
            return Json(tips);
        }

        /// <summary>
        /// 通过会员组获取菜单权限
        /// </summary>
        /// <param name="permissionMenuModel">菜单id：menuId, 会员组id：memberGroupId,权限类型：permissionType</param>
        /// <returns></returns>
        [HttpGet]
        public JsonResult GetMenuPermission(PermissionMenuModel permissionMenuModel)
        {

            var list = new MemberMenuBLL(MvcContext.DbContext).GetMenuItemList(permissionMenuModel.MenuId, permissionMenuModel.MemberGroupId, MenuPermissionType.MemberGroupMenuPermission);
            return Json(list);
        }


        /// <summary>
        /// 保存会员组菜单权限
        /// </summary>
        /// <param name="menuItemTreePermission"></param>
        /// <returns></returns>
        [HttpPost]
        [Filter.UpdateMenuPermissionCache]
        public JsonResult SaveMenuPermission(IEnumerable<MenuTreeModel> menuItemTreePermission)
        {
            // The group id is read from the query string, not the posted body, so the caller must
            // put memberGroupId in the URL.
            int memberGroupId = Request.QueryString["memberGroupId"].Format<int>();
            TipsInfo tips = new PermissionMenuSetBLL(MenuPermissionType.MemberGroupMenuPermission, MvcContext.DbContext).SaveSet(memberGroupId, menuItemTreePermission);
            return Json(tips);
        }
    }
}
