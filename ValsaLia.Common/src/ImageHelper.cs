/*
 * Applies a watermark to an image according to the watermark configuration. The source path comes
 * back untouched when watermarking is switched off or no watermark image is set.
 */
using ValsaLia.Utils;
using System.Drawing;
using System.Web;

namespace ValsaLia.Common
{
    public class ImageHelper
    {
        /// <summary>
        /// 添加水印
        /// </summary>
        public static string BuildWaterMark(string sourcePath)
        {
            var config = ConfigModelBase<WaterMarkConfig>.Get();
            var open = config.Open;
            // Only an Open value of exactly 0 disables watermarking; any other value goes on.
            if (open == 0)
            {
                return sourcePath;
            }

            var position = config.Position;
            var alpha = config.Alpha;
            var image = ((object)config.Image).Format<string>();
            if (string.IsNullOrEmpty(image))
            {
                return sourcePath;
            }

            // Otherwise the returned path is whatever the utility watermark builder produces.
            return Utils.ImageHelper.BuildWatermark(sourcePath, position, alpha, image);

        }
    }
}
