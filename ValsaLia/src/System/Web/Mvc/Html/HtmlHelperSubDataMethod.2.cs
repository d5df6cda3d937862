/*
 * Extends the MVC HtmlHelper so views can read rows from configured sub-tables. Most methods open
 * a context through DbHelper, confirm the sub-table exists with SubTableBLL (or resolve its name
 * from a parent table and field), then query through QueryToDynamic or HtmlHelperGetDataMethod.
 * SubDataList turns a loose parameter object into parameterised filters, a checked field list, a
 * checked ordering and a row count. SubDataNext and SubDataPrevious find a neighbouring id with
 * state 1, then load that row's detail fields through GetSubData on the same context. Parameters
 * are set on the context with SetDbParamter before the query that uses them.
 */
using Newtonsoft.Json;
using ValsaLia.BLL;
using ValsaLia.Common;
using ValsaLia.Utils;
using ValsaLia.Utils.ORM;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web.Mvc.Html;

namespace System.Web.Mvc.Html
{
    /// <summary>
    /// 封装Html 子表数据方法
    /// </summary>
    public static class HtmlHelperSubDataMethod
    {
        /// <summary>
        /// Accepts a leading * or identifier followed by comma-separated identifiers made of word
        /// characters, brackets and dots. For example "id, [title], t.name" matches, but "id; x"
        /// does not, so such text never reaches the field list.
        /// </summary>
        private static readonly Regex FieldsRegex = new Regex(@"^\s*(\*|[\w\[\]\.]+)(\s*,\s*[\w\[\]\.]+)*\s*$");
        /// <summary>
        /// Each ordering item is an identifier optionally followed by asc or desc, matched
        /// case-insensitively. For example "id desc, title" matches, while "id desc; x" fails and
        /// the default ordering is kept.
        /// </summary>
        private static readonly Regex OrderByRegex = new Regex(@"^\s*[\w\[\]\.]+(\s+(asc|desc))?(\s*,\s*[\w\[\]\.]+(\s+(asc|desc))?)*\s*$", RegexOptions.IgnoreCase);

