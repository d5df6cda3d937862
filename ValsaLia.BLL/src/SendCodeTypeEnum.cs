namespace ValsaLia.BLL
{
    /// <summary>
    /// 发送验证码的类型
    /// </summary>
    public enum SendCodeTypeEnum
    {
        /// <summary>
        /// 邮箱验证
        /// </summary>
        email = 1,
        /// <summary>
        /// 手机验证
        /// </summary>
        mobile = 2
    }
}
