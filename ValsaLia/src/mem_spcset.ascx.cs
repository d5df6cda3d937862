/*
 * Lets a member view and edit their space settings. On a plain request, Page_Load loads the title,
 * introductions, banner and avatar for UserName into protected fields for the markup. On a post
 * with post=edit, DoAction first checks the referer host, then mydata writes the submitted fields
 * and any uploaded images back to the same row and swaps the visible placeholder. One OleDb
 * connection is opened in Page_Load and used by every query, and _UserName must be set before
 * Page_Load runs.
 */
using System;
using System.Data;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Data.SqlClient;
using System.Data.OleDb;
using System.IO;

namespace ValsaLia
{
  public class mem_spcset : System.Web.UI.UserControl
  {
   protected System.Web.UI.WebControls.PlaceHolder P1;
   protected System.Web.UI.WebControls.PlaceHolder P2;
   OleDbConnection conn;
   protected string UID = "";
   protected string UserName = "";
   protected string SpaceTitle = "";
   protected string SpaceIntroduction = "";
   protected string SpaceBanner = "";
   protected string Introduction = "";
   protected string HeadImage = ""; 
   /// <summary>
   /// Holds the s query-string value; Get_Url echoes it, and upfiles parses it as an integer for
   /// the thumbnail, which throws a FormatException if it is not numeric.
   /// </summary>
   private string key;

	public string _UserName
	{ 
		set 
		{
			this.UserName=value ;     
	   }
    }
    protected void Page_Load(object sender, System.EventArgs e)
    
   { 
   key=Request.QueryString["s"];
   Conn myconn=new Conn();
   conn=myconn.OleDbConn();
   conn.Open();
   
   // DoAction runs before mydata because its Response.End stops the request before any row is
   // written.
   if ( Request.Form["post"] =="edit" ) 
    {DoAction();
     mydata();}
   else
   { get_user();}
   conn.Close(); 
    }
				

  private void get_user()
  {OleDbDataReader MyRead;

      string sql="select id,space_title,space_introduction,space_banner,introduction,head_image from pa_member where username=?";
	  OleDbCommand MyCmd = new OleDbCommand(sql, conn);
	  // A null user name is bound as an empty string; if no row matches, every field keeps its
	  // empty default and the image fallbacks below are not applied.
	  MyCmd.Parameters.AddWithValue("@username", UserName ?? "");
	  MyRead = MyCmd.ExecuteReader(); 
	  if (MyRead.Read())
	  {
      UID=MyRead["id"].ToString();
	    SpaceTitle=Server.HtmlEncode(MyRead["space_title"].ToString());
	    SpaceIntroduction=Server.HtmlEncode(MyRead["space_introduction"].ToString());
	    SpaceBanner=MyRead["space_banner"].ToString();
	    Introduction=Server.HtmlEncode(MyRead["introduction"].ToString());
        HeadImage=MyRead["head_image"].ToString();
        // The image paths are not HTML-encoded and fall back to the stock images when their column
        // is empty.
        if (HeadImage=="")
        {
        HeadImage="/e/member/images/defaultface.gif";
        }   
        if (SpaceBanner=="")
        {
        SpaceBanner="/e/member/images/spacebanner.gif";
        }   
	  }
	  MyRead.Close();
	 
  }

   private void mydata()
   {  string sql="select  * from pa_member where username=?";
      DataSet myset = new DataSet();
	   OleDbDataAdapter myda = new OleDbDataAdapter(sql, conn);	
	   myda.SelectCommand.Parameters.AddWithValue("@username", UserName ?? "");
	   // The command builder derives the update that myda.Update runs from this select; Rows[0]
	   // then assumes the user's row exists.
	   OleDbCommandBuilder mybuilder = new OleDbCommandBuilder(myda);
	   myda.Fill(myset,"tb");
	 
       DataRow row;

    row = myset.Tables["tb"].Rows[0];
    row["space_title"] = Request.Form["space_title"];
    // Caps the introduction at 250 characters: a 300-character entry keeps its first 250, and a
    // 249-character entry is stored whole.
    if (Request.Form["space_introduction"].Length<250) 
    {
        row["space_introduction"] = Request.Form["space_introduction"];
    }
    else
    {
        row["space_introduction"] = Request.Form["space_introduction"].Substring(0, 250);
    }
    row["introduction"] = Request.Form["introduction"];
    // An empty result means no file was sent, so the stored image path is kept.
    string spaceBanner = upfiles("space_banner", "spacebanner", 0);
    if (spaceBanner != "") row["space_banner"] = spaceBanner;
    string headImage = upfiles("headimage", "head", 1);
    if (headImage != "") row["head_image"] = headImage;
   myda.Update(myset,"tb"); 
  P1.Visible=false;
  P2.Visible=true; 

   }

