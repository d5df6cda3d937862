using System;

namespace ValsaLia.Utils
{
    /// <summary>
    /// OAuth2描述包
    /// </summary>
    [Serializable]
    public class OAuth2Descriptor
    {
        /// <summary>
        /// 第三方OpenId
        /// </summary>
        public string OpenId { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }

        /// <summary>
        /// 系统Uid
        /// </summary>
        public int Uid { get; set; }

        /// <summary>
        /// 没有账户是否创建账户
        /// </summary>
        public bool CreateUserName { get; set; }
        /// <summary>
        /// 接口类型
        /// </summary>
        public string Type { get; set; }

        //-------------------------------------
        //以下属性可能无法获取，均是可能
        //-------------------------------------

        /// <summary>
        /// 昵称
        /// </summary>
        public string Nickname { get; set; }

        /// <summary>
        /// 性别
        /// </summary>
        public int Sex { get; set; }

        /// <summary>
        /// 邮箱
        /// </summary>
        public string Email { get; set; }

        /// <summary>
        /// 手机号
        /// </summary>
        public string Mobile { get; set; }

        /// <summary>
        /// 头像
        /// </summary>
        public string HeadImage { get; set; }

        /// <summary>
        /// 国家
        /// </summary>
        public string Country { get; set; }

        /// <summary>
        /// 省份
        /// </summary>
        public string Province { get; set; }

        /// <summary>
        /// 城市
        /// </summary>
        public string City { get; set; }
    }
}
