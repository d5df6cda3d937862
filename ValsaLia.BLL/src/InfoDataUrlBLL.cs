/*
 * Stores and looks up each content item's custom URL settings, a path and a URL name, in a
 * per-table companion table. Set cleans submitted form values and passes them to Add, which
 * inserts, updates or deletes the row for one detail ID; UpdateByPset does the same job but can
 * change one column and leave the other alone. Every write clears the table's cache, so GetList,
 * which reads through that cache, and GetDetailId, which searches GetList, see the new rows. The
 * static GetInfoUrl works out a table and item from request query values and builds that item's
 * URL.
 */
using ValsaLia.Utils;
using ValsaLia.Utils.ORM;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;

namespace ValsaLia.BLL
{
    public class InfoDataUrlBLL : InfoBaseBLL
    {
        public InfoDataUrlBLL(string infoTable, DataBaseContext dbContext) : base(dbContext)
        {
            // Each content table has its own URL table, so infoTable "news" gives "news_url_set".
            this.Table = infoTable + "_url_set";
        }
        #region 自定义URL
        /// <summary>
        /// 数据保存时执行
        /// </summary>
        /// <param name="urlSet"></param>
        /// <param name="detailId"></param>
        public void Set(Dictionary<string, object> urlSet, int detailId)
        {
            // Both "ZdyPath" and "ZdyUrl" keys must be present, or the dictionary indexer throws
            // KeyNotFoundException.
            string zdyPath = (dynamic)urlSet["ZdyPath"];
            // A path made only of digits is stored as empty, the same as a missing path.
            if (string.IsNullOrEmpty(zdyPath) || StringHelper.IsInt(zdyPath))
            {
                zdyPath = "";
            }
            string zdyUrl = (dynamic)urlSet["ZdyUrl"];
            if (string.IsNullOrEmpty(zdyUrl))
            {
                zdyUrl = "";
            }
            this.Add(detailId, zdyUrl, zdyPath);

        }

        /// <summary>
        /// 添加
        /// </summary>
        /// <param name="detailId">内容ID</param>
        /// <param name="zdyUrl">自定义URL名</param>
        /// <param name="zdyPath">自定义路径</param>
        public void Add(int detailId, string zdyUrl, string zdyPath)
        {
            // Checked before any write so the code can choose between update, insert and delete.
            bool isExist = DbDataBasicMethod.IsExists(this._DbContext, this.Table, "detailId", detailId);
            var keyValueList = new DbKeyValueList();
            keyValueList.Add("zdyPath", zdyPath, 50);
            keyValueList.Add("zdyUrl", zdyUrl, 150);
            // Both arguments must be non-null here, because Trim is called on each. When both are
            // blank after trimming, the item has no custom URL, so its row is removed instead of
            // storing empty values.
            if (string.IsNullOrEmpty(zdyPath.Trim()) && string.IsNullOrEmpty(zdyUrl.Trim()))
            {
                if (isExist)
                {
                    DbDataBasicMethod.Delete(this._DbContext, this.Table, "detailId=" + detailId);
                }
            }
            else
            {
                if (isExist)
                {
                    DbDataBasicMethod.Update(this._DbContext, this.Table, keyValueList, "detailId=" + detailId);
                }
                else
                {
                    // detailId is added only for an insert; an update finds the row through its
                    // where clause.
                    keyValueList.Add("detailId", detailId);
                    DbDataBasicMethod.Insert(this._DbContext, this.Table, keyValueList);
                }
            }
            // Clears the cache so the next GetList re-reads the table.
            DbCacheHelper.Remove(this.Table);
        }


