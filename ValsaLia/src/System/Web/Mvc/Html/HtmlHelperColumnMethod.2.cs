/*
 * Razor HtmlHelper extensions that read the column tree (records linked by ParentId, shown when
 * Show is 1, ordered by Xuhao) and turn it into ids, records, URLs, breadcrumbs and nested <ul>
 * markup; they also write a column id into a table row and list the columns of an info table a
 * member group or department may use. Most lookups start from GetColumnList, which loads the
 * column list from ColumnBLL and applies optional filter and sort delegates. Calls that omit a
 * column id fall back to ViewBag.ColumnId through CurrentColumnId, so the view must set it first.
 * Parent and top lookups use 0 to mean none, and ColumnData answers 0 with null.
 */
using System;
using System.Dynamic;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.Mvc;

using ValsaLia.BLL;
using ValsaLia.Common;
using ValsaLia.Utils;
using ValsaLia.Utils.ORM;

namespace System.Web.Mvc.Html
{
    /// <summary>
    /// 栏目HtmlHelper方法
    /// </summary>
    public static class HtmlHelperColumnMethod
    {
        /// <summary>
        /// 根据已有的栏目信息批量修改当前表格指定记录的栏目ID，按传入栏目顺序查找下级栏目
        /// </summary>
        /// <param name="htmlHelper"></param>
        /// <param name="table">表名</param>
        /// <param name="id">当前表记录ID</param>
        /// <param name="columnNames">栏目名称数组，按顺序查找下级栏目</param>
        public static void SetColumnId(this HtmlHelper htmlHelper, string table, int id, params string[] columnNames)
        {
            // columnNames is read as a path from the top level: each non-blank name is looked up
            // only among the children of the previous match, starting at ParentId 0. Example:
            // names "News", "Local" match the top-level "News" (Id 3), then the child of 3 named
            // "Local" (Id 8), so the row gets columnId 8.
            var dbContext = DbHelper.DbContext();
            var listColumns = new ColumnBLL(dbContext).GetList();

            int lastId = 0;
            int parentId = 0;
            foreach (var columnNameString in columnNames)
            {
                // Each name is trimmed, so a null element throws here; blank names are skipped and
                // leave the current parent unchanged.
                var columnName = columnNameString.Trim();
                if (!string.IsNullOrEmpty(columnName))
                {
                    // A match needs both the parent and the exact name, so equal names under
                    // different parents are told apart; with equal names under one parent the
                    // first in list order wins.
                    var columnObj = listColumns.FirstOrDefault(it => (it.ParentId == parentId) && (it.Name == columnName));

                    if (columnObj != null)
                    {
                        lastId = columnObj.Id;
                        parentId = columnObj.Id;
                    }
                    else
                    {
                        // Any name that does not resolve ends the whole call, so a partly matched
                        // path never writes an id.
                        return;
                    }
                }
            }

            // lastId stays 0 when every name was blank, and a record id of 0 or less is ignored;
            // in both cases nothing is written.
            if (lastId > 0 && id > 0)
            {
                // Sets the columnId field of the named table on the row whose id matches; id is a
                // positive int here, so the condition text holds only digits.
                dbContext.Update(table, "columnId", lastId, "id=" + id);
            }

        }

        /// <summary>
        /// 获取当前栏目ID
        /// </summary>
        /// <param name="htmlHelper"></param>
        /// <returns>当前栏目ID，如果要生成Url建议使用CurrentColumnUrl</returns>
        public static int CurrentColumnId(this HtmlHelper htmlHelper)
        {
            // The methods in this class that take a null column id resolve it here, so a view
            // calling them without an id must set ViewBag.ColumnId beforehand.
            int id = 0;
            if (htmlHelper.ViewContext.ViewBag.ColumnId != null)
            {
                // The cast from the dynamic ViewBag value fails at run time when it holds
                // something with no conversion to int, such as a string.
                id = (int)htmlHelper.ViewContext.ViewBag.ColumnId;
            }
            else
            {
                // A missing value is an error rather than 0, because 0 is used elsewhere in this
                // class to mean no column.
                throw new Exception("当前页面未定义ViewBag.ColumnId");
            }
            return id;
        }


        /// <summary>
        /// 判断某一栏目ID的下级栏目是否存在
        /// </summary>
        /// <param name="htmlHelper"></param>
        /// <param name="columnId">栏目ID</param>
        /// <returns>存在或者不存在</returns>
        public static bool IsExistsChildrenColumn(this HtmlHelper htmlHelper, int columnId, int? level = null)
        {
            // Only children with Show equal to 1 count, so a column whose children are all hidden
            // gives false; level, when given, also requires the child's Level to equal it.
            var dbContext = DbHelper.DbContext();
            var listColumns = new ColumnBLL(dbContext).GetList();

            if (level == null)
            {
                return listColumns.Any(it => (it.ParentId == columnId) && (it.Show == 1));
            }

            return listColumns.Any((it) =>
            {
                return (it.ParentId == columnId) && (it.Show == 1) && (it.Level == level.Value);
            });
        }

