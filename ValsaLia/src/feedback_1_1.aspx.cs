/*
 * Admin page that shows one feedback message with all its replies and lets the admin add, edit and
 * delete replies. Page_Load calls Valicate.Master_Check first and reads the connection string.
 * Each handler opens its own connection in the Conn field and closes it when done. Data_Bind loads
 * the message by the numeric id query value and calls Replay_List on the same open connection.
 * Adding a reply marks the message answered, inserts the reply and mails it to the address held in
 * the Email label, so that label must still hold the bound value on postback.
 */
namespace ValsaLia
{
	using System;
	using System.Data;
	using System.Web;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
	using System.Data.OleDb;

	public class feedback_1_1 : System.Web.UI.Page
	{		
		public Label Type;
		public Label Name;
		public Label Username;
		public Label Tel;
		public Label Lbtitle;
		public Label Company;
		public Label Content;
		public Label Email;
		public Label TheDate;
		public Label Lbl_id;
		public TextBox Replay;
		public Repeater P1;
		public Button Bt_Update;
		public Button Bt_Add;
		public Button Bt_Cancel;

		/// <summary>
		/// Each handler replaces this with a new connection; Replay_List and SendMail use whichever
		/// connection it currently holds.
		/// </summary>
		private OleDbConnection Conn;
		private string constr;
		
        #region 页面装载
		public void Page_Load(Object src,EventArgs e)
		{
			Valicate m=new Valicate();
			m.Master_Check();
			Conn g=new Conn();
			constr = g.Constr();
			// Binding only on first load keeps the labels and edit box from being reset before
			// postback handlers run.
			if(!this.Page.IsPostBack)
			{
				Data_Bind();
			}
		}
		#endregion

		#region 数据绑定
		public void Data_Bind()
		{
			// A non-numeric id sends the browser back, and Response.End stops the request, so the
			// parse below only sees digits.
			if(!IsNum(Request.QueryString["id"]))
			{
				Response.Write("<script>history.back()</script>");
				Response.End();
			}
			int id=int.Parse(Request.QueryString["id"]);
			
			Conn=new OleDbConnection(constr);
			Conn.Open();

			string sql="select * from feedback where id=" + id;
			OleDbCommand myCommand=new OleDbCommand(sql,Conn);
			OleDbDataReader dr=myCommand.ExecuteReader();
			if(dr.Read())
			{
				Type.Text=HttpUtility.HtmlEncode(dr["type"].ToString());
				Name.Text=dr["name"].ToString();
				// An empty username marks a visitor message, shown with the non-member text.
				if(dr["username"].ToString()=="")
				{
					Username.Text="非会员";
				}
				else
				{
					Username.Text=HttpUtility.HtmlEncode(dr["username"].ToString());
				}
				Email.Text=dr["email"].ToString();
				Tel.Text=dr["tel"].ToString();
				Lbtitle.Text=dr["title"].ToString();
				// This ubb turns CRLF into <br> and each pair of spaces into one &nbsp;.
				Content.Text=ubb(dr["content"].ToString());
				TheDate.Text=dr["thedate"].ToString();
				// Called before Close because it uses the same connection.
				Replay_List(id);
			}
			else
			{
				Response.Write("<script>history.back()</script>");
				Response.End();
			}
			Conn.Close();
		}
		#endregion

		#region 回复记录
		/// <summary>
		/// Binds every reply for the message, in id order, to P1.
		/// </summary>
		public void Replay_List(int Id)
		{
			string sql="select * from replay where feedbackid=" + Id + " order by id";
			DataSet myds=new DataSet();
			OleDbDataAdapter mycmd=new OleDbDataAdapter(sql,Conn);
			mycmd.Fill(myds,"replay");
			P1.DataSource=myds.Tables["replay"].DefaultView;
			P1.DataBind();
		}
		#endregion

