/*
 * Looks up one column row by the numeric id query parameter and returns it serialized as JSON. It
 * returns an empty string when the id is not positive or no row matches.
 */
using ValsaLia.BLL;
using ValsaLia.Common;
using ValsaLia.Utils;
using ValsaLia.Utils.ORM;
using System.Web;
using ValsaLia.Utils;

namespace ValsaLia.Web.WebApi
{
    public partial class ColumnApi
    {
        /// <summary>
        /// 根据id获取栏目表(pa_column)匹配行数据
        /// </summary>
        /// <param name="requestBase"></param>
        /// <returns></returns>
        [WebApi("Column.GetData", "get", true, "根据id获取栏目表(pa_column)匹配行数据")]
        public static string GetData(HttpRequestBase requestBase)
        {
            var http = requestBase.QueryString;
            int id = StringHelper.Format<int>(http["id"], "");
            // Non-positive ids are rejected before any database context or ColumnBLL is created.
            if (id <= 0)
            {
                return "";
            }
            ColumnBLL columnBLL = new ColumnBLL(DbHelper.DbContext());
            var data = columnBLL.GetData(id);
            // A missing row yields an empty string, not the JSON text for null.
            if (data == null)
            {
                return "";
            }
            var result = JsonHelper.JsonParse(data);
            return result;
        }
    }
}
