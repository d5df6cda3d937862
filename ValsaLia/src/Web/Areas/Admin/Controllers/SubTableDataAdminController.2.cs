/*
 * Admin controller for the rows of a sub-table, set up with an empty base table name and TableType
 * SubTable, with custom fields and attachments included. List requests are filtered by an optional
 * integer state and, when searchField is username, by a LIKE match on username. Other actions set
 * the state of several rows, clear invalid data in a transaction and return the row count.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using ValsaLia.Common;
using System.Collections.Specialized;
using ValsaLia.BLL;
using ValsaLia.Utils;
using ValsaLia.Web.Common;
using ValsaLia.Web.Filter;

namespace ValsaLia.Web.Areas.Admin.Controllers
{
    [CheckTable(TableType = TableTypeEnum.SubTable)]
    public class SubTableDataAdminController : DefaultBaseController
    {
        #region 构造函数

        public SubTableDataAdminController()
            : base("", "System/Table/SubTable/")
        {
            MvcContext.TableType = TableTypeEnum.SubTable;
            MvcContext.IncludeCustomField = true;
            MvcContext.IncludeAttachments = true;
            ListDataExecuting = GetWhere;
            EditViewName = "Edit";
        }

        #endregion

        public void GetWhere()
        {
            NameValueCollection query = Request.QueryString;
            string where = "";
            string state = query["state"];
            string searchKeyword = StringHelper.Format<string>(Request.QueryString["searchKeyword"], "");
            // State goes into the SQL only after IsInt passes; for example, state=2 gives
            // [state]=2.
            if (!string.IsNullOrEmpty(state) && StringHelper.IsInt(state))
            {
                where += "[state]=" + state;
            }
            // The keyword must pass IsUserName, and searchField must equal username in any letter
            // case.
            if (StringHelper.IsUserName(searchKeyword) && StringHelper.Format<string>(query["searchField"], "").ToLower() == "username")
            {
                // The keyword is sent as a parameter wrapped in %, so "abc" becomes "%abc%" and
                // matches anywhere in the name.
                MvcContext.DbContext.AddDbParamter(
                    "@username"
                    , "%" + searchKeyword + "%"
                    , -1
                    );
                // The joiner is only added when a state condition already exists.
                if (!string.IsNullOrEmpty(where))
                {
                    where += " and ";
                }
                where += " username like @username";
            }
            // Becomes an empty string when neither filter applies.
            MvcContext.SqlCondition = where;
        }

        public JsonResult SetState(string ids, int state)
        {
            // The response is the context's TipsInfo; SetState has no result that is used here.
            TipsInfo tips = MvcContext.TipsInfo;
            SubTableDataBLL subTableDataBLL = new SubTableDataBLL(MvcContext.Table, MvcContext.DbContext);
            subTableDataBLL.SetState(ids, state);
            return Json(tips);
        }

        [HttpPost]
        public JsonResult ClearInvalidData(FormCollection form)
        {
            MvcContext.Data = form;

            SubTableDataBLL subTableDataBLL = new SubTableDataBLL(MvcContext.Table, MvcContext.DbContext);
            TipsInfo tips = MvcContext.TipsInfo;
            // ClearInvalidData gets the whole MvcContext, including the posted form. The context
            // is disposed at the end of the block, and an exception skips the commit.
            using (MvcContext.DbContext)
            {
                MvcContext.DbContext.TransactionBegin();
                tips = subTableDataBLL.ClearInvalidData(MvcContext);
                MvcContext.DbContext.TransactionCommit();
            }
            return Json(tips);
        }
         
        [HttpGet]
        public JsonResult GetCount()
        {
            SubTableDataBLL subTableDataBLL = new SubTableDataBLL(MvcContext.Table, MvcContext.DbContext);
            // MVC needs AllowGet to return JSON to a GET request.
            return Json(subTableDataBLL.Count(), JsonRequestBehavior.AllowGet);
        } 
    }
}
