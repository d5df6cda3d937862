/*
 * Sends and checks SMS verification codes. Send decodes the token and mobile number from base64,
 * requires CheckToken to pass, then leaves the sending to SmsCodeBLL and logs successful sends.
 * Validate passes the mobile number and code straight to SmsCodeBLL and returns its result as
 * JSON.
 */
using System.Web;
using System.Web.Mvc;
using ValsaLia.Utils;
using ValsaLia.BLL;
using ValsaLia.Common;

namespace ValsaLia.Web.Areas.E.Controllers
{
    /// <summary>
    /// 短信验证码相关操作类
    /// </summary>
    public class SmsCodeController : CodeBaseController
    {
        /// <summary>
        /// 发送验证码
        /// </summary>
        /// <param name="form">提交表单 token=token;mobile=手机号码</param>
        /// <returns></returns>
        [HttpPost]
        public JsonResult Send(FormCollection form)
        {
            // This initial value is always replaced by the CheckToken result before any use.
            TipsInfo tipsInfo = new TipsInfo();

            string token = form["token"];   
            string mobile = form["mobile"];
            // Both fields arrive base64-encoded. The token is checked, and the number is sent to,
            // only in decoded form.
            token = StringHelper.Base64Decode(token);
            mobile = StringHelper.Base64Decode(mobile);
            tipsInfo = this.CheckToken(token);
            if (tipsInfo.State == 0)
            {
                return Json(tipsInfo);
            }
            SmsCodeBLL smsCodeBLL = new SmsCodeBLL();
            var user = ViewBag.CurrentUser;
            tipsInfo = smsCodeBLL.Send(mobile);
            // Only a State of 1 is logged, with the mobile number, the current user, the raw URL
            // and the client IP.
            if(tipsInfo.State ==1)
            {
                LogHelper.SaveLog(typeof(LogHelper), WebLogTypeEnum.Other, "短信验证码请求" + mobile, user, Request.RawUrl, CommonHelper.ClientIP());
            }
            return Json(tipsInfo);
        }
        /// <summary>
        /// 验证码
        /// </summary>
        /// <param name="mobile">手机号码</param>
        /// <param name="smsCode">验证码</param>
        /// <returns></returns>
        [HttpPost]
        public JsonResult Validate(string mobile, string smsCode)
        {
            SmsCodeBLL emailCodeBLL = new SmsCodeBLL();            
            TipsInfo tipsInfo = emailCodeBLL.Validate(mobile, smsCode);
            return Json(tipsInfo);
        }
    }
}
