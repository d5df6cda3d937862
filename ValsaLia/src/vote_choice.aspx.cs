/*
 * Code-behind for an admin page that lists, adds, edits and deletes the choices of one vote
 * question, identified by the "id" and "voteid" query values. Page_Load builds a fresh OleDb
 * connection on every request, and the handlers open and close that shared connection around their
 * own commands. After each successful write, the handler sends script that reloads the page, so
 * the next GET rebinds the list through bindData. Free-text choices are passed as parameters, and
 * numeric fields are first checked with IsNumber.
 */
using System;
using System.Data;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Data.SqlClient;
using System.Data.OleDb;

namespace ValsaLia
{
	public class vote_choice : System.Web.UI.Page
	{
		protected System.Web.UI.WebControls.DataList List;
		protected System.Web.UI.WebControls.Label LblErr;
		protected System.Web.UI.WebControls.TextBox AddXuhao;
		protected System.Web.UI.WebControls.TextBox Add_choice;
		protected System.Web.UI.WebControls.TextBox Add_num;
		/// <summary>
		/// Number of choice rows found by the last bindData call.
		/// </summary>
		protected int ListCount;
		OleDbConnection conn;
		int _SiteId;
		string _UserName;

		protected void Page_Load(object src, System.EventArgs e)
		{
			Master_Valicate Master= new Master_Valicate();
			Master.Master_Check();
			_UserName=Master._UserName;
			// The site id comes from a cookie and is stamped onto every inserted choice.
			_SiteId=int.Parse(Request.Cookies["SiteId"].Value);

			Conn mycon=new Conn();
			conn=mycon.OleDbConn();

			// The connection is opened here only for the first load; postback handlers open it
			// themselves.
			if(!this.Page.IsPostBack)
			{
				conn.Open();
				bindData();
				conn.Close();
			}
			else
			{
				LblErr.Text="";
			}
		}

		private void bindData()
		{
			int id=0;

			// Both "id" and "voteid" must be digit-only, or the page shows an alert, goes back and
			// ends the response.
			if(IsNumber(Request.QueryString["id"]))
			{
				if(!IsNumber(Request.QueryString["voteid"]))
				{
					Response.Write("<script type='text/javascript'>alert('无效id');history.back()</script>");Response.End();
					return;
				}
				id=int.Parse(Request.QueryString["id"]);
			}
			else
			{
				Response.Write("<script type='text/javascript'>alert('无效id');history.back()</script>");Response.End();
				return;
			}
			string SqlStr="select * from pa_vote_choices where quesion_id="+id+" order by xuhao";
			
			DataSet ds=new DataSet();
			OleDbDataAdapter myda=new OleDbDataAdapter(SqlStr,conn);
			myda.Fill(ds,"tb");
			List.DataSource=ds.Tables["tb"].DefaultView;
			List.DataBind();
			ListCount=ds.Tables["tb"].Rows.Count;
			// Suggests the next sort position, e.g. 3 existing choices give 4.
			AddXuhao.Text=(ListCount+1).ToString();
		}

		protected void Data_Add(object sender, System.EventArgs e)
		{
			//增加选项
			LblErr.Text="";
			int voteid=int.Parse(Request.QueryString["voteid"]);
			int quesion_id=int.Parse(Request.QueryString["id"]);
			string choice=Add_choice.Text.Trim();
			string num=Add_num.Text.Trim();
			// A blank or non-digit count is stored as 0.
			if(!IsNumber(num))num="0";

			if(choice=="")
				LblErr.Text="<font color=#ff0000>错误:</font>请填写选项！";
			else
			{
				int xuhao=0;
				if(IsNumber(AddXuhao.Text))
				{
					xuhao=int.Parse(AddXuhao.Text);
				}
				else
				{
					xuhao=0;
				}
				
				string MyStr;

				// OleDb matches "?" placeholders by position, so the single parameter added below
				// fills the choice column whatever its name.
				MyStr="insert into pa_vote_choices([site_id],[vote_id],[quesion_id],[choice],[num],[xuhao]) values("+
					_SiteId+","+
					voteid+","+
					quesion_id+","+
					"?,"+
					int.Parse(num)+","+
					xuhao+")";
				
				conn.Open();
				OleDbCommand MyComm=new OleDbCommand( MyStr, conn );
				MyComm.Parameters.AddWithValue("@choice",choice);
				
				MyComm.ExecuteNonQuery();
				conn.Close();

				// Reloading the page turns the postback into a fresh GET, so the list rebinds with
				// the new row.
				Response.Write("<script type='text/javascript'>location.href=location.href;</script>");
				Response.End();
			}
		}

