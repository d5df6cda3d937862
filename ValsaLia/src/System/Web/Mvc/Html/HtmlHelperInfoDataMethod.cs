/*
 * Template helpers that let views resolve content records and their links from info tables.
 * Column-based overloads first map a column id to its table name through ColumnBLL, then hand off
 * to the table-based overloads, passing along the DataBaseContext they opened. Links come from the
 * table's UrlSymbol through WebUrlBuildBLL. Lists are built either from a cached copy of a whole
 * table or from a SQL condition assembled out of a parameter dictionary. Next/previous lookups
 * find a neighbouring id among approved, online, unexpired rows, reload that row in full and
 * attach its link under "_InfoDataUrl". ViewBag supplies the current page's InfoTable, InfoId and
 * InfoData.
 */
using ValsaLia.BLL;
using ValsaLia.Common;
using ValsaLia.Utils;
using ValsaLia.Utils.ORM;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;

namespace System.Web.Mvc.Html
{
    //下面带pageinfo可以不带数量参数,因为有pageinfo会按照pageinfo数量分割的，如果不带pageinfo,shownumber又为多少的话，则就返回多少数量的数据
    
    #region HtmlHelperInfoDataMethod
    public static class HtmlHelperInfoDataMethod
    {
        #region CurrentInfoTable 获取当前InfoTable
        /// <summary>
        /// Returns ViewBag.InfoTable, or null when the controller did not set it; the dynamic value
        /// is converted to string on assignment.
        /// </summary>
        public static string CurrentInfoTable(this HtmlHelper htmlHelper)
        {
            string table = null;
            if (htmlHelper.ViewContext.ViewBag.InfoTable != null)
            {
                table = htmlHelper.ViewContext.ViewBag.InfoTable;
            }
            return table;
        }
        #endregion

        #region CurrentInfoId 获取当前InfoTable
        /// <summary>
        /// Yields 0 when ViewBag.InfoId is unset, which is the same value GetInfoDataUrl treats as
        /// "no record" and answers with null.
        /// </summary>
        public static int CurrentInfoId(this HtmlHelper htmlHelper)
        {
            int infoId = 0;
            if (htmlHelper.ViewContext.ViewBag.InfoId != null)
            {
                infoId =  htmlHelper.ViewContext.ViewBag.InfoId;
            }
            return infoId;

        }
        #endregion

        #region 内容链接

        #region 获取内容链接Url(根据urlsymbol配置获取对应数据表链接)
       

        #region GetInfoDataUrl 取得内容链接(内部方法)

        /// <summary>
        /// Shared link builder behind the InfoDataUrl overloads, the shared link and the
        /// next/previous helpers. It returns null for an empty table name, an infoId of 0 or a
        /// table unknown to InfoTableBLL. Otherwise it reads SiteId and UrlSymbol from the table's
        /// metadata and lets WebUrlBuildBLL format the link.
        /// </summary>
        private static string GetInfoDataUrl(DataBaseContext dbContext,int siteId,string intoTable, int infoId, bool includeDomain = false)
        {
            if (string.IsNullOrEmpty(intoTable))
                return null;
            if (infoId == 0)
                return null;
            InfoTableBLL tableBll = new InfoTableBLL(dbContext);
            dynamic tableData = tableBll.GetData(intoTable);
            if (tableData == null)
                return null;
            // A siteId of 0 means "use the table's own site"; InfoDataUrl always passes 0, while
            // InfoDataSharedUrl passes the column's site.
            if (siteId == 0)
                siteId = tableData.SiteId;

            string urlSymbol = tableData.UrlSymbol;

            return WebUrlBuildBLL.GetInfoUrl(dbContext, intoTable, urlSymbol, siteId, infoId, includeDomain);

        }

        #endregion

        #region InfoDataUrl-by intoTable
        /// <summary>
        /// 取得指定infoTable指定id的数据链接
        /// </summary>
        /// <param name="htmlHelper"></param>
        /// <param name="intoTable">表名</param>
        /// <param name="infoId"></param>
        /// <param name="includeDomain"></param>
        /// <returns></returns>
        public static string InfoDataUrl(this HtmlHelper htmlHelper, string intoTable, int infoId, bool includeDomain = false)
        {
            // Each call opens its own context from DbHelper; nothing is reused between helper
            // calls.
            DataBaseContext dbContext = DbHelper.DbContext();
            return GetInfoDataUrl(dbContext,0,intoTable, infoId, includeDomain);
        }
        #endregion

