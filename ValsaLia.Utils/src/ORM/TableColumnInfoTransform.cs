/*
 * Builds one SQL Server column definition from a TableColumnInfo, such as the text after a column
 * name in CREATE TABLE. Transform writes the bracketed name and type, then adds the length or
 * precision from FormatLength, then the Default clause from FormatDefault, then the nullability.
 * FormatDefault first handles empty character and DateTime defaults, then passes the value to
 * FormatFieldValue, which turns it into a number or a quoted SQL literal. IncludeDefaultTransform
 * and DateTimeDefault are the only state, and both are read during Transform. For example, an
 * NVarChar column "Title" with length 0, default "x" and CanNullValue false gives "[Title]
 * [nvarchar](100) Default (N'x') NOT NULL".
 */
using System;
using System.Globalization;

namespace ValsaLia.Utils.ORM
{
    /// <summary>
    /// 表结构列转换
    /// </summary>
    class TableColumnInfoTransform
    {
        #region 属性

        /// <summary>
        /// 是否包含默认值设置于转换结果语句中
        /// </summary>
        public bool IncludeDefaultTransform { get; set; } = true;

        /// <summary>
        /// 获取日期类型的默认值
        /// </summary>
        public string DateTimeDefault { get; set; } = "getdate()" ;
        #endregion


        #region 处理方法

        /// <summary>
        /// 转换
        /// </summary>
        /// <param name="dataColumnInfo"></param>
        /// <returns></returns>
        public string Transform(TableColumnInfo dataColumnInfo)
        {
            // Each matched case sets result, and any other type throws, so the appends after the
            // switch always extend a type string.
            string result = null;
            string columnName = dataColumnInfo.Name;
            // A missing name throws before any SQL text is built.
            if (string.IsNullOrEmpty(columnName))
            {
                throw new Exception("dataColumnInfo.Name未定义！");
            }
            // Doubling closing brackets keeps the name inside the [...] identifier, so "a]b"
            // becomes "[a]]b]".
            columnName = columnName.Replace("]", "]]");
            // Each case writes only the name and the type. Sizes and precision are added
            // afterwards by FormatLength.
            switch (dataColumnInfo.DataType)
            {
                case ColumnDataType.Decimal:
                    {
                        result = "[" + columnName + "] [Decimal]";
                        break;
                    }
                case ColumnDataType.BigInt:
                    {
                        result = "[" + columnName + "] [bigint]";
                        break;
                    }
                case ColumnDataType.Int:
                    {
                        result = "[" + columnName + "] [int]";
                        break;
                    }
                case ColumnDataType.SmallInt:
                    {
                        result = "[" + columnName + "] [smallint]";
                        break;
                    }
                case ColumnDataType.TinyInt:
                    {
                        result = "[" + columnName + "] [tinyint]";
                        break;
                    }
                case ColumnDataType.Float:
                    {
                        result = "[" + columnName + "] [float]";
                        break;
                    }
                case ColumnDataType.NVarChar:
                    {
                        result = "[" + columnName + "] [nvarchar]";
                        break;
                    }
                case ColumnDataType.VarChar:
                    {
                        result = "[" + columnName + "] [varchar]";
                        break;
                    }
                case ColumnDataType.NChar:
                    {
                        result = "[" + columnName + "] [nchar]";
                        break;
                    }
                case ColumnDataType.Char:
                    {
                        result = "[" + columnName + "] [char]";
                        break;
                    }
                case ColumnDataType.DateTime:
                    {
                        result = "[" + columnName + "] [datetime]";
                        break;
                    }
                case ColumnDataType.Date:
                    {
                        result = "[" + columnName + "] [date]";
                        break;
                    }
                case ColumnDataType.Time:
                    {
                        result = "[" + columnName + "] [time]";
                        break;
                    }
                // Any DataType without a case throws, so an unsupported type can never produce
                // partial SQL.
                default:
                    {
                        throw new Exception("dataColumnInfo.DataType未定义！");
                    }
            }
            // The length must follow the type directly, as in "[Decimal](18,4)", before the
            // default and nullability parts.
            result += FormatLength(dataColumnInfo);
            // When IncludeDefaultTransform is false, no Default clause is written, even if
            // DefaultValue is set.
            if (IncludeDefaultTransform)
            {
                result += FormatDefault(dataColumnInfo);
            }
            // Nullability goes last: " NULL" or " NOT NULL" from CanNullValue.
            result += FormatCanNullValue(dataColumnInfo);

            return result;
        }

