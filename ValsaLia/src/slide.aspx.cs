/*
 * Reads one slide row, chosen by the numeric id query value, and turns it into public fields:
 * sizes, link target, border settings and three '|'-separated lists of pictures, links and titles.
 * Page_Load opens one OleDb connection and calls Get_Data, which reads the slide row. Depending on
 * pic_type, Get_Data either copies custom lists straight from the row or calls Get_Prod_Data or
 * Get_Article_Data, which query product or information rows and append one entry per row. Those
 * helpers depend on fields Get_Data sets before calling them (Show_Type, Show_Num, the category
 * ids, Title_Num and Menu_Id). Every query runs on the shared connection before Page_Load closes
 * it.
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
using System.Net.Mail;
using ValsaLia;

namespace ValsaLia
{	
	public class slide : System.Web.UI.Page
	{
		/// <summary>
		/// Pics, Links and Titles are parallel lists that keep the same order. For pic_type 1 or 0
		/// they are only assigned inside the row loop, so they stay null when no rows match.
		/// </summary>
		public string Pics;
		public string Links;
		public string Titles;
		public string Width;
		public string Height;
		/// <summary>
		/// Holds "0" or "18": "0" when titles are switched off or empty, "18" otherwise.
		/// </summary>
		public string Text_Height;
		public string CurrentId;
		public string Target;
		public string Border_Width;
		public string Border_Color;

		/// <summary>
		/// Byte limit used by Get_title_num; 0 makes every title an empty string.
		/// </summary>
		private int Title_Num;

		/// <summary>
		/// A nonzero Prod2Id takes precedence over Prod1Id when Get_Prod_Data picks its filter;
		/// Infor1Id and Infor2Id work the same way in Get_Article_Data.
		/// </summary>
		private int Prod1Id;
		private int Prod2Id;

		private int Infor1Id;
		private int Infor2Id;

		private string Show_Num;
		private string Menu_Id;
		private string Show_Style;
		private string Show_Type;
		private string Pic_Type;

		public PlaceHolder P1;
		public PlaceHolder P2;

		OleDbConnection conn;

		/// <summary>
		/// The connection must be open before Get_Data, because Get_Data and every helper it calls
		/// query through this.conn.
		/// </summary>
		public void Page_Load(Object sender, EventArgs e)
		{
			Conn myconn=new Conn();
			string ConnStr=myconn.Constr();
			conn=new OleDbConnection(ConnStr);
			conn.Open();
			Get_Data();
			conn.Close();			
		}

		public void Get_Data()
		{
			int CurrentIds=0;
			// A missing or non-digit id falls back to 0; if no slide row has that id, Read is
			// false and no field is set.
			if (IsNum(Request.QueryString["id"]))
			{
				CurrentIds=int.Parse(Request.QueryString["id"]);
			}

			String strSQL="select * from slide where id=" + CurrentIds;
			OleDbCommand objCommand = new OleDbCommand(strSQL, this.conn);
			OleDbDataReader objReader = objCommand.ExecuteReader();
			if (objReader.Read())
			{ 
				String Styles=objReader["style"].ToString();
				Border_Width=objReader["border_width"].ToString();
				// Style "1" shows P1 and style "0" shows P2; any other value leaves both
				// placeholders as they are and Border_Color unset.
				switch(Styles)
				{
					case "1":
						P1.Visible=true;
						// Example: "#FF0000" becomes "0xFF0000".
						Border_Color=objReader["border_color"].ToString().Replace("#","0x");
						break;
					case "0":
						P2.Visible=true;
						Border_Color=objReader["border_color"].ToString();
						break;
				}
				CurrentId=objReader["id"].ToString();
				Menu_Id=objReader["menuid"].ToString();
				
				Prod1Id=int.Parse(objReader["prod1id"].ToString());
				Prod2Id=int.Parse(objReader["prod2id"].ToString());

				Infor1Id=int.Parse(objReader["infor1id"].ToString());
				Infor2Id=int.Parse(objReader["infor2id"].ToString());
				
				String P_Language=objReader["planguage"].ToString();
				
				Title_Num=int.Parse(objReader["title_num"].ToString());
				// This value can be overridden below when pic_type is "2".
				if (Title_Num==0)
				{
					Text_Height="0";
				}
				else
				{
					Text_Height="18";
				}

				Show_Num=objReader["show_num"].ToString();
				Show_Style=objReader["style"].ToString();
				Show_Type=objReader["show_type"].ToString();
				Pic_Type=objReader["pic_type"].ToString();
				
				// Pic_Type "2" uses the lists stored on the slide row, "1" builds them from
				// products and "0" from information rows; any other value leaves all three lists
				// unset.
				switch(Pic_Type)
				{
					case "2":
						Pics=objReader["zdy_image"].ToString();
						Links=objReader["zdy_link"].ToString();
						Titles=objReader["zdy_title"].ToString();
						// For custom lists the title band height depends on whether any titles
						// were entered, not on Title_Num.
						if (Titles=="")
						{
							Text_Height="0";
						}
						else
						{
							Text_Height="18";
						}
						break;
					case "1":
						Get_Prod_Data(P_Language);
						break;
					case "0":
						Get_Article_Data(P_Language);
						break;			
				}

				Width=objReader["width"].ToString();
				Height=objReader["height"].ToString();

				// Only "1" opens links in a new window; every other value, including empty, uses
				// _self.
				if (objReader["target"].ToString()=="1")
				{
					this.Target="_blank";
				}
				else
				{
					this.Target="_self";
				}
				
			}
		}

		public void Get_Prod_Data(string P_Language)
		{
			String strSQL;
			// The switch builds only the trailing filter and order; the scope prefix is then
			// prepended to this same string.
			switch(this.Show_Type)
			{ 
				case "3": //最新产品
						strSQL=" and new=1 order by thedate desc,id desc";
						break;
					case "2": //推荐产品
						strSQL=" and tuijian=1 order by thedate desc,id desc";
						break;
					case "1": //推荐产品按时间排序
						strSQL=" and tuijian=1 order by thedate,id";
						break;
				default:
						strSQL=" order by thedate desc,id desc";
						break;
			}
			
			// Scope order: a nonzero Prod2Id filters by prod2id, else a nonzero Prod1Id by
			// prod1id, else all products in the language.
			if (this.Prod2Id==0)
			{
				if (this.Prod1Id==0) //所有栏目
				{
					// Here Prod1Id is 0, so the prod1id<>0 test keeps only products that have a
					// main category.
					strSQL="select top " + this.Show_Num  + " * from product where planguage=?" +  " and  prod1id<>" + this.Prod1Id + strSQL;

				}
				else //主栏目
				{
					strSQL="select top " + this.Show_Num  + " * from product where prod1id=" + this.Prod1Id +  strSQL;
				}

			}
			else  //子栏目
			{
				strSQL="select top " + this.Show_Num  + " * from product where prod2id=" + this.Prod2Id +  strSQL;
			}
			
			DataSet ds = new DataSet();
			OleDbDataAdapter myadapter=new OleDbDataAdapter(strSQL,this.conn);
			// The language parameter is added only in the all-categories case, the only query text
			// that contains a '?' placeholder.
			if (this.Prod2Id==0 && this.Prod1Id==0)
			{
				myadapter.SelectCommand.Parameters.AddWithValue("?",P_Language);
			}
			myadapter.Fill(ds,"Table1");

			// The last row gets no trailing '|'. Example: three rows give "a|b|c"; one row gives
			// "a".
			for (int i = 0; i <= ds.Tables["Table1"].Rows.Count - 1 ; i++)
			{
				DataRow dr;
				dr = ds.Tables["Table1"].Rows[i];
				if (i < ds.Tables["Table1"].Rows.Count - 1)
				{
					Pics=Pics + Get_Upload(dr["upload"].ToString()) + "|";
					Links=Links + Get_Prod_Url(dr["lanmu1id"].ToString(),dr["lanmu3id"].ToString(),dr["id"].ToString(),P_Language) + "|";
					Titles=Titles + Get_title_num(dr["name"].ToString()) + "|";
				}
				else
				{
					Pics=Pics + Get_Upload(dr["upload"].ToString());
					Links=Links + Get_Prod_Url(dr["lanmu1id"].ToString(),dr["lanmu3id"].ToString(),dr["id"].ToString(),P_Language);
					Titles=Titles + Get_title_num(dr["name"].ToString());
				}
			}
		}

		public void Get_Article_Data(string P_Language)
		{
			String strSQL;
			switch(this.Show_Type)
			{ 
				// Cases "3" and default produce the same newest-first order; "2" adds the
				// tuijian=1 filter; "1" sorts oldest first.
				case "3": //最新信息
						strSQL=" order by thedate desc,id desc";
						break;
					case "2": //推荐信息
						strSQL=" and tuijian=1  order by thedate desc,id desc";
						break;
					case "1": //按时间排序
						strSQL=" order by thedate,id";
						break;
				default:
						strSQL=" order by thedate desc,id desc";
						break;
			}

			// Uses the same scope order as Get_Prod_Data, with Infor2Id and Infor1Id instead of
			// the product ids.
			if (this.Infor2Id==0)
			{
				if (this.Infor1Id==0) //所有栏目
				{
					strSQL="select top " + this.Show_Num  + " * from  information where planguage=?"  + " and  infor1id<>" + this.Infor1Id + strSQL;
				}
				else
				{
					strSQL="select top " + this.Show_Num  + " * from  information where infor1id=" + this.Infor1Id +  strSQL;
				}

			}
			else
			{
				strSQL="select top " + this.Show_Num  + " * from  information  where infor2id=" + this.Infor2Id +  strSQL;
			}
			
			DataSet ds = new DataSet();
			OleDbDataAdapter myadapter=new OleDbDataAdapter(strSQL, this.conn);
			if (this.Infor2Id==0 && this.Infor1Id==0)
			{
				myadapter.SelectCommand.Parameters.AddWithValue("?",P_Language);
			}
			myadapter.Fill(ds,"Table1");
			
			for (int i = 0; i <= ds.Tables["Table1"].Rows.Count - 1 ; i++)
			{
				DataRow dr;
				dr = ds.Tables["Table1"].Rows[i];
				if (i < ds.Tables["Table1"].Rows.Count - 1)
				{
					Pics=Pics + Get_Upload(dr["upload"].ToString()) + "|";
					Links=Links + Get_Infor_Url(dr["lanmu1id"].ToString(),dr["lanmu3id"].ToString(),dr["id"].ToString(),P_Language) + "|";
					Titles=Titles + Get_title_num(dr["title"].ToString()) + "|";
				}
				else
				{
					Pics=Pics + Get_Upload(dr["upload"].ToString());
					Links=Links + Get_Infor_Url(dr["lanmu1id"].ToString(),dr["lanmu3id"].ToString(),dr["id"].ToString(),P_Language);
					Titles=Titles + Get_title_num(dr["title"].ToString());
				}

			}
		}

		public string Get_title_num(string Title)
		{

			if (Title_Num==0)
			{
				return "";
			}
			else
			{
				// Truncation counts GB2312 bytes, so a Chinese character uses two of the Title_Num
				// bytes. Example: with a limit of 5, "ABCDEFG" (7 bytes) becomes "ABCDE...". A
				// title that fits is returned unchanged, without "...".
				Byte[] StringByte;
				System.Text.Encoding Encoder=System.Text.Encoding.GetEncoding("GB2312");
				StringByte=Encoder.GetBytes(Title);
				Byte[] ByteArray=new Byte[Title_Num];
				int iLength = StringByte.Length;
				
				if (iLength>Title_Num)
				{
					for (int i=0;i<Title_Num;i++)
					{
						ByteArray[i]=StringByte[i];
					}
					
					// When the cut splits a two-byte character, the leftover half byte decodes to
					// '?', and Replace removes it before "..." is added.
					return Encoder.GetString(ByteArray).Replace("?","") +  "...";
				}
				else
				return Title;
			}



		}

		public string Get_Infor_Url(string lanmu1id,string lanmu3id,string Id,string P_Language)
		{
			string Menu_Ids;
			// A lanmu1id of "0" falls back to the slide's own menuid, so the link still carries a
			// menu.
			if (lanmu1id=="0")
			{
				Menu_Ids=this.Menu_Id;
			}
			else
			{
				Menu_Ids=lanmu1id;
			}

			string UrlRewrite=System.Configuration.ConfigurationManager.AppSettings["UrlRewrite"].ToString();
			// Example: menu 5, lanmu3id 7, id 42, language "en" gives
			// "/en/articleinfo/detail_5_7_42.html" when UrlRewrite is "1", else
			// "/index.aspx?menuid=5&type=articleinfo&lanmuid=7&infoid=42&language=en".
			switch(UrlRewrite)
			{
				case "1"://伪静态		
					return "/" + P_Language + "/articleinfo/detail_" + Menu_Ids + "_" + lanmu3id + "_" + Id + ".html";				
				default:
					return "/index.aspx?menuid=" + Menu_Ids + "&type=articleinfo&lanmuid=" + lanmu3id + "&infoid=" + Id + "&language=" + P_Language;
			
			}
				
		}

		public string Get_Prod_Url(string lanmu1id,string lanmu3id,string Id,string P_Language)
		{
			string Menu_Ids;
			if (lanmu1id=="0")
			{
				Menu_Ids=this.Menu_Id.ToString();
			}
			else
			{
				Menu_Ids=lanmu1id;
			}

			string UrlRewrite=System.Configuration.ConfigurationManager.AppSettings["UrlRewrite"].ToString();
			switch(UrlRewrite)
			{
				case "1"://伪静态		
					return "/" + P_Language + "/productinfo/detail_" + Menu_Ids + "_" + lanmu3id + "_" + Id + ".html";				
				default:
					return "/index.aspx?menuid=" + Menu_Ids + "&type=productinfo&lanmuid=" + lanmu3id + "&infoid=" + Id + "&language=" + P_Language;
			
			}
				
		}

		public string Get_Upload(string Upload)
		{
			// An empty upload path is replaced by the default no-image picture, so the list never
			// has an empty picture slot.
			if (Upload=="")
			{
				return "/images/noimage.gif";
			}
			else
			{
				return Upload;
			}
		}

		public string ubb(string str)
		{
			// Replacement goes pairwise: "a   b" (three spaces) becomes "a&nbsp;&nbsp; b".
			str=str.Replace("\r\n","<br>");
			str=str.Replace("  ","&nbsp;&nbsp;");						
			return str;
		}

		public bool IsNum(string str)
		{
			string strNumString = "0123456789"; 
			
			// Accepts only ASCII digits, so null, empty, signed or spaced values give false. A
			// digit string beyond int range still passes, and int.Parse then throws.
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