        #region InfoDataUrl-by dataItem
        /// <summary>
        /// 取得根据列表得到dataItem取得内容链接,如果为系统列表用于分页时调用url无法传参时，可以用dataItem来得到内容链接
        /// </summary>
        /// <param name="htmlHelper"></param>
        /// <param name="itemData"></param>
        /// <returns></returns>
        public static string InfoDataUrl(this HtmlHelper htmlHelper, dynamic itemData, bool includeDomain = false)
        {
            // itemData must be convertible to IDictionary<string, object>, such as a row from the
            // list helpers. "ColumnId" and "Id" must hold boxed ints, because the (int) cast is an
            // unboxing cast. A missing key or a value of another numeric type throws.
            IDictionary<string, object> data = itemData;
            int columnId = (int)data["ColumnId"];
            int infoId = (int)data["Id"];
            // Goes through the column overload, so the link is built from the table the row's
            // column maps to, not from a table name on the row.
            return InfoDataUrl(htmlHelper, columnId, infoId, includeDomain);

        }
        #endregion


        #region  InfoDataUrl-by columnId, infoId

        /// <summary>
        /// Either id being 0 gives null, and so does a column id that is not in ColumnBLL's list or
        /// a column with no info table.
        /// </summary>
        public static string InfoDataUrl(this HtmlHelper htmlHelper, int columnId, int infoId, bool includeDomain = false)
        {
            if (columnId == 0 || infoId == 0)
                return null;
            DataBaseContext dbContext = DbHelper.DbContext();
            ColumnBLL cbll = new ColumnBLL(dbContext);
            // Scans the full column list for the first entry with this id.
            dynamic data = cbll.GetList().Where(c => c.Id == columnId).FirstOrDefault();
            if (data == null)
                return null;
            int siteId = data.SiteId;
           
            string intoTable= cbll.GetInfoTable(columnId);
            if (string.IsNullOrEmpty(intoTable))
                return null;
            // siteId 0 is passed, so the site comes from the table metadata rather than from the
            // column.
            return GetInfoDataUrl(dbContext,0,intoTable, infoId, includeDomain);
        }
        #endregion


        #region 取得资讯共享链接

        /// <summary>
        /// Resolves the column the same way as InfoDataUrl, but builds the link for the column's
        /// own site without the domain, then tags it with the column id.
        /// </summary>
        public static string InfoDataSharedUrl(this HtmlHelper htmlHelper, int columnId, int infoId)
        {
            if (columnId == 0 || infoId == 0)
                return null;
            DataBaseContext dbContext = DbHelper.DbContext();
            ColumnBLL cbll = new ColumnBLL(dbContext);
            dynamic data = cbll.GetList().Where(c => c.Id == columnId).FirstOrDefault();
            if (data == null)
                return null;
            int siteId = data.SiteId;

            string intoTable = cbll.GetInfoTable(columnId);
            if (string.IsNullOrEmpty(intoTable))
                return null;
            // With columnId 12 and a built link U, the result is U + "?columnId=12". If
            // GetInfoDataUrl returns null, string concatenation treats it as empty and only
            // "?columnId=12" is returned.
            return GetInfoDataUrl(dbContext, siteId, intoTable, infoId)+ "?columnId="+columnId;
        }

        #endregion

        #endregion

        #endregion

