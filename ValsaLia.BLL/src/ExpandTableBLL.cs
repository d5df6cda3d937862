/*
 * Manages the registry of extension tables kept in the pa_expand_table table. Creating and
 * renaming hand the work to TableDAL with the Expand table type, using the request's own database
 * context. Lookups read cached rows through the class's own context and match table names without
 * regard to case. Deleting removes the table by name through TableDAL, and only when that reports
 * State 1 does it also delete the pa_expand_classify rows that share the table id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using ValsaLia.Utils;
using ValsaLia.DAL;
using ValsaLia.Common;
using ValsaLia.Utils.ORM;

namespace ValsaLia.BLL
{
    public class ExpandTableBLL
    {
        /// <summary>
        /// Context set in the constructor and used by every lookup and by Delete; Add and
        /// ModifyName use context.DbContext instead.
        /// </summary>
        private DataBaseContext _DbContext = null;
        private string _Table = null;
        public ExpandTableBLL()
        {
            _Table = "pa_expand_table";
            _DbContext = DbHelper.DbContext();
        }
        /// <summary>
        /// A name that fails StringHelper.IsStr throws, but a failed TableDAL.Add does not: it sets
        /// TipsInfo.State to 0 and a failure message for the caller to read.
        /// </summary>
        public void Add(MvcControllerContext context)
        {
            var data = context.Data;
            //设置表名
            string tableName = StringHelper.Format(data["name"], "");
            if (!StringHelper.IsStr(tableName))
            {
                throw new Exception("无效的name参数！");
            }
            // The whole request data is passed on, not just the checked name, so TableDAL reads
            // any other fields it needs from it.
            if (!new TableDAL().Add(context.DbContext, data, TableTypeEnum.Expand))
            {
                context.TipsInfo.State = 0;
                context.TipsInfo.Msg = "添加失败！";
            }
        }
        /// <summary>
        /// Both names are checked before any DAL call, so an invalid newName throws before anything
        /// is renamed.
        /// </summary>
        public TipsInfo ModifyName(MvcControllerContext context)
        {
            var data = context.Data;
            string oldName = StringHelper.Format(data["oldName"], "");
            string newName = StringHelper.Format(data["newName"], "");
            if (!StringHelper.IsStr(oldName))
            {
                throw new Exception("无效的oldName参数！");
            }
            if (!StringHelper.IsStr(newName))
            {
                throw new Exception("无效的newName参数！");
            }
            TableDAL tableDal = new TableDAL();
            // The DAL result replaces context.TipsInfo rather than being merged into it, and the
            // same object is returned.
            context.TipsInfo = tableDal.ModidyName(context.DbContext, oldName, newName, TableTypeEnum.Expand, false);
            return context.TipsInfo;
        }
        /// <summary>
        /// 获取列表
        /// </summary>
        /// <returns></returns>
        public IEnumerable<dynamic> GetList()
        {
            return _DbContext.CacheQuery(_Table);
        }
        /// <summary>
        /// 根据SiteId站点ID获取数据
        /// </summary>
        /// <param name="siteId"></param>
        /// <returns></returns>
        public IEnumerable<dynamic> GetListBySite(int siteId)
        {
            // Only Id, Name and Remark are projected for each matching row.
            return _DbContext.CacheQuery(_Table, c => c.SiteId == siteId).Select(c => new { c.Id, c.Name, c.Remark });
        }
        /// <summary>
        /// 检测表是否存在
        /// </summary>
        /// <param name="tableName"></param>
        /// <param name="cache"></param>
        /// <returns></returns>
        public bool IsExists(string tableName, bool cache = true)
        {
            // A name that fails IsStr returns false without any query.
            if (StringHelper.IsStr(tableName))
            {
                // true checks cached rows with a case-insensitive compare; false asks the database
                // for a row whose name column equals the value.
                if (cache)
                {
                    var result = _DbContext.CacheQuery(_Table, c => ((string)c.Name).Equals(tableName, StringComparison.OrdinalIgnoreCase));
                    return result.Count() > 0;
                }
                else
                {
                    return _DbContext.IsExists(_Table, "name", tableName);
                }
            }
            return false;
        }
        /// <summary>
        /// Unlike the name overload, this one skips the cache by default.
        /// </summary>
        public bool IsExists(int tableId, bool cache = false)
        {
            if (cache)
            {
                var result = _DbContext.CacheQuery(_Table, c => c.Id == tableId);
                return result.Count() > 0;
            }
            else
            {
                return _DbContext.IsExists(_Table, "id", tableId);
            }
        }
        /// <summary>
        /// 根据表名获取表ID
        /// </summary>
        /// <param name="tableName"></param>
        /// <returns></returns>
        public int GetTableId(string tableName)
        {
            var data = _DbContext.CacheQuery(_Table, c => ((string)c.Name).Equals(tableName, StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
            if (data == null)
            {
                // 0 stands for no matching table.
                return 0;
            }
            return data.Id;
        }
        /// <summary>
        /// 根据ID返回数据表全名
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public string GetTable(int id)
        {
            var data = _DbContext.CacheQuery(_Table, c => c.Id == id).FirstOrDefault();
            if (data == null)
            {
                // null when no cached row has this id.
                return null;
            }
            return data.Name;
        }
        public string GetRemark(string tableName)
        {
            var data = _DbContext.CacheQuery(_Table, c => ((string)c.Name).Equals(tableName, StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
            if (data == null)
            {
                return null;
            }
            return data.Remark;
        }
        /// <summary>
        /// 获取表数据
        /// </summary>
        /// <param name="tableId"></param>
        /// <returns></returns>
        public dynamic GetData(int tableId)
        {
            return _DbContext.CacheQuery(_Table, c => c.Id == tableId).FirstOrDefault();
        }
        /// <summary>
        /// 返回列表信息
        /// </summary>
        /// <param name="ids"></param>
        /// <returns></returns>
        public IEnumerable<dynamic> GetList(string ids)
        {
            if (string.IsNullOrEmpty(ids))
            {
                // An empty input becomes "0", so the filter still gets one value to compare
                // against.
                ids = "0";
            }
            ids = StringHelper.Unique<int>(ids, "");
            var arrIds = ids.Split(',');
            // Each row's Id is turned to text and compared with the comma-split parts, so "3,5"
            // selects rows 3 and 5; the results are ordered by Xuhao.
            return _DbContext.CacheQuery(_Table, c => arrIds.Contains((string)c.Id.ToString())).OrderBy(c => c.Xuhao);
        }

        public dynamic GetData(string name)
        {
            return _DbContext.CacheQuery(_Table, c => ((string)c.Name).Equals(name, StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
        }
        /// <summary>
        /// 删除扩展表
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public TipsInfo Delete(int id)
        {
            // The name comes from the cache, so the table row must be found there for the delete
            // to target it.
            string tableName = this.GetTable(id);
            var result = new TableDAL().Delete(_DbContext, tableName, TableTypeEnum.Expand);
            // Classify rows are cleared only after the table delete succeeds, so a failed delete
            // leaves them in place.
            if (result.State == 1)
            {
                // Binds the @tableId parameter used by the where clause on the next line.
                _DbContext.SetDbParamter("tableId", id);
                _DbContext.Delete("pa_expand_classify", "tableId=@tableId");
            }
            return result;
        }
    }
}
