/*
 * Returns the column options for one site as tree-shaped JSON, filtered by an optional columnType
 * string. This method only parses the query values and serializes the result, leaving the
 * selection to ColumnBLL.
 */
using ValsaLia.BLL;
using ValsaLia.Common;
using ValsaLia.Utils;
using ValsaLia.Utils.ORM;
using System.Collections.Generic;
using System.Web;
using System.Collections.Specialized;
using ValsaLia.Utils;

namespace ValsaLia.Web.WebApi
{
    public partial class ColumnApi
    {
        /// <summary>
        /// 获取站点对应的栏目表(pa_column)选项数据,需传递siteId参数,可选参数:columnType,字符串，可选择的栏目类型
        /// </summary>
        /// <param name="requestBase"></param>
        /// <returns></returns>
        [WebApi("Column.GetSiteColumnOptions", "get", true, "获取站点对应的栏目表(pa_column)选项数据,需传递siteId参数,可选参数:columnType,字符串，可选择的栏目类型")]
        public static string GetSiteColumnOptions(HttpRequestBase requestBase)
        {
            NameValueCollection http = requestBase.QueryString;
            ColumnBLL columnBLL = new ColumnBLL(DbHelper.DbContext());
            // siteId is not range-checked here; whatever value Format yields goes straight to
            // GetColumnOptions.
            int siteId = StringHelper.Format<int>(http["siteId"], "");//站点id
            string columnType = StringHelper.Format<string>(http["columnType"], "");//栏目加载类型
            // This endpoint always passes null as the third argument.
            IEnumerable<TreeOptionsItem> data = columnBLL.GetColumnOptions(siteId, columnType, null);
            var result = JsonHelper.JsonParse(data);
            return result;
        }
    }
}
