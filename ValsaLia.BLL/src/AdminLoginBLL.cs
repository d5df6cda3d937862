/*
 * Handles administrator sign-in and keeps a process-wide cache of client IPs marked as credible.
 * Login reads the system config and the posted fields, checks the client IP against the allow
 * list, checks the confirmation code and then the account, runs the optional SMS second factor,
 * and finally requires an administrator record before recording the login and issuing a token.
 * Login and CheckIP share the inherited _TipsInfo field, so Login assigns it before calling
 * CheckIP. AddCredibleIp and IsCredibleIp share the static dictionary: the first refreshes the
 * entry for the current client and drops entries older than 24 hours, and the second only looks
 * one up.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

using System.Collections.Specialized;
using System.Collections.Concurrent;
using System.Linq;

using ValsaLia.Utils;
using ValsaLia.Utils.ORM;
using ValsaLia.Common;

namespace ValsaLia.BLL
{
    /// <summary>
    /// 功能描述：后台登录业务逻辑处理类
    /// </summary>
    public class AdminLoginBLL : LoginBaseBLL
    {
        /// <summary>
        /// 인증된 IP 캐시
        /// </summary>
        private static ConcurrentDictionary<string, DateTime> CredibleIpList;

        /// <summary>
        /// The static constructor runs once, so every instance and every request shares the same IP
        /// cache.
        /// </summary>
        static AdminLoginBLL()
        {
            CredibleIpList = new ConcurrentDictionary<string, DateTime>();
        }



        public AdminLoginBLL(DataBaseContext dbContext)
        {
            _DbContext = dbContext;
        }

        /// <summary>
        /// 관리자 로그인 처리
        /// </summary>
        public TipsInfo Login(MvcControllerContext context)
        {
            // Replaces the context given to the constructor with the request's own. _TipsInfo must
            // be set here because CheckIP writes its result into it.
            _DbContext = context.DbContext;
            NameValueCollection postData = context.Data;
            _TipsInfo = context.TipsInfo;

            SystemConfig sysConfigModel = ConfigModelBase<SystemConfig>.Get();

            string loginCode = sysConfigModel.AdminAuthenticationCode; //관리자 로그인 인증 코드
            string ipList = sysConfigModel.AdminIPLimit; //허용되는 로그인 IP

            string accountValue = StringHelper.Format<string>(postData["account"], "");
            string passwordValue = StringHelper.Format<string>(postData["password"], "");
            string mobileValue = StringHelper.Format<string>(postData["mobile"], "");

            // The check uses a substring match, so any setting that contains "admin" turns
            // decoding on. The confirmation code is never decoded.
            if (sysConfigModel.LoginBase64Encrypt.Contains("admin"))
            {
                accountValue = StringHelper.Base64Decode(accountValue);
                passwordValue = StringHelper.Base64Decode(passwordValue);
                mobileValue = StringHelper.Base64Decode(mobileValue);
            }

            string authCodeValue = StringHelper.Format<string>(postData["code"], "");

            string clientIP = CommonHelper.ClientIP();


            CheckIP(clientIP, ipList);
            // CheckIP only sets State to 0 when it rejects the IP. With an empty allow list, State
            // stays as the context supplied it.
            if (_TipsInfo.State == 0)
            {
                return _TipsInfo;
            }
            // The check is skipped when no code is configured. Only the submitted value is
            // trimmed, so spaces in the configured code must also be typed.
            if (!string.IsNullOrWhiteSpace(loginCode) && loginCode != authCodeValue.Trim())
            {
                _TipsInfo.Msg = "确认码输入错误!";
                _TipsInfo.State = 0;
                return _TipsInfo;
            }

            CurrentUser userModel = new CurrentUser();
            int userLogins = 0;

            dynamic vUser = null;

            // ValidateAccount replaces _TipsInfo and fills vUser through the ref argument. Because
            // vUser is dynamic, its members are resolved at run time.
            _TipsInfo = ValidateAccount(accountValue, passwordValue, ref vUser); //사용자 이름 및 비밀번호 확인
            if (_TipsInfo.State == 0) {
                return _TipsInfo;
            }

            // The SMS factor applies only when TwoFA is exactly "mobile". Each check returns
            // early, and the stored code is removed only after Validate succeeds.
            if (sysConfigModel.TwoFA != null && sysConfigModel.TwoFA.Equals("mobile"))
            {
                string boundMobile = vUser.Mobile;
                string smsCode = StringHelper.Format<string>(postData["smsCode"], "");
                if (string.IsNullOrEmpty(smsCode))
                {
                    _TipsInfo.State = 0;
                    _TipsInfo.Msg = "请填写短信验证码！";
                    return _TipsInfo;
                }
                SmsCodeBLL smsBLL = new SmsCodeBLL();
                // Despite the message text, this branch rejects a badly formed mobile number
                // rather than a wrong code.
                if (!StringHelper.IsMobile(mobileValue))
                {
                    _TipsInfo.State = 0;
                    _TipsInfo.Msg = "短信验证码填写错误！";
                    return _TipsInfo;
                }
                if (String.IsNullOrEmpty(boundMobile) || !boundMobile.Equals(mobileValue))
                {
                    _TipsInfo.State = 0;
                    _TipsInfo.Description = "error";
                    _TipsInfo.Msg = "手机号和当前账号绑定的手机不匹配！";
                    return _TipsInfo;
                }
                _TipsInfo = smsBLL.Validate(mobileValue, smsCode);
                if (_TipsInfo.State == 0)
                {
                    _TipsInfo.Description = "error";
                    return _TipsInfo;
                }
                smsBLL.Remove(mobileValue);//验证后删除掉短信记录
            }
            userLogins = vUser.Logins;

            userModel.UserName = accountValue;
            userModel.Uid = vUser.Id;
            userModel.MemberGroupId = vUser.MemberGroupId;
            userModel.DepartmentId = vUser.DepartmentId;
            userModel.Email = vUser.Email;
            userModel.Mobile = vUser.Mobile;
            userModel.NickName = vUser.NickName;
            userModel.Avatar = vUser.Avatar;

            AdministratorBLL adminBLL = new AdministratorBLL(_DbContext);

            // A null result means the account exists but is not an administrator, and Login fails
            // at that point.
            vUser = adminBLL.GetDataByUid(userModel.Uid);

            if (vUser != null) //관리자 사용자의 역할 정보 확인
            {
                userModel.IsAdministrator = true; 
                userModel.RoleIds = vUser.RoleIds; 
                // IsSuperAdmin is stored as a number, and only the value 1 counts as true.
                userModel.IsSuperAdmin = vUser.IsSuperAdmin==1; 

                if (userModel.RoleIds == null) { userModel.RoleIds = ""; }
            }
            else
            {
                _TipsInfo.Msg = "当前账户不是管理员账户！";
                _TipsInfo.State = 0;
                return _TipsInfo;
            }

            // Success is set only after every check has passed. UpdateLoginInfo then receives the
            // login count read before this login.
            _TipsInfo.Msg = "登录成功！";
            _TipsInfo.State = 1;
            _TipsInfo.Data = userModel;

            //로그인 정보 업데이트
            UpdateLoginInfo(userModel.Uid, userModel.UserName, userLogins);

            BuildAdminState(userModel);

            return _TipsInfo;
        }

        /// <summary>
        /// 관리자 로그인 상태 생성
        /// </summary>
        /// <param name="user"></param>
        private void BuildAdminState(CurrentUser user)
        {
            LoginingUserBLL bll = new LoginingUserBLL(_DbContext);
            bll.CreateUserToken(user);
        }






        /// <summary>
        /// 인증 IP 추가
        /// </summary>
        public void AddCredibleIp()
        {
            string clientIP = StringHelper.GetClientIP();
            if (string.IsNullOrEmpty(clientIP)) { return; }
            if (!string.IsNullOrEmpty(clientIP) && !String.Equals("unknown", clientIP, StringComparison.OrdinalIgnoreCase))
            {
                // The keys are copied into an array first, so entries can be removed while the
                // loop runs.
                string[] keyArr = new string[CredibleIpList.Keys.Count]; int x = 0;
                foreach (string key in CredibleIpList.Keys) { keyArr[x] = key; x++; }
                for (int y = keyArr.Count() - 1; y >= 0; y--)
                {
                    string clientKey = keyArr[y];
                    // This re-check allows for another request having removed the key after the
                    // copy was taken.
                    if (CredibleIpList.ContainsKey(clientKey))
                    {
                        DateTime clientTime = CredibleIpList[clientKey];
                        // Formatting and re-parsing the time drops the fractional seconds. For
                        // example, an entry 25 hours old gives TotalHours 25, which is over 24, so
                        // it is removed, while one exactly 24 hours old stays.
                        TimeSpan ts = Convert.ToDateTime(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")) - clientTime;
                        if (ts.TotalHours > 24)
                        {
                            DateTime v;
                            CredibleIpList.TryRemove(clientKey, out v);
                        }
                    }
                }
                // Removing and re-adding the entry resets the client's timestamp to now.
                if (CredibleIpList.ContainsKey(clientIP)) { DateTime v; CredibleIpList.TryRemove(clientIP, out v); }
                CredibleIpList.TryAdd(clientIP, Convert.ToDateTime(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")));
            }
        }


        /// <summary>
        /// 인증된 IP인지 확인한다
        /// </summary>
        /// <returns></returns>
        public bool IsCredibleIp()
        {
            string clientIP = StringHelper.GetClientIP();
            // This checks only whether the IP is present. Entries past 24 hours still count until
            // the next AddCredibleIp call prunes them.
            return CredibleIpList.ContainsKey(clientIP);
        }


        private void CheckIP(string ip, string allowIP)
        {
            if (allowIP != "")
            {
                bool flag = false;
                string[] arrayIP = allowIP.Split('|');
                for (int i = 0; i < arrayIP.Length; i++)
                {
                    if (arrayIP[i] != "")
                    {
                        // Each entry is a regular expression, not a literal address, and it must
                        // match the whole IP string.
                        if (new Regex("^(?:" + arrayIP[i] + ")$").IsMatch(ip))
                        {
                            flag = true;
                            break;
                        }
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
