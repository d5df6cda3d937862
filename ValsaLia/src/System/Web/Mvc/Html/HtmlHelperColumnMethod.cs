/*
 * Supplies Razor HtmlHelper extension methods that read the site's column tree and turn it into
 * ids, names, URLs, data objects, breadcrumbs and nested <ul> menus for templates. Most lookups go
 * through GetColumnList, which loads the column list through ColumnBLL on a new database context,
 * filters it and sorts it by Xuhao. When a column or site id is omitted, the methods fall back to
 * ViewBag.ColumnId through CurrentColumnId, which throws if it is unset, or to CurrentSiteId, so a
 * page must set these before calling them. Parent and top-level helpers first resolve an id, then
 * reuse ColumnData, ColumnUrl or the menu builders, and mostly treat 0 as no column. SetColumnId
 * is the only method here that writes, stamping a column id onto a business row, and the
 * permission methods intersect a department's or member group's allowed column ids with the column
 * ids of one info table.
 */
using ValsaLia.BLL;
using ValsaLia.Common;
using ValsaLia.Utils;
using ValsaLia.Utils.ORM;

using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Text;
using System.Web;
namespace System.Web.Mvc.Html
{
    /// <summary>
    /// 栏目模板辅助方法
    /// </summary>
    public static class HtmlHelperColumnMethod
    {


        /// <summary>
        /// 设置栏目页面栏目ID（通过栏目名称拿到栏目ID,用于编辑页面，保存栏目Id）
        /// </summary>
        /// <param name="htmlHelper"></param>
        /// <param name="table">当前栏目所属表</param>
        /// <param name="id">当前栏目业务数据Id</param>
        /// <param name="columnNames">只按名称,名称有重复为准</param>
        public static void SetColumnId(this HtmlHelper htmlHelper, string table, int id, params string[] columnNames)
        {
            //数据库连接对象
            DataBaseContext _dbContext = DbHelper.DbContext();
            //栏目列表
            var columns = new ColumnBLL(_dbContext).GetList();

            // parentId starts at 0, so the first name is matched among top-level columns, those
            // whose ParentId is 0. Each match then becomes the parent for the next name, so
            // columnNames is read as a path from the root.
            int parentId = 0;
            int thisColumnId = 0;
            // Example: for names "News", " ", "Local", "News" matches a top-level column, say Id
            // 4, and the blank entry is skipped. "Local" is then looked up only among the children
            // of 4, say Id 9, so thisColumnId ends as 9.
            foreach (var name in columnNames)
            {
                string thisName = name.Trim();
                // Blank or whitespace-only entries are skipped without resetting parentId, so they
                // do not break the chain of levels.
                if (string.IsNullOrEmpty(thisName))
                {
                    continue;
                }
                //找到同级的要设置的栏目
                var column = columns.FirstOrDefault(it => it.ParentId == parentId && it.Name == thisName);
                //匹配到同级的，才继续往下找
                //这里一定要同级，不然那就有重复的了
                if (column != null)
                {
                    //当前栏目Id设为父Id
                    parentId = column.Id;
                    // thisColumnId always holds the deepest column matched so far, so after the
                    // loop it is the column of the last non-blank name.
                    thisColumnId = column.Id;
                }
                else
                {
                    // One missing level abandons the whole call, so a partial path never writes an
                    // ancestor's id onto the row.
                    return;
                }
            }
            // If every name was blank, thisColumnId is still 0. A non-positive business id leaves
            // no row to stamp. Either case skips the write.
            if (thisColumnId > 0 && id > 0)
            {
                // Writes the resolved id into the columnId field of the row with this id, in the
                // table the caller named.
                _dbContext.Update(table, "columnId", thisColumnId, "id="+id.ToString());
            }


        }
        
        /// <summary>
        /// 当前栏目ID
        /// </summary>
        /// <param name="htmlHelper"></param>
        /// <returns></returns>
        public static int CurrentColumnId(this HtmlHelper htmlHelper)
        {
            int columnId = 0;
            // Reads the id that the view placed in ViewBag. Because of the explicit int cast, the
            // value must have been stored as an int.
            if (htmlHelper.ViewContext.ViewBag.ColumnId != null)
            {
                columnId = (int)htmlHelper.ViewContext.ViewBag.ColumnId;
            }
            else
            {
                // Every helper that defaults its column id through this method passes this
                // exception on when the page never set ViewBag.ColumnId.
                throw new Exception("当前页面未定义ViewBag.ColumnId");
            }
            return columnId;
        }

        /// <summary>
        /// 获取栏目是否存在子级
        /// </summary>
        /// <param name="htmlHelper"></param>
        /// <param name="columnId">栏目Id</param>
        /// <param name="level">当传入栏目级别才验证自己：验证自己的第几层父级,主要用于调用栏目时验证父级是否也显示</param>
        /// <returns></returns>
        public static bool IsExistsChildrenColumn(this HtmlHelper htmlHelper,int columnId,int? level=null)
        {
            DataBaseContext _dbContext = DbHelper.DbContext();
            // Loads the full column list and tests it in memory. Only columns with Show equal to 1
            // count as children.
            var columns = new ColumnBLL(_dbContext).GetList();
            if (level != null)
            {
                // With level given, a child counts only if its own Level equals that value. For
                // example, columnId 4 with level 2 asks whether column 4 has any visible child at
                // level 2.
                return columns.Any(it => it.ParentId == columnId && it.Show==1 && it.Level==level.Value);
            }
            return columns.Any(it => it.ParentId == columnId && it.Show == 1);

        }

