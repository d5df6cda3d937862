/*
 * Serves the admin pages for the attachment table. The constructor registers GetWhere as the list
 * hook, and GetWhere turns query-string filters into a SQL condition stored on
 * MvcContext.SqlCondition. Delete, SetState and ClearInvalidData each build an AttachmentDataBLL
 * over a table and the shared MvcContext.DbContext, run one operation, and return
 * MvcContext.TipsInfo as JSON.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Collections.Specialized;
using ValsaLia.Utils;
using System.Text.RegularExpressions;
using ValsaLia.Common;
using ValsaLia.BLL;

namespace ValsaLia.Web.Areas.Admin.Controllers
{
    public class AttachmentDataAdminController : DefaultBaseController
    {
        public AttachmentDataAdminController()
            : base("", "System/Table/AttachmentTable/")
        {
            MvcContext.TableType = TableTypeEnum.AttachmentTable;//附件表
            // Assigning ListDataExecuting lets the base controller call GetWhere when it builds
            // list data, so the filter is set before the query runs.
            this.ListDataExecuting = new Action(GetWhere);
        }
        #region 事件
        /// <summary>
        /// 数据查询条件
        /// </summary>
        public void GetWhere()
        {
            NameValueCollection querys = Request.QueryString;
            // Conditions are appended in a fixed order: state, then date range, then keyword. Each
            // later part adds " and " only when the string is already non-empty, so a request with
            // no filters leaves the condition empty.
            string filterParam = "";
            //状态
            string fState = querys["state"];
            // Only an integer state is used. For example, state=1 gives [state]=1, while state=abc
            // adds nothing.
            if (!string.IsNullOrEmpty(fState) && StringHelper.IsInt(fState))
            {
                filterParam += "[state]=" + fState;
            }
            //时间查询条件
            if (!string.IsNullOrEmpty(querys["thedate"]))
            {
                // The value must split on " - " into exactly two parts that both pass IsDate. Any
                // other shape adds no date condition.
                string[] timgRange = Regex.Split(querys["thedate"], " - ", RegexOptions.IgnoreCase);
                if (timgRange.Length == 2 && StringHelper.IsDate(timgRange[0]) && StringHelper.IsDate(timgRange[1]))
                {
                    if (filterParam != "") { filterParam += " and "; }
                    filterParam += "thedate between '" + timgRange[0] + "' and '" + timgRange[1] + "'";
                }
            }
            //模糊查询条件
            string searchField = querys["searchField"];
            string[] searchFields = new string[] { "username", "name", "parentField", "path" };
            string searchKeyword = querys["searchKeyword"];
            // The field name goes into the SQL as a column name, so it is accepted only from this
            // fixed list. The keyword goes through SqlFormat and is wrapped in % for a contains
            // match.
            if (searchFields.Contains(searchField) && !string.IsNullOrEmpty(searchKeyword))
            {
                if (filterParam != "") { filterParam += " and "; }
                filterParam += "[" + searchField + "] like '%" + StringHelper.SqlFormat(searchKeyword) + "%'";
            }

            MvcContext.SqlCondition = filterParam;
        }
        /// <summary>
        /// 删除表数据
        /// </summary>
        /// <param name="form"></param>
        /// <returns></returns>
        public override JsonResult Delete(FormCollection form)
        {
            TipsInfo tipsInfo = MvcContext.TipsInfo;
            new AttachmentDataBLL(MvcContext.Table, MvcContext.DbContext).Delete(form["ids"]);
            return Json(tipsInfo);
        }
        /// <summary>
        /// 审核
        /// </summary>
        /// <param name="ids">多个id以‘,’隔开</param>
        /// <returns></returns>
        public JsonResult SetState(string ids,int state)
        {
            TipsInfo tipsInfo = MvcContext.TipsInfo;
            // According to the doc comment, ids is a comma-separated list, and every listed row
            // gets the same state value.
            new AttachmentDataBLL(MvcContext.Table, MvcContext.DbContext).SetState(ids, state);
            return Json(tipsInfo);
        }
        [HttpPost]
        public JsonResult ClearInvalidData(string table)
        {
            // Unlike Delete and SetState, this action takes the table name from the request
            // parameter rather than from MvcContext.Table.
            new AttachmentDataBLL(table, MvcContext.DbContext).ClearInvalidData();
            return Json(MvcContext.TipsInfo);
        }
        #endregion
    }
}
