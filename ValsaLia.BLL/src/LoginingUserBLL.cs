/*
 * Keeps track of login sessions as rows in a login table, one row per login, and links each client
 * to its row through an AES-encrypted token. CreateUserToken inserts the row and hands the token
 * to the client in a cookie, or in the session for a virtual login. Get and GetUserByToken decode
 * the token back to the row id and load the row if it is active and unexpired. They also push the
 * expiry forward and build a CurrentUser. Exit deletes the row and clears client state, and the
 * Update methods copy profile changes into every row for a uid. All queries share one
 * DataBaseContext, and each sets its parameters with SetDbParamter just before running.
 */
using ValsaLia.Common;
using ValsaLia.Utils;
using ValsaLia.Utils.ORM;
using System;
using System.Collections.Generic;
using System.Web;

namespace ValsaLia.BLL
{
    public class LoginingUserBLL
    {
        /// <summary>
        /// Shared by every query here and passed on to DepartmentBLL. Parameters are set on it
        /// right before each call, so a parameter call and its query must stay next to each other.
        /// </summary>
        private DataBaseContext _DbContext;
        private string _Table;
        /// <summary>
        /// Read once from config in the constructor. UpdateExpireDate uses this cached value, while
        /// CreateUserToken reads the config value again when it sets the first expiry.
        /// </summary>
        private int _LoginedExpireMinutes;

        /// <summary>
        /// 是否虚拟登录
        /// </summary>
        public bool IsVirtualLogin { get; set; }

        /// <summary>
        /// 是否可读取Session中的Token：仅限API请求中设置为true
        /// </summary>
        public bool CanReadSessionToken { get; set; }

        public LoginingUserBLL(DataBaseContext dbContext = null)
        {
            _Table = "pa_logining_user";
            _LoginedExpireMinutes = StringHelper.Format<int>(ConfigModelBase<SystemConfig>.Get().LoginedExpireMinutes, "");
            // With no argument a new context comes from DbHelper. Passing one lets this class
            // share the caller's context.
            _DbContext = dbContext ?? DbHelper.DbContext();
        }

        /// <summary>
        /// 从客户端cookie/header信息中获取用户信息：页面上使用
        /// </summary>
        public CurrentUser Get()
        {
            string userToken = GetUserToken();
            int loginUserId = GetLoginUserIdFromToken(userToken);
            // Zero covers a missing token, a token that fails to decrypt and an id that does not
            // parse.
            if (loginUserId == 0)
            {
                return null;
            }
            CurrentUser users = Get(loginUserId);
            // The row is missing, inactive or expired. Exit reads the token again, deletes that
            // row and clears the cookie and session, so the stale token is not sent again.
            if (users == null)
            {
                Exit();
                return null;
            }
            users.UserToken = userToken;
            return users;
        }

        /// <summary>
        /// 根据token获取用户信息：API调用使用
        /// </summary>
        public CurrentUser GetUserByToken(string userToken)
        {
            int loginUserId = GetLoginUserIdFromToken(userToken);
            if (loginUserId == 0)
            {
                return null;
            }
            CurrentUser users = Get(loginUserId);
            // Unlike the page variant, a failed lookup here returns null without calling Exit, so
            // no row or client state is removed.
            if (users != null)
            {
                users.UserToken = userToken;
            }
            return users;
        }