        /// <summary>
        /// 获取栏目列表
        /// </summary>
        /// <param name="htmlHelper"></param>
        /// <param name="func">可选的查询条件</param>
        /// <param name="orderFunc">可选的排序功能函数</param>
        /// <param name="orderDescFunc">可选的倒序排序功能函数</param>
        /// <returns></returns>
        public static IEnumerable<dynamic> GetColumnList(this HtmlHelper htmlHelper,Func<dynamic, bool> func = null, Func<dynamic, dynamic> orderFunc = null, Func<dynamic, dynamic> orderDescFunc = null)
        {
            DataBaseContext _dbContext = DbHelper.DbContext();
            // Each call creates a new context and calls GetList again. Helpers that call this once
            // per item or per level, such as the recursive menu builders, repeat that work every
            // time.
            var columns = new ColumnBLL(_dbContext).GetList();

            if (func != null)
            {
                // The condition is applied before any site, level or visibility filter, so it sees
                // every column in the list.
                columns = columns.Where(func);
            }
            if (orderFunc != null)
            {
                columns = columns.OrderBy(orderFunc);
            }
            else
            {
                // Without a custom key the list is ordered by Xuhao ascending.
                columns = columns.OrderBy(c => c.Xuhao);
            }
            if (orderDescFunc != null)
            {
                // OrderByDescending starts a new sort on this key. LINQ sorting is stable, so the
                // earlier ascending order only decides ties.
                columns = columns.OrderByDescending(orderDescFunc);
            }
            // The query is deferred: the filter and sorts run again each time the caller
            // enumerates the result.
            return columns;
        }

        /// <summary>
        /// 获取栏目Url
        /// </summary>
        /// <param name="htmlHelper"></param>
        /// <param name="columnId">栏目Id，若没有传入请确保当前页面中已经定义了：@{ViewBag.ColumnId=#栏目ID#}</param>
        /// <param name="includeDomain">是否包含域名，存在多站点的情况有用</param>
        /// <returns></returns>
        public static string ColumnUrl(this HtmlHelper htmlHelper, int? columnId = null, bool includeDomain = false)
        {
            if (columnId == null)
            {
                // Falls back to ViewBag.ColumnId, which throws if the page never set it.
                columnId = htmlHelper.CurrentColumnId();
            }
           // URL building is left to WebUrlBuildBLL with a new context. includeDomain is passed
           // through unchanged.
           return  WebUrlBuildBLL.GetColumnUrl(DbHelper.DbContext(), columnId.Value, includeDomain);
        }

        /// <summary>
        /// 获取栏目名称
        /// </summary>
        /// <param name="htmlHelper"></param>
        /// <param name="columnId">栏目Id，若没有传入请确保当前页面中已经定义了：@{ViewBag.ColumnId=#栏目ID#}</param>
        /// <returns></returns>
        public static string ColumnName(this HtmlHelper htmlHelper,int? columnId=null)
        {
            // The null-conditional yields null when ColumnData finds nothing, including the id 0
            // case.
            return ColumnData(htmlHelper, columnId)?.Name;
        }


        /// <summary>
        /// 获取栏目列表中指定栏目数据
        /// </summary>
        /// <param name="htmlHelper"></param>
        /// <param name="columnId">栏目Id，若没有传入请确保当前页面中已经定义了：@{ViewBag.ColumnId=#栏目ID#}</param>
        /// <returns></returns>
        public static dynamic ColumnData(this HtmlHelper htmlHelper, int? columnId = null)
        {
            if (columnId == null)
            {
                columnId = htmlHelper.CurrentColumnId();
            }
            // An id of 0 is what the parent and top lookups return when nothing is found. It
            // returns null at once, without reading the list.
            if (columnId == 0)
            {
                return null;
            }
            // Filters the sorted list by Id. FirstOrDefault gives null for an unknown id.
            return htmlHelper.GetColumnList(c => c.Id == columnId).FirstOrDefault();

        }

        /// <summary>
        /// 获取栏目扩展数据对象
        /// </summary>
        /// <param name="htmlHelper"></param>
        /// <param name="columnId">栏目Id，若没有传入请确保当前页面中已经定义了：@{ViewBag.ColumnId=#栏目ID#}</param>
        /// <returns></returns>
        public static dynamic ColumnContentData(this HtmlHelper htmlHelper, int? columnId = null)
        {
            if (columnId == null)
            {
                columnId = htmlHelper.CurrentColumnId();
            }
            // As in ColumnData, id 0 returns null before any lookup.
            if (columnId == 0)
            {
                return null;
            }
            // Extended content is fetched separately from the column row, by column id, through
            // ColumnContentSetBLL.
            ColumnContentSetBLL _columnContentBll = new ColumnContentSetBLL(DbHelper.DbContext());
            //获取扩展数据对象
            dynamic _dynamicColumnContent = _columnContentBll.Get(columnId.Value, true);
            // When a column has no extended record, the empty model is returned, so templates can
            // read its members without a null check. Only id 0 yields null.
            if (_dynamicColumnContent == null)
            {
                _dynamicColumnContent = _columnContentBll.getEmptyModel();//以一个空的实体返回 
            }
            return _dynamicColumnContent;
        }

