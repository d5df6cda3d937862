/*
 * Acts as an MVC action filter that controls guest submissions to the info table named by the
 * "table" query-string value. Before the action runs, it rejects a request if the table is missing
 * or has guest submission turned off. It then checks the image verification code when the table
 * requires one, followed by any SMS or email code checks set for that table. A rejection replaces
 * the result with a TipsInfo JSON response for POST requests, or with the "NoPermissions" view for
 * other methods. After a successful action, the stored SMS and email codes are removed and
 * notification messages are sent. Both phases read one static list of per-table descriptors that
 * is loaded once from /config/GuestPostAop.json.
 */
using ValsaLia.BLL;
using ValsaLia.Common;
using ValsaLia.Utils;
using ValsaLia.Utils.ORM;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;

namespace ValsaLia.Web.Areas.E.Controllers.InfoData
{
    /// <summary>
    /// 验证投稿权限特性
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, Inherited = false)]
    public class CheckSubmitPermissionsAttribute : ActionFilterAttribute
    {
        /// <summary>
        /// Runs once, before the attribute is first used. If deserialization returns null, an empty
        /// list is stored instead, so lookups simply find no descriptor.
        /// </summary>
        static CheckSubmitPermissionsAttribute()
        {
            var GuestPostAopStr = IOHelper.ReadFile("/config/GuestPostAop.json", "UTF-8");
            guestPostAopDescriptors = JsonHelper.DeserializeObject<IEnumerable<GuestPostAopDescriptor>>(GuestPostAopStr);
            if (guestPostAopDescriptors == null)
            {
                guestPostAopDescriptors = new List<GuestPostAopDescriptor>();
            }
        }

        /// <summary>
        /// Shared by every filter instance and every request. It is only read after the static
        /// constructor has filled it.
        /// </summary>
        private static IEnumerable<GuestPostAopDescriptor> guestPostAopDescriptors;

        public override void OnActionExecuting(ActionExecutingContext filterContext)
        {
            // A rejection is made by assigning filterContext.Result, which stops MVC from running
            // the action.
            CheckSubmitPermissions(filterContext);
        }

        /// <summary>
        /// 提交后的短信及邮件处理
        /// </summary>
        /// <param name="filterContext"></param>
        public override void OnActionExecuted(ActionExecutedContext filterContext)
        {
            // A missing table value becomes "", and the executing phase reads the same key, so
            // both phases pick the same descriptor.
            var table = StringHelper.Format<string>(filterContext.RequestContext.HttpContext.Request.QueryString["table"], "");
            var request = filterContext.HttpContext.Request;
            var form = request.Form;//必须用form 而不能用params
            // Expects the action to have returned a JsonResult whose Data is a TipsInfo, where
            // State 1 means success.
            var jsonResult = (JsonResult)filterContext.Result;
            var result = (TipsInfo)jsonResult.Data;
            // Table names match case-insensitively. If two descriptors share a table, the first
            // one wins.
            var aopDescriptor = guestPostAopDescriptors.Where(c => { return c.Table.Equals(table, StringComparison.OrdinalIgnoreCase); }).FirstOrDefault();
            if (aopDescriptor == null)
            {
                return;
            }
            #region 短信验证 
            // SMS handling runs only when the action reported success.
            if (!string.IsNullOrEmpty(aopDescriptor.MobileFormId) && result.State == 1)
            {
                var mobile = form[aopDescriptor.MobileFormId];
                if (aopDescriptor.SmsValidation && StringHelper.IsMobile(mobile))
                {
                    var smsCodeBLL = new SmsCodeBLL();
                    smsCodeBLL.Remove(mobile);//删除验证
                }

                // Sending the SMS needs only a template code and a valid mobile number. It does
                // not depend on SmsValidation being turned on.
                if (!string.IsNullOrEmpty(aopDescriptor.SmsTemplateCode) && StringHelper.IsMobile(mobile))
                {
                    // Template parameters stay "" when no parameter form field is set.
                    var SmsParamters = "";
                    if (!string.IsNullOrEmpty(aopDescriptor.SmsParamtersFormId))
                    {
                        SmsParamters = form[aopDescriptor.SmsParamtersFormId];
                    }

                    SmsHelper.SendSms(mobile, aopDescriptor.SmsTemplateCode, SmsParamters);
                }
            }
            #endregion
            #region 邮箱验证 
            if (!string.IsNullOrEmpty(aopDescriptor.EmailFormId) && result.State == 1)
            {
                var email = form[aopDescriptor.EmailFormId];
                if (aopDescriptor.EmailValidation && StringHelper.IsEmail(email))
                {
                    var emailCodeBLL = new EmailCodeBLL();
                    emailCodeBLL.Remove(email);//删除验证
                }
                // Mail is sent only when both the subject and body field ids are set and both
                // submitted values are non-empty.
                if (!string.IsNullOrEmpty(aopDescriptor.EmailSubjectFormId) && !string.IsNullOrEmpty(aopDescriptor.EmailBodyFormId) && StringHelper.IsEmail(email))
                {
                    var subject = form[aopDescriptor.EmailSubjectFormId];
                    var body = form[aopDescriptor.EmailBodyFormId];
                    if (!string.IsNullOrEmpty(subject) && !string.IsNullOrEmpty(body))
                    {
                        EmailHelper.SendEmail(email, subject, body);
                    }
                }
            }
            #endregion

        }

        private void CheckSubmitPermissions(ActionExecutingContext filterContext)
        {
            var Context = DbHelper.DbContext();
            var infoTableBLL = new InfoTableBLL(Context);
            var table = StringHelper.Format<string>(filterContext.RequestContext.HttpContext.Request.QueryString["table"], "");

            // An empty or missing table value is rejected before any database lookup.
            if (string.IsNullOrEmpty(table))
            {
                NoPermission(filterContext, "url中的table参数未定义!");
                return;
            }
            dynamic search = new InfoTableBLL(Context).GetData(table);

            if (search == null)
            {
                NoPermission(filterContext, "无效的table参数!");
                return;
            }
            //投稿未开启
            if (search.GuestSubmit == 0)
            {
                // A GuestSubmit value of 0 means the table does not accept guest posts.
                NoPermission(filterContext, "当前信息表未开启投稿功能！");
                return;
            }
            var request = filterContext.HttpContext.Request;
            var form = request.Form;//必须用form 而不能用params
            var VerificationCode = search.VerificationCode;
            // The result starts as success so later checks still run when no verification code is
            // required. Each later check runs only while State stays 1, so the first failure
            // decides the message.
            var result = new TipsInfo { State = 1 };
            if (VerificationCode == 1)
            {
                var code = StringHelper.Format<string>(form["VerificationCode"], "");
                var guestPostVerificationCodeBLL = new VerificationCodeBLL();
                result = guestPostVerificationCodeBLL.Validate(code);
                if (result.State == 0)
                {
                    // The stored verification code is cleared after a failed attempt, so a new
                    // code is needed.
                    guestPostVerificationCodeBLL.Remove();
                    NoPermission(filterContext, result.Msg);
                    return;
                }
            }

            // This is set before the descriptor lookup, so tables without a descriptor still pass
            // their default state to the action.
            filterContext.Controller.ViewBag.DefaultState = search.SubmitDefaultState;

            #region 短信验证
            var aopDescriptor = guestPostAopDescriptors.Where(c => { return c.Table.Equals(table, StringComparison.OrdinalIgnoreCase); }).FirstOrDefault();
            if (aopDescriptor == null)
            {
                // With no descriptor, only the table check and the verification-code check apply.
                return;
            }
            // For example, with SmsValidation true, MobileFormId "Mobile" and SmsCodeFormId
            // "SmsCode", the submitted Mobile and SmsCode values are validated. A State of 0 skips
            // the email check and leads to rejection below.
            if (result.State == 1 && aopDescriptor.SmsValidation && !string.IsNullOrEmpty(aopDescriptor.MobileFormId) && !string.IsNullOrEmpty(aopDescriptor.SmsCodeFormId))
            {
                var mobile = form[aopDescriptor.MobileFormId];
                var code = form[aopDescriptor.SmsCodeFormId];
                var smsCodeBLL = new SmsCodeBLL();
                result = smsCodeBLL.Validate(mobile, code);
            }
            #endregion
            #region 邮箱验证
            if (result.State == 1 && aopDescriptor.EmailValidation && !string.IsNullOrEmpty(aopDescriptor.EmailFormId) && !string.IsNullOrEmpty(aopDescriptor.EmailCodeFormId))
            {
                var email = form[aopDescriptor.EmailFormId];
                var code = form[aopDescriptor.EmailCodeFormId];
                var emailCodeBLL = new EmailCodeBLL();
                result = emailCodeBLL.Validate(email, code);
            }
            #endregion

            // This is the single rejection point for SMS and email code failures.
            if (result.State == 0)
            {
                NoPermission(filterContext, result.Msg);
                return;
            }
        }

        private void NoPermission(ActionExecutingContext filterContext, string modelText = "对不起，您的账户没有管理权限！")
        {
            // Because of the case-insensitive comparison, POST in any letter case gets a JSON
            // response.
            string httpMethod = filterContext.HttpContext.Request.HttpMethod.ToLower();
            if
              (
              httpMethod.Equals("post", StringComparison.OrdinalIgnoreCase)
              )
            {
                var result = new TipsInfo
                {
                    State = 0,
                    Msg = modelText
                };
                // The JSON response has State 0 and the given message, so a form posted through
                // AJAX can show it.
                filterContext.Result = new JsonResult
                {
                    ContentType = "application/json",
                    JsonRequestBehavior = JsonRequestBehavior.AllowGet,
                    Data = result
                };
            }
            else
            {
                // Non-POST requests render the NoPermissions view, with the message as its model.
                filterContext.Result = new ViewResult
                {
                    ViewName = "NoPermissions",
                    ViewData = new ViewDataDictionary(modelText)
                };
            }
        }
    }
}