        #region 信息列表
        #region 根据cache里的Data获取数据列表(CacheData如被更改了,那数据将无法更新也在安全，适合于静态页面中)
        /// <summary>
        /// 根据cache里的Data获取数据列表
        /// 最适合于静态页面,因为不会影响数据库性能,但数据却安全,无法在动态页面中获取表单内容
        /// </summary>
        /// <param name="htmlHelper"></param>
        /// <param name="table"></param>
        /// <param name="condition"></param>
        /// <param name="orderAsc"></param>
        /// <param name="orderByDesc"></param>
        /// <returns></returns>
        public static IEnumerable<dynamic> InfoDataCacheList(this HtmlHelper htmlHelper, string table, Func<dynamic, bool> condition, Func<dynamic, string> orderAsc, Func<dynamic, String> orderByDesc, PageInfo pageInfo)
        {
            // Works on the cached rows of the whole table, so no SQL condition is sent. Sorting
            // and filtering happen in memory on the delegates the caller passes.
            DataBaseContext dbContext = DbHelper.DbContext();
            var query = QueryToDynamic.CacheQuery(dbContext, table, null);
            if (orderAsc != null)
                query = query.OrderBy(orderAsc);
            // When both sort keys are given, the descending one is applied last and becomes the
            // primary order.
            if (orderByDesc != null)
                query = query.OrderByDescending(orderByDesc);
            if (condition != null)
                query = query.Where(condition);
            // Whatever condition the caller supplies, only rows with State == 1 survive, so every
            // cached row needs a State member.
            query = query.Where(d => d.State == 1);//默认只获取为审核列表
            return query.Split(pageInfo);
        }



        #endregion


        #region InfoDataList 获取信息列表(通过InfoData获取数据分页列表)

