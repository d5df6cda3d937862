/*
 * Handles SMS verification codes for the E area over JSON POST. There are two ways to send a code.
 * Send takes a token and a phone number, both Base64-encoded. SendByAccount first checks an
 * account and password against the pa_member table to find which phone to text. Both paths hand
 * the number to SmsCodeBLL.Send and write a log entry only when sending succeeds. Validate checks
 * a submitted code for a number through the same business class and returns its verdict unchanged.
 */
using ValsaLia.BLL;
using ValsaLia.Common;
using ValsaLia.Utils;
using ValsaLia.Utils.ORM;
using System.Web.Mvc;

namespace ValsaLia.Web.Areas.E.Controllers
{
    public class SmsCodeController : CodeBaseController
    {

        /// <summary>
        /// 手机发送短信
        /// </summary>
        [HttpPost]
        public JsonResult Send(FormCollection form)
        {
            TipsInfo tips = new TipsInfo();
            string token = form["token"];
            string mobile = form["mobile"];

            // Both values are decoded before the token is checked, so CheckToken sees the decoded
            // token.
            token = StringHelper.Base64Decode(token);
            mobile = StringHelper.Base64Decode(mobile);
            // Any Error state from the inherited token check ends the request before an SMS is
            // attempted.
            tips = CheckToken(token);
            if (tips.State == (int)TipsState.Error)
                return Json(tips);


            SmsCodeBLL smsCodeBLL = new SmsCodeBLL();
            // CurrentUser comes from ViewBag as a dynamic value and is only passed on to the log.
            dynamic currentUser = this.ViewBag.CurrentUser;

            tips = smsCodeBLL.Send(mobile);
            if (tips.State == (int)TipsState.Success)
            {
                LogHelper.SaveLog(typeof(LogHelper), WebLogTypeEnum.Insert, "短信验证码请求" + mobile, currentUser, Request.RawUrl, CommonHelper.ClientIP());
            }
            return Json(tips);
        }


        /// <summary>
        /// 通过账号获取手机短信
        /// </summary>
        [HttpPost]
        public JsonResult SendByAccount(FormCollection form)
        {
            TipsInfo tips = new TipsInfo();
            // A missing field becomes an empty string. Splitting gives one part, so it is
            // rejected. "bob,pw,x" gives three parts and is rejected too. A comma inside the
            // password therefore also fails this check.
            string[] attach = (form["attach"] ?? "").Split(',');
            if (attach.Length != 2)
            {
                tips.State = (int)TipsState.Error;
                tips.Msg = "请填写账号和密码!";
                return Json(tips);
            }

            string username = attach[0];
            string password = attach[1];
            if (string.IsNullOrEmpty(username))
            {
                tips.State = (int)TipsState.Error;
                tips.Msg = "账号填写错误!";
                return Json(tips);
            }

            if (string.IsNullOrEmpty(password))
            {
                tips.State = (int)TipsState.Error;
                tips.Msg = "密码填写错误!";
                return Json(tips);
            }

            string mobile = "";
            // A name that passes the phone check is matched against the mobile column, and that
            // number is the one texted.
            if (StringHelper.IsMobile(username))
            {
                DataBaseContext mobileContext = DbHelper.DbContext();
                mobileContext.AddDbParamter("mobile", username);
                // Passwords are compared as MD5 hashes, so the stored column must hold the same
                // hash form.
                mobileContext.AddDbParamter("password", EncryptHelper.MD5(password));
                dynamic mobileMember = QueryToDynamic.QueryFirst(mobileContext, "pa_member", "mobile", $"mobile=@mobile and password=@password");
                if (mobileMember == null)
                {
                    tips.State = (int)TipsState.Error;
                    tips.Msg = "账号或密码填写错误!";
                    return Json(tips);
                }
                mobile = username;
            }
            else if (StringHelper.IsUserName(username))
            {
                DataBaseContext dbContext = DbHelper.DbContext();
                password = EncryptHelper.MD5(password);
                dbContext.AddDbParamter("username", username);
                dbContext.AddDbParamter("password", password);
                // Only the mobile column is selected. It is read back as member.Mobile to pick the
                // destination number.
                dynamic member = QueryToDynamic.QueryFirst(dbContext, "pa_member", "mobile", $"username=@username and password=@password");
                if (member == null)
                {
                    tips.State = (int)TipsState.Error;
                    tips.Msg = "账号或密码填写错误!";
                    return Json(tips);
                }
                mobile = member.Mobile;
                // An account found but with no valid phone on record gets its own message rather
                // than a credentials error.
                if (!StringHelper.IsMobile(mobile))
                {
                    tips.State = (int)TipsState.Error;
                    tips.Msg = "当前账号还未绑定手机!";
                    return Json(tips);
                }
            }
            else
            {
                tips.State = (int)TipsState.Error;
                tips.Msg = "账号填写错误!";
                return Json(tips);
            }
            SmsCodeBLL smsCodeBLL = new SmsCodeBLL();
            dynamic currentUser = this.ViewBag.CurrentUser;

            tips = smsCodeBLL.Send(mobile);
            if (tips.State == (int)TipsState.Success)
            {
                // The resolved number is returned so the client knows where the code went, which
                // matters when a username was entered.
                tips.Data = new { mobile = mobile };
                LogHelper.SaveLog(typeof(LogHelper), WebLogTypeEnum.Insert, "短信验证码请求" + mobile, currentUser, Request.RawUrl, CommonHelper.ClientIP());
            }
            return Json(tips);
        }


        [HttpPost]
        public JsonResult Validate(string mobile, string smsCode)
        {
            // Uses the SendCodeBaseBLL type, so Validate goes through that type's member as
            // implemented by SmsCodeBLL.
            SendCodeBaseBLL smsCodeBLL = new SmsCodeBLL();
            TipsInfo tips = smsCodeBLL.Validate(mobile, smsCode);
            return Json(tips);
        }
    }
}
