/*
 * Provides HtmlHelper extension methods that views use to read content records and build their
 * URLs. The column-based overloads resolve a column Id to its content table through ColumnBLL and
 * then hand off to the table-based overloads. Every URL built here comes from the private
 * GetInfoDataUrl, which reads the table's URL symbol and site before calling WebUrlBuildBLL.
 * InfoDataList turns a dictionary, JSON string or object of options into a parameterized where
 * clause with default filters for state, expiry and online status. The next and previous lookups
 * find a neighbouring Id with one query, load the full record through InfoData and attach its URL
 * under the _InfoDataUrl key. CurrentInfoTable, CurrentInfoId and the parameterless InfoData only
 * read ViewBag, so the controller must fill InfoTable, InfoId and InfoData before the view calls
 * them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using ValsaLia.Utils;
using ValsaLia.Common;
using System.Dynamic;
using ValsaLia.BLL;
using ValsaLia.Utils.ORM;

namespace System.Web.Mvc.Html
{
    /// <summary>
    /// 页面输出内容数据库访问
    /// </summary>
    public static class HtmlHelperInfoDataMethod
    {
        #region 获取当前栏目对应的内容表

        /// <summary>
        /// 获取当前栏目对应的内容表
        /// 请先使用SetDbContext设置栏目
        /// </summary>
        /// <returns></returns>
        public static string CurrentInfoTable(this HtmlHelper htmlHelper)
        {
            // Stays null when the controller never put InfoTable into ViewBag, so callers must
            // handle a null table name.
            string table = null;
            // ViewBag is dynamic, and a member that was never set reads as null instead of
            // throwing, so this check is enough to detect an unset value.
            if (htmlHelper.ViewContext.ViewBag.InfoTable != null)
            {
                table = htmlHelper.ViewContext.ViewBag.InfoTable;
            }
            return table;
        }
        #endregion

        #region 获取当前栏目ID
        /// <summary>
        /// 获取当前栏目ID
        /// 请先使用SetDbContext设置栏目
        /// </summary>
        /// <returns></returns>
        public static int CurrentInfoId(this HtmlHelper htmlHelper)
        {
            // Zero is the "no current content" value, and the Id-based helpers below treat it as a
            // reason to return null.
            int columnId = 0;
            if (htmlHelper.ViewContext.ViewBag.InfoId != null)
            {
                // The dynamic value is converted to int at run time, so ViewBag.InfoId must hold
                // an integer; a value of another type fails at this assignment.
                columnId = htmlHelper.ViewContext.ViewBag.InfoId;
            }
            return columnId;
        }
        #endregion

        #region 获取内容的URL计算方法(private)

        /// <summary>
        /// 获取内容对应URL
        /// </summary>
        /// <param name="dbContext">数据库访问上下文</param>
        /// <param name="siteId">内容模块对应网站Id，如果为0则自动获取</param>
        /// <param name="intoTable"> 内容表名</param>
        /// <param name="infoId">内容Id</param>
        /// <param name="includeDomain">是否包含域名</param>
        /// <returns>对应的本栏目URL</returns>
        private static string GetInfoDataUrl(DataBaseContext dbContext, int siteId, string intoTable, int infoId, bool includeDomain = false)
        {
            // With no table name there is nothing to look up, so no URL is built.
            if (string.IsNullOrEmpty(intoTable))
            {
                return null;
            }
            // An Id of 0 means no record, and the callers rely on null here to mean "no URL".
            if (infoId == 0)
            {
                return null;
            }
            //内容表访问
            var dc = new InfoTableBLL(dbContext).GetData(intoTable);
            // The table name is not registered as a content table, so no URL can be formed.
            if (dc == null)
            {
                return null;
            }
            //判定内容表的网站
            if (siteId == 0)
            {
                siteId = dc.SiteId;
            }
            string typeSymbol = dc.UrlSymbol;
            // includeDomain decides whether the result carries the site domain or is a relative
            // path; the table name, symbol, site and Id are all passed on for the pattern.
            return WebUrlBuildBLL.GetInfoUrl(dbContext, intoTable, typeSymbol, siteId, infoId, includeDomain);
        }

        #endregion

        #region 使用内容表名称获取内容访问的URL
        /// <summary>
        /// 使用内容表名称获取内容访问的URL
        /// 使用{webpath}代表网站根目录
        /// 使用{domain}代表网站域名
        /// 示例：{domain}/a/web/t1-a1-{id}.html
        /// </summary>
        /// <param name="htmlHelper"></param>
        /// <param name="intoTable">内容表名</param>
        /// <param name="infoId">内容Id</param>
        /// <param name="includeDomain">是否包含域名</param>
        /// <returns>如果没有返回null</returns>
        public static string InfoDataUrl(this HtmlHelper htmlHelper, string intoTable, int infoId, bool includeDomain = false)
        {
            // Each call opens the default database context rather than reusing one from the view.
            var dbContext = DbHelper.DbContext();
            return GetInfoDataUrl(dbContext, 0, intoTable, infoId, includeDomain);
        }
        /// <summary>
        /// 内容显示是否使用真实路径
        /// </summary>
        /// <param name="htmlHelper"></param>
        /// <param name="itemData">内容数据</param>
        /// <param name="showRealUrl">显示真实地址</param>
        /// <param name="includeDomain">是否包含域名</param>
        /// <returns></returns>
        public static string InfoDataUrl(this HtmlHelper htmlHelper, dynamic itemData, bool showRealUrl, bool includeDomain = false)
        {
            // itemData must be dictionary-backed (for example an ExpandoObject row) and contain
            // ColumnId and Id entries; a missing key throws KeyNotFoundException.
            var info = (IDictionary<string, dynamic>)itemData;
            // Both entries are converted to int at run time, so they must hold integer values.
            int columnId = info["ColumnId"];
            int infoId = info["Id"];
            // Delegates to the column overload, which finds the content table from the column
            // before building the URL.
            return InfoDataUrl(htmlHelper, columnId, infoId, includeDomain);
        }
        #endregion

        #region 使用栏目ID及内容Id获取相应的URL地址
        /// <summary>
        /// 使用栏目ID及内容Id获取相应的URL地址
        /// 示例：{domain}/a/web/t1-a1-{webpath}
        /// </summary>
        /// <param name="columnId">栏目ID</param>
        /// <param name="infoId">内容Id</param>
        /// <param name="includeDomain">是否包含域名</param>
        /// <returns>无对应内容则返回null</returns>
        public static string InfoDataUrl(this HtmlHelper htmlHelper, int columnId, int infoId, bool includeDomain = false)
        {
            // A zero column or content Id cannot name a record, so null is returned before any
            // database work.
            if (columnId == 0 || infoId == 0)
            {
                return null;
            }
            var dbContext = DbHelper.DbContext();
            ColumnBLL columnBLL = new ColumnBLL(dbContext);
            // Loads the whole column list and filters it in memory, returning null below when no
            // column has this Id.
            var col = columnBLL.GetList().Where(c => c.Id == columnId).FirstOrDefault();
            if (col == null)
            {
                return null;//栏目无对应的内容模型
            }
            var siteId = col.SiteId;

            // A column with no content model attached gives an empty table name, which also ends
            // in null.
            string intoTable = columnBLL.GetInfoTable(columnId);
            if (string.IsNullOrEmpty(intoTable))
            {
                return null;
            }
            // Site 0 is passed, so the site comes from the content table's registration rather
            // than from the column.
            return GetInfoDataUrl(dbContext, 0, intoTable, infoId, includeDomain);
        }

        /// <summary>
        /// 使用栏目ID及内容Id获取相应的相对URL地址
        /// 资讯如果存在对应在，返回带有栏目ID的URL，如：/a/web/t1-a1-2.html/?columnId=3
        /// 或者：{webpath}/a/web/t1-a1-2.html/?columnId=3
        /// </summary>
        /// <param name="columnId"></param>
        /// <param name="infoId"></param>
        /// <returns></returns>
        public static string InfoDataSharedUrl(this HtmlHelper htmlHelper, int columnId, int infoId)
        {
            // Same guard as InfoDataUrl: a zero Id on either side gives null.
            if (columnId == 0 || infoId == 0)
            {
                return null;
            }
            var dbContext = DbHelper.DbContext();
            ColumnBLL columnBLL = new ColumnBLL(dbContext);
            // Looks the column up in memory; its SiteId is then passed on explicitly instead of
            // using the table's default site.
            var col = columnBLL.GetList().Where(c => c.Id == columnId).FirstOrDefault();
            if (col == null)
            {
                return null;//栏目无对应的内容模型
            }
            int siteId = col.SiteId;

            // The content table is resolved from the column, just as in InfoDataUrl.
            string intoTable = columnBLL.GetInfoTable(columnId);
            if (string.IsNullOrEmpty(intoTable))
            {
                return null;
            }
            // Builds a relative URL and appends the column as a query value; for column 3 and a
            // path of /a/web/t1-a1-2.html the result is /a/web/t1-a1-2.html?columnId=3.
            return GetInfoDataUrl(dbContext, siteId, intoTable, infoId, false) + "?columnId=" + columnId;
        }
        #endregion

        #region 根据条件，获取缓存中的内容列表数据，支持分页

        /// <summary>
        /// 根据条件，获取缓存中的内容列表数据，支持分页
        /// 如果指定的对象不存在缓存则会抛出异常
        /// </summary>
        /// <param name="htmlHelper"></param>
        /// <param name="table">指定数据对象名称,可以是视图或者数据表</param>
        /// <param name="condition">条件</param>
        /// <param name="orderAsc">顺序排序条件,可以传入null</param>
        /// <param name="orderByDesc">倒序排序条件，可以传入null</param>
        /// <param name="pageInfo">输出分页信息</param>
        /// <returns></returns>
        public static IEnumerable<dynamic> InfoDataCacheList(this HtmlHelper htmlHelper, string table, Func<dynamic, bool> condition, Func<dynamic, string> orderAsc, Func<dynamic, string> orderByDesc, PageInfo pageInfo)
        {
            // Uses the default context only to reach the cache; no SQL filter is sent for this
            // list.
            var dbContext = DbHelper.DbContext();
            // Rows come from the in-memory cache of the named table or view; an object with no
            // cache makes CacheQuery throw.
            IEnumerable<dynamic> list = QueryToDynamic.CacheQuery(dbContext, table);
            // Each sort is applied only when its key selector is given; both may be null for cache
            // order.
            if (orderAsc != null)
            {
                list = list.OrderBy(orderAsc);
            }
            if (orderByDesc != null)
            {
                list = list.OrderByDescending(orderByDesc);
            }
            // The caller's predicate runs over the dynamic rows, so it must only read members
            // those rows have.
            if (condition != null)
            {
                list = list.Where(condition);
            }
            // Rows whose State is not 1 are always dropped, whatever the caller's condition
            // allows.
            list = list.Where(c => c.State == 1);
            // Split cuts out the page described by pageInfo.
            return IEnumerableHelper.Split(list, pageInfo);
        }
        #endregion

        #region 根据格式化的条件字符串，查询对应的内容集合(DbKeyValueList)
        /// <summary>
        /// 根据格式化的条件字符串，查询对应的列表内容集合(DbKeyValueList)
        /// 条件主要包含在json内，如
        /// string json = "{'ColumnIds':'83,82','OrderBy':'sortrank desc','ShowNumber':9,'HasThumbnail':1,'IsGood':0,'TagName':'网站','ShowSubColumnData':1}";
        /// 
        /// Table：读取的内容(可选，如果没有指定栏目ID则必须)
        /// ColumnId：读取的栏目(可选，如果没有指定内容表则必须)
        /// ColumnIds：读取的栏目，多个以逗号间隔(可选)
        /// OrderBy:排序说明(可选默认按id倒序)
        /// ShowNumber：显示内容数量(可选默认20)
        /// ShowSubColumnData:(可选，如果有设置该值且等于1，则显示子栏目的数据)
        /// TagName：指定TAG名称，未指定TagId及TagIds时使用(可选)
        /// TagId:指定TAG的Id，通常用于内容标签列表(可选),与TagIds同时使用仅获取TagId数据
        /// TagIds:指定TAG的Id集合，以逗号分割(可选)
        /// SpecialId:专题Id(可选)
        /// Uid:发布用户Id(可选)
        /// Username:发布用户名称(可选)
        /// State:信息状态(可选,未指定则选已审核的)
        /// IsOnline:上线状态(可选,未指定则选上线的)
        /// IsExpire：是否为过期数据(可选,默认选未过期)
        /// IsGood:是否为推荐(可选)
        /// IsHot:是否为热点(可选)
        ///  IsTop:是否为置顶(可选)
        /// HasThumbnail:是否含有缩略图(可选)
        /// ShowSubColumnData:是否显示子类栏目数据(可选)
        /// Fields:获取的字段字符串(可选)
        /// </summary>
        /// <param name="objParams">格式化的条件字符串、参数字典或对象</param> 
        ///<param name="sqlCondition">sql语句条件，可为空</param>
        ///<param name="sqlParamters">sql语句条件参数，可为空</param>
        /// <param name="pageInfo">分页数据,如果传入空则按ShowNumber值获取数量</param>
        /// <returns>输出格式为：DynamicEntity[]</returns>
        public static IEnumerable<dynamic> InfoDataList(this HtmlHelper htmlHelper, dynamic objParams, string sqlCondition = null, dynamic sqlParamters = null, PageInfo pageInfo = null)
        {
            // Normalized form of the options, whichever of the three input shapes was passed.
            IDictionary<string, object> dic = null;
            // A Dictionary<string, object> is used as it is; any other value is first turned into
            // JSON text and then deserialized into a dictionary.
            if (objParams.GetType() == typeof(IDictionary<string, object>) || objParams.GetType() == typeof(Dictionary<string, object>))
            {
                dic = (IDictionary<string, object>)objParams;
            }
            else
            {
                string jsonParams = null;
                // A string argument is taken to already be JSON, such as the example in the
                // summary.
                if (objParams.GetType() == typeof(string))
                {
                    jsonParams = objParams.ToString();
                }
                else
                {
                    // Any other object, such as an anonymous type, goes through
                    // JsonHelper.JsonParse to get JSON text.
                    jsonParams = JsonHelper.JsonParse<dynamic>(objParams);
                }
                // After this step every option is read by key from dic, so keys must match the
                // documented names exactly.
                dic = JsonHelper.DeserializeObject<IDictionary<string, object>>(jsonParams);
            }

            //判定模块
            string table = null;
            // An explicit Table option wins; the column lookup below only fills the table when
            // none was given.
            if (dic.ContainsKey("Table") && dic["Table"] != null)
            {
                table = dic["Table"].ToString();
            }
            int columnId = 0;
            var dbContext = DbHelper.DbContext();
            // ColumnId is used only when its text passes IsInt; otherwise columnId stays 0.
            if (dic.ContainsKey("ColumnId") && dic["ColumnId"] != null && dic["ColumnId"].ToString().IsInt())
            {
                columnId = int.Parse(dic["ColumnId"].ToString());
                if (string.IsNullOrEmpty(table))
                {
                    // Resolves the content table from the column, for example a column bound to an
                    // article model.
                    ColumnBLL columnBLL = new ColumnBLL(dbContext);
                    table = columnBLL.GetInfoTable(columnId);
                }
            }
            int tableId = 0;

            //判定数据表

            if (!table.IsStr())
            {
                return new List<dynamic>();
            }

            // A table name that is not registered as a content table gives Id 0 and an empty
            // result.
            tableId = new InfoTableBLL(dbContext).GetTableId(table);
            if (tableId == 0)
            {
                return new List<dynamic>();
            }

            string columnIds = null;
            if (dic.ContainsKey("ColumnIds") && dic["ColumnIds"] != null)
            {
                columnIds = dic["ColumnIds"].ToString();
            }
            // Without ColumnIds the single ColumnId is used; when neither is set this becomes the
            // text "0".
            if (columnIds == null)
            {
                columnIds = columnId + "";
            }

            // Defaults to 20 rows, and a ShowNumber whose text fails IsInt keeps that default.
            int showNumber = 20;
            if (dic.ContainsKey("ShowNumber") && dic["ShowNumber"] != null && dic["ShowNumber"].ToString().IsInt())
            {
                showNumber = int.Parse(dic["ShowNumber"].ToString());
            }

            // Default ordering is newest first on the table's id; for table "article" this is
            // "article.id desc".
            string orderBy = table + ".id desc";
            if (dic.ContainsKey("OrderBy") && dic["OrderBy"] != null)
            {
                orderBy = dic["OrderBy"].ToString();
            }

            // "*" is not sent as-is: below it is replaced by the list field set configured for
            // this table.
            string fields = "*";
            if (dic.ContainsKey("Fields") && dic["Fields"] != null)
            {
                fields = dic["Fields"].ToString();
            }

            //获取字段
            if (fields == "*")
            {
                IEnumerable<FieldModel> fieldSet = new FieldBLL(dbContext).GetList();
                // Uses the list-item field set, which can differ from the detail set that InfoData
                // uses for a single record.
                fields = FieldHelper.GetListItemFields(fieldSet, TableTypeEnum.InfoData, table);
            }

            // Each option below adds one clause in the form table.column=@name together with the
            // matching value in dkv, so the clause and the parameter name must agree.
            List<string> sqlArrayCondition = new List<string>();

            DbKeyValueList dkv = new DbKeyValueList();


            if (dic.ContainsKey("IsGood") && dic["IsGood"] != null)
            {
                // Text is converted with StringHelper.Format to a byte, so a flag such as "1"
                // becomes 1.
                byte isGood = StringHelper.Format<byte>(dic["IsGood"].ToString());
                dkv.Add("isGood", isGood);
                sqlArrayCondition.Add(table + ".isGood=@isGood");
            }

            if (dic.ContainsKey("IsHot") && dic["IsHot"] != null)
            {
                byte isHot = StringHelper.Format<byte>(dic["IsHot"].ToString());
                // IsHot, IsTop and HasThumbnail follow the same pattern as IsGood: present means
                // filter on the given byte value, absent means no filter.
                dkv.Add("IsHot", isHot);
                sqlArrayCondition.Add(table + ".IsHot=@IsHot");
            }
            if (dic.ContainsKey("IsTop") && dic["IsTop"] != null)
            {
                byte isTop = StringHelper.Format<byte>(dic["IsTop"].ToString());
                dkv.Add("IsTop", isTop);
                sqlArrayCondition.Add(table + ".IsTop=@IsTop");
            }
            if (dic.ContainsKey("HasThumbnail") && dic["HasThumbnail"] != null)
            {
                byte hasThumbnail = StringHelper.Format<byte>(dic["HasThumbnail"].ToString());
                dkv.Add("hasThumbnail", hasThumbnail);
                sqlArrayCondition.Add(table + ".hasThumbnail=@hasThumbnail");
            }

            if (dic.ContainsKey("Uid") && dic["Uid"] != null)
            {
                // Uid is converted to int before it is bound as a parameter.
                int uid = StringHelper.Format<int>(dic["Uid"].ToString());
                dkv.Add("Uid", uid);
                sqlArrayCondition.Add(table + ".Uid=@Uid");
            }
            // The Username filter is added only when the value passes IsUserName; any other value
            // is ignored without adding a clause.
            if (dic.ContainsKey("Username") && dic["Username"] != null && dic["Username"].ToString().IsUserName())
            {
                string userName = StringHelper.Format<string>(dic["Username"].ToString());
                dkv.Add("username", userName);
                sqlArrayCondition.Add(table + ".username=@userName");
            }

            // Three cases: State absent gives state=1; State numeric filters on that value; State
            // present but not numeric adds no state clause, so every state is returned.
            if (dic.ContainsKey("State") && dic["State"] != null)
            {
                if (dic["State"].ToString().IsNum())
                {
                    Int16 state = StringHelper.Format<Int16>(dic["State"].ToString());
                    dkv.Add("State", state);
                    sqlArrayCondition.Add(table + ".state=@State");
                }
            }
            else
            {
                // The default limits the list to state 1, matching the filter used by
                // InfoDataCacheList and the next/previous lookups.
                dkv.Add("State", 1);
                sqlArrayCondition.Add(table + ".state=@State");
            }

            // When IsExpire is absent, only unexpired rows (IsExpire=0) are returned.
            if (dic.ContainsKey("IsExpire") && dic["IsExpire"] != null)
            {
                byte isexpire = StringHelper.Format<byte>(dic["IsExpire"].ToString());
                dkv.Add("IsExpire", isexpire);
                sqlArrayCondition.Add(table + ".IsExpire=@IsExpire");
            }
            else
            {
                dkv.Add("IsExpire", 0);
                sqlArrayCondition.Add(table + ".IsExpire=@IsExpire");
            }

            // When IsOnline is absent, only online rows (IsOnline=1) are returned.
            if (dic.ContainsKey("IsOnline") && dic["IsOnline"] != null)
            {
                byte isOnline = StringHelper.Format<byte>(dic["IsOnline"].ToString());
                dkv.Add("IsOnline", isOnline);
                sqlArrayCondition.Add(table + ".IsOnline=@IsOnline");
            }
            else
            {
                dkv.Add("IsOnline", 1);
                sqlArrayCondition.Add(table + ".IsOnline=@IsOnline");
            }
            //增加条件
            string condition = string.Join(" and ", sqlArrayCondition);
            if (string.IsNullOrEmpty(sqlCondition))
            {
                sqlCondition = condition;
            }
            else if (!string.IsNullOrEmpty(condition))
            {
                // The caller's sqlCondition is placed after the built filters and joined with
                // "and", so it can only narrow the result.
                sqlCondition = condition + " and " + sqlCondition;
            }
            InfoTableBLL tableBLL = new InfoTableBLL(dbContext);

            // Checks again that the table exists before a data object is created for it.
            if (!tableBLL.IsExists(table))
            {
                return new List<dynamic>();
            }

            InfoData dataBLL = new InfoData(table);
            // Parameters for names used in the caller's sqlCondition travel separately from dkv,
            // which holds the values for the built clauses.
            dataBLL.SqlParameters = sqlParamters;

            IEnumerable<dynamic> infoList = null;

            //是否包含子栏目的数据

            if (dic.ContainsKey("ShowSubColumnData") && dic["ShowSubColumnData"] != null)
            {
                // Only the value 1 includes sub-column data; any other value leaves the data
                // object's default in place.
                byte showSubcol = StringHelper.Format<byte>(dic["ShowSubColumnData"].ToString());
                if (showSubcol == 1)
                {
                    dataBLL.IncludeSubColumnData = true;
                }

            }

            // Tag options are exclusive, in this order: TagId, then TagIds, then TagName. A TagId
            // of 0 or less sets no tag filter and stops TagIds and TagName from being read.
            if (dic.ContainsKey("TagId") && dic["TagId"] != null)
            {
                int tagId = StringHelper.Format<int>(dic["TagId"].ToString());
                if (tagId > 0)
                {
                    dataBLL.ArrTagId = new int[] { tagId };
                }
            }
            else if (dic.ContainsKey("TagIds") && dic["TagIds"] != null)
            {
                // The result is split on commas and each part parsed with int.Parse, so it must be
                // a comma-separated list of integers, for example "3,5".
                string tagIds = StringHelper.Unique<int>(dic["TagIds"].ToString());
                if (!string.IsNullOrEmpty(tagIds))
                {
                    dataBLL.ArrTagId = Array.ConvertAll<string, int>(tagIds.Split(','), s => { return int.Parse(s); });
                }
            }
            else if (dic.ContainsKey("TagName") && dic["TagName"] != null)
            {
                string tagName = dic["TagName"].ToString();
                // The tag name is resolved to an Id within this table through TagBLL.
                TagBLL tagBll = new TagBLL(table, dbContext);
                var tagId = tagBll.GetTagId(tagName);
                dataBLL.ArrTagId = new int[] { tagId };
            }

            if (dic.ContainsKey("SpecialId") && dic["SpecialId"] != null)
            {
                // A single special-topic Id is used; the value is converted with
                // StringHelper.Format like the other options.
                int specialid = StringHelper.Format<int>(dic["SpecialId"].ToString());
                dataBLL.ArrSpecialId = new int[] { specialid };
            }

            // Without pageInfo the first showNumber rows are fetched; with pageInfo that object
            // drives paging and ShowNumber is not passed on.
            if (pageInfo == null)
            {
                infoList = dataBLL.GetList(showNumber, columnIds, fields, sqlCondition, dkv, orderBy);
            }
            else
            {
                infoList = dataBLL.GetList(pageInfo, columnIds, fields, sqlCondition, dkv, orderBy);
            }
            return infoList;
        }

        #endregion

        #region 获取同类型的下一个内容数据 InfoDataNext

        /// <summary>
        /// 获取下一个内容数据
        /// </summary>
        /// <param name="htmlHelper"></param>
        /// <param name="infoTable">所在表名称</param>
        /// <param name="infoId">当前内容ID</param>
        /// <param name="condition">附加条件，不需要以and开始，如uid>1
        /// 为空则自动按内容ID倒序取数据
        /// </param>
        /// <param name="sqlParamters">条件参数，为匿名类，如new {uid=1}</param>
        /// <param name="orderBy">自行定义排序方式，格式如:"id desc" ，如果不写则默认按照内容ID倒序排序</param>
        /// <param name="dbContext">使用已有数据库访问上下文，为空则自动连接默认数据库访问</param>
        /// <returns></returns>
        public static dynamic InfoDataNext(this HtmlHelper htmlHelper, string infoTable, int infoId, string condition = "", dynamic sqlParamters = null, string orderBy = null, DataBaseContext dbContext = null)
        {
            // The table name is checked first so that no context is opened for an empty name.
            if (string.IsNullOrEmpty(infoTable))
            {
                return null;
            }
            // A context passed in by the column overload is reused; otherwise the default one is
            // opened.
            if (dbContext == null)
            {
                dbContext = DbHelper.DbContext();
            }
            InfoTableBLL infoTableBLL = new InfoTableBLL(dbContext);
            // The table must be registered as a content table, or null is returned.
            if (!infoTableBLL.IsExists(infoTable))
            {
                return null;
            }
            // Ids of zero or less cannot have a neighbour.
            if (infoId <= 0)
            {
                return null;
            }
            // A caller-supplied condition replaces the id comparison, so the caller must express
            // the "next" relation itself, for example "id<57 and uid=@uid".
            if (!string.IsNullOrEmpty(condition))
            {
                condition = "and " + condition;
            }
            else
            {
                // By default the next record is the one with the largest Id below the current one:
                // for infoId 57 this adds " and [id]<57", and with the default "id desc" order the
                // first row is, for example, 56.
                condition = string.Format(" and [id]<{0}", infoId);
            }
            if (string.IsNullOrEmpty(orderBy))
            {
                orderBy = "id desc";
            }

            // The parameters are set on the context before the query so that @names in the
            // caller's condition can be bound.
            dbContext.SetDbParamter(sqlParamters);

            // Only the id column is read, and only rows that are approved, online and unexpired
            // qualify; no match gives null, which ?. and ?? turn into 0.
            int nextInfoId = QueryToDynamic.QueryFirst(dbContext, infoTable, "id", "[state]=1 and [isOnline]=1 and [IsExpire]=0 " + condition, orderBy)?.Id ?? 0;

            if (nextInfoId > 0)
            {
                // The full record is loaded with the detail field set; no context is passed, so
                // InfoData opens the default one.
                var dynama = InfoData(htmlHelper, infoTable, nextInfoId, "*");
                // The record is treated as a dictionary so that an extra entry can be added to it.
                IDictionary<string, object> info = (IDictionary<string, object>)dynama;
                if (!info.ContainsKey("_InfoDataUrl"))
                {
                    // Adds the record's relative URL under _InfoDataUrl, which the view can read
                    // next to the record's own fields.
                    info.Add("_InfoDataUrl", GetInfoDataUrl(dbContext, 0, infoTable, nextInfoId, false));
                }
                return dynama;
            }
            else { return null; }
        }
        /// <summary>
        /// 获取下一个内容数据
        /// </summary>
        /// <param name="htmlHelper"></param>
        /// <param name="columnId">栏目Id</param>
        /// <param name="infoId">当前内容ID</param>
        /// <param name="condition">附加条件，不需要写and开始，如uid>1
        /// 为空则自动按内容ID倒序取数据，默认包含isOnline等于真，且过期状态为否
        /// </param>
        /// <param name="sqlParamters">条件参数，为匿名类，如new {uid=1}</param>
        /// <param name="orderBy">自行定义排序方式，格式如:"id desc" ，如果不写则默认按照内容ID倒序排序</param>
        /// <returns></returns>
        public static dynamic InfoDataNext(this HtmlHelper htmlHelper, int columnId, int infoId, string condition = "", dynamic sqlParamters = null, string orderBy = null)
        {
            var dbContext = DbHelper.DbContext();
            ColumnBLL columnBLL = new ColumnBLL(dbContext);
            // A column with no content table yields an empty name, which the table overload turns
            // into null.
            string infoTable = columnBLL.GetInfoTable(columnId);

            // Passes the same context on so that the table lookup and the query share one
            // connection.
            return InfoDataNext(htmlHelper, infoTable, infoId, condition, sqlParamters, orderBy, dbContext);
        }
        #endregion

        #region 获取同类型的上一个内容数据 InfoDataPrevious

        /// <summary>
        /// 获取上一个内容数据
        /// </summary>
        /// <param name="htmlHelper"></param>
        /// <param name="infoTable">所在表名称</param>
        /// <param name="infoId">当前内容ID</param>
        /// <param name="condition">附加条件，不需要以and开始，如uid>1
        /// 为空则自动按内容ID顺序取数据，默认包含isOnline等于真，且过期状态为否
        ///  </param>
        /// <param name="sqlParamters">条件参数，为匿名类，如new {uid=1}</param>
        /// <param name="orderBy">自行定义排序方式，格式如:"id asc" ，如果不写则默认按照内容ID顺序排序</param>
        /// <param name="dbContext">使用已有数据库访问上下文，为空则自动连接默认数据库访问</param>
        /// <returns></returns>
        public static dynamic InfoDataPrevious(this HtmlHelper htmlHelper, string infoTable, int infoId, string condition = "", dynamic sqlParamters = null, string orderBy = null, DataBaseContext dbContext = null)
        {
            // Mirrors InfoDataNext in the opposite direction: the same checks, filter and URL
            // handling.
            if (string.IsNullOrEmpty(infoTable))
            {
                return null;
            }
            if (dbContext == null)
            {
                dbContext = DbHelper.DbContext();
            }
            InfoTableBLL infoTableBLL = new InfoTableBLL(dbContext);
            if (!infoTableBLL.IsExists(infoTable))
            {
                return null;
            }
            if (infoId <= 0)
            {
                return null;
            }
            // As in InfoDataNext, a caller condition replaces the id comparison, so it must
            // contain the direction itself.
            if (!string.IsNullOrEmpty(condition))
            {
                condition = " and " + condition;
            }
            else
            {
                // For infoId 57 this adds " and [id]> 57"; with the default "id asc" order the
                // first row is the smallest Id above 57.
                condition = string.Format(" and [id]> {0}", infoId);
            }
            if (string.IsNullOrEmpty(orderBy))
            {
                orderBy = "id asc";
            }


            // Binds the caller's parameters on the context before the query that uses them.
            dbContext.SetDbParamter(sqlParamters);
            // Returns the Id of the first approved, online and unexpired row in the chosen order,
            // or 0 when there is none.
            int nextInfoId = QueryToDynamic.QueryFirst(dbContext, infoTable, "id", "[state]=1 and [isOnline]=1 and [IsExpire]=0" + condition, orderBy)?.Id ?? 0;

            if (nextInfoId > 0)
            {
                // Loads the neighbouring record in full, then attaches its URL just as
                // InfoDataNext does.
                var dynama = InfoData(htmlHelper, infoTable, nextInfoId, "*");
                IDictionary<string, object> info = (IDictionary<string, object>)dynama;
                if (!info.ContainsKey("_InfoDataUrl"))
                {
                    info.Add("_InfoDataUrl", GetInfoDataUrl(dbContext, 0, infoTable, nextInfoId, false));
                }
                return dynama;
            }
            else { return null; }
        }
        /// <summary>
        /// 获取上一个内容数据
        /// </summary>
        /// <param name="htmlHelper"></param>
        /// <param name="columnId">栏目Id</param>
        /// <param name="infoId">当前内容ID</param>
        /// <param name="condition">附加条件，不需要and开始，如uid>1
        /// 为空则自动按内容ID顺序取数据，默认包含isOnline等于真，且过期状态为否
        ///  </param>
        /// <param name="sqlParamters">条件参数，为匿名类，如new {uid=1}</param>
        /// <param name="orderBy">自行定义排序方式，格式如:"id asc" ，如果不写则默认按照内容ID顺序排序</param>
        /// <returns></returns>
        public static dynamic InfoDataPrevious(this HtmlHelper htmlHelper, int columnId, int infoId, string condition = "", dynamic sqlParamters = null, string orderBy = null)
        {
            var dbContext = DbHelper.DbContext();
            var columnBLL = new ColumnBLL(dbContext);
            // The column is resolved to its table, and the shared context is passed on to the
            // table overload.
            string infoTable = columnBLL.GetInfoTable(columnId);
            return InfoDataPrevious(htmlHelper, infoTable, infoId, condition, sqlParamters, orderBy, dbContext);
        }
        #endregion

        #region 获取一条缓存数据

        /// <summary>
        /// 获取一条缓存数据
        /// </summary>
        /// <param name="htmlHelper"></param>
        /// <param name="infoTable">内容表名</param>
        /// <param name="infoId"></param>
        /// <returns></returns>
        public static dynamic InfoCacheData(this HtmlHelper htmlHelper, string infoTable, int infoId)
        {
            // An empty table name or a non-positive Id gives null without touching the cache.
            if (string.IsNullOrEmpty(infoTable) || infoId <= 0)
            {
                return null;
            }
            DataBaseContext dbContext = DbHelper.DbContext();

            // This returns the first matching cached row, or null when none matches. An unknown
            // table name makes CacheQuery throw.
            return QueryToDynamic.CacheQuery(dbContext, infoTable).Where(c => c.Id == infoId).FirstOrDefault();

        }


        #endregion

        #region 获取一条同类型内容数据 InfoData
        /// <summary>
        /// 读取单条内容数据
        /// </summary>
        /// <param name="htmlHelper"></param>
        /// <param name="infoTable">当前表名</param>
        /// <param name="infoId">内容ID</param>
        /// <param name="fields">读取字段，如"*"或者"title,body,uid"</param>
        /// <param name="dbContext">数据上下文，为空则使用默认数据库</param>
        /// <returns></returns>
        public static dynamic InfoData(this HtmlHelper htmlHelper, string infoTable, int infoId, string fields = "*", DataBaseContext dbContext = null)
        {
            // Reuses a context from the caller when one is passed; the column overload relies on
            // this.
            if (dbContext == null)
            {
                dbContext = DbHelper.DbContext();
            }
            InfoDataBLL dataBLL = new InfoDataBLL(infoTable, dbContext);
            // "*" is replaced with the detail field set configured for the table, which can hold
            // more columns than the list set used by InfoDataList.
            if (fields == "*")
            {
                IEnumerable<FieldModel> fieldSet = new FieldBLL(dbContext).GetList();
                fields = FieldHelper.GetDetailItemFields(fieldSet, TableTypeEnum.InfoData, infoTable);
            }
            // Reads one record by Id with the chosen fields; unlike the list and next/previous
            // queries, no state or online filter is added here.
            var info = dataBLL.GetData(infoId, fields);
            return info;
        }
        /// <summary>
        /// 读取文章单条内容
        /// </summary>
        /// <param name="htmlHelper"></param>
        /// <param name="columnId">栏目ID,规则是数值大于等于节点的Id才行，如：11，22，21，30，则21可以通过，30不能通过</param>
        /// <param name="infoId">内容ID</param>
        /// <param name="fields">需要读取的字段，如"*"读取所有或者如"title,body,uid"读取指定字段</param>
        /// <returns></returns>
        public static dynamic InfoData(this HtmlHelper htmlHelper, int columnId, int infoId, string fields = "*")
        {
            var dbContext = DbHelper.DbContext();
            ColumnBLL columnBLL = new ColumnBLL(dbContext);
            string infoTable = columnBLL.GetInfoTable(columnId);
            // Returns null when the column has no content table, before any record query is made.
            if (string.IsNullOrEmpty(infoTable))
            {
                return null;
            }
            // Hands on the context it already opened, so that the column lookup and the record
            // read share it.
            return InfoData(htmlHelper, infoTable, infoId, fields, dbContext);
        }


        /// <summary>
        /// 读取当前页面的单条内容数据
        /// </summary>
        /// <param name="htmlHelper"></param>
        /// <returns></returns>
        public static dynamic InfoData(this HtmlHelper htmlHelper)
        {
            // Returns what the controller stored in ViewBag.InfoData, or null when nothing was
            // set.
            var info = htmlHelper.ViewContext.ViewBag.InfoData;
            return info;
        }
        #endregion

        #region  获取文章单条内容数据

        /// <summary>
        /// Reads the record with the detail field set and the default context.
        /// </summary>
        [Obsolete("4.0.0.1版本取消，推荐用InfoData(this HtmlHelper htmlHelper, string infoTable, int infoId)")]
        public static dynamic InfoDataDetail(this HtmlHelper htmlHelper, string infoTable, int infoId)
        {
            return InfoData(htmlHelper, infoTable, infoId, "*", null);
        }

        /// <summary>
        /// Resolves the table from the column, then reads the record with all detail fields.
        /// </summary>
        [Obsolete("4.0.0.1版本取消，推荐用InfoData(this HtmlHelper htmlHelper,int columnId, int infoId)")]
        public static dynamic InfoDataDetail(this HtmlHelper htmlHelper, int columnId, int infoId)
        {
            return InfoData(htmlHelper, columnId, infoId, "*");
        }
        #endregion
        #region 获取同类型的下一个稿件数据

        /// <summary>
        /// Forwards the condition and parameters to InfoDataNext, which then applies its own
        /// default order.
        /// </summary>
        [Obsolete("已过期方法，推荐用InfoDataNext")]
        public static dynamic InfoDataDetailNext(this HtmlHelper htmlHelper, string infoTable, int infoId, string order = "id desc", string condition = "", dynamic sqlParamters = null)
        {
            return InfoDataNext(htmlHelper, infoTable, infoId, condition, sqlParamters);
        }

        /// <summary>
        /// Forwards to the column overload of InfoDataNext, passing only the column, Id, condition
        /// and parameters.
        /// </summary>
        [Obsolete("已过期方法，推荐用InfoDataNext")]
        public static dynamic InfoDataDetailNext(this HtmlHelper htmlHelper, int columnId, int infoId, string order = "id desc", string condition = "", dynamic sqlParamters = null)
        {
            return InfoDataNext(htmlHelper, columnId, infoId, condition, sqlParamters);
        }
        #endregion

        #region 获取同类型的上一个稿件数据

        /// <summary>
        /// Forwards the condition and parameters to InfoDataPrevious, which then applies its own
        /// default order.
        /// </summary>
        [Obsolete("已过期方法，推荐用InfoDataPrevious")]
        public static dynamic InfoDataDetailPrevious(this HtmlHelper htmlHelper, string infoTable, int infoId, string order = "id asc", string condition = "", dynamic sqlParamters = null)
        {
            return InfoDataPrevious(htmlHelper, infoTable, infoId, condition, sqlParamters);
        }

        /// <summary>
        /// Forwards to the column overload of InfoDataPrevious, passing only the column, Id,
        /// condition and parameters.
        /// </summary>
        [Obsolete("已过期方法，推荐用InfoDataPrevious")]
        public static dynamic InfoDataDetailPrevious(this HtmlHelper htmlHelper, int columnId, int infoId, string order = "id asc", string condition = "", dynamic sqlParamters = null)
        {
            return InfoDataPrevious(htmlHelper, columnId, infoId, condition, sqlParamters);
        }
        #endregion
    }
}
