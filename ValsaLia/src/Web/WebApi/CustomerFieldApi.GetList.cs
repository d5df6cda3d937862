/*
 * Reads the whole custom field table through FieldBLL.GetList and returns every row, typed as
 * FieldModel, serialized as JSON. No query parameters are read, so every call returns the same
 * full list.
 */
using ValsaLia.BLL;
using ValsaLia.Common;
using ValsaLia.Utils;
using System.Collections.Generic;
using System.Web;
using ValsaLia.Utils;

namespace ValsaLia.Web.WebApi
{
    public partial class CustomerFieldApi
    {
        /// <summary>
        /// 读取自定义字段表(pa_field)的所有数据列表
        /// </summary>
        /// <param name="requestBase"></param>
        /// <returns></returns>
        [WebApi("CustomerField.GetList", "get", true, "读取自定义字段表(pa_field)的所有数据列表")]
        public static string GetList(HttpRequestBase requestBase)
        {
            var db = DbHelper.DbContext();
            var fieldBLL = new FieldBLL(db);
            IEnumerable<FieldModel> data = fieldBLL.GetList();
            string result = JsonHelper.JsonParse(data);//数据转换为json
            return result;
        }
    }
}
