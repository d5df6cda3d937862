using System;
using ValsaLia.Utils;

namespace ValsaLia.Common
{
    /// <summary>
    /// 附件存储方式
    /// </summary>
    [ConfigFile("/Config/RemoteAttachment.config")]
    public class RemoteAttachmentConfig: ConfigModelBase<RemoteAttachmentConfig>
    {
        /// <summary>
        /// 附件存储方式
        /// </summary>
        public RemoteAttachmentTypeEnum Type { get; set; }

        /// <summary>
        /// ftp服务器的地址
        /// </summary>
        public string FtpServer { get; set; }
        /// <summary>
        /// FTP访问用户名
        /// </summary>
        public string FtpUsername { get; set; }
        /// <summary>
        /// FTP访问密码
        /// </summary>
        public string FtpPassword { get; set; }
        /// <summary>
        /// FTP是否被动模式
        /// </summary>
        public bool FtpUsePassive { get; set; }
        /// <summary>
        /// FTP连接超时毫秒数
        /// </summary>
        public int Timeout { get; set; }
        /// <summary>
        /// 远程附件访问自定义域名
        /// </summary>
        public string FtpURL { get; set; }
        /// <summary>
        /// FTP根目录所在目录
        /// </summary>
        public string FtpRootPath { get; set; } = "upload";
        /// <summary>
        /// 是否在上传完成后删除本地附件
        /// </summary>
        public bool RemoveLocal { get; set; } = true;
        /// <summary>
        /// 阿里云存储空间名称
        /// </summary>
        public string BucketName { get; set; }
        /// <summary>
        /// 阿里云授权key登陆名
        /// </summary>
        public string AccessKeyId { get; set; }
        /// <summary>
        /// 阿里云授权key密码
        /// </summary>
        public string AccessKeySecret { get; set; }
        /// <summary>
        /// 腾讯云存储空间所在区域，例：ap-shanghai,ap-hangzhou,ap-nanjing
        /// </summary>
        public string Region { get; set; }
       /// <summary>
       /// 阿里云EndPoint
       /// </summary>
        public string EndPoint { get; set; }
        /// <summary>
        /// 远程附件访问云存储空间域名
        /// </summary>
        public string BucketURL { get; set; }
        /// <summary>
        /// 不混淆的表和字段，用英文逗号分开
        /// </summary>
        public string ExcludeTableAndField { get; set; }
    }
}