        /// <summary>
        /// 获取所有栏目信息
        /// </summary>
        /// <param name="htmlHelper"></param>
        /// <returns>IEnumerable&lt;ColumnModel&gt;</returns>
        public static IEnumerable<dynamic> GetColumnList(this HtmlHelper htmlHelper,
                                                                    Func<dynamic, bool> func = null,
                                                                    Func<dynamic, object> orderFunc = null,
                                                                    Func<dynamic, object> orderDescFunc = null)
        {

            // The column list is loaded on every call, while the filter and sort steps below are
            // deferred LINQ: they run each time the returned sequence is enumerated, not here.
            var dbContext = DbHelper.DbContext();

            var listAll = new ColumnBLL(dbContext).GetList();

            var list = listAll;
            if (func != null)
            {
                list = list.Where(func);
            }
            // Without orderFunc the list is sorted by Xuhao ascending.
            if (orderFunc != null)
            {
                list = list.OrderBy(orderFunc);
            }
            else
            {
                list = list.OrderBy(c => c.Xuhao);
            }
            // orderDescFunc sorts the sequence again, so its key decides the final order; LINQ
            // sorts are stable, so items with equal descending keys keep the ascending order from
            // above. Example: Xuhao 2, 1, 3 with one shared descending key come out 1, 2, 3.
            if (orderDescFunc != null)
            {
                list = list.OrderByDescending(orderDescFunc);
            }
            return list;
        }

        /// <summary>
        /// 获取栏目Url，不传参数根据当前栏目ID获取
        /// </summary>
        /// <param name="htmlHelper"></param>
        /// <param name="columnId">栏目ID</param>
        /// <param name="includeDomain">是否包含域名</param>
        /// <returns>栏目Url</returns>
        public static string ColumnUrl(this HtmlHelper htmlHelper, int? columnId = null, bool includeDomain = false)
        {
            // Null means the current page's column from ViewBag.ColumnId; an explicit 0 is handed
            // to the URL builder unchanged.
            if (columnId == null)
            {
                columnId = htmlHelper.CurrentColumnId();
            }

            var dbContext = DbHelper.DbContext();
            return WebUrlBuildBLL.GetColumnUrl(dbContext, columnId.Value, includeDomain);
        }

        /// <summary>
        /// 获取栏目名称，不传参数根据当前栏目ID获取
        /// </summary>
        /// <param name="htmlHelper"></param>
        /// <param name="columnId">栏目ID</param>

        /// <returns>栏目名称</returns>
        public static string ColumnName(this HtmlHelper htmlHelper, int? columnId = null)
        {
            // The null-conditional turns a zero or unknown column into a null name instead of an
            // exception.
            return ColumnData(htmlHelper, columnId)?.Name;
        }


        /// <summary>
        /// 获取栏目数据，不传参数根据当前栏目ID获取
        /// </summary>
        /// <param name="htmlHelper"></param>
        /// <param name="columnId">栏目ID</param>

        /// <returns>栏目数据</returns>
        public static dynamic ColumnData(this HtmlHelper htmlHelper, int? columnId = null)
        {
            if (columnId == null)
            {
                columnId = htmlHelper.CurrentColumnId();
            }

            // 0 is the no-column value that ParentColumnId and TopColumnId give for a column
            // without a parent or top, so their Data variants get null here without a search.
            if (columnId == 0)
            {
                return null;
            }

            // Filters by Id and takes the first match, or null when none exists. The lookup
            // applies no Show filter, so hidden columns are found too.
            var result = htmlHelper.GetColumnList(c => c.Id == columnId).FirstOrDefault();
            return result;
        }


        /// <summary>
        /// 获取栏目扩展数据，不传参数根据当前栏目ID获取
        /// </summary>
        /// <param name="htmlHelper"></param>
        /// <param name="columnId">栏目ID</param>

        /// <returns>栏目扩展数据</returns>
        public static dynamic ColumnContentData(this HtmlHelper htmlHelper, int? columnId = null)
        {
            if (columnId == null)
            {
                columnId = htmlHelper.CurrentColumnId();
            }
            if (columnId == 0)
            {
                return null;
            }

            var dbContext = DbHelper.DbContext();
            var columnContentSetBLL = new ColumnContentSetBLL(dbContext);
            dynamic model = columnContentSetBLL.Get(columnId.Value, true);
            // Unlike ColumnData this gives no null for a non-zero id: when ColumnContentSetBLL has
            // no record, an empty model from getEmptyModel is returned, so views can read its
            // fields without a null check.
            if (model == null)
            {
                model = columnContentSetBLL.getEmptyModel();
            }
            return model;
        }