		#region 回复编辑
		/// <summary>
		/// The command name carries the reply id. When that reply is found, its id goes to Lbl_id,
		/// its text goes to the edit box, and Update and Cancel replace the Add button.
		/// </summary>
		public void Replay_Edit(Object src,CommandEventArgs e)
		{
			int n=int.Parse(e.CommandName);

			Conn=new OleDbConnection(constr);
			Conn.Open();
			string sql="select * from replay where id="+n;
			OleDbCommand myCommand=new OleDbCommand(sql,Conn);
			OleDbDataReader dr=myCommand.ExecuteReader();
			if(dr.Read())
			{
				Lbl_id.Text=n.ToString();
				Replay.Text=dr["replay"].ToString();
				Bt_Update.Visible=true;
				Bt_Cancel.Visible=true;
				Bt_Add.Visible=false;
			}
			dr.Close();
			Conn.Close();
		}
		#endregion

		#region 回复删除
		/// <summary>
		/// Deletes by the id in the command name, then rebinds through Data_Bind, which reads the
		/// message id from the query string and opens its own connection.
		/// </summary>
		public void Replay_Delete(Object src,CommandEventArgs e)
		{
			int n=int.Parse(e.CommandName);
			Conn=new OleDbConnection(constr);
			Conn.Open();
			string sql="delete from replay  where id=" + n;
			OleDbCommand myCommand=new OleDbCommand(sql,Conn);
			myCommand.ExecuteNonQuery();
			Conn.Close();
			Data_Bind();
		}
		#endregion

		#region 回复更新
		/// <summary>
		/// Saves the edit box into the reply whose id Replay_Edit stored in Lbl_id; an empty Lbl_id
		/// makes int.Parse throw.
		/// </summary>
		public void Data_Update(Object src,EventArgs e)
		{
			Conn=new OleDbConnection(constr);
			Conn.Open();

			int id=int.Parse(Lbl_id.Text);
			string strReplay=Replay.Text;

			// Text that is only whitespace is refused with an alert.
			if(Replay.Text.Trim()=="")
			{
				//Response.Write 等同于System.Web.HttpContext.Current.Response.Write();向页面返回一个HTML流。
				Response.Write("<script>alert('请输入回复的内容。');</script>");
			}
			else
			{
				string sql="select top 1 * from replay where id=" + id;
				DataSet myds=new DataSet();
				OleDbDataAdapter myda=new OleDbDataAdapter(sql,Conn);
				OleDbCommandBuilder mycb=new OleDbCommandBuilder(myda);
				myda.Fill(myds,"replay");
				// Rows[0] throws if the reply no longer exists.
				DataRow dr=myds.Tables["replay"].Rows[0];
				dr["replay"]=strReplay;
				myda.Update(myds,"replay");
				Conn.Close();
				//Response.Write 等同于System.Web.HttpContext.Current.Response.Write();向页面返回一个HTML流。
				Response.Write ("<script>alert('修改成功');location.href=location.href</script>");
			}
		}
		#endregion

		#region 回复取消
		public void Data_Cancel(Object src,EventArgs e)
		{
			Bt_Update.Visible=false;
			Bt_Cancel.Visible=false;
			Bt_Add.Visible=true;
			Replay.Text="";
		}
		#endregion

		#region 数据添加
		/// <summary>
		/// The replier name comes from the Master cookie's UserName. The message is marked answered
		/// before the reply row is inserted.
		/// </summary>
		public void Data_Add(Object src,EventArgs e)
		{
			Conn=new OleDbConnection(constr);
			Conn.Open();

			int id=int.Parse(Request.QueryString["id"]);
			string strReplay=Replay.Text;

			if(Replay.Text.Trim()=="")
			{
				//Response.Write 等同于System.Web.HttpContext.Current.Response.Write();向页面返回一个HTML流。
				Response.Write("<script>alert('请输入回复的内容。');</script>");
			}
			else
			{
				//发布人
				string UserName=Request.Cookies["Master"].Values["UserName"].ToString();
				DateTime ReplayTime=DateTime.Now;

				string strSql="update  feedback set replay=1  where id=" + id;
				OleDbCommand myCmd=new OleDbCommand(strSql,Conn);
				myCmd.ExecuteNonQuery();

				// The single row only supplies the schema for the command builder; the new row is
				// appended, and Update inserts just that row.
				strSql="select top 1 * from replay order by id";
				DataSet myds=new DataSet();
				OleDbDataAdapter myda=new OleDbDataAdapter(strSql,Conn);
				OleDbCommandBuilder mycb=new OleDbCommandBuilder(myda);
				myda.Fill(myds,"replay");

				DataRow dr=myds.Tables["replay"].NewRow();	

				dr["feedbackid"]=id;
				dr["replay"]=strReplay;
				dr["replayuser"]=UserName;
				dr["thedate"]=ReplayTime;
				
				myds.Tables["replay"].Rows.Add(dr);
				myda.Update(myds,"replay");

				// Sent before Close because SendMail reads webset through the same connection.
				this.SendMail(ubb(strReplay));
				Conn.Close();
				
				// Reassigning location.href reloads the page, so the list shows the new reply.
				Response.Write("<script>alert('回复成功');location.href=location.href</script>");
			}
		}
		#endregion

