/*
 * Serves category rows from the table named in the query string as JSON: GetList loads all rows
 * and narrows them by optional parentId, level and state, and GetDetail fetches one row by id.
 */
using ValsaLia.BLL;
using ValsaLia.Utils;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Web;

namespace ValsaLia.Web.WebApi
{
    public class CategoryDataApi
    {
        #region 分类表数据
        /// <summary>
        /// 获取分类表数据列表
        /// </summary> 
        [WebApi("CategoryData.GetList", "获取分类表数据列表")]
        public static string GetList(HttpRequestBase requestBase)
        {
            NameValueCollection query = requestBase.QueryString;
            string table = StringHelper.Format<string>(query["table"], "");
            int parentId = StringHelper.Format<int>(query["parentId"], "");
            int level = StringHelper.Format<int>(query["level"], "");
            int state = StringHelper.Format<int>(query["state"], "");

            // An empty table name yields an empty string, not an empty JSON array.
            if (string.IsNullOrEmpty(table))
                return "";
            IEnumerable<dynamic> list = new CategoryDataBLL(table).GetDataList();
            // A filter is added only when its raw query value passes the check; the chained Where
            // calls run lazily when JsonParse enumerates the list.
            if (StringHelper.IsInt(query["parentId"]))
            {
                list = list.Where(c => c.ParentId == parentId);
            }
            if (StringHelper.IsInt(query["level"]))
            {
                list = list.Where(c => c.Level == level);
            }
            if (StringHelper.IsByte(query["state"]))
            {
                list = list.Where(c => c.State == state);
            }
            return JsonHelper.JsonParse(list);
        }
        #endregion

        [WebApi("CategoryData.GetDetail", "根据id获取分类表数据")]
        public static string GetDetail(HttpRequestBase requestBase)
        {
            NameValueCollection query = requestBase.QueryString;
            string table = StringHelper.Format<string>(query["table"], "");
            if (string.IsNullOrEmpty(table))
                return "";

            int id = StringHelper.Format<int>(query["id"], "");
            // Zero or negative ids return an empty string without querying the table.
            if (id <= 0)
                return "";

            // A fresh CategoryDataBLL is bound to the requested table for each call.
            var item = new CategoryDataBLL(table).GetData(id);

            return JsonHelper.JsonParse(item);
        }
    }
}
