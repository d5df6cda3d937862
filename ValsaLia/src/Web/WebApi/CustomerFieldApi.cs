/*
 * Serves custom field definitions as JSON through three GET endpoints. Each builds a FieldBLL on
 * DbHelper.DbContext() and serializes the result with JsonHelper. No input is checked before the
 * query, so an id or tableName is passed to FieldBLL exactly as received.
 */
using ValsaLia.BLL;
using ValsaLia.Utils;
using ValsaLia.Common;


namespace ValsaLia.Web.WebApi
{
    public partial class CustomerFieldApi
    {
        /// <summary>
        /// 读取自定义字段表(pa_field)的所有数据列表
        /// </summary>
        [WebApi("CustomerField.GetList", "get", true, "读取自定义字段表(pa_field)的所有数据列表")]
        public static string GetList(System.Web.HttpRequestBase requestBase)
        {
            var bll = new FieldBLL(DbHelper.DbContext());
            var list = bll.GetList();
            return JsonHelper.JsonParse(list);
        }

        /// <summary>
        /// 根据Id参数,获取自定义字段(pa_field)的匹配行数据
        /// </summary>
        [WebApi("CustomerField.GetData", "get", true, "根据Id参数,获取自定义字段(pa_field)的匹配行数据")]
        public static string GetData(System.Web.HttpRequestBase requestBase)
        {
            int id = requestBase.QueryString["id"].Format<int>();
            var bll = new FieldBLL(DbHelper.DbContext());
            // The id goes to GetData even when it is zero or negative, and whatever comes back is
            // passed to JsonParse.
            var data = bll.GetData(id);
            return JsonHelper.JsonParse(data);
        }

        /// <summary>
        ///根据tableName参数获取自定义字段表(pa_field)选项数据
        /// </summary>
        [WebApi("CustomerField.GetTableFieldOptions", "get", true, "根据tableName参数获取自定义字段表(pa_field)选项数据")]
        public static string GetTableFieldOptions(System.Web.HttpRequestBase requestBase)
        {
            // The raw indexer is used here, without Format, so a missing tableName reaches
            // GetOptions as null.
            string table = requestBase.QueryString["tableName"];
            var bll = new FieldBLL(DbHelper.DbContext());
            var list = bll.GetOptions(table);
            return JsonHelper.JsonParse(list);
        }
    }
}
