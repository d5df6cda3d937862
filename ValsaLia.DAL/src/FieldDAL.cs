/*
 * Adds and alters table columns and changes their defaults, working from loosely typed field
 * settings. Add normalizes the posted form and uses fieldType to decide whether an attachment
 * table or sub table is needed and whether the field gets a real column. It then calls
 * CreateField. All three column operations build their column description through
 * GetTableColumnInfo, which maps type names such as "int" or "nvarchar" to ColumnDataType values.
 * Add turns any exception into an error TipsInfo, while the other public methods let exceptions
 * reach the caller.
 */
using ValsaLia.Common;
using ValsaLia.Utils;
using ValsaLia.Utils.ORM;
using System;
using System.Linq;
using System.Collections.Specialized;

namespace ValsaLia.DAL
{
    public class FieldDAL
    {
        /// <summary>
        /// 生成字段
        /// </summary>
        public TipsInfo Add(DataBaseContext dbContext, NameValueCollection form)
        {
            TipsInfo result = new TipsInfo();
            try
            {
                string tableName = StringHelper.Format<string>(form["tableName"]);
                // Normalized values are written back into form, so the caller's collection changes
                // and the later reads in this method see the cleaned values.
                form["name"] = StringHelper.Format<string>(form["name"]);
                form["valueType"] = StringHelper.Format<string>(form["valueType"]);
                // A length that is not numeric becomes the formatted int value, so the int.Parse
                // in the CreateField call below gets a number.
                form["valueLength"] = StringHelper.Format<int>(form["valueLength"]).ToString();

                string fieldType = StringHelper.Format<string>(form["fieldType"]);
                string subTableType = StringHelper.Format<string>(form["subTableType"]);
                int maxNum = StringHelper.Format<int>(form["maxNum"]);

                string name = form["name"];
                bool defaultStorage = true;//默认存储
                string remark = StringHelper.Format<string>(form["remark"]);
                string defaultValue = StringHelper.Format<string>(form["defaultValue"]);

                string valueType = StringHelper.Format<string>(form["valueType"]);
                // Text-type fields are taken off the order items by overwriting form["orderItem"],
                // which the caller sees after the call returns.
                if (valueType == "nvarchar" || valueType == "ntext" || valueType == "nvarchar(max)")
                {
                    form["orderItem"] = "0";
                }

                // Example: fieldType "images" skips the column and creates an attachment table.
                // "image" creates both the attachment table and the column, and "subtable" creates
                // only the sub table.
                if ((new string[] { "files", "images", "subtable" }).Contains(fieldType))
                {
                    defaultStorage = false;
                }
                if ((new string[] { "file", "files", "image", "images", "editor", "textarea" }).Contains(fieldType))
                {
                    //创建附件表  
                    TableDAL tdal = new TableDAL();
                    tdal.CreateAttachmentTable(dbContext, tableName, "附件表");
                }
                else if (fieldType == "subtable")
                {
                    TableDAL tdal = new TableDAL();
                    tdal.CreateSubTable(dbContext, tableName, name, fieldType, subTableType, maxNum, remark);
                }

                if (defaultStorage)
                {
                    // decimalAccuracy is passed straight from the form, without the normalizing
                    // applied to the other values.
                    CreateField(dbContext, tableName, form["name"], form["valueType"], int.Parse(form["valueLength"]), form["decimalAccuracy"], defaultValue);
                }
            }
            catch (Exception ex)
            {
                result.State = (int)TipsState.Error;
                result.Msg = ex.Message;
            }
            return result;
        }

