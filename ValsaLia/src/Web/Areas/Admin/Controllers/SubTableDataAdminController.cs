/*
 * Manages rows of one sub table chosen per request. The base gets an empty table name and the
 * class carries CheckTable for SubTable. The list is filtered by state and by a username keyword.
 * Other actions set state in bulk, clear invalid rows in a transaction and return the row count.
 */
using ValsaLia.Common;
using ValsaLia.BLL;
using System.Web.Mvc;
using ValsaLia.Utils;
using ValsaLia.Web.Filter;
using ValsaLia.Web.Controllers;
using ValsaLia.Utils.ORM;


namespace ValsaLia.Web.Areas.Admin.Controllers
{
    /// <summary>
    /// 自定义表 - 子表管理
    /// </summary>
    [CheckTable(TableType = TableTypeEnum.SubTable)]

    public class SubTableDataAdminController : DefaultBaseController
    {
        public SubTableDataAdminController()
            : base("", "System/Table/SubTable/")
        {
            MvcContext.TableType = TableTypeEnum.SubTable;

            MvcContext.IncludeCustomField = true;
            MvcContext.IncludeAttachments = true;
            ListDataExecuting = GetWhere;
            EditViewName = "Edit";

        }


        public void GetWhere()
        {
            var collection = Request.QueryString;
            string sqlCondition = "";

            var state = collection["state"];
            var searchKeyword = StringHelper.Format<string>(Request.QueryString["searchKeyword"], "");

            // For example, state=1&searchField=UserName&searchKeyword=tom gives "[state]=1 and
            // username like @username" with @username set to "%tom%". State is inserted only when
            // it is an integer, while the keyword is always sent as a parameter.
            if (!string.IsNullOrEmpty(state) && StringHelper.IsInt(state))
            {
                sqlCondition += "[state]=" + state;
            }
            // searchField is lowercased, so any casing of "username" matches. The keyword must
            // also pass IsUserName.
            if (StringHelper.IsUserName(searchKeyword) && StringHelper.Format<string>(collection["searchField"], "").ToLower() == "username")
            {
                MvcContext.DbContext.AddDbParamter("@username", "%"+searchKeyword +"%");
                if (!string.IsNullOrEmpty(sqlCondition))
                {
                    sqlCondition += " and ";
                }
                sqlCondition += " username like @username";
            }

            MvcContext.SqlCondition = sqlCondition;

        }

        /// <summary>
        /// 批量设置记录的状态
        /// </summary>
        /// <param name="ids"></param>
        /// <param name="state"></param>
        /// <returns></returns>
        public JsonResult SetState(string ids, int state)
        {
            // The tips object is taken before SetState, and SetState's result is not read, so the
            // response is whatever MvcContext.TipsInfo holds.
            var tps = MvcContext.TipsInfo;

            var bll = new SubTableDataBLL(MvcContext.Table, MvcContext.DbContext);
            bll.SetState(ids, state);

            return Json(tps);
        }


        [HttpPost]
        public JsonResult ClearInvalidData(FormCollection form)
        {
            MvcContext.Data = form;
            var bll = new SubTableDataBLL(MvcContext.Table, MvcContext.DbContext);
            var tps = MvcContext.TipsInfo;

            // The using block disposes MvcContext.DbContext, which the BLL above also holds, so
            // nothing should use the context afterwards. If ClearInvalidData throws, the commit is
            // skipped.
            using (MvcContext.DbContext)
            {
                MvcContext.DbContext.TransactionBegin();

                //清除无效数据
                tps = bll.ClearInvalidData(MvcContext);

                MvcContext.DbContext.TransactionCommit();


            }

            return Json(tps);
        }


        /// <summary>
        /// 获取子表数据条数
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        public JsonResult GetCount()
        {
            var bll = new SubTableDataBLL(MvcContext.Table, MvcContext.DbContext);
            // AllowGet is required because MVC's Json refuses GET requests by default.
            return Json(bll.Count(),JsonRequestBehavior.AllowGet);
        }

    }


}
