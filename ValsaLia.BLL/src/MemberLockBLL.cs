/*
 * Tracks failed logins per account and locks the account once enough failures pile up within a
 * day. RecordErrorTimes writes one row to pa_member_login_error_log per failure. When the last 24
 * hours hold at least the configured number of rows, it adds a row to pa_member_lock with an
 * expiry time. HasLock reports a lock while any lock row for the account has not expired.
 * RemoveLockLog clears both tables for one account, and AutoDelExpire purges error rows older than
 * a day.
 */
using System;
using System.Linq;
using ValsaLia.Common;
using ValsaLia.Utils;
using ValsaLia.Utils.ORM;

namespace ValsaLia.BLL
{
    /// <summary>
    /// 会员锁定业务逻辑类
    /// </summary>
    public class MemberLockBLL
    {
        string _Table;
        /// <summary>
        /// The three protection settings are read once, when the instance is built, so a later
        /// config change is only seen by instances created afterwards.
        /// </summary>
        string _LoginProtect;
        int _LoginLockTimes;
        double _LoginLockMinutes;
        DataBaseContext _DbContext;
        /// <summary>
        /// 会员锁定业务逻辑类 构造函数
        /// </summary>
        /// <param name="dbContext">数据库操作上下文</param>
        public MemberLockBLL(DataBaseContext dbContext = null)
        {
            _Table = "pa_member_lock";
            _DbContext = dbContext ?? DbHelper.DbContext();
            _LoginProtect = ConfigModelBase<SystemConfig>.Get().LoginProtect;
            _LoginLockTimes = ConfigModelBase<SystemConfig>.Get().LoginLockErrorTimes;
            _LoginLockMinutes = ConfigModelBase<SystemConfig>.Get().LoginLockMinutes;
        }
        /// <summary>
        /// 判断用户是否被锁定，如果账号被锁定返回true
        /// </summary>
        /// <param name="account">用户名或邮箱或手机号</param>
        /// <param name="from">登录来源，用户后台登录还是前台会员登录</param>
        /// <returns></returns>
        public bool HasLock(string account, FromEnum from)
        {
            // An empty setting, or a limit or duration of zero or less, turns the check off.
            if (string.IsNullOrEmpty(_LoginProtect))
            {
                //未启用登录保护
                return false;
            }
            if (_LoginLockTimes <= 0)
            {
                //未启用登录保护
                return false;
            }
            if (_LoginLockMinutes <= 0)
            {
                //未启用登录保护
                return false;
            }
            // A member login is not checked when the setting is "member", and an admin login is
            // not checked when it is "admin"; any other non-empty value checks both sources.
            if (from == FromEnum.member && _LoginProtect == "member")
            {
                return false;
            }
            else if (from == FromEnum.admin && _LoginProtect == "admin")
            {
                return false;
            }
            // The lock holds while expireDate is later than now. The current time is passed as
            // text in this format.
            var now = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            _DbContext.SetDbParamter(new { username = account, expireDate = now });
            // Any unexpired row counts as a lock. Only the id column is fetched, because only its
            // presence matters.
            dynamic log = QueryToDynamic.QueryFirst(_DbContext, _Table, "id", "[username]=@username and expireDate>@expireDate");
            if (log != null)
            {
                //账号被锁定
                return true;
            }
            return false;
        }
        /// <summary>
        /// 删除账号锁定的日志
        /// </summary>
        /// <param name="account">要删除的用户名</param>
        public void RemoveLockLog(string account)
        {
            if (string.IsNullOrEmpty(account))
            {
                return;
            }
            // Both the lock rows and the error rows are deleted, so after an unlock the next
            // failure starts the count again from one.
            _DbContext.SetDbParamter(new { username = account });
            DbDataBasicMethod.Delete(_DbContext, _Table, "username=@username");
            _DbContext.SetDbParamter(new { username = account });
            DbDataBasicMethod.Delete(_DbContext, "pa_member_login_error_log", "username=@username");
        }
        /// <summary>
        /// 记录登录错误次数
        /// </summary>
        /// <param name="accuount">账户</param>
        /// <param name="from">登录来源，用户后台登录还是前台会员登录</param>
        /// <param name="brower">浏览器信息</param>
        public void RecordErrorTimes(string accuount, FromEnum from, string brower)
        {
            if (string.IsNullOrEmpty(_LoginProtect))
            {
                //未启用登录保护
                return;
            }
            if (_LoginLockTimes <= 0)
            {
                //未启用登录保护
                return;
            }
            if (_LoginLockMinutes <= 0)
            {
                //未启用登录保护
                return;
            }
            if (from == FromEnum.member && _LoginProtect == "member")
            {
                return;
            }
            else if (from == FromEnum.admin && _LoginProtect == "admin")
            {
                return;
            }
            // The account is checked only after the settings gate, so with protection off even an
            // empty account returns quietly.
            if (string.IsNullOrEmpty(accuount))
            {
                return;
            }
            DateTime now = DateTime.Now;
            // Only failures from the last 24 hours count toward a lock.
            DateTime prevDt = now.AddDays(-1);
            #region 登录错误日志
            var log = new DbKeyValueList();
            log.Add("username", accuount, 50);
            log.Add("ip", CommonHelper.ClientIP(), 50);
            log.Add("thedate", now);
            log.Add("brower", brower);
            // The row is inserted before counting, so the current failure is part of the total
            // below.
            DbDataBasicMethod.Insert(_DbContext, "pa_member_login_error_log", log, true);
            #endregion
            #region 判断是否需要锁定账号
            _DbContext.SetDbParamter("username", accuount);
            _DbContext.AddDbParamter("prevDt", prevDt);
            var errors = QueryToDynamic.Query(_DbContext, "pa_member_login_error_log", "id", "username=@username and [thedate]>@prevDt").ToList();
            // Example: with a limit of 5 and 30 minutes, the fifth failure inside 24 hours writes
            // a lock expiring 30 minutes after that failure, and HasLock returns true until then.
            if (errors.Count() >= _LoginLockTimes)
            {
                //需要锁定账号
                log = new DbKeyValueList();
                log.Add("username", accuount);
                log.Add("ip", CommonHelper.ClientIP());
                log.Add("thedate", now);
                // Each further failure while the count stays at or above the limit adds another
                // lock row, so the lock lasts until the latest expireDate.
                log.Add("expireDate", now.AddMinutes(_LoginLockMinutes));
                DbDataBasicMethod.Insert(_DbContext, _Table, log, true);
            }
            #endregion
        }
        /// <summary>
        /// 自动删除过期的登录错误日志（1天自动删除）
        /// </summary>
        [AutoTaskAttribute]
        public static void AutoDelExpire()
        {
            DataBaseContext context = DbHelper.DbContext();
            string tableName = "pa_member_login_error_log";
            // Rows older than a day fall outside the 24-hour window that RecordErrorTimes counts,
            // so removing them leaves lock decisions unchanged.
            DateTime expire_date = DateTime.Now.AddDays(-1); //1天前的登录错误日志
            context.SetDbParamter(new { expire_date = expire_date });
            try
            {
                int count = DbDataBasicMethod.Delete(context, tableName, "[thedate]<@expire_date");
                if (count > 0)
                {
                    LogHelper.SaveLog(WebLogTypeEnum.Msg, "删除1天前的登录错误日志,删除数：" + count);
                }
            }
            catch (Exception ex)
            {
                // A failed delete is logged as a message and not rethrown.
                LogHelper.SaveLog(WebLogTypeEnum.Msg, "删除登录错误日志，错误" + ex.Message);
            }

        }
    }
}
