namespace ValsaLia.Utils.ORM
{
    internal class DbFactory
    {

        /// <summary>
        /// 工厂方法（创建IDbHelper的实例）
        /// </summary>
        public static IDbInstance CreateDbInstance(DataBaseType dataBaseType)
        {
            switch (dataBaseType)
            {
                case DataBaseType.MsSql: return new DbSqlServer();
                default: return null;
            }
        }
    }
}
