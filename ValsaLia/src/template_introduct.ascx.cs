/*
 * Renders one introduction block from the template row chosen by _TemplateId, which TemplateId
 * must set before Page_Load runs. Page_Load opens a connection and Get_Data copies the row's
 * title, content, more-link url, header and layout into public fields. Get_Data also hides
 * P_Content and P_Title and sets Show_more to "none" when those values are empty or switched off.
 * For a style id other than "0", it loads style strings through Get_Template_Style.
 */
using System;
using System.Data.OleDb;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

namespace ValsaLia
{
	public class template_introduct : System.Web.UI.UserControl
	{
		OleDbConnection conn;

		public PlaceHolder P_Title;
		public PlaceHolder P_Header;
		public PlaceHolder P_Content;

		public string Template_Title;
		public string Template_Content;
		public string Template_Url;
		public string Show_more;
		public string Layout;

		public string Template_Width;
		public string Template_Header;

		public string Template_box_style;	
		public string Template_title_style;
		public string Template_content_style;

		public int _TemplateId;
		public int TemplateId
		{
			set{ this._TemplateId=value; }
		}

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
			string Strsql="select * from template where id=" + _TemplateId;
			OleDbCommand objCommand=new OleDbCommand(Strsql, this.conn);
			OleDbDataReader dr=objCommand.ExecuteReader();
			if (dr.Read())
			{ 
				
				Template_Title=dr["name"].ToString();
				// Template_Content is only assigned when there is content; otherwise it stays null
				// and the content placeholder is hidden.
				if (dr["introduct_content"].ToString()!="")
				{
					Template_Content=dr["introduct_content"].ToString();
				}
				else
				{
					P_Content.Visible=false;
				}

				Template_Url=dr["url"].ToString();
				
				string Title_Show=dr["title_show"].ToString();
				if(Title_Show=="0")
				{
					P_Title.Visible=false;
				}

				// Show_more is set to "none" only when there is no url; otherwise it stays null.
				if (Template_Url=="")
				{
					Show_more="none";
				}

				Template_Header=dr["template_header"].ToString();
				if (Template_Header!="")
				{
					P_Header.Visible=true;
				}

				// An empty or "0" style id leaves all three style fields null.
				string Target_Style_Id=dr["template_style"].ToString();
				if (Target_Style_Id!="0" && Target_Style_Id!="")
				{
					Get_Template_Style(int.Parse(Target_Style_Id)); //改变模块样式
				}

				Layout=dr["layout"].ToString();
				// Same mapping as the article block. Example: layout "1" with template_width 40
				// gives "_layout_left" and "40%".
				switch(Layout)
				{
					case "2":

						Layout="_layout_right";
						Template_Width="auto";
						break;
					case "1":
						Layout="_layout_left";
						Template_Width=dr["template_width"].ToString() + "%";
						break;
					default:
						Layout="";
						Template_Width="100%";
						break;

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
				// Title and content styles become complete ` style="..."` attribute text, while
				// the box style stays raw.
				Template_title_style=" style=\"" + dr["template_title_style"].ToString() + "\"";
				Template_content_style=" style=\"" + dr["template_content_style"].ToString() + "\"";
			}

		}

	}
}
