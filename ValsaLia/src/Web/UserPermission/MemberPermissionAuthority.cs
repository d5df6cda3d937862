/*
 * Decides, inside an MVC authorization filter, whether a member-site request may go on, and
 * otherwise sets filterContext.Result. OnAuthorization treats a missing user and a user whose
 * MemberGroupId is 0 alike: it calls LoginingUserBLL.RemoveState and sends to login, logging the
 * second case. Every other user goes through CheckAuthorization, with no super-admin bypass, and
 * then GetMenuPermissionBLL with the Member type. The constructor reads the member domain once
 * from UserApiHelper.LoginUrl(false), and both the login and the Forbidden redirects are built
 * from it rather than from the request's host.
 */
using ValsaLia.BLL;
using ValsaLia.Common;
using ValsaLia.Utils;
using System;
using System.Web.Mvc;

namespace ValsaLia.Web.UserPermission
{
    public class MemberPermissionAuthority
    {
        //会员站域名
        private string ConfigMemberDomain;
        public MemberPermissionAuthority()
        {
            ConfigMemberDomain = UserApiHelper.LoginUrl(false);
        }
        /// <summary>
        /// Mvc过滤器中执行身份验证
        /// </summary>
        public void OnAuthorization(AuthorizationContext filterContext, CurrentUser user)
        {
            if (user == null)
            {
                //未登录，跳转到登陆页面
                LoginingUserBLL.RemoveState();  //移除该域名下存储的登录状态
                NotLoginIn(filterContext);
                return;
            }
            // A group id of 0 is taken as an unusable session: it is logged, cleared and sent to
            // login just like a missing user.
            if (user.MemberGroupId == 0)
            {
                //MemberGroupId会员组ID
                LogHelper.SaveLog(WebLogTypeEnum.Login, "MemberGroupId未设置，导致登录状态失效", user, filterContext.HttpContext.Request.RawUrl, StringHelper.GetClientIP());
                LoginingUserBLL.RemoveState();
                NotLoginIn(filterContext);
                return;
            }
            CheckAuthorization(filterContext, user);
        }
        /// <summary>
        /// 检查权限
        /// </summary>
        /// <param name="filterContext"></param>
        /// <param name="currentUser"></param>
        private void CheckAuthorization(AuthorizationContext filterContext, CurrentUser currentUser)
        {
            // A mark on the action or its controller, inherited or not, skips the menu check.
            if (filterContext.ActionDescriptor.IsDefined(typeof(NotCheckMenuItemPermissionsAttribute), true)
                || filterContext.ActionDescriptor.ControllerDescriptor.IsDefined(typeof(NotCheckMenuItemPermissionsAttribute), true))
            {
                //为true时，表示不执行权限检查
                return;
            }
            var requestType = filterContext.RequestContext.HttpContext.Request.RequestType;
            // The "controller" and "action" route values must exist, as ToString is called on them
            // directly.
            var controllerName = filterContext.RouteData.Values["controller"].ToString();
            var actionName = filterContext.RouteData.Values["action"].ToString();
            var nameSpace = filterContext.Controller.GetType().Namespace;
            CheckMenuItemPermissions(filterContext, nameSpace, controllerName, actionName, requestType, currentUser);
        }

        /// <summary>
        /// 菜单授权判断
        /// </summary>
        /// <param name="filterContext"></param>
        /// <param name="nameSpace"></param>
        /// <param name="controllerName"></param>
        /// <param name="actionName"></param>
        /// <param name="requestType">get、post等</param>
        /// <param name="currentUser"></param>
        private void CheckMenuItemPermissions(AuthorizationContext filterContext, string nameSpace, string controllerName, string actionName, string requestType, CurrentUser currentUser)
        {
            GetMenuPermissionBLL menuPermissionBLL = new GetMenuPermissionBLL(MenuPermissionType.Member, currentUser);
            bool result = menuPermissionBLL.HasMenuItemPermissions(nameSpace, controllerName, actionName, requestType);
            // With every argument left at its default, a denied member gets Forbidden, a
            // verb-dependent message and the Forbidden page on the member domain.
            if (!result)
            {
                //无权限，跳转至无权限访问页
                NoPermission(filterContext);
            }
        }

        /// <summary>
        /// 未登录，跳转至登录页
        /// </summary>
        /// <param name="filterContext"></param>
        private void NotLoginIn(AuthorizationContext filterContext)
        {
            // Login always points at the configured member domain, whatever host the request came
            // in on.
            string redirectUrl = ConfigMemberDomain + "/login/";
            NoPermission(filterContext, "未登录或登录超时，请重新登录!", HttpCodeEnum.Unauthorized, redirectUrl);
        }
        /// <summary>
        /// 无权限
        /// </summary>
        /// <param name="filterContext"></param>
        private void NoPermission(AuthorizationContext filterContext, string msg = null, HttpCodeEnum httpCodeEnum = HttpCodeEnum.Forbidden, string redirectUrl = null)
        {
            // The POST check picks both the default wording and the JSON reply.
            var isPostRequest = filterContext.HttpContext.Request.HttpMethod.Equals("post", StringComparison.OrdinalIgnoreCase);
            if (string.IsNullOrEmpty(msg))
            {
                if (isPostRequest)
                {
                    msg = "对不起，您没有权限进行此操作!";
                }
                else
                {
                    msg = "对不起，您没有权限访问此页面!";
                }
            }
            if (string.IsNullOrEmpty(redirectUrl))
            {
                // The Forbidden page's domain comes from ConfigMemberDomain, not from the request
                // URL as in the admin filter.
                redirectUrl = StringHelper.DomainFormat(ConfigMemberDomain, true) + "/e/HttpException/Forbidden/";
            }
            // POST and Ajax callers get JSON with Msg, HttpCode and redirectUrl; AllowGet lets
            // Ajax GET requests receive it, since MVC's JsonResult refuses GET otherwise.
            if (isPostRequest || CommonHelper.IsAjaxRequest(filterContext.HttpContext.Request))
            {
                TipsInfo tipsInfo = new TipsInfo()
                {
                    State = 0,
                    Msg = msg,
                    HttpCode = httpCodeEnum,
                    Data = new { redirectUrl = redirectUrl }
                };
                filterContext.Result = new JsonResult()
                {
                    ContentType = "application/json",
                    JsonRequestBehavior = JsonRequestBehavior.AllowGet,
                    Data = tipsInfo
                };
            }
            else
            {
                // Every non-JSON denial, login included, replaces only the current window, with no
                // top-window case.
                filterContext.Result = new ContentResult
                {
                    Content = "<script>window.location.replace(\"" + redirectUrl + "\")</script>"
                };
            }
        }
    }
}
