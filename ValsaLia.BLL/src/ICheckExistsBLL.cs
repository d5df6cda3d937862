/*
 * Declares two existence checks, both returning TipsInfo: one for a single field value, the other
 * for a dictionary of fields read from a form.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using ValsaLia.Utils;
using ValsaLia.Common;

namespace ValsaLia.BLL
{
    /// <summary>
    /// 检查是否存在
    /// </summary>
    public interface ICheckExistsBLL
    {
        /// <summary>
        /// CheckExixtsWhere defaults to an empty string when omitted.
        /// </summary>
        TipsInfo CheckExists(MvcControllerContext context, int id, string fieldName, string field, object fieldValue, string CheckExixtsWhere = "");

        TipsInfo CheckExists(MvcControllerContext context, Dictionary<string, string> checkRepeatFieldsDic, int id, NameValueCollection form, string checkExixtsWhere);
           
    }
}
