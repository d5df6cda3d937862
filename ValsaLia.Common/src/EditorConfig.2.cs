using ValsaLia.Utils;

namespace ValsaLia.Common
{
    /// <summary>
    /// 编辑器设置
    /// </summary>
    [ConfigFile("/Config/Editor.config")]
    public class EditorConfig : ConfigModelBase<EditorConfig>
    {
        /// <summary>
        /// 图片扩展
        /// </summary>
        public string ImageExt { get; set; }

        /// <summary>
        /// 图片大小
        /// </summary>
        public int ImageMaxSize { get; set; }

        /// <summary>
        /// 图片重命名
        /// </summary>
        public int ImageReName { get; set; }

        /// <summary>
        /// 水印
        /// </summary>
        public int ImageWaterMark { get; set; }

        /// <summary>
        /// 音视频扩展
        /// </summary>
        public string MediaExt { get; set; }

        /// <summary>
        /// 音视频大小
        /// </summary>
        public int MediaMaxSize { get; set; }

        /// <summary>
        /// 音视频重命名
        /// </summary>
        public int MediaReName { get; set; }

        /// <summary>
        /// 文件扩展
        /// </summary>
        public string FileExt { get; set; }

        /// <summary>
        /// 文件大小
        /// </summary>
        public int FileMaxSize { get; set; }

        /// <summary>
        /// 文件重命名
        /// </summary>
        public int FileReName { get; set; }
    }
}