        /// <summary>
        /// 已废弃，建议使用Html.ColumnContentData
        /// </summary>
        [Obsolete("build in 4.0.0，此方法已停用，建议使用Html.ColumnContentData")]
        public static dynamic GetColumnContentSet(this HtmlHelper htmlHelper, int columnId)
        {
            // Kept for older views; it forwards the id unchanged, so the empty-model fallback
            // applies as well.
            return htmlHelper.ColumnContentData(columnId);
        }

        /// <summary>
        /// 栏目面包屑，包含当前栏目，不传参数根据当前栏目ID获取
        /// </summary>
        /// <param name="htmlHelper"></param>
        /// <param name="siteId">站点ID</param>
        /// <param name="columndId">栏目ID</param>
        /// <param name="includeDomain">是否包含域名</param>
        /// <returns>栏目面包屑</returns>
        public static IEnumerable<dynamic> ColumnBreadcrumb(this HtmlHelper htmlHelper, int? siteId = null, int? columndId = null, bool includeDomain = false)
        {
            if (siteId == null)
            {
                siteId = htmlHelper.CurrentSiteId();
            }
            // The column id falls back to ViewBag.ColumnId, so CurrentColumnId throws when neither
            // is given.
            if (columndId == null)
            {
                columndId = htmlHelper.CurrentColumnId();
            }

            var list = new List<dynamic>();
            var listColumns = htmlHelper.GetColumnList();
            // GetParentIds receives the whole unfiltered column list and returns a comma-separated
            // id string, treated as empty when there is nothing to add.
            var parentIds = CommonDataHelper.GetParentIds(listColumns, columndId.Value);
            var ids = parentIds;

            // The current column goes first and the other ids follow, giving for example "12,5,1"
            // when column 12 gets "5,1"; with an empty string ids is just "12".
            if (!string.IsNullOrEmpty(parentIds))
            {
                ids = $"{columndId}," + parentIds;
            }
            else
            {
                ids = columndId.ToString();
            }

            var dbContext = DbHelper.DbContext();
            var idArr = ids.Split(',');
            // The loop reads idArr from its last entry backwards, so with "12,5,1" the crumbs are
            // built for 1, then 5, then 12, ending with the current column.
            for (int i = 0; i < idArr.Length; i++)
            {
                // int.Parse throws on any piece that is not a plain integer, such as an empty
                // piece from a trailing comma.
                var thisColumnId = int.Parse(idArr[idArr.Length - 1 - i]);

                var url = WebUrlBuildBLL.GetColumnUrl(dbContext, thisColumnId, includeDomain);

                dynamic item = new ExpandoObject();
                item.Url = url;
                // Each crumb carries only Url and Name; the name comes from ColumnData, so an id
                // with no column record gets a null Name while its URL is still built.
                item.Name = htmlHelper.ColumnData(thisColumnId)?.Name;

                list.Add(item);
            }

            return list;

        }

        /// <summary>
        /// 已废弃，建议使用ColumnBreadcrumb
        /// </summary>
        [Obsolete("build in 4.0.0，此方法已停用，建议使用ColumnBreadcrumb")]
        public static IEnumerable<dynamic> GetLocationList(this HtmlHelper htmlHelper, int siteId, int columndId)
        {
            // Forwards both ids to ColumnBreadcrumb with includeDomain left false.
            return htmlHelper.ColumnBreadcrumb(siteId, columndId);
        }

        /// <summary>
        /// 获取栏目列表供构建栏目树，用于栏目绑定
        /// </summary>
        /// <param name="htmlHelper"></param>
        /// <param name="tableId">栏目所属数据表Id(截取SQL)</param>
        /// <param name="user">当前用户</param>
        /// <param name="fromEnum">栏目归属</param>
        /// <returns>栏目列表</returns>
        public static IEnumerable<TreeOptionsItem> GetColumnTree(this HtmlHelper htmlHelper,
                                                                   int tableId,
                                                                   CurrentUser user,
                                                                   FromEnum fromEnum = FromEnum.All
                                                                   )
        {
            var dbContext = DbHelper.DbContext();

            var columnBLL = new ColumnBLL(dbContext);
            // tableId, user and fromEnum pass unchanged to ColumnBLL.GetInfoColumnOptions, so any
            // narrowing by table, user or ownership happens there.
            var list = columnBLL.GetInfoColumnOptions(tableId, user, fromEnum);

            return list;

        }

