/*
 * Admin endpoints for a member group's per-table information permissions. index validates the
 * group before rendering the settings page. The page fetches one table's permissions from GetSet
 * and posts changes to SaveSet, which forwards the entire form to MemberGroupInfoPermissionsBLL.
 */
using System;
using System.Web;
using System.Web.Mvc;
using ValsaLia.Utils;
using ValsaLia.BLL;


namespace ValsaLia.Web.Areas.Admin.Controllers
{
    public class MemberGroupInfoPermissionsController : BaseController
    {
        public MemberGroupInfoPermissionsController()
            : base("User/MemberGroup/")
        {
        }

        #region 用户组添加、编辑时获取的数据
        /// <summary>
        ///  新增编辑时候 获取权限列表数据
        /// </summary>
        [HttpGet]
        public JsonResult GetSet()
        {
            // Both values come from the query string and are parsed to int. The guards below treat
            // 0 as invalid, so both ids must be non-zero.
            int memberGroupId = StringHelper.Format<int>(Request.QueryString["memberGroupId"], "");
            int tableId = StringHelper.Format<int>(Request.QueryString["tableId"], "");
            if (memberGroupId == 0)
            {
                throw new Exception("无效的memberGroupId参数！");
            }
            if (tableId == 0)
            {
                throw new Exception("无效的tableid参数！");
            }

            // Permissions are read for one member group and one table together.
            var infoPermissionsJson = new MemberGroupInfoPermissionsBLL().GetData(memberGroupId, tableId);


            return Json(infoPermissionsJson);
        }
        #endregion

        #region 信息权限设置
        /// <summary>
        /// 信息权限设置
        /// </summary>
        [HttpGet]
        public ActionResult index()
        {
            int memberGroupId = StringHelper.Format<int>(Request.QueryString["memberGroupId"], ""); ;
            if (memberGroupId == 0)
            {
                throw new Exception("无效的memberGroupId参数！");
            }
            // An id that parses but names no existing group fails here, before any view is
            // rendered.
            bool isExist = new MemberGroupBLL().IsExists(memberGroupId);
            if (isExist == false)
            {
                throw new Exception("memberGroupId值错误！");
            }

            return View();
        }

        /// <summary>
        /// 保存权限设置
        /// </summary>
        [HttpPost]
        public JsonResult SaveSet(FormCollection form)
        {
            // The BLL gets the raw form unvalidated. Success is reported with a default TipsInfo,
            // and any exception from Set propagates.
            new MemberGroupInfoPermissionsBLL().Set(form);

            return Json(new TipsInfo());
        }

        #endregion
    }
}
