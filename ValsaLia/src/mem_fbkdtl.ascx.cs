/*
 * Shows one feedback entry to the member who posted it, together with its replies, and stores that
 * member's new reply. The hosting page sets the user name, department and member type through the
 * write-only properties before the page loads. Page_Load opens one OleDb connection, checks the
 * detailid query value, and then either views (GetLimit, Show_Detail, Show_Reply) or posts
 * (GetPositioning, GetLimit, DoAdd). Every query shares that open connection and the PATheStr
 * field. Each early exit writes a script to the response and ends it.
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
using System.Text.RegularExpressions;
namespace ValsaLia
{
	public class mem_fbkdtl : System.Web.UI.UserControl
	{
		private OleDbConnection Conn;
		private OleDbCommand PASqlComm;
		private string PATheStr;//合并变量

		private string UserName, SiteId, ReplyState;
		private int Member_TypeId, Department_Id;

		protected System.Web.UI.WebControls.PlaceHolder P_1;
		protected System.Web.UI.WebControls.Repeater P1;
		//变量定义区
		protected string Fb_Type, Fb_Username, Fb_Title, Fb_Date, Fb_Content;
		protected string Editor_ImageUpload, Editor_AttachmentUpload;
		/// <summary>
		/// Write-only properties. The host page fills them before Page_Load runs, because GetLimit
		/// and the ownership checks read them.
		/// </summary>
		public string _UserName
		{
			set
			{
				this.UserName = value;
			}
		}
		public int _DepartmentId
		{
			set
			{
				this.Department_Id = value;
			}
		}
		public int _MemberTypeId
		{
			set
			{
				this.Member_TypeId = value;
			}
		}
		protected void Page_Load(object sender, System.EventArgs e)
		{
			Conn PAConn = new Conn();
			this.Conn = PAConn.OleDbConn();
			this.SiteId = Request.QueryString["s"];
			// Work is done only on the first request. A postback does nothing beyond reading
			// SiteId. A form field named "post" marks a submission, as opposed to a plain view.
			if (!IsPostBack) // 首次加载页面
			{
				this.Conn.Open();
				//-----------判断数据是否合法-----------
				if (!JudmentNum(Request.QueryString["detailid"]))
				{
					if (Request.Form["post"] != null)
					{
						this.GetPositioning();
						this.GetLimit();
						this.DoAdd();
					}
					else
					{
						this.GetLimit();
						this.Show_Detail();
						this.Show_Reply();
					}
				}
				this.Conn.Close();
			}
			//------------------------------------
		}

		//-------------------判断数据是否合法--------------------
		private bool JudmentNum(string e)
		{
			if (e != null)
			{
				int i = 0;
				if (!int.TryParse(e, out i))
					return true;
			}
			else
			{
				return true;
			}
			return false;
		}
		//---------------------------------------------------

		//-----------------------添加回复----------------------
		private void DoAdd()
		{
			int ThePid;//信息ID
			DataSet PADataSet;
			OleDbDataAdapter PAComm;
			DateTime thedate;
			string XssKill;//检查字符是否合法
			DataRow PANewDataRow;
			if (Request.Form["fb_content"].Trim() != "")//判断是否为空,不为空就进行下面的语句
			{
				ThePid = int.Parse(Request.QueryString["detailid"]);
				thedate = System.DateTime.Now;
				PATheStr = "select count(*) from pa_feedback where username=? and id=" + ThePid;
				OleDbCommand PAOwnerComm = new OleDbCommand(PATheStr, Conn);
				PAOwnerComm.Parameters.AddWithValue("@username", UserName ?? "");
				if (Convert.ToInt32(PAOwnerComm.ExecuteScalar()) == 0)
				{
					this.Conn.Close();
					Response.Write("<script>location.href='" + HttpUtility.JavaScriptStringEncode(this.Get_Url("mem_fbklst")) + "'</script>");
					base.Response.End();
				}
				// A member reply resets reply_state to 0. Show_Detail treats state "2"
				// differently.
				PATheStr = "update pa_feedback set reply_state=0 where id=" + ThePid;
				OleDbCommand PAComm2 = new OleDbCommand(PATheStr, Conn);
				PAComm2.ExecuteNonQuery();
				// The "top 1" query only supplies the table schema. The CommandBuilder then
				// derives the INSERT, and Update sends just the newly added row.
				PATheStr = "select top 1 * from pa_reply";
				PADataSet = new DataSet();
				PAComm = new OleDbDataAdapter(PATheStr, this.Conn);
				OleDbCommandBuilder PACommB = new OleDbCommandBuilder(PAComm);//获取CommandBuilder命令包
				PAComm.Fill(PADataSet, "reply");//填充数据表
				PANewDataRow = PADataSet.Tables["reply"].NewRow();//增加新行
				PANewDataRow["site_id"] = int.Parse(this.SiteId);//信息所属站点
				PANewDataRow["detail_id"] = ThePid;//信息所属ID
				PANewDataRow["thetable"] = "pa_feedback";//信息所属数据表
				// RegPattern strips script-like markup before storage, so the reply is saved
				// filtered, not raw.
				XssKill = RegPattern(Request.Form["fb_content"]);//过滤有害字串
				PANewDataRow["reply"] = XssKill;
				PANewDataRow["username"] = UserName;//操作员
				PANewDataRow["thedate"] = thedate;
				PADataSet.Tables["reply"].Rows.Add(PANewDataRow);
				PAComm.Update(PADataSet, "reply");
				this.Conn.Close();
				// Reloading the same URL shows the new reply. Response.End stops the rest of the
				// page.
				Response.Write("<script type='text/javascript'>alert('提交成功!');location.href=location.href</script>");
				base.Response.End();
			}
		}

		private void Show_Detail()
		{
			int ThePid = int.Parse(Request.QueryString["detailid"]);
			// Filtering on username means a member can open only their own feedback. An unmatched
			// id redirects to the list instead of showing an empty page.
			PATheStr = "select * from pa_feedback where username=? and id=" + ThePid;
			PASqlComm = new OleDbCommand(PATheStr, Conn);
			PASqlComm.Parameters.AddWithValue("@username", UserName ?? "");
			OleDbDataReader PADataReader = PASqlComm.ExecuteReader();
			if (!PADataReader.Read())
			{
				this.Conn.Close();
				Response.Write("<script>location.href='" + HttpUtility.JavaScriptStringEncode(this.Get_Url("mem_fbklst")) + "'</script>");
				base.Response.End();
			}
			else
			{
				this.Fb_Type = PADataReader["type"].ToString();
				this.Fb_Username = PADataReader["username"].ToString();
				this.Fb_Title = PADataReader["title"].ToString();
				this.Fb_Date = ((DateTime)PADataReader["thedate"]).ToString("yyyy-MM-dd HH:mm:ss");
				this.Fb_Content = PADataReader["content"].ToString();
				this.ReplyState = PADataReader["reply_state"].ToString();
				// A reply_state of "2" hides P_1.
				if (this.ReplyState == "2")
				{
					this.P_1.Visible = false;
				}
			}
			PADataReader.Close();
		}

		private void Show_Reply()
		{
			int ThePid = int.Parse(Request.QueryString["detailid"]);
			// Replies are linked by thetable plus detail_id, and are sorted by id so they appear
			// in insertion order.
			PATheStr = "select * from pa_reply where thetable='pa_feedback' and detail_id=" + ThePid + " order by id";
			DataSet PADataSet = new DataSet();
			OleDbDataAdapter PAComm = new OleDbDataAdapter(PATheStr, Conn);
			PAComm.Fill(PADataSet, "reply");
			P1.DataSource = PADataSet.Tables["reply"].DefaultView;
			P1.DataBind();
		}

		/// <summary>
		/// m_set is a comma-delimited list that must include leading and trailing commas. For
		/// example, ",feedback,upload_editor_image," grants access, sets Editor_ImageUpload to
		/// "true" and leaves Editor_AttachmentUpload "false". A department id above 0 takes
		/// precedence over the member type.
		/// </summary>
		private void GetLimit()
		{
			string str_permission;
			bool rights;
			//-----------------限制表单提交----------------
			if (Department_Id > 0)
				PATheStr = "select m_set from pa_department where id=" + Department_Id;
			else
				PATheStr = "select m_set from pa_member_type where id=" + Member_TypeId;
			OleDbCommand cmd = new OleDbCommand(PATheStr, Conn);
			OleDbDataReader dr = cmd.ExecuteReader();
			if (dr.Read())
			{
				str_permission = dr["m_set"].ToString();
			}
			else
			{
				// When no row matches, the empty string contains no ",feedback," and the user is
				// refused.
				str_permission = "";
			}
			dr.Close();

			rights = str_permission.IndexOf(",feedback,") < 0;
			if (rights)
			{
				Response.Write("<script>alert('No permission!');history.back()</script>");
				Response.End();
			}

			//-----------------允许使用的编辑器图片上传(需要上传权限)----------------
			Editor_AttachmentUpload = Editor_ImageUpload = "false";

			rights = str_permission.IndexOf(",upload_editor_image,") < 0;
			if (!rights) Editor_ImageUpload = "true";

			rights = str_permission.IndexOf(",upload_editor_attachment,") >= 0;
			if (rights) Editor_AttachmentUpload = "true";
		}

		/// <summary>
		/// Strips the scheme, the path and then the port from the referer, and compares the bare
		/// host with SERVER_NAME. A mismatch ends the response. A request with no referer passes.
		/// </summary>
		private void GetPositioning()
		{
			//-----------------防手工下发----------------
			string referer = Request.ServerVariables["HTTP_REFERER"];
			string serverName = Request.ServerVariables["SERVER_NAME"];
			if (referer != null)
			{
				string sStr = referer.Replace("https://", "").Replace("http://", "");
				string[] sArray = sStr.Split('/');
				sStr = sArray[0].Split(':')[0];
				if (sStr != serverName)
				{
					Response.Write("<script type='text/javascript'>alert('Invalid Submit');</script>");
					Response.End();
				}
			}
			//----------------------------------
		}

		//-------------------------------检查验证字串---------------------------------------
		private string RegPattern(string XNstr)
		{
			// r0, r3 and r4 remove a tag together with everything up to its closing tag, or up to
			// the end of the text if it is never closed. r2 rewrites event attributes, so "
			// onload=" becomes " _disibledevent=". For example, "<img onload=x>" becomes "<img
			// _disibledevent=x>".
			Regex r0 = new Regex("<script[\\s\\S]*?(</script *>|$)", RegexOptions.IgnoreCase); //去除所有脚本,依赖性太大容易产生错误
			Regex r1 = new Regex(" href *= *[\\s\\S]*script *:", RegexOptions.IgnoreCase); //去掉 javascript: . href=javascript:void(0)
			Regex r2 = new Regex("[\\s/]on\\w+\\s*=", RegexOptions.IgnoreCase); //去掉 on...=类的javascript事件
			Regex r3 = new Regex("<iframe[\\s\\S]*?(</iframe *>|$)", RegexOptions.IgnoreCase); //去掉 iframe框架
			Regex r4 = new Regex("<frameset[\\s\\S]*?(</frameset *>|$)", RegexOptions.IgnoreCase);
			XNstr = r0.Replace(XNstr, ""); //过滤<script></script>标记(块代码)
			XNstr = r1.Replace(XNstr, "");
			XNstr = r2.Replace(XNstr, " _disibledevent=");
			XNstr = r3.Replace(XNstr, "");
			XNstr = r4.Replace(XNstr, "");
			return XNstr;
		}
		//-------------------------------------------------------------
		protected string Get_Url(string Type)
		{
			string url;
			url = "index.aspx?s=" + this.SiteId + "&type=" + Type;
			return url;
		}
		/// <summary>
		/// Prefers the department name; the user name is used only when the department is empty.
		/// </summary>
		protected string Get_ReplyUser(string Username, string Department)
		{
			string name;
			if (Department != "")
				name = Department;
			else
				name = Username;
			return name;
		}
	}
}
