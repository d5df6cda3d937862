/*
 * Reads the rows of one category table by name, after checking that the name is a registered
 * category table; an unknown name makes every lookup return empty.
 */
using System.Collections.Generic;
using System.Linq;
using ValsaLia.Utils.ORM;

namespace ValsaLia.BLL
{
    public class CategoryDataBLL
    {
        private DataBaseContext _DbContext;
        private string _CategoryTable;
        public CategoryDataBLL(string categoryTable, DataBaseContext dbContext = null)
        {
            // Uses the shared context from the common helper when none is passed.
            _DbContext = dbContext ?? Common.DbHelper.DbContext();
            _CategoryTable = categoryTable;
            CategoryTableBLL bll = new CategoryTableBLL(_DbContext);
            if (!bll.IsExists(categoryTable))
            {
                // Clearing the name makes GetDataList return an empty list instead of querying.
                _CategoryTable = null;
            }
        }
        /// <summary>
        /// 栏目数据
        /// </summary>
        /// <returns></returns>
        public IEnumerable<dynamic> GetDataList()
        {
            if (string.IsNullOrEmpty(_CategoryTable))
            {
                return new List<dynamic>();
            }
            return QueryToDynamic.CacheQuery(_DbContext, _CategoryTable);
        }
        /// <summary>
        /// 获取栏目数据 
        /// </summary>
        /// <param name="id"></param>
        /// <returns>栏目数据</returns>
        public dynamic GetData(int id)
        {
            // Filters the cached rows in memory, giving null when no row's Id matches.
            var op = GetDataList().Where(c => c.Id == id).FirstOrDefault();
            return op;
        }
    }
}
