/*
 * Loads table rows as dynamic records, either by a comma-separated id list or by an SQL condition,
 * and only for field names on a fixed whitelist. The context-taking methods run the
 * CheckCrudParamsBLL checks, copy the multilevel flag from the context into IsMultilevelTable, and
 * then call the overloads that take plain parameters. Those overloads build the select list with
 * FormatFields and query through QueryToDynamic. For multilevel tables, the id lookup rewrites
 * each Name into its ancestor path, with the site name in front for pa_column.
 */
using ValsaLia.Common;
using ValsaLia.Utils;
using ValsaLia.Utils.ORM;
using System.Collections.Generic;
using System.Linq;

namespace ValsaLia.BLL
{
    public class LoadListByIdsBLL
    {
        /// <summary>
        /// 是多级菜单的数据表
        /// </summary>
        public bool IsMultilevelTable { get; set; }

        public LoadListByIdsBLL()
        {
        }

        public IEnumerable<dynamic> LoadListByIds(MvcControllerContext context)
        {
            var dbContext = context.DbContext;
            var ids = context.Data["ids"];
            // An empty ids value returns null before any validation, so callers get null rather
            // than an empty sequence.
            if (string.IsNullOrEmpty(ids))
            {
                return null;
            }
            var bll= new CheckCrudParamsBLL(context);
            bll.CheckTableParams();
            bll.CheckIds("ids");
            bll.CheckField();
            //数据表
            var table = context.Table;
            //读取菜单的字段
            var field = context.Data["field"];
            //listOrder
            var listOrder = context.ListOrder;

            IsMultilevelTable = context.IsMultilevelTable;

            return LoadListByIds(dbContext, table, field, ids, listOrder);
        }

        public IEnumerable<dynamic> LoadListByIds(DataBaseContext dbContext, string table, string textField, string ids, string order = null)
        {
            // The id list goes through StringHelper.Unique<int>, and an empty result gives null.
            ids = StringHelper.Unique<int>(ids);
            if (string.IsNullOrEmpty(ids))
            {
                return null;
            }
            var fields = FormatFields(textField, IsMultilevelTable);
            if (string.IsNullOrEmpty(fields))
            {
                return null;
            }

            var strIds = "";
            // A single id such as "5" becomes " id=5", and a list such as "3,7" becomes " id in
            // (3,7)".
            if (StringHelper.IsInt(ids))
            {
                strIds += " id=" + ids;
            }
            else if (!string.IsNullOrEmpty(ids))
            {
                strIds = " id in (" + ids + ")";
            }
            else
            {
                return null;
            }

            // ToList materializes the rows, so the Name values that LoadLevelData assigns stay on
            // the returned objects.
            IEnumerable<dynamic> dataList = QueryToDynamic.Query(dbContext, table, fields, strIds, order).ToList();
            if (IsMultilevelTable)
            {
                dataList = LoadLevelData(dataList, table);
            }
            return dataList;
        }

        /// <summary>
        /// 加载列表
        /// </summary>
        /// <returns></returns>
        public IEnumerable<dynamic> LoadList(MvcControllerContext context)
        {
            var dbContext = context.DbContext;
            var bll = new CheckCrudParamsBLL(context);
            bll.CheckField();

            IsMultilevelTable = context.IsMultilevelTable;
            //数据表
            var table = context.Table;
            var fields = context.Data["field"];
            var sqlCondition = context.SqlCondition;
            var listOrder = context.ListOrder;

            return LoadList(dbContext, table, fields, sqlCondition, listOrder);
        }

        private IEnumerable<dynamic> LoadList(DataBaseContext dbContext, string table, string fields, string sqlContion, string listOrder = null)
        {
            fields = FormatFields(fields, IsMultilevelTable);
            if (string.IsNullOrEmpty(fields))
            {
                return null;
            }

            // Unlike the id lookup, this result is returned without ToList and without building
            // level paths.
            return QueryToDynamic.Query(dbContext, table, fields, sqlContion, listOrder);
        }

        /// <summary>
        /// 加载级别数据
        /// </summary>
        /// <param name="dataList"></param>
        /// <param name="table"></param>
        /// <returns></returns>
        private IEnumerable<dynamic> LoadLevelData(IEnumerable<dynamic> dataList, string table)
        {
            SiteBLL siteBLL = null;
            ColumnBLL columnBLL = null;
            // Both helpers are created only for pa_column, and the same check below guards their
            // use.
            if (table.Equals("pa_column", System.StringComparison.OrdinalIgnoreCase))
            {
                siteBLL = new SiteBLL();
                columnBLL = new ColumnBLL();
            }

            foreach (var item in dataList)
            {
                int id = item.Id;
                string parentPrefixStr = "";
                if (table.Equals("pa_column", System.StringComparison.OrdinalIgnoreCase))
                {
                    // Each column's site is loaded through its SiteId, and a found site adds its
                    // name in brackets.
                    int siteId=columnBLL.GetData(id).SiteId;
                    var site=siteBLL.GetData(siteId);
                    if (site != null)
                    {
                        parentPrefixStr += "[" + site.Name+"]";//获取 站点名称
                    }
                }

                var parentIds = CommonDataHelper.GetParentIds(table, id);//获取上级ID
                var parentNames = CommonDataHelper.GetParentNodeName(table, "name", parentIds);//获取上级name 数组List string

                string name = item.Name;
                if (parentNames.Count > 0)
                {
                    // With parents ["A","B"] and name "C" the result is "A>B>C", or "[S]A>B>C" for
                    // a pa_column row in site "S".
                    name = string.Join(">", parentNames) + ">" + name;//拼接路径名称
                }
                item.Name = parentPrefixStr + name;
            }
            return dataList;
        }
        /// <summary>
        /// 格式化字段
        /// </summary>
        /// <param name="textField"></param>
        /// <returns></returns>
        private string FormatFields(string textField, bool isMultilevelTable = false)
        {
            //规定字段
            var fields = new string[] { "id", "name", "title", "remark","username","uid","departmentId","memberGroupId", "columnId", "roleId" };
            // Each trimmed, comma-separated entry must match a whitelisted name regardless of
            // case, and one unknown entry makes the whole call return null. An empty textField
            // splits to "", which also fails.
            foreach (var item in textField.Split(','))
            {
                var count = fields.Where(c => c.Equals(item.Trim(), System.StringComparison.OrdinalIgnoreCase)).Count();
                if (count == 0)
                {
                    return null;
                }
            }
            if (isMultilevelTable)
            {
                // For example, "name" becomes "id,level,isFinal,parentId,xuhao,name".
                // Unique<string> then handles repeats such as an id the caller already gave.
                textField = "id,level,isFinal,parentId,xuhao," + textField;
            }
            else
            {
                textField = "id," + textField;
            }
            textField = StringHelper.Unique<string>(textField);
            return textField;
        }
    }
}