        /// <summary>
        /// 获取信息列表-通过InfoData获取数据分页列表
        /// </summary>
        /// <param name="htmlHelper"></param>
        /// <param name="objParams">数组参数</param>
        /// <param name="sqlCondition">查询参数</param>
        /// <param name="sqlParamters">查询参数对象,如new{Title="标题",KeyWord="关健字"}</param>
        /// <param name="pageInfo">分页信息</param>
        /// <returns></returns>
        public static IEnumerable<dynamic> InfoDataList(this HtmlHelper htmlHelper, dynamic objParams, string sqlCondition = null, dynamic sqlParamters = null, PageInfo pageInfo = null)
        {
            // objParams is normalised into a dictionary. A Dictionary<string, object> is used as
            // is, and a string is parsed as JSON. Anything else, such as an anonymous object like
            // new { Table = "news", ShowNumber = 10 }, is serialised to JSON and read back.
            IDictionary<string, object> parms = null;
           
            if(objParams.GetType()==typeof( IDictionary<string,object>))
            {
                parms =objParams;
            }
            else if (objParams.GetType() == typeof(Dictionary<string, object>))
            {
                parms = (Dictionary<string, object>)objParams;
            }
            else if (objParams.GetType()== typeof( string))
            {
                string json = objParams.ToString();
                parms = JsonHelper.DeserializeObject<IDictionary<string, object>>(json);
            }
            else
            {
                string json = JsonHelper.JsonParse(objParams);
                parms = JsonHelper.DeserializeObject<IDictionary<string, object>>(json);
            }
           
            DbKeyValueList dbParamList = new DbKeyValueList();


            // The table comes from "Table" if present. Otherwise it is looked up from a valid
            // integer "ColumnId" (see below); an explicit "Table" wins over the column's table.
            string tableKey = null;
           
            if (parms.ContainsKey("Table") && parms["Table"] != null)
            {
                tableKey = parms["Table"].ToString();
            }
            int columnId = 0;
            DataBaseContext dbContext = DbHelper.DbContext();
            if (parms.ContainsKey("ColumnId") && parms["ColumnId"] != null && StringHelper.IsInt(parms["ColumnId"].ToString()))
            {
                columnId = int.Parse(parms["ColumnId"].ToString());
                if (string.IsNullOrEmpty(tableKey))
                {
                    ColumnBLL cbll = new ColumnBLL(dbContext);
                    tableKey = cbll.GetInfoTable(columnId);
                }
            }
            int tableId = 0;
            // Without a table name that passes StringHelper.IsStr, an empty list is returned
            // instead of querying.
            if (!StringHelper.IsStr(tableKey))
                return new List<dynamic>();
            InfoTableBLL itbll = new InfoTableBLL(dbContext);
            // A table not registered in InfoTableBLL has id 0 and also yields an empty list.
            tableId = itbll.GetTableId(tableKey);
            if (tableId == 0)
                return new List<dynamic>();
            string columnIds = null;
            if (parms.ContainsKey("ColumnIds") && parms["ColumnIds"] != null)
            {
                columnIds = parms["ColumnIds"].ToString();
            }
            // "ColumnIds" is passed to InfoData as given. Without it the single ColumnId is used,
            // which becomes "0" when no column was supplied; how GetList treats that is decided
            // inside InfoData.
            if (columnIds == null)
                columnIds = columnId.ToString();

            // Default row count of 20, only used on the non-paged branch at the end.
            int showNumber = 20;
            if (parms.ContainsKey("ShowNumber") && parms["ShowNumber"] != null && StringHelper.IsInt(parms["ShowNumber"].ToString()))
            {
                showNumber = int.Parse(parms["ShowNumber"].ToString());
            }

            // Default order is newest id first, e.g. "news.id desc" for table news. A supplied
            // "OrderBy" string replaces it verbatim.
            string orderBy = tableKey + ".id desc";
            if (parms.ContainsKey("OrderBy") && parms["OrderBy"] != null)
            {
                orderBy = parms["OrderBy"].ToString();
            }
            string fields = "*";
            if (parms.ContainsKey("Fields") && parms["Fields"] != null)
            {
                fields = parms["Fields"].ToString();
            }
            // "*" (explicit or default) is replaced by the list-view field set that FieldHelper
            // derives for this table from the field definitions.
            if (fields == "*")
            {
                FieldBLL fieldBLL = new FieldBLL(dbContext);
                var fieldList = fieldBLL.GetList();
                fields = FieldHelper.GetListItemFields(fieldList, TableTypeEnum.InfoKind, tableKey);//barr预定义好的字段
            }

            // Each recognised flag adds a "table.column=@name" fragment here and its value to
            // dbParamList, so values reach the SQL as parameters; the fragments are joined with "
            // and " below.
            List<string> condionT = new List<string>();
            if (parms.ContainsKey("IsGood") && parms["IsGood"] != null)
            {
                // Flag values are converted with StringHelper.Format<byte>, so "1" means set and
                // "0" means clear.
                byte isGood = StringHelper.Format<byte>(parms["IsGood"].ToString(), "");

                dbParamList.Add("isGood", isGood);
                condionT.Add(tableKey + ".isGood=@isGood");
            }
            if (parms.ContainsKey("IsHot") && parms["IsHot"] != null)
            {
                byte hot = StringHelper.Format<byte>(parms["IsHot"].ToString(), "");

                dbParamList.Add("IsHot", hot);
                condionT.Add(tableKey + ".IsHot=@IsHot");
            }
            if (parms.ContainsKey("IsTop") && parms["IsTop"] != null)
            {
                byte top = StringHelper.Format<byte>(parms["IsTop"].ToString(), "");

                dbParamList.Add("IsTop", top);
                condionT.Add(tableKey + ".IsTop=@IsTop");
            }

            if (parms.ContainsKey("HasThumbnail") && parms["HasThumbnail"] != null)
            {
                byte hasThumbnail = StringHelper.Format<byte>(parms["HasThumbnail"].ToString(), "");

                dbParamList.Add("hasThumbnail", hasThumbnail);
                condionT.Add(tableKey + ".hasThumbnail=@hasThumbnail");
            }
            if (parms.ContainsKey("Uid") && parms["Uid"] != null)
            {
                int uid = StringHelper.Format<int>(parms["Uid"].ToString(), "");

                dbParamList.Add("Uid", uid);
                condionT.Add(tableKey + ".Uid=@Uid");
            }
            // Username is only filtered on when StringHelper.IsUserName accepts it; an unaccepted
            // value is ignored rather than rejected.
            if (parms.ContainsKey("Username") && parms["Username"] != null && StringHelper.IsUserName(parms["Username"].ToString()))
            {
                string username = StringHelper.Format<string>(parms["Username"].ToString(), "");
                dbParamList.Add("username", username);
                condionT.Add(tableKey + ".username=@userName");
            }
            // Three cases: a numeric "State" filters on that value; a non-numeric "State" such as
            // "abc" applies no state filter at all; no "State" key filters on state 1.
            if (parms.ContainsKey("State") && parms["State"] != null)
            {
                if (StringHelper.IsNum(parms["State"].ToString()))
                {
                    short state = StringHelper.Format<short>(parms["State"].ToString(), "");
                    dbParamList.Add("State", state);
                    condionT.Add(tableKey + ".state=@State");
                }
            }
            else
            {
                dbParamList.Add("State", 1);
                condionT.Add(tableKey + ".state=@State");
            }
            // Without "IsExpire" the list keeps only unexpired rows (0). Without "IsOnline" it
            // keeps only online rows (1).
            if (parms.ContainsKey("IsExpire") && parms["IsExpire"] != null)
            {
                byte isExpire = StringHelper.Format<byte>(parms["IsExpire"].ToString(), "");
                dbParamList.Add("IsExpire", isExpire);
                condionT.Add(tableKey + ".IsExpire=@IsExpire");
            }
            else
            {
                dbParamList.Add("IsExpire", 0);
                condionT.Add(tableKey + ".IsExpire=@IsExpire");
            }
            if (parms.ContainsKey("IsOnline") && parms["IsOnline"] != null)
            {
                byte isOnline = StringHelper.Format<byte>(parms["IsOnline"].ToString(), "");
                dbParamList.Add("IsOnline", isOnline);
                condionT.Add(tableKey + ".IsOnline=@IsOnline");
            }
            else//列表页只获取在线文档数据
            {
                dbParamList.Add("IsOnline", 1);
                condionT.Add(tableKey + ".IsOnline=@IsOnline");
            }
            string condition = null; ;
            // condionT always holds at least the IsExpire and IsOnline fragments, so condition is
            // never empty here.
            condition = string.Join(" and ", condionT);

            // A caller condition is appended after the built ones. For example, "news.title like
            // @Title" becomes "...news.IsOnline=@IsOnline and news.title like @Title". Its @
            // values come from sqlParamters, which is set on InfoData separately from dbParamList.
            if (string.IsNullOrEmpty(sqlCondition))//无条件sql语句
            {
                sqlCondition = condition;
            }
            else
            {
                if(!string.IsNullOrEmpty(condition)) 
                    sqlCondition = condition+" and "+sqlCondition;
            }

            // The table's existence is checked again just before InfoData is created; an unknown
            // table returns an empty list.
            if (!itbll.IsExists(tableKey))
                return new List<dynamic>();
            InfoData infoDataHelper = new InfoData(tableKey);
            infoDataHelper.SqlParameters = sqlParamters;

          
            IEnumerable<dynamic> list = null;
            // Rows from sub-columns are included only when "ShowSubColumnData" converts to 1.
            if (parms.ContainsKey("ShowSubColumnData") && parms["ShowSubColumnData"] != null && StringHelper.Format<byte>(parms["ShowSubColumnData"].ToString(), "") == 1)
            {
                infoDataHelper.IncludeSubColumnData = true;
            }

            // Only one tag source applies, in this precedence: "TagId", then "TagIds", then
            // "TagName". A TagId of 0 or less adds no tag filter.
            if (parms.ContainsKey("TagId") && parms["TagId"] != null)
            {
                int tagId = StringHelper.Format<int>(parms["TagId"].ToString(), "");
                if (tagId > 0)
                {
                    infoDataHelper.ArrTagId = new int[] { tagId };
                }
            }
            else if (parms.ContainsKey("TagIds") && parms["TagIds"] != null)
            {
                string tagIds = StringHelper.Unique<int>(parms["TagIds"].ToString(), ",", true);
                if (!string.IsNullOrEmpty(tagIds))
                {
                    // The de-duplicated comma list is split and parsed piece by piece; int.Parse
                    // throws on any piece that is not an integer.
                    infoDataHelper.ArrTagId = Array.ConvertAll<string, int>(tagIds.Split(','), s => int.Parse(s));
                }

            }
            else if (parms.ContainsKey("TagName") && parms["TagName"] != null)
            {
                // The tag name is resolved to an id through TagBLL for this table, and that id is
                // used as returned, without a positive check.
                string tagName = parms["TagName"].ToString();
                int tagId = new TagBLL(tableKey, dbContext).GetTagId(tagName);
                infoDataHelper.ArrTagId = new int[] { tagId };
            }

            if (parms.ContainsKey("SpecialId") && parms["SpecialId"] != null)
            {
                int specialId = StringHelper.Format<int>(parms["SpecialId"].ToString(), "");
                infoDataHelper.ArrSpecialId = new int[] { specialId };
            }
            // Passing a PageInfo switches to the paged GetList overload, so showNumber does not
            // apply on that branch.
            if (pageInfo == null)
                list = infoDataHelper.GetList(showNumber, columnIds, fields, sqlCondition, dbParamList, orderBy);
            else
                list = infoDataHelper.GetList(pageInfo, columnIds, fields, sqlCondition, dbParamList, orderBy);
            return list;
        }
        #endregion


