/*
 * Signs a member in, either from form input (account and password, or mobile and SMS code) or from
 * a one-time OpenId, and then runs shared checks after login. Login and AutoLogin each load a
 * user, check its state with ValidateMemberState, copy its fields into a CurrentUser and pass that
 * to LoginedHandle. LoginedHandle applies the group and department allow-lists from
 * MemberLoginConfig, sends notices and updates login info unless IsVirtualLogin is set, and then
 * builds the user token. Every outcome goes back through the inherited _TipsInfo, where State 0
 * means failure and State 1 means success.
 */
using System.Web;
using System;
using System.Collections.Generic;
using System.Linq;
using ValsaLia.Common;
using ValsaLia.Utils;
using ValsaLia.Utils.ORM;

namespace ValsaLia.BLL
{
    public class MemberLoginBLL : LoginBaseBLL
    {
        /// <summary>
        /// 获取或设置是否允许虚拟登录
        /// 虚拟登录不发送邮件、短信，也不记录登录次数
        /// </summary>
        public bool IsVirtualLogin { get; set; }

        /// <summary>
        /// Keeps the loaded user's Logins count so LoginedHandle can pass it to UpdateLoginInfo. It
        /// must be set before LoginedHandle runs.
        /// </summary>
        private int _LoginsNumber = 0;

        /// <summary>
        /// Login replaces this context with context.DbContext, so the constructor's context is the
        /// one used only on the AutoLogin path.
        /// </summary>
        public MemberLoginBLL(DataBaseContext dbContext)
        {
            this._DbContext = dbContext;
        }

        /// <summary>
        /// 执行登录
        /// 返回结果为1登录成功，否则登录失败
        /// </summary>
        /// <returns>返回结果为1登录成功，否则登录失败</returns>
        public TipsInfo Login(MvcControllerContext context)
        {
            // Both fields are taken from the request context, so later steps, including
            // BuildUserState, use the request's database context.
            this._TipsInfo = context.TipsInfo;
            this._DbContext = context.DbContext;

            var formData = context.Data;

            //表单参数
            bool smsLogin = formData["SmsLogin"].Format<bool>("");//是否使用短信登录


            var mc = MemberLoginConfig.Get();
            this._ConfigData = mc;

            string loginMode = mc.LoginType;//登录模式
            dynamic user = null;

            // This is the default for account login; the SMS branch replaces it with the mobile
            // field.
            string loginName = formData["account"].Format<string>("");
            var signc = SystemConfig.Get();
            if (smsLogin)
            {
                //短信登录
                loginName = formData["mobile"].Format<string>("");
                // Decoding happens only when the system config's LoginBase64Encrypt value contains
                // "member". The decoded mobile is also the key used later to remove the SMS code.
                if (signc.LoginBase64Encrypt.Contains("member"))
                {
                    loginName = loginName.Base64Decode();//解密用户名
                }
                var smsCode = formData["SmsCode"].Format<string>("");
                // The inherited validators return the result and set user through the out
                // parameter; user is only read after a non-zero State.
                this._TipsInfo = this.ValidateSmsLogin(loginName, smsCode, loginMode, out user);
            }
            else
            {
                //账户登录
                var password = formData["password"].Format<string>("");
                if (signc.LoginBase64Encrypt.Contains("member"))
                {
                    loginName = loginName.Base64Decode();//解密用户名
                    password = password.Base64Decode();//解密密码
                }
                this._TipsInfo = this.ValidateAccount(loginName, password, out user);

            }

            //==============登录认证============
            if (this._TipsInfo.State == 0)
            {
                // Returning here on State 0 stops the dynamic member reads below from running on a
                // user that may not have been loaded.
                return this._TipsInfo;
            }
            if (smsLogin)
            {
                var bll = new SmsCodeBLL();
                // The code is removed only after validation passes, so a failed attempt leaves the
                // sent code still usable.
                bll.Remove(loginName);//认证通过后删除当前发送的短信验证码
            }
            //============验证用户状态==========
            this._TipsInfo = LoginBaseBLL.ValidateMemberState((int)user.State);
            if (this._TipsInfo.State == 0)
            {
                return this._TipsInfo;
            }

           //==============登录操作============
            //构建当前登录用户
            var loginUser = new CurrentUser();
            // Read here because, as the existing note says, the model is overwritten after login;
            // LoginedHandle relies on this value.
            this._LoginsNumber = user.Logins;//登录后模型将会被覆盖
            loginUser.UserName = user.Username;
            loginUser.Uid = user.Id;
            loginUser.MemberGroupId = user.MemberGroupId;
            loginUser.DepartmentId = user.DepartmentId;
            loginUser.Email = user.Email;
            loginUser.Mobile = user.Mobile;
            loginUser.NickName = user.NickName;
            loginUser.Avatar = user.Avatar;
            this._TipsInfo = this.LoginedHandle(loginUser, mc);
            return _TipsInfo;
        }



