/*
 * Runs list and paged queries over the context's table, assembling the selected columns and a
 * WHERE condition from request values. ListInit does the setup: it chooses default columns by
 * table type, then adds search filters. For content tables the filters come from an XML entity
 * config, and when custom fields are included they come from the constructor's field definitions.
 * Each filter goes through CreateSql, which hands off to fuzzy, precise, in or range builders that
 * bind values as parameters on the shared database context or put type-checked numbers into the
 * SQL text. Listing also fills AttachmentFields and OptionsFields for the caller to read
 * afterward.
 */
using ValsaLia.Common;
using ValsaLia.Utils;
using ValsaLia.Utils.ORM;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Linq;
using System.Xml;

namespace ValsaLia.DAL
{
    public class ListDAL
    {
        string _Table;
        private NameValueCollection _QueryData;
        FromEnum _From;
        DataBaseContext _DbContext;

        IEnumerable<FieldModel> _FieldList;

        /// <summary>
        /// Names, first letter uppercased, of listed file and image fields; they are collected here
        /// instead of being added to the selected columns.
        /// </summary>
        public List<string> AttachmentFields;
        /// <summary>
        /// Definitions of listed option-type fields, which are also selected as columns.
        /// </summary>
        public List<FieldModel> OptionsFields;
        /// <summary>
        /// Built from " and ..." fragments appended one after another; ListInit strips the first "
        /// and" once all are in.
        /// </summary>
        string _SqlCondition = "";
        string _ShowField = "";

        public ListDAL(IEnumerable<FieldModel> fieldList)
        {
            AttachmentFields = new List<string>();

            OptionsFields = new List<FieldModel>();
            _FieldList = fieldList;
        }

