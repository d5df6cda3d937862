/*
 * Global authorization filter that loads the current user, sets CORS headers for allowed origins,
 * and hands admin- or member-marked actions to the matching permission check. AuthorizeCore always
 * allows and HandleUnauthorizedRequest does nothing, so the base AuthorizeAttribute logic never
 * blocks a request. Any blocking is left to the permission authority classes. For non-anonymous
 * actions the user model ends up in ViewBag.CurrentUser.
 */
using System;
using System.Web;
using System.Web.Mvc;
using ValsaLia.Common;
using ValsaLia.Utils;
using ValsaLia.BLL;
namespace ValsaLia.Web
{
    /// <summary>
    /// 登录验证
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly, Inherited = true)]
    public class UserPermissionFilter : AuthorizeAttribute
    {
        public override void OnAuthorization(AuthorizationContext filterContext)
        {
            bool isAdminAction = false;
            // The attribute counts when it is on either the action or its controller, including
            // inherited declarations.
            if ((filterContext.ActionDescriptor.IsDefined(typeof(AdminPermissionAttribute), true) ||
                 filterContext.ActionDescriptor.ControllerDescriptor.IsDefined(typeof(AdminPermissionAttribute), true)))
            {
                isAdminAction = true;
            }
            //调用 OnAuthorization之前，需要先检查用户TOKEN是否存在，如果不存在，需先设置 CanReadSessionToken = true
            var userBLL = new LoginingUserBLL(DbHelper.DbContext());
            if (!isAdminAction)
            {
                //非管理后台不需要一次性token验证，只需在客户端另行验证siteid即可
                userBLL.CanReadSessionToken = true;
            }
            // This runs before the anonymous check, so anonymous actions also receive the CORS
            // headers.
            SetCrossDomain(filterContext);//为跨域调用设置响应头
            // The user is loaded before the anonymous return as well, and may be null when nobody
            // is logged in.
            var model = userBLL.Get();

            if (filterContext.ActionDescriptor.IsDefined(typeof(AllowAnonymousAttribute), true) ||
                filterContext.ActionDescriptor.ControllerDescriptor.IsDefined(typeof(AllowAnonymousAttribute), true))
            {
                // Anonymous actions return here, which skips the permission checks and leaves
                // ViewBag.CurrentUser unset.
                return;
            }
            // When both markings are present, the admin marking wins over the member marking.
            if (isAdminAction) //管理权限
            {
                var loginPerssion = new UserPermission.AdminPermissionAuthority();
                loginPerssion.OnAuthorization(filterContext, model);
            }
            else if (filterContext.ActionDescriptor.IsDefined(typeof(MemberPermissionAttribute), true) ||
                    filterContext.ActionDescriptor.ControllerDescriptor.IsDefined(typeof(MemberPermissionAttribute), true)) //会员权限
            {
                var loginPerssion = new UserPermission.MemberPermissionAuthority();
                loginPerssion.OnAuthorization(filterContext, model);
            }

            // An empty CurrentUser stands in for a missing login, so views always get a non-null
            // object.
            if (model == null) model = new CurrentUser();
            filterContext.Controller.ViewBag.CurrentUser = model;
        }

        protected override bool AuthorizeCore(HttpContextBase context)
        {
            return true;
        }
        protected override void HandleUnauthorizedRequest(AuthorizationContext filterContext)
        {
        }
        /// <summary> 为跨域调用添加响应头 </summary>
        private void SetCrossDomain(AuthorizationContext filterContext)
        {
            var request = filterContext.HttpContext.Request;
            var origin = request.Headers["Origin"];
            if (!string.IsNullOrEmpty(origin))
            {
                var sysConfig = SystemConfig.Get();
                var crossConfig = sysConfig.CrossDomain;
                if (string.IsNullOrEmpty(crossConfig))
                {
                    return;
                }
                // Config entries are split on commas, semicolons, spaces, pipes, tabs and line
                // breaks, then trimmed and stripped of trailing slashes. Each is compared with the
                // Origin header ignoring case, so an entry written with a trailing slash still
                // matches an origin without one.
                if (Array.Exists(crossConfig.Split(new[] { ',', ';', ' ', '|', '\r', '\n', '\t' }, StringSplitOptions.RemoveEmptyEntries),
                    d => string.Equals(d.Trim().TrimEnd('/'), origin, StringComparison.OrdinalIgnoreCase)))
                {
                    var response = filterContext.HttpContext.Response;
                    response.AppendHeader("Access-Control-Allow-Origin", origin);//允许指定域名的请求 ，ajax不支持跨域cookie
                    response.AppendHeader("Access-Control-Allow-Headers", "X-Requested-With,Content-Type,Accept,Origin,UserToken");//Options附加响应头
                    response.AppendHeader("Access-Control-Allow-Methods", "GET,POST,OPTIONS");
                    response.AppendHeader("Access-Control-Allow-Credentials", "true");//允许携带cookie
                }
            }
        }

    }
}
