/*
 * Builds a list query from request form values and runs it, either plain or paged. It then fills
 * related data for each row and passes the list to Executed. init runs the Executing hook first
 * and then initListConfig. initListConfig reads the page size, current page and order-by from the
 * form, then calls CreateCondition. CreateCondition appends one " and ..." clause for each
 * search-mapped field and adds that field's parameters. QueryCondition and QueryDbParameters live
 * on the instance, and nothing here clears them, so clauses from one call stay in place for the
 * next call on the same instance. Clauses are built by FuzzySql, PreciseSql, InSql or RangeSql,
 * according to the field's search type.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using ValsaLia.Utils.ORM;

namespace ValsaLia.Utils.BLL
{
    public class GetListDataBLL<T> : IGetListData<T> where T : class, new()
    {
        protected DataBaseContext _DbContext;
        /// <summary>
        /// Runs before the form is parsed. An Error result makes both list methods return an empty
        /// list without querying.
        /// </summary>
        public Func<TipsInfo> Executing { get; set; }
        public Action<IEnumerable<T>> Executed { get; set; }

        /// <summary>
        /// 如果设置，会使用TOP语句
        /// </summary>
        public int? ShowNumber { get; set; }

        /// <summary>
        /// Extra filter text. Form-driven clauses are appended to it, each starting with " and".
        /// </summary>
        public string QueryCondition { get; set; } = "";

        public DynamicDbParameters QueryDbParameters { get; set; } = new DynamicDbParameters();

        /// <summary>
        /// Replaced only by a form OrderBy that passes IsOrderByClause.
        /// </summary>
        public string OrderBy { get; set; } = "id desc";

        public GetListDataBLL(DataBaseContext dataBaseContext)
        {
            _DbContext = dataBaseContext;
        }

        /// <summary>
        /// Form parsing is skipped when Executing reports Error, so OrderBy and QueryCondition stay
        /// as they were.
        /// </summary>
        private TipsInfo init(NameValueCollection form, PageInfo PageInfo = null)
        {
            TipsInfo ti = new TipsInfo();
            if (Executing != null)
            {
                ti = Executing();
            }
            if (ti.State == (int)TipsState.Error)
            {
                return ti;
            }
            initListConfig(form, PageInfo);
            return ti;
        }
        public IEnumerable<T> GetList(NameValueCollection form)
        {
            if (init(form).State == (int)TipsState.Error)
            {
                return new List<T>();
            }

            DbSet<T> dbSet = _DbContext.DbSet<T>();
            // ShowNumber is passed through as the row limit. When it is null, no limit is passed.
            IEnumerable<T> lstData = dbSet.Query(QueryCondition, OrderBy, ShowNumber, QueryDbParameters);
            // Id is matched case-insensitively and unboxed as int. Without an Id property, rows
            // are returned with no related data filled.
            PropertyInfo piId = dbSet.ModelType.GetProperty("Id", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.IgnoreCase);
            if (piId != null)
            {
                foreach (T model in lstData)
                {
                    int id = (int)piId.GetValue(model, null);
                    SetRelativeData(dbSet, model, id);
                }
            }

            if (Executed != null)
            {
                Executed(lstData);
            }

            return lstData;
        }
        /// <summary>
        /// Same flow as GetList, except that PageInfo first takes PageSize and currentPage from the
        /// form and is then used by PagingQuery.
        /// </summary>
        public IEnumerable<T> GetPageList(NameValueCollection form, PageInfo PageInfo)
        {
            if (init(form, PageInfo).State == (int)TipsState.Error)
            {
                return new List<T>();
            }

            DbSet<T> dbSet = _DbContext.DbSet<T>();
            IEnumerable<T> lstData = dbSet.PagingQuery(PageInfo,
                QueryCondition,
                OrderBy,
                QueryDbParameters);

            PropertyInfo piId = dbSet.ModelType.GetProperty("Id", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.IgnoreCase);
            if (piId != null)
            {
                foreach (T model in lstData)
                {
                    int id = (int)piId.GetValue(model, null);
                    SetRelativeData(dbSet, model, id);
                }
            }

            if (Executed != null)
            {
                Executed(lstData);
            }

            return lstData;

        }

        /// <summary>
        /// Passes false to all three helpers, where the detail loader passes true.
        /// </summary>
        protected void SetRelativeData(DbSet<T> dbSet, T model, int detailId)
        {
            //获取附件地址
            AttachmentDataBLL.SetAttachmentListProperty<T>(dbSet, model, detailId, false);
            //获取子数据
            SubdataBLL.SetSubdata(_DbContext, model, detailId, false);
            //关联数据
            RelateDataBLL.SetRelateData(_DbContext, model, false);

        }

        #region 解析列表查询条件

        protected void initListConfig(NameValueCollection form, PageInfo pageInfo)
        {

            // A null form leaves paging, OrderBy and QueryCondition untouched.
            if (form == null)
            {

                return;

            }

            //设置分页大小

            if (pageInfo != null)
            {

                // Only positive parsed values override PageInfo. Missing or non-positive values
                // keep its current settings.
                int pageSize = StringHelper.Format<int>(form["PageSize"], "");

                int currentPage = StringHelper.Format<int>(form["currentPage"], "");

                if (pageSize > 0)
                {

                    pageInfo.PageSize = pageSize;

                }

                if (currentPage > 0)
                {

                    pageInfo.CurrentPage = currentPage;

                }

            }

            //设置排序字段

            string orderby = form["OrderBy"];

            if (!string.IsNullOrEmpty(orderby) && IsOrderByClause(orderby))
            {

                OrderBy = orderby;

            }

            CreateCondition(form);

            // Removes the four characters " and" in front of the first clause. For example, " and
            // [Name] like @Name" becomes " [Name] like @Name". This happens only when
            // QueryCondition was empty before the form clauses were added.
            if (QueryCondition.StartsWith(" and"))
            {

                QueryCondition = QueryCondition.Substring(4);

            }

        }
       
        /// <summary>
        /// Every comma-separated term must be an optionally dotted and bracketed identifier, with
        /// an optional asc or desc. "[t].[Name] desc, Id" passes. "len(Name)" fails because
        /// parentheses are not word characters.
        /// </summary>
        private static bool IsOrderByClause(string orderBy)
        {
            return orderBy.Split(',').All(term => Regex.IsMatch(term.Trim(), @"^(\[?\w+\]?\.)*\[?\w+\]?(\s+(asc|desc))?\z", RegexOptions.IgnoreCase));
        }

        private void CreateCondition(NameValueCollection form)
        {
            foreach (ModelFieldMapped searchOpation in _DbContext.DbSet<T>().ModelFieldMappingList.Where(c => c.IsSearchMapped))
            {
                // The form key is the property name, but the SQL uses the mapped field name. A
                // missing key counts as an empty string.
                string paramValue = form[searchOpation.PropertyName] ?? "";
                if (searchOpation.SearchMappedDescriptor.SearchIgnoreEmpty && string.IsNullOrEmpty(paramValue))
                {
                    continue;
                }
                switch (searchOpation.SearchMappedDescriptor.SearchTypeEnum)
                {
                    case SearchTypeEnum.Fuzzyquery:
                        QueryCondition += FuzzySql(searchOpation.ValueType, searchOpation.FieldName, paramValue);
                        break;
                    case SearchTypeEnum.PreciseQuery:
                        QueryCondition += PreciseSql(searchOpation.ValueType, searchOpation.FieldName, paramValue);
                        break;
                    case SearchTypeEnum.InQuery:
                        QueryCondition += InSql(searchOpation.ValueType, searchOpation.FieldName, paramValue);
                        break;
                    case SearchTypeEnum.RangeQuery:
                        QueryCondition += RangeSql(searchOpation.ValueType, searchOpation.FieldName, paramValue);
                        break;
                    default:
                        break;
                }
            }
        }
        /// <summary>
        /// A value that starts with "=" and has more text, such as "=abc", becomes an exact match
        /// on "abc". Otherwise, only String fields produce SQL, and "abc" is bound as "%abc%" to a
        /// like test. Other value types return an empty clause.
        /// </summary>
        private string FuzzySql(string valueType, string searchField, string paramValue)
        {
            if (paramValue.StartsWith("=") && paramValue.Length > 1)
            {
                paramValue = paramValue.Substring(1, paramValue.Length - 1);
                return PreciseSql(valueType, searchField, paramValue);
            }
            string sql = "";
            if (valueType == "String")
            {
                sql = " and [" + searchField + "] like @" + searchField;
                QueryDbParameters.Add(searchField, "%" + paramValue + "%");
            }
            return sql;

        }

        private string PreciseSql(string valueType, string searchField, string paramValue)
        {
            string sql = "";
            switch (valueType)
            {
                case "String"://常规字符串
                    sql = " and [" + searchField + "]=@" + searchField;
                    QueryDbParameters.Add(searchField, paramValue);
                    break;

                case "DateTime":
                    sql = " and [" + searchField + "]=@" + searchField;
                    QueryDbParameters.Add(searchField, StringHelper.Format<DateTime>(paramValue, ""));
                    break;

                case "Int16":
                    sql = " and [" + searchField + "]=@" + searchField;
                    QueryDbParameters.Add(searchField, StringHelper.Format<Int16>(paramValue, ""));
                    break;

                case "Byte":
                    sql = " and [" + searchField + "]=@" + searchField;
                    QueryDbParameters.Add(searchField, StringHelper.Format<byte>(paramValue, ""));
                    StringHelper.Format<byte>(paramValue, "");
                    break;

                case "Int64":
                    sql = " and [" + searchField + "]=@" + searchField;
                    QueryDbParameters.Add(searchField, StringHelper.Format<Int64>(paramValue, ""));
                    break;

                case "Int32":
                    sql = " and [" + searchField + "]=@" + searchField;
                    QueryDbParameters.Add(searchField, StringHelper.Format<Int32>(paramValue, ""));
                    break;

                case "Double":
                    sql = " and [" + searchField + "]=@" + searchField;
                    QueryDbParameters.Add(searchField, StringHelper.Format<double>(paramValue, ""));
                    break;

                case "Decimal":
                    sql = " and [" + searchField + "]=@" + searchField;
                    QueryDbParameters.Add(searchField, StringHelper.Format<decimal>(paramValue, ""));
                    break;

                case "Float":
                    sql = " and [" + searchField + "]=@" + searchField;
                    QueryDbParameters.Add(searchField, StringHelper.Format<float>(paramValue, ""));
                    break;

            }
            return sql;

        }
        /// <summary>
        /// After StringHelper.Unique, a single value falls back to PreciseSql. Several values are
        /// placed inline through StringHelper.SqlFormat, not as parameters. String and DateTime
        /// have their own formatting, and every other type is formatted as int.
        /// </summary>
        private string InSql(string valueType, string searchField, string paramValue)
        {
            string sql = "";
            paramValue = StringHelper.Unique(paramValue);
            string[] vAry = paramValue.Split(',');
            if (vAry.Length == 1)
            {
                sql = PreciseSql(valueType, searchField, paramValue);
                return sql;
            }
            switch (valueType)
            {
                case "String"://常规字符串
                    paramValue = StringHelper.SqlFormat<string>(vAry);
                    sql = " and [" + searchField + "] in (" + paramValue + ")";
                    break;

                case "DateTime":
                    paramValue = StringHelper.SqlFormat<DateTime>(vAry);
                    sql = " and [" + searchField + "] in (" + paramValue + ")";
                    break;

                default:
                    paramValue = StringHelper.SqlFormat<int>(vAry);
                    sql = " and [" + searchField + "] in (" + paramValue + ")";
                    break;

            }
            return sql;
        }
        /// <summary>
        /// The value must split into exactly two comma parts that both pass the type check. For
        /// example, "10,20" on an Int32 field Age gives " and [Age] between 10 and 20". DateTime
        /// bounds are quoted, and numeric bounds are inserted as typed. A wrong part count, a
        /// failed check or an unlisted type returns an empty clause.
        /// </summary>
        private string RangeSql(string valueType, string searchField, string paramValue)
        {
            string sql = "";
            string[] vAry = paramValue.Split(',');
            if (vAry.Length != 2)
            {
                return sql;
            }
            switch (valueType)
            {
                case "DateTime":
                    if (StringHelper.IsDateTime(vAry[0]) && StringHelper.IsDateTime(vAry[1]))
                    {
                        sql = " and [" + searchField + "] between '{0}' and '{1}'";
                        sql = string.Format(sql, vAry[0], vAry[1]);
                    }
                    break;

                case "Double":
                    if (StringHelper.IsDouble(vAry[0]) && StringHelper.IsDouble(vAry[1]))
                    {
                        sql = " and [" + searchField + "] between " + vAry[0] + " and " + vAry[1];
                    }
                    break;

                case "Float":
                    if (StringHelper.IsFloat(vAry[0]) && StringHelper.IsFloat(vAry[1]))
                    {
                        sql = " and [" + searchField + "] between " + vAry[0] + " and " + vAry[1];
                    }
                    break;

                case "Int64":
                    if (StringHelper.IsLong(vAry[0]) && StringHelper.IsLong(vAry[1]))
                    {
                        sql = " and [" + searchField + "] between " + vAry[0] + " and " + vAry[1];
                    }
                    break;

                case "Int32":
                    if (StringHelper.IsInt(vAry[0]) && StringHelper.IsInt(vAry[1]))
                    {
                        sql = " and [" + searchField + "] between " + vAry[0] + " and " + vAry[1];
                    }
                    break;

                case "Int16":
                    if (StringHelper.IsShort(vAry[0]) && StringHelper.IsShort(vAry[1]))
                    {
                        sql = " and [" + searchField + "] between " + vAry[0] + " and " + vAry[1];
                    }
                    break;

                case "Byte":
                    if (StringHelper.IsByte(vAry[0]) && StringHelper.IsByte(vAry[1]))
                    {
                        sql = " and [" + searchField + "] between " + vAry[0] + " and " + vAry[1];
                    }
                    break;

            }
            return sql;
        }

        #endregion
    }
}
