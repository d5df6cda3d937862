/*
 * Builds id strings and option lists for self-referencing tables whose rows carry Id and ParentId.
 * Ancestor and descendant ids come from recursive walks over an in-memory row list. That list is
 * loaded either by a direct query or from QueryToDynamic's cache. The ids are returned as
 * comma-separated strings passed through StringHelper.Unique<int>. GetParentNodeName turns such an
 * id string into field values. The option builders run a query after a shared placeholder
 * substitution in the condition and map the rows to OptionsItem or TreeOptionsItem. The class
 * holds no fields, and each method that reads the database gets its context from
 * DbHelper.DbContext() per call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ValsaLia.Utils;
using ValsaLia.Utils.ORM;

namespace ValsaLia.Common
{
    public class CommonDataHelper
    {
        #region 加载父级ids
        public static string GetParentIds(string table, int id, string zdyCondition = null)
        {
            // ToList runs the query once, so the recursive walk, which enumerates the rows many
            // times, works on a fixed in-memory list.
            var dataList = QueryToDynamic.Query(DbHelper.DbContext(), table, "*", zdyCondition).ToList();

            return GetParentIds(dataList, id);
        }
        #endregion

        #region 缓存加载父级ids
        public static string GetCacheParentIds(string table, int id, Func<dynamic, bool> func = null)
        {
            // Same walk over QueryToDynamic's cached rows, optionally narrowed by func, so no new
            // query is issued.
            var dataList = QueryToDynamic.CacheQuery(DbHelper.DbContext(), table, func);

            return GetParentIds(dataList, id);
        }
        #endregion

        #region 获取父级Id
        /// <summary>
        /// 获取父级Id
        /// </summary>
        /// <param name="dataList"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        public static string GetParentIds(IEnumerable<dynamic> dataList, int id)
        {
            // Finds the row for id, takes its ParentId, then recurses up the chain, appending each
            // ancestor's id. An unknown id or a root row gives "".
            var currObj = dataList.Where(c => c.Id == id).FirstOrDefault();

            var parentIds = "";

            if (currObj == null)
                return "";

            int parentId = currObj.ParentId;

            // A ParentId of 0 marks a root, which has no ancestors.
            if (parentId == 0)
                return "";

            parentIds = parentId + ",";

            // The parent id is added before this loop and again inside it, so the raw string
            // repeats it before Unique<int> is applied. The loop usually matches one row, but
            // every row sharing that Id is walked.
            foreach (var item in dataList.Where(c => c.Id == parentId))
            {
                // The recursion ends only at a row whose ParentId is 0 or matches no row, so the
                // ParentId chain must not loop back on itself.
                string itemParentIds = GetParentIds(dataList, item.Id);
                if (string.IsNullOrEmpty(itemParentIds))
                {
                    parentIds += item.Id.ToString() + ",";
                }
                else
                {
                    parentIds += item.Id.ToString() + "," + itemParentIds + ",";
                }
            }

            return StringHelper.Unique<int>(parentIds);
        }
        #endregion

        #region 根据父id查询子id数据
        /// <summary>
        /// 根据父id查询子id数据
        /// </summary>
        /// <param name="table"></param>
        /// <param name="id"></param>
        /// <param name="zdyCondition"></param>
        public static string GetChildrenIds(string table, int id, string zdyCondition)
        {
            // The list is built once here, and every recursive step below searches the same list.
            var dataList = QueryToDynamic.Query(DbHelper.DbContext(), table, "*", zdyCondition).ToList();
            return GetChildrenIds(dataList, id);
        }
        #endregion

        #region 获取缓存中id
        public static string GetCacheChildrenIds(string table, int id, Func<dynamic, bool> func = null)
        {
            // Cached counterpart of the query overload. GetIdAndChildrenIds relies on it, so
            // repeated lookups avoid new queries.
            var dataList = QueryToDynamic.CacheQuery(DbHelper.DbContext(), table, func);

            return GetChildrenIds(dataList, id);
        }
        #endregion

        #region 获取所有子Ids
        /// <summary>
        /// 获取所有子Ids
        /// </summary>
        /// <param name="dataList"></param>
        /// <param name="parentId"></param>
        /// <returns></returns>
        public static string GetChildrenIds(IEnumerable<dynamic> dataList, int parentId)
        {
            var ids = "";

            // A parentId with no row gives "". This is also how recursion on an id that is absent
            // from the list stops.
            if (dataList.Where(c => c.Id == parentId).FirstOrDefault() == null)
                return "";


            // The start id is written first, so a non-empty result always contains it. Each
            // recursive result therefore already holds item.Id, which is appended again next to
            // it.
            ids += dataList.Where(c => c.Id == parentId).FirstOrDefault().Id + ",";
            // Children are rows whose ParentId equals this id. A row listed as its own parent
            // would recurse without end.
            foreach (var item in dataList.Where(c => c.ParentId == parentId))
            {
                string childrenId = GetChildrenIds(dataList, item.Id);

                if (string.IsNullOrEmpty(childrenId))
                {
                    ids += item.Id + ",";
                }
                else
                {
                    ids += item.Id + "," + childrenId + ",";
                }

            }

            return StringHelper.Unique<int>(ids);

        }
        #endregion

        #region 获取id和所有子id
        public static string GetIdAndChildrenIds(string ids, string table)
        {
            // The input is normalised through Unique<int> before splitting, and each piece is then
            // read with Format<int>.
            ids = StringHelper.Unique<int>(ids);

            var idArr = ids.Split(',');
            int[] idArrInt = new int[idArr.Length];
            for (int i = 0; i < idArr.Length; i++)
            {
                idArrInt[i] = StringHelper.Format<int>(idArr[i]);
            }

            if (idArrInt.Length <= 0)
                return ids;

            string totalIds = "";
            foreach (var item in idArrInt)
            {
                // Only positive values are expanded. Each one makes its own GetCacheChildrenIds
                // call, whose result already contains that id, so input "3,5" collects 3 with its
                // subtree and 5 with its subtree in one string.
                if (item > 0)
                    totalIds += item + "," + GetCacheChildrenIds(table, item) + ",";
            }

            return StringHelper.Unique<int>(totalIds);
        }
        #endregion

        #region 获取父级类别名称
        /// <summary>
        /// 获取父级类别名称
        /// </summary>
        /// <param name="table"></param>
        /// <param name="fieldName"></param>
        /// <param name="ids"></param>
        /// <param name="cache"></param>
        /// <returns></returns>
        public static List<string> GetParentNodeName(string table, string fieldName, string ids, bool cache = false)
        {
            // One context serves every lookup in the loop.
            var context = DbHelper.DbContext();

            IEnumerable<dynamic> list = null;

            List<string> parentNameList = new List<string>();

            var idArr = ids.Split(',');

            for (int i = 0; i < idArr.Length; i++)
            {
                // The pieces are read from last to first, so ids "1,2,5" are looked up as 5, 2, 1
                // and the names come out in that order.
                var id = idArr[idArr.Length - i - 1];

                // Pieces that fail IsInt are skipped without ending the walk.
                if (StringHelper.IsInt(id))
                {
                    string parentName = null;

                    if (cache)
                    {
                        // The cached table is loaded on the first integer id and reused
                        // afterwards. It stays null when cache is false.
                        list = list ?? QueryToDynamic.CacheQuery(context, table);

                        var parentModel = list.Where(c => c.Id == StringHelper.Format<int>(id)).FirstOrDefault();

                        if (parentModel == null)
                            break;

                        // The row is read by dictionary key, so fieldName must match the cached
                        // key exactly.
                        parentName = ((IDictionary<string, object>)parentModel)[fieldName].ToString();
                    }
                    else
                    {
                        // The id has passed IsInt, so the condition text is built from an integer
                        // string.
                        parentName = (string)DbDataBasicMethod.GetField(context, table, fieldName, "id=" + id);
                    }

                    // The first id without a name ends the walk, and the ids before it in the
                    // string are dropped.
                    if (parentName == null)
                        break;

                    parentNameList.Add(parentName);
                }

            }

            return parentNameList;
        }
        #endregion

        #region 获取下拉树选项
        /// <summary>
        /// 获取下拉树选项
        /// </summary>
        /// <param name="user"></param>
        /// <param name="table"></param>
        /// <param name="fieldName"></param>
        /// <param name="condition">条件</param>
        /// <param name="orderBy">默认Id顺序</param>
        /// <param name="dbParams"></param>
        /// <returns></returns>
        public static IEnumerable<TreeOptionsItem> GetTreeOptions(CurrentUser user, string table, string fieldName = "name", string condition = "", string orderBy = "id asc", object dbParams = null)
        {
            // Placeholders are filled before the query, because the condition is sent as SQL text.
            condition = ReplaceConditionPlaceholders(user, table, fieldName, condition);

            var context = DbHelper.DbContext();
            // The parameters are set on the same context the query then runs through.
            context.SetDbParamter(dbParams);

            // The chosen field is aliased as label. The flat rows, linked by parentValue, are
            // handed to TransformTreeOptions.
            return IEnumerableHelper.TransformTreeOptions(QueryToDynamic.Query(context, table, $"[id],[parentId],[{fieldName}] as [label]", condition, orderBy).Select(c => new TreeOptionsItem()
            {
                parentValue = c.ParentId,
                value = c.Id,
                label = c.Label,
            }));
        }
        #endregion

        /// <summary>
        /// 替换条件中的占位符
        /// </summary>
        private static string ReplaceConditionPlaceholders(CurrentUser user, string table, string fieldName, string condition)
        {
            // An empty or null condition is passed on untouched; the user name has each single
            // quote doubled because it is pasted straight into the SQL text.
            if (!string.IsNullOrEmpty(condition))
            {
                // For example, with Uid 7, "creator={uid}" becomes "creator=7". The user is read
                // only when a condition is given, so an empty condition needs no user.
                condition = condition.Replace("{uid}", user.Uid.ToString())
                    .Replace("{tableName}", table)
                    .Replace("{fieldName}", fieldName)
                    .Replace("{username}", (user.UserName ?? "").Replace("'", "''"));
            }
            return condition;
        }

        #region 获取下拉选项
        /// <summary>
        /// 获取下拉选项
        /// </summary>
        /// <param name="user"></param>
        /// <param name="table"></param>
        /// <param name="fieldName"></param>
        /// <param name="condition">条件</param>
        /// <param name="orderBy">默认Id顺序</param>
        /// <param name="dbParams"></param>
        /// <returns></returns>
        public static IEnumerable<OptionsItem> GetOptions(CurrentUser user, string table, string fieldName = "name", string condition = "", string orderBy = "id asc", object dbParams = null)
        {
            condition = ReplaceConditionPlaceholders(user, table, fieldName, condition);

            var context = DbHelper.DbContext();
            context.SetDbParamter(dbParams);

            // Flat variant of GetTreeOptions: parentId is not selected, so the items carry only
            // value and label.
            return QueryToDynamic.Query(context, table, $"[id],[{fieldName}] as [label]", condition, orderBy).Select(c => new OptionsItem()
            {
                value = c.Id,
                label = c.Label,
            });
        }
        #endregion
        
        #region 获取下拉树路径选项
        /// <summary>
        /// 获取下拉树路径选项
        /// </summary>
        /// <param name="user"></param>
        /// <param name="table"></param>
        /// <param name="fieldName"></param>
        /// <param name="condition">条件</param>
        /// <param name="orderBy">默认Id顺序</param>
        /// <param name="dbParams"></param>
        /// <returns></returns>
        public static IEnumerable<TreeOptionsItem> GetFullPathOptions(CurrentUser user, string table, string fieldName = "name", string condition = "", string orderBy = "id asc", object dbParams = null)
        {
            var context = DbHelper.DbContext();
            context.SetDbParamter(dbParams);

            condition = ReplaceConditionPlaceholders(user, table, fieldName, condition);


            // The filtered query decides which items are returned. Their labels are rebuilt below
            // from the full table.
            var dataList = QueryToDynamic.Query(context, table, $"[id],[{fieldName}] as [label],[parentId]", condition, orderBy)
                .Select(c => new TreeOptionsItem()
                {
                    value = c.Id,
                    label = c.Label,
                    parentValue = c.ParentId
                });

            var renderList = new List<TreeOptionsItem>();

            // Uses the whole cached table, unfiltered, so ancestors excluded by condition still
            // add their labels. The field key is read with its first letter upper-cased.
            var cacheDataList = QueryToDynamic.CacheQuery(context, table).Select(c => new TreeOptionsItem()
            {
                value = c.Id,
                label = ((IDictionary<string, dynamic>)c)[StringHelper.FirstCharUpper(fieldName)],
                parentValue = c.ParentId,
            });

            // cacheDataList is a deferred Select, so each GetParentLabelList call enumerates and
            // projects it again.
            foreach (TreeOptionsItem item in dataList)
            {
                // Only the label changes: it becomes the labels returned for the item's id joined
                // with ">", for example "x>y>z". The value and parentValue are kept.
                renderList.Add(
                        new TreeOptionsItem()
                        {
                            label = string.Join(">", IEnumerableHelper.GetParentLabelList(cacheDataList, item.value, true)),
                            value = item.value,
                            parentValue = item.parentValue
                        }
                    );
            }

            return renderList;
        }
        #endregion
    }
}
