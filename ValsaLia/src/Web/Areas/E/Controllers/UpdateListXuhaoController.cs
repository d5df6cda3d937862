/*
 * Takes an AJAX POST naming a table, a field, and comma-separated ids and values. It pairs the ids
 * and values by position and writes each integer value into that field of the row with that id.
 * The table's cache entry is removed after the loop.
 */
using ValsaLia.Common;
using ValsaLia.Utils;
using ValsaLia.Utils.ORM;
using ValsaLia.Web.Filter;
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Mvc;

namespace ValsaLia.Web.Areas.E.Controllers
{
    public class UpdateListXuhaoController : BaseController
    {
        private DataBaseContext _DbContext;

        public UpdateListXuhaoController()
        {
            _DbContext = DbHelper.DbContext();
        }

        [AjaxOnly]
        [HttpPost]
        public JsonResult Index(FormCollection form)
        {
            string table = StringHelper.Format<string>(form["table"], ""); // 表名称
            string ids = StringHelper.Format<string>(form["ids"], ""); // 修改的ID
            string values = StringHelper.Format<string>(form["values"], ""); // 修改的值
            string field = StringHelper.Format<string>(form["field"], ""); // 修改的字段

            // Ids and values are paired by index, so ids "3,5" with values "10,20" set row 3 to 10
            // and row 5 to 20.
            string[] idsArray = StringHelper.Unique<int>(ids, "").Split(',');
            string[] valuesArray = values.Split(',');

            if (idsArray.Length != valuesArray.Length)
            {
                // ID和值的个数不相等
                return null;
            }

            if (!StringHelper.IsStr(table) || !StringHelper.IsStr(field))
            {
                // 传值错误
                return null;
            }
            for (int i = 0; i < idsArray.Length; i++)
            {
                int id;
                int value;
                // A pair where either part is not an integer is skipped, and the other pairs still
                // update.
                if (!int.TryParse(idsArray[i], out id) || !int.TryParse(valuesArray[i], out value))
                {
                    continue;
                }
                DbDataBasicMethod.Update(_DbContext, table, field, value.ToString(), "id=" + id);
            }
            // Runs even when no pair was updated.
            DbCacheHelper.Remove(table);
            // Every path returns null, including the rejected inputs above.
            return null;
        }
    }
}
