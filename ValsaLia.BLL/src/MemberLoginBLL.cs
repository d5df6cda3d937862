/*
 * Authenticates front-end members and builds their login state. Login takes a posted form through
 * either SMS quick login or account and password, with an optional mobile second factor; AutoLogin
 * takes a cached OAuth2 openId instead. Both paths check the member's state, then call
 * LoginedHandle. LoginedHandle applies the group and department allow-lists, sends notices,
 * updates login info and creates the user token. The steps pass data through shared fields:
 * _TipsInfo carries each step's result, and _LoginsNumber carries the stored login count from the
 * member record to UpdateLoginInfo.
 */
using ValsaLia.Common;
using ValsaLia.Utils;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;

namespace ValsaLia.BLL
{
    /// <summary>
    /// 前台会员登录
    /// </summary>
    public class MemberLoginBLL : LoginBaseBLL
    {
        /// <summary>
        /// 是否虚拟登录,用此设置判断是否增加管理员的登录次数
        /// </summary>
        public bool IsVirtualLogin { get; set; }

        /// <summary>
        /// Set from the member record's Logins column by Login or AutoLogin just before
        /// LoginedHandle, which passes it to UpdateLoginInfo.
        /// </summary>
        private int _LoginsNumber;

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="dbContext">数据库</param>
        public MemberLoginBLL(ValsaLia.Utils.ORM.DataBaseContext dbContext)
        {
            // AutoLogin uses this context; Login replaces it with the request's own context.
            this._DbContext = dbContext;
        }

        /// <summary>
        /// 前台会员登录
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        public TipsInfo Login(MvcControllerContext context)
        {
            // Login adopts the request's tips object and database context, so the base-class
            // helpers it calls work against the same request.
            this._TipsInfo = context.TipsInfo;
            this._DbContext = context.DbContext;
            NameValueCollection form = context.Data;

            // This flag picks the branch: SMS quick login by mobile and code, or account and
            // password.
            bool isSmsLogin = StringHelper.Format<bool>(form["SmsLogin"], "");
            //登录配置
            MemberLoginConfig configData = ConfigModelBase<MemberLoginConfig>.Get();
            this._ConfigData = configData;
            string loginType = configData.LoginType;
            // Filled through ref by ValidateSmsLogin or ValidateAccount; its State, Logins and
            // profile columns are read later, so the code relies on it being set whenever
            // validation returns a non-zero State.
            dynamic item = null;
            string userName = StringHelper.Format<string>(form["account"], "");

            SystemConfig systemConfig = ConfigModelBase<SystemConfig>.Get();
            if (isSmsLogin)//短信快速登录
            {
                userName = StringHelper.Format<string>(form["mobile"], "");
                //兼容性处理
                if (systemConfig.LoginBase64Encrypt.Contains("member"))
                {
                    // When LoginBase64Encrypt contains "member", the client sends login fields
                    // Base64 encoded, so they are decoded before any check; the blank check below
                    // runs on the decoded value.
                    userName = StringHelper.Base64Decode(userName);
                }
                if (string.IsNullOrWhiteSpace(userName))
                {
                    this._TipsInfo.State = 0;
                    this._TipsInfo.Msg = "手机号填写错误！";
                    return this._TipsInfo;
                }
                string smscode = StringHelper.Format<string>(form["SmsCode"], "");
                // The validator's result replaces _TipsInfo, so its message is what the caller
                // sees on failure.
                this._TipsInfo = ValidateSmsLogin(userName, smscode, loginType, ref item);
                if (this._TipsInfo.State == 0)
                {
                    return this._TipsInfo;
                }
            }
            else
            {
                // Password is decoded under the same setting as the account so both reach
                // ValidateAccount in plain form.
                string pwd = StringHelper.Format<string>(form["password"], "");
                if (systemConfig.LoginBase64Encrypt.Contains("member"))
                {
                    userName = StringHelper.Base64Decode(userName);
                    pwd = StringHelper.Base64Decode(pwd);
                }
                //账号密码登录
                this._TipsInfo = ValidateAccount(userName, pwd, ref item);
                if (this._TipsInfo.State == 0)
                {
                    return this._TipsInfo;
                }

                // The second factor runs only after the password passed and only when TwoFA is
                // "mobile". It needs a well-formed mobile, a match with the bound mobile if one is
                // stored, and a valid SMS code, checked in that order.
                if (configData.TwoFA == "mobile")
                {
                    //进行2FA验证
                    string inputMobile = StringHelper.Format<string>(form["mobile"], "");
                    //兼容性处理
                    if (systemConfig.LoginBase64Encrypt.Contains("member"))
                    {
                        inputMobile = StringHelper.Base64Decode(inputMobile);
                    }

                    string sqlMobile = item.Mobile;
                    string inputSmsCode = StringHelper.Format<string>(form["SmsCode"], "");
                    SmsCodeBLL api = new SmsCodeBLL();

                    if (!StringHelper.IsMobile(inputMobile))
                    {
                        this._TipsInfo.State = 0;
                        this._TipsInfo.Msg = "手机号填写错误！";
                        return this._TipsInfo;
                    }
                    // If the account has no stored mobile, any well-formed number is accepted as
                    // long as its code validates; a stored mobile must match the input exactly.
                    if (!string.IsNullOrEmpty(sqlMobile) && !sqlMobile.Equals(inputMobile))
                    {
                        this._TipsInfo.State = 0;
                        this._TipsInfo.Description = "error";
                        this._TipsInfo.Msg = "手机号和当前账号绑定的手机不匹配！";
                        return this._TipsInfo;
                    }

                    // Validate's result replaces _TipsInfo; on failure Description is set to
                    // "error" like the mismatch case above.
                    this._TipsInfo = api.Validate(inputMobile, inputSmsCode);
                    if (this._TipsInfo.State == 0)
                    {
                        this._TipsInfo.Description = "error";
                        return this._TipsInfo;
                    }
                    // Reached only after a successful code check; a failed attempt leaves the
                    // record in place.
                    api.Remove(inputMobile);//验证后删除掉短信记录

                }
            }

            // The quick-login SMS record is removed here, after the code check and before the
            // state check; the second-factor code is removed right after its own check.
            if (isSmsLogin)
            {
                // In the SMS branch userName holds the decoded mobile, so this removes the record
                // for the number the code was checked against.
                SmsCodeBLL api = new SmsCodeBLL();
                api.Remove(userName);//验证后删除掉短信记录
            }

            //处理账号状态
            this._TipsInfo = ValidateMemberState((int)item.State);
            if (this._TipsInfo.State == 0)
            {
                return this._TipsInfo;
            }


            //登录成功
            CurrentUser loginUser = new CurrentUser();
            // Copies the record into the session user; the login count is kept separately for
            // UpdateLoginInfo.
            this._LoginsNumber = item.Logins;
            loginUser.UserName = item.Username;
            loginUser.Uid = item.Id;
            loginUser.MemberGroupId = item.MemberGroupId;
            loginUser.DepartmentId = item.DepartmentId;
            loginUser.Email = item.Email;
            loginUser.Mobile = item.Mobile;
            loginUser.NickName = item.NickName;
            loginUser.Avatar = item.Avatar;
            this._TipsInfo = LoginedHandle(loginUser, configData);
            return this._TipsInfo;
        }