        /// <summary>
        /// 从登录中获取用户基本信息
        /// </summary>
        private CurrentUser Get(int loginUserId)
        {
            CurrentUser users = new CurrentUser();
            DateTime now = DateTime.Now;
            _DbContext.SetDbParamter(new { id = loginUserId });
            // The state=1 filter skips rows that CreateUserToken deactivated when multiple logins
            // are off.
            var user = QueryToDynamic.QueryFirst(_DbContext, _Table,
                "ip,uid,nickName,avatar,username,memberGroupId,departmentId,roleIds,isSuperadmin,isAdministrator,email,mobile,expireDate,updateDate",
                "[state]=1 and [id]=@id");
            if (user == null)
            {
                return null;
            }
            // An expired row gives null here but is not deleted. Page requests delete it through
            // Exit in the public Get.
            if (now.CompareTo((DateTime)user.ExpireDate) > 0)//超时
            {
                return null;
            }
            //延长回话时间
            DateTime lastDate = DateTime.Now;//登录最新时间
            // UpdateDate is when the row was last written by login or extension, so ts is the time
            // since the last refresh.
            DateTime expireDate = user.UpdateDate;//上次过期时间
            TimeSpan ts = lastDate - expireDate;
            // The threshold is a tenth of the window, at least one minute. For 30 minutes,
            // floor(3.0) gives 3, so the row is rewritten at most once every 3 minutes. For 5
            // minutes, floor(0.5) gives 0, which is raised to 1.
            int expireHalf = (int)Math.Floor(_LoginedExpireMinutes / 10f);
            if (expireHalf <= 0)
            {
                expireHalf = 1;//至少更新1分钟
            }
            if (ts.TotalMinutes >= expireHalf) //距上次更新超过系统设置时间的十分之一，则需要再次延长过期时间
            {
                UpdateExpireDate(loginUserId);
            }
            users.RoleIds = user.RoleIds;//角色必须要和数据库中保持一致
            users.Uid = user.Uid;
            users.UserName = user.Username;
            users.NickName = user.NickName;
            users.Avatar = user.Avatar;
            users.MemberGroupId = user.MemberGroupId;
            users.DepartmentId = user.DepartmentId;
            users.DepartmentName = "";
            // The department name is not stored in the row. It is looked up on every call through
            // DepartmentBLL on the shared context, and stays empty when the id is 0 or the
            // department is not found.
            if (users.DepartmentId > 0)
            {
                DepartmentBLL bll = new DepartmentBLL(_DbContext);
                var dept = bll.GetData(users.DepartmentId);
                if (dept != null)
                {
                    users.DepartmentName = dept.Name;
                }
            }
            // The row stores these flags as 1 or 0, and only 1 maps to true.
            users.IsAdministrator = (user.IsAdministrator == 1) ? true : false;
            users.IsSuperAdmin = (user.IsSuperadmin == 1) ? true : false;
            users.Email = user.Email;
            users.Mobile = user.Mobile;
            return users;
        }

        /// <summary>
        /// 创建用户登录Token
        /// </summary>
        public void CreateUserToken(CurrentUser currentUser)
        {
            string guid = CommonHelper.NewGuid();
            string ClientIP = CommonHelper.ClientIP();
            int userId = currentUser.Uid;
            // For a real login with MultipleLogin off, every earlier row of this uid is set to
            // state 0 first. Their tokens then fail the state=1 filter in Get. Virtual logins
            // leave other sessions untouched.
            if (!IsVirtualLogin && !ConfigModelBase<SystemConfig>.Get().MultipleLogin)
            {
                _DbContext.SetDbParamter(new { uid = userId });
                DbDataBasicMethod.Update(_DbContext, _Table, "state", 0, "uid=@uid");
            }
            HttpBrowserCapabilities bc = HttpContext.Current.Request.Browser;
            DateTime now = DateTime.Now;
            double m = ConfigModelBase<SystemConfig>.Get().LoginedExpireMinutes;
            // The first expiry is the login time plus the configured minutes.
            DateTime expireDate = now.AddMinutes(m);
            var db = new DbKeyValueList();
            db.Add("guid", guid);
            db.Add("uid", userId);
            db.Add("NickName", currentUser.NickName);
            db.Add("Avatar", currentUser.Avatar);
            db.Add("username", currentUser.UserName);
            db.Add("email", currentUser.Email);
            db.Add("mobile", currentUser.Mobile);
            db.Add("departmentId", currentUser.DepartmentId);
            db.Add("memberGroupId", currentUser.MemberGroupId);
            db.Add("roleIds", currentUser.RoleIds);
            db.Add("isSuperadmin", currentUser.IsSuperAdmin ? 1 : 0);
            db.Add("isAdministrator", currentUser.IsAdministrator ? 1 : 0);
            // Formatting and then parsing drops fractional seconds, so stored times are whole
            // seconds.
            db.Add("thedate", DateTime.Parse(now.ToString("yyyy-MM-dd HH:mm:ss")));
            db.Add("updateDate", DateTime.Parse(now.ToString("yyyy-MM-dd HH:mm:ss")));
            db.Add("expireDate", DateTime.Parse(expireDate.ToString("yyyy-MM-dd HH:mm:ss")));
            db.Add("ip", ClientIP);
            db.Add("entryUrl", HttpContext.Current.Request.Url.ToString());
            db.Add("browser", bc.Browser + " " + bc.Version);
            db.Add("state", 1);
            // Clears the uid parameter left over from the deactivation update before the insert.
            _DbContext.SetDbParamter(null);
            var effect = DbDataBasicMethod.Insert(_DbContext, _Table, db, true);
            // The insert's return value becomes the login id inside the token, and Get later
            // matches it against [id].
            var usertoken = BuildCurrentUserCookie(effect);
            currentUser.UserToken = usertoken;
        }

