/*
 * Edits the banner and smallbanner columns of the lanmu1 row whose id is in the query string.
 * Data_Bind fills the two text boxes and FieldId on the first request. Data_Update writes both
 * boxes back through a command-built update, then alerts and reloads the page, so the fresh GET
 * runs Data_Bind again.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Data.OleDb;
using ValsaLia;

namespace ValsaLia 
{
	public class lanmu_1_banner : System.Web.UI.Page
	{
		public TextBox Banner, SmallBanner;
		public Label lbl;

		public DropDownList DLlanmu1;
		public string FieldId;
		string constr;
		
		public void Page_Load(Object src,EventArgs e)
		{
			//验证权限
			Valicate v1=new Valicate();
			v1.Master_Check();

			Conn c=new Conn();
			constr=c.Constr();
			if(! Page.IsPostBack)
			{
				Data_Bind();
			}
		}

		public void Data_Update(Object src,EventArgs e)
		{			
			int id=int.Parse(Request.QueryString["id"]);

            string Banner2 = Banner.Text;
            string SmallBanner2 = SmallBanner.Text;
            string strSelect = "select * from  lanmu1  where id=" + id;

            OleDbConnection conn = new OleDbConnection(constr);
            conn.Open();
            
			DataSet ds=new DataSet();
			OleDbDataAdapter da=new OleDbDataAdapter(strSelect,conn);
			OleDbCommandBuilder builder=new OleDbCommandBuilder(da);
			da.Fill(ds,"table1");

			// Nothing is written when the id matches no row, but the success alert is still sent.
			if (ds.Tables["table1"].Rows.Count>0)
			{
				DataRow row;  
				row=ds.Tables["table1"].Rows[0];
                row["banner"] = Banner2;
                row["smallbanner"] = SmallBanner2;
				da.Update(ds,"table1");
			}
			conn.Close();

			Response.Write("<script language=javascript>alert('提交成功');location.href=location.href</script>");
			Response.End();
		}
		public void Data_Bind() 
		{
			//根据id 连接到数据库
			OleDbConnection conn=new OleDbConnection(constr);
			int id=int.Parse(Request.QueryString["id"]);
			string strMenu="select * from lanmu1 where id="+id;
			OleDbCommand cmdMenus=new OleDbCommand(strMenu,conn);
			cmdMenus.Connection.Open();
			OleDbDataReader myreader2=cmdMenus.ExecuteReader();
			
			if (myreader2.Read()) 
			{
				// The section name comes from the lanmu1 query parameter, not the database, and is
				// HTML-encoded before display.
				lbl.Text="当前栏目:"+HttpUtility.HtmlEncode(Request.QueryString["lanmu1"]);
				Banner.Text=myreader2["banner"].ToString();
                SmallBanner.Text = myreader2["smallbanner"].ToString();
				FieldId=myreader2["id"].ToString();
			}
			// cmdMenus.Connection is conn, so both calls close the same connection.
			cmdMenus.Connection.Close();
			conn.Close();
		}
	}
}