        #endregion

        #region 获取下一条记录

        /// <summary>
        /// Returns the approved (state 1), online, unexpired row whose id comes next below infoId,
        /// with "_InfoDataUrl" added. It returns null for an empty or unknown table, an infoId of 0
        /// or less, or when no such row exists.
        /// </summary>
        public static dynamic InfoDataNext(this HtmlHelper htmlHelper, string infoTable, int infoId, string condition = "", dynamic sqlParamters = null, string orderBy = null, DataBaseContext dbContext = null)
        {
            if (string.IsNullOrEmpty(infoTable))
                return null;
            if (dbContext == null)
                dbContext = DbHelper.DbContext();

            InfoTableBLL tableBLL = new InfoTableBLL(dbContext);
            if (!tableBLL.IsExists(infoTable))
                return null;
            if (infoId <= 0)
                return null;
            // The caller condition gets an "and " prefix without a leading space, because the base
            // condition below ends with a space. InfoDataPrevious places the space the other way
            // round, so keep each pair matched when editing.
            if (!string.IsNullOrEmpty(condition))
                condition = "and " + condition;
            else
                condition = "";
            // With no orderBy, the bound "[id]<infoId" is added unless the caller's condition
            // already contains '<' or '>'; the caller is then expected to bound the id itself. For
            // infoId 50 and no condition, the query is "... and [id]<50" ordered "id desc", which
            // picks the largest id below 50. A supplied orderBy skips the bound entirely.
            if (string.IsNullOrEmpty(orderBy))
            {
                if (!condition.Contains('>') && !condition.Contains('<'))
                {
                    condition = condition + string.Format(" and [id]<{0}", infoId);
                }
                orderBy = "id desc";
            }
            // Parameters are attached to the context before QueryFirst so that @names in the
            // caller's condition can bind.
            dbContext.SetDbParamter(sqlParamters);

            // Only the id is fetched. No row gives 0 through the null-conditional and ??
            // operators, which leads to the null return.
            int tid = QueryToDynamic.QueryFirst(dbContext, infoTable, "id", "[state]=1 and [isOnline]=1 and [IsExpire]=0 " + condition, orderBy)?.Id ?? 0;
            
          
            if (tid > 0)
            {
                // The found id is reloaded through InfoData with "*" to get the detail field set.
                // The link is only added when the row does not already carry "_InfoDataUrl".
                dynamic nextData = InfoData(htmlHelper, infoTable, tid, "*");
                IDictionary<string, object> nextInfo = nextData;
                if (!nextInfo.ContainsKey("_InfoDataUrl"))
                {
                    nextInfo.Add("_InfoDataUrl", GetInfoDataUrl(dbContext, 0, infoTable, tid));
                }
                return nextData;
            }


            return null;
        }

