/*
 * Stamps rotated text onto PDF pages with iTextSharp: both paths go through IOHelper.MapPath,
 * PdfReader reads the source, and PdfStamper writes a copy to the output file with the text drawn
 * on each page's over-content layer. The text is set in red bold Helvetica at 20 points, rotated
 * 90 degrees and centred on a point 20 units in from the right edge at half the page height.
 */
using System.IO;
using iTextSharp.text;
using iTextSharp.text.pdf;

namespace ValsaLia.Utils
{
    public class PdfHelper
    {
        /// <summary>
        /// 添加右侧 90 度旋转的水印
        /// </summary>
        private static TipsInfo AddWatermarkInRight(string inputPath, string outputPath, string watermarkText, bool allPage = true)
        {
            string inputAbsPath = IOHelper.MapPath(inputPath);
            string outputAbsPath = IOHelper.MapPath(outputPath);

            // A missing source returns early, before the output file is created or truncated.
            if (!IOHelper.FileIsExists(inputAbsPath))
            {
                return new TipsInfo { State = 0, Msg = "源文件不存在" };
            }

            // 创建读取源 PDF 的流
            using (FileStream fs = new FileStream(inputAbsPath, FileMode.Open, FileAccess.Read))
            using (FileStream outputFs = new FileStream(outputAbsPath, FileMode.Create, FileAccess.Write))
            {
                // 创建 PDF 阅读器
                PdfReader reader = new PdfReader(fs);
                // 创建 PDF 书写器
                PdfStamper stamper = new PdfStamper(reader, outputFs);

                // 获取 PDF 的总页数
                int totalPages = reader.NumberOfPages;
                // iTextSharp page numbers start at 1, so a 3-page file stamps pages 1, 2 and 3.
                for (int i = 1; i <= totalPages; i++)
                {
                    // 获取当前页的内容
                    PdfContentByte pdfContent = stamper.GetOverContent(i);
                    // 创建字体
                    BaseFont bf = BaseFont.CreateFont(BaseFont.HELVETICA_BOLD, BaseFont.CP1252, BaseFont.NOT_EMBEDDED);
                    // 开始写入文本
                    pdfContent.BeginText();
                    // 设置字体和文本大小
                    pdfContent.SetFontAndSize(bf, 20);
                    // 设置文本颜色为红色
                    pdfContent.SetColorFill(BaseColor.Red);
                    // 计算文本位置，使其位于页面最右侧中间
                    // 计算 x 坐标，让文本距离右侧边缘 20
                    float x = reader.GetPageSizeWithRotation(i).Width - 20;
                    // 计算 y 坐标，让文本垂直居中
                    float y = reader.GetPageSizeWithRotation(i).Height / 2;
                    // 旋转 90 度后显示文本
                    pdfContent.ShowTextAligned(Element.ALIGN_CENTER, watermarkText, x, y, 90);
                    // 结束写入文本
                    pdfContent.EndText();

                    // This check comes after drawing, so with allPage false page 1 is still
                    // stamped before the loop stops.
                    if (!allPage)
                        break;
                }

                // 关闭流
                stamper.Close();
                // The stamper is closed first so the stamped copy is written while the using
                // blocks still hold both streams open.
                reader.Close();
            }
            // Data carries the caller's outputPath as passed in, not the mapped absolute path that
            // was written.
            return new TipsInfo { State = 0, Data = outputPath, Msg = "success" };
        }
    }
}
