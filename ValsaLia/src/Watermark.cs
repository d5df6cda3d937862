/*
 * Stamps a watermark onto an image file on disk and overwrites it. Add_Watermark resets the
 * defaults and reads the WaterMark section of the site's XML config into instance fields. It then
 * hands off to Add_Pic, which overlays an image, or Add_Text, which draws a string. Both read
 * those fields, so they only work after Add_Watermark has filled them. Each redraws the picture
 * onto a white bitmap, places the mark on a 3x3 grid, re-encodes as JPEG and returns the path it
 * was given.
 */
using System;
using System.IO;
using System.Xml;
using System.Text;
using System.Web;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;

using System.Text.RegularExpressions;

namespace ValsaLia
{


	public class Watermark
	{

		private string Pic_Url;
		private string Font_Text;
		private string Font_Color;
		private string Font_Style;
		private string Font_Type;
		private string Water_Site;
		private int Font_Size;
		/// <summary>
		/// Opacity on a 0–10 scale: 10 is fully opaque and 5 is about half.
		/// </summary>
		private int Alpha;
		private int MarkQuality;
		/// <summary>
		/// Top-left corner of the mark, recomputed from Water_Site by each drawing method.
		/// </summary>
		private int x;
		private int y;

		private int MinWidth;
		private int MinHeight;
		/// <summary>
		/// Set by Add_Watermark_InEditor and not reset by Add_Watermark, so it stays 1 for the rest
		/// of this instance's life.
		/// </summary>
		private int IsEditor;



		public string Add_Watermark_InEditor(int SiteId,string Path)
		{
			IsEditor=1;
			return Add_Watermark(SiteId, Path);
		}
		/****************************
		 * 筛选原图查询是否需要添加水印
		 * ***************************/
		public string Add_Watermark(int SiteId,string Path)
		{
			x=10;
			y=10;
			MinWidth=200;
			MinHeight=200;
			Font_Size=20;
			Alpha=10;
			MarkQuality=80;
			Font_Text="";
			Font_Color="#ffffff";
			Font_Style="1";
			Font_Type = "Arial Black";
			Water_Site = "1";

			// Settings are reset first so values left over from an earlier call on this instance
			// do not carry into this one.
			XmlDocument doc=new XmlDocument();
			doc.XmlResolver=null;
			string SiteConfigPath;

			// Site 0 reads site.xml; any other id, e.g. 3, reads site_3.xml.
			if(SiteId==0)
			{
				SiteConfigPath="/e/incs/site.xml";
			}
			else
			{
				SiteConfigPath="/e/incs/site_"+SiteId+".xml";
			}

			doc.Load(HttpContext.Current.Server.MapPath(SiteConfigPath));
			XmlNodeList watermark=doc.SelectSingleNode("ValsaLiaConfig/WaterMark").ChildNodes;

			// Elements are handled in document order, so an Open or UsedInEditor of "0" returns
			// the path untouched, with no drawing, as soon as it is reached.
			foreach(XmlNode nN in watermark)
			{
				XmlElement xe=(XmlElement)nN;

				switch(xe.Name)
				{
					case "Open":
						if(xe.InnerText=="0")
						{
							return Path;
						}
						break;
					case "UsedInEditor":
						if(IsEditor==1 && xe.InnerText=="0")
						{
							return Path;
						}
						break;
					case "Quality":
					if(xe.InnerText!="")
					{
						MarkQuality=int.Parse(xe.InnerText);
					}
					break;
					case "PicUrl":
					if(xe.InnerText!="")
					{
						Pic_Url=xe.InnerText;
					}

					// The mark image is dropped (empty Pic_Url) if its file is missing, which
					// sends the work to the text path instead.
					if(!System.IO.File.Exists(HttpContext.Current.Server.MapPath(Pic_Url)))
					{
						Pic_Url="";
					}
					else
					{
						string ext=System.IO.Path.GetExtension(Pic_Url);
						// The extension must appear in this list, e.g. ".png" is found at index
						// 15.
						if(".gif,.jpg,.bmp,.png".IndexOf(ext)<0)
						{
							Pic_Url="";
						}
					}
					break;
					case "FontText":
					if(xe.InnerText!="")
					{
						Font_Text=xe.InnerText;
					}
					break;
					case "FontColor":
					if(xe.InnerText!="")
					{
						Font_Color=xe.InnerText;
					}
					break;
					case "FontStyle":
					if(xe.InnerText!="")
					{
						Font_Style=xe.InnerText;
					}
					break;
					case "FontSize":
					if(xe.InnerText!="")
					{
						Font_Size=int.Parse(xe.InnerText);
					}
					break;

					case "FontType":
					if(xe.InnerText!="")
					{
						Font_Type=xe.InnerText;
					}
					break;

					case "FontSite":
					if(xe.InnerText!="")
					{
						Water_Site=xe.InnerText;
					}
					break;
					case "Alpha":
					if(xe.InnerText!="")
					{
						Alpha=int.Parse(xe.InnerText);
					}
					break;
					case "MinWidth":
					if(xe.InnerText!="")
					{
						MinWidth=int.Parse(xe.InnerText);
					}
					break;
					case "MinHeight":
					if(xe.InnerText!="")
					{
						MinHeight=int.Parse(xe.InnerText);
					}
					break;
				}
				
			}
			// An empty Pic_Url means text mode; otherwise the image overlay is used.
			if (Pic_Url == "")
				return Add_Text(Path);
			else
				return Add_Pic(Path);
		}

