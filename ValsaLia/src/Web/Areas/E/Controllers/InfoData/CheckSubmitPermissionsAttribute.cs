/*
 * Guards guest submissions to the info table named by the "table" query parameter, with extra
 * per-table steps read once from /config/GuestPostAop.json into a static list shared by all
 * requests. Before the action, CheckSubmitPermissions checks that the table exists and allows
 * guest submits, then checks the captcha, login, SMS code and email code in turn. The first
 * failure sets a rejecting result through NoPermission, and MVC then skips the action. After the
 * action, if it ran without an exception and returned a TipsInfo with State 1, OnActionExecuted
 * discards the used SMS and email codes and sends any configured SMS or email.
 */
using ValsaLia.BLL;
using ValsaLia.Common;
using ValsaLia.Utils;
using ValsaLia.Utils.ORM;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Web.Mvc;

using EmailHelper = ValsaLia.Common.EmailHelper;
using SmsHelper = ValsaLia.Common.SmsHelper;

namespace ValsaLia.Web.Areas.E.Controllers.InfoData
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, Inherited = false)]
    public class CheckSubmitPermissionsAttribute : ActionFilterAttribute
    {
        /// <summary>
        /// Per-table descriptors, loaded once by the static constructor and only read afterwards.
        /// </summary>
        static IEnumerable<GuestPostAopDescriptor> guestPostAopDescriptors;
        static CheckSubmitPermissionsAttribute()
        {
            guestPostAopDescriptors = JsonHelper.DeserializeObject<IEnumerable<GuestPostAopDescriptor>>(ValsaLia.Utils.IOHelper.ReadFile("/config/GuestPostAop.json"));
            if (guestPostAopDescriptors == null)
            {
                // A missing or null JSON result leaves an empty list, so every descriptor lookup
                // finds nothing and only the table-level checks apply.
                guestPostAopDescriptors = new List<GuestPostAopDescriptor>();
            }
        }
        public override void OnActionExecuting(ActionExecutingContext filterContext)
        {
            CheckSubmitPermissions(filterContext);
        }

        public override void OnActionExecuted(ActionExecutedContext filterContext)
        {
            if (filterContext.Exception != null) return; // no TipsInfo: the action's error stands
            string table = StringHelper.Format(filterContext.RequestContext.HttpContext.Request.QueryString["table"], "");
            NameValueCollection nvc = filterContext.HttpContext.Request.Form;

            // The action's reply is read as a TipsInfo, and its State gates all follow-up work
            // below.
            TipsInfo tips = (TipsInfo)(filterContext.Result as JsonResult).Data;
            // Table names match case-insensitively; if several descriptors share a name, the first
            // one wins.
            GuestPostAopDescriptor gpad =guestPostAopDescriptors.Where(c => c.Table.Equals(table, StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
            if (gpad == null)
            {
                return;
            }
            // SMS follow-up happens only when a mobile field is configured and the action reported
            // success with State 1.
            if (!string.IsNullOrEmpty(gpad.MobileFormId) && tips.State == 1)
            {
                string mobile = nvc[gpad.MobileFormId];
                
                //手机验证
                if (gpad.SmsValidation && mobile.IsMobile())
                {
                    // Discards the stored code for this number once the submission has succeeded,
                    // after it was checked before the action.
                    new SmsCodeBLL().Remove(mobile);
                }
                //后置处理短信验证
                if (!string.IsNullOrEmpty(gpad.SmsTemplateCode)&& mobile.IsMobile())
                {
                    // Stays empty when no parameter field is configured, and SendSms still runs.
                    string smsparamters = "";
                    if (!string.IsNullOrEmpty(gpad.SmsParamtersFormId))
                    {
                        smsparamters = nvc[gpad.SmsParamtersFormId];
                    }
                    SmsHelper.SendSms(mobile, gpad.SmsTemplateCode, smsparamters);
                }
            }
            //邮箱验证码
            if (!string.IsNullOrEmpty(gpad.EmailFormId)&&tips.State==1)
            {
                string email = nvc[gpad.EmailFormId];
                //邮箱验证
                if (gpad.EmailValidation && email.IsEmail())
                {
                    new EmailCodeBLL().Remove(email);
                }
                //后置处理邮件发送
                if (!string.IsNullOrEmpty(gpad.EmailSubjectFormId) && !string.IsNullOrEmpty(gpad.EmailBodyFormId) && email.IsEmail())
                {
                    string subject = nvc[gpad.EmailSubjectFormId];
                    string body = nvc[gpad.EmailBodyFormId];
                    // The email is sent only when the posted subject and body are both non-empty.
                    if (!string.IsNullOrEmpty(subject) && !string.IsNullOrEmpty(body))
                    {
                        EmailHelper.SendEmail(email, subject, body);
                    }
                }
            }
        }
        /// <summary>
        /// 检查权限
        /// </summary>
        /// <param name="filterContext"></param>
        private void CheckSubmitPermissions(ActionExecutingContext filterContext)
        {
            DataBaseContext db = DbHelper.DbContext();
            InfoTableBLL infoTableBLL = new InfoTableBLL(db);
            string table = StringHelper.Format(filterContext.RequestContext.HttpContext.Request.QueryString["table"], "");
            // A missing or empty table parameter is rejected before any database lookup.
            if (string.IsNullOrEmpty(table))
            {
                this.NoPermission(filterContext, "url中的table参数未定义!");
                return;
            }
            var infodata = infoTableBLL.GetData(table);
            if (infodata == null)
            {
                this.NoPermission(filterContext, "无效的table参数!");
                return;
            }
            if (infodata.GuestSubmit==0)//未开启投稿功能
            {
                this.NoPermission(filterContext, "当前信息表未开启投稿功能！");
                return;
            }
            NameValueCollection nvc = filterContext.HttpContext.Request.Form;
            // Later steps test resultTips.State, so when no captcha is required they depend on the
            // State a new TipsInfo starts with.
            TipsInfo resultTips = new TipsInfo();
            //验证码验证
            if (infodata.VerificationCode == 1)
            {
                string code = StringHelper.Format(nvc["VerificationCode"], "");
                VerificationCodeBLL vcodebll = new VerificationCodeBLL();
                resultTips = vcodebll.Validate(code);
                if (resultTips.State == 0)
                {
                    // A failed captcha is cleared before rejecting, so the next attempt needs a
                    // new one.
                    vcodebll.Remove();//清除验证码
                    this.NoPermission(filterContext, resultTips.Msg);
                    return;
                }
            }
            // This is set before the descriptor lookup, so the action gets the table's default
            // state even when the table has no descriptor.
            filterContext.Controller.ViewBag.DefaultState = infodata.SubmitDefaultState;
            var gpad = guestPostAopDescriptors.Where(c => c.Table.Equals(table, StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
            if (gpad == null)
            {
                // Without a descriptor, the login, SMS and email checks are skipped.
                return;
            }
            //登录权限
            if (gpad.RequiredUser)
            {
                // The user is read from ViewBag; if it is absent or its Uid is zero or less, the
                // request counts as not logged in.
                CurrentUser _CurrentUser = filterContext.Controller.ViewBag.CurrentUser;
                if (_CurrentUser == null || _CurrentUser.Uid <= 0)
                {
                    this.NoPermission(filterContext, "对不起，未登录或登录超时!");
                    return;
                }
            }
            //手机验证
            if (resultTips.State == 1 && gpad.SmsValidation && !string.IsNullOrEmpty(gpad.MobileFormId) && !string.IsNullOrEmpty(gpad.SmsCodeFormId))
            {
                string mobilePhone = nvc[gpad.MobileFormId];
                string mobileCode = nvc[gpad.SmsCodeFormId];
                // The result replaces resultTips, so the email check below runs only if this SMS
                // check passed.
                resultTips = new SmsCodeBLL().Validate(mobilePhone, mobileCode);
            }
            //邮箱验证
            if (resultTips.State == 1 && gpad.EmailValidation && !string.IsNullOrEmpty(gpad.EmailFormId) && !string.IsNullOrEmpty(gpad.EmailCodeFormId))
            {
                string email = nvc[gpad.EmailFormId];
                string emailCode = nvc[gpad.EmailCodeFormId];
                resultTips = new EmailCodeBLL().Validate(email, emailCode);
            }
            // One final test covers a failure from either the SMS or the email validation.
            if (resultTips.State == 0)
            {
                this.NoPermission(filterContext, resultTips.Msg);
                return;
            }
        }
        /// <summary>
        /// Sets filterContext.Result, which stops the action from running; every call in this class
        /// passes its own message, so the default text is never used here.
        /// </summary>
        private void NoPermission(ActionExecutingContext filterContext, string modelText = "对不起，您的账户没有管理权限！")
        {
            // A POST gets a JSON TipsInfo with State 0, and any other method gets the
            // NoPermissions view.
            if (filterContext.HttpContext.Request.HttpMethod.ToLower().Equals("post", StringComparison.OrdinalIgnoreCase))
            {
                TipsInfo tips = new TipsInfo
                {
                    State = 0,
                    Msg = modelText
                };
                filterContext.Result = new JsonResult()
                {
                    ContentType = "application/json",
                    JsonRequestBehavior = JsonRequestBehavior.AllowGet,
                    Data = tips
                };
            }
            else
            {
                // ViewDataDictionary(modelText) makes the message string the view's model.
                filterContext.Result = new ViewResult()
                {
                    ViewName = "NoPermissions",
                    ViewData = new ViewDataDictionary(modelText)
                };
            }
        }
    }
}
