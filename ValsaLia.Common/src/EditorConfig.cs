using ValsaLia.Utils;

namespace ValsaLia.Common
{
    /// <summary>
    /// 编辑器配置
    /// </summary>
    [ConfigFile("/Config/Editor.config")]
    public class EditorConfig : ConfigModelBase<EditorConfig>
    {
        /// <summary>
        /// 图片类型
        /// </summary>
        public string ImageExt { get; set; }
        /// <summary>
        /// 图片最大字节数
        /// </summary>
        public int ImageMaxSize { get; set; }
        /// <summary>
        /// 是否重命名改名
        /// </summary>
        public int ImageReName { get; set; }
        /// <summary>
        /// 是否图片加水印
        /// </summary>
        public int ImageWaterMark { get; set; }

        /// <summary>
        /// 视频类型
        /// </summary>
        public string MediaExt { get; set; }
        /// <summary>
        /// 视频最大字节数
        /// </summary>
        public int MediaMaxSize { get; set; }
        /// <summary>
        /// 是否重命名改名
        /// </summary>
        public int MediaReName { get; set; }

        /// <summary>
        /// 附件类型
        /// </summary>
        public string FileExt { get; set; }
        /// <summary>
        /// 附件最大字节数
        /// </summary>
        public int FileMaxSize { get; set; }
        /// <summary>
        /// 是否重命名改名
        /// </summary>
        public int FileReName { get; set; }
    }
}
