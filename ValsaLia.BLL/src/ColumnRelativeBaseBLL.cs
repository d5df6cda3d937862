/*
 * Shared base for tables that hold per-column settings keyed by a columnId field, with reads,
 * deletes and cache clearing on the table named by the subclass constructor. getInvalidateIds
 * finds rows whose column no longer exists, and ClearInvalidate then removes them.
 */
using System.Collections.Generic;
using System.Linq;
using ValsaLia.Utils.ORM;

namespace ValsaLia.BLL
{
    public class ColumnRelativeBaseBLL
    {
        protected DataBaseContext _DbContext;
        protected string Table = "";
        protected ColumnRelativeBaseBLL(string table, DataBaseContext dbContext)
        {
            _DbContext = dbContext;
            Table = table;
        }
        public virtual dynamic Get(int columnId, bool cache = false)
        {
            if (cache)
            {
                // Cached reads filter in memory and stay stale until RemoveCache is called after a
                // write; FirstOrDefault yields null when the column has no row.
                return QueryToDynamic.CacheQuery(_DbContext, Table, c => c.ColumnId == columnId).FirstOrDefault();
            }
            return QueryToDynamic.QueryFirst(_DbContext, Table, "*", "columnId=" + columnId);
        }
        public virtual void Delete(int columnId)
        {
            DbDataBasicMethod.Delete(_DbContext, Table, "columnId=" + columnId);
        }
        public List<int> getInvalidateIds()
        {
            List<int> ids = new List<int>();
            ColumnBLL columnBLL = new ColumnBLL(_DbContext);
            var items = QueryToDynamic.Query(_DbContext, Table, "id,columnId");
            foreach (var item in items)
            {
                // One existence check per row, so the cost grows with the size of the table.
                if (!columnBLL.IsExists(item.ColumnId))
                {
                    ids.Add(item.Id);
                }
            }
            return ids;
        }
        public virtual void ClearInvalidate()
        {
            var ids = getInvalidateIds();
            if (ids.Count > 0)
            {
                DbDataBasicMethod.Delete(_DbContext, Table, "id in(" + string.Join(",", ids) + ")");
            }
        }
        public virtual void RemoveCache()
        {
            DbCacheHelper.Remove(Table);
        }
    }
}
