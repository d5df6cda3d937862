using System.Web.Mvc;
using ValsaLia.BLL;
using ValsaLia.Utils;
using ValsaLia.Web.Areas.Controllers;

namespace ValsaLia.Web.Areas.Member.Controllers
{
    /// <summary>
    /// 会员注册
    /// </summary>
    public class RegController : AreasBaseController
    {
        /// <summary>
        /// 注册页：字段、可注册会员组由 Reg.Config 放入 ViewBag
        /// </summary>
        [Reg.Config]
        [HttpGet]
        public ActionResult Index()
        {
            return View();
        }

        /// <summary>
        /// 注册：Reg.Validate 验过开放、验证码、邮件/短信验证码后，按默认状态及邮箱/手机绑定状态注册
        /// </summary>
        [Reg.Validate]
        [HttpPost]
        public JsonResult Index(FormCollection form)
        {
            int defaultState = ViewBag.DefaultState;
            byte emailState = ViewBag.EmailState;
            byte mobileState = ViewBag.MobileState;
            TipsInfo tipsInfo = new MemberRegBLL().Reg(form, defaultState, emailState, mobileState);
            return Json(tipsInfo);
        }
    }
}
