/*
 * Answers menu-permission checks for two audiences through two endpoints that share one pattern.
 * Each resolves the caller with GetUser, rejects first by identity, then by role (the
 * administrator flag or the member group), then by missing query parameters. It then asks
 * GetMenuPermissionBLL whether the nameSpace, controllerName, actionName and requestType tuple is
 * allowed. Every outcome is a single serialized TipsInfo whose HttpCode, State and Msg show which
 * check stopped the request. The endpoints differ only in the MenuPermissionType they pass and in
 * their role test, so one user can pass one endpoint and fail the other.
 */
using System.Web;
using System.Web.Routing;
using ValsaLia.BLL;
using ValsaLia.Common;
using ValsaLia.Utils;
using ValsaLia.Utils.ORM;

namespace ValsaLia.Web.WebApi
{
    /// <summary>
    /// 权限验证
    /// </summary>
    public class PermissionsValidateApi
    {
        /// <summary>
        /// 后台菜单权限验证
        /// </summary>
        /// <param name="requestBase"></param>
        /// <returns></returns>
        [WebApiAttribute("AdminPermissions.Validate", "Get", true, "验证菜单权限,传递nameSpace,controllerName(无controller后缀), actionName, requestType四个参数", true)]
        public static string AdminPermissionsGet(HttpRequestBase requestBase)
        {
            TipsInfo info = new TipsInfo();
            // Each failing branch overwrites this default. A granted request is returned with the
            // values set here and nothing else changed.
            info.HttpCode = HttpCodeEnum.客户端请求未授权;
            // Identity is checked before any query parameter, so a request without a usable token
            // gets the unauthorized reply even when its parameters are also wrong.
            CurrentUser currentUser = GetUser(requestBase);
            if (currentUser == null)
            {
                info.HttpCode = HttpCodeEnum.客户端请求未授权;
                info.State = 0;
                info.Msg = "Unauthorized";
                info.Description = "Header中的UserToken未定义";
                return JsonHelper.JsonParse(info);
            }
            // Being logged in is not enough for the back-end check: IsAdministrator must be true,
            // and this is tested before the four parameters are read.
            if (currentUser.IsAdministrator == false)
            {
                info.HttpCode = HttpCodeEnum.服务器理解请求但拒绝处理它;
                info.State = 0;
                info.Msg = "Forbidden";
                info.Description = "当前用户不是管理员";
                return JsonHelper.JsonParse(info);
            }

            string nameSpace = requestBase.QueryString["nameSpace"];
            string controllerName = requestBase.QueryString["controllerName"];
            string actionName = requestBase.QueryString["actionName"];
            string requestType = requestBase.QueryString["requestType"];
            // All four values must be non-empty; a single missing one fails the whole request with
            // the same reply.
            if (string.IsNullOrEmpty(nameSpace) || string.IsNullOrEmpty(controllerName) || string.IsNullOrEmpty(actionName) || string.IsNullOrEmpty(requestType))
            {
                info.HttpCode = HttpCodeEnum.服务器无法根据客户端请求的内容特性完成请求;
                info.State = 0;
                info.Msg = "Forbidden";
                info.Description = "参数错误!";
                return JsonHelper.JsonParse(info);
            }


            // The 后台权限 type selects which permission set the user is checked against; the member
            // endpoint passes 前台权限 instead.
            GetMenuPermissionBLL bll = new GetMenuPermissionBLL(MenuPermissionType.后台权限, currentUser);
            bool permission = bll.HasMenuItemPermissions(nameSpace, controllerName, actionName, requestType);
            // A denial sets Forbidden here but does not return early; the same info object is
            // serialized below on both paths.
            if (!permission)
            {
                info.HttpCode = HttpCodeEnum.服务器理解请求但拒绝处理它;
                info.State = 0;
                info.Msg = "Forbidden";
            }
            return JsonHelper.JsonParse(info);
        }


        /// <summary>
        /// 前台菜单权限验证
        /// </summary>
        /// <param name="requestBase"></param>
        /// <returns></returns>
        [WebApiAttribute("MemberPermissions.Validate", "Get", true, "验证菜单权限,传递nameSpace,controllerName(无controller后缀), actionName, requestType四个参数", false)]
        public static string MemberPermissionsGet(HttpRequestBase requestBase)
        {
            TipsInfo info = new TipsInfo();
            info.HttpCode = HttpCodeEnum.客户端请求未授权;
            CurrentUser currentUser = GetUser(requestBase);
            // This branch leaves Msg as an empty string and sets no Description, unlike the
            // administrator endpoint.
            if (currentUser==null)
            {
                info.HttpCode = HttpCodeEnum.客户端请求未授权;
                info.State = 0;
                info.Msg = "";
                return JsonHelper.JsonParse(info);
            }
            // A MemberGroupId of 0 counts as no group, and such a user is refused before the
            // parameters are read.
            if (currentUser.MemberGroupId == 0)
            {
                info.HttpCode = HttpCodeEnum.服务器理解请求但拒绝处理它;
                info.State = 0;
                info.Msg = "用户组未设置！";
                return JsonHelper.JsonParse(info);
            }

            string nameSpace = requestBase.QueryString["nameSpace"];
            string controllerName = requestBase.QueryString["controllerName"];
            string actionName = requestBase.QueryString["actionName"];
            string requestType = requestBase.QueryString["requestType"];
            if (string.IsNullOrEmpty(nameSpace) || string.IsNullOrEmpty(controllerName) || string.IsNullOrEmpty(actionName) || string.IsNullOrEmpty(requestType))
            {
                info.HttpCode = HttpCodeEnum.服务器无法根据客户端请求的内容特性完成请求;
                info.State = 0;
                info.Msg = "参数错误!";
                return JsonHelper.JsonParse(info);
            }

            GetMenuPermissionBLL bll = new GetMenuPermissionBLL(MenuPermissionType.前台权限, currentUser);
            bool permission = bll.HasMenuItemPermissions(nameSpace, controllerName, actionName, requestType);
            if (!permission)
            {
                info.HttpCode = HttpCodeEnum.服务器理解请求但拒绝处理它;
                info.State = 0;
                info.Msg = "Forbidden";
            }
            return JsonHelper.JsonParse(info);
        }



        /// <summary>
        /// Reads UserToken from the cookie, then from the header. When neither holds a non-empty
        /// value it returns null without creating a database context; otherwise the user comes from
        /// LoginingUserBLL.GetUserByToken, which may itself return null.
        /// </summary>
        private static CurrentUser GetUser(HttpRequestBase requestBase)
        {
            string userToken = requestBase.Cookies["UserToken"]?.Value;
            if (string.IsNullOrEmpty(userToken))
            {
                userToken = requestBase.Headers["UserToken"];
            }
            if (string.IsNullOrEmpty(userToken))
            {
                return null;
            }
            DataBaseContext dbContext = DbHelper.DbContext();
            LoginingUserBLL loginBll = new LoginingUserBLL(dbContext);
            return loginBll.GetUserByToken(userToken);
        }
    }
}
