/*
 * Renders one article block whose settings come from the template row selected by _TemplateId,
 * which must be set through TemplateId before Page_Load runs. Page_Load resolves the language and
 * opens a connection. Get_Data reads the row into public display fields (link target, date and
 * more-link visibility, image size, layout and width), optionally loads style strings through
 * Get_Template_Style, then picks placeholder P1 or P2 and fills its repeaters through
 * Article_List. GetUrl, Get_title_num, Get_Upload and Images_Exists turn an information row's
 * values into link, title, picture and display strings.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Configuration;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Text;

namespace ValsaLia
{
	public class template_article : System.Web.UI.UserControl
	{
		OleDbConnection conn;

		public PlaceHolder P1;
		public PlaceHolder P2;
		public PlaceHolder P_Title;
		public PlaceHolder P_Header;
		public Repeater RP_1;
		public Repeater RP_2;
		public Repeater Tj_1;
		public Repeater Tj_2;

		private int Article_menuid;

		private int Infor1Id;
		private int Infor2Id;

		private int Article_title_num;
		private int Article_show_num;
		private int Article_show_type;
		public string Lanmu_title;
		public string Date_Show;
		public string Information_Url;
		public string Article_Id;
		public string Article_Content;
		public string Layout;

		public string Show_more;
		public string Target;
		public string Templath_Width;
		public string Templath_Header;
		public string ImageStyle;

		public string Template_box_style;	
		public string Template_title_style;
		public string Template_content_style;
		public string Template_list_style;
		private string P_Language;

		/// <summary>
		/// Written only through the write-only TemplateId property; left at 0, Get_Data looks up
		/// template id 0.
		/// </summary>
		public int _TemplateId;
		public int TemplateId
		{
			set{ this._TemplateId=value; }
		}


		public void Page_Load(Object sender, EventArgs e)
		{
			// The language query value takes precedence; the Language app setting is the fallback.
			// GetUrl later uses this value in links.
			if (Request.QueryString["language"]==null)
			{
				P_Language=ConfigurationManager.AppSettings["Language"].ToString();
			}
			else
			{
				P_Language=Request.QueryString["language"];
			}
			Conn myconn=new Conn();
			string ConnStr=myconn.Constr();
			conn=new OleDbConnection(ConnStr);
			conn.Open();
			Get_Data();
			conn.Close();
		}

		public void Get_Data()
		{
			string Strsql="select * from template where id=" + _TemplateId;
			OleDbCommand objCommand=new OleDbCommand(Strsql, this.conn);
			OleDbDataReader dr=objCommand.ExecuteReader();
			if (dr.Read())
			{ 
				
				Lanmu_title=dr["name"].ToString();
				Infor1Id=int.Parse(dr["infor1id"].ToString());
				Infor2Id=int.Parse(dr["infor2id"].ToString());
				
				// Only "0" keeps links in the same window; any other value opens a new one.
				if (dr["target"].ToString()=="0")
				{
					Target="_self";
				}
				else
				{
					Target="_blank";
				}

				Article_menuid=int.Parse(dr["menuid"].ToString());
				Article_title_num=int.Parse(dr["title_num"].ToString());
				Article_show_num=int.Parse(dr["show_num"].ToString());
				string Show_tj=dr["show_tj"].ToString();
				
				// "none" and "" serve as display values: "0" hides dates and anything else shows
				// them.
				if (dr["article_date_show"].ToString()=="0")
				{
					Date_Show="none";
				}
				else
				{
					Date_Show="";
				}

				// A size of 0 means no limit on that side. If both are 0, no size is set.
				if (dr["width"].ToString()!="0" && dr["height"].ToString()!="0")
				{
					// Example: width 120 and height 80 give "width:120px;height:80px".
					this.ImageStyle="width:" + dr["width"].ToString() + "px;height:" + dr["height"].ToString() + "px";

				}
				else if (dr["width"].ToString()=="0" && dr["height"].ToString()=="0")
				{
					this.ImageStyle="";
				}
				else if (dr["width"].ToString()=="0")
				{
					// Example: width 0 and height 90 give "height:90px", which leaves the width
					// free.
					this.ImageStyle="height:" + dr["height"].ToString() + "px";
				}
				else
				{
					this.ImageStyle="width:" + dr["width"].ToString() + "px";
				}

				Article_show_type=int.Parse(dr["show_type"].ToString());

				Information_Url=dr["url"].ToString();
				// Show_more is set to "none" only when there is no url; otherwise it stays null.
				if (Information_Url=="")
				{
					Show_more="none";
				}
				
				string Show_Title=dr["title_show"].ToString();
				if(Show_Title=="0")
				{
					P_Title.Visible=false;
				}

				Templath_Header=dr["template_header"].ToString();
				// The header placeholder is only switched on here, never off, so an empty header
				// leaves whatever the markup set.
				if (Templath_Header!="")
				{
					P_Header.Visible=true;
				}
				
				string Target_Style_Id=dr["template_style"].ToString();
				// Style fields stay null unless template_style names a style row other than "0".
				if (Target_Style_Id!="0" && Target_Style_Id!="")
				{
					Get_Template_Style(int.Parse(Target_Style_Id)); //改变模块样式
				}

				Layout=dr["layout"].ToString();
				// Example: layout "1" with template_width 30 gives Layout "_layout_left" and width
				// "30%". Layout "2" gives "_layout_right" with auto width; anything else gives no
				// suffix and "100%".
				switch(Layout)
				{
					case "2":

						Layout="_layout_right";
						Templath_Width="auto";
						break;
					case "1":
						Layout="_layout_left";
						Templath_Width=dr["template_width"].ToString() + "%";
						break;
					default:
						Layout="";
						Templath_Width="100%";
						break;

				}

				// Article content only decides which set is used: P1 with RP_1 and Tj_1 when
				// empty, P2 with RP_2 and Tj_2 otherwise. When show_num is above 0, the main list
				// is bound, plus the Showtype-1 list if show_tj is "1". Otherwise only that second
				// list can appear, and nothing is shown when show_tj is not "1".
				Article_Content=dr["article_content"].ToString();
				if (Article_show_num>0) //列表显示
				{
					if (Article_Content=="")
					{
						P1.Visible=true;
						Article_List(RP_1,Show_tj,0);
						if (Show_tj=="1")
						{
							Article_List(Tj_1,Show_tj,1);
						}
						
					}
					else
					{
						P2.Visible=true;
						Article_List(RP_2,Show_tj,0);
						if (Show_tj=="1")
						{
							Article_List(Tj_2,Show_tj,1);
						}
					}
				}
				else //图文展示
				{
					if (Article_Content=="")
					{
						if (Show_tj=="1")
						{
							P1.Visible=true;
							Article_List(Tj_1,Show_tj,1);
						}
					}
					else
					{
						if (Show_tj=="1")
						{
							P2.Visible=true;
							Article_List(Tj_2,Show_tj,1);
						}
					}
				}


				
			}

		}

		private void Get_Template_Style(int Id)
		{
			string Strsql="select * from style where id=" + Id;
			OleDbCommand objCommand=new OleDbCommand(Strsql, this.conn);
			OleDbDataReader dr=objCommand.ExecuteReader();
			if (dr.Read())
			{ 
				Template_box_style=dr["template_box_style"].ToString();
				// Title, content and list styles are wrapped as ready-made ` style="..."`
				// attribute text; the box style is kept as raw text.
				Template_title_style=" style=\"" + dr["template_title_style"].ToString() + "\"";
				Template_content_style=" style=\"" + dr["template_content_style"].ToString() + "\"";
				Template_list_style=" style=\"" + dr["template_list_style"].ToString() + "\"";
			}

		}

		public void Article_List(Repeater PName,string Show_tj,int Showtype)
		{
			string Strsql;
			string StrTuijian;
			if (Show_tj=="1") //栏目设置了只显示推荐内容
			{
				// With show_tj "1", the main list keeps only tuijian=0 rows, so it never repeats
				// the tuijian=1 rows shown by the Showtype-1 list.
				StrTuijian=" and tuijian=0 ";
			}
			else
			{
				StrTuijian="";
			}

			// Article_show_type 2 sorts by clicks, then newest; 1 sorts oldest first; anything
			// else sorts newest first. A nonzero Infor2Id scopes rows by infor2id, otherwise by
			// infor1id, and Showtype 1 returns all show=1, tuijian=1 rows with no top limit.
			// Example: show_num 5, show_tj "1", type 2, Infor2Id 0, Infor1Id 3 gives "select top 5
			// * from information where infor1id=3 and show=1 and tuijian=0 order by click
			// desc,thedate desc,id desc".
			switch(Article_show_type)
			{ 
				case 2: //按点击排序

					if (Infor2Id==0)//只有1级信息栏目
					{
						if (Showtype==1)
						{
							Strsql="select * from information where infor1id=" + Infor1Id + "   and show=1 and tuijian=1 order by click desc,thedate desc,id desc";
						}
						else
						{
							Strsql="select top " + Article_show_num  + " * from information where infor1id=" + Infor1Id + "   and show=1 " + StrTuijian + " order by click desc,thedate desc,id desc";
						}
	
					}
					else//二级信息栏目
					{
						if (Showtype==1)
						{
							Strsql="select * from information where  infor2id=" + Infor2Id + " and show=1 and tuijian=1 order by click desc,thedate desc,id desc";
						}
						else
						{
							Strsql="select top " + Article_show_num  + " * from information where infor2id=" + Infor2Id + "   and show=1 " + StrTuijian + "  order by click desc,thedate desc,id desc";
						}
	
					}

					break;
				case 1: //按时间排序
	
					if (Infor2Id==0)//只有1级信息栏目
					{
						if (Showtype==1)
						{
							Strsql="select * from information where infor1id=" + Infor1Id + "   and show=1 and tuijian=1 order by thedate,id";
						}
						else
						{
							Strsql="select top " + Article_show_num  + " * from information where infor1id=" + Infor1Id + "   and show=1 " + StrTuijian + " order by thedate,id";	
						}
	
					}
					else//二级信息栏目
					{
						if (Showtype==1)
						{
							Strsql="select * from information where  infor2id=" + Infor2Id + " and show=1 and tuijian=1 order by thedate,id";
						}
						else
						{
							Strsql="select top " + Article_show_num  + " * from information where infor2id=" + Infor2Id + "   and show=1 " + StrTuijian + "  order by thedate,id";
						}
	
					}
	
					break;
				default: //最近信息
	
					if (Infor2Id==0)//只有1级信息栏目
					{
						if (Showtype==1)
						{
							Strsql="select * from information where infor1id=" + Infor1Id + "   and show=1 and tuijian=1 order by thedate desc,id desc";
						}
						else
						{
							Strsql="select top " + Article_show_num  + " * from information where infor1id=" + Infor1Id + "   and show=1 " + StrTuijian + " order by thedate desc,id desc";
						}
	
					}
					else//二级信息栏目
					{
						if (Showtype==1)
						{
							Strsql="select * from information where  infor2id=" + Infor2Id + " and show=1 and tuijian=1 order by thedate desc,id desc";
						}
						else
						{
							Strsql="select top " + Article_show_num  + " * from information where infor2id=" + Infor2Id + "   and show=1 " + StrTuijian + "  order by thedate desc,id desc";
						}
	
					}
	
					break;
			}

			DataSet ds = new DataSet();
			OleDbDataAdapter myadapter=new OleDbDataAdapter(Strsql, this.conn);
			myadapter.Fill(ds,"information");
			// The repeater is made visible and bound only when rows came back; otherwise it keeps
			// the visibility set in the markup.
			if (ds.Tables["information"].Rows.Count>0)
			{
				PName.Visible=true;
				PName.DataSource=ds.Tables["information"].DefaultView;
				PName.DataBind();
				PName.Visible=true;
			}
		}

		/// <summary>
		/// Cuts a title to Article_title_num GB2312 bytes, in which a Chinese character takes two.
		/// Example: with a limit of 5, a four-character Chinese title (8 bytes) keeps 5 bytes; the
		/// half character left at the cut decodes to '?' and is removed, so two characters plus
		/// "..." are returned.
		/// </summary>
		public string Get_title_num(string Title)
		{
			Byte[] StringByte;
			System.Text.Encoding Encoder=System.Text.Encoding.GetEncoding("GB2312");
			StringByte=Encoder.GetBytes(Title);
			Byte[] ByteArray=new Byte[Article_title_num];
			int iLength = StringByte.Length;
						
			if (iLength>Article_title_num)
			{
				for (int i=0;i<Article_title_num;i++)
				{
					ByteArray[i]=StringByte[i];
				}
						
				return Encoder.GetString(ByteArray).Replace("?","") +  "...";
			}
			else
				return Title;
		}

		public string GetUrl(string lanmu1id,string lanmu3id,string Id)
		{
			string Menu_Ids;
			// A lanmu1id of "0" falls back to the template's own menuid.
			if (lanmu1id=="0")
			{
				Menu_Ids=this.Article_menuid.ToString();
			}
			else
			{
				Menu_Ids=lanmu1id;
			}

			// The language is URL-encoded once and used in both link forms.
			string LanguagePart=HttpUtility.UrlEncode(P_Language);
			string UrlRewrite=System.Configuration.ConfigurationManager.AppSettings["UrlRewrite"].ToString();
			// Example: menu 5, lanmu3id 7, id 42 gives
			// "/{language}/articleinfo/detail_5_7_42.html" when UrlRewrite is "1", otherwise the
			// index.aspx query form.
			switch(UrlRewrite)
			{
				case "1"://伪静态
					return "/" + LanguagePart + "/articleinfo/detail_" + Menu_Ids + "_" + lanmu3id + "_" + Id + ".html";
				default:
					return "/index.aspx?menuid=" + Menu_Ids + "&type=articleinfo&lanmuid=" + lanmu3id + "&infoid=" + Id + "&language=" + LanguagePart;
			}
		}

		public string Get_Upload(string Upload)
		{
			// An empty path maps to the default no-image picture, so every item has an image
			// source.
			if (Upload=="")
			{
				return "/images/noimage.gif";
			}
			else
			{
				return Upload;
			}

		}

		public string Images_Exists(string Upload)
		{
			// Returns the same "none"/"" display values as Date_Show and Show_more: "none" for an
			// empty upload path.
			if (Upload=="")
			{
				return "none";
			}
			else
			{
				return "";
			}

		}

		public bool IsNum(string str)
		{
			// Accepts only ASCII digits; null or empty gives false.
			string strNumString = "0123456789"; 
			
			if(str == "" || str == null) 
			return false;
			for(int i = 0; i < str.Length; i++) 
			{ 
			if(strNumString.IndexOf(str[i]) == -1) 
			return false;
			} 
			return true; 
		}

}
}
