/*
 * Runs a three-step password recovery tied to the caller's session. FindUser looks up a member and
 * stores a FindAccountTask in a static list shared by every instance and request. Validate checks
 * an SMS or email code against that task and moves it to the ModifyPasswords stage, and
 * ModifyPassword writes the new password and drops the task. Each step fetches the session's task
 * through GetCurrentTask, which discards the task when its stage differs from the one the step
 * expects, so the steps must run in that order. Every list access takes _FindAccountTaskLock, and
 * tasks older than five minutes are purged whenever a new one is added.
 */
using ValsaLia.Common;
using ValsaLia.Utils;
using ValsaLia.Utils.ORM;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Web;

namespace ValsaLia.BLL
{
    /// <summary>
    /// 浅清找回密码
    /// </summary>
    public class FindPasswordBLL : LoginBaseBLL
    {
        /// <summary>
        /// Holds at most one pending recovery task per session id, because AddFindUserTask removes
        /// the session's earlier tasks before adding. It is static, so it outlives each instance
        /// and is shared across concurrent requests.
        /// </summary>
        private static List<FindAccountTask> _FindAccountTaskList;
        /// <summary>
        /// Guards every Add, RemoveAll and Find on _FindAccountTaskList. The task objects
        /// themselves are changed outside this lock (see Validate).
        /// </summary>
        private static readonly object _FindAccountTaskLock = new object();
        static FindPasswordBLL()
        {
            _FindAccountTaskList = new List<FindAccountTask>();
        }
        /// <summary>
        /// 浅清找回密码
        /// </summary>
        public FindPasswordBLL(DataBaseContext dbContext)
        {
            this._DbContext = dbContext;
        }

        #region 通过账户查找用户
        /// <summary>
        /// 通过账户查找用户
        /// </summary>
        public TipsInfo FindUser(string accout)
        {
            TipsInfo tipsInfo = new TipsInfo();
            FindAccountTask findPasswordUser = null;
            // The account text is tried as a mobile first, then as an email, and otherwise as a
            // username. Each lookup returns null when no member row matches.
            if (StringHelper.IsMobile(accout))
            {
                findPasswordUser = FindByMobile(accout);
            }
            else if (StringHelper.IsEmail(accout))
            {
                findPasswordUser = FindByEmail(accout);
            }
            else
            {
                findPasswordUser = FindByUserName(accout);
            }
            // When the lookup fails, no task is stored, so a later Validate call for this session
            // finds no task and fails.
            if (findPasswordUser == null)
            {
                tipsInfo.State = 0;
                tipsInfo.Msg = "对不起，账号不存在！";
                return tipsInfo;
            }
            //加入到验证任务
            AddFindUserTask(findPasswordUser);
            //隐藏邮箱，手机号
            string email = findPasswordUser.Email;
            string mobile = findPasswordUser.Mobile;
            if (!string.IsNullOrEmpty(email))
            {
                int index = findPasswordUser.Email.IndexOf("@");
                email = findPasswordUser.Email.Substring(0, 2) + "******" + findPasswordUser.Email.Substring(index - 1);
            }
            if (!string.IsNullOrEmpty(mobile))
            {
                // Keeps the first three and last two digits. For example, "12345678901" becomes
                // "123******01".
                mobile = findPasswordUser.Mobile.Substring(0, 3) + "******" + findPasswordUser.Mobile.Substring(findPasswordUser.Mobile.Length - 2);
            }
            // Only masked contact details go back to the caller. The full values stay in the
            // stored task for the later comparisons in ValidateSms and ValidateEmail.
            tipsInfo.Data = new
            {
                username = findPasswordUser.Username,
                uid = findPasswordUser.Uid,
                mobile = mobile,
                email = email
            };
            return tipsInfo;
        }
        #endregion

