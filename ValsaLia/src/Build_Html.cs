/*
 * Pre-renders site pages into static files by requesting the site's own dynamic pages over HTTP
 * and saving the returned markup under the physical path mapped from a site-relative path. The
 * constructor builds the local base address from the current request, so an instance can only be
 * created while HttpContext.Current is available. Each Build_ method builds a query URL, reads the
 * whole response as UTF-8, creates the target directory if it is missing, and overwrites the
 * output file. For column and sub-column pages, BuildHomeHtml decides whether the static page is
 * written or deleted, and an index.aspx stub calling Load_ValsaLia may be written next to it. Url,
 * FilePath and AspxFile are instance fields that every call overwrites.
 */
using System;
using System.Web;
using System.Net;
using System.IO;

namespace ValsaLia
{
	public class Build_Html
	{
		/// <summary>
		/// Used both to decode the fetched responses and to encode the files written to disk, so
		/// the page bytes are kept as UTF-8 end to end.
		/// </summary>
		System.Text.Encoding encoding;
		/// <summary>
		/// LocalUrl is set once in the constructor; the other three are overwritten on each build
		/// call and hold no meaning between calls.
		/// </summary>
		string Url,FilePath,AspxFile,LocalUrl;
		public Build_Html()
		{
			encoding = System.Text.Encoding.GetEncoding("UTF-8");
			LocalUrl = "http://"+ HttpContext.Current.Request.ServerVariables["SERVER_NAME"] + ":" + HttpContext.Current.Request.ServerVariables["SERVER_PORT"];
		}
		#region 生成栏目页
		/// <param name="SiteId">站点Id</param>
		/// <param name="SiteDir">站点目录</param>
		/// <param name="LanmuDir">栏目目录</param>
		/// <param name="LanmuType">栏目类型</param>
		/// <param name="LanmuId">栏目Id</param>
		/// <param name="BuildHomeHtml">是否生成主页的参数</param>
		public void Build_Lanmu(int BuildHomeHtml,string SiteId,string SiteDir,string LanmuDir,string LanmuType,string LanmuId)
		{
			// Example: "cn" becomes "/cn/" and "" becomes "/", so every URL and path below starts
			// with a slash; LanmuDir "news" becomes "news/".
			SiteDir = SiteDir == "" ? "/":"/"+SiteDir+"/";
			LanmuDir = LanmuDir == "" ? "":LanmuDir+"/";
			Url = SiteDir+"index.aspx?lanmuid="+LanmuId+"&buildhtml=1";
			System.Net.WebRequest myWebRequest=System.Net.WebRequest.Create(LocalUrl+Url);
			System.Net.WebResponse myWebResponse=myWebRequest.GetResponse();
			System.IO.Stream ReceiveStream=myWebResponse.GetResponseStream();
			// This is set after GetResponse has returned, so the 10 second limit applies only to
			// reading the body, not to getting the response.
			ReceiveStream.ReadTimeout = 10000;
			System.IO.StreamReader sr=new System.IO.StreamReader(ReceiveStream,encoding);
			string hd=sr.ReadToEnd();
			sr.Close();
			ReceiveStream.Close();
			// Example: SiteDir "/cn/" and LanmuDir "news/" give "/cn/news/", so the output is
			// /cn/news/index.html next to /cn/news/index.aspx.
			string FilePath2 = SiteDir + LanmuDir;
			if(!System.IO.Directory.Exists(HttpContext.Current.Server.MapPath(FilePath2)))
			{
				System.IO.Directory.CreateDirectory(HttpContext.Current.Server.MapPath(FilePath2));
			}
			FilePath   = System.Web.HttpContext.Current.Server.MapPath(FilePath2 + "index.html");
			AspxFile = System.Web.HttpContext.Current.Server.MapPath(FilePath2 + "index.aspx");
				
			System.IO.FileStream myFile;
			System.IO.StreamWriter mySw;
			// When the flag is not 1, any earlier index.html is removed instead, so the column is
			// no longer served as a static page.
			if(BuildHomeHtml == 1)//是否生成主页index.html文件
			{
				FilePath = System.Web.HttpContext.Current.Server.MapPath(FilePath2 + "index.html");
				myFile=new System.IO.FileStream(FilePath ,System.IO.FileMode.Create,System.IO.FileAccess.Write);
				mySw=new System.IO.StreamWriter(myFile,encoding);
				mySw.Write(hd);
				mySw.Flush();
				mySw.Close();
				myFile.Close();
				//如果随机静态aspx文件存在，而且是普通栏目，那么就删掉这个随机aspx文件
				if(System.IO.File.Exists(AspxFile) && LanmuType == "normal")
				{
					// Only "normal" columns lose their stub; other column types keep any existing
					// index.aspx.
					System.IO.File.Delete(AspxFile);
				}
			}
			else
			{
				if(System.IO.File.Exists(FilePath))
				{
					System.IO.File.Delete(FilePath);
				}
			}
				
			//生成普通和父栏目的随机静态aspx文件
			if(BuildHomeHtml ==0 && LanmuType == "normal" && IsNum(SiteId) && IsNum(LanmuId)) //栏目可以生成随机静态aspx文件
			{
				// The stub is written only when BuildHomeHtml is 0, the type is "normal" and both
				// ids are digits only. The ids are pasted into C# source here, and IsNum keeps
				// that source to plain numbers. The third argument is fixed at 0.
				hd="<% @ Page language=\"c#\" Inherits=\"ValsaLia.lanmu\"%>\r\n";
				hd += "<script Language=\"C#\" Runat=\"server\">\r\n";
				hd += "override protected void OnInit(EventArgs e)\r\n{\r\nLoad_ValsaLia(" + SiteId + "," + LanmuId + ",0);\r\n";
				hd += "}\r\n</script>";
				// FileMode.Create truncates an existing stub, so it is replaced, not appended to.
				myFile=new System.IO.FileStream(AspxFile,System.IO.FileMode.Create,System.IO.FileAccess.Write);
				mySw=new System.IO.StreamWriter(myFile,encoding);
				mySw.Write(hd);
				mySw.Flush();
				mySw.Close();
				myFile.Close();
			}
		}
		#endregion