        /// <summary>
        /// 生成字段
        /// </summary>
        /// <param name="tableName"></param>
        /// <param name="field"></param>
        /// <param name="valueType"></param>
        /// <param name="valueLength"></param>
        /// <param name="defaultValue"></param>
        /// <returns></returns>
        public void CreateField(DataBaseContext dbContext, string tableName, string field, string valueType, int valueLength, string decimalAccuracy, string defaultValue)
        {
            //处理默认值
            TableColumnInfo colum = GetTableColumnInfo(field, valueType, valueLength, decimalAccuracy, defaultValue);
            // The column is created before the Update below, so that the Update has a column to
            // write to.
            DbBasicMethod.CreateColumn(dbContext, tableName, colum);

            Type type = Utils.StringHelper.TransformValueType(valueType);
            object defaultValue2 = StringHelper.Format(defaultValue, type);
            // String columns skip this write. Any other type gets its converted default written
            // through DbDataBasicMethod.Update on the new column.
            if (!type.Equals(typeof(String)))
            {
                DbDataBasicMethod.Update(dbContext, tableName, field, defaultValue2);
            }
        }

        /// <summary>
        /// Uses the same type mapping as CreateField, but changes an existing column through
        /// AlterColumn and writes no row values.
        /// </summary>
        public void AlterField(DataBaseContext dbContext, string tableName, string field, string valueType, int valueLength, string decimalAccuracy, string defaultValue)
        {
            TableColumnInfo colum = GetTableColumnInfo(field, valueType, valueLength, decimalAccuracy, defaultValue);

            DbBasicMethod.AlterColumn(dbContext, tableName, colum);
        }

        public void AlterFieldDefault(DataBaseContext dbContext, string table, string field, string valueType, int valueLength, string decimalAccuracy, string defaultValue)
        {
            TableColumnInfo colum = GetTableColumnInfo(field, valueType, valueLength, decimalAccuracy, defaultValue);

            // The old default is removed first, and AlterColumnDefaultValue then applies the new
            // one from colum.
            DbBasicMethod.RemoveColumnDefaultValue(dbContext, table, field);
            DbBasicMethod.AlterColumnDefaultValue(dbContext, table, colum);
        }

        private TableColumnInfo GetTableColumnInfo(string name, string valueType, int valueLength, string decimalAccuracy, string defaultValue)
        {
            // BigInt is a fallback: a valueType matched by no case below keeps it, so unknown
            // types become bigint columns.
            TableColumnInfo colum = new TableColumnInfo(name, ColumnDataType.BigInt);
            colum.DefaultValue = defaultValue;
            colum.Length = valueLength;
            colum.DecimalAccuracy = decimalAccuracy;

            // Lowercasing makes the matching case-insensitive: "DateTime" and "NVARCHAR" both
            // reach their cases.
            switch (valueType.ToLower())
            {
                case "decimal":
                    colum.DataType = ColumnDataType.Decimal;
                    break;
                // Example: "Double" lowercases to "double" and gets Float, the same type as single
                // and float.
                case "double":
                    colum.DataType = ColumnDataType.Float;
                    break;
                // single and float both map to Float.
                case "single":
                case "float":
                    colum.DataType = ColumnDataType.Float;
                    break;
                case "bingint":
                case "long":
                    colum.DataType = ColumnDataType.BigInt;
                    break;
                case "int":
                    colum.DataType = ColumnDataType.Int;
                    break;
                case "short":
                case "int16":
                case "smallint":
                    colum.DataType = ColumnDataType.SmallInt;
                    break;
                case "tinyint":
                case "byte":
                    colum.DataType = ColumnDataType.TinyInt;
                    break;
                case "datetime":
                    colum.DataType = ColumnDataType.DateTime;
                    break;
                // The three text names all map to NVarChar and differ only in the Length set above
                // from valueLength.
                case "ntext":
                case "nvarchar":
                case "nvarchar(max)":
                    colum.DataType = ColumnDataType.NVarChar;
                    break;
                // varchar, text and varchar(max) likewise all map to VarChar.
                case "varchar":
                case "text":
                case "varchar(max)":
                    colum.DataType = ColumnDataType.VarChar;
                    break;
                case "char":
                    colum.DataType = ColumnDataType.Char;
                    break;
                case "nchar":
                    colum.DataType = ColumnDataType.NChar;
                    break;
                default:
                    break;
            }
            return colum;
        }
    }
}