		protected void Data_Update(object sender, System.EventArgs e)
		{
			int id;
			string choice,num;

			conn.Open();

			// Each row is updated with its own command; if a row has an empty choice, the loop
			// returns, and only the rows before it have been saved.
			for(int i=0;i<List.Items.Count;i++)
			{			
				id=int.Parse(((System.Web.UI.WebControls.Label)List.Items[i].FindControl("Lb_id")).Text);
				choice=((System.Web.UI.WebControls.TextBox)List.Items[i].FindControl("tb_choice")).Text.Trim();
				num=((System.Web.UI.WebControls.TextBox)List.Items[i].FindControl("tb_num")).Text.Trim();

				if(choice=="")
				{
					LblErr.Text="<font color=#ff0000>错误：</font>选项不能留空!";
					return;
				}
				if(!IsNumber(num))
				{
					num="0";
				}

				int xuhao=0;
				// A non-numeric position leaves xuhao at 0.
				if(IsNumber(((System.Web.UI.WebControls.TextBox)List.Items[i].FindControl("tb_xuhao")).Text))
				{
					xuhao=int.Parse(((System.Web.UI.WebControls.TextBox)List.Items[i].FindControl("tb_xuhao")).Text);
				}

				string MyStr="update pa_vote_choices set [choice]=?,[num]="+int.Parse(num)+",xuhao="+xuhao+" where id="+id;
			
				OleDbCommand MyComm=new OleDbCommand( MyStr, conn );
				MyComm.Parameters.AddWithValue("@choice",choice);
				MyComm.ExecuteNonQuery();
			}
			conn.Close();
			Response.Write("<script type='text/javascript'>alert('修改成功!');location.href=location.href</script>");
			Response.End();
		}

		protected void Data_Delete(object sender, System.Web.UI.WebControls.DataListCommandEventArgs e)
		{
			//id
			int id=int.Parse(((System.Web.UI.WebControls.Label)e.Item.FindControl("Lb_id")).Text);

			conn.Open();
			string MyStr="delete from pa_vote_choices where id="+id;
			OleDbCommand MyComm=new OleDbCommand( MyStr, conn );
			MyComm.ExecuteNonQuery();
			conn.Close();
			Response.Write("<script language=javascript>location.href=location.href;</script>");
			Response.End();
		}

		protected void Data_Bound(object sender, System.Web.UI.WebControls.DataListItemEventArgs e)
		{
			// Only data rows carry a Delete link, so header and footer items are skipped.
			if (e.Item.ItemType == ListItemType.Item || e.Item.ItemType == ListItemType.AlternatingItem )
			{
				LinkButton lb=(LinkButton)e.Item.FindControl("Delete");
				// Returning false from the confirm dialog cancels the postback, so nothing is
				// deleted.
				lb.Attributes.Add("onclick", "return confirm('确定删除吗?');");			
			}
		}

		//这个函数用来检测是否为数字型
		private bool IsNumber(string InText)
		{
			// Only ASCII digits pass, so "12" is true while "-5", "1.5" and " 3" are false.
			string matchString = "0123456789";
			bool OK=true;	//OK为真，表示合法
			int i=0;
			if(!string.IsNullOrEmpty(InText))	//非空
			{
				while(OK && i<InText.Length)
				{
					if(matchString.IndexOf(InText[i])==-1)
					{
						OK=false;	//数据非法
						break;
					}
					i++;
				}
			}
			else
			{
				// Null and empty input count as not a number.
				OK=false;
			}
			return OK;
		}
	}
}