        /// <summary>
        /// 获取栏目列表JSON，用于栏目绑定
        /// </summary>
        /// <param name="htmlHelper"></param>
        /// <param name="tableId">栏目所属数据表Id(截取SQL)</param>
        /// <param name="user">当前用户</param>
        /// <param name="fromEnum">栏目归属</param>
        /// <returns>栏目列表JSON</returns>
        public static string GetColumnTreeJson(this HtmlHelper htmlHelper,
                                                                   int tableId,
                                                                   CurrentUser user,
                                                                   FromEnum fromEnum = FromEnum.All)
        {
            var list = htmlHelper.GetColumnTree(tableId, user, fromEnum);
            // Serializes the very options GetColumnTree returns with JsonHelper.JsonParse, so the
            // JSON and the object form stay in step.
            return JsonHelper.JsonParse(list);
        }

        /// <summary>
        /// 获取当前栏目 子栏目
        /// </summary>
        /// <param name="htmlHelper"></param>
        /// <param name="columnId">栏目Id,不传则为当前栏目</param>

        /// <param name="funCondition">条件筛选委托</param>
        /// <param name="funOrder">排序委托,不传使用默认排序。注意:此函数返回参数。例如按排序：c=>c.Xuhao </param>
        /// <param name="funOrderDesc">倒序排序委托，与funOrder效果相反，用于倒序时简化代码,使用时为指定funCondition后面一个参数。例如按排序倒序：c=>c.Xuhao </param>
        /// <returns>IEnumerable&lt;ColumnModel&gt;</returns>
        public static IEnumerable<dynamic> ColumnChildrenList(this HtmlHelper htmlHelper, int? columnId = null,
                                                                Func<dynamic, bool> funCondition = null,
                                                                Func<dynamic, object> funOrder = null,
                                                                Func<dynamic, object> funOrderDesc = null)
        {
            if (columnId == null)
            {
                columnId = htmlHelper.CurrentColumnId();
            }
            // Sorting runs inside GetColumnList before this parent and Show filter, and Where
            // keeps that order, so children come out by Xuhao unless funOrder or funOrderDesc say
            // otherwise. Only direct, visible children pass; a columnId of 0 yields the visible
            // columns whose ParentId is 0.
            var list = htmlHelper.GetColumnList(funCondition, funOrder, funOrderDesc)
                                .Where(c => (c.ParentId == columnId) && (c.Show == 1));
            return list;
        }

        /// <summary>
        /// 获取当前栏目下级栏目树Html
        /// </summary>
        /// <param name="htmlHelper"></param>
        /// <param name="columnId">栏目Id,不传则为当前栏目</param>
        /// <param name="funCondition">条件筛选委托</param>
        /// <param name="includeDomain">是否包含域名</param>
        /// <returns>IHtmlString</returns>
        public static IHtmlString ColumnChildrensHtml(this HtmlHelper htmlHelper,
                                                                      int? columnId = null,
                                                                      Func<dynamic, bool> funCondition = null,
                                                                      bool includeDomain = false)
        {
            // The sequence is deferred, so Count and the loop below each run the filter and sort
            // once.
            var listChildren = htmlHelper.ColumnChildrenList(columnId, funCondition);
            int relationSiteCount = listChildren.Count();
            if (relationSiteCount == 0)
            {
                // No visible children gives null, not an empty <ul>; when this is the recursive
                // call below, string.Format prints that null as nothing, so leaf items get no
                // nested list.
                return null;
            }

            StringBuilder sb = new StringBuilder();
            sb.Append("<ul>");

            int id;
            string url = "", target = "";
            foreach (var column in listChildren)
            {
                id = column.Id;
                // Each node costs one URL lookup through ColumnUrl and WebUrlBuildBLL.
                url = htmlHelper.ColumnUrl(id, includeDomain: includeDomain);

                target = column.Target;
                // Target must not be null, because Equals is called on it. "_self" is left out of
                // the tag; any other value, such as "_blank", is written as target="_blank".
                if (target.Equals("_self"))
                {
                    target = "";
                }
                else
                {
                    target = " target=\"" + target + "\"";
                }

                // Each item recurses into the child's own children with the same filter and
                // includeDomain, nesting one <ul> per level down to the leaves; the ParentId links
                // must not form a cycle, or the recursion never ends. Example: column 3 with child
                // 8 gives <li data-id="3">…link…<ul><li data-id="8">…</li></ul></li>.
                sb.Append(string.Format("<li data-id=\"{0}\"><a href=\"{1}\"{2}>{3}</a>{4}</li>",
                                            id,
                                            url,
                                            target,
                                            column.Name,
                                            htmlHelper.ColumnChildrensHtml(id, funCondition, includeDomain)));
            }
            sb.Append("</ul>");

            // Raw wraps the built string as IHtmlString so Razor writes the tags as markup rather
            // than encoding them.
            return htmlHelper.Raw(sb.ToString());
        }

