/*
 * Returns the URL of one column as a plain string, built by WebUrlBuildBLL.GetColumnUrl with true
 * as its last argument.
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
        /// 根据栏目id获取栏目url地址，必传参数：id
        /// </summary>
        /// <param name="requestBase"></param>
        /// <returns></returns>
        [WebApi("Column.GetUrl", "get", true, "根据栏目id获取栏目url地址，必传参数：id")]
        public static string GetUrl(HttpRequestBase requestBase)
        {
            int id = StringHelper.Format<int>(requestBase.QueryString["id"], "");
            // A non-positive id returns null.
            if (id <= 0)
            {
                return null;
            }
            var url = WebUrlBuildBLL.GetColumnUrl(DbHelper.DbContext(), id, true);
            // The URL is returned as is, without passing through JsonHelper like the other
            // endpoints.
            return url;
        }
    }
}
