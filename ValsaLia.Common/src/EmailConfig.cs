using System.Net.Mail;
using ValsaLia.Utils;

namespace ValsaLia.Common
{
    /// <summary>
    /// 邮箱参数
    /// </summary>
    [ConfigFile("/Config/Email.config")]
    public class EmailConfig:ConfigModelBase<EmailConfig>
    {
        /// <summary>
        /// 邮箱地址——"独立邮箱"中的SMTP服务器的账号
        /// </summary>
        public string UserName { get; set; }
        /// <summary>
        /// 邮箱密码——"独立邮箱"中的SMTP服务器的密码
        /// </summary>
        public string PassWord { get; set; }
        /// <summary>
        /// 发件人名称
        /// </summary>
        public string DisplayName { get; set; }
        /// <summary>
        /// 发送服务器
        /// </summary>
        public string Host { get; set; }
        /// <summary>
        /// 端口  25,  456,587
        /// </summary>
        public string Port { get; set; }
        /// <summary>
        /// 是否开启TLS/SSL 加密连接
        /// </summary>
        public string EnableSsl { get; set; }
        /// <summary>
        /// 邮件签名
        /// </summary>
        public string Sign { get; set; }
        /// <summary>
        /// 验证码邮件标题
        /// </summary>
        public string ValidateCodeEmailTitle { get; set; }
        /// <summary>
        /// 验证码邮件内容
        /// </summary>
        public string ValidateCodeEmailContent { get; set; }
    }
}