		#region 生成子栏目页
		public void Build_SubLanmu(int BuildHomeHtml,string SiteId,string SiteDir,string LanmuId,string LanmuDir,string SubLanmuId,string ParentDir,string SublanmuDir,string SublanmuFile,string SubLanmuType,int Page )
		{
			SiteDir = SiteDir == "" ? "/":"/"+SiteDir+"/";
			LanmuDir = LanmuDir == "" ? "":LanmuDir+"/";
			// Unlike LanmuDir, a non-empty ParentDir gets a leading slash and no trailing one.
			ParentDir = ParentDir == "" ? "":"/"+ParentDir;
				
			Url = SiteDir + "index.aspx?lanmuid=" + LanmuId + "&sublanmuid=" + SubLanmuId +"&page=" + Page +"&buildhtml=1";
			System.Net.WebRequest myWebRequest=System.Net.WebRequest.Create(LocalUrl+Url);
			System.Net.WebResponse myWebResponse=myWebRequest.GetResponse();
			System.IO.Stream ReceiveStream=myWebResponse.GetResponseStream();
			ReceiveStream.ReadTimeout = 10000;
			System.IO.StreamReader sr=new System.IO.StreamReader(ReceiveStream,encoding);
			string hd=sr.ReadToEnd();
			sr.Close();
			ReceiveStream.Close();
				
			string FilePath2;
			// Example: "/cn/" + "news/" + "/a" + "/b" gives "/cn/news//a/b"; the Replace below
			// turns it into "/cn/news/a/b".
			FilePath2 = SiteDir + LanmuDir + ParentDir + SublanmuDir;
			FilePath2 = FilePath2.Replace("//","/");
			if(!System.IO.Directory.Exists(HttpContext.Current.Server.MapPath(FilePath2)))
			{
				System.IO.Directory.CreateDirectory(HttpContext.Current.Server.MapPath(FilePath2));
			}
				
			// The HTML file name comes from the caller, but the stub is always index.aspx in the
			// same directory.
			FilePath   = System.Web.HttpContext.Current.Server.MapPath(FilePath2 + "/" +SublanmuFile);
			AspxFile = System.Web.HttpContext.Current.Server.MapPath(FilePath2 + "/" +  "index.aspx");
			System.IO.FileStream myFile;
			System.IO.StreamWriter mySw;
			//如果是生成主页
			if(BuildHomeHtml == 1)//是否生成主页index.html文件
			{
				myFile = new System.IO.FileStream(FilePath,System.IO.FileMode.Create,System.IO.FileAccess.Write);
				mySw = new System.IO.StreamWriter(myFile,encoding);
				mySw.Write(hd);
				mySw.Flush();
				mySw.Close();
				myFile.Close();
					
				//如果随机静态aspx文件存在，而且是普通栏目，那么就删掉这个随机aspx文件
				if( (SubLanmuType == "" || SubLanmuType == "zdy") && System.IO.File.Exists(AspxFile))
				{
					// The stub is deleted only for sub-column types "" and "zdy"; for any other
					// type it is kept even when static HTML is written.
					System.IO.File.Delete(AspxFile);
				}
					
			}
			else
			{
				// Deletes the caller-named file, not necessarily index.html.
				if(System.IO.File.Exists(FilePath))
				{
					System.IO.File.Delete(FilePath);
				}
			}
			//生成随机静态aspx文件
			if(Page == 0 && IsNum(SiteId) && IsNum(LanmuId) && IsNum(SubLanmuId))
			{
				//如果是最后一级栏目的主页，并且子栏目是普通栏目和自定义栏目类型，而且还是生成栏目主页的操作
				//那么之前已经生成了随机静态aspx文件，这里就不用再次生成，否则就会生成两个重复的文件
				if ((SubLanmuType == "" || SubLanmuType == "zdy") && BuildHomeHtml == 1)
				{
					return ;
				}
				// Reached only for page 0. For types other than "" and "zdy" this runs even after
				// static HTML was written, so both files exist. The third argument is the
				// sub-column id, where Build_Lanmu passes 0.
				hd = "<% @ Page language=\"c#\" Inherits=\"ValsaLia.lanmu\"%>\r\n";
				hd += "<script Language=\"C#\" Runat=\"server\">\r\n";
				hd += "override protected void OnInit(EventArgs e)\r\n{\r\nLoad_ValsaLia(" + SiteId + "," + LanmuId + "," + SubLanmuId + ");\r\n";
				hd += "}\r\n</script>";
				if(!System.IO.Directory.Exists(HttpContext.Current.Server.MapPath(FilePath2)))
				{
					System.IO.Directory.CreateDirectory(HttpContext.Current.Server.MapPath(FilePath2));
				}
				myFile=new System.IO.FileStream(AspxFile,System.IO.FileMode.Create,System.IO.FileAccess.Write);
				mySw=new System.IO.StreamWriter(myFile,encoding);
				mySw.Write(hd);
				mySw.Flush();
				mySw.Close();
				myFile.Close();
			}
		}
		#endregion
			