        /// <summary>
        /// 自动登录(通常适配第三方登录)
        /// 返回结果为1登录成功，否则登录失败
        /// </summary>
        /// <returns>返回结果为1登录成功，否则登录失败</returns>
        public TipsInfo AutoLogin(string openId)
        {
            _TipsInfo = new TipsInfo();
            // A null or empty OpenId fails at once, before any OAuth2 lookup.
            if (string.IsNullOrEmpty(openId))
            {
                _TipsInfo.State = 0;
                _TipsInfo.Msg = "无效的OpenId!";
                return this._TipsInfo;
            }
          
            var oauthBll = new MemberOAuth2BLL();
            var descriptor = oauthBll.GetOAuth2(openId);
            if (descriptor==null)
            {
                _TipsInfo.State = 0;
                _TipsInfo.Msg = "openId对应的授权(OAuth2Descriptor)超时或不存在!";
                return this._TipsInfo;
            }
          
            var curUserId = descriptor.Uid;
            // A descriptor with no positive Uid is rejected before the OpenId is removed, so that
            // OpenId stays stored.
            if (curUserId<=0)
            {
                _TipsInfo.State = 0;
                _TipsInfo.Msg = "OAuth2Descriptor对象的Uid属性未设置!";
                return this._TipsInfo;
            }
            //移除openId，使得openId只能使用一次(一旦OpenId交换一次，将马上失效，token才会真正的生效)
            oauthBll.RemoveOAuth2(openId);

            // The OpenId was already removed above, so any failure from here on, such as a missing
            // user or a bad state, still leaves it spent.
            var mc = MemberLoginConfig.Get();
            this._ConfigData = mc;


            //==============登录操作============
            //构建当前登录用户
            var loginUser = new CurrentUser();
            this._DbContext.SetDbParamter("id", curUserId);
            // The query is parameterized on @id and selects only the columns copied into loginUser
            // plus state and logins.
            dynamic user = this._DbContext.QueryFirst("pa_member", "id,nickName,avatar,username,logins,memberGroupId,departmentId,state,email,mobile", "[id]=@id");
            if (user!=null)
            {
                this._LoginsNumber = user.Logins;//登录后模型将会被覆盖
                loginUser.UserName = user.Username;
                loginUser.Uid = user.Id;
                loginUser.MemberGroupId = user.MemberGroupId;
                loginUser.DepartmentId = user.DepartmentId;
                loginUser.Email = user.Email;
                loginUser.Mobile = user.Mobile;
                loginUser.NickName = user.NickName;
                loginUser.Avatar = user.Avatar;
            }
            else
            {
                _TipsInfo.Msg = "OAuth2Descriptor对应的用户不存在或已被删除！";
                _TipsInfo.State = 0;
                return this._TipsInfo;
            }

            //============验证用户状态==========
            _TipsInfo = LoginBaseBLL.ValidateMemberState((int)user.State);
            if (this._TipsInfo.State == 0)
            {
                return this._TipsInfo;
            }

            _TipsInfo = this.LoginedHandle(loginUser, mc);

            return _TipsInfo;
        }

