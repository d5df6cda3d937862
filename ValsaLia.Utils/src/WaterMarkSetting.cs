/*
 * Holds watermark options whose setters replace out-of-range input with defaults instead of
 * rejecting it. Quality and Alpha accept 1 to 10 and Posiotion accepts 1 to 9, the same ranges and
 * fallbacks BuildWatermark applies to position and alpha.
 */
namespace ValsaLia.Utils
{
    /// <summary>
    /// 水印设置
    /// </summary>
    public class WaterMarkSetting
    {
        /// <summary>
        /// The initial values equal the fallbacks the setters apply, so an untouched instance reads
        /// the same as one given bad input.
        /// </summary>
        private int _Quality = 8;
        private int _Posiotion = 9;
        private int _Alpha = 2;
        /// <summary>
        /// 水印文件地址
        /// </summary>
        public string ImagePath { get; set; }
        /// <summary>
        /// 图片质量
        /// </summary>
        public int Quality
        {
            get
            {
                return _Quality;
            }
            set
            {
                // The value is stored first and then checked, so 0 or 11 reads back as 8, while 1
                // to 10 is kept.
                _Quality = value;
                if (_Quality > 10 || _Quality <= 0)
                    _Quality = 8;
            }
        }
        /// <summary>
        /// 水印位置
        /// </summary>
        public int Posiotion
        {
            get
            {
                return _Posiotion;
            }
            set
            {
                _Posiotion = value;
                // Same range as BuildWatermark: values outside 1 to 9 become 9.
                if (_Posiotion > 9 || _Posiotion < 1)
                    _Posiotion = 9;
            }
        }
        /// <summary>
        /// 透明度
        /// </summary>
        public int Alpha
        {
            get
            {
                return _Alpha;
            }
            set
            {
                // Out-of-range alpha reads back as 2, and 10 is the highest value kept.
                _Alpha = value;
                if (_Alpha > 10 || _Alpha <= 0)
                    _Alpha = 2;
            }
        }

        /// <summary>
        /// 水印路径
        /// </summary>
        public string WatermarkPath { get; set; }
    }
}
