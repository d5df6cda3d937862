using ValsaLia.Utils;
using System;

namespace ValsaLia.Common
{
    /// <summary>
    /// 会员找回密码帐户信息
    /// </summary>
    [Serializable]
    public class FindAccountTask
    {
        /// <summary>
        /// 会话ID
        /// </summary>
        public string SessionId { get; set; }
        /// <summary>
        /// 会员ID
        /// </summary>
        public int Uid { get; set; }
        /// <summary>
        /// 用户名
        /// </summary>
        public string Username { get; set; }
        /// <summary>
        /// 电子邮箱
        /// </summary>
        public string Email { get; set; }
        /// <summary>
        /// 手机号码
        /// </summary>
        public string Mobile { get; set; }
        /// <summary>
        /// 验证方式
        /// </summary>
        public FindPasswordActEnum Act { get; set; }
        /// <summary>
        /// 创建时间
        /// </summary>
        public DateTime CreateTime { get; set; } = DateTime.Now;
    }
}
