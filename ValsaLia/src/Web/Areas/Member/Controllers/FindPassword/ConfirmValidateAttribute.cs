/*
 * Gates the find-password actions on the account confirmed in step one. Before the action runs, it
 * reads the "_find_account" cookie, DES-decrypts it with the configured secret key into a user
 * name, loads that member and puts a CurrentUser on ViewBag.FindUser. Any failed check goes to
 * Error, which sets filterContext.Result so the action itself is skipped. A POST gets a JSON
 * message with status 0, and any other request is redirected to the FindPassword Index page.
 */
using ValsaLia.BLL;
using ValsaLia.Utils;
using System;
using System.Web.Mvc;
using System.Web.Routing;

namespace ValsaLia.Web.Areas.Member.Controllers.FindPassword
{
    /// <summary>
    /// 第一步验证
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = false, Inherited = false)]
    public class ConfirmValidateAttribute : ActionFilterAttribute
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
            string userName = CookieHelper.Get("_find_account");
            // A missing cookie means step one was never completed on this client.
            if (userName == null)
            {
                Error(filterContext, "验证失败，请返回上一步重新操作!");
                return;
            }
            // Here the decrypted cookie text is the bare user name, so a null from decryption is
            // treated as a failed check.
            userName = EncryptHelper.DesDecrypt(userName, SystemConfig.Get().SecretKey);
            if (userName == null)
            {
                Error(filterContext, "用户名解密失败");
                return;
            }
            var user = new MemberBLL().GetData(userName); 
            if (user == null)
            {
                Error(filterContext, "用户不存在!");
                return;
            }
            string email = user.Email;
            string mobile = user.Mobile;
            // A state of 0 blanks the address, so only confirmed channels reach the view; for
            // example, EmailState 0 with a stored email yields Email "".
            if (user.EmailState == 0)
            {
                email = "";
            }

            if (user.MobileState == 0)
            {
                mobile = "";
            }
            filterContext.Controller.ViewBag.FindUser = new CurrentUser
            {
                Uid = user.Id,
                UserName = userName,
                Email = email,
                Mobile = mobile
            };
        }
        /// <summary>
        /// 异常跳转，如果是Post请求返回一个JsonResult
        /// </summary>
        /// <param name="filterContext"></param>
        /// <param name="msg"></param>
        private void Error(ActionExecutingContext filterContext, string msg = "对不起，验证失败")
        {

            // The verb is compared case-insensitively, so "POST" and "post" both get JSON, and
            // every other verb gets the redirect.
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
                // Setting the area token before redirecting through the named "MemberRoute" keeps
                // the redirect inside the Member area.
                filterContext.RouteData.DataTokens["area"] = "Member";
                filterContext.Result = new RedirectToRouteResult("MemberRoute", new RouteValueDictionary(new { controller = "FindPassword", action = "Index" }));
            }
        }

    }
}
