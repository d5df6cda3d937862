/*
 * Works on the rows of one info table, whose name is either checked for existence or looked up
 * from its id. The state, existence and read methods return early with false or null when no table
 * name is set, so they never query without a table. DeleteCallBack clears the rows that other
 * helper classes keep for one record. The sub-column helper it uses is built once in the
 * constructor with the same table name and context.
 */
using ValsaLia.Utils.ORM;
using ValsaLia.Utils;

namespace ValsaLia.BLL
{
    public class InfoDataBLL
    {
        private InfoSubColumnSetBLL _InfoSubColumnSetBLL;
        private DataBaseContext _DbContext;
        private string _InfoTable;
        /// <summary>
        /// 数据表
        /// </summary>
        public string InfoTable { get { return _InfoTable; } }
        public InfoDataBLL(string infoTable, DataBaseContext dbContext)
        {
            _DbContext = dbContext;
            _InfoTable = infoTable;
            InfoTableBLL infoTableBLL = new InfoTableBLL(_DbContext);
            if (!infoTableBLL.IsExists(_InfoTable))
            {
                // A null name disables the methods below that check the table name; the sub-column
                // helper is still created, with the null name.
                _InfoTable = null;
            }
            _InfoSubColumnSetBLL = new InfoSubColumnSetBLL(_InfoTable, _DbContext);
        }
        public InfoDataBLL(int infoTableId, DataBaseContext dbContext)
        {
            _DbContext = dbContext;
            InfoTableBLL infoTableBLL = new InfoTableBLL(_DbContext);
            // There is no existence check here: the name is whatever GetTableName returns for the
            // id.
            _InfoTable = infoTableBLL.GetTableName(infoTableId);
            _InfoSubColumnSetBLL = new InfoSubColumnSetBLL(_InfoTable, _DbContext);
        }
        /// <summary>
        /// Deletes the SEO, template, online, expire, URL and sub-column settings tied to one
        /// record, each through its own helper on the same table name; the record row itself is not
        /// deleted here.
        /// </summary>
        public void DeleteCallBack(int infoId)
        {
            string tbn = _InfoTable;
            //seo
            new InfoSeoSetBLL(tbn, _DbContext).Delete(infoId);
            //template
            new InfoTemplateSetBLL(tbn, _DbContext).Delete(infoId);
            //online
            new InfoOnlineSetBLL(tbn, _DbContext).Delete(infoId);
            //expire
            new InfoExpireSetBLL(tbn, _DbContext).Delete(infoId);
            //url
            new InfoDataUrlBLL(tbn, _DbContext).Delete(infoId);
            //副栏目
            _InfoSubColumnSetBLL.Delete(infoId);
        }
        /// <summary>
        /// 更新状态
        /// </summary>
        /// <param name="detailId">详细ID</param>
        /// <param name="state">状态</param>
        public void UpdateState(int detailId, int state)
        {
            if (string.IsNullOrEmpty(_InfoTable))
                return;
            // Builds the condition from the integer id, so detailId 7 gives "id=7", and sets the
            // state column of that one row.
            DbDataBasicMethod.Update(_DbContext, _InfoTable, "state", state, "id=" + detailId.ToString());
        }
        /// <summary>
        /// 判断是否存在
        /// </summary>
        /// <param name="detailId">详细ID</param>
        /// <returns></returns>
        public bool IsExists(int detailId)
        {
            if (string.IsNullOrEmpty(_InfoTable))
                return false;
            return DbDataBasicMethod.IsExists(_DbContext, _InfoTable, "id", detailId);
        }
        /// <summary>
        /// 判断是否存在
        /// </summary>
        /// <param name="detailId">详细ID</param>
        /// <param name="guid">guid唯一标识</param>
        /// <returns></returns>

        public bool IsExists(int detailId, string guid)
        {
            if (string.IsNullOrEmpty(_InfoTable))
                return false;
            // True only when a row matches both the guid and the id.
            return DbDataBasicMethod.IsExists(_DbContext, _InfoTable, "guid", guid, "id=" + detailId.ToString());
        }
        /// <summary>
        /// 获取数据
        /// </summary>
        /// <param name="detailId">详细ID</param>
        /// <param name="fields">字段列（默认*）</param>
        /// <returns></returns>
        public dynamic GetData(int detailId, string fields = "*")
        {
            if (string.IsNullOrEmpty(_InfoTable))
                return null;
            // Ids of zero or below return null without a query.
            if (detailId <= 0)
                return null;
            // The id is set as the @id parameter on the shared context before the query reads it.
            _DbContext.SetDbParamter("id", detailId);
            return QueryToDynamic.QueryFirst(_DbContext, _InfoTable, fields, "id=@id");
        }
    }
}