        /// <summary>
        /// Must run before each query: besides setting the two strings, the search builders
        /// register parameters on the context's database context, which the query then uses.
        /// </summary>
        void ListInit(MvcControllerContext context)
        {
            _DbContext = context.DbContext;
            _QueryData = context.Data;
            _Table = context.Table;
            _From = context.From;
            // Each preset begins with a comma so that "Id" can be put in front later; a TreeData
            // table starts as "Id,[IsFinal],[Level],[ParentId],[State],[Xuhao]" before listed
            // fields are appended.
            if (context.TableType == TableTypeEnum.Article)
            {
                _ShowField = ",[ColumnId],[State],[IsGood],[IsHot],[IsTop],[IsOnline],[IsExpire],[PublishFrom],[HasThumbnail],[IsSubColumnData],[Uid],[Username],[Clicks],[Ip]";
            }
            else if (context.TableType == TableTypeEnum.TreeData)
            {
                _ShowField = ",[IsFinal],[Level],[ParentId],[State],[Xuhao]";
            }
            else if (context.TableType == TableTypeEnum.List)
            {
                _ShowField = ",[State],[ParentId],[ParentGuid],[Uid],[Username]";
            }
            else
            {
                _ShowField = "";
            }

            // The caller's condition goes in first, and both search passes skip a field whose
            // bracketed name, such as "[Title]", already appears in it, so a caller filter on a
            // field wins over a request value for that field.
            if (!string.IsNullOrEmpty(context.SqlCondition))
            {
                _SqlCondition += " and " + context.SqlCondition;
            }

            if (context.Data != null)
            {
                if (context.TableType == TableTypeEnum.Content)
                {
                    GetSqlConditionByConfig();
                }
                if (context.IncludeCustomField)
                {
                    GetSqlConditionByDb();
                }
                // Every fragment starts with " and ", so Substring(4) removes the leading " and":
                // " and [Title] like @Title" becomes " [Title] like @Title".
                if (!string.IsNullOrEmpty(_SqlCondition))
                {
                    _SqlCondition = _SqlCondition.Substring(4);
                }
            }
            else
            {
                // Without request data no search pass runs and the caller's condition is used
                // exactly as given, replacing the prefixed copy made above.
                _SqlCondition = context.SqlCondition;
            }
            // If no preset or listed columns were gathered, for example for a Content table with
            // no request data, every column is selected.
            if (!string.IsNullOrEmpty(_ShowField))
            {
                _ShowField = "Id" + _ShowField;
            }
            else
            {
                _ShowField = "*";
            }

            // An explicit field list replaces the gathered columns; unless it is "*",
            // AttachmentFields and OptionsFields keep only entries whose names are in the
            // comma-separated list, compared ignoring case.
            if (!string.IsNullOrEmpty(context.Fields))
            {
                _ShowField = context.Fields.Trim();

                if (_ShowField != "*")
                {
                    string[] arrayField = _ShowField.Split(',');
                    AttachmentFields.RemoveAll((c) => { return !arrayField.Contains(c, StringComparer.OrdinalIgnoreCase); });
                    OptionsFields.RemoveAll((item) => { return !arrayField.Contains(item.Name, StringComparer.OrdinalIgnoreCase); });
                }
            }
        }
        /// <summary>
        /// List hands context.ShowNumber and PageList hands context.PageInfo to the query; both use
        /// the condition and parameters built by ListInit.
        /// </summary>
        public virtual IEnumerable<dynamic> List(MvcControllerContext context)
        {
            ListInit(context);
            return QueryToDynamic.Query(_DbContext, context.Table, _ShowField, _SqlCondition, context.ListOrder, context.ShowNumber);
        }
        public virtual IEnumerable<dynamic> PageList(MvcControllerContext context)
        {
            ListInit(context);
            return QueryToDynamic.Query(_DbContext, context.Table, _ShowField, _SqlCondition, context.ListOrder, context.PageInfo);
        }
        /// <summary>
        /// Loads the table's entity config at "/Entities/{table}.config"; each child element of
        /// configuration describes one field, and its element name is also the request key. Every
        /// element needs valueType, searchType and listItem attributes, since a missing one makes
        /// the indexer return null and reading Value throws.
        /// </summary>
        void GetSqlConditionByConfig()
        {
            XmlDocument doc = XmlHelper.LoadXmlDocument("/Entities/" + _Table + ".config", true);
            foreach (XmlNode itemNode in doc.SelectSingleNode("configuration").ChildNodes)
            {
                var valueType = itemNode.Attributes["valueType"].Value;
                var searchType = itemNode.Attributes["searchType"].Value;
                var listItem = itemNode.Attributes["listItem"].Value;

                var searchField = itemNode.Name;
                var value = _QueryData[searchField];

                if (!string.IsNullOrEmpty(searchType)
                   && !string.IsNullOrEmpty(value)
                   && _SqlCondition.IndexOf("[" + searchField + "]", StringComparison.OrdinalIgnoreCase) < 0)
                {
                    _SqlCondition += CreateSql(searchType, valueType, searchField, value);
                }
                // A listItem of "1" adds the field as a column with its first letter uppercased,
                // whether or not it was searched.
                if (listItem == "1")
                {
                    _ShowField += ",[" + StringHelper.FirstCharUpper(searchField) + "]";
                }
            }
        }
        /// <summary>
        /// Same search step as the config pass, but over the constructor's fields whose TableName
        /// matches the table ignoring case; here the field type also decides where a listed field
        /// ends up.
        /// </summary>
        void GetSqlConditionByDb()
        {            
            foreach (FieldModel item in _FieldList.Where((c) => { return c.TableName.Equals(_Table, StringComparison.OrdinalIgnoreCase); }))
            {
                var fieldType = item.FieldType;
                var searchField = item.Name;
                var valueType = item.ValueType;
                var searchType = item.SearchType;

                var value = _QueryData[searchField];

                if (!string.IsNullOrEmpty(value)
                    && !string.IsNullOrEmpty(searchType)
                    && _SqlCondition.IndexOf("[" + searchField + "]", StringComparison.OrdinalIgnoreCase) < 0)
                {
                    _SqlCondition += CreateSql(searchType, valueType, searchField, value);
                }

                string listItem;

                // The list flag depends on the request source: Admin uses AdminListItem, User uses
                // MemberListItem and any other source uses AnonymousCanAdd; its string form must
                // be exactly "1".
                if (_From == FromEnum.Admin)
                {
                    listItem = item.AdminListItem.ToString();
                }
                else if (_From == FromEnum.User)
                {
                    listItem = item.MemberListItem.ToString();
                }
                else
                {
                    listItem = item.AnonymousCanAdd.ToString();
                }

                // Subtable fields are never listed. File and image types go only to
                // AttachmentFields, option types go to OptionsFields and also become columns, and
                // any other type just becomes a column.
                if (listItem == "1" && fieldType != "subtable")
                {
                    if (new string[] { "file", "image", "images", "files" }.Contains(fieldType))
                    {
                        this.AttachmentFields.Add(StringHelper.FirstCharUpper(searchField));
                    }
                    else
                    {
                        if (new string[] { "radio", "checkbox", "select", "cascader", "datapicker" }.Contains(fieldType))
                        {
                            OptionsFields.Add(item);
                        }
                        _ShowField += ",[" + StringHelper.FirstCharUpper(searchField) + "]";
                    }
                }
            }
        }

