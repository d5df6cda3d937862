using System;

namespace ValsaLia.Common
{
    /// <summary>
    /// Marked Serializable so the runtime serializer can copy every field of this object.
    /// Auto-property backing fields take their names from their properties, so renaming or removing
    /// a property stops data serialized before the change from being read back into it.
    /// </summary>
    [Serializable]
    public class GuestPostAopDescriptor
    {
        /// <summary>
        /// 表名
        /// </summary>
        public string Table { get; set; }
        //====会员登录验证
        /// <summary>
        /// 是否判断会员登录
        /// </summary>
        public bool RequiredUser { get; set; }

        //====短信验证
        /// <summary>
        /// 是否验证短信动态码
        /// </summary>
        public bool SmsValidation { get; set; }

        /// <summary>
        /// 短信接收短信手机表单Id
        /// </summary>
        public string MobileFormId { get; set; }

        /// <summary>
        /// 短信验证码Id
        /// </summary>
        public string SmsCodeFormId { get; set; }

        /// <summary>
        /// 短信模板
        /// </summary>
        public string SmsTemplateCode { get; set; }
        /// <summary>
        /// 短信模板变量Id
        /// </summary>
        public string SmsParamtersFormId { get; set; }
        //====邮箱验证
        /// <summary>
        /// 是否验证邮箱动态码
        /// </summary>
        public bool EmailValidation { get; set; }

        /// <summary>
        /// 接收邮件表单控件Id
        /// </summary>
        public string EmailFormId { get; set; }

        /// <summary>
        /// 接收邮件验证码表单控件Id
        /// </summary>
        public string EmailCodeFormId { get; set; }
        /// <summary>
        /// 邮件主题表单控件Id
        /// </summary>
        public string EmailSubjectFormId { get; set; }
        /// <summary>
        /// 邮件内容表单控件Id
        /// </summary>
        public string EmailBodyFormId { get; set; }
    }
}
