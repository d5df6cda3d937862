/*
 * Admin controller for the attachment table. The constructor marks the context as the attachment
 * table type and registers GetWhere as the list hook. GetWhere turns query-string filters into a
 * SQL condition string stored in MvcContext.SqlCondition. Delete, SetState and ClearInvalidData
 * each build an AttachmentDataBLL, pass it the ids, a state or a table name, and return the
 * context's TipsInfo as JSON.
 */
using ValsaLia.BLL;
using ValsaLia.Common;
using ValsaLia.Utils;
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web.Mvc;

namespace ValsaLia.Web.Areas.Admin.Controllers
{
    /// <summary>
    /// 附件表管理
    /// </summary>
    public class AttachmentDataAdminController : DefaultBaseController
	{
        /// <summary>
        /// 构造函数
        /// </summary>
        public AttachmentDataAdminController()
            : base("", "System/Table/AttachmentTable/")
        {
            MvcContext.TableType = TableTypeEnum.Attachment;
            // GetWhere is assigned as the ListDataExecuting hook. Its only output is
            // MvcContext.SqlCondition, so list requests are filtered through that value.
            ListDataExecuting = GetWhere;
        }

        /// <summary>
        /// where
        /// </summary>
        /// <returns></returns>
        public void GetWhere()
        {
            NameValueCollection queryString = Request.QueryString;
            string where = "";

            string stateStr = queryString["state"];
            // state enters the condition unquoted, so it is used only when it passes
            // StringHelper.IsInt. For example, state=1 yields [state]=1.
            if (!string.IsNullOrEmpty(stateStr) && StringHelper.IsInt(stateStr))
            {
                where = where + "[state]=" + stateStr;
            }

            if (!string.IsNullOrEmpty(queryString["thedate"]))
            {
                // The range must be two parts separated by " - ", and both parts must pass IsDate.
                // If the split does not give exactly two valid dates, the whole date filter is
                // dropped.
                string[] dates = Regex.Split(queryString["thedate"], " - ", RegexOptions.IgnoreCase);
                if (dates.Length == 2 && StringHelper.IsDate(dates[0]) && StringHelper.IsDate(dates[1]))
                {
                    // " and " is prepended only when an earlier clause exists, so the condition
                    // never starts with a connector.
                    if (where != "")
                    {
                        where += " and ";
                    }

                    where = where + "thedate between '" + dates[0] + "' and '" + dates[1] + "'";
                }
            }

            string searchField = queryString["searchField"];
            // searchField is placed inside brackets as a column name, so only these four values
            // are accepted. The keyword goes through StringHelper.SqlFormat and is wrapped in %
            // for a contains match.
            string[] searchWhereField = { "username", "name", "parentField", "path" };
            string searchKeyword = queryString["searchKeyword"];
            if (searchWhereField.Contains(searchField) && !string.IsNullOrEmpty(searchKeyword))
            {
                if (where != "")
                {
                    where += " and ";
                }

                where = where + "[" + searchField + "] like '%" + StringHelper.SqlFormat(searchKeyword) + "%'";
            }
            // The condition stays an empty string when no filter is valid.
            MvcContext.SqlCondition = where;
        }

        /// <summary>
        /// 删除
        /// </summary>
        /// <param name="form">提交的表单</param>
        /// <returns>json</returns>
        public override JsonResult Delete(FormCollection form)
        {
            TipsInfo tips = MvcContext.TipsInfo;

            AttachmentDataBLL entityBLL = new AttachmentDataBLL(MvcContext.Table, MvcContext.DbContext);
            // The raw ids form value is passed to the BLL unchanged.
            entityBLL.Delete(form["ids"]);

            return Json(tips);
        }

        /// <summary>
        /// 设置状态
        /// </summary>
        /// <param name="ids">编号</param>
        /// <param name="state">状态</param>
        /// <returns>json</returns>
        public JsonResult SetState(string ids, int state)
        {
            TipsInfo tips = MvcContext.TipsInfo;

            AttachmentDataBLL entityBLL = new AttachmentDataBLL(MvcContext.Table, MvcContext.DbContext);
            entityBLL.SetState(ids, state);

            return Json(tips);
        }

        /// <summary>
        /// 清理无效数据
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public JsonResult ClearInvalidData(string table)
        {
            // Unlike Delete and SetState, this takes the table name from the posted parameter
            // rather than from MvcContext.Table.
            AttachmentDataBLL entityBLL = new AttachmentDataBLL(table, MvcContext.DbContext);
            entityBLL.ClearInvalidData();
            return Json(MvcContext.TipsInfo);
        }
	}
}
