using System;
using System.Configuration;
using System.IO;
using System.Reflection;
using ValsaLia.Common;
using ValsaLia.Utils.ORM;
using Xunit;

namespace ValsaLia.Tests.Bll
{
    // DbHelper's connection and the project's table caches (MemoryCache, keyed by table name) are
    // process-wide, so the rule tests share one fresh catalog made by the installer's script and
    // run one class after another. The site's settings are copied to bin/Config by the csproj.
    [CollectionDefinition("bll")]
    public class BllCollection : ICollectionFixture<BllFixture>
    {
    }

    public class BllFixture
    {
        public string Catalog { get; } = "bll_" + Guid.NewGuid().ToString("N").Substring(0, 8);

        public BllFixture()
        {
            using (var db = TestDb.Context(Catalog))
            {
                db.RunSqlScript(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AppData", "Install.sql")));
            }
            // What Web.config's "Default" connection string gives the site.
            typeof(DbHelper).GetField("_ConnectionStringSettings", BindingFlags.NonPublic | BindingFlags.Static)
                .SetValue(null, new ConnectionStringSettings("Default", TestDb.ConnectionString(Catalog), "System.Data.SqlClient"));
        }
    }

    // Each test gets its own context on the shared catalog.
    public abstract class BllTest : IDisposable
    {
        protected readonly DataBaseContext Db;

        protected BllTest(BllFixture fixture)
        {
            Db = TestDb.Context(fixture.Catalog);
        }

        public void Dispose()
        {
            Db.Dispose();
        }

        protected static string Unique(string prefix)
        {
            return prefix + Guid.NewGuid().ToString("N").Substring(0, 8);
        }

        protected int Insert(string table, params object[] pairs)
        {
            var row = new DbKeyValueList();
            for (var i = 0; i < pairs.Length; i += 2) row.Add((string)pairs[i], pairs[i + 1]);
            return Db.Insert(table, row);
        }
    }
}
