/*
 * Lists the current user's inbox messages a page at a time in a Repeater, and deletes the messages
 * whose ids are given in the query string. Page_Load opens the OleDb connection and reads the page
 * size from a per-site XML file into ViewState. It then counts the messages to get the page count
 * and binds one page; with act=delete it removes the listed ids and redirects by script instead.
 * The paging events only move ViewState's current page and rebind, using the page size and page
 * count saved on the first load. Every query is limited to rows whose receiver equals the name
 * given through _UserName.
 */
using System;
using System.Data;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Data.OleDb;
using System.Xml;
using System.Web.Security;

namespace ValsaLia
{
	/// <summary>
	/// 短消息管理
	/// </summary>
	public class mem_msg : System.Web.UI.UserControl
	{
		#region 私有变量
		/// <summary>
		/// Shared by the query helpers; each event opens it before calling them and closes it
		/// afterwards.
		/// </summary>
		private OleDbConnection oleConn;
		private OleDbCommand oleCmd;
		protected Repeater P1;
		protected DropDownList Dp_page;
		protected TextBox Sname;
		protected Literal Lblrecordcount;
		protected Literal Lblcurrentpage;
		protected Literal LblpageCount;
		protected Panel Page_panel;
		protected LinkButton First;
		protected LinkButton Prev;
		protected LinkButton Next;
		protected LinkButton Last;
		private string userName;
		private string siteId;
		private string sqlStr;
		private string configPath;
		/// <summary>
		/// Stays null unless the count finds no messages, when it becomes "none"; it is protected
		/// so the markup can read it.
		/// </summary>
		protected string Show_DeletControl;
		private int pageSize;

		#endregion

		#region 属性设置
		/// <summary>
		/// 设置用户名
		/// </summary>
		public string _UserName
		{
			// Write-only; a null name reaches every query as an empty string.
			set
			{
				userName = value;
			}
		}
		#endregion

		protected void Page_Load(object sender, System.EventArgs e)
		{
			Conn myconn = new Conn();
			oleConn = myconn.OleDbConn();
			siteId = Request.QueryString["s"];
			// The site id picks the config file, so s=3 gives /e/incs/site_3.xml.
			configPath = "/e/incs/site_" + siteId + ".xml";
			// Setup runs only on the first request; postbacks go to Page_change or Page_select,
			// which depend on the ViewState values written here.
			if (!Page.IsPostBack)
			{
				ViewState["CurrentPage"] = 0;
				oleConn.Open();
				if (Request.QueryString["act"] == "delete")
				{
					Delete_Msg();
					oleConn.Close();
					// After the delete, a script sends the browser to the list URL without
					// act=delete, and that request builds the list.
					Response.Write("<script>location.href='" + Get_Url("mem_msg") + "'</script>");
				}
				else
				{
					// Order matters: Get_Config stores the page size that both later calls read,
					// and getRecordCount stores the PageCount that GetList reads.
					Get_Config();
					getRecordCount();
					GetList();
					oleConn.Close();
				}
			}
		}

