using ValsaLia.Utils;

namespace ValsaLia.Common
{
    /// <summary>
    /// 文件安全配置
    /// </summary>
    [ConfigFile("/Config/File.config")]
    public class FileSecurityConfig : ConfigModelBase<FileSecurityConfig>
    {
        /// <summary>
        /// 最低文件上传许可等级
        /// </summary>
        public int UploadUserLevel { get; set; }

        /// <summary>
        /// 允许浏览的文件
        /// </summary>
        public string CanReadExt { get; set; }

        /// <summary>
        /// 允许上传文件
        /// </summary>
        public string CanUploadExt { get; set; }

        /// <summary>
        /// 禁止上传文件
        /// </summary>
        public string BlackUploadExt { get; set; }
    }
}
