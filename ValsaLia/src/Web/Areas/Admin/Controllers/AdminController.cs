/*
 * Admin user management built on the generic table controller for pa_admin, with custom add and
 * hooks around edit, delete and list. Add skips the base flow and hands the posted form to
 * AdminBLL. The other steps are private methods that the constructor registers as base-controller
 * callbacks. The callbacks share the request's MvcContext, reading and rewriting MvcContext.Data
 * in place and reporting failure through MvcContext.TipsInfo.
 */
using ValsaLia.BLL;
using ValsaLia.Utils;
using ValsaLia.Utils.ORM;
using System.Web;
using System.Web.Mvc;
using System.Collections.Generic;
using System.Collections;

namespace ValsaLia.Web.Areas.Admin.Controllers
{
    /// <summary>
    /// 管理员功能控制器
    /// </summary>
    public class AdminController : DefaultBaseController
    {
        private AdminBLL _AdminBll;
        public AdminController()
            : base("pa_admin", "User")
        {
            _AdminBll = new AdminBLL();
            // These callbacks run inside the base controller's edit, delete and list flows, so the
            // base decides when and whether they fire.
            EditExecuting = SetRelative;
            EditExecuted = UpdateLoginUser;
            DeleteExecuted = DeleteRelative;
            ListDataExecuting = SetSearch;
        }

        /// <summary>
        /// 添加管理员
        /// </summary>
        /// <param name="form"></param>
        /// <returns></returns>
        [HttpPost, ValidateInput(false)]
        public override JsonResult Add(FormCollection form)
        {
            // The form is stored in MvcContext.Data before the BLL call because AdminBLL.Add takes
            // its input from that shared data.
            MvcContext.Data = form;
            TipsInfo tips = _AdminBll.Add(MvcContext.Data);
            return Json(tips);
        }

        /// <summary>
        /// 对查询条件做些格式处理
        /// </summary>
        private void SetSearch()
        {
            var Data = MvcContext.Data;
            string siteIds = Data["siteIds"];
            //站点v1.2用逗号分隔的字符形式(eg:",1,2,")
            if (!string.IsNullOrEmpty(siteIds))
            {
                // The stored form keeps a comma on each side, for example "1,2" becomes ",1,2,",
                // and an empty value is left unchanged.
                siteIds = "," + siteIds + ",";
                Data["siteIds"] = siteIds;
            }
        }

        private void GetEditRelative()
        {

            DataBaseContext DbContext = MvcContext.DbContext;
            var dal = new GetDataBLL();
            var detailData = EditDetailData;
            string siteIds = detailData.SiteIds;
            string memberGroupIds = detailData.MemberGroupIds;
            int defaultSiteId = detailData.DefaultSiteId;
            // Each ViewBag entry is the parsed JSON list of name fields for the given ids from
            // pa_site or pa_member_group, for use by the edit view.
            ViewBag.DefaultSiteId = JsonHelper.JsonParse<IEnumerable<object>>(dal.LoadListByIds(DbContext, "pa_site", "name", defaultSiteId.ToString()));
            ViewBag.SiteIds = JsonHelper.JsonParse<IEnumerable<object>>(dal.LoadListByIds(DbContext, "pa_site", "name", siteIds));
            ViewBag.MemberGroupIds = JsonHelper.JsonParse<IEnumerable<object>>(dal.LoadListByIds(DbContext, "pa_member_group", "name", memberGroupIds));
        }
        private void SetRelative()
        {
            var Data = MvcContext.Data;
            string siteIds = Data["siteIds"];
            //站点v1.2用逗号分隔的字符形式(eg:",1,2,")
            if (!string.IsNullOrEmpty(siteIds))
            {
                siteIds = "," + siteIds + ",";
                Data["siteIds"] = siteIds;
            }
            // The role is checked after siteIds is rewritten, so Data is already reformatted even
            // when the role lookup fails.
            int RoleId = StringHelper.Format<int>(Data["roleId"], "");
            if(!new RoleBLL().IsExists(RoleId))
            {
                // Failure is only flagged on the shared TipsInfo with state 0 and a message, and
                // no exception is thrown.
                MvcContext.TipsInfo.State = 0;
                MvcContext.TipsInfo.Msg = "角色不存在！";
            }
        }

        /// <summary>
        /// 修改成功后，更新登录用户信息
        /// </summary>
        private void UpdateLoginUser()
        {
            // Uses the uid posted with the edit, so login data is refreshed for the edited admin
            // and not for the current user.
            int Uid = StringHelper.Format<int>(MvcContext.Data["uid"], "");
            new LoginingUserBLL(MvcContext.DbContext).UpdateData(Uid);
        }

        /// <summary>
        /// 删除相关的数据
        /// </summary>
        private void DeleteRelative()
        {
            int Uid = StringHelper.Format<int>(MvcContext.Data["uid"], "");
            // The delete has already run when this hook executes, so related rows are removed for
            // the same posted uid.
            _AdminBll.DeleteUid(Uid);
        }

        [NotCheckMenuItemPermissions]
        [HttpGet]
        public ActionResult Select()
        {
            return View();
        }
    }
}
