using ValsaLia.Utils;

namespace ValsaLia.Common
{
    /// <summary>
    /// 会员登录配置文件
    /// </summary>
    [ConfigFile("/Config/MemberLogin.config")]
    public class MemberLoginConfig : ConfigModelBase<MemberLoginConfig>
    {
        /// <summary>
        /// 启用会员登录
        /// </summary>
        public int Open { get; set; }

        /// <summary>
        /// 可登录用户类型
        /// </summary>
        public string LoginType { get; set; }

        /// <summary>
        /// 开启登录验证码
        /// </summary>
        public int VerificationCode { get; set; }

        /// <summary>
        /// 发送邮件
        /// </summary>
        public int SendEmail { get; set; }

        /// <summary>
        /// 发送短信
        /// </summary>
        public int SendSms { get; set; }

        /// <summary>
        /// 邮件发送标题
        /// </summary>
        public string EmailTitle { get; set; }

        /// <summary>
        /// 邮件发送内容
        /// </summary>
        public string EmailContent { get; set; }

        /// <summary>
        /// 短信模板ID
        /// </summary>
        public string SmsTemplateCode { get; set; }

        /// <summary>
        /// 允许登录的会员组
        /// </summary>
        public string MemberGroupIds { get; set; }

        /// <summary>
        /// 允许登录的管理员组
        /// </summary>
        public string DepartmentIds { get; set; }
    }
}
