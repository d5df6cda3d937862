using System;
using ValsaLia.Utils.ORM;

namespace ValsaLia.Tests
{
    // A context on the SQL Server replacement that test.sh starts (VALSALIA_TEST_SQL holds its host,port).
    public static class TestDb
    {
        public static string ConnectionString(string catalog)
        {
            var server = Environment.GetEnvironmentVariable("VALSALIA_TEST_SQL") ?? "127.0.0.1,14331";
            return "Data Source=" + server + ";Initial Catalog=" + catalog + ";User ID=sa;Password=test;MultipleActiveResultSets=True";
        }

        public static DataBaseContext Context(string catalog = "orm_tests")
        {
            return new DataBaseContext("System.Data.SqlClient", ConnectionString(catalog));
        }
    }
}
