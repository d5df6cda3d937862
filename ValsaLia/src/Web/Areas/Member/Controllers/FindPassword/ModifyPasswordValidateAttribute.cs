/*
 * Guards the later password-change steps. It reads the "_find_account" cookie, DES-decrypts it and
 * deserializes the plaintext as a JSON CurrentUser, which it places on ViewBag.FindUser. It then
 * refuses the request if MemberLockBLL reports a ResetPassword lock for that user name. Failures
 * go through Error in the same way as the step-one filter.
 */
using ValsaLia.BLL;
using ValsaLia.Utils;
using System;
using System.Web.Mvc;
using System.Web.Routing;

namespace ValsaLia.Web.Areas.Member.Controllers.FindPassword
{
    /// <summary>
    /// 修改密码、验证修改密码
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = false, Inherited = false)]
    public class ModifyPasswordValidateAttribute : ActionFilterAttribute
    {
        public override void OnActionExecuting(ActionExecutingContext filterContext)
        {
            ValidateFindUser(filterContext);
        }
        /// <summary>
        /// 验证是否通过步骤一确认帐户操作
        /// </summary>
        /// <param name="filterContext"></param>
        private void ValidateFindUser(ActionExecutingContext filterContext)
        {
            // A missing cookie is reported as having stayed too long, so step one has to be
            // repeated.
            string userInfo = CookieHelper.Get("_find_account");
            if (userInfo == null)
            {
                Error(filterContext, "停留时间过长，请返回第一步重新操作！");
                return;
            }
            // After decryption, this filter expects a JSON CurrentUser rather than a bare user
            // name.
            userInfo = EncryptHelper.DesDecrypt(userInfo, SystemConfig.Get().SecretKey);
            if (userInfo == null)
            {
                Error(filterContext, "可能存在攻击，当前操作被拦截!");
                return;
            }
            CurrentUser user = JsonHelper.DeserializeObject<CurrentUser>(userInfo);
            if (user == null)
            {
                Error(filterContext, "可能存在攻击，当前操作被拦截!");
                return;
            }
            // ViewBag is filled before the lock check, so a locked request still carries FindUser
            // even though Result is set to the error.
            filterContext.Controller.ViewBag.FindUser = user;

            // The lock is checked by user name for the ResetPassword operation only.
            if (new MemberLockBLL().HasLock(user.UserName, Common.FromEnum.ResetPassword))
            {
                Error(filterContext, "此账户存在安全隐患被锁定，暂时不能操作!");
                return;
            }
        }
        /// <summary>
        /// 异常跳转，如果是Post请求返回一个JsonResult
        /// </summary>
        /// <param name="filterContext"></param>
        /// <param name="msg"></param>
        private void Error(ActionExecutingContext filterContext, string msg = "可能存在攻击，当前操作被拦截!")
        {
            if (filterContext.HttpContext.Request.HttpMethod.Equals("post", StringComparison.OrdinalIgnoreCase))
            {
                filterContext.Result = new JsonResult
                {
                    ContentType = "application/json",
                    JsonRequestBehavior = JsonRequestBehavior.AllowGet,
                    Data = new
                    {
                        status = 0,
                        msg = msg
                    },
                };
            }
            else
            {
                filterContext.RouteData.DataTokens["area"] = "Member";
                filterContext.Result = new RedirectToRouteResult("MemberRoute", new RouteValueDictionary(new { controller = "FindPassword", action = "Index" }));
            }
        }
    }
}