        /// <summary>
        /// 获取当前栏目下一级栏目树Html
        /// </summary>
        /// <param name="htmlHelper"></param>
        /// <param name="columnId">栏目Id,不传则为当前栏目</param>
        /// <param name="funCondition">条件筛选委托</param>
        /// <param name="includeDomain">是否包含域名</param>
        /// <returns>IHtmlString</returns>
        public static IHtmlString ColumnChildrenHtml(this HtmlHelper htmlHelper,
                                                                      int? columnId = null,
                                                                      Func<dynamic, bool> funCondition = null,
                                                                      bool includeDomain = false)
        {
            // Same query and empty-case rule as ColumnChildrensHtml, but each <li> holds only the
            // link, so only one level is rendered.
            var listChildren = htmlHelper.ColumnChildrenList(columnId, funCondition);
            int childrenCount = listChildren.Count();
            if (childrenCount == 0)
            {
                return null;
            }

            StringBuilder sb = new StringBuilder();
            sb.Append("<ul>");
            int id;
            string url = "", target = "";
            foreach (var column in listChildren)
            {
                id = column.Id;
                url = htmlHelper.ColumnUrl(id, includeDomain: includeDomain);

                target = column.Target;
                if (target.Equals("_self"))
                {
                    target = "";
                }
                else
                {
                    target = " target=\"" + target + "\"";
                }

                sb.Append(string.Format("<li data-id=\"{0}\"><a href=\"{1}\"{2}>{3}</a></li>",
                                                id,
                                                url,
                                                target,
                                                column.Name));
            }
            sb.Append("</ul>");

            return htmlHelper.Raw(sb.ToString());
        }


        /// <summary>
        /// 获取父栏目ID
        /// </summary>
        /// <param name="htmlHelper"></param>
        /// <param name="columnId">栏目ID</param>
        /// <returns>父栏目ID</returns>
        public static int ParentColumnId(this HtmlHelper htmlHelper, int? columnId = null)
        {
            int? parentId = 0;
            if (columnId == null)
            {
                columnId = htmlHelper.CurrentColumnId();
            }

            // ColumnData gives null for an unknown id, and the null-conditional carries that null
            // into parentId.
            parentId = htmlHelper.ColumnData(columnId)?.ParentId;

            // That null becomes 0, so callers cannot tell an unknown column from one whose
            // ParentId is 0.
            if (parentId == null)
            {
                parentId = 0;
            }

            return (int)parentId;
        }

        /// <summary>
        /// 获取父栏目数据
        /// </summary>
        /// <param name="htmlHelper"></param>
        /// <param name="columnId">栏目ID</param>
        /// <returns>父栏目数据</returns>
        public static dynamic ParentColumnData(this HtmlHelper htmlHelper, int? columnId = null)
        {
            // A parent id of 0 makes ColumnData return null, so a column with ParentId 0 or an
            // unknown column has no parent data.
            return htmlHelper.ColumnData(htmlHelper.ParentColumnId(columnId));
        }

        /// <summary>
        /// 获取父栏目名称
        /// </summary>
        /// <param name="htmlHelper"></param>
        /// <param name="columnId">栏目ID</param>
        /// <returns>父栏目名称</returns>
        public static string ParentColumnName(this HtmlHelper htmlHelper, int? columnId = null)
        {
            // The null-conditional keeps the chain from throwing: unknown columns and those with
            // ParentId 0 give a null name.
            return htmlHelper.ParentColumnData(columnId)?.Name;
        }

        /// <summary>
        /// 获取父栏目Url
        /// </summary>
        /// <param name="htmlHelper"></param>
        /// <param name="columnId">栏目ID</param>
        /// <param name="includeDomain">是否包含域名</param>
        /// <returns>父栏目Url，没有父栏目返回null</returns>
        public static string ParentColumnUrl(this HtmlHelper htmlHelper, int? columnId = null, bool includeDomain = false)
        {
            int? parentId = htmlHelper.ParentColumnId(columnId);
            // A parent id of 0 returns null without calling the URL builder.
            if (parentId != 0)
            {
                var dbContext = DbHelper.DbContext();
                return WebUrlBuildBLL.GetColumnUrl(dbContext, parentId.Value, includeDomain);

            }
            else
            {
                return null;
            }
        }
        /// <summary>
        /// 获取父栏目下级栏目树Html
        /// </summary>
        /// <param name="htmlHelper"></param>
        /// <param name="columnId">栏目ID</param>
        /// <param name="funCondition">条件筛选委托</param>
        /// <param name="includeDomain">是否包含域名</param>
        /// <returns>IHtmlString</returns>
        public static IHtmlString ParentColumnChildrensHtml(this HtmlHelper htmlHelper,
                                                                      int? columnId = null,
                                                                      Func<dynamic, bool> funCondition = null,
                                                                      bool includeDomain = false)
        {
            int? parentId = htmlHelper.ParentColumnId(columnId);
            // A column without a parent gives null here rather than the list of columns with
            // ParentId 0; TopColumnChildrenHtml behaves differently for 0.
            if (parentId == 0)
            {
                return null;
            }
            // Renders the parent's full nested subtree, that is the column's visible siblings and
            // their descendants, including the column itself when it is visible and passes
            // funCondition.
            return htmlHelper.ColumnChildrensHtml(parentId, funCondition, includeDomain);
        }