        /// <summary>
        /// 获取父表对应的子表名称
        /// </summary>
        /// <param name="htmlHelper"></param>
        /// <param name="parentTable"></param>
        /// <param name="parentField"></param>
        /// <returns></returns>
        public static string SubTableName(this HtmlHelper htmlHelper, string parentTable, string parentField)
        {
            // This context serves only the name lookup and is separate from contexts opened by the
            // callers.
            DataBaseContext c = DbHelper.DbContext();
            SubTableBLL bll = new SubTableBLL(c);
            return bll.GetName(parentTable, parentField);
        }
        /// <summary>
        /// 获取子表数据列表,通过Json参数设置查询条件
        /// </summary>
        /// <param name="htmlHelper"></param>
        /// <param name="objParams"></param>
        /// <param name="sqlCondition"></param>
        /// <param name="sqlParamters"></param>
        /// <param name="pageInfo"></param>
        /// <returns></returns>
        public static IEnumerable<dynamic> SubDataList(
            this HtmlHelper htmlHelper,
            dynamic objParams,
            string sqlCondition = null,
            dynamic sqlParamters = null,
            PageInfo pageInfo = null
            )
        {

            // Collects the values for the @ placeholders added to the condition list below, and is
            // passed to the query together with the caller's sqlParamters.
            DbKeyValueList dbParamters = new DbKeyValueList();
            //解析Json参数
            string jsonString = JsonHelper.JsonParse(objParams);
            // The dynamic argument is serialised to JSON and read back as a dictionary, so each
            // option can be probed with ContainsKey whatever object shape the view passed.
            IDictionary<string, dynamic> queryParams = JsonHelper.DeserializeObject<IDictionary<string, dynamic>>(jsonString);

            //Table子表名称。
            //或ParentTable父表名称，ParentField 父表中的子表字段名。
            //ParentId父表Id。
            //Uid用户Id。
            //Username 用户账户。
            string subTableName = null;
            if (queryParams.ContainsKey("Table") && queryParams["Table"] != null)
            {
                subTableName = queryParams["Table"].ToString();
            }

            // When both ParentTable and ParentField keys are present, the resolved name replaces
            // any Table value read above.
            if (queryParams.ContainsKey("ParentTable") && queryParams.ContainsKey("ParentField"))
            {
                //如果存在指定父表，父字段则根据父子表关系获取子表名称
                string parentTable = queryParams["ParentTable"].ToString();
                string parentField = queryParams["ParentField"].ToString();
                subTableName = SubTableName(htmlHelper, parentTable, parentField);
            }

            // A missing table name yields an empty list, not null, so views can enumerate the
            // result directly.
            if (!StringHelper.IsStr(subTableName))
            {
                return new List<dynamic>();
            }


            DataBaseContext dbContext = DbHelper.DbContext();
            SubTableBLL subTableBLL = new SubTableBLL(dbContext);
            // The name came from caller input and is used as the table name in the query, so it
            // must match a known sub-table first.
            if (!subTableBLL.IsExists(subTableName))
            {
                return new List<dynamic>();
            }


            // Newest rows come first unless a valid OrderBy is given; a value that fails
            // OrderByRegex is ignored rather than rejected.
            string orderby = "id desc";

            if (queryParams.ContainsKey("OrderBy") && queryParams["OrderBy"] != null)
            {
                string orderbyValue = queryParams["OrderBy"].ToString();
                if (OrderByRegex.IsMatch(orderbyValue))
                {
                    orderby = orderbyValue;
                }
            }

            // All columns are selected unless Fields passes FieldsRegex.
            string fields = "*";
            if (queryParams.ContainsKey("Fields") && queryParams["Fields"] != null)
            {
                string fieldsValue = queryParams["Fields"].ToString();
                if (FieldsRegex.IsMatch(fieldsValue))
                {
                    fields = fieldsValue;
                }
            }

            List<string> condition = new List<string>();

            // The value is added only when it parses as an integer: "12" adds parentId=@parentId
            // bound to 12, while "abc" adds no parent filter.
            if (queryParams.ContainsKey("ParentId") && queryParams["ParentId"] != null && StringHelper.IsInt(queryParams["ParentId"].ToString()))
            {
                //增加父表条件查询条件
                int parentId = int.Parse(queryParams["ParentId"].ToString());
                dbParamters.Add("parentId", parentId);
                condition.Add("parentId=@parentId");
            }

            // Same pattern as ParentId: a non-integer Uid is dropped rather than failing the
            // query.
            if (queryParams.ContainsKey("Uid") && queryParams["Uid"] != null && StringHelper.IsInt(queryParams["Uid"].ToString()))
            {
                //判断是否按用户查询，确保参数注入，再进行查询处理
                int uid = StringHelper.Format<int>(queryParams["Uid"].ToString());
                dbParamters.Add("Uid", uid);
                condition.Add("Uid=@Uid");
            }

            // The user name must pass StringHelper.IsUserName before it is bound as a parameter.
            if (queryParams.ContainsKey("Username") && queryParams["Username"] != null && StringHelper.IsUserName(queryParams["Username"].ToString()))
            {
                //判断是否按用户查询，确保参数注入，再进行查询处理
                string userId = StringHelper.Format<string>(queryParams["Username"].ToString());
                dbParamters.Add("username", userId);
                condition.Add("username=@userName");
            }
            // A State key whose value is not an integer adds no state filter at all. Only an
            // absent or null State falls back to state=1.
            if (queryParams.ContainsKey("State") && queryParams["State"] != null)
            {
                if (StringHelper.IsInt(queryParams["State"].ToString()))
                {

                    dbParamters.Add("State", StringHelper.Format<int>(queryParams["State"].ToString()));
                    condition.Add("state=@State");
                }
            }
            else
            {
                //未指定状态，默认查询已审核并启用状态
                dbParamters.Add("State", 1);
                condition.Add("state=@State");
            }

            //显示条数
            int showNumber = 20;
            // Row count defaults to 20 and is handed to GetDataList with pageInfo.
            if (queryParams.ContainsKey("ShowNumber") && queryParams["ShowNumber"] != null && StringHelper.IsInt(queryParams["ShowNumber"].ToString()))
            {
                showNumber = int.Parse(queryParams["ShowNumber"].ToString());
            }

            //增加额外查询条件
            string conditions = string.Join(" and ", condition);
            // A null sqlCondition is replaced by the built filters. An empty string is treated
            // the same as null. Example: filters "parentId=@parentId and state=@State" with sqlCondition
            // "Uid>0" give "parentId=@parentId and state=@State and Uid>0".
            if (string.IsNullOrEmpty(sqlCondition))
            {
                sqlCondition = conditions;
            }
            else if (!string.IsNullOrEmpty(conditions))
            {
                sqlCondition = conditions + " and " + sqlCondition;
            }

            // Both parameter sources are passed so placeholders from the built filters and from
            // the caller's sqlCondition can be bound.
            IEnumerable<dynamic> datas = HtmlHelperGetDataMethod.GetDataList(dbContext, pageInfo, showNumber, subTableName, fields, sqlCondition, dbParamters, sqlParamters, orderby);
            return datas;
        }
        /// <summary>
        /// 获取子表下一条数据
        /// </summary>
        /// <param name="htmlHelper"></param>
        /// <param name="subTable"></param>
        /// <param name="currentId"></param>
        /// <param name="condition"></param>
        /// <param name="sqlParamters"></param>
        /// <returns></returns>
        public static dynamic SubDataNext(this HtmlHelper htmlHelper,
             string subTable,
            int currentId,
            string condition = "",
            dynamic sqlParamters = null
            )
        {

            int id = 0;
            DataBaseContext dbContext = DbHelper.DbContext();
            SubTableBLL subTableBLL = new SubTableBLL(dbContext);
            if (!subTableBLL.IsExists(subTable))
            {
                return null;
            }
            // The caller's condition is appended after the built state and id filter, so it needs
            // the leading " and ".
            if (!string.IsNullOrEmpty(condition))
            {
                condition = " and " + condition;
            }

            // The caller's parameters must be on the context before QueryFirst so placeholders in
            // condition can be bound.
            dbContext.SetDbParamter(sqlParamters);
            // "Next" means the nearest smaller id among rows with state 1. For example, with
            // currentId 50 and active ids 47, 49 and 52, ordering id desc picks 49. No row gives 0
            // through the null-conditional and ??.
            id = QueryToDynamic.QueryFirst(dbContext, subTable, "id", "[state]=1 and id<" + currentId.ToString() + condition, "id desc")?.Id ?? 0;
            if (id > 0)
            {
                // Reuses the same context instead of opening another for the detail read.
                return GetSubData(htmlHelper, subTable, id, dbContext);
            }
            return null;
        }
        /// <summary>
        /// 获取子表上一条数据
        /// </summary>
        /// <param name="htmlHelper"></param>
        /// <param name="subTable"></param>
        /// <param name="currentId"></param>
        /// <param name="condition"></param>
        /// <param name="sqlParamters"></param>
        /// <returns></returns>
        public static dynamic SubDataPrevious(this HtmlHelper htmlHelper,
            string subTable,
            int currentId,
            string condition = "",
            dynamic sqlParamters = null
            )
        {
            int id = 0;
            DataBaseContext dbContext = DbHelper.DbContext();
            SubTableBLL subTableBLL = new SubTableBLL(dbContext);
            if (!subTableBLL.IsExists(subTable))
            {
                return null;
            }
            if (!string.IsNullOrEmpty(condition))
            {
                condition = " and " + condition;
            }
            dbContext.SetDbParamter(sqlParamters);
            // "Previous" means the nearest larger id among rows with state 1. For example, with
            // currentId 50 and active ids 49, 51 and 53, ordering id asc picks 51.
            id = QueryToDynamic.QueryFirst(dbContext, subTable, "id", "[state]=1 and id>" + currentId.ToString() + condition, "id asc")?.Id ?? 0;
            if (id > 0)
            {
                return GetSubData(htmlHelper, subTable, id, dbContext);
            }
            return null;
        }
        /// <summary>
        /// 根据父表及父表Id获取对应子表数据
        /// </summary>
        /// <param name="htmlHelper"></param>
        /// <param name="parentTable"></param>
        /// <param name="parentField"></param>
        /// <param name="parentId"></param>
        /// <returns></returns>
        public static dynamic SubData(this HtmlHelper htmlHelper, string parentTable, string parentField, int parentId)
        {
            // Blank names or a non-positive parent id return null without touching the database.
            if (string.IsNullOrEmpty(parentTable) || string.IsNullOrEmpty(parentField) || parentId <= 0)
            {
                return null;
            }
            DataBaseContext dbContext = DbHelper.DbContext();
            SubTableBLL subTableBLL = new SubTableBLL(dbContext);
            // The name comes from the parent-child relation lookup; unlike the other overload
            // there is no separate IsExists check.
            string subTableName = subTableBLL.GetName(parentTable, parentField);
            if (string.IsNullOrEmpty(subTableName))
            {
                return null;
            }


            // Selects only the columns configured for the sub-table's detail view rather than *.
            string fields = GetDetailItemFields(subTableName, dbContext);
            dbContext.SetDbParamter("parentId", parentId);
            // Returns the first active row for the parent, or whatever QueryFirst yields when none
            // match. No ordering is passed.
            return QueryToDynamic.QueryFirst(dbContext, subTableName, fields, "parentId=@parentId and state=1", null);
        }
        /// <summary>
        /// 根据子表和父表id获取对应数据
        /// </summary>
        /// <param name="htmlHelper"></param>
        /// <param name="subTable"></param>
        /// <param name="parentId"></param>
        /// <returns></returns>
        public static dynamic SubData(this HtmlHelper htmlHelper, string subTable, int parentId)
        {
            // Same guard as the parent-table overload, but the caller supplies the sub-table name
            // directly.
            if (string.IsNullOrEmpty(subTable) || parentId <= 0)
            {
                return null;
            }
            DataBaseContext dbContext = DbHelper.DbContext();
            SubTableBLL subTableBLL = new SubTableBLL(dbContext);
            // The caller's name is checked against known sub-tables before it is used as a table
            // name.
            if (!subTableBLL.IsExists(subTable))
            {
                return null;
            }

            string fields = GetDetailItemFields(subTable, dbContext);
            dbContext.SetDbParamter("parentId", parentId);
            return QueryToDynamic.QueryFirst(dbContext, subTable, fields, "parentId=@parentId and state=1", null);
        }

