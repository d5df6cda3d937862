/*
 * Admin controller for pa_sub_table. Delete reads the id from MvcContext.Data and passes it to
 * SubTableBLL. When a list request carries a non-empty isadmin value, each row gets a Count of the
 * records in the table named by its Name. Other actions clear invalid data across tables and
 * render the FormHtml view for a checked sub-table.
 */
using ValsaLia.BLL;
using ValsaLia.Common;
using ValsaLia.Utils;
using ValsaLia.Utils.Graphic;
using ValsaLia.Web.Areas.Admin.Controllers.Filter;
using ValsaLia.Web.Filter;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using ValsaLia.Web.Common;

namespace ValsaLia.Web.Areas.Admin.Controllers
{
    [UpdateTableFieldCacheFilter]
    public class SubTableController : DefaultBaseController
    {
        public SubTableController()
            : base("pa_sub_table", "System/Table/")
        {
            this.ListDataExecuted = this.ListExecuted;
        }

        public override JsonResult Delete(FormCollection form)
        {
            // The id is read from MvcContext.Data rather than from the form argument.
            int id = StringHelper.Format<int>(this.MvcContext.Data["id"], "");
            SubTableBLL bLL = new SubTableBLL(this.MvcContext.DbContext);
            TipsInfo obj = bLL.Delete(id);
            return this.Json(obj);
        }

        private IEnumerable<object> ListExecuted(IEnumerable<object> list)
        {
            string param = this.MvcContext.Data["isadmin"];
            // Without isadmin, rows are returned as they are and no counts are taken.
            if (string.IsNullOrEmpty(param))
            {
                return list;
            }
            foreach (dynamic obj2 in list)
            {
                string table1 = obj2.Name;
                // One SubTableDataBLL is built per row, so there is one Count call for each listed
                // table.
                SubTableDataBLL bLL = new SubTableDataBLL(table1, this.MvcContext.DbContext);
                IDictionary<string, object> dictionary = (IDictionary<string, object>)obj2;
                // Add throws if a row already holds a Count key.
                dictionary.Add("Count", bLL.Count());
            }
            return list;
        }

        [HttpPost]
        public JsonResult ClearAllInvalid()
        {
            // The current table from MvcContext is passed to a static cleanup.
            SubTableBLL.ClearAllInvalid(this.MvcContext.Table);
            TipsInfo obj = new TipsInfo();
            return this.Json(obj);
        }

        [HttpGet, CheckTable(TableType = TableTypeEnum.SubTable)]
        public ActionResult FormHtml()
        {
            return this.View();
        }
    }
}
