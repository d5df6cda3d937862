/*
 * Sends and checks email verification codes. Send decodes the token and email from base64 and lets
 * CheckToken decide whether to go on. It then leaves the sending to EmailCodeBLL and logs a send
 * only when it succeeds. Validate passes its parameters as they are to EmailCodeBLL and returns
 * that result as JSON.
 */
using ValsaLia.BLL;
using ValsaLia.Common;
using ValsaLia.Utils;
using System.Web;
using System.Web.Mvc;

namespace ValsaLia.Web.Areas.E.Controllers
{
    /// <summary>
    /// 邮件验证码相关操作类
    /// </summary>
    public class EmailCodeController : CodeBaseController
    {
        /// <summary>
        /// 发送验证码
        /// </summary>
        /// <param name="form">提交表单 token=token;email=邮箱</param>
        /// <returns></returns>
        [HttpPost]
        public JsonResult Send(FormCollection form)
        {
            string token = form["token"];
            string email = form["email"];
            // Both form fields arrive base64-encoded. CheckToken and the sender only ever see the
            // decoded values.
            token = StringHelper.Base64Decode(token);
            email = StringHelper.Base64Decode(email);            
            TipsInfo tipsInfo = this.CheckToken(token);
            if (tipsInfo.State == 0)
            {
                return Json(tipsInfo);
            }
            EmailCodeBLL emailCodeBLL = new EmailCodeBLL();
            var user = ViewBag.CurrentUser;
            tipsInfo = emailCodeBLL.Send(email);
            // A State of 1 means success. The log entry records the email, the current user, the
            // raw URL and the client IP; failed sends are returned without one.
            if(tipsInfo.State ==1)
            {
                LogHelper.SaveLog(typeof(LogHelper), WebLogTypeEnum.Other, "邮件验证码请求" + email, user, Request.RawUrl, CommonHelper.ClientIP());
            }
            return Json(tipsInfo);
        }

        /// <summary>
        /// 验证码
        /// </summary>
        /// <param name="email">邮箱地址</param>
        /// <param name="emailCode">验证码</param>
        /// <returns></returns>
        [HttpPost]
        public JsonResult Validate(string email, string emailCode)
        {

            EmailCodeBLL emailCodeBLL = new EmailCodeBLL();            
            TipsInfo tipsInfo = emailCodeBLL.Validate(email, emailCode);
            return Json(tipsInfo);

        }
    }
}