		#region 生成新闻页
		public void Build_Detail(string SiteDir,string StaticDir,string StaticFile,string LanmuId,string SubLanmuId,string Id)
		{
			SiteDir = SiteDir == "" ? "/":"/"+SiteDir+"/";
			Url = SiteDir + "index.aspx?lanmuid=" + LanmuId + "&sublanmuid=" + SubLanmuId +"&id=" + Id;
			System.Net.WebRequest myWebRequest=System.Net.WebRequest.Create(LocalUrl+Url);
			System.Net.WebResponse myWebResponse=myWebRequest.GetResponse();
			System.IO.Stream ReceiveStream=myWebResponse.GetResponseStream();
			ReceiveStream.ReadTimeout = 10000;
			System.IO.StreamReader sr=new System.IO.StreamReader(ReceiveStream,encoding);
			string hd=sr.ReadToEnd();
			sr.Close();
			ReceiveStream.Close();
			string FilePath2 = SiteDir + StaticDir;
			if(!System.IO.Directory.Exists(HttpContext.Current.Server.MapPath(FilePath2)))
			{
				System.IO.Directory.CreateDirectory(HttpContext.Current.Server.MapPath(FilePath2));
			}
			// Example: StaticDir "2024", StaticFile "" and Id "57" write /cn/2024/57.html; a
			// non-empty StaticFile is used as the file name instead.
			if(StaticFile == "")
				FilePath   = System.Web.HttpContext.Current.Server.MapPath(FilePath2 + "/"+ Id + ".html");
			else
				FilePath   = System.Web.HttpContext.Current.Server.MapPath(FilePath2 + "/" + StaticFile);
			System.IO.FileStream myFile=new System.IO.FileStream(FilePath,System.IO.FileMode.Create,System.IO.FileAccess.Write);
			System.IO.StreamWriter mySw=new System.IO.StreamWriter(myFile,encoding);
			mySw.Write(hd);
			mySw.Flush();
			mySw.Close();
			myFile.Close();
		}
		#endregion

