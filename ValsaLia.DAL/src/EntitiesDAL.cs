/*
 * Builds the field descriptions for a table by reading its database schema and merging each column
 * with attributes from an XML file named after the table. Columns named id, in any letter case,
 * are left out, and so are columns that pa_field lists for that table. Each result is an
 * ExpandoObject used through its dictionary view, so its keys come from both the schema and the
 * XML attributes.
 */
using System;
using System.Collections.Generic;
using ValsaLia.Common;
using ValsaLia.Utils;
using System.Data;
using ValsaLia.Utils.ORM;


namespace ValsaLia.DAL
{
    public class EntitiesDAL
    {
        /// <summary>
        /// Created once per instance and shared by GetFields and every IsCustomField query that
        /// GetFields triggers.
        /// </summary>
        DataBaseContext _DbContext;
        public EntitiesDAL()
        {
            _DbContext = DbHelper.DbContext();
        }

        /// <summary>
        /// 查找表字段配置信息
        /// </summary>
        /// <returns></returns>
        public IEnumerable<Object> GetFields(string EntitiesDirectory, string tableName)
        {
            List<Object> list = new List<Object>();
            // The path is built by plain concatenation: a directory of "~/Entities/" and the table
            // "news" give "~/Entities/news.config", so the directory needs its trailing slash.
            // MapPath goes through HttpContext.Current, so this only works inside a web request.
            string EntitiesPath = EntitiesDirectory + tableName + ".config";
            DataTable dt = DbBasicMethod.GetSchemaTable(_DbContext, tableName);
            System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
            doc.XmlResolver = null;
            doc.Load(System.Web.HttpContext.Current.Server.MapPath(EntitiesPath));
            // A file whose root element is not configuration gives null, not an empty list, even
            // though the schema has already been read.
            if (doc.SelectSingleNode("configuration") == null)
            {
                return null;
            }
            for (int i = 0; i < dt.Columns.Count; i++)
            {
                DataColumn column = dt.Columns[i];
                string name = column.ColumnName;
                if (!name.Equals("id", StringComparison.OrdinalIgnoreCase) && !IsCustomField(tableName, name))
                {
                    string valueLength = column.MaxLength.ToString();//firebird数据长度不能超过32767，要在表里设置长度值
                    // Example: System.Int32 becomes "int32" and then "int" below. Types with no
                    // branch stay as they are, so System.DateTime stays "datetime".
                    string valueType = column.DataType.ToString().Replace("System.", "").ToLower();
                    string defaultValue = column.DefaultValue.ToString();

                    dynamic obj = new System.Dynamic.ExpandoObject();
                    IDictionary<string, object> field = (IDictionary<string, object>)obj;
                    field.Add("name", name);
                    if (valueType == "int64")
                    {
                        valueType = "long";
                    }
                    else if (valueType == "int32")
                    {
                        valueType = "int";
                    }
                    else if (valueType == "int16")
                    {
                        valueType = "short";
                    }
                    else if (valueType == "single")
                    {
                        valueType = "float";
                    }
                    else if (valueType == "string")
                    {
                        valueType = "string";
                        // A length string of six or more characters, meaning 100000 or more, is
                        // reported as -1.
                        if (valueLength.Length > 5)
                        {
                            valueLength = "-1";
                        }
                    }
                    field.Add("valueType", valueType);
                    field.Add("valueLength", valueLength);

                    System.Xml.XmlNode node = doc.SelectSingleNode("configuration/" + name);
                    if (node != null)
                    {

                        for (int j = 0; j < node.Attributes.Count; j++)
                        {
                            // These two keys were already added from the schema, and Add throws on
                            // a repeated key, so they are skipped and the schema values are kept.
                            if (node.Attributes[j].Name == "valueType" || node.Attributes[j].Name == "valueLength")
                            {
                                continue;
                            }
                            field.Add(node.Attributes[j].Name, node.Attributes[j].Value);
                        }
                    }
                    else
                    {
                        // A column without its own XML element gets every flag set to "0" and an
                        // empty searchType.
                        field.Add("canAdd", "0");
                        field.Add("canEdit", "0");
                        field.Add("listItem", "0");
                        field.Add("orderItem", "0");
                        field.Add("searchType", "");
                    }

                    list.Add(field);
                }
            }
            return list;
        }

        private bool IsCustomField(string table, string field)
        {
            // Each call runs one pa_field lookup, with the table name bound as @tableName and the
            // column name passed as the value.
            _DbContext.SetDbParamter(new { tableName = table });
            return DbDataBasicMethod.IsExists(_DbContext, "pa_field", "name", field, "tableName=@tableName");
        }
    }
}
