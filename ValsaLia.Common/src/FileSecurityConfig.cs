using ValsaLia.Utils;

namespace ValsaLia.Common
{
    /// <summary>
    /// 文件安全控制
    /// </summary>
    [ConfigFile("/Config/File.config")]
    public class FileSecurityConfig : ConfigModelBase<FileSecurityConfig>
    {
        /// <summary>
        /// 上传用户组
        /// </summary>
        public int UploadUserLevel { get; set; }
        /// <summary>
        /// 浏览文件类型
        /// </summary>
        public string CanReadExt { get; set; }
        /// <summary>
        /// 上传文件类型
        /// </summary>
        public string CanUploadExt { get; set; }
        /// <summary>
        /// 禁止上传后缀
        /// </summary>
        public string BlackUploadExt { get; set; }
    }
}