        /// <summary>
        /// 登录后处理
        /// 返回结果为1登录成功，否则登录失败
        /// </summary>
        /// <returns>返回结果为1登录成功，否则登录失败</returns>
        private TipsInfo LoginedHandle(CurrentUser loginUser, MemberLoginConfig configData)
        {
            // Group 0 counts as ungrouped and is refused even when no group allow-list is
            // configured.
            if (loginUser.MemberGroupId == 0)
            {
                this._TipsInfo.Msg = "对不起，当前用户还未分组，请联系管理员处理！";
                this._TipsInfo.State = 0;
                return this._TipsInfo;
            }
            //判断登录组
            if (!MemberGroupValide(configData.MemberGroupIds, loginUser.MemberGroupId))
            {
                this._TipsInfo.Msg = "对不起，只允许特定的用户组登录！";
                this._TipsInfo.State = 0;
                return this._TipsInfo;
            }
            //判断登录部门
            if (!DepartmentValide(configData.DepartmentIds, loginUser.DepartmentId))
            {
                this._TipsInfo.Msg = "对不起，只允许特定的部门用户登录！";
                this._TipsInfo.State = 0;
                return this._TipsInfo;
            }
            // Success is recorded before notices and the token are built, so Data already holds
            // loginUser when those steps run.
            this._TipsInfo.Msg = "登录成功！";
            this._TipsInfo.State = 1;
            this._TipsInfo.Data = loginUser;

            //非虚拟登录需要做的操作
            if (!IsVirtualLogin)
            {
                //登录后发送邮件、短信
                var sendNoticeBLL = new SendMemberNoticeBLL();
                // The email and SMS notices are sent only for non-virtual logins, together with
                // the login-info update below.
                sendNoticeBLL.LoginEmail(loginUser.Email, loginUser.UserName);
                sendNoticeBLL.LoginSms(loginUser.Mobile, loginUser.UserName);
                //更新登录信息
                this.UpdateLoginInfo(loginUser.Uid, loginUser.UserName, _LoginsNumber);
            }
            //登录后的用户状态写入
            this.BuildUserState(loginUser);
            return this._TipsInfo;
        }



        /// <summary>
        /// 登录后保存当前用户的信息状态,存入Session,Cookie等
        /// </summary>
        /// <param name="user"></param>
        private void BuildUserState(CurrentUser user)
        {
            // The token builder receives the same database context and the virtual-login flag, so
            // it knows when a login is virtual.
            var userLoginBll = new LoginingUserBLL(this._DbContext);
            //虚拟登录标识
            userLoginBll.IsVirtualLogin = IsVirtualLogin;
            userLoginBll.CreateUserToken(user);
        }

        /// <summary>
        /// 判断登录组
        /// </summary>
        /// <param name="canMemberGroupIds"></param>
        /// <param name="memberGroupId"></param>
        /// <returns></returns>
        private bool MemberGroupValide(string canMemberGroupIds, int memberGroupId)
        {
            return this.CanIds(canMemberGroupIds, memberGroupId);
        }

        /// <summary>
        /// 判断登录部门
        /// </summary>
        /// <param name="canDepartmentIds"></param>
        /// <param name="departmentId"></param>
        /// <returns></returns>
        private bool DepartmentValide(string canDepartmentIds, int departmentId)
        {
            return this.CanIds(canDepartmentIds, departmentId);
        }

        /// <summary>
        /// An empty or null list allows any id. Otherwise id 0 is refused and the id must equal one
        /// comma-separated item exactly. For example, with ids "2,5", id 5 passes and id 25 fails,
        /// because whole items are compared. Items are not trimmed, so "2, 5" does not match 5.
        /// </summary>
        private bool CanIds(string ids, int id)
        {
            if (string.IsNullOrEmpty(ids))
            {
                return true;
            }
            if (id==0)
            {
                return false;
            }
            var idstr = id.ToString();
            var list = ids.Split(',');
            return list.Contains(idstr);
        }
    }
}
