/*
 * Makes a JPEG thumbnail of an image in a web application and returns the thumbnail's virtual
 * path. It reads the JPEG quality from a per-site XML file and picks a free "t_" file name beside
 * the source, redirecting any "/zdy/" segment into a year-month folder under "/image/". It then
 * scales the image to fit the bounds and saves it. It relies on HttpContext.Current, so it only
 * works during a request.
 */
using System;
using System.Web;
using System.Xml;
using System.Collections;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace ValsaLia
{
    public class Thumbnail
    {
        public string Add_Thumbnail(int SiteId, string Path, int Twidth, int Theight, bool DelSource)
        {
            int quality = 100;
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            string webConfig = "/e/incs/site_" + SiteId + ".xml";
            doc.Load(HttpContext.Current.Server.MapPath(webConfig));
            // Only a "Quality" child is read, and an empty value keeps the default of 100.
            XmlNodeList nodeList = doc.SelectSingleNode("ValsaLiaConfig/Thumbnail").ChildNodes;

            System.Collections.IEnumerator ienum = nodeList.GetEnumerator();
            while (ienum.MoveNext())
            {
                XmlNode node = (XmlNode)ienum.Current;
                XmlElement element = (XmlElement)node;
                switch (element.Name)
                {
                    case "Quality":
                        if (element.InnerText != "") { quality = int.Parse(element.InnerText); }
                        break;
                }
            }

            string mapSourcePath = HttpContext.Current.Server.MapPath(Path);
            string savePath = System.IO.Path.GetDirectoryName(Path).Replace("\\", "/");
            string filename = "/t_" + System.IO.Path.GetFileName(Path);
            string filetype = System.IO.Path.GetExtension(Path);
            int i = 0;
            string onefilename = filename;
            string monthFolder = "/image/" + DateTime.Now.ToString("yyyy-MM") + "/";
            // The collision check uses the remapped path, so it tests where the file will really
            // be written. For example, if "t_a.jpg" exists, the candidates become "t_a_1.jpg",
            // then "t_a_2.jpg".
            while (File.Exists(HttpContext.Current.Server.MapPath((savePath+filename).Replace("/zdy/", monthFolder))))
            {
                i++;
                filename = onefilename.Split(new char[] { '.' })[0]+"_" + i + filetype;

            }
            string mapSavePath = savePath + filename;

            mapSavePath = mapSavePath.Replace("/zdy/", monthFolder);
            string filenewname = HttpContext.Current.Server.MapPath(mapSavePath);

            Image img = Image.FromFile(mapSourcePath);
            int towidth = img.Width;
            int toheight = img.Height;
            float temp = 1;
            // Width takes precedence, and height is checked only when the width already fits. For
            // example, 1600x1200 with a width bound of 800 gives a scale of 0.5 and an output of
            // 800x600.
            if (towidth > Twidth)
            {
                temp = (float)Twidth / (float)towidth;
                towidth = Twidth;
                toheight = (int)((float)toheight * temp);

            }
            else if (toheight > Theight)
            {
                temp = (float)Theight / (float)toheight;
                toheight = Theight;
                towidth = (int)((float)towidth * temp);

            }
            else
            {
                img.Dispose();
                // No thumbnail is made here and the source is kept even when DelSource is set.
                return Path;
            }
            Bitmap bitmap = new Bitmap(towidth, toheight);
            Graphics graphics = Graphics.FromImage(bitmap);
            // The white fill shows through wherever the source is transparent, because JPEG has no
            // alpha channel.
            graphics.Clear(Color.White);
            graphics.DrawImage(img, 0, 0, towidth, toheight);
            ImageCodecInfo[] info = ImageCodecInfo.GetImageEncoders();
            ImageCodecInfo ici = null;
            foreach (ImageCodecInfo codecInfo in info)
            {
                if (codecInfo.MimeType == "image/jpeg")
                    ici = codecInfo;

            }
            EncoderParameters ep = new EncoderParameters();
            ep.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, (long)quality);
            // The year-month folder may not exist yet.
            Directory.CreateDirectory(System.IO.Path.GetDirectoryName(filenewname));
            bitmap.Save(filenewname, ici, ep);
            graphics.Dispose();
            img.Dispose();
            // The source is deleted only after img is disposed, since Image.FromFile keeps the
            // file locked until then.
            if (DelSource)
            {
                File.Delete(mapSourcePath);

            }

            return mapSavePath;
        }
    }
}
