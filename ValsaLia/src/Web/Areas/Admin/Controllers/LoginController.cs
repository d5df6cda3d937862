using System.Web.Mvc;
using ValsaLia.BLL;
using ValsaLia.Common;
using ValsaLia.Utils;
using ValsaLia.Web.Areas.Admin.Views.Login;
using ValsaLia.Web.Areas.Controllers;
using ValsaLia.Web.Filter;

namespace ValsaLia.Web.Areas.Admin.Controllers
{
    /// <summary>
    /// 后台登录、退出（AdminPermissionAuthority 未登录时转到 {AdminPath}/login/）
    /// </summary>
    public class LoginController : AreasBaseController
    {
        /// <summary>
        /// 登录页：记下来访 IP（之后未登录访问后台时转回登录页）
        /// </summary>
        [HttpGet]
        public ActionResult Index()
        {
            new AdminLoginBLL(DbHelper.DbContext()).AddCredibleIp();
            var config = ConfigModelBase<SystemConfig>.Get();
            return View(new LoginViewModel
            {
                AuthenticationCode = config.AdminAuthenticationCode,
                LoginBase64Encrypt = config.LoginBase64Encrypt
            });
        }

        /// <summary>
        /// 登录：account、password（及设置要求的 code、mobile、smsCode），账号或密码错误时计入锁定次数
        /// </summary>
        [HttpPost]
        [CheckLoginSecurity(FromEnum = FromEnum.Admin)]
        public JsonResult Index(FormCollection form)
        {
            var context = new MvcControllerContext { Data = form };
            TipsInfo tipsInfo = new AdminLoginBLL(context.DbContext).Login(context);
            if (tipsInfo.State == 0 && tipsInfo.Description == "error")
            {
                new MemberLockBLL(context.DbContext).RecordErrorTimes(form["account"], FromEnum.Admin, Request.Browser.Browser);
            }
            else if (tipsInfo.State == 1)
            {
                // the login log (logType 6, as MyLogin's LoginLog lists it) in the web log
                LogHelper.SaveLog(WebLogTypeEnum.管理后台, "管理员" + form["account"] + "登录成功", tipsInfo.Data as CurrentUser, Request.RawUrl, CommonHelper.ClientIP());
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
            return Redirect(UserApiHelper.LoginUrl(true) + "/login/");
        }
    }
}
