/*
 * Lists the scheduled tasks of the site whose id comes from the SiteId cookie in a Repeater, lets
 * each row be deleted along with its pa_log rows, and supplies formatting helpers for the Repeater
 * template to call. Page_Load runs the Master_Valicate check and creates the connection on every
 * request, but binds the list only on the first load. Data_Bind also rewrites every task's domain
 * column to the current host and port.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Security.Cryptography;
using System.Web;
using System.Data.SqlClient;
using System.Web.UI;
using System.Web.UI.WebControls;

//自定义方法
using ValsaLia;

namespace ValsaLia
{
public class task_list : System.Web.UI.Page
{
　　protected System.Web.UI.WebControls.Repeater List;
　
private OleDbConnection OleDbConn;
　　private string adminName;
　　private int SiteId;

　　protected void Page_Load(Object src, EventArgs e)
　　{
　　　　Master_Valicate master_check=new Master_Valicate();
　　　　master_check.Master_Check();
　　　　adminName = master_check._UserName;
// A missing or non-numeric SiteId cookie makes this line throw; the value scopes both the listing
// and the domain update.
　　　　SiteId = int.Parse(Request.Cookies["SiteId"].Value);
　　　　Conn db = new Conn();
　　　　OleDbConn = db.OleDbConn();
　　　　if (!Page.IsPostBack)
　　　　{
　　　　　　Data_Bind();
　　　　}
　　}

　　private void Data_Bind()
　　{
　　　　string strsql = "select * from pa_task where site_id=" + SiteId + " order by id";
　　　　OleDbDataAdapter sqladp = new OleDbDataAdapter(strsql, OleDbConn);
　　　　DataSet ds = new DataSet();
　　　　sqladp.Fill(ds, "tb");
　　　　List.DataSource = ds.Tables["tb"].DefaultView;
　　　　List.DataBind();
	// Fill opened and closed the connection on its own, so it is opened here only for the update
	// below.
	OleDbConn.Open();
　　
//恢复计划任务domain
	strsql="update pa_task set [domain]=? where site_id=" + SiteId;
	OleDbCommand comm = new OleDbCommand(strsql, OleDbConn);
	// For example, host www on port 8080 stores www:8080; the port is appended even when it is the
	// default.
	comm.Parameters.AddWithValue("?", Request.ServerVariables["SERVER_NAME"]+":"+Request.Url.Port);
	comm.ExecuteNonQuery();
	OleDbConn.Close();
}


　　protected void Data_Delete(Object sender, CommandEventArgs e)
　　{
	// The row's id arrives as CommandArgument and its title as CommandName, which is used only in
	// the log text.
	　　　　int id =int.Parse(e.CommandArgument.ToString());
	　　　　string Title = e.CommandName;
	　　　　OleDbConn.Open();
	　　　　string strsql = "delete from pa_task where id=" + id;
	　　　　OleDbCommand oblcmd = new OleDbCommand(strsql, OleDbConn);
	　　　　oblcmd.ExecuteNonQuery();
	
	
	　　　　strsql = "delete from pa_log where task_id=" + id;
	　　　　oblcmd = new OleDbCommand(strsql, OleDbConn);
	　　　　oblcmd.ExecuteNonQuery();
	　　　　OleDbConn.Close();
	
	　　　　Log L = new Log();
	　　　　L.Save(int.Parse(Request.Cookies["SiteId"].Value), 1, "delete", 1, adminName, "删除计划任务(" + Title + ")");
	
	// A postback skips Data_Bind, so the browser reloads the page to show the list without the
	// deleted row; Response.End stops further processing.
	　　　　Response.Write("<script type='text/javascript'>location.href=location.href;</script>");
	　　　　Response.End(); 
　　}

	/// <summary>
	/// Each stored value loses one character at each end; for example, day ",1,15," gives "1,15". A
	/// value shorter than two characters makes Substring throw, and any str other than month or
	/// week takes the daily case.
	/// </summary>
	protected string Get_Cycle(string str,string day,string week,string hour)
	{
		string strflag="";
		switch (str)
		{
			case "month":
				strflag="每月("+day.Substring(1,day.Length-2)+")";
				break;
			case "week":
				strflag="每周("+week.Substring(1,week.Length-2)+")";
				break;
			default:
				strflag="每天("+hour.Substring(1,hour.Length-2)+")";
				break;
		}
		return strflag;
	}

	/// <summary>
	/// ts.Days truncates toward zero, so str1 is kept unless it is at least a full day before str2.
	/// </summary>
	protected string Get_DoDate(string str1,string str2)
	{
		string str="";
		System.TimeSpan ts = System.DateTime.Parse(str1) - System.DateTime.Parse(str2);
		int betweenDays = ts.Days;
		if (betweenDays<0)
		{
			str="---";
		}
		else
		{
			str=str1;
		}
		return str;
	}


	/// <summary>
	/// A task is marked expired only when EndDate is a full day or more in the past; 23 hours past
	/// gives Days 0 and an empty string.
	/// </summary>
	protected string Get_State(string EndDate)
	{
		string str="";
		System.TimeSpan ts = System.DateTime.Parse(EndDate) - System.DateTime.Now;
		int betweenDays = ts.Days;
		bool isnext=betweenDays>=0;
		if (!isnext)
		{
			str="[<font color=#ff0000>已过期</font>]";
		}
		else
		{
			str="";
		}
		return str;
	}

	protected string GetUrl(string FileUrl)
	{
	string strflag="";
	if(FileUrl.IndexOf("http://")==0)
	{
		strflag=FileUrl;
	}
	else
	{
		strflag="/e/task/"+FileUrl;
	}
	return strflag;
	}


　protected void Data_Bound(Object sender, RepeaterItemEventArgs e)
　　{
// Only item and alternating item rows get the confirmation; returning false from confirm cancels
// the delete postback.
　　　　if (e.Item.ItemType == ListItemType.Item|| e.Item.ItemType == ListItemType.AlternatingItem)
　　　　{
　　　　　　LinkButton lbutton = (LinkButton)e.Item.FindControl("Delete");
　　　　　　lbutton.Attributes.Add("onclick", "return confirm('确定删除吗?');");
　　　　}
　　}
}
}
