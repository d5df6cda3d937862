/*
 * Sends optional login and registration notices by email and SMS, each controlled by its own
 * config section. Every method reads its config, checks the address or mobile format, and sends
 * only when the switch equals 1 and the templates it needs are non-empty. Email text passes
 * through ReplaceKeyWord, while SMS sends named values serialized by JsonHelper to the configured
 * template. Each send runs on a background task that the caller does not wait for.
 */
using ValsaLia.Common;
using ValsaLia.Utils;
using ValsaLia.Utils.ORM;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using EmailHelper = ValsaLia.Common.EmailHelper;
using SmsHelper = ValsaLia.Common.SmsHelper;

namespace ValsaLia.BLL
{
    /// <summary>
    /// 会员中心消息通知
    /// </summary>
    public class SendMemberNoticeBLL
    {

        /// <summary>
        /// 登录邮件通知
        /// </summary>
        /// <param name="email"></param>
        /// <param name="username"></param>
        public void LoginEmail(string email, string username)
        {
            var config = ConfigModelBase<MemberLoginConfig>.Get();
            // A malformed address returns silently; none of these methods reports a result or
            // error to the caller.
            if (!StringHelper.IsEmail(email))
            {
                return;
            }
            int sendEmail = config.SendEmail;
            string sendEmailTitle = config.EmailTitle;
            string sendEmailContent = config.EmailContent;

            // A switch value other than 1, or an empty title or body, sends nothing.
            if (sendEmail == 1 && !string.IsNullOrEmpty(sendEmailTitle) &&
                !string.IsNullOrEmpty(sendEmailContent))
            {
                sendEmailTitle = ReplaceKeyWord(sendEmailTitle, username);
                sendEmailContent = ReplaceKeyWord(sendEmailContent, username);
                // The task is neither awaited nor kept, so this method returns before the mail is
                // sent and the TipsInfo it produces, or any exception, is not seen by the caller.
                Task.Run(() =>
                {
                    return EmailHelper.SendEmail(email, sendEmailTitle, sendEmailContent);
                });
            }
        }



        /// <summary>
        /// 登录短信通知
        /// </summary>
        /// <param name="mobile"></param>
        /// <param name="username"></param>
        public void LoginSms(string mobile, string username)
        {
            var config = ConfigModelBase<MemberLoginConfig>.Get();
            if (!StringHelper.IsMobile(mobile))
            {
                return;
            }

            int sendSms = config.SendSms;
            string smsTemplateCode = config.SmsTemplateCode;
            // Login SMS needs only the switch and a template code, and passes a single username
            // value.
            if (sendSms == 1 && !string.IsNullOrEmpty(smsTemplateCode))
            {
                Dictionary<string, string> dic = new Dictionary<string, string>
                {
                    { "username", username},
                };
                var paramString = JsonHelper.JsonParse(dic);
                // As with email, the send runs in the background and its outcome is discarded.
                Task.Run(() =>
                {
                    SmsHelper.SendSms(mobile, smsTemplateCode, paramString);
                });
            }
        }

        /// <summary>
        /// 注册邮件通知
        /// </summary>
        /// <param name="email"></param>
        /// <param name="username"></param>
        /// <param name="password"></param>
        public void RegEmail(string email, string username, string password)
        {
            var config = ConfigModelBase<MemberRegConfig>.Get();

            if (!StringHelper.IsEmail(email))
            {
                return;
            }
            int sendEmail = config.SendEmail;
            string sendEmailTitle = config.EmailTitle;
            string sendEmailContent = config.EmailContent;

            if (sendEmail == 1 && !string.IsNullOrEmpty(sendEmailTitle) &&
                !string.IsNullOrEmpty(sendEmailContent))
            {
                // Registration templates may also use ${password}; the login methods pass no
                // password, so there the placeholder is left as written.
                sendEmailTitle = ReplaceKeyWord(sendEmailTitle, username, password);
                sendEmailContent = ReplaceKeyWord(sendEmailContent, username, password);
                Task.Run(() =>
                {
                    return EmailHelper.SendEmail(email, sendEmailTitle, sendEmailContent);
                });
            }
        }

        /// <summary>
        /// 注册短信通知
        /// </summary>
        /// <param name="mobile"></param>
        /// <param name="username"></param>
        /// <param name="password"></param>
        public void RegSms(string mobile, string username, string password)
        {
            var config = ConfigModelBase<MemberRegConfig>.Get();
            if (!StringHelper.IsMobile(mobile))
            {
                return;
            }
            int sendSms = config.SendSms;
            string SmsTemplateCode = config.SmsTemplateCode;
            if (sendSms == 1 && !string.IsNullOrEmpty(SmsTemplateCode))
            {
                // Registration SMS passes both username and password under those keys.
                Dictionary<string, string> dic = new Dictionary<string, string>
                {
                    { "username", username},
                    { "password", password}
                };
                var paramString = JsonHelper.JsonParse(dic);
                Task.Run(() =>
                {
                    SmsHelper.SendSms(mobile, SmsTemplateCode, paramString);
                });
            }
        }

        /// <summary>
        /// 替换关键字
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        private string ReplaceKeyWord(string str, string userName, string password = null)
        {
            // Each placeholder is replaced at every occurrence, so 'Hi ${username}' for user ann
            // becomes 'Hi ann'.
            str = str.Replace("${username}", userName);
            // A null password leaves ${password} untouched, which is the login case.
            if (password != null)
            {
                str = str.Replace("${password}", password);
            }
            // The time, in yyyy-MM-dd HH:mm:ss form, is taken when the template is filled, before
            // the background send starts.
            str = str.Replace("${datetime}", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            return str;
        }
    }
}