        #region 验证
        /// <summary>
        /// 验证
        /// </summary>
        public TipsInfo Validate(NameValueCollection form, string browser)
        {
            TipsInfo tipsInfo = new TipsInfo();
            string account = null;
            //获取表单数据
            string mobile = form["mobile"];
            string smsCode = form["smsCode"];
            string email = form["Email"];
            string emailCode = form["EmailCode"];
            // The SMS path is taken only when the mobile field is a valid mobile and an SMS code
            // is present. Otherwise the email fields are used, even if they are empty.
            bool isMobileValdate = false;
            //账户是否锁定
            MemberLockBLL memberLockBLL = new MemberLockBLL(_DbContext);
            //账户登录
            if (StringHelper.IsMobile(mobile) && !string.IsNullOrEmpty(smsCode))
            {
                isMobileValdate = true;
                account = mobile;
            }
            else
            {
                account = email;
            }
            // The lock check uses the same account string that error counts are recorded against
            // below, so failed codes for a mobile or an email count toward locking that
            // identifier.
            tipsInfo = CheckLockState(memberLockBLL, account);
            if (tipsInfo.State == 0)
            {
                return tipsInfo;
            }
            //获取当前任务
            FindAccountTask findPasswordUser = GetCurrentTask(FindPasswordActEnum.FindAccount);
            // findPasswordUser is null if FindUser was not called for this session, if the task
            // expired, or if the task is already past the FindAccount stage. In each case both
            // validators return State 0 without a Description.
            if (isMobileValdate)
            {
                tipsInfo = ValidateSms(findPasswordUser, mobile, smsCode);
            }
            else
            {
                tipsInfo = ValidateEmail(findPasswordUser, email, emailCode);
            }
            // Only a rejected code sets Description to "error", so only that case counts toward
            // the lock. A mismatched mobile or email, or a missing task, does not. On success the
            // task object in the shared list is moved to ModifyPasswords, which is what
            // ModifyPassword's GetCurrentTask call then requires.
            if (tipsInfo.State == 0)
            {
                if (tipsInfo.Description == "error")
                {
                    memberLockBLL.RecordErrorTimes(account, FromEnum.PC, browser);
                }
            }
            else
            {
                //更新任务状态
                findPasswordUser.Act = FindPasswordActEnum.ModifyPasswords;
            }
            if (tipsInfo.State == 1)
            {
                // State 1 can be reached only after a validator found a non-null task, so
                // findPasswordUser is set here.
                tipsInfo.Data = new { username = findPasswordUser.Username, uid = findPasswordUser.Uid };
            }
            return tipsInfo;
        }
        /// <summary>
        /// 检查是否被锁定
        /// </summary>
        private TipsInfo CheckLockState(MemberLockBLL memberLockBLL, string account)
        {
            TipsInfo tipsInfo = new TipsInfo();
            // The lock is looked up for the PC source only, the same source that Validate records
            // errors under.
            bool hasLock = memberLockBLL.HasLock(account, FromEnum.PC);
            if (hasLock)
            {
                tipsInfo.State = 0;
                tipsInfo.Msg = "出于安全原因，您的账号已被锁定，请稍后再试！";
                return tipsInfo;
            }
            return tipsInfo;
        }
        #endregion

        #region 修改密码
        /// <summary>
        /// 修改密码
        /// </summary>
        public TipsInfo ModifyPassword(NameValueCollection form)
        {
            TipsInfo tipsInfo = new TipsInfo();
            // The task is returned only if Validate already moved it to ModifyPasswords. A task at
            // any other stage is removed by GetCurrentTask, which forces the flow to restart from
            // FindUser.
            var findAccountTask = GetCurrentTask(FindPasswordActEnum.ModifyPasswords);
            if (findAccountTask == null)
            {
                tipsInfo.State = 0;
                tipsInfo.Msg = "对不起，账号验证失败！";
                return tipsInfo;
            }
            int uid = findAccountTask.Uid;
            string password = form["password"];
            //密码过于简单
            bool isSecurityPassword = CommonHelper.PasswordIsSecurity(password, null);
            // CommonHelper.PasswordIsSecurity decides whether the password is strong enough. On a
            // weak password the task is kept, so the user can try again within the expiry window.
            if (!isSecurityPassword)
            {
                tipsInfo.State = 0;
                tipsInfo.Msg = "对不起，密码强度不满足密码安全的要求！";
                return tipsInfo;
            }
            // The task is removed only after the update call returns. If ModifyPassword throws,
            // the task stays at the ModifyPasswords stage.
            MemberBLL memberBLL = new MemberBLL(_DbContext);
            //更新密码
            memberBLL.ModifyPassword(password, uid);
            //移除任务
            Remove();
            tipsInfo.Data = new { username = findAccountTask.Username, uid = findAccountTask.Uid };
            return tipsInfo;
        }
        #endregion

