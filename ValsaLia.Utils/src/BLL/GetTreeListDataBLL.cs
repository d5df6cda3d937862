/*
 * Loads one level of a multi-level model for tree display. It reuses the list machinery, running
 * the Executing hook and initListConfig without paging. For each returned row, it runs one extra
 * ParentId query to set hasChildren, then fills related data and calls Executed.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using ValsaLia.Utils.ORM;

namespace ValsaLia.Utils.BLL
{
    public class GetTreeListDataBLL<T> : GetListDataBLL<T>, IGetTreeListData<T>
        where T : MultipleLevelModelBase<T>, new()
    {
        public GetTreeListDataBLL(DataBaseContext dataBaseContext) : base(dataBaseContext)
        {
        }

        public IEnumerable<T> GetTreeList(NameValueCollection form)
        {
            TipsInfo ti = new TipsInfo();
            if (Executing != null)
            {
                ti = Executing();
            }
            if (ti.State == (int)TipsState.Error)
            {
                return new List<T>();
            }
            initListConfig(form, null);

            DbSet<T> dbSet = _DbContext.DbSet<T>();
            // No row limit and no paging, so every matching row is returned.
            IEnumerable<T> lstData = dbSet.Query(QueryCondition, OrderBy, null, QueryDbParameters);
            foreach (T model in lstData)
            {
                // A row is marked as having children when at least one row has ParentId equal to
                // its Id. For example, a row with Id 4 and one row with ParentId 4 gets
                // hasChildren true.
                if (GetChildren(model.Id).Count() > 0)
                {
                    model.hasChildren = true;
                }
                else
                {
                    model.hasChildren = false;
                }
                SetRelativeData(dbSet, model, model.Id);
            }
            if (Executed != null)
            {
                Executed(lstData);
            }

            return lstData;

        }

        /// <summary>
        /// Uses a named parameter for the parent id and sorts the children by the current OrderBy.
        /// </summary>
        private IEnumerable<T> GetChildren(int id)
        {
            return _DbContext.DbSet<T>().Query("ParentId=@ParentId", OrderBy, null, new { ParentId = id });
        }
    }
}
