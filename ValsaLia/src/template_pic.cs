/*
 * Renders a configurable picture list block on a page, using settings read from one row of the
 * template table. Page_Load picks the language from the query string, or from the Language app
 * setting when absent, and opens the shared connection. It then calls Get_Data, which reads the
 * row, fills the public style and layout strings the markup reads, and toggles placeholders. When
 * the row names a style, Get_Data calls Get_Template_Style, and it always ends with Data_List,
 * which binds products or information items to one of two DataLists. The markup then calls the
 * Get_* helpers per item to build titles, links and image paths.
 */
namespace ValsaLia
{
	using System;
	using System.Configuration;
	using System.Data;
	using System.Data.OleDb;
	using System.Text;
	using System.Web;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
	public class template_pic : System.Web.UI.UserControl
	{
		/// <summary>
		/// Opened in Page_Load and shared by Get_Data, Get_Template_Style and Data_List, so those
		/// methods only work between the Open and Close calls there.
		/// </summary>
		OleDbConnection conn;
		public string Lanmu_title;
		public DataList DL_List_1;
		public DataList DL_List_2;
		public string Pic_Url;
		public string CurrentId;
		public string Show_more;
		public string Layout;
		public string ImageStyle;
		public string Target;
		public string Pic_Spacing;
		public string Pic_Name_Show;
		public string Templath_Width;
		public string Templath_Header;
		private int Menu_Id;
		private int Infor1Id;
		private int Infor2Id;
		private int Prod1Id;
		private int Prod2Id;
		public string Template_box_style;
		public string Template_title_style;
		public string Template_content_style;
		public string Template_list_style;
		public string Template_pic_style;
		public PlaceHolder Marquee_Td2;
		public PlaceHolder Marquee_Set;
		public PlaceHolder P_Title;
		public PlaceHolder P_Header;
		/// <summary>
		/// Row id of the template record to render, and the only input Get_Data uses to find its
		/// settings.
		/// </summary>
		public int _TemplateId;
		private int Title_Num;
		private int Pic_Columns;
		private int Show_Type;
		private int Pic_Type;
		private int Show_Num;
		private int Show_Style;
		private string P_Language;
		public int TemplateId
		{
			// Write-only, so the id must be set before Page_Load runs Get_Data.
			set {_TemplateId=value;}
		}
		public void Page_Load(System.Object sender,EventArgs e){
			if(Request.QueryString["language"]==null)
			{
				P_Language=ConfigurationManager.AppSettings["Language"].ToString();
			}
			else
			{
				P_Language=Request.QueryString["language"];
			}
			Conn Conn_str=new Conn();
			string Constr=Conn_str.Constr();
			conn=new OleDbConnection(Constr);
			conn.Open();
			Get_Data();
			conn.Close();
		}
		public void Get_Data()
		{
			string mysql="select * from template where id="+_TemplateId;
			OleDbCommand myCommand=new OleDbCommand(mysql,conn);
			OleDbDataReader dr=myCommand.ExecuteReader();
			if(dr.Read())
			{
				CurrentId=dr["id"].ToString();
				Lanmu_title=dr["name"].ToString();
				Menu_Id=int.Parse(dr["menuid"].ToString());
				Infor1Id=int.Parse(dr["infor1id"].ToString());
				Infor2Id=int.Parse(dr["infor2id"].ToString());
				Prod1Id=int.Parse(dr["prod1id"].ToString());
				Prod2Id=int.Parse(dr["prod2id"].ToString());
				if(dr["target"].ToString()=="0")
				{
					Target="_self";
				}
				else
				{
					Target="_blank";
				}
				Show_Style=int.Parse(dr["show_style"].ToString());
				// The width and height columns give pixel sizes, where "0" means unset. For
				// example, width 120 and height 0 gives "width:120px", and both 0 gives an empty
				// style.
				if(dr["width"].ToString()!="0" && dr["height"].ToString()!="0")
				{
					ImageStyle="width:"+dr["width"].ToString()+"px"+";height:"+dr["height"].ToString()+"px";
				}
				else
				{
					if((dr["width"].ToString()=="0")&&(dr["height"].ToString()=="0"))
					{
						ImageStyle="";
					}
					else if(dr["width"].ToString()=="0")
					{
						ImageStyle="height:"+dr["height"].ToString()+"px";
					}
					else
					{
						ImageStyle="width:"+dr["width"].ToString()+"px";
					}
				}
				// Only values 1 and 0 change the marquee placeholders; any other show_style leaves
				// their visibility as the markup set it.
				switch(Show_Style)
				{
					case 1:
						Marquee_Set.Visible=true;
						Marquee_Td2.Visible=true;
						break;
					case 0:
						Marquee_Set.Visible=false;
						Marquee_Td2.Visible=false;
						break;
				}
				Pic_Type=int.Parse(dr["pic_type"].ToString());
				Show_Type=int.Parse(dr["show_type"].ToString());
				Pic_Columns=int.Parse(dr["pic_columns"].ToString());
				Title_Num=int.Parse(dr["title_num"].ToString());
				// A title_num of 0 hides item names, and Get_title_num then returns an empty
				// string.
				if(Title_Num==0)
				{
					Pic_Name_Show="none";
				}
				Show_Num=int.Parse(dr["show_num"].ToString());
				// When the item count fits in one row, for example show_num 4 with pic_columns 4,
				// the row spacing is suppressed.
				if(Show_Num<=Pic_Columns)
				{
					Pic_Spacing="none";
				}
				Pic_Url=dr["url"].ToString();
				string title_show=dr["title_show"].ToString();
				if(title_show=="0")
				{
					P_Title.Visible=false;
				}
				Templath_Header=dr["template_header"].ToString();
				if(Templath_Header!="")
				{
					P_Header.Visible=true;
				}
				string template_style=dr["template_style"].ToString();
				// Both "0" and "" mean no style row, and the Template_*_style fields then stay
				// null.
				if(template_style!="0" && template_style!="")
				{
					Get_Template_Style(int.Parse(template_style));
				}
				if(Pic_Url=="")
				{
					Show_more="none";
				}
				Layout=dr["layout"].ToString();
				// Layout "2" gives right alignment at auto width, and "1" gives left alignment at
				// template_width percent, for example 30 becoming "30%". Any other value spans the
				// full width with no layout suffix.
				switch(Layout)
				{
					case "2":
						Layout="_layout_right";
						Templath_Width="auto";
						break;
					case "1":
						Layout="_layout_left";
						Templath_Width=dr["template_width"].ToString()+"%";
						break;
					default:
						Layout="";
						Templath_Width="100%";
						break;
				}
				// Pic_Type 0 binds products into DL_List_1; any other value binds information
				// items into DL_List_2, and the unused list is hidden.
				if(Pic_Type==0)
				{
					Data_List(DL_List_1);
					DL_List_1.Visible=true;
					DL_List_2.Visible=false;
				}
				else
				{
					Data_List(DL_List_2);
					DL_List_2.Visible=true;
					DL_List_1.Visible=false;
				}
			}
		}
		private void Get_Template_Style(int Id)
		{
			string mysql="select * from style where id="+Id;
			OleDbCommand myCommand=new OleDbCommand(mysql,conn);
			OleDbDataReader dr=myCommand.ExecuteReader();
			if(dr.Read())
			{
				Template_box_style=dr["template_box_style"].ToString();
				Template_title_style=" style=\""+dr["template_title_style"].ToString()+"\"";
				Template_content_style=" style=\""+dr["template_content_style"].ToString()+"\"";
				Template_list_style=" style=\""+dr["template_list_style"].ToString()+"\"";
				Template_pic_style=" style=\""+dr["template_pic_style"].ToString()+"\"";
			}
		}
		/// <summary>
		/// Builds a TOP Show_Num query, fills a DataSet, and binds it to DL with Pic_Columns items
		/// per row.
		/// </summary>
		public void Data_List(DataList DL)
		{
			string mySql;
			string sql1;
			string sql2;
			bool byLanguage=false;
			// sql1 is the suffix for the product table and sql2 for the information table, which
			// also requires show=1. Show_Type 3 filters new=1, 2 filters tuijian=1, 1 sorts oldest
			// first, and any other value sorts newest first.
			switch(Show_Type)
			{
				case 3:
					sql1=" and new=1   order by thedate desc,id desc";
					sql2=" and show=1  order by thedate desc,id desc";
					break;
				case 2:
					sql1=" and tuijian=1  order by thedate desc,id desc";
					sql2=" and tuijian=1  and show=1  order by thedate desc,id desc";
					break;
				case 1:
					sql1="  order by thedate,id";
					sql2="  and show=1  order by thedate,id";
					break;
				default:
					sql1="  order by thedate desc,id desc";
					sql2="  and show=1  order by thedate desc,id desc";
					break;
			}
			switch(Pic_Type)
			{
				// The narrowest nonzero category wins: the second-level id first, then the
				// first-level id. When both are 0, every row in the current language whose
				// first-level id is nonzero is listed.
				case 0:
					if(Prod2Id==0)
					{
						if(Prod1Id==0)
						{
							mySql="select top "+Show_Num+" * from product where planguage=? and  prod1id<>"+Prod1Id+sql1;
							byLanguage=true;
						}
						else
						{
							mySql="select top "+Show_Num+" * from product where prod1id="+Prod1Id+sql1;
						}
					}
					else
					{
						mySql="select top "+Show_Num+" * from product where prod2id="+Prod2Id+sql1;
					}
					break;
				default:
					if(Infor2Id==0)
					{
						if(Infor1Id==0)
						{
							mySql="select top "+Show_Num+" * from information where planguage=? and  infor1id<>"+Infor1Id+sql2;
							byLanguage=true;
						}
						else
						{
							mySql="select top "+Show_Num+" * from information where infor1id="+Infor1Id+sql2;
						}
					}
					else
					{
						mySql="select top "+Show_Num+" * from information where infor2id="+Infor2Id+sql2;
					}
					break;
			}
			DataSet ds=new DataSet();
			OleDbDataAdapter myAdapter=new OleDbDataAdapter(mySql,conn);
			// The language value is bound to the single ? placeholder only in the branches that
			// contain it. OleDb binds parameters by position, not by name.
			if(byLanguage)
			{
				myAdapter.SelectCommand.Parameters.AddWithValue("@planguage",P_Language);
			}
			myAdapter.Fill(ds,"Table1");
			DL.RepeatColumns=Pic_Columns;
			DL.DataSource=ds.Tables["Table1"].DefaultView;
			DL.DataBind();
		}
		/// <summary>
		/// Truncates by GB2312 byte count rather than by character count, so wide characters use
		/// more of the budget. For example, with Title_Num 6 and an 8-byte title "ABCDEFGH", the
		/// first 6 bytes decode to "ABCDEF", which is returned as "ABCDEF...". Every "?" in the
		/// decoded prefix is removed before the ellipsis is added.
		/// </summary>
		public string Get_title_num(string Title){
			if(Title_Num==0)
			{
				return "";
			}
			else
			{
				Encoding code=Encoding.GetEncoding("GB2312");
				byte[] bytes = code.GetBytes(Title);
				byte[] bytes_sub =new byte[Title_Num]; 
				int p=bytes.Length;     
				if(p>Title_Num)   
				{         
					for(int i=0;i<Title_Num;i++)      
					{         
						bytes_sub[i]=bytes[i];    
					}               
					string substring = code.GetString(bytes_sub);
					return substring.Replace("?","")+"...";
				}
				else      
				{         
					return Title;
				}
			}
		}
		/// <summary>
		/// A first-level id of "0" falls back to the template's menuid. With UrlRewrite "1", lid 5,
		/// lanmu3id 7, Id 42 and language "en", the result is "/en/articleinfo/detail_5_7_42.html";
		/// otherwise a query-string link to index.aspx is returned.
		/// </summary>
		public string Get_Infor_Url(string lanmu1id,string lanmu3id,string Id)
		{
			string lid;
			if(lanmu1id=="0")
			{
				lid=Menu_Id.ToString();
			}
			else
			{
				lid=lanmu1id;
			}
			string UR=ConfigurationManager.AppSettings["UrlRewrite"].ToString();
			switch(UR)
			{
				case "1":
					return "/"+Language_Param()+"/articleinfo/detail_"+lid+"_"+lanmu3id+"_"+Id+".html";
				default:
					return "/index.aspx?menuid="+lid+"&type=articleinfo&lanmuid="+lanmu3id+"&infoid="+Id+"&language="+Language_Param();
			}
		}
		/// <summary>
		/// Same rules as Get_Infor_Url, but the links point at productinfo.
		/// </summary>
		public string Get_Prod_Url(string lanmu1id,string lanmu3id,string Id)
		{
			string lid;
			if(lanmu1id=="0")
			{
				lid=Menu_Id.ToString();
			}
			else
			{
				lid=lanmu1id;
			}
			string UR=ConfigurationManager.AppSettings["UrlRewrite"].ToString();
			switch(UR)
			{
				case "1":
					return "/"+Language_Param()+"/productinfo/detail_"+lid+"_"+lanmu3id+"_"+Id+".html";
				default:
					return "/index.aspx?menuid="+lid+"&type=productinfo&lanmuid="+lanmu3id+"&infoid="+Id+"&language="+Language_Param();
			}
		}
		/// <summary>
		/// Encodes the current language for use in generated links and turns any apostrophe into
		/// %27.
		/// </summary>
		private string Language_Param()
		{
			return HttpUtility.UrlEncode(P_Language).Replace("'","%27");
		}
		public string Get_Upload(string Upload)
		{
			// An empty path maps to the placeholder image; any other value, including null, is
			// returned unchanged.
			if(Upload=="")
			{
				return "/images/noimage.gif";
			}
			else
			{
				return Upload;
			}
		}
		/// <summary>
		/// True only for a non-empty string made entirely of ASCII digits 0-9, so signs, spaces and
		/// decimal points all fail; null returns false.
		/// </summary>
		public bool IsNum(String str)
		{
			string ss="0123456789";
			if(str=="" || str==null)
			{
				return false;
			}
			for(int i=0;i<str.Length;i++)
			{
				if(ss.IndexOf(str[i])==-1)return false;
			}
			return true;
		}
	}
}
