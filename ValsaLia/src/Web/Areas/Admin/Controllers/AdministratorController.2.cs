/*
 * Admin controller for pa_administrator records. Add and Delete replace the base versions and hand
 * the form to AdministratorBLL. Before a list request, the site, member group and role filter
 * values are copied into comma-wrapped keys. After the rows are loaded, each one gets a Department
 * name looked up through the member's DepartmentId. After an edit, the stored data of the
 * logged-in user is refreshed and the default site id is set from adminSiteIds. The
 * information-permission actions read and save per-site rights through PermissionInformationSetBLL
 * with the Manage type.
 */
using System.Collections.Generic;
using System.Web;
using System.Web.Mvc;
using ValsaLia.Common;
using System.Collections.Specialized;
using ValsaLia.BLL;
using ValsaLia.Utils;
using ValsaLia.Utils.Graphic;
using ValsaLia.Web.Filter;
using ValsaLia.Web.Areas.Admin.Controllers.Filter;
using ValsaLia.Web.Common;

namespace ValsaLia.Web.Areas.Admin.Controllers
{
    public class AdministratorController : DefaultBaseController
    {
        #region 构造函数

        public AdministratorController()
            : base("pa_administrator", "User")
        {
            EditExecuted = FuncEditExecuted;
            ListDataExecuting = SetSearch;
            ListDataExecuted = SetDepartment;
            
        }

        #endregion

        [HttpPost, ValidateInput(false)]
        public override JsonResult Add(FormCollection form)
        {
            AdministratorBLL adminCollectBLL = new AdministratorBLL(MvcContext.DbContext);
            // The form is also stored on the context so later steps can read it from
            // MvcContext.Data.
            MvcContext.Data = form;
            TipsInfo tips = adminCollectBLL.Add(MvcContext.Data);
            return Json(tips);

        }

        private IEnumerable<object> SetDepartment(IEnumerable<object> list)
        {
            MemberBLL memberBLL = new MemberBLL(MvcContext.DbContext);
            DepartmentBLL departmentBLL = new DepartmentBLL(MvcContext.DbContext);
            foreach (dynamic item in list)
            {
                // Each row is used as a dictionary so a Department key can be written; every row
                // must carry an int Uid.
                IDictionary<string, dynamic> temp = (IDictionary<string, dynamic>)item;
                int uid = temp["Uid"];
                // The null-conditional gives null when the member lookup returns null, so a
                // missing member ends up like DepartmentId 0, with an empty name.
                int? departmentId=memberBLL.GetData(uid,"DepartmentId")?.DepartmentId;
                if (departmentId != null&&departmentId!=0)
                {
                    temp["Department"] = departmentBLL.GetName(departmentId.Value);
                }
                else
                {
                    temp["Department"] = "";
                }
            }
            // Returns the same sequence after writing Department into its rows.
            return list;
        }

        private void SetSearch()
        {
            NameValueCollection form=this.MvcContext.Data;
            string adminSiteIds = form["siteId"];
            if (!string.IsNullOrEmpty(adminSiteIds))
            {
                // For example, siteId 3 is written as adminSiteIds ",3,"; the original siteId key
                // stays in the form.
                adminSiteIds = "," + adminSiteIds + ",";
                form["adminSiteIds"] = adminSiteIds;
            }
            string adminMemberGroupIds = form["memberGroupId"];
            if (!string.IsNullOrEmpty(adminMemberGroupIds))
            {
                // Same wrapping as the site ids, stored under adminMemberGroupIds.
                adminMemberGroupIds = "," + adminMemberGroupIds + ",";
                form["adminMemberGroupIds"] = adminMemberGroupIds;
            }
            string roleIds = form["roleId"];
            if (!string.IsNullOrEmpty(roleIds))
            {
                // Same wrapping, stored under roleIds.
                roleIds = "," + roleIds + ",";
                form["roleIds"] = roleIds;
            }
        }

        [HttpPost]
        public override JsonResult Delete(FormCollection form)
        {
            MvcContext.Data = form;
            AdministratorBLL administratorBLL = new AdministratorBLL(MvcContext.DbContext);
            // Ids come from the "ids" field first; only when that yields an empty string is the
            // single "id" field used.
            string ids = StringHelper.Unique<int>(form["ids"], "",true);
            if (ids == "")
            {
                ids = StringHelper.Unique<int>(form["id"], "",true);
            }
            TipsInfo obj = administratorBLL.Delete(ids);
            return this.Json(obj);
        }

        private void FuncEditExecuted()
        {
            NameValueCollection form = this.MvcContext.Data;
            // Reads the saved record's id, its site list and the user id from the submitted form.
            int id = StringHelper.Format<int>(form["id"], "");
            string adminSiteIds = StringHelper.Format<string>(form["adminSiteIds"], "");
            int uid = StringHelper.Format<int>(form["uid"], "");
            //同步站点登陆用户的权限
            LoginingUserBLL loginingUserBLL = new LoginingUserBLL(MvcContext.DbContext);
            loginingUserBLL.UpdateData(uid);
            AdministratorBLL administratorBLL = new AdministratorBLL(MvcContext.DbContext);
            // Runs after the login data refresh, using the same form's id and adminSiteIds.
            administratorBLL.SetDefaultId(id, adminSiteIds);
        }

        [HttpGet, NotCheckMenuItemPermissions]
        public ActionResult Select()
        {
            return View();
        }

        #region 内容设置

        //内容设置
        [HttpGet]
        public ActionResult InfoPermission()
        {
            // An absolute view path is used because the view lives under User/Permission, not this
            // controller's folder.
            return View("/Areas/Admin/Views/User/Permission/infoPermission.cshtml");
        }

        //内容设置
        [HttpGet]
        public JsonResult GetInfoPermission(int siteId, int uid,int infoTableId)
        {
            PermissionInformationSetBLL permissionInformationSetBLL = new PermissionInformationSetBLL(
                InformationPermissionType.Manage, MvcContext.DbContext);
            // The model is built for the given site, user and info table, then serialized as JSON.
            dynamic model= permissionInformationSetBLL.GetInformationPermission(siteId, uid,infoTableId);
            return Json(model);
        }

        [HttpPost, UpdateInformationPermissionCache]
        public JsonResult SaveInfoPermission(PermissionInformationModel permissionInformationModel)
        {
            PermissionInformationSetBLL permissionInformationSetBLL = new PermissionInformationSetBLL(
                InformationPermissionType.Manage, MvcContext.DbContext);
            // The returned TipsInfo from Save is sent back unchanged.
            TipsInfo tips = permissionInformationSetBLL.Save(permissionInformationModel);
            return Json(tips);
        }

        #endregion

    }
}