        /// <summary>
        /// 获取栏目扩展数据对象
        /// </summary>
        /// <param name="htmlHelper"></param>
        /// <param name="columnId"></param>
        /// <returns></returns>
        [Obsolete("build in 4.0.0，此方法已停用，建议使用Html.ColumnContentData")]
        public static dynamic GetColumnContentSet(this HtmlHelper htmlHelper, int columnId)
        {
            // Forwards to ColumnContentData. The int converts to int?, so a 0 here also returns
            // null.
            return htmlHelper.ColumnContentData(columnId);
        }

        /// <summary>
        /// 获取面包屑导航
        /// </summary>
        /// <param name="htmlHelper"></param>
        /// <param name="siteId">栏目Id，若没有传入请确保当前页面中已经定义了：@{ViewBag.SiteidId=#栏目ID#}</param>
        /// <param name="columndId">栏目Id，若没有传入请确保当前页面中已经定义了：@{ViewBag.ColumnId=#栏目ID#}</param>
        /// <param name="includeDomain">是否包含域名，存在多站点的情况有用，一般用于手机站</param>
        /// <returns></returns>
        public static IEnumerable<dynamic> ColumnBreadcrumb(this HtmlHelper htmlHelper,int? siteId=null, int? columndId=null, bool includeDomain = false)
        {
            if (siteId == null)
            {             
                siteId = htmlHelper.CurrentSiteId();
            }
            if (columndId == null)
            {
                columndId = htmlHelper.CurrentColumnId();

            }          
            List<dynamic> listData = new List<dynamic>();
            // GetParentIds receives the whole column list and the start column. Its string result
            // is tested for emptiness, joined with commas, then split and parsed below.
            var parentIds = CommonDataHelper.GetParentIds(htmlHelper.GetColumnList(), columndId.Value);
            string columnIds = parentIds;
            if (!string.IsNullOrEmpty(parentIds))
            {
                // The current column goes first, ahead of the ids from GetParentIds, so the
                // reversed walk below emits it last.
                columnIds = columndId + "," + parentIds;
            }
            else
            {
                // With no parent ids the breadcrumb holds just the current column.
                columnIds = columndId.ToString(); ;
            }
            DataBaseContext _dbContext = DbHelper.DbContext();
            string[] columns = columnIds.Split(',');
            // Walks the id list backwards. Example: current column 12 with parent ids "5,1" gives
            // "12,5,1", which is visited as 1, 5, 12, so the output ends with the current column.
            for (int i = 0; i < columns.Length; i++)
            {
                // int.Parse throws on any entry that is not a plain integer, so the joined string
                // must hold only ids and commas.
                int columnId = int.Parse(columns[columns.Length - 1 - i]);              
                string url =WebUrlBuildBLL.GetColumnUrl(_dbContext,columnId, includeDomain);

                // Each crumb is an ExpandoObject carrying Url and Name, which templates read as
                // item.Url and item.Name.
                dynamic item = new ExpandoObject();
                item.Url = url;
                // Name is null for an id that ColumnData cannot find, while Url is still built for
                // it.
                item.Name = htmlHelper.ColumnData(columnId)?.Name;
                listData.Add(item);
            }

            return listData;
        }

        
        /// <summary>
        /// 获取指定栏目的父级路径数据对象
        /// </summary>
        /// <param name="htmlHelper"></param>
        /// <param name="siteId">栏目Id，若没有传入请确保当前页面中已经定义了：@{ViewBag.SiteidId=#栏目ID#}</param>
        /// <param name="columndId">栏目Id，若没有传入请确保当前页面中已经定义了：@{ViewBag.ColumnId=#栏目ID#}</param>
        /// <returns></returns>
        [Obsolete("build in 4.0.0，此方法已停用，建议使用ColumnBreadcrumb")]
        public static IEnumerable<dynamic> GetLocationList(this HtmlHelper htmlHelper, int siteId, int columndId)
        {
            // Forwards to ColumnBreadcrumb with includeDomain left false.
            return htmlHelper.ColumnBreadcrumb(siteId, columndId);
        }

        /// <summary>
        /// 获取指定表可操作栏目，构建成无限极树状菜单
        /// </summary>
        /// <param name="htmlHelper"></param>
        /// <param name="tableId"></param>
        /// <param name="user"></param>
        /// <param name="fromEnum"></param>
        /// <returns></returns>
        public static IEnumerable<TreeOptionsItem> GetColumnTree(this HtmlHelper htmlHelper, int tableId, CurrentUser user,FromEnum fromEnum=FromEnum.normal)
        {
            // Building the tree and filtering it per user happen in
            // ColumnBLL.GetInfoColumnOptions. This method only supplies a new context.
            return new ColumnBLL(DbHelper.DbContext()).GetInfoColumnOptions(tableId, user,fromEnum);
        }

