/*
 * Shows one user's sent messages from pa_msg_outbox one page at a time, and deletes the ones the
 * query string names. On first load, Page_Load opens the connection and then does one of two
 * things: it deletes and redirects, or it reads the page size from the site's XML config, counts
 * the rows and binds one page. On postback it returns early, and the pager handlers open the
 * connection and rebind. Page size, page count and current page index live in ViewState, so
 * Get_Pagesize must run before Show_Data, and Show_Data before MyBind.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Web.UI.WebControls;
using System.Xml;
namespace ValsaLia
{
	public class mem_msgout : System.Web.UI.UserControl
	{
		private OleDbConnection objConn;
		private OleDbCommand myCommand;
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
		string userName;
		string sql;
		string _XmlPath;
		/// <summary>
		/// Sender name that filters every select and delete; when it is unset, an empty string is
		/// used instead.
		/// </summary>
		public string _UserName{set{userName=value;}}
		protected string SiteId;
		/// <summary>
		/// Set to "none" by Show_Data only when the user has no messages; otherwise it stays null.
		/// </summary>
		protected string Show_DeletControl;
		protected string Show_Page;
		int _PageSize;
		protected void Page_Load(object sender, System.EventArgs e)
		{
			Conn Myconn = new Conn();
			objConn = Myconn.OleDbConn();
			SiteId=Request.QueryString["s"];
			_XmlPath="/e/incs/site_"+SiteId+".xml";
			// Postbacks return before the connection is opened; Page_change and Page_select open
			// it themselves and rebind from ViewState.
			if (Page.IsPostBack)
			{
				return;
			}
			this.ViewState["CurrentPage"] = 0;
			objConn.Open();
			if(Request.QueryString["act"]=="delete")
			{
				deletenews();
				// The target URL has no act parameter, so the reloaded page lists messages instead
				// of deleting again.
				Response.Write("<script>location.href='"+Get_Url("mem_msgout")+"'</script>");
				objConn.Close();
			}
			else
			{
				Get_Pagesize();
				Show_Data();
				MyBind();
				objConn.Close();
			}
		}

		void MyBind()
		{
			// The page index is zero-based; with page size 10 and current page 2, the first 20
			// rows are skipped.
			_PageSize=Int32.Parse(ViewState["PageSzie"].ToString());
			int startRecord = (int)this.ViewState["CurrentPage"] * _PageSize;

			DataSet ds = new DataSet();
			sql="select id,title,sended,sendtype,thedate from pa_msg_outbox where sender=? order by id desc";
			OleDbDataAdapter myCommand = new OleDbDataAdapter(sql, objConn);
			myCommand.SelectCommand.Parameters.AddWithValue("@sender", userName ?? "");
			// Fill with a start and a maximum count reads the sorted result and keeps only rows
			// startRecord through startRecord+_PageSize-1.
			myCommand.Fill(ds,startRecord,_PageSize,"table1");

			P1.DataSource = ds.Tables["table1"].DefaultView;
			this.P1.DataBind();

			int r = (int)ViewState["CurrentPage"];
			int pageCount = (int)this.ViewState["PageCount"];

			First.Enabled = true;
			Prev.Enabled = true;
			Next.Enabled = true;
			Last.Enabled = true;

			// With zero pages, pageCount-1 is -1, so on page 0 the forward and back buttons all
			// end up disabled.
			if( !(r < pageCount - 1) )
			{
				Next.Enabled = false;
				Last.Enabled = false;
			}

			if( !(r>0) )
			{
				First.Enabled = false;
				Prev.Enabled = false;
			}

			Lblcurrentpage.Text = (r+1).ToString();
			Dp_page.Items.Clear();

			int start;
			int end;
			// From page index 100 on, the dropdown shows a 100-page window around the current page
			// plus jump entries; e.g. r=150 of 300 pages lists 1, ..., 101 to 200, ..., 300.
			if( r >= 100 )
			{
				start = r - 50;
				end = r + 50;
				Dp_page.Items.Add(new ListItem("1","0"));
				Dp_page.Items.Add(new ListItem("...",(start-1).ToString()));
			}
			else
			{
				start = 0;
				end = 100;
			}

			// Clamp the window so it stops at the last page.
			if( !(end < pageCount) )
			{
				end = pageCount;
			}

			for (int c = start; c < end; c++)
			{
				Dp_page.Items.Add(new ListItem((c+1).ToString(), c.ToString()));
			}

			// This "..." entry jumps to the first page after the window.
			if( pageCount > 100 && end < pageCount - 1 )
			{
				Dp_page.Items.Add(new ListItem("...",end.ToString()));
			}
			if ( end < pageCount )
			{
				Dp_page.Items.Add(new ListItem(pageCount.ToString(), (pageCount-1).ToString()));
			}

			// Select the entry whose value equals the current zero-based index.
			Dp_page.SelectedIndex = Dp_page.Items.IndexOf(Dp_page.Items.FindByValue(r.ToString()));
		}
		void Get_Pagesize()
		{
			XmlDocument xmlDoc = new XmlDocument();
			xmlDoc.XmlResolver = null;
			xmlDoc.Load(Server.MapPath(_XmlPath));
			XmlNode xmlNode;
			// Page size comes from the text of ValsaLiaConfig/Member/PageSize; it is stored as a
			// string and parsed as an integer by Show_Data and MyBind.
			xmlNode = xmlDoc.SelectSingleNode("ValsaLiaConfig/Member/PageSize");
			XmlElement xmlElement = (XmlElement) xmlNode;
			this.ViewState["PageSzie"]=xmlElement.InnerText;
		}
		void Show_Data()
		{
			int recordcount=0;
			int pageCount;

			_PageSize=int.Parse(ViewState["PageSzie"].ToString());
			sql="select count(id) as co from pa_msg_outbox where sender=?";
			myCommand=new OleDbCommand(sql,objConn);
			myCommand.Parameters.AddWithValue("@sender", userName ?? "");
			OleDbDataReader myReader = myCommand.ExecuteReader();
			if (myReader.Read())
			{
				recordcount=int.Parse(myReader["co"].ToString());
			}
			else
			{
				recordcount=0;
			}
			myReader.Close();

			// Round up: 25 records at 10 per page give 3 pages, and 20 records give 2.
			if(recordcount % _PageSize == 0)
				pageCount = recordcount / _PageSize;
			else
				pageCount = recordcount / _PageSize + 1;

			// These plain items are replaced when MyBind clears and rebuilds the dropdown.
			Dp_page.Items.Clear();
			for (int i=1; i<=pageCount; i++)
			{ 
				Dp_page.Items.Add(i.ToString());
			}

			// PageCount is stored before the zero-to-one adjustment below, so an empty outbox
			// keeps 0 in ViewState while the label shows 1.
			ViewState["PageCount"]=pageCount;
			ViewState["RecordCount"]=recordcount;
			Lblrecordcount.Text=recordcount.ToString();

			if (pageCount==0)
			{
				pageCount=1;
			}
			LblpageCount.Text=pageCount.ToString();

			if(recordcount==0)
			{
				this.Show_DeletControl="none";
			}
		}
		protected string Get_Sended(string Str)
		{
			string p_Str;
			bool _Nh;
			// Only the exact string "1" counts as read.
			_Nh=(Str=="1");
			if (_Nh)
			{
				p_Str= "haveread.gif";
			}
			else
			{
				p_Str= "nohaveread.gif";
			}
			return p_Str;
		}

		void deletenews()
		{
			//获取参数

			string ids;
			string[] myids;

			ids=Request.QueryString["ids"];
			// Each comma-separated id that parses as an int deletes at most that message of this
			// sender; other entries are skipped.
			myids=ids.Split(',');

			for (int i=0; i<myids.Length;i++)
			{
				if (IsNumeric(myids[i]))
				{
					sql="delete from pa_msg_outbox where id=? and sender=?";
					myCommand=new OleDbCommand(sql,objConn);
					myCommand.Parameters.AddWithValue("@id", int.Parse(myids[i]));
					myCommand.Parameters.AddWithValue("@sender", userName ?? "");
					myCommand.ExecuteNonQuery();
				}
			}
		}
		private bool IsNumeric(string value)
		{
			if (string.IsNullOrEmpty(value))
			{
				return false;
			}
			int Int32Value;
			if (int.TryParse(value, out Int32Value))
			{
				return true;
			}
			return false;
		}
		/// <summary>
		/// Builds index.aspx links that keep the site id and select the view by type.
		/// </summary>
		protected string Get_Url(string Type)
		{
			string p_Url;
			p_Url="index.aspx?s="+Server.UrlEncode(SiteId)+"&type="+Type;
			return p_Url;
		}

		protected string Get_Url(string Type, string DetailId)
		{
			string p_Url;
			p_Url="index.aspx?s="+SiteId+"&type="+Type+"&detailid="+DetailId;
			return p_Url;
		}

		/// <summary>
		/// Maps send-type codes to labels: 0 is in-site message, 1 is email, 2 is mobile text, and
		/// any other code gets the in-site label.
		/// </summary>
		protected string Get_SendType(string Type)
		{
			string p_Str;
			switch (Type)
			{
				case "0":
				{
					p_Str="站内短信";
					break;
				}
				case "1":
				{
					p_Str="邮件";
					break;
				}
				case "2":
				{
					p_Str="手机短信";
					break;
				}
				default:
				{
					p_Str="站内短信";
					break;
				}
			}
			return p_Str;
		}
		protected string Get_Receiver(string Receiver)
		{
			string[] _ReceiverArray;
			string _Receiverstr;
			bool Get_receiver;
			_ReceiverArray=Receiver.Split(',');
			// Up to two receivers are shown whole; more show the first two and "...", e.g. "a,b,c"
			// becomes "a,b...".
			Get_receiver=_ReceiverArray.Length<=2;
			if (Get_receiver)
			{
				_Receiverstr=Receiver;
			}
			else
			{_Receiverstr=_ReceiverArray[0]+","+_ReceiverArray[1]+"...";}
			return _Receiverstr;
		}
		protected void Page_change(object src, System.Web.UI.WebControls.CommandEventArgs e )
		{
			int i;
			// Commands only move the index; no bounds check is made here, because MyBind disables
			// the buttons that would leave the range.
			switch (e.CommandName)
			{
				case "First":
				{
					i=0;
					break;
				}
				case "Prev":
				{
					i = (int) this.ViewState["CurrentPage"] - 1;

					break;
				}
				case "Next":
				{
					i = (int) this.ViewState["CurrentPage"] + 1;

					break;
				}
				case "Last":
				{
					i = (int) this.ViewState["PageCount"] - 1;

					break;
				}
				default:
				{
					i=(int) ViewState["CurrentPage"];
					break;
				}
			}
			this.ViewState["CurrentPage"] = i;
			objConn.Open();
			MyBind();
			objConn.Close();
		}

		protected void Page_select( object src,System.EventArgs e)
		{
			int s;
			// Dropdown values are zero-based page indexes, while the labels are one-based.
			s=int.Parse(Dp_page.SelectedItem.Value);
			this.ViewState["CurrentPage"] = s;
			objConn.Open();
			MyBind();
			objConn.Close();
		}
		protected void P1_Bound(object src, System.Web.UI.WebControls.RepeaterItemEventArgs e)
		{
		}
	}
}
