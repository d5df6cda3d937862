/*
 * Declares the FTP upload settings, tied by the ConfigFile attribute to /Config/ftp.config and
 * built on ConfigModelBase<FtpConfig>. RootPath defaults to "upload" and RemoveLocalattach
 * defaults to true.
 */
using ValsaLia.Utils;

namespace ValsaLia.Common
{
    [ConfigFile("/Config/ftp.config")]
    public class FtpConfig : ConfigModelBase<FtpConfig>
    {
        public string Name { get; set; }
        /// <summary>
        /// Open has no initializer, so it stays false unless a value is set, as do UsePassive and
        /// RemoveLocalattach's opposite default.
        /// </summary>
        public bool Open { get; set; }
        /// <summary>
        ///  远程ftp路径
        /// </summary>
        public string FtpURL { get; set; }
        /// <summary>
        /// ftp主机的ip地址
        /// </summary>
        public string FtpServer { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }

        /// <summary>
        /// 使用Passive（被动）模式
        /// </summary>
        public bool UsePassive { get; set; }

        /// <summary>
        /// 连接超时时间
        /// </summary>
        public int Timeout { get; set; }
        /// <summary>
        /// 根目录，顶级目录
        /// </summary>
        public string RootPath { get; set; } = "upload";
        /// <summary>
        /// 上传完成后删除本地附件（是否保留本地附件）
        /// </summary>
        public bool RemoveLocalattach { get; set; } = true;

    }
}