        /// <summary>
        /// 获取指定表可操作栏目，构建成无限极树状菜单
        /// </summary>
        /// <param name="htmlHelper"></param>
        /// <param name="tableId"></param>
        /// <param name="user"></param>
        /// <param name="fromEnum"></param>
        /// <returns></returns>
        public static string GetColumnTreeJson(this HtmlHelper htmlHelper, int tableId, CurrentUser user, FromEnum fromEnum = FromEnum.normal)
        {
            // Serialises the same TreeOptionsItem sequence that GetColumnTree returns, for views
            // that need it as JSON.
            return JsonHelper.JsonParse(htmlHelper.GetColumnTree(tableId,user,fromEnum));
        }

        /// <summary>
        /// 获取子级栏目列表
        /// </summary>
        /// <param name="htmlHelper"></param>
        /// <param name="columnId">父栏目Id，若没有传入请确保当前页面中已经定义了：@{ViewBag.ColumnId=#栏目ID#}</param>
        /// <param name="funCondition">可选的查询条件</param>
        /// <param name="funOrder">可选的排序功能函数</param>
        /// <param name="funOrderDesc">可选的倒序排序功能函数</param>
        /// <returns></returns>
        public static IEnumerable<dynamic> ColumnChildrenList(this HtmlHelper htmlHelper, int? columnId = null,Func<dynamic,bool> funCondition=null,Func<dynamic,dynamic> funOrder=null,Func<dynamic,dynamic> funOrderDesc=null)
        {
            if (columnId == null)
            {
                columnId = htmlHelper.CurrentColumnId();
            }
            // The caller's condition and ordering run first. Then only visible direct children of
            // columnId are kept, so the order from funOrder or funOrderDesc carries through.
            return htmlHelper.GetColumnList(funCondition,funOrder,funOrderDesc).Where(c => c.ParentId == columnId && c.Show == 1);
        }

        /// <summary>
        /// 获取子级栏目列表HTML（包含子级栏目，多级菜单）
        /// funCondition : 可选的查询条件，示例： it=>it.Name=="apple"
        /// </summary>
        /// <param name="htmlHelper"></param>
        /// <param name="columnId">父栏目Id，若没有传入请确保当前页面中已经定义了：@{ViewBag.ColumnId=#栏目ID#}</param>
        /// <param name="funCondition">可选的查询条件</param>
        /// <param name="includeDomain">是否包含域名</param>
        /// <returns></returns>
        public static IHtmlString ColumnChildrensHtml(this HtmlHelper htmlHelper, int? columnId = null, Func<dynamic, bool> funCondition = null,bool includeDomain=false)
        {
            var columns = htmlHelper.ColumnChildrenList(columnId,funCondition);
            // Returning null rather than an empty <ul> matters for the recursion below.
            // string.Format writes a null argument as an empty string, so a leaf column adds
            // nothing to its parent's <li>.
            if (columns.Count() == 0)
            {
                return null;
            }
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.Append("<ul>");
            int childrenId ;
            string url = "";
            string target = "";
            //不开启事务处理，这是一个只读的查询操作
            foreach (var item in columns)
            {
                childrenId = item.Id;
                // Each child's URL comes from ColumnUrl, which opens a new context per item.
                url = htmlHelper.ColumnUrl(childrenId, includeDomain);
                target = item.Target.ToString();
                // "_self" is the browser default, so no target attribute is written for it. Any
                // other value, for example "_blank", becomes target="_blank".
                if (target.Equals("_self"))
                {
                    target = "";
                }
                else
                {
                    target = " target=\"" + target + "\"";
                }
                // The fifth placeholder calls this method again for the child, nesting its <ul>
                // inside the <li>. Nesting goes as deep as the column tree, and each level reruns
                // the list query. funCondition is passed down, so it filters every level.
                stringBuilder.Append(string.Format("<li data-id=\"{0}\"><a href=\"{1}\"{2}>{3}</a>{4}</li>", childrenId, url, target, item.Name, htmlHelper.ColumnChildrensHtml(childrenId, funCondition,includeDomain)));
            }
            stringBuilder.Append("</ul>");
            // Raw marks the built markup as already encoded, so Razor emits it as HTML rather than
            // escaping it.
            return htmlHelper.Raw(stringBuilder.ToString());
        }

