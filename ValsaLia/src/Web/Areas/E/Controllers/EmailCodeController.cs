/*
 * Sends and checks email verification codes and answers with JSON tips. Send base64-decodes the
 * posted token and email, then runs the inherited CheckToken on the plain token and returns its
 * tip at once on error. Otherwise EmailCodeBLL sends the code, and a successful send is logged
 * with the current user, request URL and client IP.
 */
using ValsaLia.BLL;
using ValsaLia.Common;
using ValsaLia.Utils;
using System.Web;
using System.Web.Mvc;

namespace ValsaLia.Web.Areas.E.Controllers
{
    public class EmailCodeController : CodeBaseController
    {

        [HttpPost]
        public JsonResult Send(FormCollection form)
        {
            string token = form["token"];
            string email = form["email"];

            token = StringHelper.Base64Decode(token);
            email = StringHelper.Base64Decode(email);
            // Only an error state stops the request here; any other state carries on to sending.
            TipsInfo tip = CheckToken(token);
            if (tip.State == (int)TipsState.Error)
            {
                return Json(tip);
            }
            EmailCodeBLL emailCodeBLL = new EmailCodeBLL();
            var currenUser = ViewBag.CurrentUser;
            tip = emailCodeBLL.Send(email);
            if (tip.State == (int)TipsState.Success)
            {
                LogHelper.SaveLog(typeof(LogHelper), WebLogTypeEnum.OPERATE_LOG, "邮件验证码请求" + email, currenUser, Request.RawUrl, CommonHelper.ClientIP());
            }
            return Json(tip);
        }

        [HttpPost]
        public JsonResult Validate(string email, string emailCode)
        {
            SendCodeBaseBLL emailCodeBLL = new EmailCodeBLL();
            TipsInfo tip = emailCodeBLL.Validate(email, emailCode);
            return Json(tip);
        }




    }
}
