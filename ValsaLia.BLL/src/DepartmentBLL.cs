/*
 * Reads department rows from the pa_department table and shapes them for lookups, a nested tree
 * and dropdown options. Most methods start from GetList, a cached query sorted by Xuhao, and
 * filter it in memory. LoadList instead runs an uncached query and prefixes each selected row's
 * name with its ancestors' names. No method writes to the database.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using ValsaLia.Common;
using ValsaLia.Utils;
using ValsaLia.Utils.ORM;

namespace ValsaLia.BLL
{
    /// <summary>
    /// 部门
    /// </summary>
    public class DepartmentBLL
    {
        private DataBaseContext _DbContext;
        private string _Table = "pa_department";
        /// <summary>
        /// 子实例化
        /// </summary>
        /// <param name="dbContext"></param>
        public DepartmentBLL(DataBaseContext dbContext = null)
        {
            // A context passed in is reused; otherwise DbHelper.DbContext() supplies one.
            _DbContext = dbContext ?? DbHelper.DbContext();
        }
        /// <summary>
        /// 获取列表
        /// </summary>
        /// <returns></returns>
        public IEnumerable<dynamic> GetList()
        {
            var list = QueryToDynamic.CacheQuery(_DbContext, _Table);
            // GetData, IsExists and GetOptions all inherit this ascending Xuhao order.
            list = list.OrderBy(c => c.Xuhao);
            return list;
        }
        /// <summary>
        /// 获取数据
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public dynamic GetData(int id)
        {
            // Zero or negative ids return null without reading the cache.
            if (id <= 0)
            {
                return null;
            }
            return GetList().Where(c => c.Id == id).FirstOrDefault();
        }
        /// <summary>
        /// 加载下拉列表同级数据
        /// </summary>
        /// <param name="ids"></param>
        /// <returns></returns>
        public IEnumerable<dynamic> LoadList(string ids)
        {
            var list = QueryToDynamic.Query(_DbContext, _Table, "*", null, "xuhao");
            Func<dynamic, bool> condition;
            // The de-duplicated string is then treated as a single int, a comma list, or empty.
            ids = StringHelper.Unique<int>(ids, "", true);//unique
            if (StringHelper.IsInt(ids))
            {
                // Ids are compared as strings, so "7" matches the row whose Id is 7.
                condition = (c => c.Id.ToString() == ids);
            }
            else if (!string.IsNullOrEmpty(ids))
            {
                string[] arrIds = ids.Split(',');
                condition = (c => arrIds.Contains((string)c.Id.ToString()));
            }
            else
            {
                // With no ids, the filter keeps only rows whose Id is 0.
                condition = (c => c.Id == 0);
            }
            list = LoadLevelData(list.Where(condition));
            return list;
        }
        /// <summary>
        /// 加载数据
        /// </summary>
        /// <param name="dataList"></param>
        private IEnumerable<dynamic> LoadLevelData(IEnumerable<dynamic> dataList)
        {
            foreach (var item in dataList)
            {
                // Each row's ancestor ids are looked up so their names can be fetched in order.
                string parentCacheIds = CommonDataHelper.GetCacheParentIds(_Table, (int)item.Id, null);
                List<string> nameArr = CommonDataHelper.GetParentNodeName(_Table, "name", parentCacheIds, true);
                if (nameArr.Count > 0)
                {
                    // The row's Name is overwritten in place, so a row "C" under "A" and "B"
                    // becomes "A>B>C".
                    item.Name = string.Join(">", nameArr) + ">" + item.Name;
                }
            }
            return dataList;
        }

        /// <summary>
        /// 根据id获取标题
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public string GetName(int id)
        {
            // Unlike GetData, this method has no guard on the id, and it returns null when no row
            // matches.
            dynamic data = QueryToDynamic.CacheQuery(_DbContext, _Table, c => c.Id == id).FirstOrDefault();
            if (data != null)
            {
                return data.Name;
            }
            return null;
        }
        /// <summary>
        /// 判断是否记录存在
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public bool IsExists(int id)
        {
            // Only zero short-circuits; a negative id still searches the list.
            if (id == 0)
            {
                return false;
            }
            var data = GetList().Where(c => c.Id == id).FirstOrDefault();
            return data != null;
        }
        /// <summary>
        /// 获取树形列表
        /// </summary>
        /// <returns></returns>
        public IEnumerable<dynamic> GetTreeList(int parentId = 0)
        {
            // Each node's sons is another deferred GetTreeList call. It is evaluated only when
            // enumerated, so every nesting level reads the list again.
            var query = GetList().Where(c => c.ParentId == parentId)
                .OrderBy(c => c.Xuhao)
                .Select(c => new { id = c.Id, name = c.Name, level = c.Level, isFinal = c.IsFinal, parentId = c.ParentId, xuhao = c.Xuhao, sons = GetTreeList((int)c.Id) });
            return query;
        }
        public IEnumerable<TreeOptionsItem> GetOptions()
        {
            var list = GetList().Select(c => new TreeOptionsItem
            {
                parentValue = c.ParentId,
                value = c.Id,
                label = c.Name,
            });
            // The flat items are linked into a tree by matching parentValue to value.
            return list.TransformTreeOptions<TreeOptionsItem>();
        }
    }
}
