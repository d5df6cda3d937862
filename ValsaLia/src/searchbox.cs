/*
 * Renders one configured search box, chosen by the id query value, from the search_box table.
 * Page_Load calls Get_Data before GetTags, because the row's planguage value sets the label
 * language. The row's style picks which of three placeholders to show, and its target value is
 * exposed to the markup.
 */
using System;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Data.OleDb;

namespace ValsaLia
{
	public class searchbox : System.Web.UI.Page
	{
		public string Id;
		public string Target;
		public string Tags_1;
		public string Tags_2;
		public string Tags_3;
		public string P_Language;
		public System.Web.UI.WebControls.PlaceHolder P1;
		public System.Web.UI.WebControls.PlaceHolder P2;
		public System.Web.UI.WebControls.PlaceHolder P3;
		OleDbConnection conn;
		public void Page_Load(object sender, System.EventArgs e)
		{
			Conn conn = new Conn();
			string newConstr =conn.Constr();
			this.conn = new OleDbConnection(newConstr);
			Id=Request.QueryString["id"];
			this.conn.Open();
			Get_Data();
			GetTags();
			this.conn.Close();
		}
		public void Get_Data()
		{
			//判断参数是否存在
			if(!IsNum(Id))
			{
				// A non-numeric id ends the response with nothing rendered.
				Response.End();
			}
			else
			{
				int Id_v = int.Parse(Id);
				string sql = "select * from search_box where id="+Id_v;
				OleDbCommand cmd = new OleDbCommand(sql,conn);
				OleDbDataReader myr = cmd.ExecuteReader();
				if(myr.Read())
				{
					string Style = myr["style"].ToString();
					// Style "0" shows P3, "1" shows P1 and "2" shows P2; any other value leaves
					// every placeholder's visibility unchanged.
					switch(Style)
					{
						case "0":
							P3.Visible = true;
							break;
						case "1":
							P1.Visible = true;
							break;
						case "2":
							P2.Visible = true;
							break;
					}
					Target = myr["target"].ToString();
					P_Language = myr["planguage"].ToString();
				}
			}
		}
		//输出字符
		public void GetTags()
		{
			
			// When no row was found, P_Language stays null and the Chinese labels apply.
			switch(P_Language)
			{
				case "en":
					Tags_1 = "Products";
					Tags_2 = "Articles";
					Tags_3 = "/images/public/en_search.gif";
					break;
				default:
					Tags_1 = "产品";
					Tags_2 = "文章";
					Tags_3 = "/images/public/search.gif";
					break;
			}
		}
		//是否数字
		public bool IsNum(string str)
		{
			// Accepts only ASCII digits; null and empty are rejected first.
			string mynumber ="0123456789";
			if(str==""||str==null)//判断空/null
			{
				return false;
			}
			for(int i=0;i<str.Length;i++)//检索未数字
			{
				if(mynumber.IndexOf(str[i])==-1)
				{
					return false;
				}
			}
			return true;
		}
	}
}
