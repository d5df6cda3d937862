/*
 * Fetches one custom field row by id and returns it serialized as JSON.
 */
using ValsaLia.BLL;
using ValsaLia.Common;
using ValsaLia.Utils;
using ValsaLia.Utils.ORM;
using System.Web;
using ValsaLia.Utils;

namespace ValsaLia.Web.WebApi
{
    public partial class CustomerFieldApi
    {
        /// <summary>
        /// 根据Id参数,获取自定义字段(pa_field)的匹配行数据
        /// </summary>
        /// <param name="requestBase"></param>
        /// <returns></returns>
        [WebApi("CustomerField.GetData", "get", true, "根据Id参数,获取自定义字段(pa_field)的匹配行数据")]
        public static string GetData(HttpRequestBase requestBase)
        {
            var http = requestBase.QueryString;
            // The id is not checked for being positive, and a missing row is not turned into an
            // empty string as in the column and department lookups. Whatever GetData returns goes
            // straight to JsonParse.
            int id = StringHelper.Format<int>(http["id"], "");
            var db = DbHelper.DbContext();
            var fieldBLL = new FieldBLL(db);
            FieldModel data = fieldBLL.GetData(id);
            string result = JsonHelper.JsonParse(data);//数据转换为json
            return result;
        }
    }
}
