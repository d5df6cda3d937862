using ValsaLia.Utils;

namespace ValsaLia.Common
{
    /// <summary>
    /// 会员找回密码配置
    /// </summary>
    [ConfigFile("/Config/MemberFindPassword.config")]
    public class MemberFindPasswordConfig : ConfigModelBase<MemberFindPasswordConfig>
    {
        /// <summary>
        /// 是否开启
        /// </summary>
        public int Open { get; set; }
        /// <summary>
        /// 邮箱找回
        /// </summary>
        public int FindByEmail { get; set; }
        /// <summary>
        /// 手机号找回
        /// </summary>
        public int FindByMobile { get; set; }
        /// <summary>
        /// 包含验证码
        /// </summary>
        public int VerificationCode { get; set; }
    }
}
