/*
 * Manages the records in pa_attachment_table, where each record links an attachment table to a
 * parent table. The constructor wires three private methods into base-class hooks: DropTable for
 * delete, TongjiData to post-process list rows, and CheckState for edit. Add is overridden so that
 * a parent table that already has an attachment table is turned away before anything is created.
 * The hooks read request values from MvcContext.Data and write their outcome into
 * MvcContext.TipsInfo.
 */
using ValsaLia.Common;
using ValsaLia.Utils;
using ValsaLia.Web.Filter;
using ValsaLia.Web.Filter;
using System.Collections.Specialized;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using ValsaLia.BLL;
namespace ValsaLia.Web.Areas.Admin.Controllers
{
    [UpdateTableFieldCacheFilter]
    public class AttachmentTableController : DefaultBaseController
    {
        public AttachmentTableController() : base("pa_attachment_table", "System/Table/")
        {
            // Deleting a record goes through AttachmentTableBLL.DropTable, so the BLL's TipsInfo
            // replaces the current one.
            this.DeleteExecuting = this.DropTable;
            ListDataExecuted = this.TongjiData;
            EditExecuting = CheckState;
        }

        /// <summary>
        /// Passes the parent table and the old and new state, both parsed to int, to the BLL. The
        /// TipsInfo it returns replaces MvcContext.TipsInfo, so it carries the verdict on the state
        /// change.
        /// </summary>
        private void CheckState()
        {
            AttachmentTableBLL bll = new AttachmentTableBLL(MvcContext.DbContext);
            string parentTable = MvcContext.Data["ParentTable"];
            int oldState = MvcContext.Data["oldState"].Format<int>();
            int state = MvcContext.Data["state"].Format<int>();
            MvcContext.TipsInfo = bll.CheckState(parentTable, oldState, state);
        }

        /// <summary>
        /// Writes TipsInfo only when the parent already has an attachment table. Otherwise TipsInfo
        /// is left as it was, and Add relies on its State still being 1.
        /// </summary>
        void CheckExists()
        {
            //是否存在父级表
            string parent = MvcContext.Data["ParentTable"];
            AttachmentTableBLL bll = new AttachmentTableBLL(MvcContext.DbContext);
            if (bll.IsExistsByParentTable(parent))
            {
                MvcContext.TipsInfo.State = 0;
                MvcContext.TipsInfo.Msg = "当前父级表已经添加了附件表,请不要重复添加";
            }
        }

        [HttpPost]
        public override JsonResult Add(FormCollection form)
        {
            // This must come before CheckExists, which reads ParentTable from MvcContext.Data
            // rather than from the form argument.
            MvcContext.Data = form;
            this.CheckExists(); 
            TipsInfo tipsInfo = MvcContext.TipsInfo;
            // The table is created only when no duplicate was found. In the duplicate case State
            // is 0 and the message goes back unchanged. The CreateAttachmentTable result is not
            // used, so the reply is the TipsInfo from the check.
            if (tipsInfo.State == 1)
            {
                string parent_table = form["ParentTable"];
                string remark = form["Remark"];
                AttachmentTableBLL bll = new AttachmentTableBLL(MvcContext.DbContext);
                bll.CreateAttachmentTable(parent_table, remark);
            }
            return Json(tipsInfo);
        }

        /// <summary>
        /// Adds an attachment count per row only when showCount is "1"; any other value, or a
        /// missing one, returns the rows unchanged.
        /// </summary>
        IEnumerable<object> TongjiData(IEnumerable<object> listData)
        {
            NameValueCollection form =  MvcContext.Data;
            string showCount = form["showCount"];
            if (showCount == "1")
            {
                //统计当前表包含多少附件
                var bll = new AttachmentTableBLL(MvcContext.DbContext);
                // The query is deferred, so DataCount runs once per row when the result is
                // enumerated (20 rows means 20 calls). Because access is dynamic, a row that lacks
                // one of these properties throws at run time.
                return from dynamic c in listData
                       select new
                       {
                           Id = c.Id,
                           Name = c.Name,
                           Thedate = c.Thedate,
                           ParentTable = c.ParentTable,
                           Remark = c.Remark,
                           State = c.State,
                           AttachCount = bll.DataCount(c.Id)
                       };
            }
            return listData;
        }

        private void DropTable()
        {
            NameValueCollection form = MvcContext.Data;
            AttachmentTableBLL bll = new AttachmentTableBLL(MvcContext.DbContext);
            // The record to drop is picked by the form's "id" field.
            MvcContext.TipsInfo = bll.DropTable(form["id"].Format<int>());
        }

        [HttpPost]
        public JsonResult ClearAllInvalid()
        {
            // The static call works on MvcContext.Table, and the reply is the TipsInfo already in
            // MvcContext, unchanged.
            AttachmentTableBLL.ClearAllInvalid(MvcContext.Table);
            return Json(MvcContext.TipsInfo);
        }
    }
}
