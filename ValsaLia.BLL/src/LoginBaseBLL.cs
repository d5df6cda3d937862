/*
 * Base login logic for site members. Nothing here assigns the protected fields, so the caller must
 * set them before any validator runs. A login flow calls ValidateSmsLogin or ValidateAccount to
 * load a pa_member row into memberData, checks that row with ValidateMemberState, and records the
 * login with UpdateLoginInfo. Results travel through the shared _TipsInfo, where State 0 marks
 * failure and Msg carries the text shown to the user. The validators add their query parameters to
 * the shared _DbContext before querying it.
 */
using System;
using System.Linq;
using ValsaLia.Utils;
using ValsaLia.Utils.ORM;
using ValsaLia.Common;

/*
 * 网站会员登录业务类
 */
namespace ValsaLia.BLL
{
    /// <summary>
    /// 会员登录基础类
    /// </summary>
    public class LoginBaseBLL
    {

        protected MemberLoginConfig _ConfigData;
        protected DataBaseContext _DbContext;
        /// <summary>
        /// Shared result object: each validator changes and returns this same instance, and
        /// ValidateSmsLogin replaces it with the result of the SMS check and of auto-registration.
        /// </summary>
        protected TipsInfo _TipsInfo;

        /// <summary>
        /// 验证短信登录
        /// </summary>
        protected TipsInfo ValidateSmsLogin(string mobile, string smsCode, string canLoginType, ref dynamic memberData)
        {
            string where = null;
            // Mobile login is allowed only when canLoginType contains "mobile" anywhere, so
            // "account,mobile" passes; the parameter is added before the SMS check so the later
            // query can use it.
            if (canLoginType.IndexOf("mobile") >= 0)
            {
                where = "[mobile]=@mobile and [mobileState]=1";
                _DbContext.AddDbParamter("mobile", mobile);
            }
            else
            {
                _TipsInfo.State = 0;
                _TipsInfo.Msg = "对不起，未开启手机登录！";
                return _TipsInfo;
            }

            SmsCodeBLL smsCodeBLL = new SmsCodeBLL();
            // The SMS result replaces _TipsInfo, so on success its state and message become the
            // baseline that the member lookup keeps.
            _TipsInfo = smsCodeBLL.Validate(mobile, smsCode);
            if (_TipsInfo.State == 0)
            {
                _TipsInfo.Description = "error";
                return _TipsInfo;
            }
            // Only a member whose mobile is marked verified (mobileState=1) matches.
            memberData = QueryToDynamic.QueryFirst(_DbContext, "pa_member", "id,username,nickName,avatar,logins,memberGroupId,departmentId,state,email,mobile,mobileState", where);

            if (memberData == null)
            {
                _TipsInfo.State = 0;
                _TipsInfo.Msg = "对不起，手机号未绑定账户或未认证！";
                _TipsInfo.Description = "error";
            }

            //当前不存在账号，自动注册账号
            if (_TipsInfo.State == 0)
            {
                MemberRegConfig regConfigData = ConfigModelBase<MemberRegConfig>.Get();
                // Auto-registration needs both OAuth2AutoReg and Open to equal 1; otherwise the
                // "not bound" failure set above is returned.
                if (regConfigData.OAuth2AutoReg == 1 && regConfigData.Open == 1)
                {
                    int defaultState = regConfigData.DefaultState;
                    int defaultMemberGroupId = regConfigData.DefaultMemberGroupId;

                    OAuth2Descriptor obj = new OAuth2Descriptor();
                    obj.Type = "mobile";
                    obj.Mobile = mobile;

                    MemberOAuth2BLL memberOAuth2BLL = new MemberOAuth2BLL();
                    // An OAuth2 record of type mobile is created before the account itself is
                    // registered.
                    memberOAuth2BLL.CreateOAuth2(mobile, obj);

                    MemberRegBLL memberRegBLL = new MemberRegBLL();
                    _TipsInfo = memberRegBLL.AutoReg(mobile, defaultState, defaultMemberGroupId, 0, 1);
                    if (_TipsInfo.State == 0)
                    {
                        return _TipsInfo;
                    }
                    // On success Data holds the new CurrentUser, whose Uid reloads the row with
                    // the same columns a normal login reads.
                    CurrentUser user = _TipsInfo.Data;
                    _DbContext.SetDbParamter("uid", user.Uid);
                    memberData = QueryToDynamic.QueryFirst(_DbContext, "pa_member", "id,username,nickName,avatar,logins,memberGroupId,departmentId,state,email,mobile,mobileState", "id=@uid");

                    if (memberData == null)
                    {
                        _TipsInfo.State = 0;
                        _TipsInfo.Msg = "对不起，账号创建失败！";
                        _TipsInfo.Description = "";
                    }
                }

            }

            return _TipsInfo;
        }
        /// <summary>
        /// 验证账号
        /// </summary>
        protected TipsInfo ValidateAccount(string account, string password, ref dynamic memberData)
        {
            string where = null;
            if (string.IsNullOrEmpty(account))
            {
                _TipsInfo.State = 0;
                _TipsInfo.Msg = "对不起，无效的账号名！";
                return _TipsInfo;
            }

            if (string.IsNullOrEmpty(password))
            {
                _TipsInfo.State = 0;
                _TipsInfo.Msg = "对不起，无效的密码！";
                return _TipsInfo;
            }
            // Strength is checked before any lookup, so a password that fails PasswordIsSecurity
            // cannot log in even if it matches.
            if (!CommonHelper.PasswordIsSecurity(password))
            {
                _TipsInfo.State = 0;
                _TipsInfo.Msg = "对不起，密码强度不满足密码安全的要求！";
                return _TipsInfo;
            }
            // The account format picks the column: mobile first, then email, each requiring its
            // verified flag, and otherwise username; an account accepted by IsEmail matches
            // [email] with emailState=1.
            if (StringHelper.IsMobile(account))
            {
                where = "[mobile]=@mobile and [mobileState]=1";
                _DbContext.AddDbParamter("mobile", account);
            }
            else if (StringHelper.IsEmail(account))
            {
                where = "[email]=@email and [emailState]=1";
                _DbContext.AddDbParamter("email", account);
            }
            else
            {
                where = "[username]=@username";
                _DbContext.AddDbParamter("username", account);
            }
            // The password is compared as its EncryptHelper.MD5 digest against the stored
            // [password] column.
            string md5 = EncryptHelper.MD5(password);
            _DbContext.AddDbParamter("password", md5);
            memberData = QueryToDynamic.QueryFirst(_DbContext, "pa_member", "id,username,nickName,avatar,logins,memberGroupId,departmentId,state,email,mobile,mobileState", where + " and [password]=@password");
            if (memberData == null)
            {
                _TipsInfo.State = 0;
                _TipsInfo.Msg = "对不起，账号或密码输入错误！";
                _TipsInfo.Description = "error";
                return _TipsInfo;
            }

            // On success _TipsInfo is returned as the caller left it; only memberData is new.
            return _TipsInfo;
        }
        /// <summary>
        /// 验证账号状态
        /// </summary>
        public static TipsInfo ValidateMemberState(int memberState)
        {
            // States map as -1 disabled, 0 under review and below -1 stopped; any positive state
            // returns this new TipsInfo untouched as the pass result.
            TipsInfo tipsInfo = new TipsInfo();
            if (memberState == -1)
            {
                tipsInfo.Msg = "对不起，当前账号已被禁用！";
                tipsInfo.State = 0;
                return tipsInfo;
            }
            else if (memberState == 0)
            {
                tipsInfo.Msg = "当前账号正在审核中，请稍后再试！";
                tipsInfo.State = 0;
                return tipsInfo;
            }
            else if (memberState < -1)
            {
                tipsInfo.Msg = "对不起，当前账号已被停用！";
                tipsInfo.State = 0;
                return tipsInfo;
            }
            return tipsInfo;
        }
        /// <summary>
        /// 更新登录信息
        /// </summary>
        public void UpdateLoginInfo(int uid, string account, int intLogins = 0)
        {
            string ip = CommonHelper.ClientIP();

            DbKeyValueList data = new DbKeyValueList();
            // The caller passes the current count, so 4 stored logins is written as 5; the default
            // 0 writes 1.
            data.Add("logins", intLogins + 1);

            data.Add("lastIp", ip);
            // Formatting and then parsing drops sub-second precision, so lastDate is stored to
            // whole seconds.
            data.Add("lastDate", DateTime.Parse(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")));

            string where = "id=@id";
            _DbContext.SetDbParamter(new { id = uid });
            DbDataBasicMethod.Update(_DbContext, "pa_member", data, where);

            // After the update, pa_member_lock rows whose username equals the account text are
            // removed.
            _DbContext.SetDbParamter(new { username = account });
            DbDataBasicMethod.Execute(_DbContext, "delete from pa_member_lock where username=@username");
        }
    }
}
