/*
 * Gates member-area info actions per table. The table query parameter is resolved to an id, and
 * the current user's permission set for that table is loaded; on GET it is also exposed to views
 * as PermissionsSet. The action name then picks the checks: add, edit, recycle and delete are
 * tested against CanAdd, MaxNum, CanEdit and CanDelete. List, index and count actions instead get
 * a column filter written to ViewBag. GetListWere must run before GetCount, because GetCount reads
 * the FilterListWhere and FilterListParam that GetListWere leaves. Every refusal goes through
 * NoPermission, which sets filterContext.Result so MVC skips the action.
 */
using System;
using System.Linq;
using System.Web.Mvc;
using ValsaLia.Common;
using ValsaLia.Utils.ORM;
using ValsaLia.BLL;
using ValsaLia.Utils;

namespace ValsaLia.Web.Areas.Member.Controllers.InfoData
{
    /// <summary>
    /// 检测指定栏目的权限过滤类
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, Inherited = false)]
    public class CheckInfoPermissionsAttribute : ActionFilterAttribute
    {
        /// <summary>
        /// 检查权限
        /// </summary>
        public override void OnActionExecuting(ActionExecutingContext filterContext)
        {
            string actionName = filterContext.RouteData.Values["Action"].ToString();
            // ViewBag.CurrentUser must already be filled in when this filter runs; its Uid feeds
            // the quota check, the column lookup and the status counts.
            CurrentUser currentUser = filterContext.Controller.ViewBag.CurrentUser;
            //检查是否有权限访问模块。
            PermissionInformationModel permissions = null;
            DataBaseContext dbContext = DbHelper.DbContext();
            GetPermissions(filterContext, dbContext, currentUser, ref permissions);
            // A null result means GetPermissions already refused the request for a missing or
            // unknown table, so no further checks or filters are built.
            if (permissions == null)
            {
                return;
            }
            CheckPermissions(filterContext, dbContext, currentUser, permissions);
            // CheckPermissions has already refused a closed table; returning here also keeps the
            // list filter and counts from being built for it.
            if (permissions.Open == 0)
            {
                return;
            }
            // Lower-casing makes the match case-insensitive, so an action routed as "PageListData"
            // still reaches the list branch.
            switch (actionName.ToLower())
            {
                //验证列表数据操作权限
                case "listdata":
                case "pagelistdata":
                    GetListWere(filterContext, dbContext, currentUser);
                    break;

                // Index and getcount also need the per-status counts, which GetCount builds from
                // the filter GetListWere has just stored.
                case "getcount":
                case "index":
                    GetListWere(filterContext, dbContext, currentUser);
                    GetCount(filterContext, dbContext);
                    break;
            }
        }

        //获取当前栏目的权限
        private void GetPermissions(ActionExecutingContext filterContext, DataBaseContext dbContext, CurrentUser currentUser, ref PermissionInformationModel permissions)
        {
            InfoTableBLL infoTableBll = new InfoTableBLL(dbContext);

            // The table name is taken only from the query string; an empty value refuses the
            // request and leaves permissions null for the caller.
            string tableName = StringHelper.Format<string>(filterContext.RequestContext.HttpContext.Request.QueryString["table"]);
            if (string.IsNullOrEmpty(tableName))
            {
                NoPermission(filterContext, "无效的table参数!");
                return;
            }
            int tableId = infoTableBll.GetTableId(tableName);
            // Names that GetTableId cannot resolve come back as zero or less and are refused the
            // same way.
            if (tableId <= 0)
            {
                NoPermission(filterContext, "无效的tableId参数!");
                return;
            }
            GetInformationPermissionBLL gipb = null;
            gipb = new GetInformationPermissionBLL(InformationPermissionType.Table, currentUser);
            permissions = gipb.GetPermission(tableId, dbContext);
            // A missing permission record is replaced by a fresh model, so the caller can read its
            // fields and CheckPermissions judges whatever defaults it carries.
            if (permissions == null)
            {
                permissions = new PermissionInformationModel();
            }
            string httpMethod = filterContext.HttpContext.Request.HttpMethod.ToLower();
            // Only GET requests store the permission set in ViewBag, for the page being rendered.
            if (httpMethod == "get")
            {
                filterContext.Controller.ViewBag.PermissionsSet = permissions;
            }
        }

        /// <summary>
        /// 检查权限是否通过
        /// </summary>
        private void CheckPermissions(ActionExecutingContext filterContext, DataBaseContext dbContext, CurrentUser currentUser, PermissionInformationModel permissions)
        {
            string httpMethod = filterContext.HttpContext.Request.HttpMethod.ToLower();
            string actionName = filterContext.RouteData.Values["Action"].ToString();
            if (permissions.Open == 0)
            {
                NoPermission(filterContext, "对不起，您没有权限进行此操作！");
                return;
            }
            switch (actionName.ToLower())
            {
                // Showing the add form needs only CanAdd; the POST that saves also checks the
                // quota and hands AddDefaultState to the action through ViewBag.DefaultState.
                case "add":
                    if (permissions.CanAdd == 0)
                    {
                        NoPermission(filterContext, "对不起，您没有添加信息的权限！");
                        return;
                    }
                    //增加保存时的验证
                    if (httpMethod == "post")
                    {
                        CheckMaxNum(filterContext, dbContext, currentUser, permissions);
                        filterContext.Controller.ViewBag.DefaultState = permissions.AddDefaultState;
                    }
                    break;
                case "edit":
                    // Displaying the edit form is not checked here. Other methods get
                    // EditDefaultState, and CheckEditPermissions then acts only on POST.
                    if (httpMethod != "get")
                    {
                        filterContext.Controller.ViewBag.DefaultState = permissions.EditDefaultState;
                        CheckEditPermissions(filterContext, dbContext, currentUser, permissions);
                    }
                    break;
                // Recycle and delete share one rule set, applied whatever the HTTP method.
                case "recycle":
                case "delete":
                    CheckDeletePermissions(filterContext, dbContext, currentUser, permissions);
                    break;
            }
        }

        private void CheckMaxNum(ActionExecutingContext filterContext, DataBaseContext dbContext, CurrentUser currentUser, PermissionInformationModel permissions)
        {
            //检测是否超出可添加的条数
            int maxNum = permissions.MaxNum;
            if (maxNum == 0)
            {
                //为0表可不限制
                return;
            }
            dbContext.SetDbParamter("uid", currentUser.Uid);
            string tableName = StringHelper.Format<string>(filterContext.RequestContext.HttpContext.Request.QueryString["table"]);
            // Counts this user's rows with state above -3; a null result becomes 0. With MaxNum 5
            // and five such rows, 5 >= 5 refuses a sixth.
            int count = (int)(DbDataBasicMethod.GetField(dbContext, tableName, "count(id) as co", "uid=@uid and state>-3") ?? 0);
            if (count >= maxNum)
            {
                NoPermission(filterContext, "对不起，您的账户最多只能发布" + maxNum + "条信息！");
                return;
            }
        }
        private void CheckEditPermissions(ActionExecutingContext filterContext, DataBaseContext dbContext, CurrentUser currentUser, PermissionInformationModel permissions)
        {
            string httpMethod = filterContext.HttpContext.Request.HttpMethod.ToLower();
            if (httpMethod != "post")
            {
                return;
            }
            // CanEdit 0 refuses every edit, 1 allows only items not yet approved, and any other
            // value allows the edit without looking up the row.
            int limit = permissions.CanEdit;
            if (limit == 0)
            {
                NoPermission(filterContext, "对不起，您的账户没有修改权限!");
                return;
            }
            else if (limit == 1)
            {
                int infoId = StringHelper.Format<int>(filterContext.HttpContext.Request["id"]);
                //检测是否投递到前台待审
                string tableName = StringHelper.Format<string>(filterContext.RequestContext.HttpContext.Request.QueryString["table"]);
                object objState = DbDataBasicMethod.GetField(dbContext, tableName, "state", "id=" + infoId);
                // A null state means no row matched the id, which is reported as deleted.
                if (objState == null)
                {
                    NoPermission(filterContext, "对不起，当前信息已被删除!");
                    return;
                }
                // The unboxing cast needs the state field to come back as a short.
                short state = (short)objState;
                if (state == 1)
                {
                    //已通过审核的不允许修改
                    NoPermission(filterContext, "对不起，当前信息已通过审核，您的账户没有修改权限!");
                    return;
                }
            }
        }
        private void CheckDeletePermissions(ActionExecutingContext filterContext, DataBaseContext dbContext, CurrentUser currentUser, PermissionInformationModel permissions)
        {
            // Same scheme as CanEdit: 0 refuses, 1 allows only unapproved items, and any other
            // value skips the lookup.
            int limit = permissions.CanDelete;
            if (limit == 0)
            {
                NoPermission(filterContext, "对不起，您的账户没有删除权限!");
                return;
            }
            else if (limit == 1)
            {
                int infoId = StringHelper.Format<int>(filterContext.HttpContext.Request["id"]);
                string tableName = StringHelper.Format<string>(filterContext.RequestContext.HttpContext.Request.QueryString["table"]);
                //检测是否投递到前台待审
                string state = (DbDataBasicMethod.GetField(dbContext, tableName, "state", "id=" + infoId) ?? 0).ToString();
                if (state == null || state == "1")
                {
                    //已通过审核的不允许删除
                    NoPermission(filterContext, "对不起，当前信息已通过审核，您的账户没有删除权限!");
                    return;
                }
            }
        }

        /// <summary>
        /// 获取信息查询列表的条件语句
        /// </summary>
        /// <param name="filterContext"></param>
        /// <param name="currentUser"></param>
        private void GetListWere(ActionExecutingContext filterContext, DataBaseContext dbContext, CurrentUser currentUser)
        {
            DbKeyValueList listParam = new DbKeyValueList();
            //过滤列表的附加查询条件
            string listWhere = "";
            // The table id comes from ViewBag.TableId, set before this filter runs, not from the
            // lookup in GetPermissions.
            int tableId = StringHelper.Format<int>(filterContext.Controller.ViewBag.TableId.ToString());

            ColumnBLL columnBLL = new ColumnBLL(dbContext);
            // columnIds is the comma-separated list of columns the user may use in this table; the
            // call also sets CanAdminAllColumn, which is read below.
            string columnIds = columnBLL.GetColumnIds(tableId, currentUser, FromEnum.PlatformWeb);
            int columnId = StringHelper.Format<int>(filterContext.HttpContext.Request.QueryString["columnId"]);
            // With no column requested, full administrators get no restriction and others are
            // limited to their own columns. If that list is empty, no condition is added.
            if (columnId == 0)
            {
                //如果owner没传栏目ID,分两种情况,如果可以管理该表下的所有栏目就获取不到条件，否则表示具备该表部分栏目的许可权限
                if (columnBLL.CanAdminAllColumn)
                {
                    listWhere = "";
                }
                else if (!string.IsNullOrEmpty(columnIds))
                {
                    listWhere += " and columnId in(" + columnIds + ")";
                }
            }
            else if (columnIds.Split(',').Contains(columnId.ToString()))
            {
                // The requested column is joined with its cached children. For example, columnId 5
                // with children "8,9" gives "5,8,9"; permitted "5,8,10" then intersects to "5,8".
                string childrenColumnIds = columnId + "," + CommonDataHelper.GetCacheChildrenIds("pa_column", columnId);
                if (string.IsNullOrEmpty(childrenColumnIds))
                {
                    childrenColumnIds = columnId.ToString();
                }
                string[] intersectArray = columnIds.Split(',').Intersect(childrenColumnIds.Split(',')).ToArray();//取出两个数组的交集
                string intersectColumnIds = string.Join(",", intersectArray);
                intersectColumnIds = StringHelper.Unique<int>(intersectColumnIds);
                // A single id is bound as @columnId, so permitted "3,5,7" against "5,8,9" gives
                // columnId=@columnId with 5. Several ids are written inline as an IN list.
                if (StringHelper.IsInt(intersectColumnIds))
                {
                    listParam.Add("columnId", int.Parse(intersectColumnIds));
                    listWhere += " and columnId=@columnId";
                }
                else if (!string.IsNullOrEmpty(intersectColumnIds))
                {
                    listWhere += " and columnId in(" + intersectColumnIds + ")";
                }
            }
            else
            {
                // A requested column outside the permitted set narrows the list to id 0 instead of
                // showing that column.
                listWhere += " and id=0";
            }
            // Both values are stored even when empty, because the list actions and GetCount read
            // them.
            filterContext.Controller.ViewBag.FilterListParam = listParam;
            filterContext.Controller.ViewBag.FilterListWhere = listWhere;
        }

        /// <summary>
        /// 获取列表明细数据中的数量
        /// </summary>
        /// <param name="filterContext"></param>
        private void GetCount(ActionExecutingContext filterContext, DataBaseContext dbContext)
        {
            CurrentUser currentUser = filterContext.Controller.ViewBag.CurrentUser;
            string tableName = filterContext.Controller.ViewBag.Table;
            dbContext.AddDbParamter("uid", currentUser.Uid);
            string addWhere = filterContext.Controller.ViewBag.FilterListWhere;
            if (!string.IsNullOrEmpty(addWhere))
            {
                DbKeyValueList filterListParam = filterContext.Controller.ViewBag.FilterListParam;
                // The filter's parameters are added so a @columnId in the condition has a value.
                foreach (var item in filterListParam)
                {
                    dbContext.AddDbParamter(item.Key, item.Value);
                }
                // The leading " and " is stripped and a trailing one added. For example, " and
                // columnId=@columnId" becomes "columnId=@columnId and ", which prefixes the uid
                // and state conditions.
                addWhere = "#" + addWhere;
                addWhere = addWhere.Replace("# and ", "");
                addWhere += " and ";
            }
            else
            {
                addWhere = "";
            }
            //先处理搜索，否则有条件会导致数据不正确
            dbContext.ExecutedInitDbParamter = false;
            // Each state is counted in its own query with the same prefix; the (int) casts expect
            // every count query to return a value.
            int countI = (int)DbDataBasicMethod.GetField(dbContext, tableName, "count(id) as co", addWhere + " [uid]=@uid and [state]=0 and isSubColumnData=0");
            //返工数量
            int countS = (int)DbDataBasicMethod.GetField(dbContext, tableName, "count(id) as co", addWhere + " [uid]=@uid and [state]=-1 and isSubColumnData=0");
            //退稿数量
            int countO = (int)DbDataBasicMethod.GetField(dbContext, tableName, "count(id) as co", addWhere + " [uid]=@uid and [state]=-2 and isSubColumnData=0");
            // The three counts are handed to the view as one anonymous object.
            filterContext.Controller.ViewBag.CountData = new { countI = countI, countS = countS, countO = countO };
        }

        private void NoPermission(ActionExecutingContext filterContext, string modelText = "对不起，您没有权限进行此操作！")
        {
            TipsInfo ms = new TipsInfo();
            ms.HttpCode = HttpCodeEnum.Forbidden;
            ms.State = 0;
            ms.Msg = modelText;
            // POST and AJAX requests get a JSON TipsInfo with Forbidden and State 0. AllowGet is
            // needed because AJAX GETs land here too, and MVC otherwise refuses JSON for GET.
            if (filterContext.HttpContext.Request.HttpMethod.Equals("post", StringComparison.OrdinalIgnoreCase)
                || CommonHelper.IsAjaxRequest(filterContext.HttpContext.Request))
            {
                filterContext.Result = new JsonResult()
                {
                    JsonRequestBehavior = JsonRequestBehavior.AllowGet,
                    Data = ms
                };
            }
            else
            {
                // Page requests get a script that sends the browser to the Forbidden page on the
                // same domain; location.replace keeps the refused page out of the history.
                var forbiddenUrl = StringHelper.DomainFormat(filterContext.HttpContext.Request.Url.AbsoluteUri, true) + "/e/HttpException/Forbidden/";
                filterContext.Result = new ContentResult()
                {
                    Content = "<script>window.location.replace(\"" + forbiddenUrl + "\")</script>"
                };
            }
        }
    }
}
