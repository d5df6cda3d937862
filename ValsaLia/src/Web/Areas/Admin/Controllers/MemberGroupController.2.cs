/*
 * Admin controller for the "pa_member_group" table, built on DefaultBaseController with member
 * groups listed by ascending rank. Its constructor hooks into the base delete. Before the delete,
 * a condition excludes default groups. After it, the group's members move to the registration
 * default group, and the group's column and menu permission rows are removed. Other actions return
 * permission views, read or save column and menu permission trees as JSON, and bulk-update group
 * ranks from a JSON array.
 */
#region
using System.Collections.Generic;
using System.Web.Mvc;
using ValsaLia.BLL;
using ValsaLia.Common;
using ValsaLia.Utils;
using ValsaLia.Utils.ORM;
using ValsaLia.Web.Areas.Admin.Controllers.Filter;
#endregion

namespace ValsaLia.Web.Areas.Admin.Controllers
{
    public class MemberGroupController : DefaultBaseController
    {
        /// <summary>
        /// The hooks are assigned here so that they are already in place whenever base.Delete runs.
        /// </summary>
        public MemberGroupController()
            : base("pa_member_group", "User")
        {
            MvcContext.IncludeCustomField = true;
            // The rank column ordering the list is the one UpdataListXuhao writes.
            MvcContext.ListOrder = "rank asc";
            DeleteExecuting = OnDeleteExecuting;
            DeleteExecuted = DeleteRelative;
        }

        /// <summary>
        ///     不能删除默认会员组
        /// </summary>
        private void OnDeleteExecuting()
        {
            // Adds isDefault = 0 as the SQL condition in the shared context before the delete
            // proceeds.
            MvcContext.SqlCondition = "isDefault = 0";
        }

        /// <summary>
        ///     删除关联信息
        /// </summary>
        public override JsonResult Delete(FormCollection form)
        {
            return base.Delete(form);
        }

        /// <summary>
        /// Runs after the delete and works on the group id held in MvcContext.DetailId.
        /// </summary>
        private void DeleteRelative()
        {
            DataBaseContext dbContext = MvcContext.DbContext;
            int id = MvcContext.DetailId;
            var memberGroupBll = new MemberGroupBLL(dbContext);
            var config = ConfigModelBase<MemberRegConfig>.Get();
            int defaultMemberGroupId = config.DefaultMemberGroupId;
            // If the configured default group is not a stored group, it sets TipsInfo state 0 with
            // a message and returns. Members are then not moved and permission rows are not
            // removed.
            if (!memberGroupBll.IsExists(defaultMemberGroupId))
            {
                MvcContext.TipsInfo.State = 0;
                MvcContext.TipsInfo.Msg = "对不起，默认注册用户组未设置！";
                return;
            }
            //会员转移到 [默认组]
            var memberBll = new MemberBLL(dbContext);
            // Every member of the deleted group is reassigned to the default group, so no member
            // keeps the removed group id.
            memberBll.UpdateMemberGroupId(id, defaultMemberGroupId);

            //按会员组删除栏目权限	
            PermissionInformationSetBLL pInfoSetBll = new PermissionInformationSetBLL(InformationPermissionType.会员中心, dbContext);
            // The same dbContext is used for the member update and both permission deletes.
            pInfoSetBll.DeleteByTargetId(id, dbContext);

            //按会员组删除菜单权限
            PermissionMenuSetBLL pMenuSetBll = new PermissionMenuSetBLL(MenuPermissionType.会员组, dbContext);
            pMenuSetBll.DeleteByTargetId(id, dbContext);
        }


        /// <summary>
        /// Exempt from the menu item permission check, so the plain selection view can be opened
        /// without a menu entry.
        /// </summary>
        [HttpGet]
        [NotCheckMenuItemPermissions]
        public ActionResult Select()
        {
            return View();
        }


        #region  单个属性更新(序号)

