/*
 * A serializable property bag with no behavior. The [Serializable] attribute lets runtime
 * serializers copy its auto-property backing fields. Every bool starts false and every string null
 * until set.
 */
using System;

namespace ValsaLia.Common
{
    [Serializable]
    public class GuestPostAopDescriptor
    {
        public string Table { get; set; }
        /// <summary>
        /// Stays false, like EmailValidation, when a caller never sets it.
        /// </summary>
        public bool SmsValidation { get; set; }
        public string MobileFormId { get; set; }
        public string SmsCodeFormId { get; set; }
        public string SmsTemplateCode { get; set; }
        public string SmsParamtersFormId { get; set; }
        public bool EmailValidation { get; set; }
        public string EmailFormId { get; set; }
        public string EmailCodeFormId { get; set; }
        public string EmailSubjectFormId { get; set; }
        public string EmailBodyFormId { get; set; }
    }
}