		#region 功能函数
		/// <summary>
		/// 绑定短信信息
		/// </summary>
		private void GetList()
		{
			// The page size comes from the string that Get_Config saved, so it is still there on
			// postbacks.
			pageSize = int.Parse(this.ViewState["PageSzie"].ToString());
			int intPage = (int)ViewState["CurrentPage"];
			int startRecord = intPage * pageSize;
			sqlStr = "select id,title,sender,readed,thedate from pa_msg_inbox where receiver=? order by id desc";
			DataSet ds = new DataSet();
			OleDbDataAdapter dr = new OleDbDataAdapter(sqlStr, oleConn);  //读到表
			dr.SelectCommand.Parameters.AddWithValue("?", userName ?? string.Empty);
			// The adapter skips startRecord rows and keeps pageSize rows; with page index 2 and
			// size 10 it binds rows 20 to 29 of the newest-first list.
			dr.Fill(ds, startRecord, pageSize, "table1");
			P1.DataSource = ds.Tables["table1"].DefaultView;
			P1.DataBind();
			int curpage = (int)ViewState["CurrentPage"];
			int pagecount = (int)ViewState["PageCount"];
			First.Enabled = true;
			Prev.Enabled = true;
			Next.Enabled = true;
			Last.Enabled = true;
			// Next/Last are turned off on the last page and First/Prev on the first, which keeps
			// the buttons within 0 to pagecount-1.
			if (curpage >= pagecount - 1)
			{
				Next.Enabled = false;
				Last.Enabled = false;
			}
			if (curpage <= 0)
			{
				First.Enabled = false;
				Prev.Enabled = false;
			}
			Lblcurrentpage.Text = (curpage + 1).ToString();
			Dp_page.Items.Clear();
			int maxshow = 100;
			int hafshow = maxshow / 2;
			int startpage, endpage;
			// The dropdown shows at most 100 page numbers; for curpage 150 of 300 it lists "1",
			// "...", pages 101 to 200, "..." and "300".
			if (curpage < maxshow)
			{
				startpage = 0;
				endpage = maxshow;
			}
			else
			{
				startpage = curpage - hafshow;
				endpage = curpage + hafshow;
				Dp_page.Items.Add(new ListItem("1", "0"));
				// The ellipsis carries the page index just before the window, so choosing it jumps
				// there.
				Dp_page.Items.Add(new ListItem("...", (startpage - 1).ToString()));
			}
			if (endpage >= pagecount)
			{
				endpage = pagecount;
			}
			for (int i = startpage; i < endpage; i++)
			{
				Dp_page.Items.Add(new ListItem((i + 1).ToString(), i.ToString()));
			}
			// A trailing ellipsis is added only when pages beyond the window remain before the
			// last one.
			if (pagecount > maxshow && endpage < pagecount - 1)
			{
				Dp_page.Items.Add(new ListItem("...", endpage.ToString()));
			}
			if (endpage < pagecount)
			{
				Dp_page.Items.Add(new ListItem(pagecount.ToString(), (pagecount - 1).ToString()));
			}
			// Selects the entry whose value is the current zero-based page index.
			Dp_page.SelectedIndex = Dp_page.Items.IndexOf(Dp_page.Items.FindByValue(curpage.ToString()));
		}
		/// <summary>
		/// 控制页码
		/// </summary>
		private void getRecordCount()
		{
			pageSize = int.Parse(this.ViewState["PageSzie"].ToString());
			int rcd = 0;
			sqlStr = "select count(id) as co from pa_msg_inbox where receiver=?";
			oleCmd = new OleDbCommand(sqlStr, oleConn);
			oleCmd.Parameters.AddWithValue("?", userName ?? string.Empty);
			OleDbDataReader dr;
			dr = oleCmd.ExecuteReader();
			if (dr.Read())
			{
				rcd = int.Parse(dr["co"].ToString());
			}
			else
			{
				rcd = 0;
			}
			dr.Close();
			int pagecount = 0;
			// Rounds up: 23 messages with size 10 give 3 pages, and 20 messages give 2.
			if (rcd % pageSize == 0)
			{
				pagecount = rcd / pageSize;

			}
			else
			{
				pagecount = rcd / pageSize + 1;
			}
			this.ViewState["PageCount"] = pagecount;
			this.ViewState["RecordCount"] = rcd;
			Lblrecordcount.Text = rcd.ToString();
			// With no messages the label still shows 1 page, and Show_DeletControl is set to
			// "none".
			if (pagecount == 0)
			{
				Show_DeletControl = "none";
				LblpageCount.Text = 1.ToString();
			}
			else
			{
				LblpageCount.Text = pagecount.ToString();
			}
		}