        /// <summary>
        /// 更新用户在线超时
        /// </summary>
        private void UpdateExpireDate(int loginUserId)
        {
            DateTime now = DateTime.Now;
            DateTime expireDate = now.AddMinutes(_LoginedExpireMinutes);
            DbKeyValueList dt = new DbKeyValueList();
            // Dates are passed here as formatted strings, while CreateUserToken passes DateTime
            // values.
            dt.Add("updateDate", now.ToString("yyyy-MM-dd HH:mm:ss"));
            dt.Add("expireDate", expireDate.ToString("yyyy-MM-dd HH:mm:ss"));
            _DbContext.SetDbParamter("@id", loginUserId);
            DbDataBasicMethod.Update(_DbContext, _Table, dt, "id=@id");
        }

        /// <summary>
        /// 退出
        /// </summary>
        public void Exit()
        {
            string userToken = GetUserToken();
            int loginUserId = GetLoginUserIdFromToken(userToken);
            // The row is deleted only when the token decodes to an id. Cookies and session are
            // cleared in every case.
            if (loginUserId != 0)
            {
                _DbContext.SetDbParamter(new { id = loginUserId });
                DbDataBasicMethod.Delete(_DbContext, _Table, "[id]=@id");
            }
            RemoveState();
        }

        /// <summary>
        /// 删除状态
        /// </summary>
        public static void RemoveState()
        {
            // Being static, this can clear client state without a database context. It removes the
            // UserToken cookie and session entry and the SiteToken cookie.
            CookieHelper.Remove("UserToken");
            SessionHelper.Remove("UserToken");
            CookieHelper.Remove("SiteToken");
        }

        /// <summary>
        /// 删除用户：退出所有浏览器的登录信息
        /// </summary>
        public void Delete(int uid)
        {
            // Deletes every row for the uid, ending its logins in all browsers. It does not touch
            // the current client's cookie or session.
            _DbContext.SetDbParamter(new { uid = uid });
            DbDataBasicMethod.Delete(_DbContext, _Table, "uid=@uid");
        }

        /// <summary>
        /// 更新登录数据：时实更新用户信息
        /// </summary>
        public void UpdateData(int uid)
        {
            MemberBLL bll = new MemberBLL(_DbContext);
            var member = bll.GetUser(uid);
            // For an unknown uid nothing is updated.
            if (member == null)
            {
                return;
            }
            if (member.RoleIds == null)
            {
                // A null role list is stored as an empty string.
                member.RoleIds = "";
            }
            DbKeyValueList dbdt = new DbKeyValueList();
            dbdt.Add("username", member.UserName);
            dbdt.Add("departmentId", member.DepartmentId);
            dbdt.Add("memberGroupId", member.MemberGroupId);
            dbdt.Add("roleIds", member.RoleIds);
            dbdt.Add("isSuperadmin", (member.IsSuperAdmin == true) ? 1 : 0);
            dbdt.Add("isAdministrator", (member.IsAdministrator == true) ? 1 : 0);
            dbdt.Add("email", member.Email);
            dbdt.Add("mobile", member.Mobile);
            dbdt.Add("nickName", member.NickName);
            dbdt.Add("avatar", member.Avatar);
            _DbContext.SetDbParamter("@uid", uid);
            // Updates every row of the uid, inactive ones included, so open sessions pick up the
            // new data on their next Get.
            DbDataBasicMethod.Update(_DbContext, _Table, dbdt, "uid=@uid");
        }