		/* 图片水印 */
		private string Add_Pic(string Path)
		{
			string FilePath=HttpContext.Current.Server.MapPath(Path);
			string sFile=FilePath;
			Image Img=System.Drawing.Image.FromFile(FilePath);
			int w=Img.Width;
			int h=Img.Height;


			string Pic_Url2=HttpContext.Current.Server.MapPath(Pic_Url);
			Image MarkImg=System.Drawing.Image.FromFile(Pic_Url2);
			int sw=MarkImg.Width;
			int sh=MarkImg.Height;




			// Images smaller than the minimum in either dimension are returned unchanged. Both
			// images are disposed so their files are released.
			if (w < this.MinWidth || h < this.MinHeight)
			{
				Img.Dispose();
				MarkImg.Dispose();
				return Path;
			}

			// Grid positions 1–9 run row by row from the top left, with a 10px margin. Example:
			// w=800 and sw=100 at "5" gives x=400-50=350; at "9" it gives x=800-100-10=690.
			switch (this.Water_Site) {
				case "1":
					x = 10;
					y = 10;
					break;
				case "2":
					x = w / 2 - sw / 2;
					y = 10;
					break;
				case "3":
					x = w - sw - 10;
					y = 10;
					break;
				case "4":
					x = 10;
					y = h / 2 - sh / 2;
					break;
				case "5":
					x = w / 2 - sw / 2;
					y = h / 2 - sh / 2;
					break;
				case "6":
					x = w - sw - 10;
					y = h / 2 - sh / 2;
					break;
				case "7":
					x = 10;
					y = h - sh - 10;
					break;
				case "8":
					x = w / 2 - sw / 2;
					y = h - sh - 10;
					break;
				case "9":
					x = w - sw - 10;
					y = h - sh - 10;
					break;
			}

			Bitmap bmp=new Bitmap(w,h);
			Graphics g=Graphics.FromImage(bmp);
			g.Clear(Color.White);
			g.DrawImage(Img,0,0,w,h);
			ImageAttributes ia = new ImageAttributes();
			float[][] colorMatrixElements;
			// This identity matrix scales only the alpha channel, by Alpha/10, so Alpha 5 draws
			// the mark at half opacity.
			colorMatrixElements = new float[][] {
				new float[] {1.0F,  0.0F,  0.0F,  0.0F, 0.0F},
				new float[] {0.0F,  1.0F,  0.0F,  0.0F, 0.0F},
				new float[] {0.0F,  0.0F,  1.0F,  0.0F, 0.0F},
				new float[] {0.0F,  0.0F,  0.0F,  (float)Alpha/10, 0.0F},
				new float[] {0.0F,  0.0F,  0.0F,  0.0F, 1.0F}};
			ColorMatrix cm = new ColorMatrix(colorMatrixElements);
			ia.SetColorMatrix(cm, ColorMatrixFlag.Default, ColorAdjustType.Bitmap);

			g.DrawImage(MarkImg,new Rectangle(x,y,sw,sh),0,0,sw,sh,GraphicsUnit.Pixel,ia);
			ia.Dispose();

			ImageCodecInfo[] codec=System.Drawing.Imaging.ImageCodecInfo.GetImageEncoders();

			ImageCodecInfo ici=null;

			// The last encoder with the JPEG MIME type is chosen, so the output is JPEG whatever
			// the file's extension.
			foreach(ImageCodecInfo i in codec)
			{
				if(i.MimeType=="image/jpeg") ici=i;
			}
			EncoderParameters ep=new EncoderParameters();
			ep.Param[0]=new EncoderParameter(System.Drawing.Imaging.Encoder.Quality,MarkQuality);

			// Image.FromFile keeps the source file locked until disposed, so disposal must come
			// before the delete and the save to the same path.
			Img.Dispose();
			MarkImg.Dispose();
			File.Delete(FilePath);
			bmp.Save(sFile,ici,ep);
			g.Dispose();
			return Path;
		}