        /// <summary>
        /// Auth2快速通道登录
        /// </summary>
        /// <param name="openId"></param>
        /// <returns></returns>
        public TipsInfo AutoLogin(string openId)
        {
            // A fresh tips object, unlike Login, which reuses the request's; the database context
            // is the one given to the constructor.
            this._TipsInfo = new TipsInfo();

            if (string.IsNullOrEmpty(openId))
            {
                this._TipsInfo.State = 0;
                this._TipsInfo.Msg = "无效的OpenId!";
                return _TipsInfo;
            }

            MemberOAuth2BLL OAuth2BLL = new MemberOAuth2BLL();
            var oAuth2Des = OAuth2BLL.GetOAuth2(openId);
            if (oAuth2Des == null)
            {
                this._TipsInfo.State = 0;
                this._TipsInfo.Msg = "openId对应的授权(OAuth2Descriptor)超时或不存在!";
                return _TipsInfo;
            }

            int id = oAuth2Des.Uid;
            if (id <= 0)
            {
                this._TipsInfo.State = 0;
                this._TipsInfo.Msg = "OAuth2Descriptor对象的Uid属性未设置!";
                return _TipsInfo;
            }
            // The descriptor is removed once its Uid is known to be positive, before the member
            // lookup. A missing member or a blocked state after this point still uses up the
            // openId.
            OAuth2BLL.RemoveOAuth2(openId);//删除缓存的授权

            //登录配置
            MemberLoginConfig configData = ConfigModelBase<MemberLoginConfig>.Get();
            this._ConfigData = configData;

            CurrentUser loginUser = new CurrentUser();//记录用户数据,给登录记录使用
            this._DbContext.SetDbParamter("id", id);
            // Parameterized lookup by id; it selects only the columns copied into CurrentUser plus
            // logins and state.
            dynamic item = ValsaLia.Utils.ORM.QueryToDynamic.QueryFirst(this._DbContext, "pa_member", "id,nickName,avatar,username,logins,memberGroupId,departmentId,state,email,mobile", "[id]=@id");
            if (item != null)
            {
                this._LoginsNumber = item.Logins;
                loginUser.UserName = item.Username;
                loginUser.Uid = item.Id;
                loginUser.MemberGroupId = item.MemberGroupId;
                loginUser.DepartmentId = item.DepartmentId;
                loginUser.Email = item.Email;
                loginUser.Mobile = item.Mobile;
                loginUser.NickName = item.NickName;
                loginUser.Avatar = item.Avatar;
            }
            else
            {
                // A descriptor can point at a member id that no longer has a row; this is reported
                // as a failure rather than logging in.
                this._TipsInfo.Msg = "OAuth2Descriptor对应的用户不存在或已被删除！";
                this._TipsInfo.State = 0;
                return this._TipsInfo;
            }

            //处理账号状态
            this._TipsInfo = ValidateMemberState((int)item.State);
            if (this._TipsInfo.State == 0)
            {
                return this._TipsInfo;
            }

            //登录成功
            this._TipsInfo = LoginedHandle(loginUser, configData);
            return this._TipsInfo;
        }

