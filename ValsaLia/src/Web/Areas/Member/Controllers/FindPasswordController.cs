/*
 * Runs a password-recovery flow for anonymous members as a sequence of pages. The Index post looks
 * up the submitted account, Confirm checks the submitted form, and ModifyPassword changes the
 * password. Each post builds its own FindPasswordBLL on a fresh DbHelper context and returns its
 * TipsInfo as JSON. The Confirm and ModifyPassword pages are shown only when
 * FindPasswordBLL.GetCurrentTask finds a task for their step, so the steps must be taken in order.
 */
using ValsaLia.BLL;
using ValsaLia.Common;
using ValsaLia.Utils;
using ValsaLia.Web.Filter;
using System;
using System.Collections.Specialized;
using System.Web.Mvc;

namespace ValsaLia.Web.Areas.Member.Controllers
{
    /// <summary>
    /// 找回密码
    /// </summary>
    [AllowAnonymous]
    public class FindPasswordController : BaseController
    {
        [FindPassword.Config]
        [HttpGet]
        [MemberCenterConfig]
        public ActionResult Index()
        {
            return View();
        }

        [FindPassword.FirstValidate]
        [HttpPost]
        public JsonResult Index(FormCollection form)
        {
            TipsInfo tipsinfo = new TipsInfo();
            FindPasswordBLL findPasswordBLL = new FindPasswordBLL(DbHelper.DbContext());
            // Reads the "account" form field by name from the posted form.
            string username = ((NameValueCollection)form)["account"];

            tipsinfo = findPasswordBLL.FindUser(username);
            VerificationCodeBLL verificationCodeBLL = new VerificationCodeBLL();
            // The verification code is removed after every lookup, whether or not FindUser found
            // the user.
            verificationCodeBLL.Remove();
            return Json(tipsinfo);
        }

        [FindPassword.Config]
        [HttpGet]
        [MemberCenterConfig]
        public ActionResult Confirm(string findToken)
        {
            // A null task means there is no task for this step, so the visitor is sent back to the
            // member area's default page.
            ViewBag.FindUser = FindPasswordBLL.GetCurrentTask(FindPasswordActEnum.验证身份);
            if (ViewBag.FindUser == null)
            {
                return RedirectToRoute("MemberRoute", new { controller = "Default", action = "Index" });
            }
            return View();
        }

        [HttpPost]
        public JsonResult Confirm(FormCollection form)
        {
            FindPasswordBLL findPasswordBLL = new FindPasswordBLL(DbHelper.DbContext());
            // The browser type from the request is passed along with the form to Validate.
            var tipsInfo = findPasswordBLL.Validate(form, Request.Browser.Type);
            return Json(tipsInfo);
        }

        [HttpGet]
        [MemberCenterConfig]
        public ActionResult ModifyPassword()
        {
            // Same guard as Confirm, but for the 修改密码 step.
            ViewBag.FindUser = FindPasswordBLL.GetCurrentTask(FindPasswordActEnum.修改密码);
            if (ViewBag.FindUser == null)
            {
                return RedirectToRoute("MemberRoute", new { controller = "Default", action = "Index" });
            }
            return View();
        }

        [HttpPost]
        public JsonResult ModifyPassword(FormCollection form)
        {
            FindPasswordBLL findPasswordBLL = new FindPasswordBLL(DbHelper.DbContext());
            var tipsInfo = findPasswordBLL.ModifyPassword(form);
            return Json(tipsInfo);
        }

        [HttpGet]
        [MemberCenterConfig]
        public ActionResult Success()
        {
            return View();
        }
    }
}
