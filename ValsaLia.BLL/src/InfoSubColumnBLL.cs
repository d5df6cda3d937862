/*
 * Finds the sub-column mapping for a target table and id, then loads the row it points to from
 * another table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ValsaLia.Common;
using ValsaLia.Utils.ORM;
using System.Data;

namespace ValsaLia.BLL {
    public class InfoSubColumnBLL {
        private DataBaseContext _DbContext;
        private InfoTableBLL _InfoTableBLL;

        public InfoSubColumnBLL(DataBaseContext dbContext) {
            _DbContext = dbContext;
            _InfoTableBLL = new InfoTableBLL(_DbContext);
        }

        public IEnumerable<InfoSubColumnSetModel> GetList() {
            return _DbContext.DbSet<InfoSubColumnSetModel>().CacheQuery(null);
        }

        public InfoSubColumnSetModel Get(string targetInfoTable, int targetId) {
            // Table names match ignoring case. If several records match, the first one wins, and
            // no match gives null.
            return GetList().Where(c => c.TargetInfoTable.Equals(targetInfoTable, StringComparison.OrdinalIgnoreCase) && c.TargetDetailId == targetId).FirstOrDefault();
        }

        public object GetMainColumnInfoData(string targetInfoTable, int targetId) {
            InfoSubColumnSetModel subModel = Get(targetInfoTable, targetId);
            if (subModel != null) {
                string infoTable = subModel.InfoTable;
                // The filter text is built from DetailId, e.g. 7 gives "id=7", and all columns
                // ("*") of the first matching row come back.
                return QueryToDynamic.QueryFirst(_DbContext, infoTable, "*", "id=" + subModel.DetailId.ToString(), null);
            }
            else {
                // A missing mapping yields null rather than running a query.
                return null;
            }
        }
    }
}
