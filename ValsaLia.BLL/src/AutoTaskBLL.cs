/*
 * Three maintenance jobs marked with AutoTaskAttribute purge old log rows, mark stale attachment
 * rows and clear temp folders, and delete expired login-user rows. Each job keeps its own static
 * timestamp of its last completed run and returns early while its interval (one day, twelve hours,
 * one day) has not passed, so callers may invoke them often. The timestamps live only in process
 * memory and start at DateTime.MinValue, so the first call in a process does the work. Each job
 * opens its own database context and disposes it on return.
 */
using ValsaLia.Utils;
using ValsaLia.Utils.ORM;
using System;
using ValsaLia.Common;

namespace ValsaLia.BLL
{
    /// <summary>
    /// 自动任务
    /// </summary>
    public class AutoTaskBLL
    {

        /// <summary>
        /// Left at DateTime.MinValue until a run completes, which makes the first interval check
        /// pass.
        /// </summary>
        static DateTime _LastUpdateAttachmentTime;
        static DateTime _LastAutoDelLogTime;
        static DateTime _LastAutoDelExpireUserTime;
        /// <summary>
        /// 删除过期日志
        /// </summary>
        [AutoTaskAttribute]
        public static void AutoDelLogExpire()
        {
            using var dbContext = DbHelper.DbContext();
            string table = "pa_web_log";
            // LogExpire is converted to a day count; 0 disables the purge, and that return comes
            // before the throttle check, so the timestamp is not touched.
            var logExpire = ValsaLia.Utils.ConfigModelBase<SystemConfig>.Get().LogExpire;
            int expireDay = StringHelper.Format<int>(logExpire);
            if (expireDay == 0) return;

            DateTime currentTime = DateTime.Now;
            //过期时间点
            DateTime expireTime = currentTime.AddDays(-expireDay);
            // Once per day: a run at 08:00 and a call at 20:00 give 0.5 days, so the call is
            // skipped.
            if ((currentTime - _LastAutoDelLogTime).TotalDays < 1)
            {
                return;
            }
            dbContext.SetDbParamter(new { expire_date = expireTime });
            try
            {
                // With LogExpire 30, rows whose thedate is more than 30 days before now are
                // deleted; only a nonzero count is logged.
                int result = DbDataBasicMethod.Delete(dbContext, table, "thedate<@expire_date");
                if (result > 0)
                {
                    LogHelper.SaveLog(WebLogTypeEnum.Admin, "删除"+ expireDay + "天前的日志，删除数：" + result,null);
                }
            }
            catch(Exception ex)
            {
                LogHelper.SaveLog(WebLogTypeEnum.Admin, "删除" + expireDay + "天前的日志出错，错误" + ex.Message, null);
            }
            // Set after failures too, so a failed purge is not retried until a day later.
            _LastAutoDelLogTime = currentTime;           
        }

        /// <summary>
        /// 更新附件表状态，删除过期临时文件夹
        /// </summary>
        [AutoTaskAttribute]
        public static void AutoUpdateAttachmentState()
        {
            int MaxHour = 12; //12小时 
            using var dbContext = DbHelper.DbContext();
            string table = "pa_attachment_table";
            DateTime currentTime = DateTime.Now;
            //过期时间点
            DateTime expireTime = currentTime.AddHours(-MaxHour);
            // Twelve-hour throttle; the same MaxHour also sets the row cutoff and the temp-folder
            // age.
            if ((currentTime - _LastUpdateAttachmentTime).TotalHours < MaxHour)
            {
                return;
            }
            // Each row of pa_attachment_table names another table that holds attachment rows.
            var attachmentTables = QueryToDynamic.CacheQuery(dbContext, table);
            foreach (var tableEntity in attachmentTables)
            {
                string sourceTable = tableEntity.Name;
                dbContext.SetDbParamter(new { expire_date = expireTime });
                // Rows still at state 0 and older than twelve hours get state -1; rows in other
                // states are left alone.
                int result = DbDataBasicMethod.Update(dbContext, sourceTable, "state",-1, "state=0 and thedate<@expire_date");
                if (result > 0)
                {
                    LogHelper.SaveLog(WebLogTypeEnum.Admin, $"整理{sourceTable}附件表的冗余数据，更新数：{result}",null);
                }
            }
            // No try/catch here, so an exception in the loop or in this call skips the timestamp
            // update and the next call runs again.
            FileManagerBLL.ClearTemp(MaxHour);
            _LastUpdateAttachmentTime = currentTime;
        }

		/// <summary>
		/// Returns a message instead of logging it; null when skipped by the throttle or when
		/// nothing was deleted.
		/// </summary>
		[AutoTaskAttribute]
        public static string AutoDelExpireUser()
        {
            int MaxDay = 1; //1天
            using var dbContext = DbHelper.DbContext();
            string table = "pa_logining_user";
            DateTime currentTime = DateTime.Now;
            //过期时间点
            DateTime expireTime = currentTime.AddDays(-MaxDay);
            TimeSpan ts = currentTime - _LastAutoDelExpireUserTime;
			if (ts.TotalDays < MaxDay)
            {
                return null;
            }
            string str = null;
            dbContext.SetDbParamter(new { expireDate = expireTime });
            try
            {
                int result = DbDataBasicMethod.Delete(dbContext, table, "expireDate<@expireDate");
                if (result > 0)
                {
                    str = "删除过期的登录用户数据，删除数：" + result;
                }
            }
            catch (Exception ex)
            {
                str = "删除过期的登录用户数据出错，错误" + ex.Message;
            }
            // Set after errors too, so a failed delete waits a full day before the next attempt.
            _LastAutoDelExpireUserTime = currentTime;
			return str;
        }
    }
}
