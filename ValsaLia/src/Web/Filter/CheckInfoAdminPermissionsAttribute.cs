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
                GetCount(filterContext);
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
                case "infoadd":
                    if (permissions.CanAdd == 0)
                    {
                        NoPermission(filterContext, "对不起，您没有添加信息的权限！");
                        return;
                    }
                    filterContext.Controller.ViewBag.DefaultState = permissions.AddDefaultState;
                    break;
                case "edit":
                case "infoedit":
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
            GetCount(filterContext);
        }

        /// <summary>
        /// GetCount 读取的待审、返工、退稿数量（只管理自己发布的信息时只数自己的）
        /// </summary>
        private void GetCount(ActionExecutingContext filterContext)
        {
            if (filterContext.ActionDescriptor.ActionName.ToLower() != "getcount")
            {
                return;
            }
            DataBaseContext dbContext = DbHelper.DbContext();
            string table = StringHelper.Format<string>(filterContext.HttpContext.Request.QueryString["table"]);
            if (!new InfoTableBLL(dbContext).IsExists(table))
            {
                return;
            }
            string where = "isSubColumnData=0";
            if (filterContext.Controller.ViewBag.FilterListWhere != null)
            {
                dbContext.AddDbParamter("filterUid", ((CurrentUser)filterContext.Controller.ViewBag.CurrentUser).Uid);
                where += filterContext.Controller.ViewBag.FilterListWhere;
            }
            dbContext.ExecutedInitDbParamter = false;
            Func<int, int> count = state => (int)DbDataBasicMethod.GetField(dbContext, table, "count(id) as co", where + " and [state]=" + state);
            filterContext.Controller.ViewBag.CountData = new { countI = count(0), countS = count(-1), countO = count(-2) };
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
