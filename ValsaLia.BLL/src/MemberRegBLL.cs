/*
 * Registers members from form data, either through manual sign-up or through automatic
 * registration from a cached OAuth2 descriptor. AutoReg takes the descriptor out of the cache,
 * builds a form from it and calls Reg with isAutoReg set. Reg checks the member group, the user
 * name and the password in that order. It then inserts the member through AddBLL, fills in a
 * generated name if none was given, sends notices and binds email or mobile. When the default
 * state is enabled, it can also log the user in right away.
 */
using ValsaLia.Common;
using ValsaLia.Utils;
using ValsaLia.Utils.ORM;
using System;
using System.Collections.Specialized;
using System.Web;

namespace ValsaLia.BLL
{
    /// <summary>
    /// Handles member registration.
    /// </summary>
    public class MemberRegBLL
    {
        /// <summary>
        /// Returns a TipsInfo whose State is 0 with a message on any failed check. On success its
        /// Data holds the registered user, except in the auto-registration case with a non-enabled
        /// state, described below.
        /// </summary>
        public TipsInfo Reg(NameValueCollection form, int defaultState, byte emailState, byte mobileState, bool isAutoReg = false)
        {
            MvcControllerContext mvcContext = new MvcControllerContext(null);
            TipsInfo tipsinfo = mvcContext.TipsInfo;

            // NameValueCollection keys are case-insensitive by default, so "username" here also
            // finds the "userName" that AutoReg sets.
            string userName = form["username"];
            string password = form["password"];
            MemberBLL mbll = new MemberBLL(mvcContext.DbContext);
            DateTime now = DateTime.Now;
            #region 会员组判断
            int membergroupId = StringHelper.Format<int>(form["memberGroupId"]);
            MemberGroupBLL membergroupbll = new MemberGroupBLL(mvcContext.DbContext);
            bool regright = membergroupbll.CanReg(membergroupId);
            if (!regright)
            {
                tipsinfo.State = 0;
                tipsinfo.Msg = string.Format("用户组(membergroupId={0})不存在或未开放注册!", membergroupId);
                return tipsinfo;
            }
            #endregion
            #region 判断有无用户名

            int uid = 0;
            bool exitsUserName = false;
            // Manual registration always validates the user name. Auto-registration validates it
            // only when the descriptor supplied one, and otherwise a name is generated after the
            // insert.
            if ((isAutoReg && !string.IsNullOrEmpty(userName)) || !isAutoReg)
            {
                userName = userName?.Trim();
                form["userName"] = userName;
                if (string.IsNullOrEmpty(userName))
                {
                    tipsinfo.State = 0;
                    tipsinfo.Msg = "对不起，无效的用户名!";
                    return tipsinfo;
                }

                if (!StringHelper.IsUserName(userName))
                {
                    tipsinfo.State = 0;
                    tipsinfo.Msg = "对不起，用户名不能包含特殊符号!";
                    return tipsinfo;
                }

                // Names starting with "u_" are refused because generated names use that prefix.
                if (userName.StartsWith("u_", StringComparison.OrdinalIgnoreCase))
                {
                    tipsinfo.State = 0;
                    tipsinfo.Msg = "对不起，用户名不能以u_开头!";
                    return tipsinfo;
                }
                // For auto-registration, an existing name means the existing account's uid is
                // reused. No insert follows, and the flow goes straight on to fetching and
                // possibly logging in that user.
                if (mbll.IsExists(userName))
                {
                    if (isAutoReg)
                    {
                        uid = mbll.GetUid(userName);
                        exitsUserName = true;
                    }
                    else
                    {
                        tipsinfo.State = 0;
                        tipsinfo.Msg = "对不起，此用户名已经被注册，请更换用户名!";
                        return tipsinfo;
                    }
                }
            }
            #endregion
            #region 是否需要密码安全判断

            // From here on, the password variable keeps the trimmed plain text, while the form
            // gets the MD5 hash.
            password = password?.Trim();

            // The same rule as for the user name applies: an auto-registration without a password
            // skips the strength check and the hashing.
            if ((isAutoReg && !string.IsNullOrEmpty(password)) || !isAutoReg)
            {
                if (string.IsNullOrEmpty(password))
                {
                    tipsinfo.State = 0;
                    tipsinfo.Msg = "对不起，无效的账号密码!";
                    return tipsinfo;
                }

                if (!CommonHelper.PasswordIsSecurity(password))
                {
                    tipsinfo.State = 0;
                    tipsinfo.Msg = "对不起，密码强度不满足密码安全的要求！";
                    return tipsinfo;
                }
                form["password"] = EncryptHelper.MD5(password);
            }

            #endregion
            #region 新增
            // The insert runs for every manual registration and for every auto-registration whose
            // name was not already taken.
            if (!exitsUserName)
            {
                //新增会员  
                string ip = CommonHelper.ClientIP();
                form["regIp"] = ip;
                form["LastIp"] = ip;
                string date = now.ToString("yyyy-MM-dd HH:mm:ss");
                form["regDate"] = date;
                form["lastDate"] = date;
                form["logins"] = "0";
                form["isAdmin"] = "0";
                form["state"] = defaultState.ToString();
                form["emailState"] = emailState.ToString();
                form["mobileState"] = mobileState.ToString();
                mvcContext.Data = form;
                mvcContext.Table = "pa_member";
                mvcContext.IncludeAttachments = true;
                mvcContext.IncludeCustomField = true;
                AddBLL add = new AddBLL();
                tipsinfo = add.Add(mvcContext);
                if (tipsinfo.State == 0)
                {
                    return tipsinfo;
                }
                // DetailId carries the id of the row that AddBLL just inserted.
                uid = mvcContext.DetailId;
                if (isAutoReg && string.IsNullOrEmpty(userName))
                {
                    // Examples: uid 42 becomes "u_10042", and uid 12345 becomes "u_12345".
                    if (uid < 10000)
                    {
                        userName = "u_" + (10000 + uid);
                    }
                    else
                    {
                        userName = string.Format("u_{0}", uid);
                    }
                    mvcContext.DbContext.SetDbParamter("uid", uid);
                    DbDataBasicMethod.Update(mvcContext.DbContext, mvcContext.Table, "username", userName, "id=@uid");
                }
                // The notices receive the plain password, which may be null when auto-registering
                // without one.
                SendMemberNoticeBLL sendbll = new SendMemberNoticeBLL();
                //发送注册邮件通知
                sendbll.RegEmail(form["email"], userName, password);
                //发送注册短信通知
                sendbll.RegSms(form["mobile"], userName, password);
                //绑定邮箱
                if (emailState == 1)
                {
                    mbll.BindEmail(form["email"], uid);
                }
                //绑定手机
                if (mobileState == 1)
                {
                    mbll.BindMobile(form["mobile"], uid);
                }
            }
            #endregion
            // The user is read back from the database, so Data reflects the stored row, including
            // any generated name.
            CurrentUser user = mbll.GetUser(uid);//获取用户数据
            tipsinfo.Data = user;
            #region 判断是否直接登录
            if (defaultState == (int)UserState.Enable)
            {
                MemberRegConfig memberConfig = ConfigModelBase<MemberRegConfig>.Get();
                // With an enabled default state, auto-registration always logs in. Manual
                // registration logs in only when RegSuccessLogin is 1.
                if ((memberConfig.RegSuccessLogin == 1) | isAutoReg)
                {
                    #region 记录登录信息
                    MemberLoginBLL loginbll = new MemberLoginBLL(mvcContext.DbContext);
                    loginbll.UpdateLoginInfo(user.Uid, user.UserName);
                    LoginingUserBLL loginingbll = new LoginingUserBLL(mvcContext.DbContext);
                    loginingbll.CreateUserToken(user);
                    string url = "";
                    if (HttpContext.Current != null)
                    {
                        url = HttpContext.Current.Request.RawUrl;
                    }
                    if (isAutoReg)
                    {
                        if (exitsUserName)
                        {
                            LogHelper.SaveLog(WebLogTypeEnum.Login, "用户" + user.UserName + "通过OAuth2授权，自动登录成功", user, url, CommonHelper.ClientIP());
                        }
                        else
                        {
                            LogHelper.SaveLog(WebLogTypeEnum.Login, "用户" + user.UserName + "通过OAuth2授权，自动注册并登录成功", user, url, CommonHelper.ClientIP());
                        }
                    }
                    else
                    {
                        LogHelper.SaveLog(WebLogTypeEnum.Login, "用户" + user.UserName + "注册，并登录成功", user, url, CommonHelper.ClientIP());
                    }

                    #endregion
                }
            }
            else
            {
                // The TipsInfo from ValidateMemberState replaces the one that carried the user, so
                // this path's result comes from that check.
                if (isAutoReg)
                {
                    tipsinfo = LoginBaseBLL.ValidateMemberState(defaultState);
                }
            }
            #endregion
            return tipsinfo;
        }
        /// <summary>
        /// 自动注册会员
        /// </summary>
        /// <param name="openId"></param>
        /// <param name="defaultState">默认状态1开启</param>
        /// <param name="membergroupId"></param>
        /// <param name="emailState">邮箱状态</param>
        /// <param name="mobileState">手机</param>
        /// <returns></returns>
        public TipsInfo AutoReg(string openId, int defaultState, int membergroupId, byte emailState = 0, byte mobileState = 0)
        {
            TipsInfo tipsinfo = new TipsInfo();
            // Fails before touching the cache when openId is null or empty.
            if (string.IsNullOrEmpty(openId))
            {
                tipsinfo.State = 0;
                tipsinfo.Msg = "无效的openId!";
                return tipsinfo;
            }
            MemberOAuth2BLL bll = new MemberOAuth2BLL();
            OAuth2Descriptor desc = bll.GetOAuth2(openId);
            if (desc == null)
            {
                tipsinfo.State = 0;
                tipsinfo.Msg = "openId对应的授权(OAuth2Descriptor)超时或不存在!";
                return tipsinfo;
            }

            // The descriptor is removed as soon as it is read, so the same openId cannot register
            // twice within the cache window.
            bll.RemoveOAuth2(openId);

            NameValueCollection form = new NameValueCollection();
            string guid = StringHelper.NewGuid("N");
            // These keys are what Reg reads: it trims and validates userName, and it hashes
            // password only when one is present.
            form["userName"] = desc.Username;
            form["password"] = desc.Password;
            form["email"] = desc.Email;
            form["mobile"] = desc.Mobile;
            form["sex"] = desc.Sex.ToString();
            form["nickName"] = desc.Nickname;
            form["Country"] = desc.Country;
            form["Province"] = desc.Province;
            form["City"] = desc.City;
            form["avatar"] = desc.HeadImage;
            form["memberGroupId"] = membergroupId.ToString();
            form["guid"] = guid; //标记唯一guid
            tipsinfo = Reg(form, defaultState, emailState, mobileState, true);
            return tipsinfo;
        }
    }
}