  private string upfiles(string UF_Html,string TypeStr,int Thumbnail)
  {
	string FilePath;
	System.Web.HttpPostedFile MyPostedFile=Request.Files[UF_Html];
   int FileSize=MyPostedFile.ContentLength;
   if(FileSize>0)
   {
	   string FileExtension=Path.GetExtension(MyPostedFile.FileName);
	   
// The extension match is case sensitive, so photo.JPG takes the same alert-and-end path as
// photo.txt.
if(Array.IndexOf(new string[] {".jpg", ".jpeg", ".gif", ".png", ".bmp"}, FileExtension)<0)
{
   Response.Write("<script type='text/javascript'>alert('图片格式错误!');history.back()</script>");
   Response.End();
   return "";
}
// The limit is 1,024,000 bytes, so a 1,024,001-byte image is turned away before anything is
// written.
if (FileSize>1024000)
{
Response.Write("<script type='text/javascript'>alert('图片大小控制在1000kb以内!');history.back()</script>");
    Response.End();
    return "";
}
	   string UpPath="/e/space/upload/"+UserName+"/";
    if (!Directory.Exists(Server.MapPath(UpPath)))
     {
    	   Directory.CreateDirectory(Server.MapPath(UpPath));
     }
	   
	   // The file name is fixed per type, so a new head.png overwrites the old one, while a new
	   // head.jpg is saved beside an older head.png.
	   FilePath=UpPath + TypeStr + FileExtension;
     
     if (File.Exists(Server.MapPath(FilePath)))
     {
	   	File.Delete(Server.MapPath(FilePath));
     }	 
   	  MyPostedFile.SaveAs(Server.MapPath(FilePath));
   	  if (Thumbnail==1)
   	  {
   	  Thumbnail tb=new Thumbnail();
   	  // Only the avatar call passes 1, so only the avatar goes to Add_Thumbnail with 200, 200 and
   	  // the parsed key; the path it returns becomes the stored value.
   	  FilePath=tb.Add_Thumbnail(System.Int32.Parse(key), FilePath, 200, 200, true);
   	  }
   }
   else
   {
	   FilePath="";
   }
   
	return FilePath;
  }



 private void DoAction()
{
		string referer,ThisUrl;
		referer = Request.ServerVariables["HTTP_REFERER"];
		ThisUrl = Request.ServerVariables["SERVER_NAME"];
		if (referer==null)
		{
Response.Write("<script language=javascript>alert('Invalid Submit');</script>");
Response.End();
		return;
		}
		referer = referer.Replace("https://","").Replace("http://","");
		// Scheme, port and path are stripped before comparing, so a referer of host:8080/page
		// yields host, which must equal SERVER_NAME.
		if (referer.Split('/')[0].Split(':')[0] != ThisUrl)
		{

Response.Write("<script language=javascript>alert('Invalid Submit');</script>");
Response.End();
		}
		
}

   //跳转URL
   protected string Get_Url(string Type)
   {  
      string Url;  
      // With key 12 and type info, this gives index.aspx?s=12&type=info.
      Url="index.aspx?s="+key+"&type="+Type;
      return Url; 
   }


        private bool checknumber(string inputstring)
	 {	
		if (String.IsNullOrEmpty(inputstring))
		{
			return false;
		}
		string instr;
		instr="abcdefghijklmnopqrstuvwxyz0123456789_";
		string s;
		s=inputstring.ToLower();
		int i=0;
		for(i=0;i<s.Length;i++)
		{	
			if (instr.IndexOf(s[i])==-1)
			{	
				return false;
			}
		}
		return true;

	} 

    
  }
}
