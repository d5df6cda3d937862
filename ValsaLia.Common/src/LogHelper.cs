/*
 * Records web log entries on a background task, so callers return without waiting for the database
 * write.
 */
using ValsaLia.Utils;
using ValsaLia.Utils.ORM;
using System.Threading.Tasks;

namespace ValsaLia.Common
{
    public class LogHelper
    {
        /// <summary>
        /// 记录日志
        /// </summary>
        public static void SaveLog(System.Type source, WebLogTypeEnum webLogTypeEnum, string message, CurrentUser user, string url, string ip)
        {
            // The source type is not used; this overload only forwards to the one below.
            SaveLog(webLogTypeEnum, message, user, url, ip);
        }

        public static void SaveLog(WebLogTypeEnum WebLogTypeEnum, string message, CurrentUser user = null, string url = "", string ip = "")
        {
            // Each call creates its own database context inside the task. Exceptions thrown there
            // do not reach the caller.
            Task.Run(() =>
            {
                WebLogHelper.Add(DbHelper.DbContext(), WebLogTypeEnum, message, user, url, ip);
            });
        }
    }
}