        /// <summary>
        /// Resolves the column's table and forwards its own context. A column without a table gives
        /// an empty name, which the table overload answers with null.
        /// </summary>
        public static dynamic InfoDataNext(this HtmlHelper htmlHelper,int columnId,int infoId, string condition = "", dynamic sqlParamters = null,string orderBy=null)
        {
            DataBaseContext dbContext = DbHelper.DbContext();

            ColumnBLL columnBLL = new ColumnBLL(dbContext);
            string infoTable = columnBLL.GetInfoTable(columnId);


            return InfoDataNext(htmlHelper, infoTable, infoId, condition, sqlParamters, orderBy, dbContext);
        }

        #endregion

        #region 获取之前一条记录

        /// <summary>
        /// Mirror of InfoDataNext. With no orderBy it adds "[id]&gt;infoId" and orders "id asc", so
        /// for infoId 50 it returns the smallest approved, online, unexpired id above 50.
        /// </summary>
        public static dynamic InfoDataPrevious(this HtmlHelper htmlHelper, string infoTable, int infoId, string condition = "", dynamic sqlParamters = null, string orderBy = null, DataBaseContext dbContext = null)
        {
            if (string.IsNullOrEmpty(infoTable))
                return null;
            if (dbContext == null)
                dbContext = DbHelper.DbContext();

            InfoTableBLL tableBLL = new InfoTableBLL(dbContext);
            if (!tableBLL.IsExists(infoTable))
                return null;
            if (infoId <= 0)
                return null;
            // Here the space sits in the prefix, because the base condition below has no trailing
            // space.
            if (!string.IsNullOrEmpty(condition))
                condition = " and " + condition;
            else
                condition = "";
            if (string.IsNullOrEmpty(orderBy))
            {
                if (!condition.Contains('>') && !condition.Contains('<'))
                {
                    condition = condition + string.Format(" and [id]>{0}", infoId);
                }
                orderBy = "id asc";
            }
            // Binds the caller's parameters on the context before the lookup query runs.
            dbContext.SetDbParamter(sqlParamters);
          
            int tid = QueryToDynamic.QueryFirst(dbContext, infoTable, "id", "[state]=1 and [isOnline]=1 and [IsExpire]=0" + condition, orderBy)?.Id ?? 0;
           
            if (tid > 0)
            {
                // Reloads the neighbouring row in full and adds its link under "_InfoDataUrl"
                // unless the key already exists.
                dynamic previousData = InfoData(htmlHelper, infoTable, tid,"*");
                IDictionary<string, object> previousInfo = previousData;
                if(!previousInfo.ContainsKey("_InfoDataUrl"))
                {
                    previousInfo.Add("_InfoDataUrl", GetInfoDataUrl(dbContext, 0, infoTable, tid));
                }
                return previousData;
            }


            return null;
        }

