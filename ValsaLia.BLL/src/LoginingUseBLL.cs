/*
 * Keeps logged-in sessions as rows keyed by a guid, and hands that guid to the browser as a
 * DES-encrypted "UserToken" cookie or to a client as a token. Add inserts an active row and sets
 * the cookie. Get decrypts the token, loads the active row, rejects it when expired or when the IP
 * has changed, pushes the expiry forward and builds a CurrentUser. Exit and Delete remove rows,
 * the Update methods copy changed member fields into every row of a uid, and AutoDelExpireUser
 * purges expired rows. All instance methods share one database context and set its parameters just
 * before each statement.
 */
using System;
using System.Web;
using System.Collections.Generic;
using System.Web.UI;

using ValsaLia.Common;
using ValsaLia.Utils;
using ValsaLia.Utils.ORM;
using ValsaLia.DAL;

namespace ValsaLia.BLL
{
    ///<summary>
    ///   登录用户业务逻辑
    ///</summary>
    public class LoginingUseBLL
    {
        /// <summary>
        /// Shared context; each method sets its parameters immediately before the statement that
        /// uses them, so those set-then-run pairs must stay together.
        /// </summary>
        private DataBaseContext _DbContext;
        private string _Table;
        private bool _CheckLoginIP;
        /// <summary>
        /// Session lifetime in minutes; it drives the renewal threshold in Get(guid), the new
        /// expiry in UpdateExpireDate and the cookie lifetime.
        /// </summary>
        private int _LoginedExpireMinutes;

        /// <summary>
        /// 请求IP（用客户端来实现登录时）
        /// </summary>
        public string RequestIp { private get; set; }

        public LoginingUseBLL()
        {
            _Table = "pa_logining_user";
            _DbContext = DbHelper.DbContext();
            _LoginedExpireMinutes = SystemConfig.Get().LoginedExpireMinutes.Format<int>();
            _CheckLoginIP = SystemConfig.Get().CheckLoginIP;
        }

        /// <summary>
        /// A cookie whose guid finds no usable row (missing, inactive, expired or IP mismatch)
        /// triggers Exit, which deletes that guid's row and removes the cookie, so a stale token is
        /// not checked again on later requests.
        /// </summary>
        public CurrentUser Get()
        {
            string guid = GetGuidFromCookie();
            if(guid == null) return null;
            CurrentUser user = Get(guid);
            if(user == null){
                //错误的guid
                Exit();
                return null;
            }
            return user;
        }

        /// <summary>
        /// Unlike Get(), a failed lookup here reads and clears no cookie; it only returns null.
        /// </summary>
        public CurrentUser GetUserByToken(string userToken)
        {
            string guid = GetGuid(userToken);
            if (guid == null) return null;
            return Get(guid);
        }

        private CurrentUser Get(string guid)
        {
            CurrentUser user = new CurrentUser();
            DateTime timeNow = DateTime.Now;
            _DbContext.SetDbParamter(new { guid = guid });
            // Only rows with state=1 match; Add sets a user's older rows to 0 when multiple login
            // is disabled.
            dynamic loginingUser = QueryToDynamic.QueryFirst(_DbContext, _Table, "ip,uid,username,memberGroupId,departmentId,roleId,isSuperadmin,email,mobile,expireDate,updateDate", "guid=@guid and state=1");
            if(loginingUser == null) return null;
            
            //判断是否过期
            DateTime expireDate = loginingUser.ExpireDate;
            string ip = loginingUser.Ip;
            // CompareTo greater than zero means now is strictly after the expiry; at the exact
            // expiry instant the session is still accepted.
            if (timeNow.CompareTo(expireDate) > 0) {
                //已过期
                return null;
            }
            //判断是否更改登录IP
            if (_CheckLoginIP) {
                string nowIp;
                if (!string.IsNullOrEmpty(RequestIp)) {
                    nowIp = RequestIp;
                }
                else {
                    nowIp = StringHelper.GetClientIP();
                }
                // Plain string equality, so any difference between the IP stored at login and the
                // current IP rejects the session.
                if (ip != nowIp) {
                    return null;
                }
            }
            //若最近一次用户退出的时间与当前时间已超过系统设置的过期时间10%，则自动延时
            DateTime timeNowLongAgo = DateTime.Now;
            DateTime lastExitDate = loginingUser.UpdateDate;
            var ts = timeNowLongAgo - lastExitDate;
            // Examples: 30 minutes gives a limit of 3, 25 gives floor(2.5) = 2, and anything under
            // 10 gives 0, so every successful Get then renews. Otherwise renewal only writes once
            // updateDate is at least this old.
            var minutesLimit = (int)Math.Floor((double)(_LoginedExpireMinutes / 10f));
            if (ts.TotalMinutes >= minutesLimit) {
                UpdateExpireDate(guid);
            }

            //基础属性
            user.Uid = loginingUser.Uid;
            user.UserName = loginingUser.Username;
            user.MemberGroupId = loginingUser.MemberGroupId;
            user.DepartmentId = loginingUser.DepartmentId;
            user.RoleIds = loginingUser.RoleIds;
            // The column is numeric; only 1 maps to true.
            user.IsSuperAdmin = loginingUser.IsSuperadmin == 1;
            user.Email = loginingUser.Email;
            user.Mobile = loginingUser.Mobile;

            return user;
        }

