/*
 * Keeps one custom URL and one custom path for each detail row in the info table's "_url_set"
 * table, keyed by detailId, and maps a custom path back to its detail id. Set cleans the values
 * from a dictionary and hands them to Add, which updates, inserts or deletes the row. UpdateByPset
 * changes only the values that are not null. Every write ends by clearing the table's cache, so
 * that GetDetailId, which searches the cached rows, sees the change.
 */
using ValsaLia.Utils;
using ValsaLia.Utils.ORM;
using System.Collections.Generic;
using System.Linq;

namespace ValsaLia.BLL
{
    public class InfoUrlSetBLL : InfoBaseBLL
    {
        public InfoUrlSetBLL(string infoTable)
        {
            Table = infoTable + "_url_set";
        }

        public void Set(Dictionary<string, dynamic> urlSet,int detailId)
        {

            string ZdyPath = urlSet["ZdyPath"];
            // A blank path, or one for which IsInt is true, is stored as an empty string.
            if (string.IsNullOrEmpty(ZdyPath) || ZdyPath.IsInt())
            {
                ZdyPath = "";
            }
            string ZdyUrl = urlSet["ZdyUrl"];
            if (string.IsNullOrEmpty(ZdyUrl))
            {
                ZdyUrl = "";
            }
            Add(detailId, ZdyUrl, ZdyPath);
        }

        public void Add (int detailId,string zdyUrl, string zdyPath)
        {
            // adding is true when a row for this detailId already exists, and it chooses update
            // over insert below.
            bool adding = DbDataBasicMethod.IsExists(_DbContext, Table, "detailId", detailId);
            var entity = new DbKeyValueList();
            entity.Add("zdyPath", zdyPath, 50);
            entity.Add("zdyUrl", zdyUrl, 150);
            // When both values are blank, the row is removed rather than left holding empty
            // values.
            if (string.IsNullOrEmpty(zdyPath.Trim()) && string.IsNullOrEmpty(zdyUrl.Trim()))
            {
                if (adding) DbDataBasicMethod.Delete(_DbContext, Table, "detailId=" + detailId);
            }
            else
            {
                if (adding)
                {
                    DbDataBasicMethod.Update(_DbContext, Table, entity, "detailId=" + detailId);
                }
                else
                {
                    // detailId is added only on insert, because an update already selects the row
                    // by it.
                    entity.Add("detailId", detailId);
                    DbDataBasicMethod.Insert(_DbContext, Table, entity, true);
                }
            }
            DbDataBasicMethod.RemoveCache(_DbContext, Table);
        }

        /// <summary>
        /// 更新自定义友好链接路由
        /// </summary>
        /// <param name="zdyUrl">自定义url</param>
        /// <param name="zdyPath">自定义目录</param>
        public void UpdateByPset(int detailId, int columnId, string zdyUrl, string zdyPath)
        {
            var entity = new DbKeyValueList();
            if (zdyUrl != null)
            {
                entity.Add("zdyUrl", zdyUrl);
            }
            if (zdyPath != null)
            {
                entity.Add("zdyPath", zdyPath);
            }
            //清理旧数据
            if (zdyUrl != null || zdyPath != null)
            {
                // When exactly one value is given and a row exists, only that column is updated
                // and the other stored value is kept. For example, zdyUrl "a" with a null zdyPath
                // updates zdyUrl alone.
                if ((zdyUrl == null || zdyPath == null) && DbDataBasicMethod.IsExists(_DbContext, Table, "detailId", detailId))
                {
                    DbDataBasicMethod.Update(_DbContext, Table, entity, "detailId=" + detailId);
                    DbDataBasicMethod.RemoveCache(_DbContext, Table);
                    return;
                }
                // In every other case, all rows for this detailId are deleted first, so the insert
                // below leaves a single row.
                _DbContext.SetDbParamter("detailId", detailId);
                DbDataBasicMethod.Delete(_DbContext, Table, "detailId=@detailId");
            }
            // A null argument leaves its column unset, and with no stored row a row is still inserted; with both
            // non-null, an insert happens only if one of them is non-blank.
            if (zdyUrl == null || zdyPath == null || !string.IsNullOrEmpty(zdyPath.Trim()) || !string.IsNullOrEmpty(zdyUrl.Trim()))
            {
                entity.Add("detailId", detailId);
                DbDataBasicMethod.Insert(_DbContext, Table, entity, true);
            }
            DbDataBasicMethod.RemoveCache(_DbContext, Table);
        }

        /// <summary>
        /// 根据自定义路径获取信息id
        /// </summary>
        /// <param name="path"></param>
        /// <returns>
        /// 0:不存在
        /// </returns>
        public int GetDetailId(string path)
        {
            // The path is matched against the cached rows ignoring case, and the first match wins,
            // so "News" finds a row stored as "news".
            dynamic p = QueryToDynamic.CacheQuery(_DbContext, Table, d => ((string)d.ZdyPath).Equals(path, System.StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
            if (p == null) {
                return 0;
            }
            return p.DetailId; ;
        }

    }
}
