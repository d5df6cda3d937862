/*
 * Fetches the options of one field for the current user through FieldBLL on a new database context
 * and returns them serialized by JsonHelper.JsonParse. Views can embed the result as text in the
 * page, and infoId defaults to 0 when no record is given.
 */
using ValsaLia.BLL;
using ValsaLia.Common;
using ValsaLia.Utils;
using System.Web;
using System.Web.Mvc;
using System.Web.Mvc.Html;
using ValsaLia.Utils.ORM;

namespace System.Web.Mvc.Html
{
    /// <summary>
    /// 扩展获取字段的选项数据的帮助器方法
    /// </summary>
    public static class HtmlHelperFieldDataMethod
    {
        /// <summary>
        /// 获得列表字段选项内容,转换成Json格式,,静态缓存界面上避免模板标签解析
        /// </summary>
        /// <param name="htmlHelper"></param>
        /// <param name="fieldId"></param>
        /// <param name="infoId"></param>
        /// <returns></returns>
        public static string GetFieldOptionsJson(this HtmlHelper htmlHelper, int fieldId,int infoId=0)
        {
            var currentUser = HtmlHelperGetDataMethod.CurrentUser(htmlHelper);
            var db = DbHelper.DbContext();
            var fieldBLL = new FieldBLL(db);
            var fieldOptions = fieldBLL.GetFieldOptions(currentUser, fieldId,infoId, false);
            return JsonHelper.JsonParse(fieldOptions);
        }
    }
}
