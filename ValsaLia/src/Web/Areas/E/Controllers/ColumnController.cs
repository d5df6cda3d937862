/*
 * Serves column data as JSON for a table chosen by query string. GetTree takes the table id from
 * tableId, or from the table name when the id is missing, and ranks the caller as visitor, user or
 * admin. It then passes both to ColumnBLL for tree options. GetList picks an overload from tableId
 * and uid. Each overload gets a comma-separated id string, queries matching pa_column rows and
 * trims them through Select.
 */
using ValsaLia.BLL;
using ValsaLia.Common;
using ValsaLia.Utils;
using ValsaLia.Utils.ORM;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;

namespace ValsaLia.Web.Areas.E.Controllers
{
    public class ColumnController : BaseController
    {
        /// <summary>
        /// Table name both GetList overloads pass to QueryToDynamic.CacheQuery.
        /// </summary>
        private string _Table = "pa_column";
        /// <summary>
        /// 获取下拉树
        /// </summary>
        [HttpGet]
        public JsonResult GetTree()
        {
            IEnumerable<TreeOptionsItem> data = new List<TreeOptionsItem>();
            var table = Request.QueryString["table"];
            int table_id = StringHelper.Format<int>(Request.QueryString["tableId"]);
            var dbContext = DbHelper.DbContext();
            // With neither a positive id nor a name, an empty list is returned and no lookup is
            // made.
            if (table_id <= 0 && string.IsNullOrEmpty(table))
            {
                return Json(data);
            }
            // A positive tableId wins over the name; for example, tableId=0 with table set
            // resolves the id through GetTableId.
            if (table_id <= 0 && !string.IsNullOrEmpty(table))
            {
                InfoTableBLL tableBll = new InfoTableBLL(dbContext);
                table_id = tableBll.GetTableId(table);
            }
            FromEnum fromEnum = FromEnum.Visitor;
            CurrentUser user = new LoginingUserBLL(dbContext).Get();
            if (user != null)
            {
                // Any role ids or super-admin status gives Admin even when Uid is 0. A user with
                // no roles needs a positive Uid to become User; otherwise the caller stays
                // Visitor.
                if (!string.IsNullOrEmpty(user.RoleIds) || user.IsSuperAdmin)
                {
                    fromEnum = FromEnum.Admin;
                }
                else if (user.Uid > 0)
                {
                    fromEnum = FromEnum.User;
                }
            }
            data = new ColumnBLL(dbContext).GetInfoColumnOptions(table_id, user, fromEnum);
            return Json(data);
        }

        [HttpGet]
        public JsonResult GetList()
        {
            //获取授权过的可访问栏目
            int table_id = StringHelper.Format<int>(Request.QueryString["tableId"]);
            int uid = StringHelper.Format<int>(Request.QueryString["uid"]);
            // Both values positive scopes the ids to that uid; tableId alone uses the table-wide
            // id list.
            if (table_id > 0 && uid > 0)
            {
                return GetList(table_id, uid);
            }
            if (table_id > 0)
            {
                return GetList(table_id);
            }
            // Without a positive tableId this returns null instead of a JsonResult.
            return null;
        }

        private JsonResult GetList(int table_id, int uid)
        {
            var data = new List<object>();
            var dbContext = DbHelper.DbContext();
            var ids = new ColumnBLL(dbContext).GetColumnIds(table_id, uid); 
            // Duplicate ids are removed before splitting, so "3,5,3" is treated as "3,5".
            ids = StringHelper.Unique<int>(ids);
            if (string.IsNullOrEmpty(ids))
            {
                //没有授权栏目
                return Json(null);
            }
            var arrIds = ids.Split(',');
            // Row ids are compared as strings against the split parts.
            data = QueryToDynamic.CacheQuery(dbContext, _Table, c => arrIds.Contains((string)c.Id.ToString())).ToList();
            data = Select(data);
            return Json(data);
        }

        private JsonResult GetList(int table_id)
        {
            var data = new List<object>();
            var dbContext = DbHelper.DbContext();
            var ids = new ColumnBLL(dbContext).GetColumnIds(table_id);
            ids = StringHelper.Unique<int>(ids);
            if (string.IsNullOrEmpty(ids))
            {
                //没有授权栏目
                return Json(null);
            }
            var arrIds = ids.Split(',');
            data = QueryToDynamic.CacheQuery(dbContext, _Table, c => arrIds.Contains((string)c.Id.ToString())).ToList();
            data = Select(data);
            return Json(data);
        }
        /// <summary>
        /// Keeps six fields per row and renames them to lower camel case for the JSON output.
        /// </summary>
        private List<dynamic> Select(IEnumerable<dynamic> dataList)
        {
            dataList = dataList.Select(c => new
            {
                name = c.Name,
                level = c.Level,
                parentId = c.ParentId,
                id = c.Id,
                isFinal = c.IsFinal,
                xuhao = c.Xuhao
            });
            return dataList.ToList();
        }
    }
}
