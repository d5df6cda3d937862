using System;
using System.Web.Mvc;
using ValsaLia.BLL;
using ValsaLia.Common;
using ValsaLia.Utils;
using ValsaLia.Utils.ORM;

namespace ValsaLia.Web.Filter
{
    /// <summary>
    /// 后台信息管理的信息权限（管理员自己的设置，没有时取部门的）：开启、添加、修改、删除，只管理自己发布的信息
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, Inherited = true, AllowMultiple = false)]
    public class CheckInfoAdminPermissionsAttribute : ActionFilterAttribute
    {
        public override void OnActionExecuting(ActionExecutingContext filterContext)
        {
            CurrentUser currentUser = filterContext.Controller.ViewBag.CurrentUser;
            if (currentUser == null || currentUser.IsSuperAdmin)
            {
                return;
            }
            DataBaseContext dbContext = DbHelper.DbContext();
            string table = StringHelper.Format<string>(filterContext.HttpContext.Request.QueryString["table"]);
            int tableId = new InfoTableBLL(dbContext).GetTableId(table);
            var permissions = new GetInformationPermissionBLL(InformationPermissionType.User, currentUser).GetPermission(tableId, dbContext);
            filterContext.Controller.ViewBag.PermissionsSet = permissions;
            if (permissions.Open == 0)
            {
                NoPermission(filterContext, "对不起，您没有管理此信息表的权限！");
                return;
            }
            bool isPost = filterContext.HttpContext.Request.HttpMethod.Equals("post", StringComparison.OrdinalIgnoreCase);
            switch (filterContext.ActionDescriptor.ActionName.ToLower())
            {
                case "add":
                    if (permissions.CanAdd == 0)
                    {
                        NoPermission(filterContext, "对不起，您没有添加信息的权限！");
                        return;
                    }
                    filterContext.Controller.ViewBag.DefaultState = permissions.AddDefaultState;
                    break;
                case "edit":
                    if (isPost && permissions.CanEdit == 0)
                    {
                        NoPermission(filterContext, "对不起，您的账户没有修改权限!");
                        return;
                    }
                    filterContext.Controller.ViewBag.DefaultState = permissions.EditDefaultState;
                    break;
                case "recycle":
                case "delete":
                    if (permissions.CanDelete == 0)
                    {
                        NoPermission(filterContext, "对不起，您的账户没有删除权限!");
                        return;
                    }
                    break;
            }
            if (permissions.OnlyAdminMyself == 1)
            {
                var listParam = new DbKeyValueList();
                listParam.Add("filterUid", currentUser.Uid);
                filterContext.Controller.ViewBag.FilterListParam = listParam;
                filterContext.Controller.ViewBag.FilterListWhere = " and [uid]=@filterUid";
            }
        }

        private void NoPermission(ActionExecutingContext filterContext, string msg)
        {
            filterContext.Result = new JsonResult
            {
                JsonRequestBehavior = JsonRequestBehavior.AllowGet,
                Data = new TipsInfo { State = 0, HttpCode = HttpCodeEnum.Forbidden, Msg = msg }
            };
        }
    }
}
