/*
 * Razor HtmlHelper extensions that read rows from sub tables, either as a filtered and paged list,
 * as a single row, as a neighbouring row by id, or as a count. A sub table is named directly or
 * resolved from a parent table and field through SubTableBLL.GetName, and its existence is checked
 * with IsExists before it is queried. Each call takes a DataBaseContext from DbHelper.DbContext
 * and sets parameters on it with SetDbParamter before running QueryToDynamic.QueryFirst, so the
 * parameters and the query must share that context. Single-row reads select the columns that
 * GetDetailItemFields builds from all field definitions.
 */
using System.Collections.Generic;
using System.Linq;
using ValsaLia.Utils;
using ValsaLia.Utils.ORM;
using ValsaLia.Common;
using ValsaLia.BLL;

namespace System.Web.Mvc.Html
{
    /// <summary>
    /// 子数据方法
    /// </summary>
    public static class HtmlHelperSubDataMethod
    {
        /// <summary>
        /// 子数据显示名称
        /// </summary>
        /// <param name="htmlHelper"></param>
        /// <param name="parentTable">父表名</param>
        /// <param name="parentField">父表字段名</param>
        /// <returns></returns>
        public static string SubTableName(this HtmlHelper htmlHelper, string parentTable, string parentField)
        {
            // Opens its own context, and SubDataList uses it to resolve the table when both
            // ParentTable and ParentField are given.
            return new SubTableBLL(DbHelper.DbContext()).GetName(parentTable, parentField);
        }

        /// <summary>
        /// 获取子数据列表
        /// 例子:@Html.SubDataList(new{Table="T_SubChanpin",ShowNumber=3},"a.fklanmu=25")
        /// </summary>
        /// <param name="htmlHelper"></param>
        /// <param name="objParams">参数</param>
        /// <param name="sqlCondition">sql条件</param>
        /// <param name="sqlParamters">sql参数（对应参数化）</param>
        /// <param name="pageInfo">分页类</param>
        /// <returns></returns>
        public static IEnumerable<dynamic> SubDataList(this HtmlHelper htmlHelper, object objParams, string sqlCondition = null, object sqlParamters = null, PageInfo pageInfo = null)
        {
            var dbparameters = new DbKeyValueList();
            // The parameter object goes to JSON and back into a dictionary, so the property names
            // of an anonymous object such as new{Table="T_SubChanpin",ShowNumber=3} become the
            // keys checked below.
            IDictionary<string, object> paramters = JsonHelper.DeserializeObject<IDictionary<string, object>>(JsonHelper.JsonParse(objParams));
            string subTable = null;
            if (paramters.ContainsKey("Table") && paramters["Table"] != null)
            {
                subTable = paramters["Table"].ToString();
            }
            // When both parent keys are present, the resolved name replaces any Table value.
            if (paramters.ContainsKey("ParentTable") && paramters.ContainsKey("ParentField"))
            {
                string parentTable = paramters["ParentTable"].ToString();
                string parentField = paramters["ParentField"].ToString();
                subTable = SubTableName(htmlHelper, parentTable, parentField);
            }
            // No resolvable table name gives an empty list without touching the database.
            if (!subTable.IsStr())
            {
                return new List<dynamic>();
            }
            var dbContext = DbHelper.DbContext();
            var subTableBLL = new SubTableBLL(dbContext);
            // A table that IsExists rejects also gives an empty list, before any other key is
            // read.
            if (!subTableBLL.IsExists(subTable, true))
            {
                return new List<dynamic>();
            }
            string orderBy = "id desc";
            if (paramters.ContainsKey("OrderBy") && paramters["OrderBy"] != null)
            {
                orderBy = paramters["OrderBy"].ToString();
            }
            string fields = "*";
            if (paramters.ContainsKey("Fields") && paramters["Fields"] != null)
            {
                fields = paramters["Fields"].ToString();
            }
            // Collects fixed filters whose values are bound through dbparameters rather than
            // written into the SQL text.
            List<string> listCon = new List<string>();
            // ParentId is used only when its text is an integer: "25" adds parentId=@parentId
            // bound to 25, while "abc" adds no filter at all.
            if (paramters.ContainsKey("ParentId") && paramters["ParentId"] != null && paramters["ParentId"].ToString().IsInt())
            {
                int parentId = int.Parse(paramters["ParentId"].ToString());
                dbparameters.Add("parentId", parentId);
                listCon.Add("parentId=@parentId");
            }
            if (paramters.ContainsKey("Uid") && paramters["Uid"] != null && paramters["Uid"].ToString().IsInt())
            {
                int uid = paramters["Uid"].ToString().Format<int>();
                dbparameters.Add("Uid", uid);
                listCon.Add("Uid=@Uid");
            }
            // A Username that fails the IsUserName check is ignored, not rejected.
            if (paramters.ContainsKey("Username") && paramters["Username"] != null && paramters["Username"].ToString().IsUserName())
            {
                string userName = paramters["Username"].ToString().Format<string>();
                dbparameters.Add("username", userName);
                listCon.Add("username=@userName");
            }
            // A missing or null State falls to the else branch and filters state=1, but a present
            // non-integer State such as "x" adds no state filter, so rows of every state are
            // returned.
            if (paramters.ContainsKey("State") && paramters["State"] != null)
            {
                if (paramters["State"].ToString().IsInt())
                {
                    dbparameters.Add("State", paramters["State"].ToString().Format<int>());
                    listCon.Add("state=@State");
                }
            }
            else
            {
                dbparameters.Add("State", 1);
                listCon.Add("state=@State");
            }
            // Without a valid integer ShowNumber, 20 rows are requested.
            int showNumber = 20;
            if (paramters.ContainsKey("ShowNumber") && paramters["ShowNumber"] != null && paramters["ShowNumber"].ToString().IsInt())
            {
                showNumber = int.Parse(paramters["ShowNumber"].ToString());
            }
            // For example, ParentId=25 with no State gives "parentId=@parentId and state=@State",
            // and with sqlCondition "a.fklanmu=25" the final text is "parentId=@parentId and
            // state=@State and a.fklanmu=25".
            string condition = string.Join(" and ", listCon);
            if (string.IsNullOrEmpty(sqlCondition))
            {
                sqlCondition = condition;
            }
            else if (!string.IsNullOrEmpty(condition))
            {
                sqlCondition = condition + " and " + sqlCondition;
            }
            // Passes the built dbparameters and the caller's sqlParamters separately, along with
            // pageInfo, for the shared list query.
            return HtmlHelperGetDataMethod.GetDataList(dbContext,pageInfo, showNumber, subTable, fields, sqlCondition, dbparameters, sqlParamters, orderBy);
        }

