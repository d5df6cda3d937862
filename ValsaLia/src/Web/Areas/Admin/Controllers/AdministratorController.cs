/*
 * Administrator records in pa_administrator. Add and Delete skip the base logic and call
 * AdministratorBLL directly. Before a list query, the posted siteId, memberGroupId and roleId
 * values are wrapped in commas under new keys. After the list loads, each row gets a Department
 * name through its member record. After an edit, the logining-user data for the uid is refreshed
 * and the default id is set. Information-permission pages read and save through
 * PermissionInformationSetBLL with the Administrator type.
 */
using ValsaLia.BLL;
using ValsaLia.Common;
using ValsaLia.Utils;
using System.Collections.Specialized;
using System.Web.Mvc;
using ValsaLia.Web.Filter;
using System.Collections.Generic;
using ValsaLia.Web.Controllers;
using ValsaLia.Web.Filter;

namespace ValsaLia.Web.Areas.Admin.Controllers
{
    /*==============================================
     * Description   : 管理员模块
     *==============================================*/

    public class AdministratorController : DefaultBaseController
    {
        public AdministratorController()
            : base("pa_administrator", "User")
        {
            EditExecuted = FuncEditExecuted;
            ListDataExecuting = SetSearch;
            ListDataExecuted = SetDepartment;
        }

        [HttpPost]
        [ValidateInput(false)]
        public override JsonResult Add(FormCollection form)
        {
            var bll = new AdministratorBLL(MvcContext.DbContext);
            // FormCollection is a NameValueCollection, so the form set here goes through the cast
            // below unchanged.
            MvcContext.Data = form;
            var tips = bll.Add(MvcContext.Data as NameValueCollection);
            return Json(tips);
        }

        IEnumerable<dynamic> SetDepartment(IEnumerable<dynamic> list)
        {
            var bll = new MemberBLL(MvcContext.DbContext);
            var departmentBll = new DepartmentBLL(MvcContext.DbContext);
            // Each row must be a dictionary holding an int Uid; otherwise the cast throws. For
            // example, Uid 7 whose member has DepartmentId 3 gets GetName(3). A missing member, a
            // null department or department 0 gives "".
            foreach (IDictionary<string, object> item in list)
            {
                var uid = (int)(item["Uid"]);
                var member = bll.GetData(uid, "DepartmentId");
                if (member != null)
                {
                    int? departmentId = member.DepartmentId;
                    if (departmentId.HasValue && departmentId.Value != 0)
                    {
                        item["Department"] = departmentBll.GetName((int)departmentId);
                        // Skips the fallback below so the name just set is kept.
                        continue;
                    }
                }
                item["Department"] = "";
            }

            return list;
        }

        /// <summary>
        /// For example, siteId "1,2" adds adminSiteIds ",1,2,". Empty or missing values add no key,
        /// and the original keys stay in the collection.
        /// </summary>
        void SetSearch()
        {
            var collection = MvcContext.Data;
            string adminSiteIds = collection["siteId"];
            if (!string.IsNullOrEmpty(adminSiteIds))
            {
                adminSiteIds = "," + adminSiteIds + ",";
                collection["adminSiteIds"] = adminSiteIds;
            }
            string strMemberGroupIds = collection["memberGroupId"];
            if (!string.IsNullOrEmpty(strMemberGroupIds))
            {
                strMemberGroupIds = "," + strMemberGroupIds + ",";
                collection["adminMemberGroupIds"] = strMemberGroupIds;
            }
            string strRoleIds = collection["roleId"];
            if (!string.IsNullOrEmpty(strRoleIds))
            {
                strRoleIds = "," + strRoleIds + ",";
                collection["roleIds"] = strRoleIds;
            }
        }

        [HttpPost]
        public override JsonResult Delete(FormCollection form)
        {
            MvcContext.Data = form;
            AdministratorBLL bll = new AdministratorBLL(MvcContext.DbContext);

            // The ids field is tried first. When it yields an empty string, the single id field is
            // used instead.
            string sids = StringHelper.Unique<int>(form["ids"], "", true);
            if (sids == "")
            {
                sids = StringHelper.Unique<int>(form["id"], "", true);
            }
            var tips = bll.Delete(sids);
            return Json(tips);
        }

        /// <summary>
        /// 编辑保存完成后，更新信息
        /// </summary>
        void FuncEditExecuted()
        {
            var data = MvcContext.Data;
            int id = StringHelper.Format<int>(data["id"], "");
            string adminSiteIds = StringHelper.Format<string>(data["adminSiteIds"], "");
            int uid = StringHelper.Format<int>(data["uid"], "");
            var loginingUserBLL = new LoginingUserBLL(MvcContext.DbContext);
            // The logining-user data for uid is refreshed before SetDefaultId runs with the record
            // id and its adminSiteIds string.
            loginingUserBLL.UpdateData(uid);
            AdministratorBLL bll = new AdministratorBLL(MvcContext.DbContext);
            bll.SetDefaultId(id, adminSiteIds);
        }
        #region 权限管理
        #region 常规权限管理

        /// <summary>
        /// Exempt from the menu-item permission check, like the department selector.
        /// </summary>
        [ValsaLia.Utils.NotCheckMenuItemPermissions]
        [HttpGet]
        public ActionResult Select()
        {
            return View();
        }

        #endregion

        #region 信息权限管理
        /// <summary>
        /// 信息访问权限表单页
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        public ActionResult InfoPermission()
        {
            // The same view is returned by DepartmentController, with the uid as the target here.
            return View("/Areas/Admin/Views/User/Permission/infoPermission.cshtml");
        }

        /// <summary>
        /// 获取已有记录
        /// </summary>
        /// <param name="siteId"></param>
        /// <param name="uid"></param>
        /// <param name="infoTableId"></param>
        /// <returns></returns>
        [HttpGet]
        public JsonResult GetInfoPermission(int siteId, int uid, int infoTableId)
        {
            // The Administrator type makes uid the permission target, where the department version
            // uses departmentId.
            var bll = new PermissionInformationSetBLL(InformationPermissionType.Administrator, MvcContext.DbContext);
            var result = bll.GetInformationPermission(siteId, uid, infoTableId);
            return Json(result);
        }

        /// <summary>
        /// 保存处理信息权限数据
        /// </summary>
        /// <param name="permissionInformationModel"></param>
        /// <returns></returns>
        [HttpPost]
        [UpdateInformationPermissionCache]

        public JsonResult SaveInfoPermission(PermissionInformationModel permissionInformationModel)
        {
            // Saves with the Administrator type, and UpdateInformationPermissionCache is applied
            // to this action.
            var bll = new PermissionInformationSetBLL(InformationPermissionType.Administrator, MvcContext.DbContext);
            var tips = bll.Save(permissionInformationModel);
            return Json(tips);
        }
        #endregion
        #endregion
    }
}
