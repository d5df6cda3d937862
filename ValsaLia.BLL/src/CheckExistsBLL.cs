/*
 * Validates that the submitted form values for a table's unique fields are non-empty and not
 * already used by another row, and returns a TipsInfo whose State 0 carries the failure message.
 * The multi-field overload picks the fields, from the caller's dictionary or else from FieldBLL.
 * It calls the single-field overload for each field and stops at the first failure. The
 * single-field overload first compares the value with the row being edited, then queries for
 * duplicates.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using ValsaLia.Common;
using ValsaLia.Utils;
using ValsaLia.Utils.ORM;

namespace ValsaLia.BLL
{
    public class CheckExistsBLL
    {
        DataBaseContext _DbContext;
        public CheckExistsBLL()
        {
        }
        /// <summary>
        /// Keys of checkRepeatFieldsDic are column names, also used as form keys; values are the
        /// display names put into messages. When no field ends up being checked, context.TipsInfo
        /// is returned unchanged.
        /// </summary>
        public TipsInfo CheckExists(MvcControllerContext context, Dictionary<string, string> checkRepeatFieldsDic, int id, NameValueCollection form, string checkExixtsWhere = null)
        {
            var retObj = context.TipsInfo;
            var table = context.Table;
            _DbContext = context.DbContext;

            if (checkRepeatFieldsDic == null || checkRepeatFieldsDic.Count == 0)
            {
                checkRepeatFieldsDic = new FieldBLL(_DbContext).GetOnlyOneFieldDictionary(table);
            }
            foreach (var dic in checkRepeatFieldsDic)
            {
                retObj = this.CheckExists(context, id, dic.Value, dic.Key, form[dic.Key], checkExixtsWhere);
                if (retObj.State == 0)
                    return retObj;
            }

            return retObj;
        }
        public TipsInfo CheckExists(MvcControllerContext context, int id, string fieldRemarkName, string field, string fieldValue, string CheckExixtsWhere = "")
        {
            _DbContext = context.DbContext;
            var table = context.Table;
            TipsInfo retObj = new TipsInfo();
            if (string.IsNullOrEmpty(fieldValue?.Trim()))
            {
                retObj.State = 0;
                retObj.Msg = fieldRemarkName + "不能为空!";
                return retObj;
            }
            fieldValue = fieldValue.Trim();
            if (!StringHelper.IsStr(field))
            {
                retObj.State = 0;
                retObj.Msg = "字段(" + field + ")不存在!";
                return retObj;
            }
            // When editing row id, a value that is unchanged (ignoring case) passes without a
            // duplicate query, so a record never collides with itself.
            if (id > 0)
            {
                var fd = (DbDataBasicMethod.GetField(_DbContext, table, field, "id=" + id.ToString()) ?? "").ToString();
                if (fd.Equals(fieldValue, StringComparison.OrdinalIgnoreCase))
                {
                    retObj.State = 1;
                    retObj.Msg = "通过验证！";
                    return retObj;
                }
            }

            if (DbDataBasicMethod.IsExists(_DbContext, table, field, fieldValue, CheckExixtsWhere))
            {
                retObj.State = 0;
                retObj.Msg = fieldRemarkName + "已经存在，请重新输入!";
                return retObj;
            }
            // A value that passes the duplicate query returns a fresh TipsInfo without State or
            // Msg being set here.
            return retObj;
        }
    }
}