        /// <summary>
        /// Loads one row by id with detail fields and no state filter. The optional context lets
        /// SubDataNext and SubDataPrevious share theirs; without one a new context is opened.
        /// </summary>
        private static object GetSubData(this HtmlHelper htmlHelper, string subTableName, int id, DataBaseContext dbContext = null)
        {
            if (string.IsNullOrEmpty(subTableName) || id <= 0)
            {
                return null;
            }
            if (dbContext == null)
            {
                dbContext = DbHelper.DbContext();
            }
            SubTableBLL subTableBLL = new SubTableBLL(dbContext);
            // The existence check runs again here even when the caller has already done it.
            if (!subTableBLL.IsExists(subTableName))
            {
                return null;
            }
            string fields = GetDetailItemFields(subTableName, dbContext);
            dbContext.SetDbParamter("id", id);
            return QueryToDynamic.QueryFirst(dbContext, subTableName, fields, "id=@id", null);

        }

        #region  读取扩展内容的方法

        /// <summary>
        /// Counts through SubTableDataBLL, which is built from a field id rather than a table name
        /// and is given no DataBaseContext here.
        /// </summary>
        public static int SubDataCount(this HtmlHelper htmlHelper, int fieldId, int parentId)
        {
            SubTableDataBLL subTableDataBLL = new SubTableDataBLL(fieldId);
            return subTableDataBLL.Count(parentId);

        }
        #endregion
        #region  获取字段名

        /// <summary>
        /// Reads the whole field list and lets FieldHelper pick the columns configured for the
        /// sub-table's list view.
        /// </summary>
        private static string GetListItemFields(string subtableName, DataBaseContext dbContext)
        {
            //子表列表页的字段
            //获取字段信息
            var fieldlist = new FieldBLL(dbContext).GetList();

            return FieldHelper.GetListItemFields(fieldlist, TableTypeEnum.Subtable, subtableName);
        }

        /// <summary>
        /// Same source as the list version, but FieldHelper picks the detail-view columns for this
        /// sub-table.
        /// </summary>
        private static string GetDetailItemFields(string subtableName, DataBaseContext dbContext)
        {
            //子表详情页的字段
            //获取字段信息
            var fieldlist = new FieldBLL(dbContext).GetList();
            return FieldHelper.GetDetailItemFields(fieldlist, TableTypeEnum.Subtable, subtableName);
        }
        #endregion

    }
}
