/*
 * Decides whether a back-office request from the given CurrentUser may proceed, and when it may
 * not, sets filterContext.Result so the action is replaced by a refusal. OnAuthorization is the
 * entry point. A null user goes to NoLoginIn. A super admin passes with no further checks. An
 * administrator goes through CheckAuthorization to CheckMenuItemPermissions. Any other user is
 * logged, has its login state removed and is treated as not logged in. Both failure paths end in
 * NoPermission, which returns JSON for POST or AJAX requests and a script redirect otherwise; no
 * state is kept between calls.
 */
using ValsaLia.BLL;
using ValsaLia.Common;
using ValsaLia.Utils;
using System;
using System.Web.Mvc;

namespace ValsaLia.Web.UserPermission
{
    /// <summary>
    /// 后台用户权限验证
    /// </summary>
    public class AdminPermissionAuthority
    {
        #region 验证是否登录状态
        /// <summary>
        /// 登录用户身份验证
        /// </summary>
        /// <param name="filterContext"></param>
        /// <param name="user"></param>
        public void OnAuthorization(AuthorizationContext filterContext, CurrentUser user)
        {
            // A missing user means there is no login state, so the request gets the 401 path
            // without any logging.
            if (user == null)
            {
                NoLoginIn(filterContext);
                return;
            }

            // Super admins skip every check, including the attribute test and the menu permission
            // lookup.
            if (user.IsSuperAdmin)
                return;

            if (user.IsAdministrator)
            {
                CheckAuthorization(filterContext, user);
                return;
            }

            //记录下退出登录日志
            LogHelper.SaveLog(WebLogTypeEnum.LoginIn, "非管理员身份请求后台地址，导致登录退出", user,
                filterContext.HttpContext.Request.RawUrl, StringHelper.GetClientIP());

            // State is removed before the 401 result is built, so a non-administrator who reaches
            // the back office loses the login instead of only being refused.
            LoginingUserBLL.RemoveState();
            NoLoginIn(filterContext);
        }
        #endregion

        #region 检查访问权限
        /// <summary>
        /// 检查访问权限
        /// </summary>
        /// <param name="filterContext"></param>
        /// <param name="currentUser"></param>
        private void CheckAuthorization(AuthorizationContext filterContext, CurrentUser currentUser)
        {
            //无需验证权限
            if (filterContext.ActionDescriptor.IsDefined(typeof(NotCheckMenuItemPermissionsAttribute), true) ||
                filterContext.ActionDescriptor.ControllerDescriptor.IsDefined(typeof(NotCheckMenuItemPermissionsAttribute), true))
                return;

            // The request type, the route's controller and action, and the controller class's
            // namespace together form the key for the menu permission lookup.
            var rquesettype = filterContext.RequestContext.HttpContext.Request.RequestType;
            var controllerName = filterContext.RouteData.Values["controller"].ToString();
            var action = filterContext.RouteData.Values["action"].ToString();
            var nameSpace = filterContext.Controller.GetType().Namespace;

            CheckMenuItemPermissions(filterContext, nameSpace, controllerName, action, rquesettype, currentUser);
        }
        #endregion

        #region 检查菜单功能项操作权限
        /// <summary>
        /// 检查菜单功能项操作权限
        /// </summary>
        /// <param name="filterContext"></param>
        /// <param name="nameSpace"></param>
        /// <param name="controllerName"></param>
        /// <param name="actionName"></param>
        /// <param name="requestType"></param>
        /// <param name="currentUser"></param>
        private void CheckMenuItemPermissions(AuthorizationContext filterContext, string nameSpace, string controllerName, string actionName,
            string requestType, CurrentUser currentUser)
        {

            // The lookup uses the Admin menu type; when it returns true, filterContext.Result
            // stays unset and the action runs.
            GetMenuPermissionBLL menuPermissions = new GetMenuPermissionBLL(MenuPermissionType.Admin, currentUser);
            var hasPermission = menuPermissions.HasMenuItemPermissions(nameSpace, controllerName, actionName, requestType);
            if (!hasPermission)
            {
                NoPermission(filterContext);
                return;
            }
        }
        #endregion

