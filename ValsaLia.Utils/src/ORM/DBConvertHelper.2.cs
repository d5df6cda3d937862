/*
 * Converts between ADO.NET data and plain objects for the ORM layer. ConvertParameter turns a
 * DbKeyValueList into provider parameters. It picks OleDb types for Access and SqlClient types for
 * every other database type, chosen by the runtime type name of each value. The reader converters
 * advance an open IDataReader themselves and build each row either as an ExpandoObject through
 * FormatFieldValue or as a typed object through reflection. They close the reader once the rows
 * are read, or when an exception escapes. IDataReaderToDynamic and IDataReaderToClass read only
 * the current row, so the caller must already have called Read.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Dynamic;
using System.Reflection;
using System.Linq;

namespace ValsaLia.Utils.ORM
{
    /// <summary>
    /// 数据转换类
    /// </summary>
    class DBConvertHelper
    {
        #region ConvertParameter
        /// <summary>
        /// ConvertParameter SQL语句带@传参数
        /// </summary>
        /// <param name="paramters"></param>
        /// <param name="sql"></param>
        /// <param name="dataBaseType"></param>
        /// <returns></returns>
        public static IDbDataParameter[] ConvertParameter(DbKeyValueList paramters, string sql, DataBaseType dataBaseType)
        {
            // A null list yields null rather than an empty array, so callers must check the result
            // before passing it on. Otherwise the array holds one parameter per entry, in the
            // list's order.
            if (paramters == null) return null;
            List<IDbDataParameter> parameters = new List<IDbDataParameter>();
            foreach (DbParameterInfo paramter in paramters)
            {
                var dbParamter = GetDbParameter(paramter, dataBaseType);
                parameters.Add(dbParamter);
            }
            return parameters.ToArray();
        }
        private static DbParameter GetDbParameter(DbParameterInfo parameterInfo, DataBaseType dataBaseType)
        {
            var key = parameterInfo.Key;
            var value = parameterInfo.Value;
            // A null value becomes DBNull, so it takes the default branch and is sent as NULL.
            if (value == null) value = DBNull.Value;
            // A single leading @ is added when missing: "Id" becomes "@Id", while "@Id" is kept as
            // it is. An empty key makes Substring throw ArgumentOutOfRangeException, and a null
            // key throws NullReferenceException.
            if (key.Substring(0, 1) != "@") key = "@" + key;
            DbParameter parameter = null;
            // The case is chosen by the CLR name of the value's runtime type, such as "Int32" or
            // "DateTime". A value whose type has no case, for example a string, Guid or byte
            // array, falls to default, where the provider infers the database type from the value.
            switch (value.GetType().Name)
            {
                case "decimal":
                case "Decimal":
                    // Only DataBaseType.Access produces OleDbParameter objects. Every other
                    // DataBaseType value produces a SqlParameter in each branch.
                    if (dataBaseType == DataBaseType.Access)
                    {
                        parameter = new OleDbParameter(key, OleDbType.Decimal) { Value = value };
                    }
                    else
                    {
                        parameter = new SqlParameter(key, SqlDbType.Decimal) { Value = value };
                    }
                    break;
                case "Int64":
                case "Long":
                    if (dataBaseType == DataBaseType.Access)
                    {
                        parameter = new OleDbParameter(key, OleDbType.BigInt) { Value = value };
                    }
                    else
                    {
                        parameter = new SqlParameter(key, SqlDbType.BigInt) { Value = value };
                    }
                    break;
                case "int":
                case "Int32":
                    if (dataBaseType == DataBaseType.Access)
                    {
                        parameter = new OleDbParameter(key, OleDbType.Integer) { Value = value };
                    }
                    else
                    {
                        parameter = new SqlParameter(key, SqlDbType.Int) { Value = value };
                    }
                    break;
                case "short":
                case "Int16":
                    if (dataBaseType == DataBaseType.Access)
                    {
                        parameter = new OleDbParameter(key, OleDbType.SmallInt) { Value = value };
                    }
                    else
                    {
                        parameter = new SqlParameter(key, SqlDbType.SmallInt) { Value = value };
                    }
                    break;
                case "SByte":
                case "Byte":
                case "byte":
                    if (dataBaseType == DataBaseType.Access)
                    {
                        parameter = new OleDbParameter(key, OleDbType.TinyInt) { Value = value };
                    }
                    else
                    {
                        parameter = new SqlParameter(key, SqlDbType.TinyInt) { Value = value };
                    }
                    break;
                case "double":
                case "Double":
                    if (dataBaseType == DataBaseType.Access)
                    {
                        parameter = new OleDbParameter(key, OleDbType.Double) { Value = value };
                    }
                    else
                    {
                        // SqlDbType.Float is SQL Server's 8-byte float, so Double here and Single
                        // below are both sent with the same SQL type.
                        parameter = new SqlParameter(key, SqlDbType.Float) { Value = value };
                    }
                    break;
                case "Single":
                case "single":
                case "float":
                case "Float":
                    if (dataBaseType == DataBaseType.Access)
                    {
                        parameter = new OleDbParameter(key, OleDbType.Single) { Value = value };
                    }
                    else
                    {
                        parameter = new SqlParameter(key, SqlDbType.Float) { Value = value };
                    }
                    break;
                case "datetime":
                case "DateTime":
                    if (dataBaseType == DataBaseType.Access)
                    {
                        // For Access the date is sent as the text of DateTime.ToString(), which
                        // follows the current culture's format. SQL Server receives the DateTime
                        // value itself.
                        parameter = new OleDbParameter(key, OleDbType.Date) { Value = value.ToString() };
                    }
                    else
                    {
                        parameter = new SqlParameter(key, SqlDbType.DateTime) { Value = value };
                    }
                    break;
                default:
                    // The default case builds an OleDbParameter for Access and a SqlParameter
                    // otherwise. Size is applied only in this branch.
                    if (dataBaseType == DataBaseType.Access)
                    {
                        parameter = new OleDbParameter(key, value);
                    }
                    else
                    {
                        parameter = new SqlParameter(key, value);
                    }
                    // A Size of zero or less leaves the provider's own size in place. For example,
                    // Size 50 on a string value fixes the parameter length at 50.
                    if (parameterInfo.Size > 0)
                    {
                        parameter.Size = parameterInfo.Size;
                    }
                    break;
            }
            return parameter;
        }
        #endregion
        #region IDataReaderToDynamic

        #region IDataReaderToDynamic
        /// <summary>
        /// IDataReaderToDynamic
        /// </summary>
        /// <param name="dr"></param>
        /// <returns></returns>
        public static ExpandoObject IDataReaderToDynamic(IDataReader dr)
        {
            // The ExpandoObject is filled through its IDictionary view, so column names known only
            // at run time become members.
            dynamic expando = new ExpandoObject();
            var dic = expando as IDictionary<string, object>;
            for (int i = 0; i < dr.FieldCount; i++)
            {
                // Each column name goes through FirstCharUpper and each value through
                // FormatFieldValue with the column's CLR type name. Two columns with equal
                // resulting names make Add throw ArgumentException, because the dictionary rejects
                // duplicate keys.
                dic.Add(dr.GetName(i).FirstCharUpper(), FormatFieldValue(dr.GetValue(i), dr.GetFieldType(i).Name));
            }
            return expando;
        }
        #endregion

        #region IDataReaderToClass
        /// <summary>
        /// IDataReaderToClass
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="dr"></param>
        /// <param name="type"></param>
        /// <param name="propertyInfos"></param>
        /// <returns></returns>
        public static T IDataReaderToClass<T>(IDataReader dr, Type type, PropertyInfo[] propertyInfos) where T : class
        {
            // Activator.CreateInstance needs a public parameterless constructor on type, and the
            // cast to T requires type to be T or derive from it.
            var obj = (T)Activator.CreateInstance(type);
            for (int i = 0; i < dr.FieldCount; i++)
            {
                string fieldName = dr.GetName(i);
                var dataType = dr.GetFieldType(i).Name;
                object val = dr.GetValue(i);
                // DBNull turns into null so the check below skips it, and the property keeps the
                // value the constructor gave it.
                if (val == DBNull.Value) val = null;
                // Columns are matched to properties by name, ignoring case, and the first match is
                // taken. A column with no matching property is skipped, so extra columns in the
                // query do no harm.
                PropertyInfo propertyInfo = propertyInfos.Where(c => c.Name.Equals(fieldName, StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
                if (propertyInfo != null && val != null && propertyInfo.CanWrite)
                {
                    // Only value-type and string properties are set, so class-typed properties
                    // stay as constructed. The raw reader value goes to SetValue without
                    // conversion, so it must already fit the property. An Int64 column into an int
                    // property throws ArgumentException, while an Int32 column into an int?
                    // property works.
                    if (propertyInfo.PropertyType.IsValueType || propertyInfo.PropertyType == typeof(string))
                    {
                        propertyInfo.SetValue(obj, val);
                    }
                }
            }
            return obj;
        }
        #endregion

        #endregion

        #region DynamicToClass

        #region ConvertToDynamic
        /// <summary>
        /// ConvertToDynamic
        /// </summary>
        /// <param name="dr"></param>
        /// <returns></returns>
        public static object ConvertToDynamic(IDataReader dr)
        {
            object dyn = null;
            try
            {
                // A null or already closed reader is left untouched, and the method returns null.
                if (dr != null && !dr.IsClosed)
                {
                    // Only the first row is read. Any further rows are dropped when the reader is
                    // closed, and no rows at all gives null.
                    if (dr.Read())
                    {
                        dyn = IDataReaderToDynamic(dr);
                    }
                    dr.Close();
                }
            }
            catch
            {
                // On any exception the reader is closed first, and then the exception is rethrown
                // unchanged.
                dr.Close();
                throw;
            }
            return dyn;
        }
        #endregion

        #region ConvertToModel
        /// <summary>
        /// ConvertToModel
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="dr"></param>
        /// <returns></returns>
        public static T ConvertToModel<T>(IDataReader dr) where T : class
        {
            T model = null;
            try
            {
                if (dr != null && !dr.IsClosed)
                {
                    if (dr.Read())
                    {
                        // Property metadata is fetched only when a row exists. It covers public
                        // instance properties, including inherited ones.
                        Type modelType = typeof(T);
                        PropertyInfo[] propertyInfos = modelType.GetProperties(BindingFlags.Public | BindingFlags.Instance);
                        model = IDataReaderToClass<T>(dr, modelType, propertyInfos);
                    }
                    dr.Close();
                }
            }
            catch
            {
                dr.Close();
                throw;
            }
            return model;
        }
        #endregion


        #endregion

        #region DynamicToList

        #region ConvertToList
        /// <summary>
        /// ConvertToList
        /// </summary>
        /// <param name="dr"></param>
        /// <returns></returns>
        public static IEnumerable<ExpandoObject> ConvertToList(IDataReader dr)
        {
            ICollection<ExpandoObject> list = new List<ExpandoObject>();
            try
            {
                if (dr != null && !dr.IsClosed)
                {
                    // Each remaining row becomes one ExpandoObject. An empty result, or a null or
                    // closed reader, yields an empty list rather than null.
                    while (dr.Read())
                    {
                        list.Add(IDataReaderToDynamic(dr));
                    }
                    dr.Close();
                }
            }
            catch
            {
                dr.Close();
                throw;
            }
            return list;
        }
        #endregion

        #region ConvertToList<T>
        /// <summary>
        /// ConvertToList<T>
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="dr"></param>
        /// <returns></returns>
        public static IEnumerable<T> ConvertToList<T>(IDataReader dr) where T : class
        {
            ICollection<T> list = new List<T>();
            try
            {
                if (dr != null && !dr.IsClosed)
                {
                    Type modelType = typeof(T);
                    // Properties are looked up once, before the loop, and reused for every row.
                    PropertyInfo[] propertyInfos = modelType.GetProperties(BindingFlags.Public | BindingFlags.Instance);
                    while (dr.Read())
                    {
                        list.Add(IDataReaderToClass<T>(dr, modelType, propertyInfos));
                    }
                    dr.Close();
                }
            }
            catch
            {
                dr.Close();
                throw;
            }
            return list;
        }
        #endregion

        #endregion

        #region FormatFieldValue
        private static object FormatFieldValue(object value, string dataType)
        {
            // DBNull and null become an empty string first. The numeric cases below then fail to
            // parse "" and return 0, bool returns false and datetime returns null.
            if (value == DBNull.Value) value = "";
            if (value == null) value = "";
            // The type name is lower-cased, so "Int32" from GetFieldType matches "int32". Values
            // are parsed from their ToString text. For example, an Int32 column holding 42 gives
            // "42" and then 42, while a DBNull in that column gives 0.
            switch (dataType.ToLower())
            {
                case "int32":
                case "int":
                    int intValue = 0;
                    int.TryParse(value.ToString(), out intValue);
                    return intValue;
                case "short":
                case "int16":
                    short shortValue = 0;
                    short.TryParse(value.ToString(), out shortValue);
                    return shortValue;
                case "long":
                case "int64":
                    long longValue = 0;
                    long.TryParse(value.ToString(), out longValue);
                    return longValue;
                case "tiyint":
                case "byte":
                    byte tinyintValue = 0;
                    byte.TryParse(value.ToString(), out tinyintValue);
                    return tinyintValue;
                case "float":
                    float floatValue = 0;
                    float.TryParse(value.ToString(), out floatValue);
                    return floatValue;
                case "double":
                    double doubleValue = 0;
                    double.TryParse(value.ToString(), out doubleValue);
                    return doubleValue;
                case "decimal":
                    decimal decimalValue = 0;
                    decimal.TryParse(value.ToString(), out decimalValue);
                    return decimalValue;
                case "bool":
                case "boolean":
                    bool booleanValue = false;
                    bool.TryParse(value.ToString(), out booleanValue);
                    return booleanValue;
                case "datetime":
                    DateTime dateTimeValue;
                    // A null or unparsable date becomes null.
                    if (!DateTime.TryParse(value.ToString(), out dateTimeValue)) return null;
                    return dateTimeValue;
                // Types without a case, such as String, Guid or Single, come back as read, except
                // that null or DBNull has already become an empty string.
                default:
                    return value;
            }
        }
        #endregion
    }
}