        /// <summary>
        /// Column overload; resolves the table and passes on the context it opened.
        /// </summary>
        public static dynamic InfoDataPrevious(this HtmlHelper htmlHelper, int columnId, int infoId, string condition = "", dynamic sqlParamters = null,string orderBy = null)
        {
            DataBaseContext dbContext = DbHelper.DbContext();

            ColumnBLL columnBLL = new ColumnBLL(dbContext);
            string infoTable = columnBLL.GetInfoTable(columnId);


            return InfoDataPrevious(htmlHelper, infoTable, infoId, condition, sqlParamters, orderBy, dbContext);
        }

        #endregion

        #region 从数据表缓存中读取单条记录

        /// <summary>
        /// Returns the first cached row with that Id, or null if there is none. No State filter is
        /// applied here.
        /// </summary>
        public static dynamic InfoCacheData(this HtmlHelper htmlHelper, string infoTable, int infoId)
        {
            if (string.IsNullOrEmpty(infoTable) || infoId <= 0)
                return null;
            DataBaseContext dbContext = DbHelper.DbContext();
            // Reads the cached rows of the whole table and scans them for the first one with a
            // matching Id.
            return QueryToDynamic.CacheQuery(dbContext, infoTable, null).Where(c => c.Id == infoId).FirstOrDefault();
        }
        #endregion


        #region 获取单条记录

        #region  InfoData 获取资讯数据

        /// <summary>
        /// 获取资讯数据
        /// </summary>
        /// <param name="htmlHelper"></param>
        /// <param name="infoTable">表名</param>
        /// <param name="infoId">ID</param>
        /// <param name="fields">字段(字段只关系到当前表自身，关联表这里不起作用),用*表示全部字段,不能为null</param>
        /// <returns></returns>
        public static dynamic InfoData(this HtmlHelper htmlHelper, string infoTable, int infoId, string fields = "*", DataBaseContext dbContext =null)
        {
            //常规方法获取单个数据
            if (dbContext == null)
                dbContext = DbHelper.DbContext();
            // InfoDataBLL is bound to this table and context, and the record is read through
            // GetData with the chosen fields.
            InfoDataBLL infoDataBLL = new InfoDataBLL(infoTable, dbContext);
            dynamic infoData = null;
            // "*" is replaced by the detail-view field set for this table (GetDetailItemFields),
            // which is wider in purpose than the list-field set used by InfoDataList.
            if (fields == "*")
            {
                FieldBLL fieldBLL = new FieldBLL(dbContext);
                var fieldList = fieldBLL.GetList();
                fields = FieldHelper.GetDetailItemFields(fieldList, TableTypeEnum.InfoKind, infoTable);//barr预定义好的字段
            }

            infoData = infoDataBLL.GetData(infoId, fields);

            return infoData;



        }
        #endregion

