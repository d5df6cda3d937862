/*
 * Home controller of the member back office. Index and Home render views whose ViewBag data is
 * prepared by their filters. GetWebNotice returns member notices as JSON, and
 * CheckMustFillInformation returns JSON saying whether required information is missing.
 */
using ValsaLia.BLL;
using ValsaLia.Common;
using ValsaLia.Utils;
using ValsaLia.Utils.ORM;
using ValsaLia.Web.Filter;
using System;
using System.Web;
using System.Web.Mvc;

namespace ValsaLia.Web.Areas.Member.Controllers
{
    public class DefaultController : BaseController
    {
        /// <summary>
        /// 后台默认页
        /// </summary>
        /// <returns></returns>
        [Default]
        [MemberCenterConfig]
        [CanAdminTable(PermissionType = InformationPermissionType.Examine)]
        [HttpGet]
        public ActionResult Index()
        {
            // The view relies on the menu the Default filter placed in ViewBag.Menu.
            return View();
        }


        [MemberCenterConfig]
        [CurrentUserInfo]
        [HttpGet]
        public ActionResult Home()
        {
            return View();
        }

        /// <summary>
        /// 后台站点公告
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        public JsonResult GetWebNotice()
        {
            int number = StringHelper.Format<int>(Request.QueryString["number"]);
            // A parsed value of 0 falls back to 8 notices, while ?number=5 asks for 5.
            if (number == 0) number = 8;
            var noticeBLL = new NoticeBLL(DbHelper.DbContext());
            var noticeList = noticeBLL.GetMemberNotice(number);
            return Json(noticeList);
        }

        /// <summary>
        /// 检查必填信息
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        public JsonResult CheckMustFillInformation()
        {
            TipsInfo info = new TipsInfo();
            int uid = CurrentUser.Uid;
            LoginingUserEventLogBLL loginingUserEventLogBLL = new LoginingUserEventLogBLL(DbHelper.DbContext());
            // Only a failed check changes the reply, setting State 0 and Msg "no"; otherwise
            // TipsInfo is returned as constructed.
            if (!loginingUserEventLogBLL.CheckMustFillInformation(uid))
            {
                info.State = 0;
                info.Msg = "no";
            }
            return Json(info);
        }
    }
}
