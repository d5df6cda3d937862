/*
 * Manages category table definitions stored in pa_category_table through the base controller's
 * generic actions. OnAdded is registered as the AddExecuted callback and passes the shared context
 * to CategoryTableBLL.Add, while Delete runs the BLL delete inside a transaction on the context's
 * database.
 */
using System.Web;
using System.Web.Mvc;
using ValsaLia.Utils;
using ValsaLia.BLL;
using ValsaLia.Common;
using ValsaLia.Utils.ORM;
using ValsaLia.Web.Filter;
using ValsaLia.Web.Filter;

namespace ValsaLia.Web.Areas.Admin.Controllers
{
    /// <summary>
    /// 内容模型管理
    /// </summary>
    [UpdateTableFieldCacheFilter]
    [CheckAddTable]
    public class CategoryTableController : DefaultBaseController
    {
        public CategoryTableController()
            : base("pa_category_table", "System/Table/")
        {
            // The base controller calls this delegate, so the extra BLL work runs alongside its
            // own add step.
            AddExecuted = OnAdded;
            CheckRepeatFieldDic.Add("name", "表名");
        }

        private void OnAdded()
        {
            var bll = new CategoryTableBLL(MvcContext.DbContext);
            bll.Add(MvcContext);
        }

        [HttpPost]
        public override JsonResult Delete(FormCollection form)
        {
            int id = StringHelper.Format<int>(form["id"], "");
            using (var db = MvcContext.DbContext)
            {
                var bll = new CategoryTableBLL(db);
                db.TransactionBegin();
                MvcContext.TipsInfo = bll.Delete(id);                    
                // The commit happens only when the BLL reports State 1. Any other state leaves the
                // transaction uncommitted when the using block disposes the context.
                if (MvcContext.TipsInfo.State == 1)
                {
                    db.TransactionCommit();
                }
            }
            // The response is exactly the TipsInfo the BLL produced, whether or not it was
            // committed.
            return Json(MvcContext.TipsInfo);
        }

    }
}
