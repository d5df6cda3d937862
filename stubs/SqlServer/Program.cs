using System;
using Microsoft.Data.Sqlite;
class P { static void Main() {
 using var c = new SqliteConnection("Data Source=:memory:"); c.Open();
 var cmd = c.CreateCommand(); cmd.CommandText = "create table t([id] integer primary key autoincrement, [Name] nvarchar(50) collate nocase, d decimal(12, 2) default (0), dt datetime DEFAULT (strftime('%Y-%m-%d %H:%M:%f','now','localtime')))"; cmd.ExecuteNonQuery();
 cmd.CommandText = "insert into t(Name) values('x'); select NAME, name as n, count(*), d, dt, id from t"; 
 using var r = cmd.ExecuteReader();
 for (int i=0;i<r.FieldCount;i++) Console.WriteLine(r.GetName(i)+" | "+r.GetDataTypeName(i));
 r.Read(); Console.WriteLine(r.GetValue(4));
 r.Close();
 cmd.CommandText="select * from pragma_table_info('t')"; using var r2=cmd.ExecuteReader(); while(r2.Read()) Console.WriteLine(r2.GetString(1)+" "+r2.GetString(2)+" "+(r2.IsDBNull(4)?"null":r2.GetString(4)));
 Console.WriteLine(SQLitePCL.raw.sqlite3_libversion().utf8_to_string());
}}
