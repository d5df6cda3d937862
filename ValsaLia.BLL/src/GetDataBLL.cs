/*
 * Builds Value/Label lists from a database table for controller requests. The context overloads
 * read request data, validate parameters and copy IsMultilevelTable from the context, then call
 * the lower overloads. Those overloads check the requested field names against a whitelist, query
 * the rows as dynamic objects with Value and Label, and may rewrite each Label into an ancestor
 * path. Because IsMultilevelTable is instance state read by the lower overloads, callers of the
 * public DataBaseContext overload must set it first.
 */
using ValsaLia.Common;
using ValsaLia.Utils;
using ValsaLia.Utils.ORM;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ValsaLia.BLL
{
    public class GetDataBLL
    {
        /// <summary>
        /// Read by LoadListByIds, LoadList and FormatFields to choose the selected columns and
        /// whether labels become paths.
        /// </summary>
        public bool IsMultilevelTable{get;set;}

        public string GetName(MvcControllerContext context,string nameField, int id) {
            // Non-positive ids return null without querying, while a missing row or field yields
            // an empty string through the ?? after the cast.
            if (id <= 0) {
                return null;
            }
            var table = context.Table;
            var dbContext = context.DbContext;
            string sqlCondition = "id=" + id;
            return (string)DbDataBasicMethod.GetField(dbContext, table, nameField, sqlCondition)??"";
        }

        public IEnumerable<dynamic> LoadListByIds(MvcControllerContext context) {
            var dbContext = context.DbContext;
            string ids = context.Data["data"];
            
            ids = StringHelper.Unique<int>(ids);
            if (string.IsNullOrEmpty(ids)) {
                return null;
            }
            
            CheckCrudParamsBLL checkParams = new CheckCrudParamsBLL(context);
            var check = checkParams.CheckTableParams();
            // A table check with State 0 stops the request by throwing its message before any
            // query runs.
            if (check.State == 0) {
                throw new Exception(check.Msg);
            }
            checkParams.CheckField();

            var table = context.Table;
            string textField = context.Data["textField"];
            var listOrder = context.ListOrder;
            // Must be assigned before the call below, since the field list and the label rewriting
            // both branch on it.
            IsMultilevelTable = context.IsMultilevelTable;
            return LoadListByIds(dbContext, table, textField, ids, listOrder);
        }

        public IEnumerable<dynamic> LoadListByIds(DataBaseContext dbContext,string table, string textField,string ids, string order = null) {
            bool reorderByIds = false;
            ids = StringHelper.Unique<int>(ids);
            if (string.IsNullOrEmpty(ids))
            {
                return null;
            }

            // A null here means at least one requested field was outside the whitelist, so nothing
            // is queried.
            string fields = FormatFields(textField, IsMultilevelTable);
            if (string.IsNullOrEmpty(fields)) {
                return null;
            }

            string sqlCondition="";
            //判断Data["data"]类型为intStr,最后以[id]=Data["data"]查询
            if (StringHelper.IsInt(ids))
            {
                sqlCondition += " [id]=" + ids;
            }
            else if(!string.IsNullOrEmpty(ids)) {//否则判断list类型，->[id] in(Data["data"])
                sqlCondition = " [id] in (" + ids + ")";
                reorderByIds = true;
            }
            else {
                return null;
            }
            
            var list = QueryToDynamic.Query(dbContext, table, fields, sqlCondition, order).ToList();

            // Runs on the materialized list so the Label changes made in LoadLevelData stay on
            // these rows.
            if (IsMultilevelTable) {
                list = LoadLevelData(list, table).ToList();
            }


            // Rebuilds the list in the order of the ids string: for ids "3,1,2" and rows returned
            // as 1,2,3 the result is 3,1,2, and ids without a row are dropped.
            if (reorderByIds) {
                var orderList = new List<dynamic>();
                var insertIdArray = ids.Split(',');
                foreach (var id in insertIdArray)
                {
                    dynamic item = list.Where(c => ((int)c.Value).ToString() == id).FirstOrDefault();
                    if (item != null) {
                        orderList.Add(item);
                    }
                }

                list = orderList;
            }
            return list;

        }
        
        public IEnumerable<dynamic> LoadList(MvcControllerContext context) {
            var dbContext = context.DbContext;
            CheckCrudParamsBLL checkParams = new CheckCrudParamsBLL(context);
            checkParams.CheckField();
            IsMultilevelTable = context.IsMultilevelTable;

            string table = context.Table;
            string fields = context.Data["field"];
            string sqlContion = context.SqlCondition;
            var listOrder = context.ListOrder;
            return LoadList(dbContext, table, fields, sqlContion, listOrder);
        }

        
        private IEnumerable<dynamic> LoadList(DataBaseContext dbContext, string table,string fields, string sqlContion,string listOrder = null) {
            fields = FormatFields(fields, IsMultilevelTable);
            if (string.IsNullOrEmpty(fields)) {
                return null;
            }

            return QueryToDynamic.Query(dbContext, table, fields, sqlContion, listOrder);
        }

        /// <summary>
        /// Sets each Label to its ancestor names joined by "&gt;", e.g. parents ["Home","Media"]
        /// and Label "News" give "Home&gt;Media&gt;News". For pa_column rows, a bracketed site name
        /// is also prefixed, as in "[Main]Home&gt;Media&gt;News".
        /// </summary>
        private IEnumerable<dynamic> LoadLevelData(IEnumerable<dynamic> dataList, string table) {
            SiteBLL siteBLL = null;
            ColumnBLL columnBLL=null;
            // The column and site helpers are created once here, only for pa_column, and reused
            // for every row.
            if (table.Equals("pa_column", System.StringComparison.OrdinalIgnoreCase)) {
                siteBLL = new SiteBLL();
                columnBLL = new ColumnBLL();
            }    
            foreach (var item in dataList)
            {
                int id = item.Value;
                string siteName = "";
                if (table.Equals("pa_column", System.StringComparison.OrdinalIgnoreCase))
                {
                    int siteId = columnBLL.GetData(id).SiteId;
                    dynamic site = siteBLL.GetData(siteId);
                    if (site!=null) {
                        siteName = "[" + site.Name + "]";
                    }
                }

                var parentIds = CommonDataHelper.GetParentIds(table,id);
                List<string> parents = CommonDataHelper.GetParentNodeName(table, "name", parentIds);
                string path = item.Label;
                if (parents.Count > 0) {
                    path = string.Join(">", parents) + ">" + path;
                }
                item.Label = siteName + path;
            }
            return dataList;
        }


        /// <summary>
        /// Each comma-separated name must match the whitelist case-insensitively, otherwise null is
        /// returned. For example, "name" becomes "[id] as [Value],[name] as [Label]". In multilevel
        /// mode, Level, isNode, parentId and xuhao are added, and the text field is inserted
        /// without brackets.
        /// </summary>
        private string FormatFields(string textField,bool isMultilevelTable=false) {
            string[] constFields = new string[] { "id", "name", "title", "remark", "username", "uid", "departmentId", "memberGroupId", "columnId", "roleId" };
            foreach (var field in textField.Split(','))
            {
                if (constFields.Where(c=>c.Equals(field,StringComparison.OrdinalIgnoreCase)).Count()<=0) {
                    return null;
                }
            }
            if (isMultilevelTable) {
                textField = "[id] as [Value],[Level],[isNode],[parentId],[xuhao]," + textField + " as [Label]";
            }
            else {
                textField = "[id] as [Value],[" + textField + "] as [Label]";
            }
            textField = StringHelper.Unique<string>(textField);
            return textField;
        }

    }
}
