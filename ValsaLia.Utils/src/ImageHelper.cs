/*
 * Resizes, watermarks and generates images with System.Drawing, passing each path through
 * IOHelper.MapPath before the File and Image calls. Compress and BuildThumbnail share one flow.
 * Each checks the source, picks a free prefixed file name beside it, scales the image down and
 * draws it onto a white 32-bit canvas. It then saves the result as JPEG and can delete the source.
 * Both return the source path unchanged when no scaling is needed. BuildWatermark blends a second
 * image into the first and overwrites the first file in place. VerificationCode draws a random
 * code and returns JPEG bytes, taking the characters from a cryptographic generator through
 * SecureNext.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Security.Cryptography;

namespace ValsaLia.Utils
{
    /// <summary>
    /// All members are static and keep no state between calls.
    /// </summary>
    public class ImageHelper
    {
        /// <summary>
        ///  生成图片
        /// </summary>
        /// <param name="sourceImagePath">原始图片地址</param>
        /// <param name="maxWidth">生成图片的最大宽度</param>
        /// <param name="quality">图片质量</param>
        /// <param name="imagePrefix">生成文件名前缀</param>
        /// <param name="delSourceImage">是否删除源文件</param>
        /// <returns></returns>
        public static string Compress(string sourceImagePath, int maxWidth, long quality = 100, string imagePrefix = "cm_", bool delSourceImage = true)
        {
            // Existence is checked on the mapped path, while every returned path stays in the form
            // the caller passed in.
            string physicsSourceImage = IOHelper.MapPath(sourceImagePath);
            // An empty string means the source is missing, which differs from returning the input
            // path, which means nothing was written.
            if (!File.Exists(physicsSourceImage))
                return "";
            if (maxWidth <= 0)
                return sourceImagePath;
            //获取文件夹路径
            string directoryName = Path.GetDirectoryName(sourceImagePath).Replace("\\", "/") + "/";
            string filName = imagePrefix + Path.GetFileName(sourceImagePath);
            string extension = Path.GetExtension(sourceImagePath);
            int j = 0;
            string filName0 = filName;
            // Counts up to a free name: for /up/a.jpg with prefix cm_ it tries cm_a.jpg, then
            // cm_a_1.jpg, cm_a_2.jpg and so on. Split('.')[0] keeps only the text before the first
            // dot, so cm_a.b.jpg becomes cm_a_1.jpg.
            while (File.Exists(IOHelper.MapPath(directoryName + filName)))//如果文件存在
            {
                j = j + 1;
                filName = filName0.Split('.')[0] + "_" + j.ToString() + extension;
            }

            string virImagePath = directoryName + filName;
            string physicsImagePath = IOHelper.MapPath(virImagePath);
            // Image.FromFile keeps the source file open until disposal, so the source is deleted
            // only after this block ends.
            using (System.Drawing.Image image = System.Drawing.Image.FromFile(physicsSourceImage))
            {
                int imageWidth = image.Width;
                int imageHeight = image.Height;
                float ratio = 1;//压缩比例

                // Only downscaling happens. A 2000x1500 source with maxWidth 800 gives ratio 0.4
                // and an 800x600 output, with the height truncated by the int cast. An image at or
                // under maxWidth is returned as is, with no new file written and no source
                // deleted.
                if (imageWidth > maxWidth)
                {
                    ratio = ((float)maxWidth) / imageWidth;
                    imageWidth = maxWidth;
                    imageHeight = (int)(imageHeight * ratio);
                }
                else
                {
                    image.Dispose();
                    return sourceImagePath;
                }

                using (Bitmap tnb = new Bitmap(imageWidth, imageHeight, PixelFormat.Format32bppPArgb))
                {
                    using (Graphics g = Graphics.FromImage(tnb))
                    {
                        // Clearing to white first makes transparent source areas come out white,
                        // since the JPEG output has no alpha channel.
                        g.Clear(Color.White);
                        g.DrawImage(image, 0, 0, imageWidth, imageHeight);
                    }
                    var codecInfos = ImageCodecInfo.GetImageEncoders();
                    ImageCodecInfo CodecInfo = null;
                    // Keeps the last encoder whose MIME type is image/jpeg, so the file is
                    // JPEG-encoded whatever extension the new name carries.
                    foreach (var codecInfo in codecInfos)
                    {
                        if (codecInfo.MimeType == "image/jpeg")
                            CodecInfo = codecInfo;
                    }
                    var ps = new EncoderParameters();
                    // The JPEG encoder reads quality on a 0 to 100 scale, and the default here is
                    // 100.
                    ps.Param[0] = new EncoderParameter(Encoder.Quality, quality);
                    tnb.Save(physicsImagePath, CodecInfo, ps);

                }
            }

            // The source is removed only after the save above has returned, and IOHelper.DelFile
            // receives the path as passed in, not the mapped one.
            if (delSourceImage)
                IOHelper.DelFile(sourceImagePath);
            return virImagePath;

        }


        /// <summary>
        ///  生成缩略图
        /// </summary>
        /// <param name="sourceImagePath">原始图片地址</param>
        /// <param name="thumbnailWidth">生成缩略图的宽度</param>
        /// <param name="thumbnailTheight">生成缩略图的高度</param>
        /// <param name="delSourceImage">是否删除原始图片</param>
        /// <param name="imagePrefix">生成文件名前缀</param>
        /// <param name="quality">图片质量</param>
        /// <returns></returns>
        public static string BuildThumbnail(string sourceImagePath, int thumbnailWidth, int thumbnailTheight, bool delSourceImage, string imagePrefix = "th", long quality = 80)
        {
            string physicsSourceImage = IOHelper.MapPath(sourceImagePath);
            if (!File.Exists(physicsSourceImage))
                return "";
            // The work is skipped only when both limits are non-positive, because one positive
            // limit is enough to constrain that dimension.
            if (thumbnailWidth <= 0 && thumbnailTheight <= 0)
                return sourceImagePath;
            //获取文件夹路径
            string directoryName = Path.GetDirectoryName(sourceImagePath).Replace("\\", "/") + "/";
            string filName = imagePrefix + Path.GetFileName(sourceImagePath);
            string extension = Path.GetExtension(sourceImagePath);
            int j = 0;
            string filName0 = filName;
            while (File.Exists(IOHelper.MapPath(directoryName + filName)))//如果文件存在
            {
                j = j + 1;
                filName = filName0.Split('.')[0] + "_" + j.ToString() + extension;
            }

            string virImagePath = directoryName + filName;
            string physicsImagePath = IOHelper.MapPath(virImagePath);
            using (System.Drawing.Image image = System.Drawing.Image.FromFile(physicsSourceImage))
            {
                int imageWidth = image.Width;
                int imageHeight = image.Height;
                float ratio = 1;//压缩比例
                //根据长度压缩
                if (imageWidth > thumbnailWidth&& thumbnailWidth > 0)
                {
                    // Width wins. When the image is wider than a positive thumbnailWidth, only
                    // width sets the ratio and the height limit is not checked, so 1000x3000 with
                    // limits 200x200 becomes 200x600.
                    ratio = ((float)thumbnailWidth) / imageWidth;
                    imageWidth = thumbnailWidth;
                    imageHeight = (int)(imageHeight * ratio);
                }
                    //根据高度压缩
                else if (imageHeight > thumbnailTheight&& thumbnailTheight > 0)
                {
                    // Reached only when width needs no scaling. A 300x900 image with limits
                    // 400x300 gives ratio 1/3 and a 100x300 thumbnail.
                    ratio = ((float)thumbnailTheight) / imageHeight;
                    imageHeight = thumbnailTheight;

                    imageWidth = (int)(imageWidth * ratio);
                }
                else
                {
                    // Neither dimension exceeds its limit, so no file is written and the source is
                    // kept even when delSourceImage is true.
                    image.Dispose();
                    return sourceImagePath;
                }

                using (Bitmap tnb = new Bitmap(imageWidth, imageHeight, PixelFormat.Format32bppPArgb))
                {
                    using (Graphics g = Graphics.FromImage(tnb))
                    {
                        g.Clear(Color.White);
                        g.DrawImage(image, 0, 0, imageWidth, imageHeight);
                    }
                    var codecInfos = ImageCodecInfo.GetImageEncoders();
                    ImageCodecInfo CodecInfo = null;
                    foreach (var codecInfo in codecInfos)
                    {
                        if (codecInfo.MimeType == "image/jpeg")
                            CodecInfo = codecInfo;
                    }
                    var ps = new EncoderParameters();
                    // The default quality here is 80, lower than the 100 that Compress uses.
                    ps.Param[0] = new EncoderParameter(Encoder.Quality, quality);
                    tnb.Save(physicsImagePath, CodecInfo, ps);

                }
            }

            if (delSourceImage)
                IOHelper.DelFile(sourceImagePath);
            return virImagePath;

        }

        public static bool gett() { return true; }

        /// <summary>
        /// 图片加水印操作
        /// </summary>
        /// <param name="imagePath">图片路径</param>
        /// <param name="posiotion">填写对应位置的数字，加水印的位置，从1到9        顶部居左:1    顶部居中:2     顶部居右:3        中部居左:4        中部居中:5       中部居右:6        底部居左:7           底部居中:8        底部居右:9</param>
        /// <param name="alpha">透明度</param>
        /// <param name="watermarkImagePath">水印文件</param>
        /// <returns></returns>
        public static string BuildWatermark(string imagePath, int posiotion, int alpha, string watermarkImagePath)
        {
            // Only the watermark is checked for existence. If the main image is missing,
            // Image.FromFile below throws FileNotFoundException.
            string physicsImagePath = IOHelper.MapPath(imagePath);
            //检查文件是否存在
            watermarkImagePath = IOHelper.MapPath(watermarkImagePath);
            if (!File.Exists(watermarkImagePath))
                return imagePath;
            // Positions outside 1 to 9 fall back to 9.
            if (posiotion > 9 || posiotion < 1)
                posiotion = 9;
            // Alpha is on a 1 to 10 scale, and any other value becomes 2, which the color matrix
            // turns into 0.2 opacity.
            if (alpha > 10 || alpha <= 0)
                alpha = 2;
            using (System.Drawing.Image sourceImage = System.Drawing.Image.FromFile(physicsImagePath))
            {
                int imageWidth = sourceImage.Width;
                int imageHeight = sourceImage.Height;

                System.Drawing.Image watermarkImage = System.Drawing.Image.FromFile(watermarkImagePath);

                int watermarkWidth = watermarkImage.Width;
                int watermarkHeight = watermarkImage.Height;

                // The main image must be strictly larger than the watermark in both dimensions.
                // Otherwise the original path is returned and the file is left untouched.
                if (imageWidth <= watermarkWidth || imageHeight <= watermarkHeight)
                {
                    sourceImage.Dispose();
                    watermarkImage.Dispose();
                    return imagePath;
                }
                int x = 0;
                int y = 0;

                // The positions form a 3x3 grid with a 10-pixel margin from the edges. Centering
                // uses integer halves, so an 800-wide image with a 200-wide watermark gives x =
                // 400 - 100 = 300.
                switch (posiotion)
                {
                    case 1://顶部居左
                        x = 10;
                        y = 10;
                        break;
                    case 2://顶部居中
                        x = imageWidth / 2 - watermarkWidth / 2;
                        y = 10;
                        break;
                    case 3://顶部居右
                        x = imageWidth - watermarkWidth - 10;
                        y = 10;
                        break;
                    case 4://中部居左
                        x = 10;
                        y = imageHeight / 2 - watermarkHeight / 2;
                        break;
                    case 5://中部居中
                        x = imageWidth / 2 - watermarkWidth / 2;
                        y = imageHeight / 2 - watermarkHeight / 2;
                        break;
                    case 6://中部居右
                        x = imageWidth - watermarkWidth - 10;
                        y = imageHeight / 2 - watermarkHeight / 2;
                        break;
                    case 7:
                        x = 10;
                        y = imageHeight - watermarkHeight - 10;
                        break;
                    case 8://底部居中
                        x = imageWidth / 2 - watermarkWidth / 2;
                        y = imageHeight - watermarkHeight - 10;
                        break;
                    case 9://底部居右
                        x = imageWidth - watermarkWidth - 10;
                        y = imageHeight - watermarkHeight - 10;
                        break;
                }

                // Drawing onto a fresh bitmap lets the source image be disposed and its file
                // replaced before saving.
                using (Bitmap outBmp = new Bitmap(imageWidth, imageHeight))
                {
                    using (Graphics g = Graphics.FromImage(outBmp))
                    {
                        // 绘制原始图片
                        g.DrawImage(sourceImage, 0, 0, imageWidth, imageHeight);
                        //定义透明色
                        ImageAttributes imageAttributes = new ImageAttributes();
                        float transparency = alpha / 10.0F;
                        // Red, green and blue pass through unchanged and only alpha is multiplied,
                        // so alpha 2 draws the watermark at 0.2 of its own opacity.
                        ColorMatrix colormatrix = new ColorMatrix(new float[][]{
                              new float[]{1.0F, 0.0F, 0.0F, 0.0F, 0.0F},  //red
                              new float[]{0.0F, 1.0F, 0.0F, 0.0F, 0.0F},  //green
                              new float[]{0.0F, 0.0F, 1.0F, 0.0F, 0.0F},  //blue
                              new float[]{0.0F, 0.0F, 0.0F, transparency, 0.0F}, //透明度
                              new float[]{0.0F, 0.0F, 0.0F, 0.0F, 1.0F}
                                     });
                        imageAttributes.SetColorMatrix(colormatrix,
                            ColorMatrixFlag.Default,
                            ColorAdjustType.Bitmap);
                        g.DrawImage(watermarkImage,
                                    new Rectangle(x, y, watermarkWidth, watermarkHeight),
                                    0,
                                    0,
                                    watermarkWidth,
                                    watermarkHeight,
                                    GraphicsUnit.Pixel,
                                    imageAttributes);
                        imageAttributes.Dispose();
                        // The output format follows the lower-cased extension. .jpg, .jpeg and any
                        // unlisted extension such as .tif are written as JPEG.
                        string imageExtension = Path.GetExtension(physicsImagePath).ToLower();
                        System.Drawing.Imaging.ImageFormat imageFormat = System.Drawing.Imaging.ImageFormat.Jpeg;
                        switch (imageExtension)
                        {
                            case ".png":
                                imageFormat = System.Drawing.Imaging.ImageFormat.Png;
                                break;
                            case ".bmp":
                                imageFormat = System.Drawing.Imaging.ImageFormat.Bmp;
                                break;
                            case ".gif":
                                imageFormat = System.Drawing.Imaging.ImageFormat.Gif;
                                break;
                            case ".ico":
                                imageFormat = System.Drawing.Imaging.ImageFormat.Icon;
                                break;
                            case ".tiff":
                                imageFormat = System.Drawing.Imaging.ImageFormat.Tiff;
                                break;
                            default:
                                break;
                        }

                        // Both images are released before the delete and save, because
                        // Image.FromFile keeps its file open and the output overwrites the source
                        // path.
                        sourceImage.Dispose();
                        watermarkImage.Dispose();
                        File.Delete(physicsImagePath);
                        outBmp.Save(physicsImagePath, imageFormat);
                    }
                }

                // The same path is returned because the watermarked image replaced the original
                // file.
                return imagePath;
            }
        }



        #region 验证码

        /// <summary>
        /// 生成验证码图片
        /// </summary>
        /// <param name="codeLength">生成验证码的长度</param>
        /// <param name="width">图片宽度</param>
        /// <param name="height">图片高度</param>
        /// <param name="fontSize">字体大小</param>
        /// <param name="code">out 输出的验证字符所</param>
        /// <returns></returns>
        public static byte[] VerificationCode(int codeLength, int width, int height, int fontSize, out string code)
        {
            string chkCode = string.Empty;
            //颜色列表，用于验证码、噪线、噪点 
            Color[] color = {
                Color.Black, Color.Red, Color.OrangeRed, Color.Green,  Color.Indigo, Color.Blue,  Color.Brown, Color.DarkBlue, Color.Purple};

            //字体列表，用于验证码 
            string[] font = {
                "Times New Roman", "MS Mincho",  "Book Antiqua",  "Gungsuh",  "PMingLiU",  "Impact" };

            //验证码的字符集，去掉了一些容易混淆的字符 
            char[] character = {
                '2', '3', '4', '5', '6',  '8', '9',
                'A', 'B', 'C', 'D', 'E', 'F', 'G', 'H', 'J', 'K', 'L', 'M', 'N', 'P', 'R', 'S', 'T', 'W', 'X', 'Y'
                                 };
            // System.Random drives the noise, fonts, colors and placement, while the code
            // characters come from the cryptographic generator below.
            Random rnd = new Random();

            //生成验证码字符串 
            using (RandomNumberGenerator secureRnd = new RNGCryptoServiceProvider())
            {
                for (int i = 0; i <= codeLength - 1; i++)
                {
                    chkCode += character[SecureNext(secureRnd, character.Length)].ToString();
                }
            }
            //创建画布 
            Bitmap bmp = new Bitmap(width, height);
            // The bitmap and Graphics are released in the finally block, on a normal return and on
            // an exception alike.
            Graphics g = Graphics.FromImage(bmp);
            g.Clear(Color.White);
            try
            {
                //画噪线 
                for (int i = 0; i <= 4; i++)
                {
                    // Draws five noise lines, each between two random points in a random color
                    // from the list.
                    Point op = new Point();
                    Point ep = new Point();
                    op.X = rnd.Next(width);
                    op.Y = rnd.Next(height);
                    ep.X = rnd.Next(width); ;
                    ep.Y = rnd.Next(height); ;
                    Color c = color[rnd.Next(color.Length)];
                    g.DrawLine(new Pen(c), op, ep);
                }
                float x = 0.0f;
                float y = 0.0f;
                float fw = 0.0f;
                // fw is the gap before each character: the width left after the characters and 10
                // pixels, divided by codeLength in integer arithmetic. Width 100, fontSize 16 and
                // codeLength 4 give (100 - 64 - 10) / 4 = 6. A zero length skips the division and
                // yields an empty code.
                if (codeLength != 0)
                {
                    fw = (width - fontSize * codeLength - 10) / codeLength;
                }

                for (int i = 0; i <= chkCode.Length - 1; i++)
                {
                    Font f = new Font(font[rnd.Next(font.Length)], fontSize, System.Drawing.FontStyle.Italic);
                    Color c = color[rnd.Next(color.Length)];
                    // Each character picks its own font and color, and y centers the font height
                    // in the canvas by integer division, then adds 2 pixels.
                    y = (float)((height - f.Height) / 2 + 2);
                    // x advances one font size plus one gap per character, so with the numbers
                    // above the characters start at 6, 28, 50 and 72.
                    x = Convert.ToSingle(i) * fontSize + (i + 1) * fw;
                    g.DrawString(chkCode[i].ToString(), f, new SolidBrush(c), x, y);
                }
                //画噪点（点的数量可以自己调） 
                for (int i = 0; i <= 30; i++)
                {
                    // Sets 31 noise pixels, because the loop runs from 0 to 30 inclusive.
                    int x1 = rnd.Next(bmp.Width);
                    int y1 = rnd.Next(bmp.Height);
                    Color c = color[rnd.Next(color.Length)];
                    bmp.SetPixel(x1, y1, c);
                }
                // The out value is set just before encoding, and the returned bytes hold a JPEG.
                code = chkCode;
                //创建内存流
                MemoryStream ms = new MemoryStream();
                bmp.Save(ms, System.Drawing.Imaging.ImageFormat.Jpeg);
                return ms.ToArray();
            }
            finally
            {
                bmp.Dispose(); g.Dispose();
            }

        }

        /// <summary>
        /// Returns a uniform integer from 0 to maxValue - 1 by rejection sampling. Four random
        /// bytes form a uint, values at or above limit are drawn again, and the rest are reduced
        /// modulo maxValue.
        /// </summary>
        private static int SecureNext(RandomNumberGenerator rng, int maxValue)
        {
            byte[] buffer = new byte[4];
            // limit is a multiple of maxValue, so every remainder has equally many accepted
            // values. For the 27-character set, limit is 4294967295 - 21 = 4294967274 = 27 x
            // 159072862.
            uint limit = uint.MaxValue - (uint.MaxValue % (uint)maxValue);
            uint value;
            do
            {
                rng.GetBytes(buffer);
                value = BitConverter.ToUInt32(buffer, 0);
            }
            while (value >= limit);
            return (int)(value % (uint)maxValue);
        }

        #endregion
    }
}
