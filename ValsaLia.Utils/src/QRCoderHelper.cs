using System.Drawing;
using QRCoder;

namespace ValsaLia.Utils
{
    /// <summary>
    /// 二维码图片（QRCoder）
    /// </summary>
    public static class QRCoderHelper
    {
        /// <summary>
        /// 普通二维码；颜色为 #rrggbb，空时为黑字白底
        /// </summary>
        public static Bitmap GetPTQRCode(string url, int pixel, string color = null, string backColor = null)
        {
            return CreateQRCode(url).GetGraphic(pixel, string.IsNullOrEmpty(color) ? "#000000" : color, string.IsNullOrEmpty(backColor) ? "#ffffff" : backColor, true);
        }

        /// <summary>
        /// 中间带标志图片（站点路径）的二维码
        /// </summary>
        public static Bitmap GetLogoQRCode(string url, string logoPath, int pixel, string color = null, string backColor = null)
        {
            using (var logo = new Bitmap(IOHelper.MapPath(logoPath)))
            {
                return CreateQRCode(url).GetGraphic(pixel, ColorTranslator.FromHtml(string.IsNullOrEmpty(color) ? "#000000" : color),
                    ColorTranslator.FromHtml(string.IsNullOrEmpty(backColor) ? "#ffffff" : backColor), logo);
            }
        }

        private static QRCode CreateQRCode(string url)
        {
            using (var generator = new QRCodeGenerator())
            {
                return new QRCode(generator.CreateQrCode(url, QRCodeGenerator.ECCLevel.Q));
            }
        }
    }
}
