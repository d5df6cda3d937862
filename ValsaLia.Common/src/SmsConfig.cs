using ValsaLia.Utils;

namespace ValsaLia.Common
{
    /// <summary>
    /// 短信配置信息
    /// </summary>
    [ConfigFile("/Config/Sms.config")]
    public class SmsConfig : ConfigModelBase<SmsConfig>
    {
        /// <summary>
        /// RAM.KeyID
        /// </summary>
        public string AccessKeyId { get; set; }

        /// <summary>
        /// RAM.KeySecret
        /// </summary>
        public string AccessKeySecret { get; set; }

        /// <summary>
        /// 可用的短信签名
        /// </summary>
        public string SignName { get; set; }

        /// <summary>
        /// 验证码短信模板CODE
        /// </summary>
        public string ValidateCodeTemplate { get; set; }
    }
}