		#region 生成专题页
		public void Build_Zt(string SiteDir,string ZtDir,string ZtFile,string Id)
		{

			// The URL does not depend on SiteDir; SiteDir only chooses where the page is saved.
			Url = "/e/zt/index.aspx?id=" + Id;
			SiteDir = SiteDir == "" ? "/":"/"+SiteDir+"/";
			System.Net.WebRequest myWebRequest=System.Net.WebRequest.Create(LocalUrl+Url);
			System.Net.WebResponse myWebResponse=myWebRequest.GetResponse();
			System.IO.Stream ReceiveStream=myWebResponse.GetResponseStream();
			ReceiveStream.ReadTimeout = 10000;
			System.IO.StreamReader sr=new System.IO.StreamReader(ReceiveStream,encoding);
			string hd=sr.ReadToEnd();
			sr.Close();
			ReceiveStream.Close();
			string FilePath2 = SiteDir + ZtDir;
			if(!System.IO.Directory.Exists(HttpContext.Current.Server.MapPath(FilePath2)))
			{
				System.IO.Directory.CreateDirectory(HttpContext.Current.Server.MapPath(FilePath2));
			}
			FilePath = System.Web.HttpContext.Current.Server.MapPath(FilePath2 + "/" + ZtFile);
			System.IO.FileStream myFile=new System.IO.FileStream(FilePath,System.IO.FileMode.Create,System.IO.FileAccess.Write);
			System.IO.StreamWriter mySw=new System.IO.StreamWriter(myFile,encoding);
			mySw.Write(hd);
			mySw.Flush();
			mySw.Close();
			myFile.Close();
		}
		#endregion

		#region 生成文件
		/// <param name="FileUrl">页面地址</param>
		/// <param name="FileName">生成的文件</param>
		public void Build_File(string FileUrl,string FileName)
		{
			// FileUrl is appended directly to LocalUrl, so it must start with "/". Unlike the
			// other builders, this sets no read timeout and creates no directory, so FileName's
			// folder must already exist. WriteAllText overwrites any existing file.
			System.Net.WebRequest myWebRequest=System.Net.WebRequest.Create(LocalUrl+FileUrl);
			System.Net.WebResponse myWebResponse=myWebRequest.GetResponse();
			System.IO.StreamReader sr=new System.IO.StreamReader(myWebResponse.GetResponseStream(),encoding);
			string hd=sr.ReadToEnd();
			sr.Close();
			System.IO.File.WriteAllText(HttpContext.Current.Server.MapPath(FileName),hd,encoding);
		}
		#endregion


			
		/// <summary>
		/// Example: "O'Neil" becomes "O''Neil", the doubled-quote form used in SQL string literals.
		/// </summary>
		private string Sql_Format(string str)
		{
			string tmp = str.Replace("'","''");
			tmp = tmp.Replace("\"","\"");
			return tmp;
		}
		/// <summary>
		/// Returns true only for a non-empty string of ASCII digits: "0042" passes, while "-1",
		/// "1.5", " 7", "" and null fail. Length is not limited, so very long digit strings also
		/// pass.
		/// </summary>
		private bool IsNum (string str)
		{
			string Source = "0123456789";
			if(str == "" || str == null)
				return false;
			for(int i=0;i<str.Length;i++)
				if(Source.IndexOf(str[i])==-1)
					return false;
			return true;
		}
	}
}
