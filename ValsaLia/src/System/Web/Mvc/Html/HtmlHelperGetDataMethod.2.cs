/*
 * Razor view helpers that load lookup data through the BLL classes and hand it to views as
 * sequences, single records or JSON strings. Most list methods follow one pattern: they get a
 * DataBaseContext from DbHelper and load rows from a BLL. They then apply an optional filter, a
 * default or caller-supplied ascending sort and an optional descending sort. Finally they either
 * return the sequence or project it to objects with lower-case keys and serialize it with
 * JsonHelper.JsonParse. Several methods read per-request state that the controller must set before
 * the view renders: ViewBag.CurrentUser and ViewBag.SiteId. The tree helpers walk ids in
 * caller-supplied lists through CommonDataHelper, and GetDataList sets SQL parameters on the
 * context before calling QueryToDynamic.Query.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using ValsaLia.BLL;
using ValsaLia.Common;
using ValsaLia.Utils;
using ValsaLia.Utils.ORM;

namespace System.Web.Mvc.Html
{
    /// <summary>
    /// Extension methods on HtmlHelper, called from views as Html.Name(...); many of them use the
    /// helper only to reach ViewBag, ViewContext or the response, and the rest ignore it.
    /// </summary>
    public static class HtmlHelperGetDataMethod
    {
        /// <summary>
        /// Runs the same query as GetTreeOptions and serializes the result for embedding in page
        /// script; nameField is passed on as GetTreeOptions' fieldName.
        /// </summary>
        public static string GetTreeOptionsJson(this HtmlHelper htmlHelper, string table, string nameField = "name", string condition = "", string orderBy = "id asc",object dbParams=null)
        {
            var list = GetTreeOptions(htmlHelper, table, nameField, condition, orderBy, dbParams);
            return JsonHelper.JsonParse(list);
        }
        public static IEnumerable<TreeOptionsItem> GetTreeOptions(this HtmlHelper htmlHelper, string table, string fieldName = "name", string condition = "", string orderBy = "id asc", object dbParams = null)
        {
            // CurrentUser() never returns null, so CommonDataHelper always gets an instance, which
            // is an empty one when the ViewBag holds no user.
            CurrentUser currentUser = htmlHelper.CurrentUser();
            var list = CommonDataHelper.GetTreeOptions(currentUser, table, fieldName, condition, orderBy, dbParams);
            return list;
        }
        /// <summary>
        /// JSON form of GetOptions with the same argument pass-through.
        /// </summary>
        public static string GetOptionsJson(this HtmlHelper htmlHelper, string table,string nameField= "name", string condition = "", string orderBy = "id asc",object dbParams=null)
        {
            var list = GetOptions(htmlHelper, table, nameField, condition, orderBy, dbParams);
            return JsonHelper.JsonParse(list);
        }
        public static IEnumerable<OptionsItem> GetOptions(this HtmlHelper htmlHelper,string table, string fieldName = "name", string condition="", string orderBy = "id asc",object dbParams=null)
        {
            DataBaseContext dbContext= DbHelper.DbContext();
            CurrentUser currentUser = htmlHelper.CurrentUser();
            // Flat counterpart of GetTreeOptions; table, fieldName, condition, orderBy and
            // dbParams go to CommonDataHelper unchanged, scoped by the viewer from CurrentUser().
            var list= CommonDataHelper.GetOptions(currentUser, table, fieldName, condition, orderBy, dbParams);
            return list;
        }
        /// <summary>
        /// 根据登录Token获取登录用户
        /// </summary>
        /// <param name="htmlHelper"></param>
        /// <param name="userToken">如果为空，则从公用ViewBag.CurrentUser中获取</param>
        /// <returns></returns>
        public static CurrentUser CurrentUser(this HtmlHelper htmlHelper, string userToken = null)
        {
            CurrentUser currentUser = null;
            if (string.IsNullOrEmpty(userToken))
            {
                // With no token, the user is whatever the controller stored in
                // ViewBag.CurrentUser; assigning that dynamic value to CurrentUser fails at
                // runtime if the entry holds some other type.
                dynamic temp =htmlHelper.ViewContext.ViewBag;
                currentUser =temp.CurrentUser;
            }
            else
            {
                // A token resolves the user through LoginingUserBLL instead, and the ViewBag is
                // not consulted.
                DataBaseContext dbContext = DbHelper.DbContext();
                LoginingUserBLL loginingUserBLL = new LoginingUserBLL(dbContext);
                currentUser = loginingUserBLL.GetUserByToken(userToken);
            }
            // Falls back to a new CurrentUser so callers can use the result without a null check;
            // an unknown token or missing ViewBag entry therefore yields a default-constructed
            // user, not null.
            if(currentUser==null)
            {
                currentUser = new CurrentUser();
            }
            return currentUser;
        }
        /// <summary>
        /// Returns a lazily evaluated sequence: the filter and sorts run when the view enumerates
        /// it, and each enumeration runs them again.
        /// </summary>
        public static IEnumerable<object> GetSiteList(this HtmlHelper htmlHelper, Func<dynamic, bool> func = null, Func<dynamic, dynamic> orderFunc = null, Func<dynamic, dynamic> orderDescFunc = null)
        {
            DataBaseContext dbContext = DbHelper.DbContext();
            SiteBLL siteBLL = new SiteBLL(dbContext);
            var list = siteBLL.GetList();
            if (func != null)
            {
                list = list.Where(func);
            }
            if (orderFunc == null)
            {
                // Without orderFunc the list is sorted ascending by Id.
                list = list.OrderBy(c => c.Id);
            }
            else
            {
                list = list.OrderBy(orderFunc);
            }
            // OrderByDescending after OrderBy re-sorts the whole sequence by the descending key,
            // and because LINQ sorts are stable the earlier order only breaks ties. Example: sites
            // (Id 1, Rank 5), (Id 2, Rank 9), (Id 3, Rank 5) with orderDescFunc c => c.Rank come
            // out as 2, 1, 3.
            if (orderDescFunc != null)
            {
                list = list.OrderByDescending(orderDescFunc);
            }
            return list;
        }
        /// <summary>
        /// 获取用户有权限站点
        /// </summary>
        /// <param name="htmlHelper"></param>
        /// <param name="func"></param>
        /// <param name="orderFunc"></param>
        /// <param name="orderDescFunc"></param>
        /// <returns></returns>
        public static IEnumerable<object> GetSiteListByUser(this HtmlHelper htmlHelper, CurrentUser user,Func<dynamic, bool> func = null, Func<dynamic, dynamic> orderFunc = null, Func<dynamic, dynamic> orderDescFunc = null)
        {
            // Same pipeline as GetSiteList, except that the base list comes from
            // siteBLL.GetList(user) with the user passed in by the caller, not read from the
            // ViewBag.
            DataBaseContext dbContext = DbHelper.DbContext();
            SiteBLL siteBLL = new SiteBLL(dbContext);
            var list = siteBLL.GetList(user);
            if (func != null)
            {
                list = list.Where(func);
            }
            if (orderFunc == null)
            {
                list = list.OrderBy(c => c.Id);
            }
            else
            {
                list = list.OrderBy(orderFunc);
            }
            if (orderDescFunc != null)
            {
                list = list.OrderByDescending(orderDescFunc);
            }
            return list;
        }
        /// <summary>
        /// 当前站点id，如果没有定义viewBag.siteId则抛错
        /// </summary>
        /// <param name="htmlHelper"></param>
        /// <returns></returns>
        public static int CurrentSiteId(this HtmlHelper htmlHelper)
        {
            int siteId = 0;
            // The null-conditional chain means a missing ViewContext, ViewBag or SiteId all end in
            // the exception below instead of a NullReferenceException, so this method never
            // returns the initial 0 because of a missing value.
            if ( htmlHelper.ViewContext?.ViewBag?.SiteId!=null)
            {
                // The cast needs SiteId to hold a value the runtime binder can convert to int; a
                // stored string such as "3" throws here instead of being parsed.
                siteId = (int)htmlHelper.ViewContext.ViewBag.SiteId;
            }
            else
            {
                throw new Exception("当前页面未定义ViewBag.SiteId");
            }
            return siteId;
        }
        public static string SiteUrl(this HtmlHelper htmlHelper, int? siteId=null,bool includeDomain=true)
        {
            // A null siteId falls back to CurrentSiteId, so on a page without ViewBag.SiteId this
            // call throws; includeDomain goes to GetSiteUrlPrefix unchanged.
            if(!siteId.HasValue)
            {
                siteId =CurrentSiteId(htmlHelper);
            }
            DataBaseContext dbContext = DbHelper.DbContext();
            return WebUrlBuildBLL.GetSiteUrlPrefix(dbContext, siteId.Value,includeDomain);
        }
        public static dynamic SiteData(this HtmlHelper htmlHelper, int? siteId = null)
        {
            DataBaseContext dbContext = DbHelper.DbContext();
            SiteBLL siteBLL = new SiteBLL(dbContext);
            // Same fallback as SiteUrl; the context and BLL are created before the fallback, so
            // they already exist when CurrentSiteId throws.
            if (!siteId.HasValue)
            {
                siteId = CurrentSiteId(htmlHelper);
            }
            var data = siteBLL.GetData(siteId.Value);
            return data;
        }
        /// <summary>
        /// Role list with the site-list pipeline; the default ascending key is Id.
        /// </summary>
        public static IEnumerable<object> GetRoleList(this HtmlHelper htmlHelper, Func<dynamic, bool> func = null, Func<dynamic, dynamic> orderFunc = null, Func<dynamic, dynamic> orderDescFunc = null)
        {
            DataBaseContext dbContext = DbHelper.DbContext();
            RoleBLL roleBLL = new RoleBLL(dbContext);
            var list = roleBLL.GetList();
            if (func != null)
            {
                list = list.Where(func);
            }
            if (orderFunc == null)
            {
                list = list.OrderBy(c => c.Id);
            }
            else
            {
                list = list.OrderBy(orderFunc);
            }
            if (orderDescFunc != null)
            {
                list = list.OrderByDescending(orderDescFunc);
            }

            return list;
        }
        /// <summary>
        /// Member-group list with the same pipeline; the default ascending key is Rank.
        /// </summary>
        public static IEnumerable<object> GetMemberGroupList(this HtmlHelper htmlHelper, Func<dynamic, bool> func = null, Func<dynamic, dynamic> orderFunc = null, Func<dynamic, dynamic> orderDescFunc = null)
        {
            DataBaseContext dbContext = DbHelper.DbContext();
            MemberGroupBLL memberGroupBLL = new MemberGroupBLL(dbContext);
            var list = memberGroupBLL.GetList();
            if (func != null)
            {
                list = list.Where(func);
            }
            if (orderFunc == null)
            {
                list = list.OrderBy(c => c.Rank);
            }
            else
            {
                list = list.OrderBy(orderFunc);
            }
            if (orderDescFunc != null)
            {
                list = list.OrderByDescending(orderDescFunc);
            }
            return list;
        }
        /// <summary>
        /// Returns JSON of the member groups the viewer may administer, already filtered, sorted
        /// and projected to id and name.
        /// </summary>
        public static string GetCanAdminMemberGroupOptions(this HtmlHelper htmlHelper, Func<dynamic, bool> func = null, Func<dynamic, dynamic> orderFunc = null, Func<dynamic, dynamic> orderDescFunc = null)
        {
            IEnumerable<dynamic> items = new List<object>();
            // Reads ViewBag directly instead of going through CurrentUser(), so a missing user
            // stays null and is caught by the check below.
            CurrentUser currentUser = htmlHelper.ViewBag.CurrentUser;
            if(currentUser==null)
            {
                // With no user, the result is the serialized empty list and no BLL is touched.
                return JsonHelper.JsonParse(items);
            }
            DataBaseContext dbContext = DbHelper.DbContext();
            MemberGroupBLL memberGroupBLL = new MemberGroupBLL(dbContext);
            items = memberGroupBLL.GetCanAdminList(currentUser);
            if (func != null)
            {
                items = items.Where(func);
            }
            if (orderFunc == null)
            {
                items = items.OrderBy(c => c.Rank);
            }
            else
            {
                items = items.OrderBy(orderFunc);
            }
            if (orderDescFunc != null)
            {
                items = items.OrderByDescending(orderDescFunc);
            }
            // Projection comes last because func, orderFunc, orderDescFunc and the default Rank
            // sort all need the full rows; the client receives only lower-case id and name.
            items = items.Select(c => new { id = c.Id, name = c.Name });
            return JsonHelper.JsonParse(items);
        }
        /// <summary>
        /// Department list with the same pipeline; the default ascending key is Xuhao.
        /// </summary>
        public static IEnumerable<dynamic> GetDepartmentList(this HtmlHelper htmlHelper, Func<dynamic, bool> func = null, Func<dynamic, dynamic> orderFunc = null, Func<dynamic, dynamic> orderDescFunc = null)
        {
            DataBaseContext dbContext = DbHelper.DbContext();
            DepartmentBLL departmentBLL = new DepartmentBLL(dbContext);
            IEnumerable<dynamic> list = departmentBLL.GetList();
            if (func != null)
            {
                list = list.Where(func);
            }
            if (orderFunc == null)
            {
                list = list.OrderBy(c => c.Xuhao);
            }
            else
            {
                list = list.OrderBy(orderFunc);
            }
            if (orderDescFunc != null)
            {
                list = list.OrderByDescending(orderDescFunc);
            }
            return list;
        }
        public static string GetDepartmentListJson(this HtmlHelper htmlHelper, Func<dynamic, bool> func = null, Func<dynamic, dynamic> orderFunc = null, Func<dynamic, dynamic> orderDescFunc = null)
        {
            var list = GetDepartmentList(htmlHelper, func, orderFunc, orderDescFunc);
            // Keeps the hierarchy members (level, parentId, isFinal) so client script can rebuild
            // the tree from this flat list.
            list = list.Select(c => new { id = c.Id, name = c.Name, xuhao = c.Xuhao, isFinal=c.IsFinal,level=c.Level,parentId=c.ParentId });
            return JsonHelper.JsonParse(list);
        }
        /// <summary>
        /// 获取树形结构的部门列表
        /// </summary>
        /// <param name="htmlHelper"></param>
        /// <returns></returns>
        public static string GetDepartmentTreeListJson(this HtmlHelper htmlHelper)
        {
            // Takes no filter or sort arguments: whatever GetTreeList(0) returns is serialized as
            // it is.
            DataBaseContext dbContext = DbHelper.DbContext();
            DepartmentBLL departmentBLL = new DepartmentBLL(dbContext);
            var list = departmentBLL.GetTreeList(0);
            return JsonHelper.JsonParse(list);
        }
        /// <summary>
        /// Info-table list with the same pipeline, defaulting to ascending Xuhao, then projected to
        /// id, name and remark before serialization.
        /// </summary>
        public static string GetInfoTableListJson(this HtmlHelper htmlHelper, Func<dynamic, bool> func = null, Func<dynamic, dynamic> orderFunc = null, Func<dynamic, dynamic> orderDescFunc = null)
        {
            DataBaseContext dbContext = DbHelper.DbContext();
            InfoTableBLL infoTableBLL = new InfoTableBLL(dbContext);
            IEnumerable<dynamic> list = infoTableBLL.GetList();
            if (func != null)
            {
                list = list.Where(func);
            }
            if (orderFunc == null)
            {
                list = list.OrderBy(c => c.Xuhao);
            }
            else
            {
                list = list.OrderBy(orderFunc);
            }
            if (orderDescFunc != null)
            {
                list = list.OrderByDescending(orderDescFunc);
            }
            list = list.Select(c => new { id = c.Id, name = c.Name, remark = c.Remark });
            return JsonHelper.JsonParse(list);
        }
        public static string GetAdminMenuListJson(this HtmlHelper htmlHelper, Func<dynamic, bool> func = null, Func<dynamic, dynamic> orderFunc = null, Func<dynamic, dynamic> orderDescFunc = null)
        {
            DataBaseContext dbContext = DbHelper.DbContext();
            AdminMenuBLL adminMenuBLL = new AdminMenuBLL(dbContext);
            // Only rows with State == 1 are kept, before the caller's func runs, so func cannot
            // bring other states back.
            var list = adminMenuBLL.GetList().Where(c => c.State == 1);
            if (func != null)
            {
                list = list.Where(func);
            }
            // Unlike the other lists there is no default sort: with neither order delegate given,
            // rows stay in the order GetList returned them.
            if (orderFunc != null)
            {
                list = list.OrderBy(orderFunc);
            }
            if (orderDescFunc != null)
            {
                list = list.OrderByDescending(orderDescFunc);
            }
            list = list.Select(c => new { id = c.Id, name = c.Name, xuhao = c.Xuhao, isFinal = c.IsFinal, level = c.Level, parentId = c.ParentId });
            return JsonHelper.JsonParse(list);
        }
        public static string GetMemberMenuListJson(this HtmlHelper htmlHelper, Func<dynamic, bool> func = null, Func<dynamic, dynamic> orderFunc = null, Func<dynamic, dynamic> orderDescFunc = null)
        {
            DataBaseContext dbContext = DbHelper.DbContext();
            MemberMenuBLL memberMenuBLL = new MemberMenuBLL(dbContext);
            // Same as GetAdminMenuListJson but over MemberMenuBLL, including the State == 1 filter
            // and the lack of a default sort.
            var list = memberMenuBLL.GetList().Where(c => c.State == 1);
            if (func != null)
            {
                list = list.Where(func);
            }
            if (orderFunc != null)
            {
                list = list.OrderBy(orderFunc);
            }
            if (orderDescFunc != null)
            {
                list = list.OrderByDescending(orderDescFunc);
            }
            list = list.Select(c => new { id = c.Id, name = c.Name, xuhao = c.Xuhao, isFinal = c.IsFinal, level = c.Level, parentId = c.ParentId });
            return JsonHelper.JsonParse(list);
        }
        public static string GetAttachmentFields(this HtmlHelper htmlHelper, string table)
        {
            // Asks for the table's attachment fields with FromEnum.info and "edit" fixed, and
            // joins the result with commas; no fields gives an empty string.
            DataBaseContext dbContext = DbHelper.DbContext();
            FieldBLL fieldBLL = new FieldBLL(dbContext);
            var fields = fieldBLL.GetCanUpdateAttachemntFields(table, FromEnum.info, "edit");
            return string.Join(",", fields);
        }
        /// <summary>
        /// 获取一些字段信息，可用于字段权限控制
        /// </summary>
        /// <param name="htmlHelper"></param>
        /// <param name="pageType"></param>
        /// <returns></returns>
        public static IEnumerable<object> GetFieldList(this HtmlHelper htmlHelper, string tableName, string pageType, CurrentUser currentUser, FromEnum from=FromEnum.info, bool zeorError =false)
        {
            DataBaseContext dbContext = DbHelper.DbContext();
            FieldBLL fieldBLL = new FieldBLL(dbContext);
            // ToList runs the field query once, so the emptiness check and the returned list see
            // the same rows.
            var list = fieldBLL.GetFieldList(tableName, pageType, currentUser, from).ToList();
            // Only when zeorError is set does an empty list end the request: the message is
            // written and Response.End stops the response, so the view renders no further;
            // otherwise an empty list is returned normally.
            if(zeorError && list.Count()==0)
            {
                htmlHelper.ViewContext.HttpContext.Response.Write("对不起，没有可用的字段，或者没有开放字段权限！");
                htmlHelper.ViewContext.HttpContext.Response.End();
            }
            return list;
        }
        /// <summary>
        /// 根据指定字段与父id查询出列表
        /// </summary>
        /// <param name="htmlHelper"></param>
        /// <param name="fieldId"></param>
        /// <param name="parentId"></param>
        /// <returns></returns>
        public static string GetFileListJson(this HtmlHelper htmlHelper, int fieldId, int parentId)
        {
            DataBaseContext dbContext = DbHelper.DbContext();
            // Non-positive ids return "[]" before any field lookup.
            if (fieldId <= 0 || parentId <= 0)
            {
                return "[]";
            }
            FieldBLL fieldBLL = new FieldBLL(dbContext);
            FieldModel field = fieldBLL.GetData(fieldId);
            if (field == null)
            {
                return "[]";
            }
            // The attachment rows live in the table named by the field record; they are selected
            // by the field's Name and parentId, limited to the listed columns and ordered by xuhao
            // ascending.
            AttachmentDataBLL attachmentDataBLL = new AttachmentDataBLL(field.TableName, dbContext);
            var files = attachmentDataBLL.GetDataList(field.Name, parentId, "state,name,src,thumbnail,xuhao,id", "xuhao asc");
            if (files.Count() == 0)
            {
                // When there are no files this returns "[]", the same as bad ids or a missing
                // field.
                return "[]";
            }
            return JsonHelper.JsonParse(files);
        }
        /// <summary>
        /// 获取父数据
        /// </summary>
        /// <param name="htmlHelper"></param>
        /// <param name="dataList">带parentId字段的集合</param>
        /// <param name="id">请求id</param>
        /// <returns></returns>
        public static dynamic GetParentData(this HtmlHelper htmlHelper, IEnumerable<dynamic> dataList,int id)
        {
            // An empty or null id string means no parent was found, so null is returned.
            string parentIds = CommonDataHelper.GetParentIds(dataList,id);
            if(string.IsNullOrEmpty(parentIds))
            {
                return null;
            }
            string[] parents = parentIds.Split(',');
            if(parents.Count()>0)
            {
                // Takes the first id in the comma list. Example: "5,3,1" looks up Id 5; if no row
                // has that Id, FirstOrDefault gives null, and a non-numeric entry makes int.Parse
                // throw.
                int parentId = int.Parse(parents[0]);
                return dataList.Where(c => c.Id == parentId).FirstOrDefault();
            }
            return null;
        }
        /// <summary>
        /// 获取顶级父数据
        /// </summary>
        /// <param name="htmlHelper"></param>
        /// <param name="dataList"></param>
        /// <param name="id"></param>
        /// <param name="noParentReturnSelf">没有父时返回自己</param>
        /// <returns></returns>
        public static dynamic GetTopParentData(this HtmlHelper htmlHelper, IEnumerable<dynamic> dataList, int id,bool noParentReturnSelf=false)
        {
            // Takes the last id after StringHelper.Unique. Example: if the result is "7,4,2", the
            // row with Id 2 is returned, or null if the list has no such row.
            string parentIds = CommonDataHelper.GetParentIds(dataList, id);
            parentIds = StringHelper.Unique<int>(parentIds, "", true);
            if(!string.IsNullOrEmpty(parentIds))
            {
                string[] parents = parentIds.Split(',');
                int parentTopId = int.Parse(parents[parents.Count()-1]);
                return dataList.Where(c => c.Id == parentTopId).FirstOrDefault();
            }
            // With no parent ids, the flag decides between the row for id itself and null.
            if (noParentReturnSelf)
            {
                return dataList.Where(c => c.Id == id).FirstOrDefault();
            }
            return null;
        }
        /// <summary>
        /// 获取父编号集合字符串，以,隔开，id为请求的id,不包含自己的id
        /// </summary>
        /// <param name="htmlHelper"></param>
        /// <param name="dataList"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        public static string GetParentsIds(this HtmlHelper htmlHelper, IEnumerable<dynamic> dataList, int id)
        {
            // Thin wrapper that exposes CommonDataHelper.GetParentIds to views.
            return CommonDataHelper.GetParentIds(dataList, id);
        }
        /// <summary>
        /// 获取子编号集合字符串，以,隔开，id为请求的id,不包含自己的id
        /// </summary>
        /// <param name="htmlHelper"></param>
        /// <param name="dataList"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        public static string GetChildrensIds(this HtmlHelper htmlHelper, IEnumerable<dynamic> dataList, int id)
        {
            // Thin wrapper that exposes CommonDataHelper.GetChildrenIds to views.
            return CommonDataHelper.GetChildrenIds(dataList, id);
        }
        #region internal
        /// <summary>
        /// Builds a parameterized query on the given context and returns dynamic rows, either
        /// limited to showNum rows or paged by pageInfo.
        /// </summary>
        internal static IEnumerable<dynamic> GetDataList(DataBaseContext dbContext,PageInfo pageInfo
            ,int showNum
            , string tableName
            , string showFields = "*"
            ,  string sqlCondition = null
            , DbKeyValueList dbKeyValueList = null
            , dynamic sqlParamters = null
            , string orderBy = null)
        {
            // A null table name returns an empty list before any parameter is set on the context.
            if (tableName == null)
            {
                return new List<dynamic>();
            }
            // sqlParamters is applied first and the key-value pairs are added after it; both go
            // onto the caller's dbContext, which then runs the query below.
            dbContext.SetDbParamter(sqlParamters);
            string condition = "";
            if (!string.IsNullOrEmpty(sqlCondition))
            {
                // The key-value pairs are added only when sqlCondition is non-empty; without a
                // condition they are not added.
                if (dbKeyValueList != null)
                {
                    foreach (var item in dbKeyValueList)
                    {
                        dbContext.AddDbParamter(item.Key, item.Value, item.Size);
                    }
                }
                if (string.IsNullOrEmpty(condition))
                {
                    condition = sqlCondition;
                }
                else
                {
                    condition += " and " + sqlCondition;
                }
            }
            // With no pageInfo, showNum is passed as pageNumbers to cap the rows; with pageInfo,
            // paging follows pageInfo and showNum is not passed.
            if (pageInfo == null)
            {
                return QueryToDynamic.Query(dbContext, tableName, showFields, condition, orderBy, pageNumbers: showNum);
            }
            else
            {
                return QueryToDynamic.Query(dbContext, tableName, showFields, condition, orderBy, page: pageInfo);
            }
        }
        #endregion
    }
}
