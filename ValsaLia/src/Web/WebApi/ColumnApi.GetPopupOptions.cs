/*
 * Builds the column option list for a popup picker and returns it as JSON, optionally scoped by
 * siteId and a columnType string. The caller's identity comes from a UserToken value. It is read
 * from a cookie first, and from a request header only when the cookie is missing or empty.
 */
using ValsaLia.BLL;
using ValsaLia.Common;
using ValsaLia.Utils;
using ValsaLia.Utils.ORM;
using System.Web;
using System.Collections.Specialized;
using ValsaLia.Utils;

namespace ValsaLia.Web.WebApi
{
    public partial class ColumnApi
    {
        /// <summary>
        /// 获取所有栏目选项，可根据站点选择,可选参数:siteId为默认站点id,可选参数:columnType,字符串,可选择的栏目类型,如需限制站点，需在head头信息中加上UserToken参数
        /// </summary>
        /// <param name="requestBase"></param>
        /// <returns></returns>
        [WebApi("Column.GetPopupOptions", "get", true, "获取所有栏目选项，可根据站点选择,可选参数:siteId为默认站点id,可选参数:columnType,字符串,可选择的栏目类型,如需限制站点，需在head头信息中加上UserToken参数")]
        public static string GetPopupOptions(HttpRequestBase requestBase)
        {
            NameValueCollection http = requestBase.QueryString;
            DataBaseContext db = DbHelper.DbContext();
            string columnType = StringHelper.Format<string>(http["columnType"], "");//栏目加载类型
            int siteId = StringHelper.Format<int>(http["siteId"], "");//站点ID
            ColumnBLL columnBLL = new ColumnBLL(DbHelper.DbContext());
            // The null-conditional read leaves token null, instead of throwing, when no UserToken
            // cookie exists.
            string token = requestBase.Cookies["UserToken"]?.Value;
            if (string.IsNullOrEmpty(token))
            {
                token = requestBase.Headers["UserToken"];
            }
            // user stays null when no token is sent, and that null is passed on to
            // GetPopupOptions.
            CurrentUser user = null;
            if (!string.IsNullOrEmpty(token))
            {
                LoginingUserBLL userBLL = new LoginingUserBLL(db);
                user = userBLL.GetUserByToken(token);
            }
            var data = columnBLL.GetPopupOptions(siteId, user, columnType, null);
            var result = JsonHelper.JsonParse(data);

            return result;
        }
    }
}