		/* 文字水印 */
		private string Add_Text(string Path)
		{
			
			string FilePath=HttpContext.Current.Server.MapPath(Path);
			string sFile=FilePath;
			FontStyle fs=FontStyle.Regular;
			// Style "2" is bold, "3" is bold italic, and any other value stays regular.
			switch(Font_Style)
				{
					case "2":
					fs=FontStyle.Bold;
					break;
					case "3":
					fs=FontStyle.Bold;
					fs=fs|FontStyle.Italic;
					break;
				}


			Color TextColor = System.Drawing.ColorTranslator.FromHtml(Font_Color);
			SolidBrush Fonts=new SolidBrush(TextColor);
			// Alpha*25.5 maps 0–10 to 0–255. Example: 5 gives 127.5, which truncates to 127.
			Fonts= new SolidBrush(Color.FromArgb((int)(Alpha*25.5),TextColor.R,TextColor.G,TextColor.B));
			Font font=new Font(Font_Type,Font_Size,fs);
			
			Image Img=System.Drawing.Image.FromFile(FilePath);
			int w=Img.Width;
			int h=Img.Height;


			// The text size is estimated, not measured. "Hello" at size 20 gives 5*20=100 wide,
			// 110 in Arial Black, and 24 high. Four ideographs at size 20 give 80*1.5=120 wide and
			// 20 high.
			int fontHeight=Font_Size;
			int fontWidth=Font_Text.Length*Font_Size;

			if(Is_Chinese(Font_Text))
			{
				fontWidth=(int)((float)fontWidth*1.5);
			}
			else
			{
				if(Font_Type=="Arial Black") {fontWidth=(int)((float)fontWidth*1.1);}
				fontHeight=(int)((float)fontHeight*1.2);
			}
			



			if(w<MinWidth || h<MinHeight)
			{
				Img.Dispose();
				return Path;
			}

			switch(Water_Site)
			{
					case "1":
					x=10;
					y=10;
					break;
					case "2":
					x=w/2-fontWidth/2;
					y=10;
					break;
					case "3":
					x=w-fontWidth-10;
					y=10;
					break;
					case "4":
					x=10;
					y=h/2-fontHeight/2;
					break;
					case "5":
					x=w/2-fontWidth/2;
					y=h/2-fontHeight/2;
					break;
					case "6":
					x=w-fontWidth-10;
					y=h/2-fontHeight/2;
					break;
					case "7":
					x=10;
					// The bottom row uses a 15px margin here, not the 10px used in Add_Pic.
					y=h-fontHeight-15;
					break;
					case "8":
					x=w/2-fontWidth/2;
					y=h-fontHeight-15;
					break;
					case "9":
					x=w-fontWidth-10;
					y=h-fontHeight-15;
					break;

			}
			


			Bitmap bmp=new Bitmap(w,h);
			Graphics g=Graphics.FromImage(bmp);
			g.Clear(Color.White);
			g.DrawImage(Img,0,0,w,h);
			g.TextRenderingHint=System.Drawing.Text.TextRenderingHint.AntiAlias;

			g.DrawString(Font_Text,font,Fonts,x,y);


			
			ImageCodecInfo[] codec=System.Drawing.Imaging.ImageCodecInfo.GetImageEncoders();

			ImageCodecInfo ici=null;

			foreach(ImageCodecInfo i in codec)
			{
				if(i.MimeType=="image/jpeg") ici=i;
			}
			EncoderParameters ep=new EncoderParameters();
			ep.Param[0]=new EncoderParameter(System.Drawing.Imaging.Encoder.Quality,MarkQuality);

			// The source is disposed before deletion for the same file-lock reason as in Add_Pic.
			Img.Dispose();
			File.Delete(FilePath);
			bmp.Save(sFile,ici,ep);
			g.Dispose();


			
			return Path;
		}

		private bool Is_Chinese(string str)
		{
			// A single character in the range U+4E00 to U+9FA5 anywhere in the string is enough to
			// return true.
			string re="[\\u4e00-\\u9fa5]";
			Regex r = new Regex(re, RegexOptions.IgnoreCase);
			Match m = r.Match(str); 
			if(m.Success)
			{
				return true;
			}
			else
			{
				return false;
			}
		}
	}

}