        /// <summary>
        /// 获取子级栏目列表HTML（包含子级栏目，只有两级菜单）
        /// funCondition : 可选的查询条件，示例： it=>it.Name=="apple"
        /// </summary>
        /// <param name="htmlHelper"></param>
        /// <param name="columnId">父栏目Id，若没有传入请确保当前页面中已经定义了：@{ViewBag.ColumnId=#栏目ID#}</param>
        /// <param name="funCondition">可选的查询条件</param>
        /// <param name="includeDomain">是否包含域名</param>
        /// <returns></returns>
        public static IHtmlString ColumnChildrenHtml(this HtmlHelper htmlHelper, int? columnId = null, Func<dynamic, bool> funCondition = null, bool includeDomain = false)
        {
            var columns = htmlHelper.ColumnChildrenList(columnId, funCondition);
            // Same rule as the multi-level builder: null when there are no visible children.
            if (columns.Count() == 0)
            {
                return null;
            }
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.Append("<ul>");
            int childrenId;
            string url = "";
            string target = "";
            //不开启事务处理，这是一个只读的查询操作
            foreach (var item in columns)
            {
                childrenId = item.Id;
                url = htmlHelper.ColumnUrl(childrenId, includeDomain);
                target = item.Target.ToString();
                if (target.Equals("_self"))
                {
                    target = "";
                }
                else
                {
                    target = " target=\"" + target + "\"";
                }
                // There is no fifth placeholder here, unlike ColumnChildrensHtml, so only direct
                // children are listed.
                stringBuilder.Append(string.Format("<li data-id=\"{0}\"><a href=\"{1}\"{2}>{3}</a></li>", childrenId, url, target, item.Name));
            }
            stringBuilder.Append("</ul>");
            return htmlHelper.Raw(stringBuilder.ToString());
        }



        /// <summary>
        /// 获取栏目父级栏目ID
        /// </summary>
        /// <param name="htmlHelper"></param>
        /// <param name="columnId">栏目Id，若没有传入请确保当前页面中已经定义了：@{ViewBag.ColumnId=#栏目ID#}</param>
        /// <returns></returns>
        public static int ParentColumnId(this HtmlHelper htmlHelper, int? columnId = null)
        {
            int? data = 0;
            if (columnId == null)
            {
                columnId = htmlHelper.CurrentColumnId();
            }

            // ColumnData returns null for id 0 or for an unknown id. The null-conditional then
            // gives null, which is mapped to 0 below.
            data = htmlHelper.ColumnData(columnId)?.ParentId;
            // 0 therefore means both a column whose ParentId is 0 and a column that was not found.
            if (data == null)
            {
                data = 0;
            }
            return data.Value;
        }
        /// <summary>
        /// 获取栏目指定栏目数据对象
        /// </summary>
        /// <param name="htmlHelper"></param>
        /// <param name="columnId">栏目Id，若没有传入请确保当前页面中已经定义了：@{ViewBag.ColumnId=#栏目ID#}</param>
        /// <returns></returns>
        public static dynamic ParentColumnData(this HtmlHelper htmlHelper, int? columnId = null)
        {
            int pid = htmlHelper.ParentColumnId(columnId);
            // For a top-level column pid is 0, and ColumnData(0) returns null, so the result is
            // null.
            return htmlHelper.ColumnData(pid);
        }

        /// <summary>
        /// 获取栏目指定栏目名称
        /// </summary>
        /// <param name="htmlHelper"></param>
        /// <param name="columnId">栏目Id，若没有传入请确保当前页面中已经定义了：@{ViewBag.ColumnId=#栏目ID#}</param>
        /// <returns></returns>
        public static string ParentColumnName(this HtmlHelper htmlHelper, int? columnId = null)
        {
            return htmlHelper.ParentColumnData(columnId)?.Name;
        }

        /// <summary>
        /// 获取栏目指定栏目Url
        /// </summary>
        /// <param name="htmlHelper"></param>
        /// <param name="columnId">栏目Id，若没有传入请确保当前页面中已经定义了：@{ViewBag.ColumnId=#栏目ID#}</param>
        /// <param name="includeDomain">是否包含域名</param>
        /// <returns></returns>
        public static string ParentColumnUrl(this HtmlHelper htmlHelper, int? columnId = null,bool includeDomain=false)
        {           
            var p = htmlHelper.ParentColumnId(columnId);
            // A 0 parent id returns null instead of a URL, so top-level columns get no parent
            // link.
            if (p != 0)
            {
                return WebUrlBuildBLL.GetColumnUrl(DbHelper.DbContext(),p, includeDomain);
            }
            return null;
        }

        /// <summary>
        /// 获取指定父栏目HTML（包含子级栏目，多级菜单）
        /// funCondition : 可选的查询条件，示例： it=>it.Name=="apple"
        /// </summary>
        /// <param name="htmlHelper"></param>
        /// <param name="columnId">栏目ID，若没有传入请确保当前页面中已经定义了：@{ViewBag.ColumnId=#栏目ID#}</param>
        /// <param name="funCondition">可选的查询条件</param>
        /// <param name="includeDomain">是否包含域名</param>
        /// <returns></returns>
        public static IHtmlString ParentColumnChildrensHtml(this HtmlHelper htmlHelper, int? columnId = null, Func<dynamic, bool> funCondition = null, bool includeDomain = false)
        {
            var pid = htmlHelper.ParentColumnId(columnId);
            // Without this guard, ColumnChildrensHtml(0) would list the visible columns whose
            // ParentId is 0.
            if (pid == 0)
            {
                return null;
            }
            return htmlHelper.ColumnChildrensHtml(pid, funCondition, includeDomain);

        }