        /// <summary>
        /// 格式化长度
        /// </summary>
        /// <param name="dataColumnInfo"></param>
        /// <returns></returns>
        private string FormatLength(TableColumnInfo dataColumnInfo)
        {
            // Types without a case here, such as the integer, float and date types, get no suffix.
            string result = "";
            int columnLength = dataColumnInfo.Length;
            switch (dataColumnInfo.DataType)
            {
                case ColumnDataType.Decimal:
                    {
                        // The DecimalAccuracy string is normalised first, so "18,4" gives "(18,4)"
                        // and an empty or invalid value gives "(10,2)".
                        string decimalAccuracy = this.FormatDecimalAccuracy(dataColumnInfo.DecimalAccuracy);
                       result = "(" + decimalAccuracy + ")";
                        break;
                    }
                case ColumnDataType.NVarChar:
                    {
                        // A length of 0 counts as unset and becomes 100 for all four character
                        // types.
                        if (columnLength == 0)
                        {
                            columnLength = 100;
                        }

                        // nvarchar takes at most 4000 as a number; anything longer, or -1 (max),
                        // switches to (max), e.g. 5000 gives "(max)".
                        if (columnLength > 0 && columnLength <= 4000)
                        {
                            result = "(" + columnLength.ToString() + ")";
                        }
                        else
                        {
                            result = "(max)";
                        }

                        break;
                    }
                case ColumnDataType.VarChar:
                    {
                        if (columnLength == 0)
                        {
                            columnLength = 100;
                        }

                        // varchar takes at most 8000 as a number, because each character is a
                        // single byte here; -1 means max.
                        if (columnLength > 0 && columnLength <= 8000)
                        {
                            result = "(" + columnLength.ToString() + ")";
                        }
                        else
                        {
                            result = "(max)";
                        }
                        break;
                    }
                case ColumnDataType.Char:
                    {
                        if (columnLength == 0)
                        {
                            columnLength = 100;
                        }
                        // char and nchar are clamped to their limit instead of switching to max,
                        // so char 9000 gives "(8000)".
                        if (columnLength > 8000)
                        {
                            columnLength = 8000;
                        }
                        result = "(" + columnLength.ToString() + ")";
                        break;
                    }
                case ColumnDataType.NChar:
                    {
                        if (columnLength == 0)
                        {
                            columnLength = 100;
                        }
                        // nchar clamps at 4000, so a length of 5000 gives "(4000)".
                        if (columnLength > 4000)
                        {
                            columnLength = 4000;
                        }
                        result = "(" + columnLength.ToString() + ")";
                        break;
                    }
                default:
                    {
                        break;
                    }
            }
            return result;
        }

        /// <summary>
        /// 格式化默认值
        /// </summary>
        /// <param name="dataColumnInfo"></param>
        /// <returns></returns>
        public string FormatDefault(TableColumnInfo dataColumnInfo)
        {
            string result = "";
            object columnDefaultValue = dataColumnInfo.DefaultValue;
            // A null default returns an empty string, so no Default clause is written at all.
            if (columnDefaultValue == null)
            {
                return result;
            }

            ColumnDataType dbDataType = dataColumnInfo.DataType;
            switch (dbDataType)
            {
                case ColumnDataType.NVarChar:
                case ColumnDataType.VarChar:
                case ColumnDataType.NChar:
                case ColumnDataType.Char:
                    {
                        // An empty string default for a character type drops the clause instead of
                        // writing an empty literal such as N''.
                        if (string.IsNullOrEmpty(columnDefaultValue.ToString()))
                        {
                            return "";
                        }
                        break;
                    }
                case ColumnDataType.DateTime:
                    {
                        // An empty DateTime default becomes DateTimeDefault. FormatFieldValue
                        // passes it through unquoted only when it is exactly "getdate()". Any
                        // other value is parsed as a date.
                        if (string.IsNullOrEmpty(columnDefaultValue.ToString()))
                        {
                            columnDefaultValue = this.DateTimeDefault;
                        }
                        break;
                    }
            }

            // Date and Time are not in the switch above, so their defaults are quoted by
            // FormatFieldValue as given.
            columnDefaultValue = FormatFieldValue(columnDefaultValue, dbDataType);
            // Numeric results come back boxed and are printed with the invariant culture, so a
            // Decimal default of "abc" becomes "Default (0)".
            result = " Default (" + Convert.ToString(columnDefaultValue, CultureInfo.InvariantCulture) + ")";
            // The leading space lets the clause be appended straight after the type and length.
            return result;
        }

        /// <summary>
        /// 格式化是否可为空的设置
        /// </summary>
        /// <param name="dataColumnInfo"></param>
        /// <returns></returns>
        private string FormatCanNullValue(TableColumnInfo dataColumnInfo)
        {
            string result = "";
            bool? columnCanNullValue = dataColumnInfo.CanNullValue;
            // A null CanNullValue writes nothing, so the column gets the server's default
            // nullability.
            if (columnCanNullValue == null)
            {
                return result;
            }
            if (columnCanNullValue == true)
            {
                result = " NULL";
            }
            else
            {
                result = " NOT NULL";
            }
            return result;
        }

