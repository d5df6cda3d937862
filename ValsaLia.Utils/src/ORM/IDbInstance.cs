using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using Dapper;

namespace ValsaLia.Utils.ORM
{
    /// <summary>
    /// 数据库实例（DbSqlServer 实现）
    /// </summary>
    internal interface IDbInstance : IDisposable
    {
        DataBaseInfo CurrentDataBaseInfo { get; }
        IDbTransaction DbTransaction { get; }
        DbConnection Conn { get; }
        IDbTransaction TransactionBegin();
        void TransactionCommit();
        void TransactionRollback();
        int Execute(string sql, DynamicParameters dynamicParameters);
        IDataReader GetReader(string sql, DynamicParameters dynamicParameters);
        DataTable GetDataTable(string sql, DynamicParameters dynamicParameters);
        object GetField(string sql, DynamicParameters dynamicParameters);
        DataTable GetSchemaTable(string table);
        List<string> GetTables();
        bool TableIsExists(string table);
        bool ColumnIsExists(string table, string columeName);
        void CreateTable(string name, IEnumerable<TableColumnInfo> tableColumnInfoList);
        void CreateColumn(string tableName, TableColumnInfo tableColumnInfo);
        void DropTable(string name);
        void DropColumn(string tableName, string name);
        void RenameTable(string name, string targetName);
        void RenameColumn(string tableName, string name, string targetName);
        void AlterColumn(string tableName, TableColumnInfo tableColumnInfo);
        void AlterColumnDefaultValue(string tableName, TableColumnInfo tableColumnInfo);
        void RemoveColumnDefaultValue(string table, string field);
    }
}