        /// <summary>
        /// 子数据下一篇（按Id）
        /// </summary>
        /// <param name="htmlHelper"></param>
        /// <param name="subTable">子数据表名</param>
        /// <param name="currentId">当前数据Id</param>
        /// <param name="condition">sql条件</param>
        /// <param name="sqlParamters">sql参数（对应参数化）</param>
        /// <returns></returns>
        public static dynamic SubDataNext(this HtmlHelper htmlHelper, string subTable, int currentId, string condition = "", object sqlParamters = null)
        {
            // An unknown table returns the int 0 here, while a missing neighbour below returns
            // null.
            int nextId = 0;
            DataBaseContext dbContext = DbHelper.DbContext();
            SubTableBLL subTableBLL = new SubTableBLL(dbContext);
            if (!subTableBLL.IsExists(subTable, true))
            {
                return nextId;
            }
            // Prefixes the caller's condition so it can follow the fixed state and id filter.
            if (!string.IsNullOrEmpty(condition))
            {
                condition = " and " + condition;
            }
            // The caller's parameters must be set on this context before QueryFirst so that
            // placeholders in condition can bind.
            dbContext.SetDbParamter(sqlParamters);
            // Takes the largest id below currentId among state 1 rows: with ids 7, 9 and 12 and
            // currentId 10, the result is 9, and when no row matches the null-conditional gives 0.
            nextId = (int)(QueryToDynamic.QueryFirst(dbContext, subTable, "id", "[state]=1 and id<" + currentId + condition, "id desc")?.Id ?? 0);
            if (nextId > 0)
            {
                // Reuses the same context to load the neighbour with the detail field list.
                return GetSubData(htmlHelper, subTable, nextId, dbContext);
            }
            return null;
        }

        /// <summary>
        /// 子数据上一篇（按Id）
        /// </summary>
        /// <param name="htmlHelper"></param>
        /// <param name="subTable">子数据表名</param>
        /// <param name="currentId">当前数据Id</param>
        /// <param name="condition">sql条件</param>
        /// <param name="sqlParamters">sql参数（对应参数化）</param>
        /// <returns></returns>
        public static dynamic SubDataPrevious(this HtmlHelper htmlHelper, string subTable, int currentId, string condition = "", object sqlParamters = null)
        {
            // As in SubDataNext, an unknown table returns 0 and a missing neighbour returns null.
            int preId = 0;
            DataBaseContext dbContext = DbHelper.DbContext();
            SubTableBLL subTableBLL = new SubTableBLL(dbContext);
            if (!subTableBLL.IsExists(subTable, true))
            {
                return preId;
            }
            if (!string.IsNullOrEmpty(condition))
            {
                condition = " and " + condition;
            }
            dbContext.SetDbParamter(sqlParamters);
            // Takes the smallest id above currentId: with ids 7, 9 and 12 and currentId 10, the
            // result is 12.
            preId = (int)(QueryToDynamic.QueryFirst(dbContext, subTable, "id", "[state]=1 and id>" + currentId + condition, "id asc")?.Id ?? 0);
            if (preId > 0)
            {
                return GetSubData(htmlHelper, subTable, preId, dbContext);
            }
            return null;
        }

