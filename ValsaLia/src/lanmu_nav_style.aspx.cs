/*
 * Admin page that edits one lanmu2 block's title visibility, link url, header text and nav style,
 * with the block chosen by the "id" query value. Every request first runs Valicate.Master_Check.
 * The first request loads the row into the controls and fills the style list, and Data_Update
 * writes the edited values back to the same row.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using ValsaLia;
namespace ValsaLia
{
	public class lanmu_nav_style : System.Web.UI.Page
	{
		public System.Web.UI.WebControls.RadioButton RB_Show;
		public System.Web.UI.WebControls.RadioButton RB_Hide;
		public System.Web.UI.WebControls.TextBox Url;
		public System.Web.UI.WebControls.TextBox Content;
		public System.Web.UI.WebControls.DropDownList D_Style;
		OleDbConnection Myconn;
		public void Page_Load(object src,System.EventArgs e)
		{
			Valicate sb=new Valicate();
			sb.Master_Check();
			// Binding only on the first request keeps postbacks from overwriting what the user
			// entered before Data_Update reads it.
			if(!Page.IsPostBack)
			{
				Data_Bind();
			}
		}

		public void Data_Bind()
		{
			// The id must be an integer; int.Parse throws when the value is missing or not
			// numeric.
			int Id=int.Parse(Request.QueryString["id"]);
			string strSql;
			strSql="select * from lanmu2 where Id="+Id;
			Myconn=new OleDbConnection(new Conn().Constr());
			Myconn.Open();
			OleDbCommand myCommand=new OleDbCommand(strSql,Myconn); 
			OleDbDataReader myReader = myCommand.ExecuteReader();
			if(myReader.Read())
			{
				string Style=myReader["title_show"].ToString();
				// Only title_show "1" checks Show; any other value checks Hide.
				if(Style=="1")
				{
					RB_Show.Checked=true;
					RB_Hide.Checked=false;
				}
				else
				{
					RB_Show.Checked=false;
					RB_Hide.Checked=true;
				}
				Url.Text=myReader["url"].ToString();
				Content.Text=myReader["nav_header"].ToString();
				string Style_Id=myReader["nav_style"].ToString();
				// The reader is closed before D_Style_Bind because the style query runs on this
				// same connection.
				myReader.Close();
				D_Style_Bind(Style_Id);
			}
			Myconn.Close();
		}


		public void Data_Update(Object src,System.EventArgs e)
		{
			int Id=int.Parse(Request.QueryString["id"]);
			int show=1;
			if(RB_Hide.Checked)
			{
				show=0;
			}
			string url=Url.Text.Trim();
			string content=Content.Text;
			string theupdate;
			theupdate="select * from lanmu2  where id="+Id;
			Myconn=new OleDbConnection(new Conn().Constr());
			Myconn.Open();
			DataSet MyData=new DataSet();  
			OleDbDataAdapter MyCommand=new OleDbDataAdapter(theupdate,Myconn);  
			// The builder derives the UPDATE from this select, so the row is changed inside the
			// DataSet and then written back.
			OleDbCommandBuilder mybuilder=new OleDbCommandBuilder(MyCommand);
			MyCommand.Fill(MyData,"table1");
			if(MyData.Tables["table1"].Rows.Count>0)
			{
				DataRow myrow=MyData.Tables["table1"].Rows[0];
				myrow["title_show"]=show;
				myrow["url"]=url;
				myrow["nav_style"]=D_Style.SelectedItem.Value;
				myrow["nav_header"]=content;

				MyCommand.Update(MyData,"table1");
			}
			Myconn.Close();
			// The alert and reload run even when no row matched the id.
			Response.Write("<script language=javascript>alert('提交成功');location.href=location.href</script>");
			Response.End();
		}

		private void D_Style_Bind(string Id)
		{
			string strSql;
			strSql="select * from style where thetype='nav' order by xuhao";
			DataSet MyData=new DataSet();  
			OleDbDataAdapter MyCommand=new OleDbDataAdapter(strSql,Myconn);  
			MyCommand.Fill(MyData,"table1");
			
			D_Style.DataSource= MyData.Tables["table1"].DefaultView;  
			D_Style.DataBind(); 
			// The "0" item stands for no style, the value both renderers treat as the default.
			D_Style.Items.Insert(0,new ListItem("默认风格","0"));
			// If no item has this value, FindByValue gives null and IndexOf returns -1, so nothing
			// is explicitly selected.
			D_Style.SelectedIndex=D_Style.Items.IndexOf(D_Style.Items.FindByValue(Id));
		}

		public bool IsNum(string str)
		{
			if (str == "" || str == null)
				return false;
			string sf = "0123456789";
			string sflower=str.ToLower();
			for(int i = 0; i < sflower.Length; i++)
			{
				if (sf.IndexOf(sflower[i]) == -1)
					return false;
			}
			return true;

		}
	}
}