        /// <summary>
        /// 格式化字段值
        /// </summary>
        /// <param name="value"></param>
        /// <param name="dbDataType"></param>
        /// <returns></returns>
        private static object FormatFieldValue(object value, ColumnDataType dbDataType)
        {
            // Numeric types return a boxed number, with 0 when parsing fails. Other types return a
            // SQL literal string, or the value unchanged.
            switch (dbDataType)
            {
                case ColumnDataType.Decimal:
                    decimal decimalResult = 0;
                    // TryParse uses the current culture here, while FormatDefault prints the
                    // number with the invariant culture.
                    decimal.TryParse(value.ToString(), out decimalResult);
                    return decimalResult;
                case ColumnDataType.BigInt:
                    Int64 bigIntResult = 0;
                    Int64.TryParse(value.ToString(), out bigIntResult);
                    return bigIntResult;
                case ColumnDataType.Int:
                    int intResult = 0;
                    int.TryParse(value.ToString(), out intResult);
                    return intResult;
                case ColumnDataType.SmallInt:
                    Int16 smallIntResult = 0;
                    Int16.TryParse(value.ToString(), out smallIntResult);
                    return smallIntResult;
                case ColumnDataType.TinyInt:
                    byte tinyIntResult = 0;
                    // tinyint maps to byte, so "300" or "-1" fails to parse and gives 0.
                    byte.TryParse(value.ToString(), out tinyIntResult);
                    return tinyIntResult;
                case ColumnDataType.Float:
                    double doubleResult = 0;
                    double.TryParse(value.ToString(), out doubleResult);
                    return doubleResult;
                case ColumnDataType.NChar:
                case ColumnDataType.NVarChar:
                    // The N prefix marks a Unicode literal, and quotes are doubled: O'Neil becomes
                    // N'O''Neil'.
                    return "N'" + value.ToString().Replace("'", "''") + "'";
                case ColumnDataType.Char:
                case ColumnDataType.VarChar:
                    return "'" + value.ToString().Replace("'", "''") + "'";
                case ColumnDataType.DateTime:
                    // The match is exact and case-sensitive, so "GETDATE()" is parsed as a date,
                    // fails and becomes the current time.
                    if (value.ToString() == "getdate()")
                    {
                        return "getdate()";
                    }
                    else
                    {
                        DateTime dateTimeResult = DateTime.Now;
                        // When parsing fails, the current time is used instead of DateTime.MinValue.
                        if (!DateTime.TryParse(value.ToString(), out dateTimeResult))
                        {
                            dateTimeResult = DateTime.Now;
                        }
                        // The literal uses an ISO 8601 format, so the output does not depend on
                        // the machine's regional settings.
                        return "'" + dateTimeResult.ToString("yyyy-MM-ddTHH:mm:ss.fff", CultureInfo.InvariantCulture) + "'";
                    }
                case ColumnDataType.Date:
                case ColumnDataType.Time:
                    // Date and Time values are not parsed or checked. They are only quoted, with
                    // single quotes doubled.
                    if (value.ToString() == "getdate()")
                    {
                        return "getdate()";
                    }
                    return "'" + value.ToString().Replace("'", "''") + "'";
                default:
                    // Any other type returns the value as given, and FormatDefault then prints it
                    // with Convert.ToString.
                    return value;
            }
        }

        /// <summary>
        /// 格式化小数精度
        /// </summary>
        /// <param name="decimalAccuracy"></param>
        /// <returns></returns>
        private string FormatDecimalAccuracy(string decimalAccuracy)
        {
            // Both counts stay 0 when a part is missing or does not parse, and the range checks
            // below then replace them.
            var totalDigits=0;//总长度
            var decimalDigits = 0;//小数位数

            // "18" gives 18 and 0, and "18,4" gives 18 and 4. Three or more parts leave both at 0,
            // which ends as "10,0".
            var parts = decimalAccuracy.Split(',');
            if (parts.Length == 1)
            {
                //只有一个数值，那么就是总长度
                int.TryParse(parts[0], out totalDigits);
            }
            else if(parts.Length==2)
            {
                int.TryParse(parts[0], out totalDigits);
                int.TryParse(parts[1], out decimalDigits);
            }

            // Precision outside 1 to 38 falls back to 10, so "50,3" becomes "10,3".
            if (totalDigits < 1 || totalDigits > 38)
            {
                totalDigits = 10;
            }
            // Scale outside 0 to 38 falls back to 2, so "12,-1" becomes "12,2". Scale is not
            // checked against precision.
            if (decimalDigits < 0 || decimalDigits > 38)
            {
                decimalDigits = 2;
            }

            return totalDigits.ToString() + "," + decimalDigits.ToString();
        }
        #endregion
    }
}