        /// <summary>
        /// 获取父栏目下一级栏目树Html
        /// </summary>
        /// <param name="htmlHelper"></param>
        /// <param name="columnId">栏目ID</param>
        /// <param name="funCondition">条件筛选委托</param>
        /// <param name="includeDomain">是否包含域名</param>
        /// <returns>IHtmlString</returns>
        public static IHtmlString ParentColumnChildrenHtml(this HtmlHelper htmlHelper,
                                                                      int? columnId = null,
                                                                      Func<dynamic, bool> funCondition = null,
                                                                      bool includeDomain = false)
        {
            int? parentId = htmlHelper.ParentColumnId(columnId);
            if (parentId == 0)
            {
                return null;
            }
            // One level only: the column and its siblings that are visible and pass funCondition.
            return htmlHelper.ColumnChildrenHtml(parentId, funCondition, includeDomain);
        }

        /// <summary>
        /// 获取顶级栏目ID
        /// </summary>
        /// <param name="htmlHelper"></param>
        /// <param name="columnId">栏目ID</param>
        /// <returns>顶级栏目ID</returns>
        public static int TopColumnId(this HtmlHelper htmlHelper, int? columnId = null)
        {
            int? topId = 0;
            if (columnId == null)
            {
                columnId = htmlHelper.CurrentColumnId();
            }

            // GetTopParentData receives the full column list and the id; the Id of its result
            // becomes the top id, and a null result leaves topId null.
            topId = htmlHelper.GetTopParentData(htmlHelper.GetColumnList(), (int)columnId, true)?.Id;

            // A null result becomes 0, the value the Data and Url variants treat as no column.
            if (topId == null)
            {
                topId = 0;
            }

            return (int)topId;
        }

        /// <summary>
        /// 获取顶级栏目数据
        /// </summary>
        /// <param name="htmlHelper"></param>
        /// <param name="columnId">栏目ID</param>
        /// <returns>顶级栏目数据</returns>
        public static dynamic TopColumnData(this HtmlHelper htmlHelper, int? columnId = null)
        {
            var topId = htmlHelper.TopColumnId(columnId);
            // An id of 0 from TopColumnId makes ColumnData return null.
            return htmlHelper.ColumnData(topId);
        }

        /// <summary>
        /// 获取顶级栏目名称
        /// </summary>
        /// <param name="htmlHelper"></param>
        /// <param name="columnId">栏目ID</param>
        /// <returns>顶级栏目名称</returns>
        public static string TopColumnName(this HtmlHelper htmlHelper, int? columnId = null)
        {
            return htmlHelper.TopColumnData(columnId)?.Name;
        }

