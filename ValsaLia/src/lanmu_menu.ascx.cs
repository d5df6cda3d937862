/*
 * Renders a column menu. The language comes from the "language" query value or the Language app
 * setting, and the top-level menu id comes from "menuid" or from the first 'index' row for that
 * language. The visible lanmu2 rows of that menu and of the chosen layout are then bound to the
 * repeater. While the repeater binds, Data_Bound turns each row into a child control picked by its
 * type and passes it the row id through Lanmu2Id. The connection stays open only around menu_Bind,
 * so every query, including those run during binding, shares it.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Configuration;
using System.Reflection;
using ValsaLia;
namespace ValsaLia
{
	public class lanmu_menu : System.Web.UI.UserControl
	{
		OleDbConnection conn;
		public System.Web.UI.WebControls.Repeater DL_lanmu2;
		/// <summary>
		/// Set only through Layout, and stays 0 when the host never sets it.
		/// </summary>
		int _Layout;
		string P_Language;
		public int Layout{set{_Layout=value;}}

		public void Page_Load(object sender, System.EventArgs e)
		{
			Conn myconn=new Conn();
			string Constr=myconn.Constr();  
			conn=new OleDbConnection(Constr);
			//语言版本
			if(Request.QueryString["language"]==null)
			{
				P_Language=System.Configuration.ConfigurationManager.AppSettings["Language"].ToString();
			}
			else
			{
				P_Language=Request.QueryString["language"];
			}
		
			conn.Open();
			menu_Bind();
			conn.Close();
		}

		public void menu_Bind()
		{
			int menuId;
			string strSql;
			if(IsNum(Request.QueryString["menuid"]))
			{
				menuId=int.Parse(Request.QueryString["menuid"]);
			}
			else
			{
				strSql="select top 1 * from lanmu1 where planguage=? and  thetype='index' order by xuhao,id";     			
				OleDbCommand myCommand=new OleDbCommand(strSql,conn); 
				myCommand.Parameters.AddWithValue("@planguage",P_Language);
				OleDbDataReader myReader = myCommand.ExecuteReader();
				if(myReader.Read())
				{
					menuId=int.Parse(myReader["id"].ToString());
				}
				else
				{
					// No menu exists for this language, so the repeater is never bound and renders
					// nothing.
					menuId=0;
					return;
				}
			}
			// Only 0 selects layout=0 rows; 1 or any other value selects layout=1.
			if(_Layout==0)
			{
				strSql="select * from lanmu2 where lanmu1id="+menuId+" and show=1 and layout=0 order by xuhao,id";
			}
			else
			{
				strSql="select * from lanmu2 where lanmu1id="+menuId+" and show=1 and layout=1 order by xuhao,id";
			}
			
			DataSet MyData=new DataSet();  
			OleDbDataAdapter MyCommand=new OleDbDataAdapter(strSql,conn);  
			MyCommand.Fill(MyData,"lanmu2");
			
			DL_lanmu2.DataSource= MyData.Tables["lanmu2"].DefaultView;  
			DL_lanmu2.DataBind(); 
		}


		public void Data_Bound(object sender,System.Web.UI.WebControls.RepeaterItemEventArgs e) 
		{ 
			// Header, footer and separator items have no Lb_type or Lb_id labels, so only data
			// items are handled.
			if(e.Item.ItemType==ListItemType.Item||e.Item.ItemType==ListItemType.AlternatingItem)
			{

				string TheType=((Label)e.Item.FindControl("Lb_type")).Text;
				int Id=int.Parse(((Label)e.Item.FindControl("Lb_id")).Text);
				//加载动态控件
				PlaceHolder ph = (PlaceHolder)e.Item.FindControl("Holder");
				UserControl myObj = new UserControl();
				switch(TheType)
				{
					case "menu":
						myObj=(UserControl)this.LoadControl("~/lanmu/lanmu_sub_menu.ascx");
						break;
					case "introduct":
						myObj=(UserControl)this.Page.LoadControl("~/lanmu/lanmu_menu_introduct.ascx");
						break;
					case "article":
						myObj=(UserControl)this.Page.LoadControl("~/lanmu/lanmu_menu_article.ascx");
						break;
				}
				// The id is set through reflection, so each loaded control must expose a settable
				// int property named Lanmu2Id.
				Type type = myObj.GetType(); 
				PropertyInfo prop=type.GetProperty("Lanmu2Id");
				prop.SetValue(myObj,Id,null);
				
				// The id is set before the control joins the page, so the value is already in
				// place when the child's load code reads it.
				ph.Controls.Add(myObj); 
			}
		}
	
		/// <summary>
		/// True only for a non-empty string made of the characters 0–9, so "42" passes while "-1",
		/// " 4" and "4a" fail.
		/// </summary>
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
