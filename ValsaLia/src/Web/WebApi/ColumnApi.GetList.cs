/*
 * Returns every column row as JSON. When createUrl equals "1", it first adds or overwrites an _Url
 * entry on each row with the URL from WebUrlBuildBLL.GetColumnUrl. Rows are edited in place
 * through their dictionary view before the list is serialized.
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
        /// 获取栏目表(pa_column)的整表数据,如果需要创建url，请传递参数：createUrl=1
        /// </summary>
        /// <param name="requestBase"></param>
        /// <returns></returns>
        [WebApi("Column.GetList", "get", false, "获取栏目表(pa_column)的整表数据,如果需要创建url，请传递参数：createUrl=1")]
        public static string GetList(HttpRequestBase requestBase)
        {
            string createUrl = requestBase.QueryString["createUrl"];
            NameValueCollection http = requestBase.QueryString;
            DataBaseContext db = DbHelper.DbContext();
            ColumnBLL columnBLL = new ColumnBLL(db);
            IEnumerable<dynamic> list = columnBLL.GetList();
            if (createUrl == "1")
            {
                // The foreach cast requires each row to implement IDictionary<string, dynamic>,
                // otherwise an InvalidCastException ends the request.
                foreach (IDictionary<string, dynamic> item in list)
                {
                    // This read sits outside the try, so a row lacking Id is not covered by the
                    // catch below.
                    int columnId = item["Id"]; //直接将获取的item项转换为IDictionary<string, object>类型，你就可以使用自已想要的方法进行修改了。  
                    // A failure while building one row's URL is swallowed, so that row gets no new
                    // _Url and the loop moves on.
                    try
                    {
                        // Add throws on an existing key, so an existing _Url is replaced through
                        // the indexer instead.
                        if (!item.ContainsKey("_Url"))
                        {
                            item.Add("_Url", WebUrlBuildBLL.GetColumnUrl(db, columnId, true));
                        }
                        else
                        {
                            item["_Url"] = WebUrlBuildBLL.GetColumnUrl(db, columnId, true);
                        }
                    }
                    catch
                    {

                    }

                }
            }
            string result = JsonHelper.JsonParse(list);
            return result;
        }
    }
}
