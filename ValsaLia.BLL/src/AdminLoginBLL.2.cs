/*
 * Handles back-office login: it reads the account, password and confirmation code from the request
 * data and Base64-decodes the credentials when configured to. It then checks the client IP against
 * a whitelist and the code against the configured one, validates the account through the base
 * class and requires a matching administrator record. On success it fills a CurrentUser, records
 * the login and creates a user token. Each step reports through _TipsInfo, where State 0 means
 * failure and stops the flow. A separate static map records trusted IPs with timestamps and is
 * pruned of entries older than 24 hours whenever one is added.
 */
namespace ValsaLia.BLL
{
    using ValsaLia.Common;
    using ValsaLia.Utils;
    using ValsaLia.Utils.ORM;
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Specialized;
    using System.Linq;
    using System.Text.RegularExpressions;

    /// <summary>
    /// 后台登录类
    /// </summary>
    public class AdminLoginBLL : LoginBaseBLL
    {
        /// <summary>
        /// 缓存登录成功的Ip
        /// </summary>
        private static ConcurrentDictionary<string, DateTime> CredibleIpList = new ConcurrentDictionary<string, DateTime>();

        /// <summary>
        /// 构造函数
        /// </summary>
        public AdminLoginBLL(DataBaseContext dbContext)
        {
            // Login overwrites this with the request's own context, so this value only serves
            // calls made before Login.
            _DbContext = dbContext;
        }

        /// <summary>
        /// 用户登录
        /// </summary>
        public TipsInfo Login(MvcControllerContext context)
        {
            // Later helpers (CheckIP, ValidateAccount, AdministratorBLL) read these fields, so
            // they must be set from the request context first.
            _DbContext = context.DbContext;
            NameValueCollection repDate = context.Data;
            _TipsInfo = context.TipsInfo;

            SystemConfig config = ConfigModelBase<SystemConfig>.Get();

            string confirmCode = config.AdminAuthenticationCode;//工程师确认码
            string adminIp = config.AdminIPLimit;//Ip白名单


            string account = StringHelper.Format<string>(repDate["account"], "");//获取用户输入的账号
            string password = StringHelper.Format<string>(repDate["password"], "");//获取用户输入的密码

            // This is a substring test, so any configured value containing "admin" turns decoding
            // on.
            if (config.LoginBase64Encrypt.Contains("admin"))
            {
                account = StringHelper.Base64Decode(account);
                password = StringHelper.Base64Decode(password);
            }

            string clientCode = StringHelper.Format<string>(repDate["code"], "");//获取用户确认码
            string clientIp = CommonHelper.ClientIP();

            CheckIP(clientIp, adminIp);   //验证IP
            // CheckIP writes to _TipsInfo only when it rejects the IP, so its result is read from
            // State here.
            if (_TipsInfo.State == 0) return _TipsInfo;
            // A blank configured code disables this check; only the client's code is trimmed, and
            // the comparison is case-sensitive.
            if (!String.IsNullOrWhiteSpace(confirmCode) && confirmCode != clientCode.Trim())
            {
                _TipsInfo.Msg = "对不起，确认码输入错误!";
                _TipsInfo.State = 0;
                return _TipsInfo;
            }


            CurrentUser user = new CurrentUser();
            int logins = 0;
            dynamic userData = null;
            // ValidateAccount fills userData through ref, and its TipsInfo replaces the current
            // one, so a failure is returned as-is.
            _TipsInfo = ValidateAccount(account, password, ref userData);   //验证账号
            if (_TipsInfo.State == 0)
            {
                return _TipsInfo;
            }

            // Logins is read before UpdateLoginInfo so the stored count is the value from before
            // this login.
            logins = (int)userData.Logins;
            user.UserName = account;
            user.Uid = (int)userData.Id;
            user.MemberGroupId = (int)userData.MemberGroupId;
            user.DepartmentId = (int)userData.DepartmentId;
            user.Email = (string)userData.Email;
            user.Mobile = (string)userData.Mobile;
            user.NickName = (string)userData.NickName;
            user.Avatar = (string)userData.Avatar;

            AdministratorBLL administratorBLL = new AdministratorBLL(_DbContext);
            dynamic administrator = administratorBLL.GetDataByUid(user.Uid);

            if (administrator != null)
            {
                user.IsAdministrator = true;//是管理员账户
                user.RoleIds = (string)administrator.RoleIds;
                // Only a stored value of exactly 1 marks a super administrator.
                user.IsSuperAdmin = (bool)(administrator.IsSuperAdmin == 1); //是超级管理员账户
                // A null RoleIds becomes an empty string, so later callers get a string rather
                // than null.
                if (user.RoleIds == null) user.RoleIds = "";
            }
            else
            {
                _TipsInfo.Msg = "对不起，当前账户不是管理员账户！";
                _TipsInfo.State = 0;
                return _TipsInfo;
            }

            _TipsInfo.Msg = "登录成功！";
            _TipsInfo.State = 1;
            _TipsInfo.Data = user;

            // This runs only after the administrator check passes, so rejected non-admin accounts
            // leave no login record.
            UpdateLoginInfo(user.Uid, user.UserName, logins);//更新登录信息

            BuildAdminState(user);//后台状态
            return _TipsInfo;
        }


