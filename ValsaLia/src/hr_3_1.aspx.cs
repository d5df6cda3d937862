/*
 * Shows the jianli column of the hr row whose id arrives in the query string, writing it into
 * Lbl_1 on the first request only. A non-numeric id, or an id with no matching row, sends the
 * browser back with history.back() and ends the response.
 */
using System;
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
	public class hr_3_1 : System.Web.UI.Page
	{
		public Label Lbl_1;
		
		OleDbConnection conn;
		string constr;
		
		public void Page_Load(Object src,EventArgs e)
		{
			//验证权限
			Valicate v1=new Valicate();
			v1.Master_Check();

			Conn c=new Conn();
			constr=c.Constr();
			if (! Page.IsPostBack)
			{
				Data_Bind();
			}
		}
		public void Data_Bind()
		{
			//取得简历内容

			int id;
			if (IsNum(Request.QueryString["id"]))
			{
				id=int.Parse(Request.QueryString["id"]);
			}
			else
			{
				Response.Write("<script>history.back()</script>");
				Response.End();
				return;
			}
			//把简历内容加入到容器中显示输出
			string strSelect="select * from hr where id="+id;

			conn=new OleDbConnection(constr);
			conn.Open();

			OleDbCommand cmd=new OleDbCommand(strSelect,conn);
			OleDbDataReader dr=cmd.ExecuteReader();

			// The connection is closed in both branches before Response.End, which stops the page
			// from running further.
			if (dr.Read())
			{
				
				Lbl_1.Text=dr["jianli"].ToString();
				conn.Close();
			}
			else
			{
				conn.Close();
				Response.Write("<script>history.back()</script>");
				Response.End();
			}
		}
		public bool IsNum(string str)
		{
			// Accepts only non-empty strings of the digits 0-9, so a missing or negative id fails.
			string s="0123456789";
			if (str==null)
			{
				return false;
			}
			string str1=str.ToLower();
			if (str1=="") 
			{
				return false;
			}
			for (int i = 0; i <str1.Length; i++) 
			{
				if (s.IndexOf(str1[i])==-1) 
				{
					return false;
				}
			}
			return true;
		}
	}
}