        #region 未登录
        /// <summary>
        /// 未登录
        /// </summary>
        /// <param name="filterContext"></param>
        private void NoLoginIn(AuthorizationContext filterContext)
        {
            // Because of short-circuit evaluation below, login.IsCredibleIp runs only when the
            // route is outside the admin area.
            AdminLoginBLL login = new AdminLoginBLL(DbHelper.DbContext());
            string startUrl = filterContext.HttpContext.Request.Url.AbsoluteUri;

            string loginUrl = UserApiHelper.LoginUrl(true);

            // A missing area route value becomes "", so the Equals call below never runs on null.
            string area = filterContext.RouteData.Values["area"]?.ToString();
            if (string.IsNullOrEmpty(area))
            {
                area = "";
            }
            string redirectUrl = null;
            // Admin-area requests, and requests from an IP that IsCredibleIp accepts, are sent to
            // the login page; all others get the Unauthorized error page on the requesting domain.
            if (area.Equals("admin", StringComparison.OrdinalIgnoreCase) || login.IsCredibleIp())
            {
                redirectUrl = loginUrl + "/login/";
            }
            else
            {
                redirectUrl = StringHelper.DomainFormat(startUrl) + "/e/HttpException/Unauthorized/";
            }

            NoPermission(filterContext, "对不起，未登录或登录超时，请重新登录!", HttpCodeEnum._401Unauthorized, redirectUrl);
        }
        #endregion

        #region 没有权限
        /// <summary>
        /// 没有权限
        /// </summary>
        /// <param name="filterContext"></param>
        /// <param name="redirectUrl"></param>
        private void NoPermission(AuthorizationContext filterContext, string msg = null, HttpCodeEnum httpCodeEnum = HttpCodeEnum._403Forbidden, string redirectUrl = null)
        {
            // Only the POST method sets isPost; it picks the default message and forces a JSON
            // answer.
            bool isPost = filterContext.HttpContext.Request.HttpMethod.Equals("post", StringComparison.OrdinalIgnoreCase);
            if (string.IsNullOrEmpty(msg))
            {
                //错误提示
                if (isPost)
                {
                    msg = "对不起，您没有权限进行此操作!";
                }
                else
                {
                    msg = "对不起，您没有权限访问此页面!";
                }
            }
            // With no target given, a 403 points to the Forbidden page on the domain of the
            // current request.
            if (string.IsNullOrEmpty(redirectUrl))
            {
                var pageUrl = filterContext.HttpContext.Request.Url.AbsoluteUri;
                redirectUrl = StringHelper.DomainFormat(pageUrl) + "/e/HttpException/Forbidden/";
            }
            // The JSON body carries State 0, the message, the HTTP code and the redirect target
            // for client script to act on; the response status code itself is not set here.
            if (isPost || CommonHelper.IsAjaxRequest(filterContext.HttpContext.Request))
            {
                //ajax提交或Post提交，返回json数据
                TipsInfo errorInfo = new TipsInfo();
                errorInfo.State = 0;
                errorInfo.Msg = msg;
                errorInfo.HttpCode = httpCodeEnum;
                errorInfo.Data = new { redirectUrl = redirectUrl };
                filterContext.Result = new JsonResult()
                {
                    ContentType = "application/json",
                    JsonRequestBehavior = JsonRequestBehavior.AllowGet,
                    Data = errorInfo
                };
                return;
            }
            else
            {
                string jsCode = "";
                // A target that contains "/login/" after its first character navigates top.window,
                // so a page inside a frame sends the whole window to login; other targets replace
                // only the current window.
                if (redirectUrl.IndexOf("/login/", StringComparison.OrdinalIgnoreCase) > 0)
                {
                    jsCode = "<script>top.window.location.replace(\"" + redirectUrl + "\")</script>";
                }
                else
                {
                    jsCode = "<script>window.location.replace(\"" + redirectUrl + "\")</script>";
                }

                filterContext.Result = new ContentResult()
                {
                    Content = jsCode
                };
            }

        }
        #endregion
    }
}
