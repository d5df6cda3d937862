using ValsaLia.Utils;

namespace ValsaLia.Common
{
    /// <summary>
    /// 用户登录配置
    /// </summary>
    [ConfigFile("/Config/MemberLogin.config")]
    public class MemberLoginConfig : ConfigModelBase<MemberLoginConfig>
    {
        /// <summary>
        /// 是否开启1-开启/0-关闭
        /// </summary>
        public int Open { get; set; }

        /// <summary>
        /// 登录类型:username,email,mobile
        /// </summary>
        public string LoginType { get; set; }

        /// <summary>
        /// 是否需要登录验证码 0-不需要/1-需要
        /// </summary>
        public int VerificationCode { get; set; }
        /// <summary>
        /// 动态验证码 邮箱发送，二次登录认证
        /// </summary>
        public int SendEmail { get; set; }
        /// <summary>
        /// 动态验证码 手机发送，二次登录认证
        /// </summary>
        public int SendSms { get; set; }
        
        /// <summary>
        /// 动态验证码-邮件标题
        /// </summary>
        public string EmailTitle { get; set; }
        /// <summary>
        /// 动态验证码-邮件内容,{0}是验证码变量
        /// </summary>
        public string EmailContent { get; set; }
        /// <summary>
        /// 短息模板Code 例：SMS_152335115
        /// </summary>
        public string SmsTemplateCode { get; set; }
        /// <summary>
        /// 会员组是否需要二次认证 ，多个会员组ID用,隔开
        /// </summary>
        public string MemberGroupIds { get; set; }
        /// <summary>
        /// 有权限的员工所属部门，为空则无限制
        /// </summary>
        public string DepartmentIds { get; set; }
        /// <summary>
        /// 二次认证后才可访问的页面链接
        /// </summary>
        public string TwoFA { get; set; } = "";
    }
}
