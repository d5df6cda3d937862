/*
 * Sends a six-digit code to an email address and later checks a submitted code against it. Send
 * validates the address, fills the code into the configured title and body, and mails them. Only a
 * successful send records the address and code in the base class's shared store. Validate screens
 * its input, defers to the base check and rewords that check's failure message, so it can pass
 * only after a successful Send for the same address.
 */
using ValsaLia.Common;
using ValsaLia.Utils;
using System;
using EmailHelper = ValsaLia.Common.EmailHelper;

namespace ValsaLia.BLL
{
    /// <summary>
    /// 邮件验证码
    /// </summary>
    public class EmailCodeBLL : SendCodeBaseBLL
    {

        public int Uid { get; set; }

        /// <summary>
        /// Each instance registers codes under the email send type, which the base check compares
        /// when validating.
        /// </summary>
        public EmailCodeBLL() : base(SendCodeTypeEnum.email)
        {

        }

        /// <summary>
        /// 发送邮箱验证码
        /// </summary>
        /// <param name="email"></param>
        /// <returns></returns>
        public TipsInfo Send(string email)
        {
            TipsInfo tips = new TipsInfo { State = 1, Msg = "验证码发送成功！" };
            if (!StringHelper.IsEmail(email))
            {
                tips.State = 0;
                tips.Msg = "邮箱格式错误！";
                return tips;
            }
            EmailConfig config = ConfigModelBase<EmailConfig>.Get();
            string code = CreateCode();
            // Every ${code} occurrence in the configured template is replaced, so a title such as
            // 'Code ${code}' becomes 'Code 123456'.
            string title = config.ValidateCodeEmailTitle.Replace("${code}", code);
            string content = config.ValidateCodeEmailContent.Replace("${code}", code);
            tips = EmailHelper.SendEmail(email, title, content);
            if (tips.State == 1)
            {
                // A failed send stores nothing, so any earlier code for this address stays in
                // place.
                this.Add(email, code);
            }
            return tips;
        }

        /// <summary>
        /// 验证码验证
        /// </summary>
        /// <param name="emailAccount"></param>
        /// <param name="emailCode"></param>
        /// <returns></returns>
        public override TipsInfo Validate(string emailAccount, string emailCode)
        {
            TipsInfo tips = new TipsInfo { State = 1, Msg = "验证成功！" };
            if (!StringHelper.IsEmail(emailAccount))
            {
                tips.State = 0;
                tips.Msg = "无效的邮箱账号！";
                return tips;
            }
            if (emailCode == null)
            {
                tips.State = 0;
                tips.Msg = "无效的邮件验证码！";
                return tips;
            }
            tips = base.Validate(emailAccount, emailCode);
            if (tips.State == 0)
            {
                tips.Msg = "对不起，邮件验证码输入错误！";
                return tips;
            }
            return tips;
        }
    }
}
