/*
 * Base logic for a table whose rows point to a column by columnId; the subclass supplies the table
 * name, and every method uses it with a shared database context. Rows are read or deleted by
 * columnId. Rows whose columnId ColumnBLL no longer finds are collected by id and removed in one
 * delete.
 */
using ValsaLia.Utils;
using ValsaLia.Utils.ORM;
using System.Collections.Generic;
using System.Linq;
using ValsaLia.Common;

namespace ValsaLia.BLL
{
    public class ColumnBaseBLL
    {
        protected DataBaseContext _DbContext;

        protected string Table = "";
        protected ColumnBaseBLL (string table)
        {
            _DbContext = DbHelper.DbContext();
            Table = table;
        }
        public virtual dynamic Get(int columnId, bool cache = false)
        {
            if (cache)
            {
                // The cached path filters the table's cached rows in memory and returns the first
                // match, or null when none has this columnId.
                return QueryToDynamic.CacheQuery(_DbContext, Table, c => c.ColumnId == columnId).FirstOrDefault();
            }
            else
            {
                return QueryToDynamic.QueryFirst(_DbContext, Table, "*", "columnId=" + columnId);
            }
        }
        public virtual void Delete(int columnId)
        {
            DbDataBasicMethod.Delete(_DbContext, Table, "columnId=" + columnId);
        }
        public List<int> getInvalidateIds()
        {
            List<int> dels = new List<int>();
            ColumnBLL cBll = new ColumnBLL();
            // Only id and columnId are loaded; each columnId is then checked one at a time through
            // ColumnBLL.
            foreach (dynamic item in QueryToDynamic.Query(_DbContext, Table,"id,columnId"))
            {
                if (!cBll.IsExists(item.ColumnId))
                {
                    dels.Add(item.Id);
                }
            }
            return dels;
        }
        public virtual void ClearInvalidate()
        {
            List<int> dels = getInvalidateIds();
            // Skipping an empty list avoids building an "id in()" clause with nothing inside.
            if(dels.Count>0){
                DbDataBasicMethod.Delete(_DbContext, Table, string.Format("id in({0})",string.Join(",",dels)));
            }
        }

        /// <summary>
        /// 清空缓存
        /// </summary>
        public virtual void RemoveCache()
        {
            DbDataBasicMethod.RemoveCache(_DbContext,Table);
        }
    }
}