        /// <summary>
        /// 根据父表名和父表字段关联获取子数据
        /// </summary>
        /// <param name="htmlHelper"></param>
        /// <param name="parentTable">父表名</param>
        /// <param name="parentField">父表字段名</param>
        /// <param name="parentId">父表id</param>
        /// <returns></returns>
        public static dynamic SubData(this HtmlHelper htmlHelper, string parentTable, string parentField, int parentId)
        {
            // Empty names or a non-positive parentId return null without opening a context.
            if (string.IsNullOrEmpty(parentTable) || string.IsNullOrEmpty(parentField) || parentId <= 0)
            {
                return null;
            }
            DataBaseContext dbContext = DbHelper.DbContext();
            // Resolves the sub table from the parent pair, and an empty result stops the lookup.
            var subTableName = new SubTableBLL(dbContext).GetName(parentTable, parentField);
            if (string.IsNullOrEmpty(subTableName))
            {
                return null;
            }
            var fields = GetDetailItemFields(subTableName, dbContext);

            dbContext.SetDbParamter("parentId", parentId);
            // Returns the first active row linked to parentId, with no ordering given, so only one
            // of several matching rows comes back.
            return QueryToDynamic.QueryFirst(dbContext, subTableName, fields, "parentId=@parentId and state=1");
        }

        /// <summary>
        /// 根据子表名和子表数据Id获取子数据
        /// </summary>
        /// <param name="htmlHelper"></param>
        /// <param name="subTable">子表名</param>
        /// <param name="Id">子表数据表Id</param>
        /// <returns></returns>
        public static dynamic SubData(this HtmlHelper htmlHelper, string subTable, int Id)
        {
            // Rejects an empty table name or a non-positive Id before any database access.
            if (string.IsNullOrEmpty(subTable) || Id <= 0)
            {
                return null;
            }
            DataBaseContext dbContext = DbHelper.DbContext();
            var subTableBLL = new SubTableBLL(dbContext);
            if (!subTableBLL.IsExists(subTable, true))
            {
                return null;
            }
            var fields = GetDetailItemFields(subTable, dbContext);

            dbContext.SetDbParamter("Id", Id);
            // Returns the row only when it is active (state=1), otherwise null.
            return QueryToDynamic.QueryFirst(dbContext, subTable, fields, "Id=@Id and state=1");
        }

        /// <summary>
        /// 获取子数据
        /// </summary>
        /// <param name="htmlHelper"></param>
        /// <param name="subTableName">子表名</param>
        /// <param name="id">子表数据表Id</param>
        /// <param name="dbContext">数据库上下文</param>
        /// <returns></returns>
        private static dynamic GetSubData(this HtmlHelper htmlHelper, string subTableName, int id, DataBaseContext dbContext = null)
        {
            if (string.IsNullOrEmpty(subTableName) || id <= 0)
            {
                return null;
            }
            // Opens a context only when the caller did not pass one, so SubDataNext and
            // SubDataPrevious keep using theirs.
            if (dbContext == null)
            {
                dbContext = DbHelper.DbContext();
            }
            SubTableBLL subTableBLL = new SubTableBLL(dbContext);
            if (!subTableBLL.IsExists(subTableName, true))
            {
                return null;
            }
            var fields = GetDetailItemFields(subTableName, dbContext);

            dbContext.SetDbParamter("id", id);
            // Filters by id alone, without a state check, and relies on the callers' state=1
            // neighbour search.
            return QueryToDynamic.QueryFirst(dbContext, subTableName, fields, "id=@id");
        }

        /// <summary>
        /// 子类数据数量统计
        /// </summary>
        /// <param name="htmlHelper"></param>
        /// <param name="fieldId">字段Id号(TableField表Id号)</param>
        /// <param name="parentId">父表Id</param>
        /// <returns></returns>
        public static int SubDataCount(this HtmlHelper htmlHelper, int fieldId, int parentId)
        {
            // Builds SubTableDataBLL from the TableField id rather than from a context, and counts
            // the rows under parentId.
            return new SubTableDataBLL(fieldId).Count(parentId);
        }

        /// <summary>
        /// Loads every field definition and lets FieldHelper pick the list-item columns of the
        /// named sub table.
        /// </summary>
        private static string GetListItemFields(string subtableName, DataBaseContext dbContext)
        {
            var fields = new FieldBLL(dbContext).GetList();
            return FieldHelper.GetListItemFields(fields, TableTypeEnum.SubTable, subtableName);
        }

        /// <summary>
        /// Same source as the list version, but selects the detail columns that all the single-row
        /// reads in this class use.
        /// </summary>
        private static string GetDetailItemFields(string subtableName, DataBaseContext dbContext)
        {
            var fields = new FieldBLL(dbContext).GetList();
            return FieldHelper.GetDetailItemFields(fields, TableTypeEnum.SubTable, subtableName);
        }
    }
}
