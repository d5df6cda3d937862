/*
 * Decides whether a member-site request may proceed, setting filterContext.Result to a refusal
 * when it may not. OnAuthorization clears login state and answers 401 when the user is null or has
 * MemberGroupId 0; every other user goes through CheckAuthorization and CheckMenuItemPermissions
 * with the Member menu type. The member login address is read once per instance in the
 * constructor. It is reused both for the login redirect and for the default Forbidden page.
 * NoPermission answers POST and AJAX requests with JSON and all other requests with a script
 * redirect.
 */
using ValsaLia.BLL;
using ValsaLia.Common;
using ValsaLia.Utils;
using System;
using System.Web.Mvc;

namespace ValsaLia.Web.UserPermission
{
    /// <summary>
    /// 会员用户权限验证
    /// </summary>
    public class MemberPermissionAuthority
    {
        #region 会话验证是否登录状态
        /// <summary>
        /// Holds the base address from UserApiHelper.LoginUrl(false), fixed for the life of the
        /// instance.
        /// </summary>
        private string ConfigMemberDomain;
        public MemberPermissionAuthority()
        {
            ConfigMemberDomain = UserApiHelper.LoginUrl(false);
        }
        /// <summary>
        /// 会员身份验证
        /// </summary>
        /// <param name="filterContext"></param>
        public void OnAuthorization(AuthorizationContext filterContext, CurrentUser user)
        {
            if (user == null)
            {
                // Login state is cleared even when no user was found, before the 401 result is
                // set.
                LoginingUserBLL.RemoveState();
                NotLoginIn(filterContext);
                return;
            }

            //获取会员组
            int memberGroupId = user.MemberGroupId;
            // A group id of 0 counts as an invalid session. It is logged as LoginOut, the state is
            // cleared and a 401 result is set.
            if (memberGroupId == 0)
            {
                //记录下退出登录日志
                LogHelper.SaveLog(WebLogTypeEnum.LoginOut, "MemberGroupId未设置，导致登录状态失效", user,
                    filterContext.HttpContext.Request.RawUrl, StringHelper.GetClientIP());

                LoginingUserBLL.RemoveState();
                NotLoginIn(filterContext);
                return;
            }

            //继续判断菜单权限
            CheckAuthorization(filterContext, user);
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

            // The lookup key is built the same way as in the back office: request type, route
            // controller and action, and the controller class's namespace.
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

            // There is no super-admin bypass here, so every member request not marked
            // NotCheckMenuItemPermissions goes through this Member-type lookup.
            GetMenuPermissionBLL menuPermissions = new GetMenuPermissionBLL(MenuPermissionType.Member, currentUser);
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
        private void NotLoginIn(AuthorizationContext filterContext)
        {
            // The login target is ConfigMemberDomain followed by "/login/"; NoPermission still
            // navigates it with window rather than top.window.
            string redirectUrl = ConfigMemberDomain + "/login/";
            NoPermission(filterContext, "未登录或登录超时，请重新登录!", HttpCodeEnum._401Unauthorized, redirectUrl);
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
            if (string.IsNullOrEmpty(redirectUrl))
            {
                // The default Forbidden page is built from the configured member domain rather
                // than from the request URL.
                redirectUrl = StringHelper.DomainFormat(ConfigMemberDomain) + "/e/HttpException/Forbidden/";
            }
            // The JSON body carries State 0, the message, the HTTP code and the redirect target; a
            // 401 from NotLoginIn reaches the client only through HttpCode in the body.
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
                // Every non-JSON refusal, the login redirect included, replaces only the current
                // window, never the top frame.
                string jsCode = "<script>window.location.replace(\"" + redirectUrl + "\")</script>";

                filterContext.Result = new ContentResult()
                {
                    Content = jsCode
                };
            }

        }
        #endregion
    }
}
