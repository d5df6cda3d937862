using System.Web.Mvc;
using ValsaLia.BLL;
using ValsaLia.Common;
using ValsaLia.Utils;
using ValsaLia.Web.Areas.Controllers;
using ValsaLia.Web.Filter;

namespace ValsaLia.Web.Areas.Member.Controllers
{
    /// <summary>
    /// 会员登录、退出（MemberPermissionAuthority 未登录时转到 member/login/）
    /// </summary>
    public class LoginController : AreasBaseController
    {
        /// <summary>
        /// 登录页
        /// </summary>
        [Login.Config]
        [HttpGet]
        public ActionResult Index()
        {
            return View();
        }

        /// <summary>
        /// 登录：account、password（或 SmsLogin、mobile、SmsCode；设置要求时 VerificationCode），账号或密码错误时计入锁定次数
        /// </summary>
        [Login.Validate]
        [HttpPost]
        [CheckLoginSecurity(FromEnum = FromEnum.Member)]
        public JsonResult Index(FormCollection form)
        {
            var context = new MvcControllerContext { Data = form };
            TipsInfo tipsInfo = new MemberLoginBLL(context.DbContext).Login(context);
            if (tipsInfo.State == 0 && tipsInfo.Description == "error")
            {
                new MemberLockBLL(context.DbContext).RecordErrorTimes(form["account"], FromEnum.Member, Request.Browser.Browser);
            }
            else if (tipsInfo.State == 1)
            {
                // the login log (logType 6) that MyLogin's LoginLogList lists, as the admin login writes it
                LogHelper.SaveLog(WebLogTypeEnum.管理后台, "会员" + form["account"] + "登录成功", tipsInfo.Data as CurrentUser, Request.RawUrl, CommonHelper.ClientIP());
            }
            return Json(tipsInfo);
        }

        /// <summary>
        /// 退出登录，回到登录页
        /// </summary>
        [HttpGet]
        public ActionResult Logout()
        {
            new LoginingUserBLL(DbHelper.DbContext()).Exit();
            return Redirect(UserApiHelper.LoginUrl(false) + "/login/");
        }
    }
}
