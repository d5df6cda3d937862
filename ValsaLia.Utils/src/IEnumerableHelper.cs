/*
 * Extension helpers that convert between a string-keyed dictionary and a NameValueCollection, page
 * an in-memory sequence while writing its totals onto a PageInfo, and walk or build trees of
 * TreeOptionsItem records linked by value and parentValue. The tree methods find nodes by scanning
 * the whole source and recurse one level per call. A parentValue of 0 marks a root in every tree
 * method. TransformTreeOptions assigns children onto the passed items themselves, so the returned
 * roots are the same objects as in the source.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;

namespace ValsaLia.Utils
{
    public static class IEnumerableHelper
    {
        public static NameValueCollection FormatNameValueCollection(this Dictionary<string, object> dictionary)
        {
            NameValueCollection nameValue = new NameValueCollection();
            foreach (KeyValuePair<string, object> item in dictionary)
            {
                // The dynamic cast makes the StringHelper.Format overload be chosen at run time
                // from the value's actual type rather than from object.
                nameValue[item.Key] = StringHelper.Format<string>((dynamic)item.Value);
            }
            return nameValue;
        }


        public static Dictionary<string, string> FormatDictionary(NameValueCollection nameValueCollection)
        {
            // Keys are compared case-insensitively under the current culture, so keys that differ
            // only by case under that culture collapse to one entry.
            Dictionary<string, string> dictionary = new Dictionary<string, string>(StringComparer.CurrentCultureIgnoreCase);
            // Enumerating a NameValueCollection yields its keys, and its indexer returns all
            // values of a key joined by commas, so each key keeps every value in one string.
            foreach (string key in nameValueCollection)
            {
                // When two keys collapse under the comparer, the first one enumerated keeps its
                // value and later ones are skipped rather than throwing.
                if (!dictionary.ContainsKey(key))
                    dictionary.Add(key, nameValueCollection[key]);
            }
            return dictionary;
        }
        /// <summary>
        /// 对列表做分页
        /// </summary>
        public static IEnumerable<object> Split(this IEnumerable<object> dataList, PageInfo pageInfo)
        {
            // Count() enumerates the source once and Skip/Take enumerate it again later, because
            // the returned sequence is deferred.
            int totalCount = dataList.Count();
            int page = pageInfo.CurrentPage;
            int pageSize = pageInfo.PageSize;
            // Ceiling division: 23 records with PageSize 10 gives 23 % 10 = 3, so 2 + 1 = 3 pages.
            // PageSize is a divisor, so zero throws DivideByZeroException.
            int pageCount = (totalCount % pageSize == 0) ? totalCount / pageSize : totalCount / pageSize + 1;
            pageInfo.RecordCount = totalCount;
            pageInfo.PageCount = pageCount;
            // CurrentPage is 1-based: page 3 of size 10 skips 20 records and takes at most 10,
            // here the last 3.
            return dataList.Skip<object>((page - 1) * pageSize).Take<object>(pageSize);
        }


        /// <summary>
        /// 对列表做分页
        /// </summary>
        public static IEnumerable<T> Split<T>(this IEnumerable<T> dataList, PageInfo pageInfo) where T : class
        {
            int totalCount = dataList.Count();
            int page = pageInfo.CurrentPage;
            int pageSize = pageInfo.PageSize;
            // Same page arithmetic as the object overload; RecordCount and PageCount are set on
            // pageInfo as soon as this runs, before the caller enumerates the page.
            int pageCount = (totalCount % pageSize == 0) ? totalCount / pageSize : totalCount / pageSize + 1;
            pageInfo.RecordCount = totalCount;
            pageInfo.PageCount = pageCount;
            return dataList.Skip((page - 1) * pageSize).Take(pageSize);
        }


        /// <summary>
        /// 获取树形菜单的parentValue列表
        /// </summary>
        /// <typeparam name="T">Type</typeparam>
        /// <param name="sourceList">原始菜单</param>
        /// <param name="curentId">当前菜单Id</param>
        /// <param name="includeSelf">是否包含当前菜单</param>
        /// <returns>List</returns>
        public static IEnumerable<int> GetParentValueList<T>(this IEnumerable<T> sourceList, int curentId, bool includeSelf = true) where T : TreeOptionsItem
        {
            var hashSet = new HashSet<int>();
            // An id not in the list yields an empty result.
            var current = sourceList.Where(c => c.value == curentId).FirstOrDefault();
            if (current == null)
                return hashSet;
            if (includeSelf)
                hashSet.Add(curentId);
            var parentValue = current.parentValue;
            if (parentValue == 0)
                return hashSet;
            var parent = sourceList.Where(c => c.value == parentValue).FirstOrDefault();
            if (parent != null)
            {
                // Recursing with includeSelf false returns the parent's ancestors ordered root
                // first. With 1 (root), 2 under 1 and 3 under 2, asking for 3 gives set {3}, adds
                // 2, then the reversed sub-result 2 and 1 (the repeated 2 is dropped by the set),
                // and the final reverse returns 1, 2, 3.
                var subList = GetParentValueList(sourceList, parent.value, false);
                if (subList.Count() > 0)
                {
                    hashSet.Add(parent.value);
                    foreach (var subItem in subList.Reverse())
                    {
                        hashSet.Add(subItem);
                    }
                }
                else
                {
                    hashSet.Add(parent.value);
                }
            }

            // Reversing turns the leaf-to-root insertion order into root-to-leaf.
            return hashSet.Reverse().ToList();

        }


        /// <summary>
        /// 获取树形菜单的parentLabel列表
        /// </summary>
        /// <typeparam name="T">Type</typeparam>
        /// <param name="sourceList">原始菜单</param>
        /// <param name="curentId">当前菜单Id</param>
        /// <param name="includeSelf">是否包含当前菜单</param>
        /// <returns>List</returns>
        public static IEnumerable<string> GetParentLabelList<T>(this IEnumerable<T> soruceList, int curentId, bool includeSelf = true) where T : TreeOptionsItem
        {
            var list = new List<string>();
            var current = soruceList.Where(c => c.value == curentId).FirstOrDefault();
            if (current == null)
                return list;
            if (includeSelf)
                list.Add(current.label);
            var parentId = current.parentValue;
            if (parentId == 0)
                return list;
            var parent = soruceList.Where(c => c.value == parentId).FirstOrDefault();
            if (parent != null)
            {
                // With 1 (root) and 2 under 1, asking for 2 gives [label2]; the recursive call on
                // 1 returns empty, so label1 is appended and the final reverse yields label1,
                // label2.
                var subList = GetParentLabelList(soruceList, parent.value, false);
                if (subList.Count() > 0)
                {
                    list.Add(parent.label);
                    foreach (var subItem in subList.Reverse())
                    {
                        list.Add(subItem);
                    }
                }
                else
                {
                    list.Add(parent.label);
                }


            }

            return list.Reverse<string>().ToList<string>();
        }


        /// <summary>
        /// 获取子菜单值列表
        /// </summary>
        /// <typeparam name="T">Type</typeparam>
        /// <param name="soruceList">源菜单</param>
        /// <param name="curentId">当前菜单Id</param>
        /// <param name="includeSelf">是否包含自己</param>
        /// <returns></returns>
        public static IEnumerable<int> GetChildrenValueList<T>(this IEnumerable<T> soruceList, int curentId, bool includeSelf = true) where T : TreeOptionsItem
        {
            var hashSet = new HashSet<int>();
            var current = soruceList.Where(c => c.value == curentId).FirstOrDefault();
            if (current == null)
                return hashSet;
            if (includeSelf)
                hashSet.Add(current.value);
            // ToList snapshots the direct children before recursion rescans the source for each of
            // them.
            foreach (var item in soruceList.Where(c => c.parentValue == curentId).ToList())
            {
                // Depth-first: with 2 and 4 under 1 and 3 under 2, asking for 1 adds 1, then 2 and
                // its descendant 3, then 4, giving {1, 2, 3, 4}. The set drops any value reached
                // twice.
                var subList = GetChildrenValueList(soruceList, item.value, false);
                if (subList.Count() > 0)
                {
                    hashSet.Add(item.value);
                    foreach (var subItem in subList)
                    {
                        hashSet.Add(subItem);
                    }
                }
                else
                {
                    hashSet.Add(item.value);
                }
            }

            return hashSet;
        }


        /// <summary>
        /// 转换为树形菜单
        /// </summary>
        /// <typeparam name="T">Type</typeparam>
        /// <param name="sourceList">原始菜单</param>
        /// <returns>List</returns>
        public static IEnumerable<T> TransformTreeOptions<T>(this IEnumerable<T> sourceList) where T : TreeOptionsItem
        {
            // Building starts from the items whose parentValue is 0; the helper returns null when
            // there are none, which is replaced here by an empty list.
            var enumerable = TransformTreeOptionsItem(sourceList, 0);
            if (enumerable == null)
            {
                enumerable = new List<T>();
            }
            return enumerable;
        }
        /// <summary>
        /// Returns the items whose parentValue matches, each given its subtree, or null when none
        /// match, so leaf nodes end with children set to null rather than an empty list.
        /// </summary>
        private static IEnumerable<T> TransformTreeOptionsItem<T>(IEnumerable<T> sourceList, int parentValue) where T : TreeOptionsItem
        {
            var tempList = sourceList.ToList();

            // The working pool passed to deeper levels drops this level's items, so each recursion
            // scans a shrinking list.
            tempList.RemoveAll(c => c.parentValue == parentValue);

            var list = sourceList.Where(c => c.parentValue == parentValue).ToList();
            if (list.Count() == 0)
                return null;
            foreach (var item in list)
            {
                // The pool and list hold the same object references as the source, so this sets
                // children on the caller's items.
                item.children = TransformTreeOptionsItem(tempList, item.value);
            }
            return list;
        }
    }
}
