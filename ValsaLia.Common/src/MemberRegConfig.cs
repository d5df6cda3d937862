using ValsaLia.Utils;

namespace ValsaLia.Common
{
    /// <summary>
    /// 用户注册配置
    /// </summary>
    [ConfigFile("/Config/MemberReg.config")]
    public class MemberRegConfig:ConfigModelBase<MemberRegConfig>
    {
        /// <summary>
        /// 是否开启用户注册1-开启/0-关闭
        /// </summary>
        public int Open { get; set; }
        /// <summary>
        /// 默认状态：0-正常/1-审核中/2-禁用
        /// </summary>
        public int DefaultState { get; set; }
        /// <summary>
        /// 默认会员组
        /// </summary>
        public int DefaultMemberGroupId { get;  set; }
        /// <summary>
        /// 是否启用手机号码 0-不启用/1-可不设置/2-必填
        /// </summary>
        public int MobileFieldSet { get; set; }
        /// <summary>
        /// 是否启用电子邮箱 0-不启用/1-可不设置/2-必填
        /// </summary>
        public int EmailFieldSet { get; set; }
        /// <summary>
        /// 手机号码唯一 0-不唯一/1-唯一
        /// </summary>
        public int MobileOnlyOne { get; set; }
        /// <summary>
        /// 电子邮箱唯一 0-不唯一/1-唯一
        /// </summary>
        public int EmailOnlyOne { get; set; }
        /// <summary>
        /// 注册成功后自动登录1-开启/0-关闭
        /// </summary>
        public int RegSuccessLogin { get;  set; }
        /// <summary>
        /// 第三方OAuth登录注册成功后引导用户绑定手机/邮箱 1-开启/0-关闭
        /// </summary>
        public int OAuth2AutoReg { get; set; }
        /// <summary>
        /// 显示自定义字段 1-启用/0-关闭
        /// </summary>
        public int ShowCustomField { get; set; }
        /// <summary>
        /// 包含验证码 1-包含/0-不包含
        /// </summary>
        public int VerificationCode { get; set; }
        /// <summary>
        /// 验证码由邮箱发送 1-启用/0-关闭
        /// </summary>
        public int SendEmail { get; set; }
        /// <summary>
        /// 验证码由手机发送 1-启用/0-关闭
        /// </summary>
        public int SendSms { get; set; }
        /// <summary>
        /// 验证码邮件-标题
        /// </summary>
        public string EmailTitle { get; set; }
        /// <summary>
        /// 验证码邮件-内容,其中{0}是验证码变量
        /// </summary>
        public string EmailContent { get; set; }
        /// <summary>
        /// 短信模板编号 例如:SMS_152335115(不显示模板内容只写编号)
        /// </summary>
        public string SmsTemplateCode { get; set; }
        /// <summary>
        /// 注册协议文本内容
        /// </summary>
        public string MemberRegAgreement
        {
            // The agreement text is not a stored setting of this model and is never saved with it.
            // Every read of this property goes back to its own file.
            get
            {
                // This reads the /configuration/content node of MemberRegAgreement.config rather
                // than MemberReg.config. The agreement can therefore be edited separately from the
                // other registration switches.
                return  XmlHelper.NodeValue("/configuration/content", "/Config/MemberRegAgreement.config",true);
            }
        }
    }
}
