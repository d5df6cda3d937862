/*
 * Sends an email with SMTP settings read from the stored email configuration. The configured
 * signature is appended to the body, and the result comes from the utility-level sender.
 */
using System.Collections.Generic;
using System.Net.Mail;
using ValsaLia.Utils;

namespace ValsaLia.Common
{
    public class EmailHelper
    {
        /// <summary>
        /// 发送邮件
        /// </summary>
        public static TipsInfo SendEmail(string mailTo, string mailSubject, string mailBody, string mailReply = null, string mailCC = null, IEnumerable<string> attachments = null)
        {
            EmailSetting emailSetting = new EmailSetting();
            var systemConfigEmail = ConfigModelBase<EmailConfig>.Get();
            emailSetting.UserName = systemConfigEmail.UserName;
            emailSetting.PassWord = systemConfigEmail.PassWord;
            emailSetting.DisplayName = systemConfigEmail.DisplayName;
            emailSetting.Host = systemConfigEmail.Host;
            // Port and EnableSsl are cast to object so the Format extension converts them to int
            // and bool, whatever type the configuration holds.
            emailSetting.Port = ((object)systemConfigEmail.Port).Format<int>();
            emailSetting.EnableSsl = ((object)systemConfigEmail.EnableSsl).Format<bool>();
            string sign = systemConfigEmail.Sign;
            // The signature follows the body directly, with no separator added here. A null
            // signature leaves the body unchanged, because string concatenation treats null as
            // empty.
            mailBody = mailBody + sign;
            return Utils.EmailHelper.Send(emailSetting, mailTo, mailSubject, mailBody, mailReply, mailCC, attachments);
        }
    }
}