        /// <summary>
        /// Needs HttpContext.Current for the IP, URL and browser. The new guid exists only in the
        /// row and the cookie set at the end.
        /// </summary>
        public void Add(CurrentUser currentUser)
        {
            string guid = StringHelper.NewGuid();
            string ip = StringHelper.GetClientIP();
            bool multipleLogin = SystemConfig.Get().MultipleLogin;
            int uid = currentUser.Uid;

            //设置用户其他记录无效
            if (!multipleLogin) {
                _DbContext.SetDbParamter(new { uid = uid });
                // State 0 hides the user's other sessions from Get(guid) without deleting them;
                // Delete or AutoDelExpireUser removes them later.
                DbDataBasicMethod.Update(_DbContext, _Table, "state", 0, "uid=@uid");
            }
            
            var browser = HttpContext.Current.Request.Browser;
            DateTime timeNow = DateTime.Now;
            double minutes = SystemConfig.Get().LoginedExpireMinutes;
            DateTime expireDate = timeNow.AddMinutes(minutes);

            DbKeyValueList d = new DbKeyValueList() {
					{"guid",guid},
					{"uid",uid},
					{"username",currentUser.UserName},
					{"departmentId",currentUser.DepartmentId},
					{"memberGroupId",currentUser.MemberGroupId},
					{"roleIds",currentUser.RoleIds},
					{"isSuperadmin",currentUser.IsSuperAdmin},
					{"email",currentUser.Email},
					{"mobile",currentUser.Mobile},
					{"thedate",DateTime.Parse(timeNow.ToString("yyyy-MM-dd HH:mm:ss"))},
					{"updateDate",DateTime.Parse(timeNow.ToString("yyyy-MM-dd HH:mm:ss"))},
					{"expireDate",DateTime.Parse(expireDate.ToString("yyyy-MM-dd HH:mm:ss"))},
					{"ip",ip},
					{"entryUrl",HttpContext.Current.Request.Url.ToString()},
					{"browser",browser.Browser + " " + browser.Version},
                    {"state",1}
			};
            _DbContext.SetDbParamter(null);
            DbDataBasicMethod.Insert(_DbContext, _Table, d);

            //设置cookie
            BuildCurrentUserCookie(guid);
        }

        /// <summary>
        /// Sliding expiry: updateDate becomes now and expireDate now plus the lifetime. The cookie
        /// is then re-issued with the same guid, so its lifetime restarts too.
        /// </summary>
        private void UpdateExpireDate(string guid)
        {
            DateTime timeNow = DateTime.Now;
            DateTime expireDate = timeNow.AddMinutes(_LoginedExpireMinutes);
            //新建条件 与 值的dictionary
            DbKeyValueList updateList = new DbKeyValueList();
            updateList.Add("updateDate", timeNow.ToString("yyyy-MM-dd HH:mm:ss"));
            updateList.Add("expireDate", expireDate.ToString("yyyy-MM-dd HH:mm:ss"));
            _DbContext.SetDbParamter("@guid", guid);
            DbDataBasicMethod.Update(_DbContext, _Table, updateList, "guid=@guid");

            //更新cookie值
            BuildCurrentUserCookie(guid);
        }

        /// <summary>
        /// The cookie is removed even when no guid could be read from it.
        /// </summary>
        public void Exit()
        {
            string guid = GetGuidFromCookie();
            if (guid != null) {
                _DbContext.SetDbParamter(new { guid = guid });
                DbDataBasicMethod.Delete(_DbContext, _Table, "guid=@guid");
            }
            CookieHelper.Remove("UserToken");
        }
        /// <summary>
        /// Deletes the row named by the token, but also removes the current request's cookie.
        /// </summary>
        public void Exit(string userToken)
        {
            string guid = GetGuid(userToken);
            if (guid != null) {
                _DbContext.SetDbParamter(new { guid = guid });
                DbDataBasicMethod.Delete(_DbContext, _Table, "guid=@guid");
            }
            CookieHelper.Remove("UserToken");
        }