        /// <summary>
        ///     单个属性更新(序号)
        ///     ajax调用
        /// </summary>
        [HttpPost]
        public JsonResult UpdataListXuhao(string data)
        {
            var mvcControllerContext = new MvcControllerContext(null);
            var tipsInfo = new TipsInfo();
            // Expects a JSON array such as [{"Id":5,"Rank":2}], which sets Rank to 2 on the row
            // with id=5.
            IEnumerable<dynamic> items = JsonHelper.DeserializeObject<IEnumerable<dynamic>>(data);
            string tableName = MvcContext.Table;
            // Without a table name in the context, null is returned and nothing is updated.
            if (!StringHelper.IsStr(tableName))
            {
                return null;
            }

            // Uses its own context, disposed after the loop, rather than MvcContext.DbContext.
            using (DataBaseContext dbContext = DbHelper.DbContext())
            {
                foreach (var item in items)
                {
                    // Items whose Rank or Id is not an integer are skipped silently.
                    if (
                        StringHelper.IsInt(item.Rank.ToString()) &&
                        StringHelper.IsInt(item.Id.ToString()))
                    {
                        DbDataBasicMethod.Update(dbContext, tableName, "Rank", (int)item.Rank, "id=" +
                                                                                               ((int)item.Id).ToString());
                    }
                }
            }
            // Returns a freshly created TipsInfo, whatever the outcome of each item.
            return Json(tipsInfo);
        }

        #endregion

        #region  用户组栏目菜单权限

        [HttpGet]
        public ActionResult MenuPermission()
        {
            return View("/Areas/Admin/Views/User/Permission/menuPermission.cshtml");
        }

        //栏目权限
        [HttpGet]
        public ActionResult InfoPermission()
        {
            return View("/Areas/Admin/Views/User/Permission/infoPermission.cshtml");
        }

        //栏目权限
        [HttpGet]
        public JsonResult GetInfoPermission(int siteId, int memberGroupId, int infoTableId)
        {
            // Column permissions are read with the 会员中心 type, matching the type used when saving
            // and deleting them.
            var permissionInformationSetBll = new PermissionInformationSetBLL(InformationPermissionType.会员中心, MvcContext.DbContext);
            dynamic tableTree = permissionInformationSetBll.GetInformationPermission(siteId, memberGroupId, infoTableId);
            return Json(tableTree);
        }

        //栏目权限
        [HttpPost]
        [UpdateInformationPermissionCache]
        public JsonResult SaveInfoPermission(PermissionInformationModel permissionInformationModel)
        {
            var permissionInformationSetBll = new PermissionInformationSetBLL(InformationPermissionType.会员中心, MvcContext.DbContext);
            TipsInfo tipsInfo = permissionInformationSetBll.Save(permissionInformationModel);
            return Json(tipsInfo);
        }

        [HttpGet]
        public JsonResult GetMenuPermission(PermissionMenuModel permissionMenuModel)
        {
            var permissionMenuSetBll = new MemberMenuBLL(MvcContext.DbContext);
            IEnumerable<dynamic> treeModels = permissionMenuSetBll.GetMenuItemList(permissionMenuModel.MenuId,
                permissionMenuModel.MemberGroupId, MenuPermissionType.会员组);
            return Json(treeModels);
        }

        [HttpPost]
        [UpdateMenuPermissionCache]
        public JsonResult SaveMenuPermission(IEnumerable<MenuTreeModel> menuItemTreePermission)
        {
            // The group id comes from the query string, while the permission tree is bound from
            // the request body.
            int memberGroupId = StringHelper.Format<int>(Request.QueryString["memberGroupId"]);
            PermissionMenuSetBLL permissionMenuSetBll = new PermissionMenuSetBLL(MenuPermissionType.会员组, MvcContext.DbContext);
            TipsInfo tipsInfo = permissionMenuSetBll.SaveSet(memberGroupId, menuItemTreePermission);
            return Json(tipsInfo);
        }

        #endregion
    }
}
