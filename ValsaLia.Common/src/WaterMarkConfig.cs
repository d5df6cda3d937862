using ValsaLia.Utils;

namespace ValsaLia.Common
{
    /// <summary>
    /// 图片水印
    /// </summary>
    [ConfigFile("/Config/WaterMark.config")]
    public class WaterMarkConfig : ConfigModelBase<WaterMarkConfig>
    {
        /// <summary>
        /// 是否开启
        /// </summary>
        public int Open { get; set; }
        /// <summary>
        /// 是否在编辑器上传图片时生效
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
        /// 此值越大，生成的图片越清晰
        /// </summary>
        public int Quality { get; set; }
        /// <summary>
        /// 透明度0-100,如果原图本身有透明色，"增加透明度的百分比"则不会生效
        /// </summary>
        public int Alpha { get; set; }
        /// <summary>
        /// 图片宽度大于此值生效
        /// </summary>
        public int MinWidth { get; set; }
        /// <summary>
        /// 图片高度大于此值生效
        /// </summary>
        public int MinHeight { get; set; }
    }
}