        /// <summary>
        /// 获取指定父栏目HTML（包含子级栏目，只有两级菜单）
        /// funCondition : 可选的查询条件，示例： it=>it.Name=="apple"
        /// </summary>
        /// <param name="htmlHelper"></param>
        /// <param name="columnId">栏目ID，若没有传入请确保当前页面中已经定义了：@{ViewBag.ColumnId=#栏目ID#}</param>
        /// <param name="funCondition">可选的查询条件</param>
        /// <param name="includeDomain">是否包含域名</param>
        /// <returns></returns>
        public static IHtmlString ParentColumnChildrenHtml(this HtmlHelper htmlHelper, int? columnId = null, Func<dynamic, bool> funCondition = null, bool includeDomain = false)
        {
            var pid = htmlHelper.ParentColumnId(columnId);
            // Same 0 guard as the multi-level variant.
            if (pid == 0)
            {
                return null;
            }
            return htmlHelper.ColumnChildrenHtml(pid, funCondition, includeDomain);
        }

        /// <summary>
        /// 获取顶级栏目Id
        /// </summary>
        /// <param name="htmlHelper"></param>
        /// <param name="columnId">栏目Id，若没有传入请确保当前页面中已经定义了：@{ViewBag.ColumnId=#栏目ID#}</param>
        /// <returns></returns>
        public static int TopColumnId(this HtmlHelper htmlHelper, int? columnId = null)
        {
            int? data = 0;
            if (columnId == null)
            {
                columnId = htmlHelper.CurrentColumnId();
            }

            // GetTopParentData is given the full column list and the start column. The Id of its
            // result becomes the answer, and a null result is mapped to 0 below.
            data = HtmlHelperGetDataMethod.GetTopParentData(htmlHelper, htmlHelper.GetColumnList(), columnId.Value, true)?.Id;

            if (data == null)
            {
                data = 0;
            }
            return data.Value;
        }

        /// <summary>
        /// 获取顶级栏目数据对象
        /// </summary>
        /// <param name="htmlHelper"></param>
        /// <param name="columnId">栏目Id，若没有传入请确保当前页面中已经定义了：@{ViewBag.ColumnId=#栏目ID#}</param>
        /// <returns></returns>
        public static dynamic TopColumnData(this HtmlHelper htmlHelper, int? columnId = null)
        {
            int p = htmlHelper.TopColumnId(columnId);
            // A 0 id yields null data through ColumnData.
            return htmlHelper.ColumnData(p);
        }

        /// <summary>
        /// 获取顶级栏目名称
        /// </summary>
        /// <param name="htmlHelper"></param>
        /// <param name="columnId">栏目Id，若没有传入请确保当前页面中已经定义了：@{ViewBag.ColumnId=#栏目ID#}</param>
        /// <returns></returns>
        public static string TopColumnName(this HtmlHelper htmlHelper, int? columnId = null)
        {
            return htmlHelper.TopColumnData(columnId)?.Name;
        }

        /// <summary>
        /// 获取顶级栏目Url
        /// </summary>
        /// <param name="htmlHelper"></param>
        /// <param name="columnId">栏目Id，若没有传入请确保当前页面中已经定义了：@{ViewBag.ColumnId=#栏目ID#}</param>
        /// <param name="includeDomain">是否包含域名</param>
        /// <returns></returns>
        public static string TopColumnUrl(this HtmlHelper htmlHelper, int? columnId = null, bool includeDomain = false)
        {
            int p = htmlHelper.TopColumnId(columnId);
            if (p != 0)
            {
                return WebUrlBuildBLL.GetColumnUrl(DbHelper.DbContext(), p, includeDomain);
            }
            return null;
        }

        /// <summary>
        /// 获取指定顶级栏目HTML（包含子级栏目，只有两级菜单）
        /// funCondition : 可选的查询条件，示例： it=>it.Name=="apple"
        /// </summary>
        /// <param name="htmlHelper"></param>
        /// <param name="columnId">栏目ID，若没有传入请确保当前页面中已经定义了：@{ViewBag.ColumnId=#栏目ID#}</param>
        /// <param name="funCondition">可选的查询条件</param>
        /// <param name="includeDomain">是否包含域名</param>
        /// <returns></returns>
        public static IHtmlString TopColumnChildrenHtml(this HtmlHelper htmlHelper, int? columnId = null, Func<dynamic, bool> funCondition = null, bool includeDomain = false)
        {
            int p = htmlHelper.TopColumnId(columnId);
            // With no 0 guard, a TopColumnId of 0 makes ColumnChildrenHtml(0) list the visible
            // columns whose ParentId is 0.
            return htmlHelper.ColumnChildrenHtml(p, funCondition, includeDomain);
        }

        /// <summary>
        /// 获取指定顶级栏目HTML（包含子级栏目，多级菜单）
        /// funCondition : 可选的查询条件，示例： it=>it.Name=="apple"
        /// </summary>
        /// <param name="htmlHelper"></param>
        /// <param name="columnId">栏目ID，若没有传入请确保当前页面中已经定义了：@{ViewBag.ColumnId=#栏目ID#}</param>
        /// <param name="funCondition">可选的查询条件</param>
        /// <param name="includeDomain">是否包含域名</param>
        /// <returns></returns>
        public static IHtmlString TopColumnChildrensHtml(this HtmlHelper htmlHelper, int? columnId = null, Func<dynamic, bool> funCondition = null, bool includeDomain = false)
        {
            int p = htmlHelper.TopColumnId(columnId);
            // Same as the two-level variant, but nests every level under each child of the top
            // column.
            return htmlHelper.ColumnChildrensHtml(p, funCondition, includeDomain);
        }

