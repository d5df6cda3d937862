/*
 * Purges old rows from the web log table. AutoDelExpire reads the retention days from system
 * config, deletes rows dated before that cutoff, and logs the count or the error. A static
 * timestamp limits it to one purge per retention window per process.
 */
namespace ValsaLia.BLL {
    using ValsaLia.Common;
    using ValsaLia.DAL;
    using ValsaLia.Utils;
    using ValsaLia.Utils.ORM;
    using System;

    public class WebLogBLL {
        /// <summary>
        /// Last run time; it starts at DateTime.MinValue, so the first call always proceeds.
        /// </summary>
        private static DateTime _LastTime;

        [AutoTask]
        public static void AutoDelExpire() {
            DataBaseContext context = DbHelper.DbContext();
            string tablename = "pa_web_log";
            int expire = StringHelper.Format<int>(ConfigModelBase<SystemConfig>.Get().LogExpire, "");
            // A retention of zero turns purging off.
            if (expire == 0) {
                return;
            }
            DateTime newTime = DateTime.Now;
            DateTime expireTime = newTime.AddDays((double)(expire * -1));
            // With 30 days, a run today sets _LastTime to today, and later calls skip until today
            // falls behind the 30-day cutoff.
            if (_LastTime.CompareTo(expireTime) > 0) {
                return;
            }
            context.SetDbParamter(new {
                expire_date = expireTime
            });
            try {
                int res = DbDataBasicMethod.Delete(context, tablename, "thedate<@expire_date");
                if (res > 0) {
                    LogHelper.SaveLog(WebLogTypeEnum.Task, "删除" + expire.ToString() + "天前的日志,删除数：" + res.ToString(), null, "", "");
                }
            } catch (Exception ex) {
                LogHelper.SaveLog(WebLogTypeEnum.Task, "删除" + expire.ToString() + "天前的日志出错，错误" + ex.Message, null, "", "");
            }
            // Set even after a failed delete, so the next attempt also waits a full window.
            _LastTime = newTime;
        }
    }
}