        #region 验证邮箱
        /// <summary>
        /// 验证邮箱
        /// </summary>
        private TipsInfo ValidateEmail(FindAccountTask findAccountTask, string email, string emailCode)
        {
            TipsInfo tipsInfo = new TipsInfo();
            if (findAccountTask == null)
            {
                tipsInfo.State = 0;
                tipsInfo.Msg = "对不起，账号验证失败！";
                return tipsInfo;
            }
            // The submitted email must match the one stored on the task, ignoring case. This ties
            // the code to the account found in FindUser rather than to any address.
            if (email == null || !email.Equals(findAccountTask.Email, StringComparison.OrdinalIgnoreCase))
            {
                tipsInfo.State = 0;
                tipsInfo.Msg = "对不起，邮箱填写错误！";
                return tipsInfo;
            }
            EmailCodeBLL emailCodeBLL = new EmailCodeBLL();
            tipsInfo = emailCodeBLL.Validate(email, emailCode);
            // After a successful check the stored code is removed, so the same email code cannot
            // be used twice.
            if (tipsInfo.State == 1)
            {
                emailCodeBLL.Remove(email);
            }
            else
            {
                tipsInfo.Description = "error";
            }
            return tipsInfo;
        }
        #endregion

        #region 验证短信
        /// <summary>
        /// 验证短信
        /// </summary>
        private TipsInfo ValidateSms(FindAccountTask findAccountTask, string mobile, string smsCode)
        {
            TipsInfo tipsInfo = new TipsInfo();
            if (findAccountTask == null)
            {
                tipsInfo.State = 0;
                tipsInfo.Msg = "对不起，账号验证失败！";
                return tipsInfo;
            }
            // Validate only takes this path when the mobile passed StringHelper.IsMobile, so
            // mobile is not null here. The comparison is with the mobile stored on the task.
            if (!mobile.Equals(findAccountTask.Mobile, StringComparison.OrdinalIgnoreCase))
            {
                tipsInfo.State = 0;
                tipsInfo.Msg = "对不起，手机填写错误！";
                return tipsInfo;
            }
            SmsCodeBLL smsCodeBLL = new SmsCodeBLL();
            tipsInfo = smsCodeBLL.Validate(mobile, smsCode);
            // After a successful check the SMS code is removed, so it cannot be used again. A
            // failed check is marked "error" so that Validate records it against the lock.
            if (tipsInfo.State == 1)
            {
                smsCodeBLL.Remove(mobile);
            }
            else
            {
                tipsInfo.Description = "error";
            }
            return tipsInfo;
        }
        #endregion

        #region 通过用户名查找账户
        /// <summary>
        /// 通过用户名查找账户
        /// </summary>
        private FindAccountTask FindByUserName(string userName)
        {
            // Text that is not a valid username is not queried, and null is returned.
            if (StringHelper.IsUserName(userName))
            {
                this._DbContext.SetDbParamter("userName", userName);
                var memberData = this._DbContext.QueryFirst(
                    "pa_member",
                    "id,username,email,mobile",
                    "username=@userName");
                return SetFindAccountTaskInfo(memberData);
            }
            return null;
        }
        #endregion

        #region 通过Email查找账户
        /// <summary>
        /// 通过Email查找账户
        /// </summary>
        private FindAccountTask FindByEmail(string email)
        {
            if (StringHelper.IsEmail(email))
            {
                this._DbContext.SetDbParamter("email", email);
                // Only rows whose emailState equals 1 can match, so an address with any other
                // state cannot be used for recovery.
                this._DbContext.AddDbParamter("emailState", 1);
                var memberData = this._DbContext.QueryFirst(
                    "pa_member",
                    "id,username,email,mobile",
                    "email=@email and emailState=@emailState");
                return SetFindAccountTaskInfo(memberData);
            }
            return null;
        }
        #endregion

