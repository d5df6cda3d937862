/*
 * Returns a custom field's option data as a JSON string for a view, looked up either by field id
 * or by table and field name. Each overload gets the current user from
 * HtmlHelperGetDataMethod.CurrentUser and builds a FieldBLL on a context from
 * DbHelper.DbContext(). It then serializes what GetFieldOptions returns, with the last argument
 * fixed at false.
 */
using System.Collections.Generic;
using System.Web.Mvc;
using ValsaLia.BLL;
using ValsaLia.Common;
using ValsaLia.Utils;

namespace System.Web.Mvc.Html
{
    /// <summary>
    /// Html辅助方法-字段项数据方法
    /// </summary>
    public static class HtmlHelperFieldDataMethod
    {
        #region GetFieldOptionsJson 获取字段选项数据
        /// <summary>
        /// 获取字段选项数据
        /// </summary>
        /// <param name="htmlHelper"></param>
        /// <param name="fieldId">自定义字段标识</param>
        /// <param name="infoId">数据标识</param>
        /// <returns></returns>
        public static string GetFieldOptionsJson(this HtmlHelper htmlHelper, int fieldId, int infoId = default(int))
        {
            var currentUser = HtmlHelperGetDataMethod.CurrentUser(htmlHelper, null);
            var bll = new FieldBLL(DbHelper.DbContext());
            // infoId is 0 when the view leaves it out; the JSON comes back as a plain string, so
            // Razor encodes it unless it goes through Raw or RawModel.
            IEnumerable<object> all = bll.GetFieldOptions(currentUser, fieldId, infoId, false);
            return JsonHelper.JsonParse(all);
        }
        /// <summary>
        /// 获取字段选项数据
        /// </summary>
        /// <param name="htmlHelper"></param>
        /// <param name="tableName">自定义表名称</param>
        /// <param name="fieldName">字段名称</param>
        /// <param name="infoId">数据标识</param>
        /// <returns></returns>
        public static string GetFieldOptionsJson(this HtmlHelper htmlHelper, string tableName, string fieldName, int infoId = default(int))
        {
            var currentUser = HtmlHelperGetDataMethod.CurrentUser(htmlHelper, null);
            var bll = new FieldBLL(DbHelper.DbContext());
            IEnumerable<object> all = bll.GetFieldOptions(currentUser, tableName, fieldName, infoId, false);
            return JsonHelper.JsonParse(all);
        } 
        #endregion
    }
}
