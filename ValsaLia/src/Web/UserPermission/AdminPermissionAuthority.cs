/*
 * Decides, inside an MVC authorization filter, whether a back-office request may go on, and
 * otherwise stops it by setting filterContext.Result. OnAuthorization branches on the user: with
 * no user it sends to login, super admins pass with no further check, administrators go through
 * CheckAuthorization, and any other user is logged, has LoginingUserBLL.RemoveState called and is
 * sent to login. CheckAuthorization skips the check for actions or controllers marked
 * NotCheckMenuItemPermissionsAttribute; otherwise it hands namespace, controller, action and HTTP
 * verb to GetMenuPermissionBLL with the Admin type. Every denial ends in NoPermission, which
 * chooses between a JSON reply and a script redirect.
 */
using ValsaLia.BLL;
using ValsaLia.Common;
using ValsaLia.Utils;
using System;
using System.Web.Mvc;

namespace ValsaLia.Web.UserPermission
{
    public class AdminPermissionAuthority
    {
        /// <summary>
        /// Mvc过滤器中执行身份验证
        /// </summary>
        public void OnAuthorization(AuthorizationContext filterContext, CurrentUser user)
        {
            if (user == null)
            {
                //未登录，跳转到登陆页面
                NoLoginIn(filterContext);
                return;
            }
            // Super admins return before the administrator branch, so no menu lookup is ever made
            // for them.
            if (user.IsSuperAdmin)    //拥有超管权限不进行权限验证
            {
                return;
            }
            if (user.IsAdministrator)
            {
                CheckAuthorization(filterContext, user);
            }
            else
            {
                //非管理员身份访问
                LogHelper.SaveLog(WebLogTypeEnum.Login, "非管理员身份请求后台地址，导致登录退出", user, filterContext.HttpContext.Request.RawUrl, StringHelper.GetClientIP());
                // RemoveState runs before the redirect is built, so a non-administrator gets the
                // same login response as a request with no user.
                LoginingUserBLL.RemoveState();
                NoLoginIn(filterContext);
            }

        }
        /// <summary>
        /// 检查权限
        /// </summary>
        /// <param name="filterContext"></param>
        /// <param name="currentUser"></param>
        private void CheckAuthorization(AuthorizationContext filterContext, CurrentUser currentUser)
        {
            // Passing true also finds the attribute through inheritance; a mark on either the
            // action or its controller turns off the menu check.
            if (filterContext.ActionDescriptor.IsDefined(typeof(NotCheckMenuItemPermissionsAttribute), true)
                || filterContext.ActionDescriptor.ControllerDescriptor.IsDefined(typeof(NotCheckMenuItemPermissionsAttribute), true))
            {
                //为true时，表示不执行权限检查
                return;
            }
            var requestType = filterContext.RequestContext.HttpContext.Request.RequestType;
            // The "controller" and "action" route values must be present, since ToString is called
            // on them directly.
            var controllerName = filterContext.RouteData.Values["controller"].ToString();
            var actionName = filterContext.RouteData.Values["action"].ToString();
            var nameSpace = filterContext.Controller.GetType().Namespace;
            // Namespace, controller, action and verb together form the key the permission lookup
            // checks.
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
            GetMenuPermissionBLL menuPermissionBLL = new GetMenuPermissionBLL(MenuPermissionType.Admin, currentUser);
            bool result = menuPermissionBLL.HasMenuItemPermissions(nameSpace, controllerName, actionName, requestType);
            // A denied admin gets Forbidden with a null message, so NoPermission picks the wording
            // from the verb and sends to the Forbidden page on the request's domain.
            if (!result)
            {
                //无权限，跳转至无权限访问页
                NoPermission(filterContext, null, HttpCodeEnum.Forbidden);
            }
        }
        /// <summary>
        /// 未登录，跳转至登录页
        /// </summary>
        /// <param name="filterContext"></param>
        private void NoLoginIn(AuthorizationContext filterContext)
        {
            AdminLoginBLL loginBLL = new AdminLoginBLL(DbHelper.DbContext());
            string url = filterContext.HttpContext.Request.Url.AbsoluteUri;
            string loginDomain = UserApiHelper.LoginUrl(true);
            string area = filterContext.RouteData.Values["area"]?.ToString();
            // A missing area becomes "" so Equals below can be called on it.
            if (string.IsNullOrEmpty(area))
            {
                area = "";
            }
            string redirectUrl = null;
            // A request in the "admin" area (any case), or one that IsCredibleIp accepts, goes to
            // the login page on the domain from UserApiHelper.LoginUrl(true); any other goes to
            // the Unauthorized page on the domain StringHelper.DomainFormat takes from the request
            // URL.
            if (area.Equals("admin", StringComparison.OrdinalIgnoreCase) || loginBLL.IsCredibleIp())
            {
                redirectUrl = loginDomain + "/login/";
            }
            else
            {
                redirectUrl = StringHelper.DomainFormat(url, true) + "/e/HttpException/Unauthorized/";
            }
            // Because redirectUrl is already set, NoPermission keeps it and does not swap in the
            // Forbidden page.
            NoPermission(filterContext, "对不起，未登录或登录超时，请重新登录!", HttpCodeEnum.Unauthorized, redirectUrl);
        }
        /// <summary>
        /// 无权限
        /// </summary>
        /// <param name="filterContext"></param>
        private void NoPermission(AuthorizationContext filterContext, string msg = null, HttpCodeEnum httpCodeEnum = HttpCodeEnum.Forbidden, string redirectUrl = null)
        {
            // The POST check drives both the default message wording and the choice of a JSON
            // reply.
            var isAdminPostRequest = filterContext.HttpContext.Request.HttpMethod.Equals("post", StringComparison.OrdinalIgnoreCase);
            if (string.IsNullOrEmpty(msg))
            {
                if (isAdminPostRequest)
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
                redirectUrl = StringHelper.DomainFormat(filterContext.HttpContext.Request.Url.AbsoluteUri, true) + "/e/HttpException/Forbidden/";
            }
            // POST and Ajax callers get JSON carrying Msg, HttpCode and redirectUrl; AllowGet is
            // needed because MVC's JsonResult refuses GET requests without it, and Ajax GETs take
            // this path.
            if (isAdminPostRequest || CommonHelper.IsAjaxRequest(filterContext.HttpContext.Request))
            {
                TipsInfo tipsInfo = new TipsInfo()
                {
                    State = 0,
                    Msg = msg,
                    HttpCode = httpCodeEnum,
                    Data = new { redirectUrl = redirectUrl }
                };
                filterContext.Result = new JsonResult
                {
                    ContentType = "application/json",
                    JsonRequestBehavior = JsonRequestBehavior.AllowGet,
                    Data = tipsInfo
                };
            }
            else
            {
                string html = "";
                // A target containing "/login/" past its first character is opened in the top
                // window, so a page shown inside a frame sends the whole page to login; other
                // targets replace only the current window.
                if (redirectUrl.IndexOf("/login/", StringComparison.OrdinalIgnoreCase) > 0)
                {
                    html = "<script>top.window.location.replace(\"" + redirectUrl + "\")</script>";
                }
                else
                {
                    html = "<script>window.location.replace(\"" + redirectUrl + "\")</script>";
                }
                filterContext.Result = new ContentResult
                {
                    Content = html
                };
            }
        }
    }
}