        #region
        /// <summary>
        /// Returns null when the column has no info table; otherwise it loads the record with the
        /// same context.
        /// </summary>
        public static dynamic InfoData(this HtmlHelper htmlHelper, int columnId, int infoId, string fields = "*")
        {

            DataBaseContext dbContext = DbHelper.DbContext();
            ColumnBLL cbll = new ColumnBLL(dbContext);
            string infoTable= cbll.GetInfoTable(columnId);
            if (string.IsNullOrEmpty(infoTable))
                return null;
            return InfoData(htmlHelper, infoTable, infoId, fields, dbContext);


        }
        #endregion

        #region 获取详细数据(当前页的数据)

        /// <summary>
        /// Returns whatever the controller put in ViewBag.InfoData for the current page; ViewBag
        /// yields null when it was never set.
        /// </summary>
        public static dynamic InfoData(this HtmlHelper htmlHelper)
        {
            return htmlHelper.ViewContext.ViewBag.InfoData;
        }

        /// <summary>
        /// Forwards to InfoData with fields "*".
        /// </summary>
        [Obsolete("4.0.0.1版本取消，推荐用InfoData(this HtmlHelper htmlHelper, string infoTable, int infoId)")]
        public static dynamic InfoDataDetail(this HtmlHelper htmlHelper, string infoTable, int infoId)
        {
            return InfoData(htmlHelper, infoTable, infoId);
        }
        /// <summary>
        /// Forwards to the column-based InfoData with fields "*".
        /// </summary>
        [Obsolete("4.0.0.1版本取消，推荐用InfoData(this HtmlHelper htmlHelper,int columnId, int infoId)")]
        public static dynamic InfoDataDetail(this HtmlHelper htmlHelper, int columnId, int infoId)
        {
            return InfoData(htmlHelper, columnId, infoId);
        }
        #endregion




        #endregion


        /// <summary>
        /// Forwards to InfoDataNext without an orderBy, so the default id bound and "id desc"
        /// ordering apply.
        /// </summary>
        [Obsolete("已过期方法，推荐用InfoDataNext")]
        public static dynamic InfoDataDetailNext(this HtmlHelper htmlHelper, string infoTable, int infoId, string order = "id desc", string condition = "", dynamic sqlParamters = null)
        {
            return InfoDataNext(htmlHelper, infoTable, infoId, condition, sqlParamters);
        }

        [Obsolete("已过期方法，推荐用InfoDataNext")]
        public static dynamic InfoDataDetailNext(this HtmlHelper htmlHelper, int columnId, int infoId, string order = "id desc", string condition = "", dynamic sqlParamters = null)
        {
            return InfoDataNext(htmlHelper, columnId, infoId, condition, sqlParamters);
        }

        /// <summary>
        /// Forwards to InfoDataPrevious without an orderBy, so the default id bound and "id asc"
        /// ordering apply.
        /// </summary>
        [Obsolete("已过期方法，推荐用InfoDataPrevious")]
        public static dynamic InfoDataDetailPrevious(this HtmlHelper htmlHelper, string infoTable, int infoId, string order = "id asc", string condition = "", dynamic sqlParamters = null)
        {
            return InfoDataPrevious(htmlHelper, infoTable, infoId, condition, sqlParamters);
        }

        [Obsolete("已过期方法，推荐用InfoDataPrevious")]
        public static dynamic InfoDataDetailPrevious(this HtmlHelper htmlHelper, int columnId, int infoId, string order = "id asc", string condition = "", dynamic sqlParamters = null)
        {
            return InfoDataPrevious(htmlHelper, columnId, infoId, condition, sqlParamters);
        }

 

    }
    #endregion
}
