using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Mail;
using System.Text;

namespace ValsaLia.Utils
{
    /// <summary>
    /// SMTP 发信设置
    /// </summary>
    public class EmailSetting
    {
        public string UserName { get; set; }
        public string PassWord { get; set; }
        public string DisplayName { get; set; }
        public string Host { get; set; }
        public int Port { get; set; } = 25;
        public bool EnableSsl { get; set; }
    }

    /// <summary>
    /// 发送邮件（System.Net.Mail）
    /// </summary>
    public class EmailHelper
    {
        public static TipsInfo Send(EmailSetting setting, string mailTo, string mailSubject, string mailBody, string mailReply = null, string mailCC = null, IEnumerable<string> attachments = null)
        {
            var tipsInfo = new TipsInfo();
            try
            {
                using (var message = new MailMessage())
                using (var client = new SmtpClient(setting.Host, setting.Port))
                {
                    message.From = new MailAddress(setting.UserName, setting.DisplayName ?? "", Encoding.UTF8);
                    message.To.Add((mailTo ?? "").Replace(';', ','));
                    if (!string.IsNullOrEmpty(mailCC)) message.CC.Add(mailCC.Replace(';', ','));
                    if (!string.IsNullOrEmpty(mailReply)) message.ReplyToList.Add(mailReply);
                    message.Subject = mailSubject;
                    message.SubjectEncoding = Encoding.UTF8;
                    message.Body = mailBody;
                    message.BodyEncoding = Encoding.UTF8;
                    message.IsBodyHtml = true;
                    if (attachments != null)
                    {
                        foreach (var file in attachments) message.Attachments.Add(new Attachment(IOHelper.MapPath(file)));
                    }
                    client.EnableSsl = setting.EnableSsl;
                    if (!string.IsNullOrEmpty(setting.PassWord)) client.Credentials = new NetworkCredential(setting.UserName, setting.PassWord);
                    client.Send(message);
                }
            }
            catch (Exception ex) when (ex is SmtpException || ex is FormatException || ex is ArgumentException || ex is InvalidOperationException)
            {
                tipsInfo.State = 0;
                tipsInfo.Msg = ex.Message;
            }
            return tipsInfo;
        }
    }
}
