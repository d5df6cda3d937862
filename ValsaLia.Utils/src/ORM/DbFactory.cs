/*
 * Maps a database type to an IDbInstance. Only MsSql gives an instance, built from the provider
 * name and connection string; every other type yields null.
 */
namespace ValsaLia.Utils.ORM
{
    internal class DbFactory
    {

        /// <summary>
        /// 工厂方法（创建IDbHelper的实例）
        /// </summary>
        public static IDbInstance CreateDbInstance(DataBaseType dataBaseType, string providerName = null, string connectionString = null)
        {
            switch (dataBaseType)
            {
                case DataBaseType.MsSql: return new DbSqlServer(providerName, connectionString);
                default: return null;
            }
        }
    }
}
