/*
 * Builds login-related URLs from the SystemConfig domain settings, using the admin or member
 * domain when one is configured.
 */
using System;
using System.Web;

namespace ValsaLia.Utils
{
    /// <summary>
    /// 会员系统
    /// </summary>
    public class UserApiHelper
    {

        public static string UserTokenApi(bool isAdmin, string domain = null)
        {
            SystemConfig systemConfig = SystemConfig.Get();
            // When no domain is passed, the Domain app setting is used, replaced by AdminDomain or
            // MemberDomain when that value is non-empty. A result that is still empty falls back
            // to the current request's domain.
            if (domain == null)
            {
                domain = systemConfig.Domain;
                string adminDomain = systemConfig.AdminDomain;
                string memberDomain = systemConfig.MemberDomain;

                if (isAdmin)
                {
                    if (!string.IsNullOrEmpty(adminDomain))
                    {
                        domain = adminDomain;
                    }
                }
                else
                {
                    if (!string.IsNullOrEmpty(memberDomain))
                    {
                        domain = memberDomain;
                    }
                }
            }
           
            if (string.IsNullOrEmpty(domain))
            {
                domain = RequestUrlHelper.GetDomain();
            }
            // A trailing slash is ensured before the suffix, so D becomes D/e/GetUserToken/
            // whether or not D already ended with a slash.
            if (!domain.EndsWith("/"))
            {
                domain += "/";
            }
            return domain + "e/GetUserToken/";
        }

        /// <summary>
        /// 根据登录者系统及自定义域名获取登录页路径
        /// </summary>
        /// <param name="isAdmin">登录者是否为管理平台</param>
        public static string LoginUrl(bool isAdmin = false, SystemConfig systemConfig = null)
        {
            if (systemConfig == null)
            {
                systemConfig = SystemConfig.Get();
            }
            string domain = systemConfig.Domain;
            string aDomain = systemConfig.AdminDomain;
            string mDomain = systemConfig.MemberDomain;
            string login;
            // A configured AdminDomain or MemberDomain replaces the whole result, path included.
            // Otherwise the path is appended to Domain with a slash, so Domain D and AdminPath P
            // give D/P.
            if (isAdmin)
            {
                login = domain + "/" + systemConfig.AdminPath;
                if (!string.IsNullOrEmpty(aDomain)) 
                {
                    login = aDomain;
                }
            }
            else
            {
                login = domain + "/Member";
                if (!string.IsNullOrEmpty(mDomain))
                {
                    login = mDomain;
                }
            }
            return login;
        }
    }
}