        /// <summary>
        /// 处理登录成功后的记录
        /// </summary>
        private TipsInfo LoginedHandle(CurrentUser loginUser, MemberLoginConfig configData)
        {
            //验证登录集合
            if (loginUser.MemberGroupId == 0)
            {
                // Group 0 is rejected up front because CanIds returns true for an empty allow-list
                // and would otherwise let an ungrouped member through.
                this._TipsInfo.Msg = "对不起，当前用户还未分组，请联系管理员处理！";
                this._TipsInfo.State = 0;
                return this._TipsInfo;
            }
            if (!MemberGroupValide(configData.MemberGroupIds, loginUser.MemberGroupId))
            {
                this._TipsInfo.Msg = "对不起，只允许特定的用户组登录！";
                this._TipsInfo.State = 0;
                return this._TipsInfo;
            }
            if (!DepartmentValide(configData.DepartmentIds, loginUser.DepartmentId))
            {
                this._TipsInfo.Msg = "对不起，只允许特定的部门用户登录！";
                this._TipsInfo.State = 0;
                return this._TipsInfo;
            }
            // Success is recorded before notices and token creation; Data carries the CurrentUser
            // back to the caller.
            this._TipsInfo.Msg = "登录成功！";
            this._TipsInfo.State = 1;
            this._TipsInfo.Data = loginUser;

            // A virtual login skips the email and SMS notices and the login-count update, but
            // still gets a token below.
            if (!IsVirtualLogin)
            {
                //发送邮件和短信
                SendMemberNoticeBLL snBLL = new SendMemberNoticeBLL();
                snBLL.LoginEmail(loginUser.Email, loginUser.UserName);
                snBLL.LoginSms(loginUser.Mobile, loginUser.UserName);
                this.UpdateLoginInfo(loginUser.Uid, loginUser.UserName, this._LoginsNumber);//根据配置信息更新登录状态            
            }
            // Runs for real and virtual logins alike, after the tips object already holds the
            // success result.
            this.BuildUserState(loginUser);
            return this._TipsInfo;
        }

        /// <summary>
        /// 维护用户状态
        /// </summary>
        private void BuildUserState(CurrentUser user)
        {
            LoginingUserBLL ssBLL = new LoginingUserBLL(this._DbContext);
            ssBLL.IsVirtualLogin = this.IsVirtualLogin;
            // The token is built with the current _DbContext and the same IsVirtualLogin setting.
            ssBLL.CreateUserToken(user);
        }

        private bool MemberGroupValide(string canMemberGroupIds, int memberGroupId)
        {
            return CanIds(canMemberGroupIds, memberGroupId);
        }

        /// <summary>
        /// 判断是否有权限登录
        /// </summary>
        /// <param name="canDepartmentIds">配置中可以登陆的部门集合</param>
        /// <param name="departmentId">用户</param>
        /// <returns></returns>
        private bool DepartmentValide(string canDepartmentIds, int departmentId)
        {
            return CanIds(canDepartmentIds, departmentId);
        }

        private bool CanIds(string ids, int id)
        {
            // An empty or null allow-list means no restriction.
            if (string.IsNullOrEmpty(ids)) { return true; }


            // With a list configured, an unset id of 0 never qualifies.
            if (id == 0)
            {
                return false;
            }

            // Matches whole comma-separated entries as strings. For example, with "1,3,12", id 3
            // gives true and id 2 gives false, since "12" is not split further.
            return ids.Split(',').Contains(id.ToString());
        }
    }
}
