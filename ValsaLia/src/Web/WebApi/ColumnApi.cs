/*
 * Serves column data over read-only GET endpoints. Each method reads query-string parameters,
 * calls DbHelper.DbContext() itself, asks a business-layer object for data and returns the result
 * as a string, mostly serialized by JsonHelper. Endpoints that take an id stop before any database
 * work when the id is zero or less. GetList can add a built URL to each row. GetPopupOptions
 * resolves an optional user from a cookie or header token and passes it on, so the options it
 * returns can depend on that user.
 */
using System.Collections.Generic;
using System.Dynamic;
using ValsaLia.BLL;
using ValsaLia.Utils;
using ValsaLia.Common;
using ValsaLia.Utils.ORM;

namespace ValsaLia.Web.WebApi
{
    public partial class ColumnApi
    {
        /// <summary>
        /// 根据id获取栏目表(pa_column)匹配行数据，id参数通过uri地址传递
        /// </summary>
        [WebApi("Column.GetData", "get", true, "根据id获取栏目表(pa_column)匹配行数据")]
        public static string GetData(System.Web.HttpRequestBase requestBase)
        {
            int id = requestBase.QueryString["id"].Format<int>();
            // An id of zero or less returns an empty body without a query, and a missing row
            // returns the same empty string, so callers cannot tell the two cases apart.
            if (id <= 0) return "";
            var bll = new ColumnBLL(DbHelper.DbContext());
            var model = bll.GetData(id);

            if (model == null)
            {
                return "";
            }

            return JsonHelper.JsonParse(model);
        }

        /// <summary>
        /// 根据栏目id获取栏目url地址
        /// </summary>
        [WebApi("Column.GetUrl", "get", true, "根据栏目id获取栏目url地址，必传参数：id")]
        public static string GetUrl(System.Web.HttpRequestBase requestBase)
        {
            int id = requestBase.QueryString["id"].Format<int>();
            if (id <= 0)
            {
               
                // Unlike GetData, an invalid id here yields null instead of an empty string.
                return null;
            }
            // The URL string from WebUrlBuildBLL.GetColumnUrl is returned as is, not JSON-encoded,
            // and the true argument is passed through unchanged.
            return WebUrlBuildBLL.GetColumnUrl(DbHelper.DbContext(), id, true);
        }
        /// <summary>
        /// 获取栏目数据列表，查询参数：createUrl,string类型，非必须 
        /// </summary>
        [WebApi("Column.GetList", "get", false, "获取栏目表(pa_column)的整表数据,如果需要创建url，请传递参数：createUrl=1")]
        public static string GetList(System.Web.HttpRequestBase requestBase)
        {
            string createUrl = requestBase.QueryString["createUrl"];
           
            // One context serves both the list query and every URL build in the loop below.
            var db = DbHelper.DbContext();
            var bll = new ColumnBLL(db);
            var list = bll.GetList();
            // Only the exact string "1" turns on URL building; any other value, or no parameter,
            // returns the rows unchanged.
            if (createUrl == "1")
            {
                foreach (dynamic item in list)
                {
                    // Each row is used as a string-keyed dictionary, and its "Id" must hold a
                    // boxed int, because both casts run outside the try block below.
                    IDictionary<string, object> columnItem = (IDictionary<string, object>)item;
                    var columnId = (int)columnItem["Id"];
                    // A failure while building one column's URL is swallowed, so the loop goes on
                    // with the remaining rows and that row keeps its earlier _Url, or none.
                    try
                    {
                        // Dictionary.Add throws on an existing key, so a _Url already on the row
                        // is overwritten instead.
                        if (!columnItem.ContainsKey("_Url"))
                        {
                            columnItem.Add("_Url", WebUrlBuildBLL.GetColumnUrl(db, columnId, true));
                        }
                        else
                        {
                            columnItem["_Url"] = WebUrlBuildBLL.GetColumnUrl(db, columnId, true);
                        }
                    }
                    catch { }
                }
            }
            
            return JsonHelper.JsonParse(list);
        }

        /// <summary>
        /// 获取站点对应的栏目表(pa_column)选项数据，需传递siteId参数，可选参数：columnTpye,可选择的栏目类型 
        /// </summary>
        [WebApi("Column.GetSiteColumnOptions", "get", true, "获取站点对应的栏目表(pa_column)选项数据,需传递siteId参数,可选参数:columnType,字符串，可选择的栏目类型")]
        public static string GetSiteColumnOptions(System.Web.HttpRequestBase requestBase)
        {
            var nl = requestBase.QueryString;
            var bll = new ColumnBLL(DbHelper.DbContext());
           
            int siteId = nl["siteId"].Format<int>();
            string columnType = nl["columnType"].Format<string>();
            // Neither siteId nor columnType is checked here, so zero or an empty type goes to
            // GetColumnOptions as received.
            var list = bll.GetColumnOptions(siteId, columnType);

           return JsonHelper.JsonParse(list);

        }

        /// <summary>
        /// 获取信息对应的栏目表(pa_column)选项数据，需传递table参数或tableId参数
        /// </summary>
        [WebApi("Column.GetInfoColumnOptions", "get", true, "获取信息对应的栏目表(pa_column)选项数据,需传递table参数或tableId参数")]
        public static string GetInfoColumnOptions(System.Web.HttpRequestBase requestBase)
        {
            var nl = requestBase.QueryString;
            var db = DbHelper.DbContext();
            var bll = new ColumnBLL(DbHelper.DbContext());
            int tabelId = nl["tableId"].Format<int>();
            string tableName = nl["table"].Format<string>();
           
            // A positive tableId wins; otherwise the table name is looked up, e.g. tableId=0 with
            // table=news falls back to GetTableId("news").
            if (tabelId <= 0){
                
                tabelId = new InfoTableBLL(db).GetTableId(tableName);
            } 

            // Only an id equal to zero ends with null; any other value is passed on.
            if (tabelId == 0) return null;
            // The second argument is always null and the source filter is always FromEnum.All.
            var list = bll.GetInfoColumnOptions(tabelId, null, FromEnum.All);
            return JsonHelper.JsonParse(list);
        }

        /// <summary>
        /// 获取所有栏目选项，可根据站点选择,可选参数：siteId为默认站点id,可选参数：columnType,字符串,可选择的栏目类型,如需限制站点，需在head头信息中加上UserToken参数 
        /// </summary>
        [WebApi("Column.GetPopupOptions", "get", true, "获取所有栏目选项，可根据站点选择,可选参数:siteId为默认站点id,可选参数:columnType,字符串,可选择的栏目类型,如需限制站点，需在head头信息中加上UserToken参数")]
        public static string GetPopupOptions(System.Web.HttpRequestBase requestBase)
        {
            var nl = requestBase.QueryString;
            var db = DbHelper.DbContext();
            string columnType = nl["columnType"].Format<string>();
            int siteId = nl["siteId"].Format<int>();
            var bll = new ColumnBLL(DbHelper.DbContext());
           
            // The cookie is read first, and the UserToken header is used only when the cookie is
            // absent or empty.
            string userToken = requestBase.Cookies["UserToken"]?.Value;
            if (string.IsNullOrEmpty(userToken))
            {
                userToken = requestBase.Headers["UserToken"];
            }

            // user stays null when no token was sent, and that null goes to GetPopupOptions as is.
            CurrentUser user = null;
            if (!string.IsNullOrEmpty(userToken))
            {
                var userBLL = new LoginingUserBLL(db);
                user = userBLL.GetUserByToken(userToken);
            }
            var list = bll.GetPopupOptions(siteId ,user, columnType);

            return JsonHelper.JsonParse(list);
        }
    }
}
