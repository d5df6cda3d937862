using ValsaLia.Utils;

namespace ValsaLia.Common
{
    /// <summary>
    /// 会员找回密码配置文件
    /// </summary>
    [ConfigFile("/Config/MemberFindPassword.config")]
    public class MemberFindPasswordConfig : ConfigModelBase<MemberFindPasswordConfig>
    {
        /// <summary>
        /// 启用会员找回密码
        /// </summary>
        public int Open { get; set; }

        /// <summary>
        /// 允许邮箱找回密码
        /// </summary>
        public int FindByEmail { get; set; }

        /// <summary>
        /// 允许手机找回密码
        /// </summary>
        public int FindByMobile { get; set; }

        /// <summary>
        /// 验证码
        /// </summary>
        public int VerificationCode { get; set; }
    }
}