        /// <summary>
        /// 更新邮箱
        /// </summary>
        public void UpdateEmail(string email, int uid)
        {
            _DbContext.SetDbParamter("@uid", uid);
            DbDataBasicMethod.Update(_DbContext, _Table, "email", email, "uid=@uid");
        }

        /// <summary>
        /// 更新手机号
        /// </summary>
        public void UpdateMobile(string mobile, int uid)
        {
            _DbContext.SetDbParamter("@uid", uid);
            DbDataBasicMethod.Update(_DbContext, _Table, "mobile", mobile, "uid=@uid");
        }

        /// <summary>
        /// 更新部门ID
        /// </summary>        
        public void UpdateDepartmentId(int departmentId, int uid)
        {
            _DbContext.SetDbParamter("@uid", uid);
            DbDataBasicMethod.Update(_DbContext, _Table, "departmentId", departmentId, "uid=@uid");
        }

        /// <summary>
        /// 更新用户组ID
        /// </summary>
        public void UpdateMemberGroupId(int memberGroupId, int uid)
        {
            _DbContext.SetDbParamter("@uid", uid);
            DbDataBasicMethod.Update(_DbContext, _Table, "memberGroupId", memberGroupId, "uid=@uid");
        }

        /// <summary>
        /// 从cookie中获取登录ID
        /// </summary>
        private int GetLoginUserIdFromToken(string userToken)
        {
            // Returns 0 for an empty token and for one whose decryption yields nothing.
            if (string.IsNullOrEmpty(userToken))
            {
                return 0;
            }
            string userId = EncryptHelper.AesDecrypt(userToken, ConfigModelBase<SystemConfig>.Get().SecretKey, true);
            if (string.IsNullOrEmpty(userId))
            {
                return 0;
            }
            // The plain text is "id@yyMMddHHmmss", so "42@…" gives "42" and then 42. Without an
            // '@', or with '@' as the first character, the whole string is parsed.
            int index = userId.IndexOf("@");
            if (index <= 0)
            {
                index = userId.Length;
            }
            userId = userId.Substring(0, index);
            return StringHelper.Format<int>(userId, "");
        }

        /// <summary>
        /// 从多个位置中获取Token信息：依顺优先Session、Cookie和Header
        /// </summary>
        private string GetUserToken()
        {
            string userToken = null;            
            // The order is session (only when CanReadSessionToken is set), then the UserToken
            // cookie, then the UserToken request header.
            if (CanReadSessionToken)
            {
                userToken = SessionHelper.Get<string>("UserToken");//只有WebRequest中调用设置为true
            }
            //获取不到Session中的Token时，从下一位置获取         
            if (string.IsNullOrEmpty(userToken))
            {
                //优先从Cookie中获取Token
                userToken = CookieHelper.Get("UserToken");
                if (string.IsNullOrEmpty(userToken))//如果Cookie不存在，尝试从Header中获取
                {
                    userToken = HttpContext.Current.Request.Headers["UserToken"];
                }
            }
            return userToken;
        }

        /// <summary>
        /// 创建cookie：根据是否为虚拟登录来决定是放在cookie还是session中
        /// </summary>
        private string BuildCurrentUserCookie(int loginUserId)
        {
            // The timestamp after '@' is dropped again by GetLoginUserIdFromToken. Only the id
            // before it is used.
            string cstruid = EncryptHelper.AesEncrypt($"{loginUserId}@{DateTime.Now.ToString("yyMMddHHmmss")}", ConfigModelBase<SystemConfig>.Get().SecretKey, true);
            // A virtual login's token goes only to the session, which GetUserToken reads only when
            // CanReadSessionToken is true.
            if (!IsVirtualLogin)
            {
                CookieHelper.Add("UserToken", cstruid);
            }
            else
            {
                SessionHelper.Add("UserToken", cstruid);
            }
            return cstruid;
        }
    }
}