        /// <summary>
        /// Removes every row of the uid, active or inactive.
        /// </summary>
        public void Delete(int uid)
        {
            _DbContext.SetDbParamter(new { uid = uid });
            DbDataBasicMethod.Delete(_DbContext, _Table, "uid=@uid");
        }

        /// <summary>
        /// 当正在登录的用户的基本数据发生改变时，调用此方法更新相关记录
        /// </summary>
        /// <param name="uid"></param>
        public void UpdateData(int uid)
        {
            MemberBLL memBll = new MemberBLL();
            // When the member no longer exists, all its session rows are deleted instead of
            // updated.
            CurrentUser user = memBll.GetUser(uid);
            if(user == null)
            {
                //没有此用户则删除此登录记录
                Delete(uid); return;
            }
            DbKeyValueList d = new DbKeyValueList();
            d.Add("username", user.UserName);
            d.Add("departmentId", user.DepartmentId);
            d.Add("memberGroupId", user.MemberGroupId);
            d.Add("roleIds", user.RoleIds);
            // Stored as 1 or 0 to match the == 1 test in Get(guid).
            d.Add("isSuperadmin", user.IsSuperAdmin ? 1 : 0);
            d.Add("email", user.Email);
            d.Add("mobile", user.Mobile);
            _DbContext.SetDbParamter("@uid", uid);
            // Updates every row of the uid, including inactive ones, so any session that is active
            // again later also has current data.
            DbDataBasicMethod.Update(_DbContext, _Table, d, "uid=@uid");
        }
        public void UpdateEmail(string email, int uid){
            _DbContext.SetDbParamter("@uid", uid);
            DbDataBasicMethod.Update(_DbContext, _Table, "email", email, "uid=@uid");
        }
        public void UpdateMobile(string mobile, int uid){
            _DbContext.SetDbParamter("@uid", uid);
            DbDataBasicMethod.Update(_DbContext, _Table, "mobile", mobile, "uid=@uid");
        }
        public void UpdateDepartmentId(int departmentId, int uid){
            _DbContext.SetDbParamter("@uid", uid);
            DbDataBasicMethod.Update(_DbContext, _Table, "departmentId", departmentId, "uid=@uid");
        }
        public void UpdateMemberGroupId(int memberGroupId, int uid)
        {
            _DbContext.SetDbParamter("@uid", uid);
            DbDataBasicMethod.Update(_DbContext, _Table, "memberGroupId", memberGroupId, "uid=@uid");
        }

        /// <summary>
        /// Static and builds its own context. It deletes rows whose expireDate is before now and
        /// returns a message only when rows were deleted or an exception was caught; otherwise it
        /// returns null.
        /// </summary>
        [AutoTask]
        public static string AutoDelExpireUser()
        {
            DataBaseContext db = DbHelper.DbContext();
            string _Table = "pa_logining_user";
            DateTime timeNow = DateTime.Now;
            string msg = null;
            db.SetDbParamter(new { expireDate = timeNow });
            try {
                int numberDel = DbDataBasicMethod.Delete(db, _Table, "expireDate<@expireDate");
                if (numberDel > 0) {
                    msg = "删除过期的登录用户数据成功，删除数：" + numberDel;
                }
            }
            catch (Exception e) {
                msg = "删除过期的登录用户数据出错，错误" + e.Message;
            }
            return msg;
        }

        //--私有方法--
        //获取由USER.UserToken得到登录的guid
        private string GetGuid(string userToken)
        {
            string guid = EncryptHelper.DesDecrypt(userToken, SystemConfig.Get().SecretKey);
            // An empty decryption result becomes null, so callers only need a null check.
            if (string.IsNullOrEmpty(guid)) return null;
            return guid;
        }
        //从cookie中读取guid
        private string GetGuidFromCookie()
        {
            string userToken = CookieHelper.Get("UserToken");
            return GetGuid(userToken);
        }

        //建立诚信 用户登录字符串 Cookie值 并缓存到Cookie中
        private void BuildCurrentUserCookie(string guid)
        {

            string userToken = EncryptHelper.DesEncrypt(guid, SystemConfig.Get().SecretKey);
            // The cookie lifetime is given in seconds (30 minutes gives 1800), and the path "/"
            // sends the cookie with every request to the site.
            CookieHelper.Add("UserToken", userToken, _LoginedExpireMinutes*60, "/");
        }
    }
}