		/// <summary>
		/// 设置是否已读图片
		/// </summary>
		/// <param name="Str"></param>
		/// <returns></returns>
		protected string Get_Read(string Str)//判断是否读取
		{
			string state_ge;
			// Only "1" counts as read; any other value, null included, gives the unread image.
			switch (Str)
			{
				case "1":
					state_ge = "haveread.gif";
					break;
				default:
					state_ge = "nohaveread.gif";
					break;
			}
			return state_ge;
		}
		/// <summary>
		/// 删除短信
		/// </summary>
		private void Delete_Msg()
		{
			string myids = Request.QueryString["ids"];
			// For ids "3,abc,7", entries 3 and 7 are deleted and "abc" is skipped without error.
			string[] Ida = myids.Split(',');
			for (int i = 0; i < Ida.Length; i++)
			{
				if (IsNumber(Ida[i]))
				{
					// The receiver check limits each delete to the current user's own messages.
					sqlStr = "delete from pa_msg_inbox where id=? and receiver=?";
					oleCmd = new OleDbCommand(sqlStr, oleConn);
					oleCmd.Parameters.AddWithValue("?", int.Parse(Ida[i]));
					oleCmd.Parameters.AddWithValue("?", userName ?? string.Empty);
					oleCmd.ExecuteNonQuery();
				}
			}
		}
		///<summary>
		///链接地址生成器
		///</summary>
		protected string Get_Url(string Type)
		{
			// Only the site id is URL-encoded here.
			string sReturn = "index.aspx?s=" + Server.UrlEncode(siteId) + "&type=" + Type;
			return sReturn;
		}
		///<summary>
		///消息管理页面专用
		///</summary>
		protected string Get_Url(string Type, string DetailId)
		{
			string sReturn;
			string[] Url = new string[6];
			Url[0] = "index.aspx?s=";
			Url[1] = siteId;
			Url[2] = "&type=";
			Url[3] = Type;
			Url[4] = "&box=inbox&detailid=";
			Url[5] = DetailId;
			sReturn = string.Concat(Url);
			return sReturn;
		}
		protected string Get_FriendUrl(string Type, string Friend)
		{
			string sReturn;
			string[] Url = new string[6];
			Url[0] = "index.aspx?s=";
			Url[1] = siteId;
			Url[2] = "&type=";
			Url[3] = Type;
			Url[4] = "&friend=";
			// The friend name is URL-encoded before it goes into the query string.
			Url[5] = Server.UrlEncode(Friend);
			sReturn = string.Concat(Url);
			return sReturn;
		}
		#endregion 功能函数

		#region 事件
		/// <summary>
		/// 页码切换
		/// </summary>
		protected void Page_change(object src, System.Web.UI.WebControls.CommandEventArgs e)
		{
			int curpage, pagecount;
			curpage = (int)ViewState["CurrentPage"];
			pagecount = (int)ViewState["PageCount"];
			// An unknown command name leaves the page unchanged but still rebinds it.
			switch (e.CommandName)
			{
				case "First":
					curpage = 0;
					break;
				case "Prev":
					curpage -= 1;
					break;
				case "Next":
					curpage += 1;
					break;
				case "Last":
					curpage = pagecount - 1;
					break;
			}
			ViewState["CurrentPage"] = curpage;
			oleConn.Open();
			GetList();
			oleConn.Close();
		}
		/// <summary>
		/// 转到指定页码
		/// </summary>
		protected void Page_select(object src, System.EventArgs e)
		{
			int curpage;
			// The item value is the zero-based page index that GetList wrote into the dropdown.
			curpage = int.Parse(Dp_page.SelectedItem.Value);
			ViewState["CurrentPage"] = curpage;
			oleConn.Open();
			GetList();
			oleConn.Close();
		}
		#endregion

		/// <summary>
		/// 显示条数设置
		/// </summary>
		private void Get_Config()
		{
			XmlDocument xmls = new XmlDocument();
			xmls.Load(Server.MapPath(configPath));
			// InnerText is kept as a string and parsed with int.Parse by each reader.
			XmlNode tempnode = xmls.SelectSingleNode("ValsaLiaConfig/Member/PageSize");
			XmlElement myvalues = (XmlElement)tempnode;
			this.ViewState["PageSzie"] = myvalues.InnerText;
		}

		protected void P1_Bound(object src, RepeaterItemEventArgs e)
		{
			if ((e.Item.ItemType == ListItemType.Item || e.Item.ItemType == ListItemType.AlternatingItem))
			{
			}
		}
		/// <summary>
		/// 判断输入的字符串是否是一个合法的数字
		/// </summary>
		/// <param name="value">字符串</param>
		/// <returns></returns>
		private bool IsNumber(string value)
		{
			if (string.IsNullOrEmpty(value))
			{
				return false;
			}
			int i = 0;
			// Uses int.TryParse, so only text that fits in an int passes.
			return int.TryParse(value, out i);
		}
	}
}
