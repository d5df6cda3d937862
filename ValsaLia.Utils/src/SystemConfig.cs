using System;
using System.Configuration;

namespace ValsaLia.Utils
{
    /// <summary>
    /// /Config/System.config
    /// </summary>
    [ConfigFile("/Config/System.config")]
    public class SystemConfig : ConfigModelBase<SystemConfig>
    {
        /// <summary>
        /// serverCode
        /// </summary>
        public string AccessKeyId { get; set; }
        /// <summary>
        /// DbAndEntityCode
        /// </summary>
        public string AccessKeySecret { get; set; }
        /// <summary>
        /// 域名
        /// </summary>
        public string Domain => System.Configuration.ConfigurationManager.AppSettings["Domain"].Trim();
        /// <summary>
        /// 密钥
        /// </summary>
        public string SecretKey { get; set; }

        /// <summary>
        /// 签名有效时间间隔(s)，用于接口防止重复提交 默认60
        /// </summary>
        public int TimestampInterval { get; set; } = 60;
        /// <summary>
        /// 前台最大登录时间（分钟），超出此时间将从后台退出至登录页 默认30
        /// </summary>
        public int LoginedExpireMinutes { get; set; } = 30;
        /// <summary>
        /// 会员域名
        /// </summary>
        public string MemberDomain { get; set; }
        /// <summary>
        /// 管理域名
        /// </summary>
        public string AdminDomain { get; set; }
        /// <summary>
        /// 后台登录文件路径 默认 Login.aspx
        /// </summary>
        public string AdminPath { get; set; }
        /// <summary>
        /// 会员密码正则验证 默认^[a-zA-Z0-9]\w{5,17}$
        /// </summary>
        public string PasswordRegex { get; set; }
        /// <summary>
        /// Base64加密登录(类似密码心跳包加密) 默认false
        /// </summary>
        public string LoginBase64Encrypt { get; set; } = "";
        /// <summary>
        /// 是否允许多端登录
        /// </summary>
        public bool MultipleLogin { get; set; }
        /// <summary>
        /// 验证登录ip一致，登录ip变化需要重新登录
        /// </summary>
        public bool CheckLoginIP { get; set; }
        /// <summary>
        /// 登录错误锁定；ip,session,cookie,none
        /// </summary>
        public string LoginProtect { get; set; }
        /// <summary>
        /// 账号锁定方式；lock锁定账号 none仅仅30分钟
        /// </summary>
        public string LoginLockType { get; set; }
        /// <summary>
        /// 登录错误次数
        /// </summary>
        public int LoginLockErrorTimes { get; set; }
        /// <summary>
        /// 登录锁定相应分钟
        /// </summary>
        public int LoginLockMinutes { get; set; }
        /// <summary>
        /// 后台登录安全验证码，更新网站根目录下 pageconfig.txt 文件后生效，区分大小写
        /// </summary>
        public string AdminAuthenticationCode { get; set; }
        /// <summary>
        /// 后台登录的第二重验证（mobile：手机验证码）
        /// </summary>
        public string TwoFA { get; set; }
        /// <summary>
        /// 资源缓存持续时间(分钟) 默认10分钟
        /// </summary>
        public int ResourceCacheMinutes { get; set; } = 10;
        /// <summary>
        /// Redis缓存服务器 127.0.0.1
        /// </summary>
        public string RedisHost { get; set; }
        /// <summary>
        /// 请求头地址;图片服务器网站使用 默认为空如http://172.0.0.1:8090/
        /// </summary>
        public string IntranetAddress { get; set; }
        /// <summary>
        /// 后台管理员登录ip限制；多个ip用  |  隔开
        /// 如192.168.1.*|192.168.1.100
        /// </summary>
        public string AdminIPLimit { get; set; }
        /// <summary>
        /// 跨域请求：多个域名用  |  隔开
        /// </summary>
        public string CrossDomain { get; set; }
        /// <summary>
        /// 日志自动删除天数;操作日志一个月删除
        /// </summary>
        public int LogExpire { get; set; }
        /// <summary>
        /// 表内容缓存时间(分钟) 默认20分钟
        /// </summary>
        public int TableCacheMinutes { get; set; }
        /// <summary>
        /// 定时任务检查间隔 默认60
        /// </summary>
        public int AutoTaskInterval { get; set; }
        /// <summary>
        /// 开启错误处理
        /// </summary>
        public bool ExceptionHandled { get; set; }
        /// <summary>
        /// 开启Exception日志 默认true
        /// </summary>
        public bool ExceptionSaveLog { get; set; } = true;

        /// <summary>
        /// Generated once per application domain in the static constructor. It therefore changes on
        /// every restart and is the same for all SystemConfig instances.
        /// </summary>
        private static string _runTimeGuid;
        /// <summary>
        /// 获取平台生成时唯一Guid如果重新生成将改变
        /// </summary>
        /// <returns></returns>
        public string RunTimeGuid()
        {
            // An instance method over static state, so every SystemConfig object, including the
            // one loaded from the file, returns the same value.
            return _runTimeGuid;
        }

        static SystemConfig()
        {
            _runTimeGuid = StringHelper.NewGuid("N");
        }
    }

}