        #region 通过手机查找账户
        /// <summary>
        /// 通过手机查找账户
        /// </summary>
        private FindAccountTask FindByMobile(string mobile)
        {
            if (StringHelper.IsMobile(mobile))
            {
                this._DbContext.SetDbParamter("mobile", mobile);
                // As with email, only members whose mobileState is 1 are found by mobile.
                this._DbContext.AddDbParamter("mobileState", 1);
                var memberData = this._DbContext.QueryFirst(
                    "pa_member",
                    "id,username,email,mobile",
                    "mobile=@mobile and mobileState=@mobileState");
                return SetFindAccountTaskInfo(memberData);
            }
            return null;
        }
        #endregion

        #region 设置 FindPasswordUser
        /// <summary>
        /// 设置 FindPasswordUser
        /// </summary>
        private FindAccountTask SetFindAccountTaskInfo(dynamic memberData)
        {
            // Copies the queried columns into a new task. The task's session id and stage are set
            // later, in AddFindUserTask.
            if (memberData != null)
            {
                FindAccountTask findPasswordUser = new FindAccountTask();
                findPasswordUser.Uid = memberData.Id;
                findPasswordUser.Username = memberData.Username;
                findPasswordUser.Mobile = memberData.Mobile;
                findPasswordUser.Email = memberData.Email;
                return findPasswordUser;
            }
            return null;
        }
        #endregion

        #region 添加找回用户任务
        /// <summary>
        /// 添加找回用户任务
        /// </summary>
        private void AddFindUserTask(FindAccountTask findPasswordUser)
        {
            //获取SessionId
            var sessionId = StringHelper.SessionId();
            // Without a session id, no task is stored, and the later steps find nothing.
            if (string.IsNullOrEmpty(sessionId))
            {
                return;
            }
            //移除任务
            Remove();
            //清除过期的数据
            ClearExpired();
            // Stamps the task with the current session and the first stage, which Validate will
            // ask for.
            findPasswordUser.SessionId = sessionId;
            findPasswordUser.Act = FindPasswordActEnum.FindAccount;
            lock (_FindAccountTaskLock) { _FindAccountTaskList.Add(findPasswordUser); }
        }
        #endregion

        #region 移除当前任务
        /// <summary>
        /// 移除当前任务
        /// </summary>
        private static void Remove()
        {
            var sessionId = StringHelper.SessionId();
            if (string.IsNullOrEmpty(sessionId))
            {
                return;
            }
            // Removes every task with this session id, using an exact, case-sensitive match.
            lock (_FindAccountTaskLock) { _FindAccountTaskList.RemoveAll(c => c.SessionId.Equals(sessionId)); }
        }
        #endregion

        #region 查找当前任务
        /// <summary>
        /// 查找当前任务
        /// </summary>
        public static FindAccountTask GetCurrentTask(FindPasswordActEnum findPasswordActEnum)
        {
            //获取SessionId
            var sessionId = StringHelper.SessionId();
            if (string.IsNullOrEmpty(sessionId))
            {
                return null;
            }
            //查找任务
            FindAccountTask findPasswordUser;
            // Takes the first task whose session id matches this one, ignoring case.
            lock (_FindAccountTaskLock) { findPasswordUser = _FindAccountTaskList.Find(c => c.SessionId.Equals(sessionId, StringComparison.OrdinalIgnoreCase)); }
            if (findPasswordUser == null)
            {
                return null;
            }
            //判定当前请求是否超出正常的流程
            if (findPasswordUser.Act != findPasswordActEnum)
            {
                // A task found at the wrong stage is not just skipped but removed, so an
                // out-of-order request cancels the whole recovery for this session.
                Remove();
                return null;
            }
            return findPasswordUser;
        }
        #endregion

        #region 清除过期的数据
        /// <summary>
        /// 清除过期的数据，5分钟
        /// </summary>
        private static void ClearExpired()
        {
            // Round-tripping through a formatted string truncates the current time to whole
            // seconds.
            var end = Convert.ToDateTime(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            Predicate<FindAccountTask> match = (c) =>
            {
                // A task expires once more than five minutes have passed since its CreateTime. For
                // example, a task created 5 min 30 s ago gives 5.5 and is removed, while one at
                // exactly 5.0 is kept.
                return (end - c.CreateTime).TotalMinutes > 5;
            };
            // Expired tasks are purged only from AddFindUserTask, so a stale task can still be
            // read by GetCurrentTask until some session adds a new one.
            lock (_FindAccountTaskLock) { _FindAccountTaskList.RemoveAll(match); }
        }
        #endregion
    }
}