        /// <summary>
        /// 获取指定站点栏目HTML（包含子级栏目，只有两级菜单）
        /// funCondition : 可选的查询条件，示例： it=>it.Name=="apple"
        /// </summary>
        /// <param name="htmlHelper"></param>
        /// <param name="siteId">站点Id，若没有传入请确保当前页面中已经定义了：@{ViewBag.SiteId=#栏目ID#}</param>
        /// <param name="funCondition">可选的查询条件</param>
        /// <param name="includeDomain">是否包含域名</param>
        /// <returns></returns>
        public static IHtmlString SiteColumnHtml(this HtmlHelper htmlHelper, int? siteId = null, Func<dynamic, bool> funCondition = null, bool includeDomain = false)
        {
            if (siteId == null)
            {
                // CurrentSiteId supplies the site when none is passed.
                siteId = htmlHelper.CurrentSiteId();
            }
            var columns = htmlHelper.GetColumnList(funCondition);
            // Keeps only visible columns at Level 1 that belong to the given site.
            columns = columns.Where(c => c.SiteId == siteId && c.Show == 1 && c.Level == 1);
            if (funCondition != null)
            {
                columns = columns.Where(funCondition);
            }
            // The <li> items follow Xuhao ascending.
            columns = columns.OrderBy(c => c.Xuhao);
            if (columns.Count() == 0)
            {
                return null;
            }
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.Append("<ul>");
            int childrenId;
            string url = "";
            string target = "";
            //不开启事务处理，这是一个只读的查询操作
            foreach (var item in columns)
            {
                childrenId = item.Id;
                url = htmlHelper.ColumnUrl(childrenId, includeDomain);
                target = item.Target.ToString();
                if (target.Equals("_self"))
                {
                    target = "";
                }
                else
                {
                    target = " target=\"" + target + "\"";
                }
                // A flat list: each first-level column becomes one <li> with no nested menu.
                stringBuilder.Append(string.Format("<li data-id=\"{0}\"><a href=\"{1}\"{2}>{3}</a></li>", childrenId, url, target, item.Name));
            }
            stringBuilder.Append("</ul>");
            return htmlHelper.Raw(stringBuilder.ToString());
        }

        /// <summary>
        /// 获取指定站点栏目HTML（包含子级栏目，多级菜单）
        /// funCondition : 可选的查询条件，示例： it=>it.Name=="apple"
        /// </summary>
        /// <param name="htmlHelper"></param>
        /// <param name="siteId">站点Id，若没有传入请确保当前页面中已经定义了：@{ViewBag.SiteId=#栏目ID#}</param>
        /// <param name="funCondition">可选的查询条件</param>
        /// <param name="includeDomain">是否包含域名</param>
        /// <returns></returns>
        public static IHtmlString SiteColumnsHtml(this HtmlHelper htmlHelper, int? siteId = null, Func<dynamic, bool> funCondition = null, bool includeDomain = false)
        {
            if (siteId == null)
            {
                siteId = htmlHelper.CurrentSiteId();
            }
            var columns = htmlHelper.GetColumnList(funCondition);
            //顶级栏目：已经显示，做子菜单显示
            columns = columns.Where(c => c.SiteId == siteId && c.Show == 1 && c.Level == 1);
            // Null when the site has no visible first-level columns.
            if (columns.Count() == 0)
            {
                return null;
            }
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.Append("<ul>");
            int childrenId;
            string url = "";
            string target = "";
            //不开启事务处理，这是一个只读的查询操作
            foreach (var item in columns)
            {
                childrenId = item.Id;
                url = htmlHelper.ColumnUrl(childrenId, includeDomain);
                target = item.Target.ToString();
                if (target.Equals("_self"))
                {
                    target = "";
                }
                else
                {
                    target = " target=\"" + target + "\"";
                }
                // Each first-level column's subtree comes from ColumnChildrensHtml, so the menu is
                // as deep as the tree, and funCondition applies at every level.
                stringBuilder.Append(string.Format("<li data-id=\"{0}\"><a href=\"{1}\"{2}>{3}</a>{4}</li>", childrenId, url, target, item.Name, htmlHelper.ColumnChildrensHtml(childrenId, funCondition, includeDomain)));
            }
            stringBuilder.Append("</ul>");
            return htmlHelper.Raw(stringBuilder.ToString());
        }



        /// <summary>
        /// 获取会员组可访问的信息栏目(通过指定栏目所属类型表)
        /// </summary>
        /// <param name="htmlHelper"></param>
        /// <param name="memberGroupId"></param>
        /// <param name="tableName"></param>
        /// <returns></returns>
        public static IEnumerable<int> GetMemberGroupInfoColumnIds(this HtmlHelper htmlHelper, int memberGroupId, string tableName)
        {
            DataBaseContext dbContext = DbHelper.DbContext();
            InfoTableBLL tableBll = new InfoTableBLL(dbContext);
            // Turns the table name into its id through InfoTableBLL, then takes the id-based path
            // below.
            var tableId = tableBll.GetTableId(tableName);
            return GetMemberGroupInfoColumnIds(dbContext,memberGroupId, tableId);
        }

