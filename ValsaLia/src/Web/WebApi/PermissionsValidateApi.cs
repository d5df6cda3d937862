/*
 * Two GET endpoints answer whether the caller may use a given menu action: one checks the admin
 * menu, the other the member menu, and each returns a serialized TipsInfo. Both first resolve the
 * caller through GetUser, then apply a role check, then require four query-string values before
 * asking GetMenuPermissionBLL. Every failure sets HttpCode and State 0 and returns at once. A call
 * that passes all checks keeps the OK code set at the start.
 */
namespace ValsaLia.Web.WebApi
{
    using System.Web;
    using ValsaLia.BLL;
    using ValsaLia.Common;
    using ValsaLia.Utils;

    public class PermissionsValidateApi
    {
        [WebApi("AdminPermissions.Validate", "Get", true, "验证菜单权限,传递nameSpace,controllerName(无controller后缀), actionName, requestType四个参数", true )]
        public static string AdminPermissionsGet(HttpRequestBase requestBase)
        {
            // HttpCode is set to OK here and changed only on a failure path, so a request that
            // passes every check returns OK.
            var responMsg = new TipsInfo();
            responMsg.HttpCode = HttpCodeEnum.OK;

            // This is null when neither the cookie nor the header carries a token, or when the
            // token lookup yields no user.
            var user = GetUser(requestBase);
            if (user == null)
            {
                responMsg.HttpCode = HttpCodeEnum.Unauthorized;
                responMsg.State = 0;
                responMsg.Msg = "Unauthorized";
                responMsg.Description = "Header中的UserToken未定义";
                return JsonHelper.JsonParse(responMsg);
            }

            // The role check runs before the parameters are read, so a non-administrator gets
            // Forbidden even when parameters are missing.
            if (!user.IsAdministrator)
            {
                responMsg.HttpCode = HttpCodeEnum.Forbidden;
                responMsg.State = 0;
                responMsg.Msg = "Forbidden";
                responMsg.Description = "当前用户不是管理员";
                return JsonHelper.JsonParse(responMsg);
            }

            string nameSpace = requestBase.QueryString["nameSpace"];
            string controllerName = requestBase.QueryString["controllerName"];
            string actionName = requestBase.QueryString["actionName"];
            string requestType = requestBase.QueryString["requestType"];
            // All four values must be non-empty. A missing or blank value stops the call with
            // NotAcceptable before any menu lookup.
            if (string.IsNullOrEmpty(nameSpace)
                || string.IsNullOrEmpty(controllerName)
                || string.IsNullOrEmpty(actionName)
                || string.IsNullOrEmpty(requestType))
            {
                responMsg.HttpCode = HttpCodeEnum.NotAcceptable;
                responMsg.State = 0;
                responMsg.Msg = "Forbidden";
                responMsg.Description = "参数错误!";
                return JsonHelper.JsonParse(responMsg);
            }

            var menuBll = new GetMenuPermissionBLL(MenuPermissionType.AdminMenu, user);
            // Because && short-circuits, a super admin skips HasMenuItemPermissions entirely and
            // gets OK whenever the four parameters are present.
            if (!user.IsSuperAdmin && !menuBll.HasMenuItemPermissions(nameSpace, controllerName, actionName, requestType))
            {
                responMsg.HttpCode = HttpCodeEnum.Forbidden;
                responMsg.State = 0;
                responMsg.Msg = "Forbidden";
            }

            return JsonHelper.JsonParse(responMsg);
        }

        [WebApi("MemberPermissions.Validate", "Get", true, "验证菜单权限,传递nameSpace,controllerName(无controller后缀), actionName, requestType四个参数",false)]
        public static string MemberPermissionsGet(HttpRequestBase requestBase)
        {
            var responMsg = new TipsInfo();
            responMsg.HttpCode = HttpCodeEnum.OK;

            var user = GetUser(requestBase);
            if (user == null)
            {
                responMsg.HttpCode = HttpCodeEnum.Unauthorized;
                responMsg.State = 0;
                responMsg.Msg = "";
                return JsonHelper.JsonParse(responMsg);
            }

            // A MemberGroupId of 0 counts as no group assigned and is rejected before the
            // parameters are checked.
            if (user.MemberGroupId == 0)
            {
                responMsg.HttpCode = HttpCodeEnum.Forbidden;
                responMsg.State = 0;
                responMsg.Msg = "用户组未设置！";
                return JsonHelper.JsonParse(responMsg);
            }

            string nameSpace = requestBase.QueryString["nameSpace"];
            string controllerName = requestBase.QueryString["controllerName"];
            string actionName = requestBase.QueryString["actionName"];
            string requestType = requestBase.QueryString["requestType"];
            if (string.IsNullOrEmpty(nameSpace)
                || string.IsNullOrEmpty(controllerName)
                || string.IsNullOrEmpty(actionName)
                || string.IsNullOrEmpty(requestType))
            {
                responMsg.HttpCode = HttpCodeEnum.NotAcceptable;
                responMsg.State = 0;
                responMsg.Msg = "参数错误!";
                return JsonHelper.JsonParse(responMsg);
            }

            // This uses the member menu, and unlike the admin endpoint there is no super-admin
            // bypass, so every member goes through the permission lookup.
            var menuBll = new GetMenuPermissionBLL(MenuPermissionType.UserMenu, user);
            if (!menuBll.HasMenuItemPermissions(nameSpace, controllerName, actionName, requestType))
            {
                responMsg.HttpCode = HttpCodeEnum.Forbidden;
                responMsg.State = 0;
                responMsg.Msg = "Forbidden";
            }

            return JsonHelper.JsonParse(responMsg);
        }
        /// <summary>
        /// The cookie takes precedence and the header is read only when the cookie is absent or
        /// empty. For example, an empty cookie with header "abc" resolves the token "abc".
        /// </summary>
        private static CurrentUser GetUser(HttpRequestBase requestBase)
        {
            var routeValues = requestBase.QueryString;
            string userToken = requestBase.Cookies["UserToken"]?.Value;
            if (string.IsNullOrEmpty(userToken))
            {
                userToken = requestBase.Headers["UserToken"];
            }

            if (string.IsNullOrEmpty(userToken))
            {
                return null;
            }
            // A new DbContext is created on each call just for the token lookup.
            var dbContext = DbHelper.DbContext();
            var bll = new LoginingUserBLL(dbContext);
            var user = bll.GetUserByToken(userToken);
            return user;
        }
    }
}
