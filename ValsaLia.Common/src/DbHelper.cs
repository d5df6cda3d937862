/*
 * Builds database contexts from the connection string entry named Default, read once when the
 * class is first used, together with the table-cache minutes from the system configuration.
 */
using ValsaLia.Utils;
using ValsaLia.Utils.ORM;
using System.Configuration;

namespace ValsaLia.Common
{
    public class DbHelper
    {
        static ConnectionStringSettings _ConnectionStringSettings;

        static DbHelper()
        {
            _ConnectionStringSettings = ConfigurationManager.ConnectionStrings["Default"];
        }
        public static DataBaseContext DbContext()
        {
            return new DataBaseContext(_ConnectionStringSettings.ProviderName, _ConnectionStringSettings.ConnectionString, ConfigModelBase<SystemConfig>.Get().TableCacheMinutes);
        }
    }
}
