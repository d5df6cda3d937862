/*
 * Returns the custom field options for the table named by the tableName query parameter,
 * serialized as JSON.
 */
using ValsaLia.BLL;
using ValsaLia.Common;
using ValsaLia.Utils;
using ValsaLia.Utils.ORM;
using System.Collections.Generic;
using System.Web;
using ValsaLia.Utils;

namespace ValsaLia.Web.WebApi
{
    public partial class CustomerFieldApi
    {
        /// <summary>
        /// 根据tableName参数获取自定义字段表(pa_field)选项数据
        /// </summary>
        /// <param name="requestBase"></param>
        /// <returns></returns>
        [WebApi("CustomerField.GetTableFieldOptions", "get", true, "根据tableName参数获取自定义字段表(pa_field)选项数据")]
        public static string GetTableFieldOptions(HttpRequestBase requestBase)
        {
            var http = requestBase.QueryString;
            // The value is read raw rather than through StringHelper.Format. It is therefore null
            // when the parameter is absent, and that null reaches GetOptions unchanged.
            string tableName = http["tableName"];
            var db = DbHelper.DbContext();
            var fieldBLL = new FieldBLL(db);
            IEnumerable<dynamic> data = fieldBLL.GetOptions(tableName);
            string result = JsonHelper.JsonParse(data);//数据转换为json
            return result;
        }
    }
}
