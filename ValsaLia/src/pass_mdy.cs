/*
 * Changes the signed-in member's password when the form posts submit=yes. Data_Update passes the
 * posted password through Md5.Jiami, writes the result to the member row named in the Member
 * cookie, then shows an alert and reloads the page.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Data.OleDb;

namespace ValsaLia
{
	public class pass_mdy : System.Web.UI.UserControl
	{
		public string password;
		public string password1;
		OleDbConnection conn;
		string constr;
		public void Page_Load(object sender, System.EventArgs e)
		{
			Conn conn = new Conn();
			constr = conn.Constr();
			// Any other request just renders the form.
			if(Request.Form["submit"]=="yes")
			{
				Data_Update();    //修改密码
			}
		}
        
		//修改密码
		public void  Data_Update()
		{
			new Valicate().Member_Check(Request.QueryString["language"]);
			// The user name is read from the Member cookie after the Valicate check has run.
			string username=	Request.Cookies["Member"].Values["UserName"].ToString();
			Md5 m = new Md5();
			 string newpass=m.Jiami(Request.Form["password"]);
			string sql = "update member set userpassword=?"+ "  where username=?";
			conn = new OleDbConnection(constr);
			conn.Open();
			OleDbCommand cmd = new OleDbCommand(sql,conn);
			// Values must be added in placeholder order, password then user name, because OleDb
			// binds by position.
			cmd.Parameters.AddWithValue("@userpassword",newpass ?? "");
			cmd.Parameters.AddWithValue("@username",username);
			cmd.ExecuteNonQuery();
			conn.Close();
			Response.Write("<script language=javascript>alert('密码修改成功!');window.location.href=window.location.href</script>");
			// Ends the response, so nothing is rendered after the alert-and-reload script.
			Response.End();

		}
		//是否数字
		public bool IsNum(string str)
		{
			string mynumber ="1234567890"; //正常/0
			if(str==""||str==null)//判断空/null
			{
				return false;
			}
			//检索未数字
			for(int i=0;i<str.Length;i++)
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
