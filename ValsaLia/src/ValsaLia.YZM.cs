/*
 * Builds a four-digit image verification code for an ASP.NET request. GetCode picks random digits
 * and stores them in the session, and buildcode draws that same text onto a noisy bitmap and sends
 * it to the browser as a GIF. buildcode needs a live HttpContext with session state, because
 * GetCode writes to the session while the image is being drawn.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using System.Web;
namespace ValsaLia
{
    public class YZM
    {
        public string GetCode(int num)
        {
            Random rnd = new Random();
            string str = "1,2,3,4,5,6,7,8,9,0";
            char[] Achar;
            char[] Bchar = new char[1] { ',' };
            Achar = Bchar;
            string[] Astr = str.Split(Achar);     //以,作为分隔值
            string mcodes = "";
            for (int i = 0; i < 4; i++)
            {
                // rnd.Next(10) returns 0 to 9, so every entry of Astr can be picked, and each
                // digit is followed by a space, giving a string such as "3 7 0 1 ".
                mcodes = mcodes + Astr[rnd.Next(10)].ToString() + " ";
            }
            // The session keeps the digits without spaces, so "3 7 0 1 " is stored as "3701".
            HttpContext.Current.Session["YZM"] = mcodes.Replace(" ", "").ToLower();
            return mcodes;
        }

        public void buildcode(int intFontSize, int intWidth, int intHeight)
        {
            Random rnd = new Random();
            string stFontFamily = "Arial";  //设置字体
            Color color_title = System.Drawing.Color.Yellow;
            SolidBrush brush_title = new SolidBrush(color_title);
            Color color = System.Drawing.Color.Black;
            SolidBrush brush = new SolidBrush(color);
            Font titleFont = new Font(stFontFamily, (float)intFontSize, System.Drawing.FontStyle.Bold);      //字符大小设置
            Bitmap image = new Bitmap(intWidth, intHeight, PixelFormat.Format32bppArgb);     //创建指定长宽的位图实例
            Graphics graph = System.Drawing.Graphics.FromImage(image);   //创建Graphics实例
            Rectangle r1 = new Rectangle(0, 0, intWidth, intHeight);
            graph.Clear(System.Drawing.Color.White);                     //将graph实例背景设置成白色

            //画干扰线
            Pen myPen = new Pen(System.Drawing.Color.Black, 1);
            for (int i = 0; i < 5; i++)
            {
                int x_first = rnd.Next(image.Width);
                int x_second = rnd.Next(image.Width);
                int y_first = rnd.Next(image.Height);
                int y_second = rnd.Next(image.Height);
                graph.DrawLine(myPen, x_first, y_first, x_second, y_second);
            }
            //画干扰点
            for (int i = 0; i < 20; i++)
            {
                int x = rnd.Next(image.Width);
                int y = rnd.Next(image.Height);
                // Next(Width) and Next(Height) stay below the bitmap size, so SetPixel never goes
                // out of range.
                image.SetPixel(x, y, System.Drawing.Color.Black);
            }
            // The code is generated here, so the session value always matches the digits drawn in
            // this image.
            graph.DrawString(GetCode(4), titleFont, brush, 1, 1);  //标题文字及其样式的设置

            Pen pen = new Pen(System.Drawing.Color.Black, 1);
            // The width and height are reduced by one so the border's right and bottom edges fall
            // inside the bitmap.
            graph.DrawRectangle(pen, 0, 0, image.Width - 1, image.Height - 1);//边框设置

            System.IO.MemoryStream ms = new System.IO.MemoryStream();
            image.Save(ms, System.Drawing.Imaging.ImageFormat.Gif);  //将image以gif格式保存到ms对象中
            graph.Dispose();                                         //graph对象释放
            image.Dispose();                                         //image对象释放
            HttpContext.Current.Response.ClearContent();              //解决问题．因为使用image.Save(Response.OutputStream)会报gdi+ generic error
            HttpContext.Current.Response.ContentType = "image/GIF";  //设置ContentType为"image/GIF"
            HttpContext.Current.Response.BinaryWrite(ms.ToArray());   
            // Ending the response stops any further page output from being appended after the
            // image bytes.
            HttpContext.Current.Response.End();                      
        }
    }
}
