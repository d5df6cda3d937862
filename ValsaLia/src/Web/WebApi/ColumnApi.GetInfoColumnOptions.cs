/*
 * Resolves a table id and returns that table's column options as tree-shaped JSON. The id comes
 * from the tableId query parameter, or else from a lookup of the table name. The option request is
 * tagged with FromEnum.ColumnInfoPopup and passes null as its second argument.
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
        /// 获取信息对应的栏目表(pa_column)选项数据,需传递table参数或tableId参数
        /// </summary>
        /// <param name="requestBase"></param>
        /// <returns></returns>
        [WebApi("Column.GetInfoColumnOptions", "get", true, "获取信息对应的栏目表(pa_column)选项数据,需传递table参数或tableId参数")]
        public static string GetInfoColumnOptions(HttpRequestBase requestBase)
        {
            NameValueCollection http = requestBase.QueryString;
            DataBaseContext db = DbHelper.DbContext();
            ColumnBLL columnBLL = new ColumnBLL(DbHelper.DbContext());
            int tableId = StringHelper.Format<int>(http["tableId"], "");//栏目数据表id
            string table = StringHelper.Format<string>(http["table"], "");//栏目数据表名称
            // tableId takes priority, and the table name is consulted only when tableId is zero or
            // negative.
            if (tableId <= 0)
            {
                tableId = new InfoTableBLL(db).GetTableId(table);
            }
            // If the name lookup returns 0, the method returns null rather than an empty string.
            if (tableId == 0)
            {
                return null;
            }
            IEnumerable<TreeOptionsItem> data = columnBLL.GetInfoColumnOptions(tableId, null, FromEnum.ColumnInfoPopup);
            var result = JsonHelper.JsonParse(data);
            return result;
        }
    }
}
