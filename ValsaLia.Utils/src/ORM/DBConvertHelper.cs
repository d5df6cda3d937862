/*
 * Converts between application values and ADO.NET objects for SQL Server and Access. Key/value
 * parameter lists become SqlParameter or OleDbParameter arrays, and open data readers become
 * ExpandoObject rows or instances of a model class. ConvertParameter hands each entry to
 * GetDbParameter. The reader converters call Read, pass each row to IDataReaderToDynamic or
 * IDataReaderToClass, and close the reader whether they succeed or fail. Dynamic rows run every
 * column through FormatFieldValue, which turns database nulls into typed fallbacks, while class
 * rows leave null columns at their constructor values.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Dynamic;
using System.Linq;
using System.Reflection;
using System.Data.SqlClient;
using System.Data.OleDb;
using System.Data.Common;

namespace ValsaLia.Utils.ORM
{
    internal class DBConvertHelper
    {
        /// <summary>
        /// Returns null, not an empty array, for a null list, and an empty list gives an empty
        /// array. The sql argument is never read. Entries are converted in enumeration order, so
        /// parameter i comes from entry i.
        /// </summary>
        public static IDbDataParameter[] ConvertParameter(DbKeyValueList paramters, string sql,DataBaseType dataBaseType)
        {
            if (paramters == null) return null;
            
             List<IDbDataParameter> paramList = new List<IDbDataParameter>();
                foreach (var keyPair in paramters)
                {
                    paramList.Add(GetDbParameter(keyPair, dataBaseType));
                }
                return paramList.ToArray();
           
           
        }
        /// <summary>
        /// Picks the provider type from the value's runtime type name, matched case-sensitively
        /// against the labels below. A null value is sent as DBNull, so it lands in the default
        /// branch.
        /// </summary>
        private static DbParameter GetDbParameter(DbParameterInfo parameterInfo, DataBaseType dataBaseType)
        {
            var paramName = parameterInfo.Key;
            var paramValue = parameterInfo.Value;
            if (paramValue == null)
            {
                paramValue = DBNull.Value;
            }
            // Key 'id' becomes '@id', while '@id' stays unchanged. An empty key makes Substring(0,
            // 1) throw ArgumentOutOfRangeException.
            if (paramName.Substring(0, 1) != "@")
            {
                paramName = "@" + paramName;
            }
            DbParameter param=null;
            //NULL,C#int=>Int32,short=>Int16,String=>String,byte=>Byte,Double=>double,Decimal=>decimal
            switch (paramValue.GetType().Name)
            {
                case "decimal":
                case "Decimal":
                    if(dataBaseType== DataBaseType.Access)
                    {
                        param = new OleDbParameter(paramName, OleDbType.Decimal) { Value = paramValue };
                    }
                    else
                    {
                        param = new SqlParameter(paramName, SqlDbType.Decimal) { Value = paramValue };
                    }
                    break;
                case "Int64":
                case "Long":
                    if (dataBaseType == DataBaseType.Access)
                    {
                        param = new OleDbParameter(paramName, OleDbType.BigInt) { Value = paramValue };
                    }
                    else
                    {
                        param = new SqlParameter(paramName, SqlDbType.BigInt) { Value = paramValue };
                    }
                    break;
                case "Int32":
                case "int":
                    if (dataBaseType == DataBaseType.Access)
                    {
                        param = new OleDbParameter(paramName, OleDbType.Integer) { Value = paramValue };
                    }
                    else
                    {
                        param = new SqlParameter(paramName, SqlDbType.Int) { Value = paramValue };
                    }
                    break;
                case "short":
                case "Int16":
                    if (dataBaseType == DataBaseType.Access)
                    {
                        param = new OleDbParameter(paramName, OleDbType.SmallInt) { Value = paramValue };
                    }
                    else
                    {
                        param = new SqlParameter(paramName, SqlDbType.SmallInt) { Value = paramValue };
                    }
                    break;
                case "SByte":
                case "Byte":
                case "byte":
                    if (dataBaseType == DataBaseType.Access)
                    {
                        param = new OleDbParameter(paramName, OleDbType.TinyInt) { Value = paramValue };
                    }
                    else
                    {
                        param = new SqlParameter(paramName, SqlDbType.TinyInt) { Value = paramValue };
                    }
                    break;
                case "double":
                case "Double":
                    if (dataBaseType == DataBaseType.Access)
                    {
                        param = new OleDbParameter(paramName, OleDbType.Double) { Value = paramValue };
                    }
                    else
                    {
                        param = new SqlParameter(paramName, SqlDbType.Float) { Value = paramValue };
                    }
                    break;
                case "float":
                case "Float":
                case "Single":
                case "single":
                    if (dataBaseType == DataBaseType.Access)
                    {
                        param = new OleDbParameter(paramName, OleDbType.Single) { Value = paramValue };
                    }
                    else
                    {
                        // For SQL Server, Single values use SqlDbType.Float, the same type the
                        // Double branch uses, while Access keeps OleDbType.Single apart from
                        // OleDbType.Double.
                        param = new SqlParameter(paramName, SqlDbType.Float) { Value = paramValue };
                    }
                    break;
                case "datetime":
                case "DateTime":
                    if (dataBaseType == DataBaseType.Access)
                    {
                        // For Access the value is the text from DateTime.ToString(), formatted by
                        // the current culture, not the DateTime itself. SQL Server gets the
                        // DateTime unchanged.
                        param = new OleDbParameter(paramName, OleDbType.Date) { Value = paramValue.ToString() };
                    }
                    else
                    {
                        param = new SqlParameter(paramName, SqlDbType.DateTime) { Value = paramValue };
                    }
                    break;
                // Strings, booleans, Guids, byte arrays, DBNull and any other type land here, and
                // the provider infers the database type from the value. A Size of zero or less
                // leaves the provider's own size.
                default:
                    if (dataBaseType == DataBaseType.Access)
                    {
                        param = new OleDbParameter(paramName, paramValue);
                    }
                    else
                    {
                        param = new SqlParameter(paramName, paramValue);
                    }
                    //Access里面有长文本的变量，需要定义长度
                    if (parameterInfo.Size > 0) param.Size = parameterInfo.Size;
                    break;

            }
            return param;
        }
        /// <summary>
        /// Works on the reader's current row, so the caller must already have called Read. Each
        /// column name goes through BasicHelper.FirstCharUpper and each value through
        /// FormatFieldValue with the column's CLR type name; for example, an Int32 column holding
        /// DBNull becomes 0. IDictionary.Add throws ArgumentException when two columns produce the
        /// same key, such as a join returning two columns named id.
        /// </summary>
        public static ExpandoObject IDataReaderToDynamic(IDataReader dr)
        {
            var expandoObj = new ExpandoObject();
            var dic = (IDictionary<string, object>)expandoObj;
            for (var i = 0; i < dr.FieldCount; i++)
            {
                dic.Add(BasicHelper.FirstCharUpper(dr.GetName(i)), FormatFieldValue(dr.GetValue(i), dr.GetFieldType(i).Name));
            }
            return expandoObj;

        }
        /// <summary>
        /// Creates an instance of type with its public parameterless constructor and casts it to T,
        /// so type must be T or derive from it. A column is skipped when it is DBNull, has no
        /// property of the same name (ignoring case), the property has no setter, or the property
        /// type is neither a value type nor string; such properties keep their constructor values.
        /// SetValue needs the column value to fit the property type, so an Int64 column going into
        /// an int property throws ArgumentException.
        /// </summary>
        public static T IDataReaderToClass<T>(IDataReader dr, Type type, PropertyInfo[] propertyInfos) where T : class
        {
            T t = (T)Activator.CreateInstance(type);

            for (var i = 0; i < dr.FieldCount; i++)
            {
                var fieldName = dr.GetName(i);
                var fieldType = dr.GetFieldType(i).Name;
                var fieldValue = dr.GetValue(i);
                if (fieldValue == System.DBNull.Value)
                {
                    fieldValue = null;
                }
                // The search runs for each column of each row, so one row costs columns times
                // properties comparisons. When two property names differ only by case, the first
                // one in propertyInfos wins.
                var propertyInfo = propertyInfos.Where(c => c.Name.Equals(fieldName, StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
                if (propertyInfo != null && fieldValue != null && propertyInfo.CanWrite)
                {
                    // Nullable<T> is a value type, so nullable properties such as int? are filled
                    // as well.
                    if (propertyInfo.PropertyType.IsValueType || propertyInfo.PropertyType == typeof(string))
                    {
                        propertyInfo.SetValue(t, fieldValue, null);
                    }

                }

            }
            return t;
        }
        /// <summary>
        /// Reads only the first row and then closes the reader. Returns null when the reader is
        /// null, closed or has no rows. When reading fails the reader is closed and the error is
        /// rethrown.
        /// </summary>
        public static dynamic ConvertToDynamic(IDataReader dr)
        {
            dynamic m=null;
            try
            {
                if (dr != null && !dr.IsClosed)
                {
                    if (dr.Read())
                    {
                        
                        m = IDataReaderToDynamic(dr);
                    }
                    //必须调用close
                    dr.Close();

                }
            }
            catch
            {
                //必须调用close
                dr.Close();
                throw;
            }
            return m;
        }
        /// <summary>
        /// Maps only the first row onto T and then closes the reader. Null comes back for a null,
        /// closed or empty reader. Property reflection runs only once a row exists, and on failure
        /// the reader is closed and the error rethrown.
        /// </summary>
        public static T ConvertToModel<T>(IDataReader dr) where T:class
        {
            T t = null;
            try
            {
                if (dr != null && !dr.IsClosed)
                {
                    if (dr.Read())
                    {
                        var type = typeof(T);
                        var propertyInfos = type.GetProperties(BindingFlags.Instance | BindingFlags.Public);
                        t = IDataReaderToClass<T>(dr, type, propertyInfos);
                    }
                    //必须调用close
                    dr.Close();

                }
            }
            catch
            {
                //必须调用close
                dr.Close();
                throw;
            }
            return t;
        }
        /// <summary>
        /// Reads every row and then closes the reader. On an error the reader is closed and the
        /// exception is rethrown.
        /// </summary>
        public static IEnumerable<ExpandoObject> ConvertToList(IDataReader dr)
        {
            // A null or already closed reader gives an empty list, not null, and is left
            // untouched.
            var list = new List<ExpandoObject>();
          
            try
            {
                if (dr != null && !dr.IsClosed)
                {
                    while (dr.Read())
                    {
                        list.Add(IDataReaderToDynamic(dr));
                    }
                    //必须调用close
                    dr.Close();

                }
            }
            catch
            {
                //必须调用close
                dr.Close();
                throw;
            }
            return list;
        }
        /// <summary>
        /// Reads every row into a new T. The empty-list and closing rules match the ExpandoObject
        /// overload.
        /// </summary>
        public static IEnumerable<T> ConvertToList<T>(IDataReader dr) where T:class
        {
            var list = new List<T>();
            try
            {
                if (dr != null && !dr.IsClosed)
                {
                    var type = typeof(T);
                    // Properties are read once and shared by every row, so the reflection cost
                    // does not grow with the row count.
                    var propertyInfos = type.GetProperties(BindingFlags.Instance | BindingFlags.Public);
                    while (dr.Read())
                    {
                        list.Add(IDataReaderToClass<T>(dr, type, propertyInfos));
                    }
                    //必须调用close
                    dr.Close();

                }
            }
            catch
            {
                //必须调用close
                dr.Close();
                throw;
            }
          
            return list;

        }

        /// <summary>
        /// dataType is a CLR type name compared in lower case, so 'Int32' becomes 'int32' and
        /// 'DateTime' becomes 'datetime'. DBNull and null are first replaced by an empty string, so
        /// the numeric cases parse '' and return 0, and bool returns false. A non-null value is
        /// turned back into its own type by parsing ToString() in the current culture: Int64 42
        /// becomes "42" and then 42L. Types matching no label, String included, come back
        /// unchanged, so a null string column becomes ''.
        /// </summary>
        private static object FormatFieldValue(object value, string dataType)
        {
            if (value == System.DBNull.Value)
            {
                value = "";
            }
            if (value == null)
                value = "";

            switch (dataType.ToLower())
            {
                case "int32":
                case "int":
                    int i = 0;
                    int.TryParse(value.ToString(), out i);
                    return i;
                case "short":
                case "int16":
                    short sh = 0;
                    short.TryParse(value.ToString(), out sh);
                    return sh;
                case "int64":
                case "long":
                    long l = 0;
                    long.TryParse(value.ToString(), out l);
                    return l;
                case "byte":
                case "tiyint":
                    byte bt = 0;
                    byte.TryParse(value.ToString(), out bt);
                    return bt;
                case "float":
                    float f = 0;
                    float.TryParse(value.ToString(), out f);
                    return f;
                case "double":
                    double d = 0;
                    double.TryParse(value.ToString(), out d);
                    return d;
                case "decimal":
                    decimal dc = 0;
                    decimal.TryParse(value.ToString(), out dc);
                    return dc;
                case "bool":
                case "boolean":
                    bool bl = false;
                    bool.TryParse(value.ToString(), out bl);
                    return bl;
                // The fallback is the current local time, so a null date column shows up as now
                // rather than as DateTime.MinValue.
                case "datetime":
                    DateTime dt;
                    if(!DateTime.TryParse(value.ToString(),out dt))
                    {
                        dt = DateTime.Now;
                    }
                    return dt;
                default:
                    return value;

            }
        }
    }
}
