using System;
using System.Collections.Generic;
using System.Linq;

namespace ValsaLia.Utils.ORM
{
    /// <summary>
    /// 生成 SQL Server 语句（值一律以 @参数 传入）
    /// </summary>
    public static class BuildSqlHelper
    {
        /// <summary>
        /// 条件：空返回 ""，否则 " where 条件"（条件可带或不带 where）
        /// </summary>
        public static string FormatCondition(string condition)
        {
            if (string.IsNullOrWhiteSpace(condition)) return "";
            condition = condition.Trim();
            if (condition.StartsWith("where ", StringComparison.OrdinalIgnoreCase)) return " " + condition;
            return " where " + condition;
        }

        /// <summary>
        /// 排序：空返回 ""，否则 " order by 排序"
        /// </summary>
        private static string FormatOrderBy(string orderBy)
        {
            if (string.IsNullOrWhiteSpace(orderBy)) return "";
            orderBy = orderBy.Trim();
            if (orderBy.StartsWith("order by ", StringComparison.OrdinalIgnoreCase)) return " " + orderBy;
            return " order by " + orderBy;
        }

        /// <summary>
        /// select 字段 from [表] where 条件
        /// </summary>
        public static string CreateSelectSql(string table, string field, string condition)
        {
            return "select " + field + " from [" + table + "]" + FormatCondition(condition);
        }

        /// <summary>
        /// select [top N] 字段 from [表] [join] where 条件 order by 排序；top 为 0 或 null 时取全部
        /// </summary>
        public static string CreateSelectSql(string table, string fields, string condition, string orderBy, int? top, string join = null)
        {
            if (string.IsNullOrEmpty(fields)) fields = "*";
            var topSql = top.HasValue && top.Value > 0 ? "top " + top.Value + " " : "";
            return "select " + topSql + fields + " from [" + table + "]" + (string.IsNullOrEmpty(join) ? "" : " " + join) + FormatCondition(condition) + FormatOrderBy(orderBy);
        }

        /// <summary>
        /// 分页：... order by 排序 offset 跳过行 rows fetch next 每页行 rows only
        /// </summary>
        public static string CreateSelectSql(string table, string fields, string condition, string orderBy, PageInfo pageInfo, string join = null)
        {
            if (string.IsNullOrWhiteSpace(orderBy)) orderBy = "(select null)";
            var skip = (pageInfo.CurrentPage - 1) * pageInfo.PageSize;
            return CreateSelectSql(table, fields, condition, orderBy, (int?)null, join) + " offset " + skip + " rows fetch next " + pageInfo.PageSize + " rows only";
        }

        public static string CreateSelectSql<T>(string table, string condition = null, string orderBy = null, int? top = null) where T : class, new()
        {
            return CreateSelectSql(table, GetSelectFields<T>(), condition, orderBy, top);
        }

        /// <summary>
        /// 实体对应的字段列表 [A],[B]
        /// </summary>
        public static string GetSelectFields<T>() where T : class, new()
        {
            return string.Join(",", GetDbFields(typeof(T)).Select(c => "[" + c.FieldName + "]"));
        }

        /// <summary>
        /// insert into [表]([A],..) values(@A,..)，不含自增 id；limitField 为 null 时取全部字段
        /// </summary>
        public static string CreateInsertSql<T>(string table, IEnumerable<string> limitField = null) where T : class, new()
        {
            var fields = LimitFields(GetDbFields(typeof(T)).Where(c => c.AllowAdd), limitField)
                .Where(c => !c.FieldName.Equals("id", StringComparison.OrdinalIgnoreCase)).ToList();
            return "insert into [" + table + "](" + string.Join(",", fields.Select(c => "[" + c.FieldName + "]")) + ") values(" + string.Join(",", fields.Select(c => "@" + c.PropertyName)) + ")";
        }

        public static string CreateUpdateSql<T>(string table, string condition) where T : class, new()
        {
            return CreateUpdateSql<T>(table, null, condition);
        }

        /// <summary>
        /// update [表] set [A]=@A,.. where 条件，不更新 id
        /// </summary>
        public static string CreateUpdateSql<T>(string table, IEnumerable<string> limitFields, string condition) where T : class, new()
        {
            var fields = LimitFields(GetDbFields(typeof(T)), limitFields)
                .Where(c => !c.FieldName.Equals("id", StringComparison.OrdinalIgnoreCase));
            return "update [" + table + "] set " + string.Join(",", fields.Select(c => "[" + c.FieldName + "]=@" + c.PropertyName)) + FormatCondition(condition);
        }

        /// <summary>
        /// update [表] set [key]=@key,.. where 条件；dbParamters 返回 SET 用到的参数
        /// </summary>
        public static string CreateUpdateSql(string table, DbKeyValueList updateFields, string condition, out DbKeyValueList dbParamters)
        {
            dbParamters = new DbKeyValueList();
            var sets = new List<string>();
            foreach (DbParameterInfo item in updateFields)
            {
                sets.Add("[" + item.Key + "]=@" + item.Key);
                dbParamters.Add(item.Key, item.Value, item.Size);
            }
            return "update [" + table + "] set " + string.Join(",", sets) + FormatCondition(condition);
        }

        private static IEnumerable<ModelFieldMapped> GetDbFields(Type type)
        {
            return AttributeHelper.GetModelFieldMappingList(type).Where(c => !c.IsSubDataMapped && !c.IsRelateDataMapped && !c.IsIEnumerable);
        }

        private static IEnumerable<ModelFieldMapped> LimitFields(IEnumerable<ModelFieldMapped> fields, IEnumerable<string> limitFields)
        {
            if (limitFields == null) return fields;
            return fields.Where(c => limitFields.Any(l => l.Equals(c.FieldName, StringComparison.OrdinalIgnoreCase) || l.Equals(c.PropertyName, StringComparison.OrdinalIgnoreCase)));
        }
    }
}
