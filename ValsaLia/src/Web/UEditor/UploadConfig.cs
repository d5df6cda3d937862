using ValsaLia.Utils;

namespace UEditor
{
    /// <summary>
    /// 一次编辑器上传的设置：UEditor 配置项（扩展名、大小、表单字段）加本项目的附件参数
    /// </summary>
    public class UploadConfig
    {
        /// <summary>
        /// 允许的扩展名（如 .png）
        /// </summary>
        public string[] AllowExtensions { get; set; }

        /// <summary>
        /// UEditor 的保存路径格式；编辑器上传由 UploadBLL 决定保存位置，不使用此项
        /// </summary>
        public string PathFormat { get; set; }

        /// <summary>
        /// 文件大小上限（字节）
        /// </summary>
        public int SizeLimit { get; set; }

        /// <summary>
        /// 上传的表单字段名
        /// </summary>
        public string UploadFieldName { get; set; }

        /// <summary>
        /// 内容是否为 base64 文本（涂鸦）
        /// </summary>
        public bool Base64 { get; set; }

        /// <summary>
        /// base64 上传使用的原始文件名
        /// </summary>
        public string Base64Filename { get; set; }

        /// <summary>
        /// 大图缩放宽度，0 不缩放
        /// </summary>
        public int MaxImageWidth { get; set; }

        /// <summary>
        /// 当前登录用户
        /// </summary>
        public CurrentUser CurrentUser { get; set; }

        /// <summary>
        /// 附件所属的数据表
        /// </summary>
        public string TableName { get; set; }

        /// <summary>
        /// 附件所属的字段
        /// </summary>
        public string FieldName { get; set; }

        /// <summary>
        /// 插件名，空为内容管理系统
        /// </summary>
        public string PluginName { get; set; }

        /// <summary>
        /// images 或 files
        /// </summary>
        public string FileType { get; set; }
    }
}
