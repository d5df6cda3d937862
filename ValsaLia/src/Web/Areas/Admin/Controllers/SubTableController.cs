/*
 * Manages sub-table definitions in pa_sub_table, with UpdateTableFieldCacheFilter on the whole
 * controller. Delete takes a single id and goes through SubTableBLL. When an isadmin value is
 * sent, each listed sub table gets a Count of its records. ClearAllInvalid clears invalid data
 * across sub tables.
 */
using System.Web.Mvc;
using ValsaLia.Common;
using ValsaLia.Utils;
using ValsaLia.Utils.ORM;
using System.Collections.Generic;
using ValsaLia.Web.Controllers;
using ValsaLia.Web.Filter;
using ValsaLia.Web.Filter;
using ValsaLia.BLL;

namespace ValsaLia.Web.Areas.Admin.Controllers
{
    [UpdateTableFieldCacheFilter]
    public class SubTableController : DefaultBaseController
    {
        public SubTableController()
            : base("pa_sub_table", "System/Table/")
        {
            ListDataExecuted = ListExecuted;
        }

        public override JsonResult Delete(FormCollection form)
        {
            // Merges the form into Data and reads one id, so only a single sub table is deleted
            // per call.
            MvcContext.Data.Add(form);
            var id = StringHelper.Format<int>(MvcContext.Data["id"], "");
            var result= new SubTableBLL(MvcContext.DbContext).Delete(id);
            return Json(result);
        }

        IEnumerable<dynamic> ListExecuted(IEnumerable<dynamic> list)
        {
            // Without isadmin, the list is returned unchanged and no count queries run.
            if (string.IsNullOrEmpty(MvcContext.Data["isadmin"]))
            {
                return list;
            }
            else
            {
                foreach (var item in list)
                {
                    // Each row's Name is used as the table for a count query. Add throws if a row
                    // already has a Count key.
                    SubTableDataBLL bll = new SubTableDataBLL((string)item.Name, MvcContext.DbContext);
                    ((IDictionary<string, object>)item).Add("Count", bll.Count());
                }
                return list;
            }
        }

        /// <summary>
        /// 清除所有无效的子表数据
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public JsonResult ClearAllInvalid()
        {
            // Passes the controller's own Table to the static cleanup.
            SubTableBLL.ClearAllInvalid(MvcContext.Table);
            var tps = new TipsInfo();
            return Json(tps);
        }

        #region 子表自定义表单
        /// <summary>
        /// 更新子表单表单HTML
        /// </summary>
        /// <returns></returns>
        [CheckTable(TableType = TableTypeEnum.SubTable)]
        [HttpGet]
        public ActionResult FormHtml()
        {
            return View();
        }
        #endregion
    }
}
