/*
 * Renders one lanmu2 block as a list of articles. Page_Load resolves the language, opens a
 * connection and runs Get_Data. Get_Data reads the block row chosen by the host through Lanmu2Id
 * and sets panel visibility plus the style, link-target and image strings the markup reads. It
 * then hands one of two repeaters to Article_List, which fills it with rows from information.
 * Get_title_num and GetUrl format values from settings Get_Data stored, so their results depend on
 * it having run first.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Configuration;

namespace ValsaLia
{
	public class lanmu_menu_article : System.Web.UI.UserControl
	{
		OleDbConnection conn;
		public System.Web.UI.WebControls.PlaceHolder P_Title;
		public System.Web.UI.WebControls.PlaceHolder P_Header;
		public System.Web.UI.WebControls.PlaceHolder P_marquee;
		public System.Web.UI.WebControls.PlaceHolder P_marquee_set;
		public System.Web.UI.WebControls.Repeater DL_List_1;
		public System.Web.UI.WebControls.Repeater DL_List_2;

		int Article_menuid,Infor1Id,Infor2Id;
		int Article_show_style,Article_title_num,Article_show_num,Article_show_type;
		public string Lanmu_title,Information_Url,Show_more;
		public string Target,ImageStyle;
		public string Nav_Header;
		public string Nav_box_style,Nav_title_style,Nav_list_style,Nav_content_style,Nav_pic_style;
		string P_Language,Nav_Height;

		/// <summary>
		/// Written by the host before this control loads; if it is never set, it stays 0 and id 0
		/// is what gets looked up.
		/// </summary>
		public int _Lanmu2Id;
		public int Lanmu2Id{set{_Lanmu2Id=value;}}

		public void Page_Load(object sender, System.EventArgs e)
		{
			//语言版本
			if(Request.QueryString["language"]==null)
			{
				P_Language=System.Configuration.ConfigurationManager.AppSettings["Language"].ToString();
			}
			else
			{
				P_Language=Request.QueryString["language"];
			}
			Conn myconn=new Conn();
			string Constr=myconn.Constr();  
			conn=new OleDbConnection(Constr);

			conn.Open();
			Get_Data();
			conn.Close();

		}

		public void Get_Data()
		{
			string strSql="select * from lanmu2 where id="+_Lanmu2Id;
			OleDbCommand myCommand=new OleDbCommand(strSql,conn); 
			OleDbDataReader myReader = myCommand.ExecuteReader();
			if(myReader.Read())
			{
				Lanmu_title=myReader["lanmu2"].ToString();
				if(myReader["title_show"].ToString()=="0")
				{
					P_Title.Visible=false;
				}
				Nav_Header=myReader["nav_header"].ToString();
				if(Nav_Header!="")
				{
					P_Header.Visible=true;
				}
				// Marquee must be handled before the nav style lookup, because Get_Nav_Style
				// checks Nav_Height to decide whether to prefix a height.
				if(myReader["ismarquee"].ToString()=="1")
				{
					P_marquee_set.Visible=true;
					P_marquee.Visible=true;
					//标题滚动
					Nav_Height=myReader["nav_height"].ToString();
					Nav_content_style=" style=\"height:"+myReader["nav_height"].ToString()+"px;\"";
				}
				string Nav_Style=myReader["nav_style"].ToString();
				// Both "0" and an empty value mean no style row, which leaves the Nav_* style
				// strings unset.
				if(Nav_Style!="0"&&Nav_Style!="")
				{
					Get_Nav_Style(int.Parse(Nav_Style));
				}

				Infor1Id=int.Parse(myReader["infor1id"].ToString());
				Infor2Id=int.Parse(myReader["infor2id"].ToString());
				// Only "0" keeps links in the same window; any other value, empty included, gives
				// "_blank".
				if(myReader["target"].ToString()=="0")
				{
					Target="_self";
				}
				else
				{
					Target="_blank";
				}
				// A zero side is left out of the style. For example, width 120 with height 0 gives
				// "width:120px", 120 with 90 gives "width:120px;height:90px", and 0 with 0 gives
				// "".
				if((myReader["width"].ToString()!="0")&&(myReader["height"].ToString()!="0"))
				{
					ImageStyle="width:"+myReader["width"].ToString()+"px;height:"+myReader["height"].ToString()+"px";
				}
				else
				{
					if((myReader["width"].ToString()=="0")&&(myReader["height"].ToString()=="0"))
					{
						ImageStyle="";
					}
					else if(myReader["width"].ToString()=="0")
					{
						ImageStyle="height:"+myReader["height"].ToString()+"px";
					}
					else
					{
						ImageStyle="width:"+myReader["width"].ToString()+"px";
					}
				}
				
				Article_show_style=int.Parse(myReader["article_show_style"].ToString());
				Article_menuid=int.Parse(myReader["article_menuid"].ToString());
				Article_title_num=int.Parse(myReader["article_title_num"].ToString());
				Article_show_num=int.Parse(myReader["article_show_num"].ToString());
				Article_show_type=int.Parse(myReader["article_show_type"].ToString());
				Information_Url=myReader["url"].ToString();
				// Show_more is set only when there is no url; otherwise it stays null.
				if(Information_Url=="")
				{
					Show_more="none";
				}
				// Style 0 uses DL_List_1 and every other value uses DL_List_2; only the chosen
				// repeater is shown and bound.
				switch(Article_show_style)
				{
					case 0:
						DL_List_1.Visible=true;
						DL_List_2.Visible=false;
						Article_List(DL_List_1);
						break;
					default:
						DL_List_1.Visible=false;
						DL_List_2.Visible=true;
						Article_List(DL_List_2);
						break;
				}
			}
		}
		private void Get_Nav_Style(int Id)
		{	
			string strSql;
			strSql="select * from style where id="+Id;
			OleDbCommand myCommand=new OleDbCommand(strSql,conn); 
			OleDbDataReader myReader = myCommand.ExecuteReader();
			if(myReader.Read())
			{
				Nav_box_style=" style=\""+myReader["nav_box_style"].ToString()+"\"";
				Nav_title_style=" style=\""+myReader["nav_title_style"].ToString()+"\"";
				//标题滚动
				if(Nav_Height==null)
				{
					Nav_content_style=" style=\""+myReader["nav_content_style"].ToString()+"\"";
				}
				else
				{
					Nav_content_style=" style=\"height:"+Nav_Height+"px;"+myReader["nav_box_style"].ToString()+"\"";
				}
				Nav_list_style=" style=\""+myReader["nav_list_style"].ToString()+"\"";
				Nav_pic_style=" style=\""+myReader["nav_pic_style"].ToString()+"\"";
			}

		}

		public void Article_List(Repeater DL)
		{
			string strSql;
			// Infor2Id 0 widens each case to the whole infor1id category; every case keeps only
			// show=1 rows, and at most Article_show_num of them.
			switch(Article_show_type)
			{
				case 3://推荐的文章
					if(Infor2Id==0)
					{
						strSql="select top "+Article_show_num+" * from information where infor1id="+Infor1Id+" and tuijian=1 and show=1  order by thedate desc,id desc";
					}
					else
					{
						strSql="select top "+Article_show_num+" * from information where infor2id="+Infor2Id+" and tuijian=1 and show=1  order by thedate desc,id desc";
					}
					break;
				case 2://热门文章
					if(Infor2Id==0)
					{
						strSql="select top "+Article_show_num+" * from information where infor1id="+Infor1Id+"   and show=1 order by click desc,id desc";
					}
					else
					{
						strSql="select top "+Article_show_num+" * from information where infor2id="+Infor2Id+"   and show=1 order by click desc,id desc";
					}
					break;
				case 1://最后文章
					if(Infor2Id==0)
					{
						// Unlike the default case, this sorts thedate and id ascending, so the
						// earliest rows come first.
						strSql="select top "+Article_show_num+" * from information where infor1id="+Infor1Id+" and show=1 order by thedate,id";
					}
					else
					{
						strSql="select top "+Article_show_num+" * from information where infor2id="+Infor2Id+" and show=1 order by thedate,id";
					}
					break;
				default://最新文章
					if(Infor2Id==0)
					{
						strSql="select top "+Article_show_num+" * from information where infor1id="+Infor1Id+" and show=1 order by thedate desc,id  desc";
					}
					else
					{
						strSql="select top "+Article_show_num+" * from information where infor2id="+Infor2Id+" and show=1 order by thedate desc,id desc";
					}
					break;
			}
			DataSet MyData=new DataSet();  
			OleDbDataAdapter MyCommand=new OleDbDataAdapter(strSql,conn);  
			MyCommand.Fill(MyData,"information");
			
			DL.DataSource= MyData.Tables["information"].DefaultView;  
			DL.DataBind(); 
		}

		public string Get_title_num(string Title)
		{
			// A limit of 0 hides the title entirely rather than leaving it uncut.
			if(Article_title_num==0)
			{
				return "";
			}
			// The limit counts GB2312 bytes, where Chinese characters take two bytes and ASCII
			// one. With a limit of 10, a title of six Chinese characters (12 bytes) keeps five
			// characters plus "...".
			System.Text.Encoding gb2312=System.Text.Encoding.GetEncoding("GB2312"); 
			byte[] gbs=gb2312.GetBytes(Title); 
			byte[] mychar=new byte[Article_title_num]; 
			int titlenum=gbs.Length; 
			if(titlenum>Article_title_num)
			{
				for(int i=0;i<Article_title_num;i++) 
				{
					//取得想保留的字节存入数组
					mychar[i]=gbs[i]; 
				} 
				// If the cut splits a two-byte character, the lone byte decodes as "?", which is
				// then removed; a limit of 5 on Chinese text keeps two characters. Any "?" already
				// in the title is removed as well.
				string Title2=gb2312.GetString(mychar);
				Title2=Title2.Replace("?","")+"...";
				return Title2;
			}
			else
			{
				return Title;
			}
		}

		public string Get_Upload(string Upload)
		{
			// Only the empty string is replaced by the placeholder image; null is returned as is.
			if(Upload=="")
			return "/images/noimage.gif";
			else
			return Upload;
		}

		public string GetUrl(string lanmu1id,string lanmu3id,string Id)
		{
			string menuid;
			// "0" means the article has no top-level menu of its own, so the block's
			// article_menuid goes into the link.
			if(lanmu1id=="0")
			{
				menuid=Article_menuid.ToString();
			}
			else
			{
				menuid=lanmu1id;
			}
			string Rewrite=System.Configuration.ConfigurationManager.AppSettings["UrlRewrite"].ToString();  
			// With UrlRewrite "1", language "en", menuid 5, lanmu3id 7 and id 42, the link is
			// "/en/articleinfo/detail_5_7_42.html". Any other setting gives the index.aspx
			// query-string form with the same values.
			switch(Rewrite)
			{
				case "1":
					return "/"+P_Language+"/articleinfo/detail_"+menuid+"_"+lanmu3id+"_"+Id+".html";
				default:
					return "/index.aspx?menuid="+menuid+"&type=articleinfo&lanmuid="+lanmu3id+"&infoid="+Id+"&language="+P_Language;
			}
		}

		public bool IsNum(string str)
		{
			if (str == "" || str == null)
			return false;
			string sf = "0123456789";
			for(int i = 0; i < str.Length; i++)
			{
				if (sf.IndexOf(str[i]) == -1)
					return false;
			}
			return true;
		}

	}
}