        /// <summary>
        /// 获取会员组可访问的信息栏目(通过指定栏目所属类型表的Id)
        /// </summary>
        /// <param name="htmlHelper"></param>
        /// <param name="memberGroupId"></param>
        /// <param name="infoTableId"></param>
        /// <returns></returns>
        public static IEnumerable<int> GetMemberGroupInfoColumnIds(this HtmlHelper htmlHelper, int memberGroupId, int infoTableId)
        {
            DataBaseContext dbContext = DbHelper.DbContext();
            // Shares the private overload, which looks up the permission and intersects the ids.
            return GetMemberGroupInfoColumnIds(dbContext, memberGroupId, infoTableId);
        }

        /// <summary>
        /// 获取部门可访问的信息栏目(通过栏目所属表)
        /// </summary>
        /// <param name="htmlHelper"></param>
        /// <param name="departmentId"></param>
        /// <param name="tableName"></param>
        /// <returns></returns>
        public static IEnumerable<int> GetDepartmentInfoColumnIds(this HtmlHelper htmlHelper, int departmentId, string tableName)
        {
            DataBaseContext dbContext = DbHelper.DbContext();
            InfoTableBLL tableBll = new InfoTableBLL(dbContext);
            // Turns the table name into its id, then uses the same intersection as the id
            // overload.
            var tableId = tableBll.GetTableId(tableName);
            return GetDepartmentInfoColumnIds(dbContext, departmentId, tableId);
        }

        /// <summary>
        /// 获取部门可访问的信息栏目(通过栏目所属表Id)
        /// </summary>
        /// <param name="htmlHelper"></param>
        /// <param name="departmentId"></param>
        /// <param name="tableId"></param>
        /// <returns></returns>
        public static IEnumerable<int> GetDepartmentInfoColumnIds(this HtmlHelper htmlHelper, int departmentId, int tableId)
        {
            DataBaseContext dbContext = DbHelper.DbContext();
            // Shares the private department overload.
            return GetDepartmentInfoColumnIds(dbContext, departmentId, tableId);
        }



        /// <summary>
        /// 获取部门可访问的信息栏目(通过栏目所属表Id)
        /// </summary>
        /// <param name="dbContext"></param>
        /// <param name="departmentId"></param>
        /// <param name="infoTableId"></param>
        /// <returns></returns>
        static IEnumerable<int> GetDepartmentInfoColumnIds(DataBaseContext dbContext, int departmentId, int infoTableId)
        {
            // The permission record for this department and info table carries ColumnIds as a
            // comma-separated string. With no record the department gets an empty list.
            var permission = GetInformationPermissionBLL.GetDepartmentInfoPermission(departmentId, infoTableId);
            if (permission == null)
            {
                return new List<int>(0);
            }
            //部门内容栏目权限
            string[] depColumnIds = permission.ColumnIds.Split(',');
            //栏目表当前小表的所有栏目
            ColumnBLL columnBll = new ColumnBLL(dbContext);
            // The table's column ids come back in the same comma-separated form, so both sides are
            // compared as strings. Example: table ids "3,4,5" and permission "4,5,9" intersect to
            // "4","5" and return 4, 5. Intersect matches exact strings, drops duplicates and keeps
            // the table's order.
            string[] tableColumnIds = columnBll.GetColumnIds(infoTableId).Split(',');
            //相交的栏目权限
            return  tableColumnIds.Intersect(depColumnIds).ToArray().Select(it => StringHelper.Format<int>(it));          
        }

        /// <summary>
        /// 获取会员组可访问的信息栏目(通过栏目所属表Id)
        /// </summary>
        /// <param name="dbContext"></param>
        /// <param name="memberGroupId"></param>
        /// <param name="infoTableId"></param>
        /// <returns></returns>
        static IEnumerable<int> GetMemberGroupInfoColumnIds(DataBaseContext dbContext, int memberGroupId, int infoTableId)
        {
            // Same rule as the department path: no permission record for this group and table
            // means an empty list.
            var permission = GetInformationPermissionBLL.GetMemberGroupInfoPermission(memberGroupId, infoTableId);
            if (permission == null)
            {
                return new List<int>(0);
            }
            //会员组内容栏目权限
            string[] groupColumnIds = permission.ColumnIds.Split(',');
            //栏目表当前小表的所有栏目
            ColumnBLL columnBll = new ColumnBLL(dbContext);
            // Intersected with the group's ids as exact strings. Example: table "3,4,5" and group
            // "5,3" return 3, 5 in the table's order.
            string[] tableColumnIds = columnBll.GetColumnIds(infoTableId).Split(',');
            //相交的栏目权限
            return tableColumnIds.Intersect(groupColumnIds).ToArray().Select(it => StringHelper.Format<int>(it));
        }
    }
}