		#region 发送邮件
		/// <summary>
		/// Sends to the address in the Email label with em_feedback as reply-to. It returns early
		/// when webset has no row, and skips sending when the label or fajianname is empty. The
		/// outcome is stored as true or false in ViewState["SendMail"].
		/// </summary>
		public void SendMail(string Mail_Body)
		{
			string Server,FaSong,YaoFa,Pass,EmailWay,MailTo="";
			string ReplayTo="",EmailTitle;
			string strsql="select * from webset";
			OleDbCommand mycmd=new OleDbCommand(strsql,Conn);
			OleDbDataReader dds=mycmd.ExecuteReader();
			if(dds.Read())
			{
				Server=dds["emailserver"].ToString();
				FaSong=dds["fajianemail"].ToString();
				YaoFa=dds["fajianname"].ToString();
				ReplayTo=dds["em_feedback"].ToString();
				Pass=dds["emailpassword"].ToString();
				EmailWay=dds["sendway"].ToString();
				MailTo=Email.Text;
				EmailTitle="来自于" + YaoFa + "的留言反馈回复。";
			}
			else
			{
				return;
			}

			if(MailTo!="" && YaoFa!="")
			{
				SendMail mysm=new SendMail();
				switch(EmailWay)
				{
					case "0":
						if(mysm.SendByJmail(Server,FaSong,Pass,FaSong,YaoFa,ReplayTo,MailTo,"",EmailTitle,Mail_Body))
						{
							this.ViewState["SendMail"]=true;
						}
						else
						{
							this.ViewState["SendMail"]=false;
						}
						break;
					default:
						if(mysm.SendByNetMail(Server,FaSong,Pass,FaSong,YaoFa,ReplayTo,MailTo,"",EmailTitle,Mail_Body))
						{
							this.ViewState["SendMail"]=true;
						}
						else
						{
							this.ViewState["SendMail"]=false;
						}
						break;
				}
			}
		}
		#endregion

		#region 绑定数据
		/// <summary>
		/// Adds a browser confirm to each row's Delete link, so cancelling the dialog stops the
		/// postback.
		/// </summary>
		public void P1_Bind(Object src,RepeaterItemEventArgs e) 
		{
			if(e.Item.ItemType==ListItemType.Item || e.Item.ItemType==ListItemType.AlternatingItem) 
			{
				LinkButton f_delete=(LinkButton)e.Item.FindControl("Delete");
				f_delete.Attributes.Add("onclick","return confirm('确定删除吗？');");
			}
		}
		#endregion

		#region 自定义函数
		/// <summary>
		/// Lower-cases the input, then accepts only non-empty strings of digits; a null input
		/// throws at ToLower.
		/// </summary>
		public bool IsNum(string str) 
		{
			string corpusnum="0123456789";
			string temp=str.ToLower();
			if(temp == "")
			{
				return false;
			}

			for (int i=0; i < temp.Length; i++)
			{
				if(corpusnum.IndexOf(temp[i])==-1)
				{
					return false;
				}
			}
			return true;
		}
		#endregion

		#region 字符串进行转换
		/// <summary>
		/// Only two consecutive spaces become one &amp;nbsp;, so "a    b" with four spaces gives
		/// "a&amp;nbsp;&amp;nbsp;b", and single spaces stay as they are.
		/// </summary>
		public string ubb(string str)
		{
			str=str.Replace("\r\n","<br>");
			str=str.Replace("  ","&nbsp;");
			return str;
		}
		#endregion
	}
}
