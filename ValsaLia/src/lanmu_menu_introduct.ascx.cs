/*
 * Renders one lanmu2 block as an introduction. Page_Load opens a connection, and Get_Data reads
 * the row whose id the host set through Lanmu2Id. Get_Data toggles the title, header and content
 * panels and fills the title, content, url and style strings the markup reads. A nav style other
 * than "0" or empty pulls three style attributes from the style table through Get_Nav_Style, which
 * reuses the open connection.
 */
using System;
using System.Data.OleDb;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace ValsaLia
{
	public class lanmu_menu_introduct : System.Web.UI.UserControl
	{
		OleDbConnection conn;
		public System.Web.UI.WebControls.DataList DL_menu;
		public System.Web.UI.WebControls.PlaceHolder P_Title;
		public System.Web.UI.WebControls.PlaceHolder P_Header;
		public System.Web.UI.WebControls.PlaceHolder P_Content;
		public string Lanmu_Title,Lanmu_Content,Lanmu_Url,Show_more;
		public string Nav_Header;
		public string Nav_box_style,Nav_title_style,Nav_content_style;

		public int _Lanmu2Id;
		public int Lanmu2Id{set{_Lanmu2Id=value;}}

		public void Page_Load(object sender, System.EventArgs e)
		{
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
				Lanmu_Title=myReader["lanmu2"].ToString();
				// The title panel is hidden only for title_show "0", and the header panel is only
				// ever switched on here, never off.
				if(myReader["title_show"].ToString()=="0")
				{
					P_Title.Visible=false;
				}
				Nav_Header=myReader["nav_header"].ToString();
				if(Nav_Header!="")
				{
					P_Header.Visible=true;
				}
				string Nav_Style=myReader["nav_style"].ToString();
				if(Nav_Style!="0"&&Nav_Style!="")
				{
					Get_Nav_Style(int.Parse(Nav_Style));
				}
				Lanmu_Url=myReader["url"].ToString();
				if(Lanmu_Url=="")
				{
					Show_more="none";
				}
				// Empty content hides its panel and leaves Lanmu_Content null.
				if(myReader["introduct_content"].ToString()!="")
				{
					Lanmu_Content=myReader["introduct_content"].ToString();
				}
				else
				{
					P_Content.Visible=false;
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
				// Each value is wrapped as a ready-made attribute with a leading space, so
				// "color:red" becomes style="color:red".
				Nav_box_style=" style=\""+myReader["nav_box_style"].ToString()+"\"";
				Nav_title_style=" style=\""+myReader["nav_title_style"].ToString()+"\"";
				Nav_content_style=" style=\""+myReader["nav_content_style"].ToString()+"\"";
			}
		}


	}
}