        /// <summary>
        /// 当前后台登录状态
        /// </summary>
        private void BuildAdminState(CurrentUser user)
        {
            LoginingUserBLL loginingUserBLL = new LoginingUserBLL(_DbContext);
            loginingUserBLL.CreateUserToken(user);
        }

        /// <summary>
        /// 增加受信任的Ip
        /// </summary>
        public void AddCredibleIp()
        {
            string ip = StringHelper.GetClientIP();
            if (string.IsNullOrEmpty(ip))
            {
                return;
            }
            if (!string.IsNullOrEmpty(ip) && !string.Equals("unknown", ip, StringComparison.OrdinalIgnoreCase))
            {
                // The keys are copied into an array so that entries can be removed without
                // iterating the live key collection.
                string[] keys = new string[CredibleIpList.Keys.Count];
                int j = 0;
                DateTime value;
                foreach (var item in CredibleIpList.Keys)
                {
                    keys[j] = item;
                    j = j + 1;
                }

                // 保存当前缓存里还在有效期内的Ip信息
                for (int i = keys.Count() - 1; i >= 0; i--)
                {
                    string key = keys[i];
                    // Another caller may already have removed the key, so it is checked again
                    // before reading.
                    if (CredibleIpList.ContainsKey(key))
                    {
                        DateTime logtime = CredibleIpList[key];
                        // Formatting and re-parsing Now drops fractions of a second. Example: an
                        // entry stored at 10:00:00 yesterday, checked at 10:00:01 today, gives
                        // just over 24 hours and is removed.
                        TimeSpan timeSpan = (Convert.ToDateTime(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"))) - logtime;

                        if (timeSpan.TotalHours > 24)
                        {
                            CredibleIpList.TryRemove(key, out value);
                        }
                    }
                }

                // Removing and re-adding the IP refreshes its timestamp to the current time.
                if (CredibleIpList.ContainsKey(ip))
                {
                    CredibleIpList.TryRemove(ip, out value);
                }
                CredibleIpList.TryAdd(ip, (Convert.ToDateTime(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"))));
            }
        }

        /// <summary>
        /// 是否受信任的Ip
        /// </summary>
        public bool IsCredibleIp()
        {
            string ip = StringHelper.GetClientIP();
            // Expiry is not checked here, so an old entry still counts until AddCredibleIp prunes
            // it.
            return CredibleIpList.ContainsKey(ip);
        }

        /// <summary>
        /// 验证IP
        /// </summary>
        void CheckIP(string ip, string allowIP)
        {
            if (allowIP != "")
            {
                Boolean flag = false;
                String[] ips = allowIP.Split('|');
                for (int i = 0; i < ips.Length; i++)
                {
                    if (ips[i] != "" && (new Regex("^(?:" + ips[i] + ")$")).IsMatch(ip))
                    {
                        flag = true;
                        break;
                    }
                }
                if (!flag)
                {
                    _TipsInfo.Msg = "对不起，您的Ip地址被禁止访问！";
                    _TipsInfo.State = 0;
                }
            }
        }
    }
}
