/*
 * Extends HtmlHelper with lookup methods that Razor views call to get data from the business
 * layer: select and tree options, the current user and site, lists of sites, roles, member groups,
 * departments, info tables and menus, field and attachment lists, and parent or child lookups
 * within hierarchical lists. Many list methods create a fresh DbHelper.DbContext, fetch rows
 * through a BLL class, then apply an optional filter and ordering to the dynamic rows in memory.
 * Several then project the rows to objects with lowercase names and serialise them with
 * JsonHelper.JsonParse. The current user and site id are read from the view's ViewBag, so views
 * must set CurrentUser and SiteId before calling the methods that rely on them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ValsaLia.BLL;
using ValsaLia.Utils;
using ValsaLia.Utils.ORM;
using ValsaLia.Common;

namespace System.Web.Mvc.Html
{
    /// <summary>
    /// HtmlHelper 扩展，用于简化数据获取代码
    /// </summary>
    public static class HtmlHelperGetDataMethod
    {
        #region 无权限验证的字段、数据源获取

        /// <summary>
        /// 获取树状列表的原生Options列表
        /// </summary>
        /// <param name="htmlHelper"></param>
        /// <param name="table">表明</param>
        /// <param name="nameField">显示字段</param>
        /// <param name="condition">数据条件</param>
        /// <param name="orderBy">排序规则</param>
        /// <param name="dbParams">sqlparamters</param>
        /// <returns>树状列表Options渲染列表</returns>
        public static string GetTreeOptionsJson(this HtmlHelper htmlHelper, string table, string nameField = "name", string condition = "", string orderBy = "id asc", object dbParams = null)
        {
            // Delegates to GetTreeOptions and serialises its result. The arguments are passed by
            // position, so nameField here becomes fieldName there.
            return JsonHelper.JsonParse(htmlHelper.GetTreeOptions(table, nameField, condition, orderBy, dbParams));
        }
        /// <summary>
        /// 获取树状列表的原生Options列表
        /// </summary>
        /// <param name="htmlHelper"></param>
        /// <param name="table">表明</param>
        /// <param name="fieldName">显示字段</param>
        /// <param name="condition">数据条件</param>
        /// <param name="orderBy">排序规则</param>
        /// <param name="dbParams">sqlparamters</param>
        /// <returns>列表</returns>
        public static IEnumerable<TreeOptionsItem> GetTreeOptions(this HtmlHelper htmlHelper, string table, string fieldName = "name", string condition = "", string orderBy = "id asc", object dbParams = null)
        {
            // The user comes from CurrentUser() with no token, so it is read from ViewBag. It is
            // never null, because CurrentUser falls back to an empty object.
            return CommonDataHelper.GetTreeOptions(htmlHelper.CurrentUser(), table, fieldName, condition, orderBy, dbParams);
        }
        /// <summary>
        /// 获取Json Select列表
        /// </summary>
        /// <param name="htmlHelper"></param>
        /// <param name="table">表明</param>
        /// <param name="nameField">显示字段</param>
        /// <param name="condition">数据条件</param>
        /// <param name="orderBy">排序规则</param>
        /// <param name="dbParams">sqlparamters</param>
        /// <returns>Json列表</returns>
        public static string GetOptionsJson(this HtmlHelper htmlHelper, string table, string nameField = "name", string condition = "", string orderBy = "id asc", object dbParams = null)
        {
            // Same pattern as GetTreeOptionsJson, but for the flat option list returned by
            // GetOptions.
            return JsonHelper.JsonParse(htmlHelper.GetOptions(table, nameField, condition, orderBy, dbParams));
        }
        /// <summary>
        /// 获取Select的options列表
        /// </summary>
        /// <param name="htmlHelper"></param>
        /// <param name="table">表明</param>
        /// <param name="fieldName">显示字段</param>
        /// <param name="condition">数据条件</param>
        /// <param name="orderBy">排序规则</param>
        /// <param name="dbParams">sqlparamters</param>
        /// <returns>列表</returns>
        public static IEnumerable<OptionsItem> GetOptions(this HtmlHelper htmlHelper, string table, string fieldName = "name", string condition = "", string orderBy = "id asc", object dbParams = null)
        {
            var dbContext = DbHelper.DbContext();
            // Options are built by CommonDataHelper for the user found in ViewBag, since no token
            // is given here.
            return CommonDataHelper.GetOptions(htmlHelper.CurrentUser(), table, fieldName, condition, orderBy, dbParams);
        }
        /// <summary>
        /// 获取当前登录管理员账号(用法：在任意位置调用Html.CurrentUser() 即可得到当前账号)
        /// </summary>
        /// <param name="htmlHelper"></param>
        /// <param name="userToken"></param>
        /// <returns></returns>
        public static CurrentUser CurrentUser(this HtmlHelper htmlHelper, string userToken = null)
        {
            CurrentUser curUser = null;
            // A null or empty token means the user already placed in the view's ViewBag is used.
            // Any other token is resolved through LoginingUserBLL with a new context.
            if (string.IsNullOrEmpty(userToken))
            {
                // ViewBag is dynamic, so an unset CurrentUser reads as null rather than throwing.
                // That null is handled below.
                curUser = htmlHelper.ViewContext.ViewBag.CurrentUser;
            }
            else
            {
                LoginingUserBLL loginingUserBLL = new LoginingUserBLL(DbHelper.DbContext());
                curUser = loginingUserBLL.GetUserByToken(userToken);
            }
            // Returning an empty CurrentUser instead of null lets callers read its members without
            // a null check. An empty object therefore stands for "no logged-in user".
            if (curUser == null) curUser = new CurrentUser();
            return curUser;
        }
        #endregion

        #region 带权限的站点列表、获取站点列表
        /// <summary>
        /// 获取站点列表
        /// </summary>
        /// <param name="htmlHelper"></param>
        /// <param name="func">添加过滤条件</param>
        /// <param name="orderFunc">添加排序方法,默认按Id升序</param>
        /// <param name="orderDescFunc">添加降序排序方法,默认按Id升序</param>
        /// <returns></returns>
        public static IEnumerable<dynamic> GetSiteList(this HtmlHelper htmlHelper, Func<dynamic, bool> func = null, Func<dynamic, dynamic> orderFunc = null, Func<dynamic, dynamic> orderDescFunc = null)
        {
            // The full site list is loaded first. The Where and OrderBy calls below are deferred,
            // so the filter and key selectors only run when the caller enumerates the result.
            IEnumerable<dynamic> list = new SiteBLL(DbHelper.DbContext()).GetList();
            if (func != null) list = list.Where(func);
            // With no orderFunc, sites are sorted by Id ascending.
            if (orderFunc != null) list = list.OrderBy(orderFunc);
            else list = list.OrderBy(c => c.Id);
            // OrderByDescending re-sorts the whole sequence by its key. LINQ sorting is stable, so
            // the earlier order only decides ties. For example, rows with keys A=2, B=2, C=5
            // already in Id order come out as C, A, B.
            if (orderDescFunc != null) list = list.OrderByDescending(orderDescFunc);
            return list;
        }
        /// <summary>
        /// 获取当前登录用户有权限的站点列表
        /// </summary>
        /// <param name="htmlHelper"></param>
        /// <param name="user">当前用户</param>
        /// <param name="func">添加过滤条件</param>
        /// <param name="orderFunc">添加排序方法,默认按Id升序</param>
        /// <param name="orderDescFunc">添加降序排序方法,默认按Id升序</param>
        /// <returns></returns>
        public static IEnumerable<dynamic> GetSiteListByUser(this HtmlHelper htmlHelper, CurrentUser user, Func<dynamic, bool> func = null, Func<dynamic, dynamic> orderFunc = null, Func<dynamic, dynamic> orderDescFunc = null)
        {
            // The user is handed to SiteBLL.GetList. Filtering and ordering then follow the same
            // rules as GetSiteList.
            IEnumerable<dynamic> list = new SiteBLL(DbHelper.DbContext()).GetList(user);
            //添加额外条件
            if (func != null) list = list.Where(func);
            if (orderFunc != null) list = list.OrderBy(orderFunc);
            else list = list.OrderBy(c => c.Id);
            if (orderDescFunc != null) list = list.OrderByDescending(orderDescFunc);
            return list;
        }

        /// <summary>
        /// 获取当前页面的站点Id,前置条件：页面需赋值CurrentViewBag.SiteId=站点Id
        /// </summary>
        /// <param name="htmlHelper"></param>
        /// <returns></returns>
        public static int CurrentSiteId(this HtmlHelper htmlHelper)
        {
            int siteId = 0;
            // The null-conditional operators guard against a missing ViewContext or ViewBag. An
            // unset dynamic ViewBag member reads as null, so a page without SiteId reaches the
            // throw.
            if (htmlHelper.ViewContext?.ViewBag?.SiteId != null)
            {
                // The dynamic value is converted to int at run time, so ViewBag.SiteId must hold a
                // value convertible to int.
                siteId = htmlHelper.ViewContext.ViewBag.SiteId;
            }
            else
            {
                // There is no fallback of 0. A page that never set SiteId fails here rather than
                // querying with a default site.
                throw new Exception("当前页面未定义ViewBag.SiteId");
            }
            return siteId;
        }
        /// <summary>
        /// 获取站点首页地址
        /// </summary>
        /// <param name="htmlHelper"></param>
        /// <param name="siteId">站点Id,为空的话则取当前ViewBag的SiteId</param>
        /// <param name="includeDomain">是否包含域名</param>
        /// <returns></returns>
        public static string SiteUrl(this HtmlHelper htmlHelper, int? siteId = null, bool includeDomain = true)
        {
            // Only a null siteId goes through CurrentSiteId, and that call throws when
            // ViewBag.SiteId is absent. Passing an explicit id avoids the ViewBag requirement.
            if (siteId == null) siteId = htmlHelper.CurrentSiteId();
            return WebUrlBuildBLL.GetSiteUrlPrefix(DbHelper.DbContext(), siteId.Value, includeDomain);
        }
        /// <summary>
        /// 获取当前站点信息
        /// </summary>
        /// <param name="htmlHelper"></param>
        /// <param name="siteId">站点Id,空则为当前ViewBag的SiteId</param>
        /// <returns></returns>
        public static dynamic SiteData(this HtmlHelper htmlHelper, int? siteId = null)
        {
            SiteBLL siteBLL = new SiteBLL(DbHelper.DbContext());
            // As in SiteUrl, the ViewBag site id is used only when none is passed. The row is then
            // fetched by that id.
            if (siteId == null) siteId = htmlHelper.CurrentSiteId();
            return siteBLL.GetData(siteId.Value);
        }
        /// <summary>
        /// 获取角色列表
        /// </summary>
        /// <param name="htmlHelper"></param>
        /// <param name="func">添加过滤条件</param>
        /// <param name="orderFunc">添加排序方法,默认按Id升序</param>
        /// <param name="orderDescFunc">添加降序排序方法,默认按Id升序</param>
        /// <returns></returns>
        public static IEnumerable<dynamic> GetRoleList(this HtmlHelper htmlHelper, Func<dynamic, bool> func = null, Func<dynamic, dynamic> orderFunc = null, Func<dynamic, dynamic> orderDescFunc = null)
        {
            // Roles use the same filter-then-order pipeline, with Id ascending as the default
            // order.
            IEnumerable<dynamic> list = new RoleBLL(DbHelper.DbContext()).GetList();
            if (func != null) list = list.Where(func);
            if (orderFunc != null) list = list.OrderBy(orderFunc);
            else list = list.OrderBy(c => c.Id);
            if (orderDescFunc != null) list = list.OrderByDescending(orderDescFunc);
            return list;
        }
        /// <summary>
        /// 获取会员组列表
        /// </summary>
        /// <param name="htmlHelper"></param>
        /// <param name="func">添加过滤条件</param>
        /// <param name="orderFunc">添加排序方法,默认按Rank升序</param>
        /// <param name="orderDescFunc">添加降序排序方法,默认按Rank升序</param>
        /// <returns></returns>
        public static IEnumerable<dynamic> GetMemberGroupList(this HtmlHelper htmlHelper, Func<dynamic, bool> func = null, Func<dynamic, dynamic> orderFunc = null, Func<dynamic, dynamic> orderDescFunc = null)
        {
            // Member groups default to Rank ascending instead of Id.
            IEnumerable<dynamic> list = new MemberGroupBLL(DbHelper.DbContext()).GetList();
            if (func !=null)  list = list.Where(func);
            if (orderFunc != null) list = list.OrderBy(orderFunc);
            else list = list.OrderBy(c => c.Rank);
            if (orderDescFunc != null) list = list.OrderByDescending(orderDescFunc);
            return list;
        }
        /// <summary>
        /// 获取当前用户有管理权限的会员等级组
        /// </summary>
        /// <param name="htmlHelper"></param>
        /// <param name="func">添加过滤条件</param>
        /// <param name="orderFunc">添加排序方法,默认按Rank升序</param>
        /// <param name="orderDescFunc">添加降序排序方法,默认按Rank升序</param>
        /// <returns></returns>
        public static string GetCanAdminMemberGroupOptions(this HtmlHelper htmlHelper, Func<dynamic, bool> func = null, Func<dynamic, dynamic> orderFunc = null, Func<dynamic, dynamic> orderDescFunc = null)
        {
            IEnumerable<dynamic> list = new List<dynamic>();
            CurrentUser curUser = htmlHelper.ViewBag.CurrentUser;
            // With no user in ViewBag, the serialised empty list is returned and no database query
            // runs.
            if (curUser == null) return JsonHelper.JsonParse(list);  //没有当前用户则返回空列表
            // The empty placeholder list is replaced by only the groups that
            // MemberGroupBLL.GetCanAdminList returns for this user.
            list = new MemberGroupBLL(DbHelper.DbContext()).GetCanAdminList(curUser);
            if (func != null) list = list.Where(func);
            if (orderFunc != null) list = list.OrderBy(orderFunc);
            else list = list.OrderBy(c => c.Rank);
            if (orderDescFunc != null) list = list.OrderByDescending(orderDescFunc);
            // Each row is reduced to id and name, which keeps the JSON small for select-style
            // controls.
            list = list.Select(c => new { id = c.Id, name = c.Name });
            return JsonHelper.JsonParse(list);
        }
        /// <summary>
        /// 获取单位管理组列表
        /// </summary>
        /// <param name="htmlHelper"></param>
        /// <param name="func">添加过滤条件</param>
        /// <param name="orderFunc">添加排序方法,默认按Xuhao升序</param>
        /// <param name="orderDescFunc">添加降序排序方法,默认按Xuhao升序</param>
        /// <returns></returns>
        public static IEnumerable<dynamic> GetDepartmentList(this HtmlHelper htmlHelper, Func<dynamic, bool> func = null, Func<dynamic, dynamic> orderFunc = null, Func<dynamic, dynamic> orderDescFunc = null)
        {
            // Departments default to Xuhao ascending when no orderFunc is given.
            IEnumerable<dynamic> list = new DepartmentBLL(DbHelper.DbContext()).GetList();
            if (func != null) list = list.Where(func);
            if (orderFunc != null) list = list.OrderBy(orderFunc);
            else list = list.OrderBy(c => c.Xuhao);
            if (orderDescFunc != null) list = list.OrderByDescending(orderDescFunc);
            return list;
        }

        /// <summary>
        /// 获取管理组列表Json
        /// </summary>
        /// <param name="htmlHelper"></param>
        /// <param name="func">添加额外过滤条件</param>
        /// <param name="orderFunc">排序方法,不填默认按Xuhao升序</param>
        /// <param name="orderDescFunc">降序排序方法</param>
        /// <returns></returns>
        public static string GetDepartmentListJson(this HtmlHelper htmlHelper, Func<dynamic, bool> func = null, Func<dynamic, dynamic> orderFunc = null, Func<dynamic, dynamic> orderDescFunc = null)
        {
            IEnumerable<dynamic> list = htmlHelper.GetDepartmentList(func, orderFunc, orderDescFunc);
            // Reuses GetDepartmentList, so filtering and ordering match it exactly. Each row is
            // then projected to six lowercase fields, including parentid and level, which a client
            // can use to rebuild the hierarchy.
            return JsonHelper.JsonParse(list.Select(c => new
            {
                id = c.Id,
                name = c.Name,
                xuhao = c.Xuhao,
                isfinal = c.IsFinal,
                level = c.Level,
                parentid = c.ParentId
            }));
        }

        /// <summary>
        /// 获取管理组列表Json父子树形显示
        /// </summary>
        /// <param name="htmlHelper"></param>
        /// <returns></returns>
        public static string GetDepartmentTreeListJson(this HtmlHelper htmlHelper)
        {
            // No filter or ordering is applied here. The tree returned by
            // DepartmentBLL.GetTreeList for argument 0 is serialised as it is.
            return JsonHelper.JsonParse(new DepartmentBLL(DbHelper.DbContext()).GetTreeList(0));
        }

        /// <summary>
        /// 获取动态单位列表
        /// </summary>
        /// <param name="htmlHelper"></param>
        /// <param name="func">添加过滤条件</param>
        /// <param name="orderFunc">添加排序方法,默认按Xuhao升序</param>
        /// <param name="orderDescFunc">添加降序排序方法,默认按Xuhao升序</param>
        /// <returns></returns>
        public static string GetInfoTableListJson(this HtmlHelper htmlHelper, Func<dynamic, bool> func = null, Func<dynamic, dynamic> orderFunc = null, Func<dynamic, dynamic> orderDescFunc = null)
        {
            var dbContext = DbHelper.DbContext();
            InfoTableBLL infoTableBLL = new InfoTableBLL(dbContext);
            // All info tables are loaded before the optional filter. The default order is Xuhao
            // ascending.
            IEnumerable<dynamic> list = infoTableBLL.GetList();
            if (func != null) list = list.Where(func);
            if (orderFunc != null) list = list.OrderBy(orderFunc);
            else list = list.OrderBy(c => c.Xuhao);
            if (orderDescFunc != null) list = list.OrderByDescending(orderDescFunc);
            // Only id, name and remark are kept in the JSON output.
            list = list.Select(c => new { id = c.Id, name = c.Name, remark = c.Remark });
            return JsonHelper.JsonParse(list);
        }

        /// <summary>
        /// 获取管理菜单列表Json
        /// </summary>
        /// <param name="htmlHelper"></param>
        /// <param name="func">添加额外过滤条件</param>
        /// <param name="orderFunc">排序方法</param>
        /// <param name="orderDescFunc">降序排序方法</param>
        /// <returns></returns>
        public static string GetAdminMenuListJson(this HtmlHelper htmlHelper, Func<dynamic, bool> func = null, Func<dynamic, dynamic> orderFunc = null, Func<dynamic, dynamic> orderDescFunc = null)
        {
            var dbContext = DbHelper.DbContext();
            AdminMenuBLL adminMenuBLL = new AdminMenuBLL(dbContext);
            // Only menus whose State equals 1 are kept, and that happens before the caller's
            // filter runs.
            IEnumerable<dynamic> list = adminMenuBLL.GetList().Where(c => c.State == 1);
            if (func != null) list = list.Where(func);
            // Unlike the other list methods, there is no default ordering here. Without orderFunc,
            // rows keep the order GetList returned.
            if (orderFunc != null) list = list.OrderBy(orderFunc);
            if (orderDescFunc != null) list = list.OrderByDescending(orderDescFunc);
            list = list.Select(c => new
            {
                id = c.Id,
                name = c.Name,
                xuhao = c.Xuhao,
                isfinal = c.IsFinal,
                level = c.Level,
                parentid = c.ParentId
            });
            return JsonHelper.JsonParse(list);
        }
        /// <summary>
        /// 获取会员菜单列表Json
        /// </summary>
        /// <param name="htmlHelper"></param>
        /// <param name="func">添加额外过滤条件</param>
        /// <param name="orderFunc">排序方法</param>
        /// <param name="orderDescFunc">降序排序方法</param>
        /// <returns></returns>
        public static string GetMemberMenuListJson(this HtmlHelper htmlHelper, Func<dynamic, bool> func = null, Func<dynamic, dynamic> orderFunc = null, Func<dynamic, dynamic> orderDescFunc = null)
        {
            var dbContext = DbHelper.DbContext();
            MemberMenuBLL memberMenuBLL = new MemberMenuBLL(dbContext);
            // Member menus follow the same rules as admin menus: only State 1 rows, no default
            // ordering, and the same six-field projection.
            IEnumerable<dynamic> list = memberMenuBLL.GetList().Where(c => c.State == 1);
            if (func != null) list = list.Where(func);
            if (orderFunc != null) list = list.OrderBy(orderFunc);
            if (orderDescFunc != null) list = list.OrderByDescending(orderDescFunc);
            list = list.Select(c => new
            {
                id = c.Id,
                name = c.Name,
                xuhao = c.Xuhao,
                isfinal = c.IsFinal,
                level = c.Level,
                parentid = c.ParentId
            });
            return JsonHelper.JsonParse(list);
        }

        /// <summary>
        /// 获取模板允许更新的附件类型字段列表
        /// </summary>
        /// <param name="htmlHelper"></param>
        /// <param name="table"></param>
        /// <returns></returns>
        public static string GetAttachmentFields(this HtmlHelper htmlHelper, string table)
        {
            var dbContext = DbHelper.DbContext();
            FieldBLL fieldBLL = new FieldBLL(dbContext);
            // The call is fixed to the admin page source and the "edit" page type. The returned
            // field names are joined with commas, so an empty string means no field qualifies.
            return string.Join(",", fieldBLL.GetCanUpdateAttachemntFields(table, FromEnum.adminpage, "edit"));
        }
        /// <summary>
        /// 获取字段列表
        /// </summary>
        /// <param name="htmlHelper"></param>
        /// <param name="tableName"></param>
        /// <param name="pageType"></param>
        /// <param name="currentUser"></param>
        /// <param name="from"></param>
        /// <param name="zeorError"></param>
        /// <returns></returns>
        public static IEnumerable<dynamic> GetFieldList(this HtmlHelper htmlHelper, string tableName, string pageType, CurrentUser currentUser, FromEnum from = FromEnum.none, bool zeorError = false)
        {
            FieldBLL fieldBLL = new FieldBLL(DbHelper.DbContext());
            // ToList runs the query once, so the Count below and the caller's later enumeration do
            // not repeat it.
            IEnumerable<dynamic> list = fieldBLL.GetFieldList(tableName, pageType, currentUser, from).ToList();
            // When zeorError is true and no fields are available, a message is written and the
            // response is ended so the rest of the view does not render. When zeorError is false,
            // an empty list is simply returned.
            if (zeorError && list.Count() == 0)
            {
                htmlHelper.ViewContext.HttpContext.Response.Write("对不起，没有可用的字段，或者没有开放字段权限！");
                htmlHelper.ViewContext.HttpContext.Response.End();
            }
            return list;
        }
        public static string GetFileListJson(this HtmlHelper htmlHelper, int fieldId, int parentId)
        {
            var dbContext = DbHelper.DbContext();
            // A non-positive fieldId or parentId returns the JSON text of an empty array without
            // touching the database.
            if (fieldId <= 0 || parentId <= 0) return "[]";
            var field = new FieldBLL(dbContext).GetData(fieldId);
            if (field == null) return "[]";
            // The attachment table name is looked up from the field's own table. Rows are then
            // selected by the field's Name and parentId, limited to the listed columns, and
            // ordered by xuhao ascending.
            IEnumerable<dynamic> list = new AttachmentDataBLL(new AttachmentTableBLL(dbContext).GetNameByParentTable(field.TableName), dbContext).GetDataList(field.Name, parentId, "state,name,src,thumbnail,xuhao,id", "xuhao asc", null);
            // An empty result returns the literal empty array instead of serialising. Count()
            // enumerates the list here, and JsonParse enumerates it again.
            if (list.Count() == 0) return "[]";
            return JsonHelper.JsonParse(list);
        }
        #endregion
        /// <summary>
        /// 根据Id获取该数据的直接父级
        /// </summary>
        /// <param name="dataList"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        public static dynamic GetParentData(this HtmlHelper htmlHelper, IEnumerable<dynamic> dataList, int id)
        {
            // GetParentIds yields a comma-separated id string. An empty string means the item has
            // no parent, so null is returned.
            var parentIds = CommonDataHelper.GetParentIds(dataList, id);
            if (string.IsNullOrEmpty(parentIds)) return null;
            var ids = parentIds.Split(',');
            if (ids.Count() > 0)
            {
                // The first id in the string is taken as the direct parent. For example, "5,2,1"
                // gives 5.
                int parentId = int.Parse(ids[0]);
                // The parent is looked up in the same dataList, so null comes back if that row is
                // not in the list.
                return dataList.Where(c => c.Id == parentId).FirstOrDefault();
            }
            return null;
        }
        /// <summary>
        /// 根据Id获取该数据的顶级父级
        /// </summary>
        /// <param name="htmlHelper"></param>
        /// <param name="dataList"></param>
        /// <param name="id"></param>
        /// <param name="noParentReturnSelf">无父级则返回自身</param>
        /// <returns></returns>
        public static dynamic GetTopParentData(this HtmlHelper htmlHelper, IEnumerable<dynamic> dataList, int id, bool noParentReturnSelf = false)
        {
            var parentIds = CommonDataHelper.GetParentIds(dataList, id);
            // The id string is passed through StringHelper.Unique before it is split.
            parentIds = StringHelper.Unique<int>(parentIds, "", true);
            if (!string.IsNullOrEmpty(parentIds))
            {
                var ids = parentIds.Split(',');
                // The last id is taken as the top ancestor. For example, "5,2,1" gives 1.
                var parentTopId = int.Parse(ids[ids.Count() - 1]);
                return dataList.Where(c => c.Id == parentTopId).FirstOrDefault();
            }
            // With no parents, the item's own row is returned only when noParentReturnSelf is set.
            // Otherwise the result is null.
            if (noParentReturnSelf) return dataList.Where(c=>c.Id==id).FirstOrDefault();
            return null;
        }
        /// <summary>
        /// 返回所有父级Ids
        /// </summary>
        /// <param name="htmlHelper"></param>
        /// <param name="dataList"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        public static string GetParentsIds(this HtmlHelper htmlHelper, IEnumerable<dynamic> dataList, int id)
        {
            // A thin wrapper that exposes CommonDataHelper.GetParentIds to views. Its comma string
            // is the same one GetParentData and GetTopParentData split.
            return CommonDataHelper.GetParentIds(dataList, id);
        }
        /// <summary>
        /// 返回所有子级Ids
        /// </summary>
        /// <param name="htmlHelper"></param>
        /// <param name="dataList"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        public static string GetChildrensIds(this HtmlHelper htmlHelper, IEnumerable<dynamic> dataList, int id)
        {
            // A thin wrapper over CommonDataHelper.GetChildrenIds that returns its comma-separated
            // child ids.
            return CommonDataHelper.GetChildrenIds(dataList, id);
        }
        /// <summary>
        /// 获取指定表，字段，条件，排序列表列表
        /// </summary>
        /// <param name="dbContext">db上下文</param>
        /// <param name="pageInfo">分页信息</param>
        /// <param name="showNum">仅显示数量</param>
        /// <param name="tableName">表名</param>
        /// <param name="showFields">显示字段</param>
        /// <param name="sqlCondition">查询条件</param>
        /// <param name="dbKeyValueList">键值参数</param>
        /// <param name="sqlParamters">sql参数</param>
        /// <param name="orderBy">排序</param>
        /// <returns></returns>
        internal static IEnumerable<dynamic> GetDataList(DataBaseContext dbContext, PageInfo pageInfo, int showNum, string tableName, string showFields = "*", string sqlCondition = null, DbKeyValueList dbKeyValueList = null, dynamic sqlParamters = null, string orderBy = null)
        {
            // A null table name returns an empty list before any parameters are set or a query
            // runs.
            if (tableName == null) return new List<dynamic>();
            // The caller's sqlParamters are applied to the context first. Key-value parameters are
            // added on top of them below.
            dbContext.SetDbParamter(sqlParamters);
            string curSqlCondition = "";
            if (!string.IsNullOrEmpty(sqlCondition))
            {
                // Key-value parameters are added only when a condition is given, since without a
                // condition nothing would reference them.
                if (dbKeyValueList != null)
                {
                    foreach (DbParameterInfo dbParam in dbKeyValueList)
                    {
                        dbContext.AddDbParamter(dbParam.Key, dbParam.Value, dbParam.Size);
                    }
                }
                if (string.IsNullOrEmpty(curSqlCondition))
                {
                    curSqlCondition = sqlCondition;
                }
                else
                {
                    curSqlCondition = curSqlCondition + " and " + sqlCondition;
                }
            }
            // Without pageInfo, showNum caps the number of rows returned. With pageInfo, the query
            // is paged according to it instead.
            if (pageInfo == null)
                return ValsaLia.Utils.ORM.QueryToDynamic.Query(dbContext, tableName, showFields, curSqlCondition, orderBy, showNum, null);
            else
                return ValsaLia.Utils.ORM.QueryToDynamic.Query(dbContext, tableName, showFields, curSqlCondition, orderBy, pageInfo, null);
        }
    }
}
