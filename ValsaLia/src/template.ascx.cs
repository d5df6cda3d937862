/*
 * Builds a column of content blocks for one menu. Page_Load takes the language from the query
 * string or the Language app setting, opens a connection, resolves the menu id and binds the
 * visible template rows for that menu to DL_template. Data_Bound then runs for each data item: it
 * loads a user control chosen by the row's type and, for every type except newsline, passes the
 * row id through the control's TemplateId property before adding the control. GetMenuId needs both
 * the open connection and P_Language, so both are set up before it runs.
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
using System.Reflection;
using ValsaLia;

namespace ValsaLia
{
	public class template : System.Web.UI.UserControl
	{
		OleDbConnection conn;

		public Repeater DL_template;
		private string P_Language;
		private int _MenuId;

		public void Page_Load(Object sender, EventArgs e)
		{
			Conn myconn=new Conn();
			string ConnStr=myconn.Constr();
			conn=new OleDbConnection(ConnStr);
			if (Request.QueryString["language"]==null)
			{
				P_Language=ConfigurationManager.AppSettings["Language"].ToString();
			}
			else
			{
				P_Language=Request.QueryString["language"];
			}

			conn.Open();

			_MenuId=GetMenuId();

			Template_Bind();

			conn.Close();
		  }

		public void Template_Bind()
		{
			// Only rows with show=1 are used, in xuhao then id order. With no rows the repeater is
			// left unbound and renders no items.
			string Strsql="select * from template where lanmu1id=" + _MenuId + " and show=1 order by xuhao,id";
			DataSet ds = new DataSet();
			OleDbDataAdapter myadapter=new OleDbDataAdapter(Strsql, this.conn);
			myadapter.Fill(ds,"template");
			if (ds.Tables["template"].Rows.Count>0)
			{
				DL_template.DataSource=ds.Tables["template"].DefaultView;
				DL_template.DataBind();
			}
		}

		public void Data_Bound(Object sender, RepeaterItemEventArgs e)
		{

			if (e.Item.ItemType==ListItemType.Item || e.Item.ItemType==ListItemType.AlternatingItem) //只处理数据项与交替项
			{

				// Type and id are read from the Lb_type and Lb_id labels inside the item template,
				// so both labels must exist there, and Lb_id must hold an integer.
				string TemplateTpe=((Label)e.Item.FindControl("Lb_type")).Text;
				int Id=int.Parse(((Label)e.Item.FindControl("Lb_id")).Text);
				
				PlaceHolder place=(PlaceHolder)e.Item.FindControl("Holder");
				
				System.Web.UI.UserControl UC = new System.Web.UI.UserControl();
				if (TemplateTpe=="newsline")
				{
					UC=(UserControl)this.Page.LoadControl("~/lanmu/newsline.ascx");
				}
				else
				{
					switch(TemplateTpe)
					{
						case "article":
							UC=(UserControl)this.Page.LoadControl("~/lanmu/template_article.ascx");
							break;
						case "picture":
							UC=(UserControl)this.Page.LoadControl("~/lanmu/template_pic.ascx");
							break;
						case "introduct":
							UC=(UserControl)this.Page.LoadControl("~/lanmu/template_introduct.ascx");
							break;
					}
					// TemplateId is set by reflection because UC is typed only as UserControl. It
					// is set before place.Controls.Add because the added control catches up on its
					// lifecycle, and its Page_Load reads _TemplateId.
					Type UCType=UC.GetType();
					PropertyInfo pi=UCType.GetProperty("TemplateId");
					pi.SetValue(UC,Id,null);
				}
				
				place.Controls.Add(UC);
				

			}
		}

		public int GetMenuId()
		{
			// An all-digit menuid is used as given. Otherwise the first lanmu1 row of type 'index'
			// for the current language is taken in xuhao,id order, and 0 is returned when there is
			// none.
			if(IsNum(Request.QueryString["menuid"]))
			{
				return int.Parse(Request.QueryString["menuid"]);
			}
			else
			{
				string Strsql="select top 1 * from lanmu1 where planguage=? and thetype='index' order by xuhao,id";
				OleDbCommand objCommand=new OleDbCommand(Strsql, this.conn);
				objCommand.Parameters.AddWithValue("?",P_Language);
				OleDbDataReader objReader=objCommand.ExecuteReader();
				if (objReader.Read())
				return int.Parse(objReader["id"].ToString());
				else
				return 0;
			}
		}
		
		public bool IsNum(string str)
		{
			// Same digit-only check as the page's IsNum: null and empty give false, and
			// out-of-range digit strings pass.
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