        /// <summary>
        /// 获取顶级栏目Url
        /// </summary>
        /// <param name="htmlHelper"></param>
        /// <param name="columnId">栏目ID</param>
        /// <param name="includeDomain">是否包含域名</param>
        /// <returns>顶级栏目Url，没有顶级栏目返回null</returns>
        public static string TopColumnUrl(this HtmlHelper htmlHelper, int? columnId = null, bool includeDomain = false)
        {
            int topId = htmlHelper.TopColumnId(columnId);
            // 0 returns null without building a URL.
            if (topId != 0)
            {
                var dbContext = DbHelper.DbContext();
                return WebUrlBuildBLL.GetColumnUrl(dbContext, topId, includeDomain);

            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// 获取顶级栏目下一级栏目树Html
        /// </summary>
        /// <param name="htmlHelper"></param>
        /// <param name="columnId">栏目ID</param>
        /// <param name="funCondition">条件筛选委托</param>
        /// <param name="includeDomain">是否包含域名</param>
        /// <returns>IHtmlString</returns>
        public static IHtmlString TopColumnChildrenHtml(this HtmlHelper htmlHelper,
                                                                      int? columnId = null,
                                                              Func<dynamic, bool> funCondition = null,
                                                              bool includeDomain = false)
        {
            // No zero check here: when TopColumnId gives 0, ColumnChildrenHtml(0) lists the
            // visible columns whose ParentId is 0 instead of returning null, unlike
            // ParentColumnChildrenHtml.
            int topId = htmlHelper.TopColumnId(columnId);
            return htmlHelper.ColumnChildrenHtml(topId, funCondition, includeDomain);
        }
        /// <summary>
        /// 获取顶级栏目下级栏目树Html
        /// </summary>
        /// <param name="htmlHelper"></param>
        /// <param name="columnId">栏目ID</param>
        /// <param name="funCondition">条件筛选委托</param>
        /// <param name="includeDomain">是否包含域名</param>
        /// <returns>IHtmlString</returns>
        public static IHtmlString TopColumnChildrensHtml(this HtmlHelper htmlHelper,
                                                                      int? columnId = null,
                                                              Func<dynamic, bool> funCondition = null,
                                                              bool includeDomain = false)
        {
            int topId = htmlHelper.TopColumnId(columnId);
            // Same handling of 0 as TopColumnChildrenHtml, but every level below is nested.
            return htmlHelper.ColumnChildrensHtml(topId, funCondition, includeDomain);
        }

        /// <summary>
        /// 获取站点下的栏目树Html
        /// </summary>
        /// <param name="htmlHelper"></param>
        /// <param name="siteId">站点ID</param>
        /// <param name="funCondition">条件筛选委托</param>
        /// <param name="includeDomain">是否包含域名</param>
        /// <returns>IHtmlString</returns>
        public static IHtmlString SiteColumnHtml(this HtmlHelper htmlHelper,
                                                                      int? siteId = null,
                                                                      Func<dynamic, bool> funCondition = null,
                                                                      bool includeDomain = false)
        {
            if (siteId == null)
            {
                // The site id falls back to CurrentSiteId.
                siteId = htmlHelper.CurrentSiteId();
            }
            // Only visible Level 1 columns of the site are kept. funCondition runs inside
            // GetColumnList and once more below; a predicate without side effects removes nothing
            // further on the second pass.
            var listChildren = htmlHelper.GetColumnList(funCondition)
                                              .Where(c => (c.SiteId == siteId) && (c.Show == 1) && (c.Level == 1));
            if (funCondition != null)
            {
                listChildren = listChildren.Where(funCondition);
            }
            // The final OrderBy puts the items in Xuhao ascending order.
            listChildren = listChildren.OrderBy(c => c.Xuhao);

            // Count enumerates the deferred query once and the loop does so again.
            int relationSiteCount = listChildren.Count();
            if (relationSiteCount == 0)
            {
                // A site with no visible Level 1 columns gives null, not an empty <ul>.
                return null;
            }

            StringBuilder sb = new StringBuilder();
            sb.Append("<ul>");

            int id;
            string url = "", target = "";
            foreach (var column in listChildren)
            {
                id = column.Id;
                url = htmlHelper.ColumnUrl(id, includeDomain);

                target = column.Target;
                if (target.Equals("_self"))
                {
                    target = "";
                }
                else
                {
                    target = " target=\"" + target + "\"";
                }

                // Flat list: only the Level 1 columns, without descendants; SiteColumnsHtml is the
                // nested form.
                sb.Append(string.Format("<li data-id=\"{0}\"><a href=\"{1}\"{2}>{3}</a></li>",
                                               id,
                                               url,
                                               target,
                                               column.Name));
            }
            sb.Append("</ul>");

            return htmlHelper.Raw(sb.ToString());
        }

        /// <summary>
        /// Selects the same visible Level 1 columns of the site as SiteColumnHtml, in
        /// GetColumnList's Xuhao order, but each item nests its full subtree through
        /// ColumnChildrensHtml with the same funCondition.
        /// </summary>
        public static IHtmlString SiteColumnsHtml(this HtmlHelper htmlHelper,
                                                                      int? siteId = null,
                                                                      Func<dynamic, bool> funCondition = null,
                                                                      bool includeDomain = false)
        {
            if (siteId == null)
            {
                siteId = htmlHelper.CurrentSiteId();
            }
            var listChildren = htmlHelper.GetColumnList(funCondition)
                                              .Where(c => (c.SiteId == siteId) && (c.Show == 1) && (c.Level == 1));

            int relationSiteCount = listChildren.Count();
            if (relationSiteCount == 0)
            {
                // A site with no matching columns gives null.
                return null;
            }

            StringBuilder sb = new StringBuilder();
            sb.Append("<ul>");

            int id;
            string url = "", target = "";
            foreach (var column in listChildren)
            {
                id = column.Id;
                url = htmlHelper.ColumnUrl(id, includeDomain);

                target = column.Target;
                if (target.Equals("_self"))
                {
                    target = "";
                }
                else
                {
                    target = " target=\"" + target + "\"";
                }

                // The {4} slot holds the child tree or, for a column without visible children,
                // null, which string.Format prints as empty.
                sb.Append(string.Format("<li data-id=\"{0}\"><a href=\"{1}\"{2}>{3}</a>{4}</li>",
                                            id,
                                            url,
                                            target,
                                            column.Name,
                                            htmlHelper.ColumnChildrensHtml(id, funCondition, includeDomain)));
            }
            sb.Append("</ul>");

            return htmlHelper.Raw(sb.ToString());
        }

        /// <summary>
        /// Resolves the info table's name to its id with InfoTableBLL, then runs the same steps as
        /// the id overload.
        /// </summary>
        public static IEnumerable<int> GetMemberGroupInfoColumnIds(this HtmlHelper htmlHelper, int memberGroupId, string tableName)
        {
            var dbContext = DbHelper.DbContext();
            InfoTableBLL infoTableBLL = new InfoTableBLL(dbContext);
            int tableId = infoTableBLL.GetTableId(tableName);
            return GetMemberGroupInfoColumnIds(dbContext, memberGroupId, tableId);
        }

        public static IEnumerable<int> GetMemberGroupInfoColumnIds(this HtmlHelper htmlHelper, int memberGroupId, int infoTableId)
        {
            var dbContext = DbHelper.DbContext();
            // Only opens a context and hands it to the private overload.
            return GetMemberGroupInfoColumnIds(dbContext,memberGroupId, infoTableId);
        }

        public static IEnumerable<int> GetDepartmentInfoColumnIds(this HtmlHelper htmlHelper, int departmentId, string tableName)
        {
            // Resolves the table name with InfoTableBLL, then reuses the id-based department
            // logic.
            var dbContext = DbHelper.DbContext();
            InfoTableBLL infoTableBLL = new InfoTableBLL(dbContext);
            int tableId = infoTableBLL.GetTableId(tableName);
            return GetDepartmentInfoColumnIds(dbContext, departmentId, tableId);
        }

        public static IEnumerable<int> GetDepartmentInfoColumnIds(this HtmlHelper htmlHelper, int departmentId, int infoTableId)
        {
            var dbContext = DbHelper.DbContext();
            // Only opens a context and hands it to the private overload.
            return GetDepartmentInfoColumnIds(dbContext,departmentId, infoTableId);
        }

        /// <summary>
        /// The department's permission record lists allowed column ids as a comma string; the
        /// result keeps only those also found among the table's columns from
        /// ColumnBLL.GetColumnIds.
        /// </summary>
        private static IEnumerable<int> GetDepartmentInfoColumnIds(DataBaseContext dbContext,int departmentId, int infoTableId)
        {

            var permissionModel = GetInformationPermissionBLL.GetDepartmentInfoPermission(departmentId, infoTableId);

            if (permissionModel == null)
            {
                // No permission record means no columns: an empty list, not null.
                return new List<int>(0);
            }

            // Ids are compared as strings, so "5" and " 5" differ; Split keeps any empty pieces.
            var permColumnIds = permissionModel.ColumnIds.Split(',');

            ColumnBLL columnBLL = new ColumnBLL(dbContext);
            var allColumnIds = columnBLL.GetColumnIds(infoTableId).Split(',');

            // Intersect keeps the order of allColumnIds and drops duplicates. Example: table
            // columns "3,5,8" and permitted "8,3,9" give "3", "8".
            var columnIds = allColumnIds.Intersect(permColumnIds).ToArray();

            // Each kept string is converted with StringHelper.Format<int> and an empty second
            // argument; Select is lazy over the fixed array, so every enumeration converts again.
            return columnIds.Select(it => StringHelper.Format<int>(it, ""));
        }

        private static IEnumerable<int> GetMemberGroupInfoColumnIds(DataBaseContext dbContext, int memberGroupId, int infoTableId)
        {

            // Same steps as the department version, but the permission record comes from
            // GetMemberGroupInfoPermission.
            var permissionModel = GetInformationPermissionBLL.GetMemberGroupInfoPermission(memberGroupId, infoTableId);

            if (permissionModel == null)
            {
                // No permission record for the group gives an empty list.
                return new List<int>(0);
            }

            var permColumnIds = permissionModel.ColumnIds.Split(',');

            ColumnBLL columnBLL = new ColumnBLL(dbContext);
            var allColumnIds = columnBLL.GetColumnIds(infoTableId).Split(',');

            // Same string intersection as for departments: order of the table's ids, duplicates
            // dropped.
            var columnIds = allColumnIds.Intersect(permColumnIds).ToArray();

            return columnIds.Select(it => StringHelper.Format<int>(it, ""));
        }

    }
}