        /// <summary>
        ///  生成Sql语句
        /// </summary> 
        string CreateSql(string searchType, string valueType, string searchField, string value)
        {
            string sql = "";
            switch (searchType)
            {
                case "fuzzy":
                    sql = FuzzySql(valueType, searchField, value); break;
                case "precise":
                    sql = PreciseSql(valueType, searchField, value); break;
                case "in":
                    sql = InSql(valueType, searchField, value); break;
                case "range":
                    sql = RangeSql(valueType, searchField, value); break;
            }

            return sql;
        }
        /// <summary>
        /// 获得模糊查询语句
        /// </summary>
        /// <param name="valueType"></param>
        /// <param name="searchField"></param>
        /// <param name="paramValue"></param>
        /// <returns></returns>
        string FuzzySql(string valueType, string searchField, string paramValue)
        {
            if (paramValue.StartsWith("=") && paramValue.Length > 1)
            {
                paramValue = paramValue.Substring(1, paramValue.Length - 1);
                return PreciseSql(valueType, searchField, paramValue);
            }
            string sql = "";
            if (valueType == "text"
                || valueType == "varchar"
                || valueType == "ntext"
                || valueType == "nvarchar"
                || valueType == "string"
                )
            {
                sql = " and [" + searchField + "] like @" + searchField;
                _DbContext.AddDbParamter(searchField, '%' + paramValue + '%');
            }

            return sql;
        }
        /// <summary>
        /// 精确查找
        /// </summary>
        /// <param name="valueType"></param>
        /// <param name="searchField"></param>
        /// <param name="paramValue"></param>
        /// <returns></returns>
        string PreciseSql(string valueType, string searchField, string paramValue)
        {
            string sql = "";
            switch (valueType)
            {
                case "string":
                case "varchar":
                case "nvarchar":
                case "nvarchar(max)":
                    sql = " and [" + searchField + "]=@" + searchField;
                    _DbContext.AddDbParamter(searchField, paramValue);
                    break;
                case "datetime":
                    if (StringHelper.IsDateTime(paramValue))
                    {
                        sql = " and [" + searchField + "]=@" + searchField;
                        _DbContext.AddDbParamter(searchField, StringHelper.Format<DateTime>(paramValue));
                    }
                    break;
                case "smallint":
                case "short":
                    if (StringHelper.IsShort(paramValue))
                    {
                        sql = " and [" + searchField + "]=@" + searchField;
                        _DbContext.AddDbParamter(searchField, StringHelper.Format<short>(paramValue));
                    }
                    break;
                case "tinyint":
                case "byte":
                    if (StringHelper.IsByte(paramValue))
                    {
                        sql = " and [" + searchField + "]=@" + searchField;
                        _DbContext.AddDbParamter(searchField, StringHelper.Format<byte>(paramValue));
                    }
                    break;
                case "int64":
                case "long":
                    if (StringHelper.IsLong(paramValue))
                    {
                        sql = " and [" + searchField + "]=@" + searchField;
                        _DbContext.AddDbParamter(searchField, StringHelper.Format<long>(paramValue));
                    }
                    break;
                case "int":
                    if (StringHelper.IsInt(paramValue))
                    {
                        sql = " and [" + searchField + "]=@" + searchField;
                        _DbContext.AddDbParamter(searchField, StringHelper.Format<int>(paramValue));
                    }
                    break;
                case "double":
                    if (StringHelper.IsDouble(paramValue))
                    {
                        sql = " and [" + searchField + "]=@" + searchField;
                        _DbContext.AddDbParamter(searchField, StringHelper.Format<double>(paramValue));
                    }
                    break;
                case "decimal":
                    if (StringHelper.IsFloat(paramValue))
                    {
                        sql = " and [" + searchField + "]=@" + searchField;
                        _DbContext.AddDbParamter(searchField, StringHelper.Format<decimal>(paramValue));
                    }
                    break;
                case "float":
                    if (StringHelper.IsFloat(paramValue))
                    {
                        sql = " and [" + searchField + "]=@" + searchField;
                        _DbContext.AddDbParamter(searchField, StringHelper.Format<float>(paramValue));
                    }
                    break;
            }
            return sql;
        }
        /// <summary>
        /// 获取IN查询语句
        /// </summary>
        /// <param name="valueType"></param>
        /// <param name="searchField"></param>
        /// <param name="paramValue"></param>
        /// <returns></returns>
        string InSql(string valueType, string searchField, string paramValue)
        {
            string sql = "";
            // After StringHelper.Unique has processed the list it is split on commas; a single
            // value such as "5" goes to PreciseSql and gives [F]=@F.
            paramValue = StringHelper.Unique<string>(paramValue, "", true);
            string[] vals = paramValue.Split(',');
            if (vals.Length == 1)
            {
                sql = this.PreciseSql(valueType, searchField, paramValue);
                return sql;
            }
            switch (valueType)
            {
                case "string":
                case "varchar":
                case "nvarchar":
                case "nvarchar(max)":
                    {
                        // Text values are bound one by one under indexed names, so values a and b
                        // give " and [F] in (@F_0,@F_1)" with F_0 bound to a and F_1 to b.
                        List<string> paramNames = new List<string>();
                        for (int i = 0; i < vals.Length; i++)
                        {
                            string paramName = searchField + "_" + i;
                            _DbContext.AddDbParamter(paramName, vals[i]);
                            paramNames.Add("@" + paramName);
                        }
                        sql = " and [" + searchField + "] in (" + string.Join(",", paramNames) + ")";
                    }
                    break;
                case "datetime":
                    // Date and other non-string values are written into the SQL by the format
                    // helper and are not bound as parameters. Any type except the text types above
                    // is formatted as int.
                    paramValue = StringHelper.SqlFormat<DateTime>(vals);
                    sql = " and [" + searchField + "] in (" + paramValue + ")";
                    break;
                default:
                    paramValue = StringHelper.SqlFormat<int>(vals);
                    sql = " and [" + searchField + "] in (" + paramValue + ")";
                    break;
            }
            return sql;
        }
        /// <summary>
        /// 获取Range(范围)查询语句
        /// </summary>
        /// <param name="valueType"></param>
        /// <param name="searchField"></param>
        /// <param name="paramValue"></param>
        /// <returns></returns>
        string RangeSql(string valueType, string searchField, string paramValue)
        {
            string sql = "";
            string[] vals = paramValue.Split(',');
            if (vals.Length == 2)
            {
                switch (valueType)
                {
                    // Dates are bound as F_begin and F_end; the numeric cases below write the two
                    // checked values straight into the SQL text.
                    case "datetime":
                        if (StringHelper.IsDateTime(vals[0]) && StringHelper.IsDateTime(vals[1]))
                        {
                            sql = " and [" + searchField + "] between @" + searchField + "_begin and @" + searchField + "_end";
                            _DbContext.AddDbParamter(searchField + "_begin", StringHelper.Format<DateTime>(vals[0]));
                            _DbContext.AddDbParamter(searchField + "_end", StringHelper.Format<DateTime>(vals[1]));
                        }
                        break;
                    case "double":
                        if (StringHelper.IsDouble(vals[0]) && StringHelper.IsDouble(vals[1]))
                        {
                            sql = " and [" + searchField + "] between " + vals[0] + " and " + vals[1];
                        }
                        break;
                    case "float":
                        if (StringHelper.IsFloat(vals[0]) && StringHelper.IsFloat(vals[1]))
                        {
                            sql = " and [" + searchField + "] between " + vals[0] + " and " + vals[1];
                        }
                        break;
                    case "int64":
                    case "long":
                        if (StringHelper.IsLong(vals[0]) && StringHelper.IsLong(vals[1]))
                        {
                            sql = " and [" + searchField + "] between " + vals[0] + " and " + vals[1];
                        }
                        break;
                    case "int32":
                    case "int":
                        if (StringHelper.IsInt(vals[0]) && StringHelper.IsInt(vals[1]))
                        {
                            sql = " and [" + searchField + "] between " + vals[0] + " and " + vals[1];
                        }
                        break;
                    case "smallint":
                    case "short":
                        if (StringHelper.IsShort(vals[0]) && StringHelper.IsShort(vals[1]))
                        {
                            sql = " and [" + searchField + "] between " + vals[0] + " and " + vals[1];
                        }
                        break;
                    case "tinyint":
                    case "byte":
                        if (StringHelper.IsByte(vals[0]) && StringHelper.IsByte(vals[1]))
                        {
                            sql = " and [" + searchField + "] between " + vals[0] + " and " + vals[1];
                        }
                        break;
                }
            }
            return sql;
        }
    }
}