        /// <summary>
        /// 更新
        /// </summary>
        /// <param name="detailId">内容ID</param>
        /// <param name="zdyUrl">自定义URL名</param>
        /// <param name="zdyPath">自定义路径</param>
        public void UpdateByPset(int detailId, int columnId, string zdyUrl, string zdyPath)
        {
            var keyValueList = new DbKeyValueList();
            if (zdyUrl != null)
            {
                keyValueList.Add("zdyUrl", zdyUrl);
            }
            if (zdyPath != null)
            {
                keyValueList.Add("zdyPath", zdyPath);
            }
            // With one argument null, a stored row keeps that column and only the other is
            // updated; otherwise any old row is deleted first and the row is re-inserted below.
            if (zdyUrl != null || zdyPath != null)
            {
                if ((zdyUrl == null || zdyPath == null) && DbDataBasicMethod.IsExists(this._DbContext, this.Table, "detailId", detailId))
                {
                    DbDataBasicMethod.Update(this._DbContext, this.Table, keyValueList, "detailId=" + detailId);
                    this.RemoveCache();
                    return;
                }
                // detailId is passed as a database parameter for this delete.
                this._DbContext.SetDbParamter("detailId", detailId);
                DbDataBasicMethod.Delete(this._DbContext, this.Table, "detailId=@detailId");
            }
            // An insert runs when either argument is null, or when at least one value is
            // non-blank. For example, both given as "  " deletes the row and adds nothing. Both
            // null deletes nothing and inserts a row that holds only detailId.
            if (zdyUrl == null || zdyPath == null || !(string.IsNullOrEmpty(zdyPath.Trim()) && string.IsNullOrEmpty(zdyUrl.Trim())))
            {
                keyValueList.Add("detailId", detailId);
                DbDataBasicMethod.Insert(this._DbContext, this.Table, keyValueList);
            }
            this.RemoveCache();
        }

        public void RemoveCache()
        {
            DbCacheHelper.Remove(this.Table);
        }
        #endregion

        /// <summary>
        /// 获取模型的自定义URL数据（数组）
        /// </summary>
        /// <returns></returns>
        public IEnumerable<dynamic> GetList()
        {
            // Reads every row through the cache, with no filter.
            return QueryToDynamic.CacheQuery(this._DbContext, this.Table, null);
        }

        /// <summary>
        /// 根据自定义路径获取内容ID
        /// </summary>
        /// <param name="zdyPath">自定义链接</param>
        /// <returns></returns>
        public int GetDetailId(string zdyPath)
        {
            // Compares case-insensitively, skips rows with no path and takes the first match. It
            // returns 0 when no row matches.
            dynamic urlSet = GetList().Where(c => c.ZdyPath != null && ((string)c.ZdyPath).Equals(zdyPath, StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
            if (urlSet == null)
            {
                return 0;
            }
            return urlSet.DetailId;
        }

        #region 获取栏目和内容的自定义URL
        /// <summary>
        /// 获取内容的自定义URL
        /// </summary>
        /// <returns></returns>
        public static string GetInfoUrl(HttpRequestBase request, DataBaseContext dbContext)
        {
            // A non-empty "table" value takes priority. "tableId" is only used to look up the
            // table name when "table" is missing.
            int tableId = StringHelper.Format<int>(request.QueryString["tableId"], "");
            string tableName = StringHelper.Format<string>(request.QueryString["table"], "");
            int detailId = StringHelper.Format<int>(request.QueryString["id"], "");
            var tableBLL = new InfoTableBLL(dbContext);
            if (tableId > 0 && string.IsNullOrEmpty(tableName))
            {
                tableName = new InfoTableBLL(dbContext).GetTableName(tableId);
            }

            dynamic tableSet = tableBLL.GetData(tableName);
            // Returns null when no settings are found for the resolved table name.
            if (tableSet != null)
            {
                int siteId = tableSet.SiteId;
                string urlSymbol = tableSet.UrlSymbol;
                // Builds the item URL from the table's site ID and URL symbol, using the "id"
                // query value as the item.
                return WebUrlBuildBLL.GetInfoUrl(dbContext, tableName, urlSymbol, siteId, detailId, true);
            }
            return null;
        }

        #endregion
    }
}
