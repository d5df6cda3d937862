using ValsaLia.Utils;

namespace ValsaLia.Common
{
    /// <summary>
    /// 会员注册配置文件
    /// </summary>
    [ConfigFile("/Config/MemberReg.config")]
    public class MemberRegConfig : ConfigModelBase<MemberRegConfig>
    {
        /// <summary>
        /// 开启会员注册
        /// </summary>
        public int Open { get; set; }

        /// <summary>
        /// 默认状态
        /// </summary>
        public int DefaultState { get; set; }

        /// <summary>
        /// 默认会员组
        /// </summary>
        public int DefaultMemberGroupId { get; set; }

        /// <summary>
        /// 手机号字段设置
        /// </summary>
        public int MobileFieldSet { get; set; }

        /// <summary>
        /// 邮箱字段设置
        /// </summary>
        public int EmailFieldSet { get; set; }

        /// <summary>
        /// 手机号是否唯一
        /// </summary>
        public int MobileOnlyOne { get; set; }

        /// <summary>
        /// 邮箱是否唯一
        /// </summary>
        public int EmailOnlyOne { get; set; }

        /// <summary>
        /// 注册完成登录
        /// </summary>
        public int RegSuccessLogin { get; set; }

        /// <summary>
        /// OAuth2登录自动注册
        /// </summary>
        public int OAuth2AutoReg { get; set; }

        /// <summary>
        /// 开启注册自定义字段
        /// </summary>
        public int ShowCustomField { get; set; }

        /// <summary>
        /// 开启注册验证码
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
        /// 会员注册协议
        /// </summary>
        public string MemberRegAgreement
        {
            // The agreement is read from its own file on every access instead of being stored with
            // the rest of this config, so edits to that file take effect without reloading this
            // object.
            get
            {
                // Reads the content node of the agreement file; the last argument's meaning
                // depends on XmlHelper.
                return XmlHelper.NodeValue("/configuration/content", "/Config/MemberRegAgreement.config", true);
            }
        }
    }
}
