using ValsaLia.Utils;

namespace ValsaLia.Common
{
    /// <summary>
    /// 水印设置配置
    /// </summary>
    [ConfigFile("/Config/WaterMark.config")]
    public class WaterMarkConfig : ConfigModelBase<WaterMarkConfig>
    {
        /// <summary>
        /// 开启水印功能
        /// </summary>
        public int Open { get; set; }

        /// <summary>
        /// 编辑器插入水印
        /// </summary>
        public int UsedInEditor { get; set; }

        /// <summary>
        /// 水印图片
        /// </summary>
        public string Image { get; set; }

        /// <summary>
        /// 水印位置
        /// </summary>
        public int Position { get; set; }

        /// <summary>
        /// 图片保存质量
        /// </summary>
        public int Quality { get; set; }

        /// <summary>
        /// 水印透明度
        /// </summary>
        public int Alpha { get; set; }

        /// <summary>
        /// 水印添加图片最小边界宽度
        /// </summary>
        public int MinWidth { get; set; }

        /// <summary>
        /// 水印添加图片最小边界高度
        /// </summary>
        public int MinHeight { get; set; }
    }
}
