/*
 * Shows the current user's rows from pa_favourites as a paged list and lets them delete entries.
 * On first load, Page_Load reads the page size from a per-site XML file into ViewState, counts the
 * user's rows, and binds the first page. ViewState carries the paging state (CurrentPage,
 * PageCount, PageSzie) across postbacks, so UpPageInfo must run before Select_List, which reads
 * PageCount. The navigation buttons and the page dropdown change CurrentPage and rebind. A delete
 * recounts the rows and redraws the list.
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
using System.Xml;
using ValsaLia;

namespace ValsaLia
{
	public class mem_favolst : System.Web.UI.UserControl
	{
		private OleDbConnection Conn;
		private OleDbCommand Comm;
		protected System.Web.UI.WebControls.Repeater P1;
		protected System.Web.UI.WebControls.DropDownList Dp_page;
		protected System.Web.UI.WebControls.Literal Lblrecordcount;
		protected System.Web.UI.WebControls.Literal Lblcurrentpage;
		protected System.Web.UI.WebControls.Literal LblpageCount;
		protected System.Web.UI.WebControls.Panel Page_panel;
		protected System.Web.UI.WebControls.LinkButton First;
		protected System.Web.UI.WebControls.LinkButton Prev;
		protected System.Web.UI.WebControls.LinkButton Next;
		protected System.Web.UI.WebControls.LinkButton Last;
		private int PageSize;
		private string m_UserName;
		private string siteid;
		private string mem_SQL;
		private string _xmlurl;

		/// <summary>
		/// Write-only; every query passes this value as its username parameter, with null sent as
		/// an empty string.
		/// </summary>
		public string _UserName  //在集合中增加公共属性
		{
			set
			{
				m_UserName=value;
			}
		}

		protected void Page_Load(object sender, System.EventArgs e)
		{
			Conn csho = new Conn();
			Conn=csho.OleDbConn();	
			siteid = (string)Request.QueryString["s"];
			// The site id from the "s" query parameter picks the XML config file and is also
			// appended to the links made by Get_Url.
			_xmlurl= "/e/incs/site_"+siteid+".xml";
			if(!Page.IsPostBack)
			{
				// CurrentPage is zero-based, and the page label adds one for display.
				this.ViewState["CurrentPage"] =0;
				init();
				Conn.Open();
				UpPageInfo();
				Select_List();
				Conn.Close();
			}
		}

		private void Select_List()
		{
			// The key must keep the "PageSzie" spelling that init writes.
			PageSize = int.Parse(this.ViewState["PageSzie"].ToString());
			int index;
			// The number of rows to skip, for example page 2 with size 10 skips 20 rows.
			index = (int)this.ViewState["CurrentPage"] * PageSize;//显示主页面
			mem_SQL ="select * from pa_favourites where username=? order by thedate desc";	
			DataSet ds = new DataSet();
			OleDbDataAdapter da = new OleDbDataAdapter(mem_SQL,Conn);  
			da.SelectCommand.Parameters.AddWithValue("username", m_UserName ?? "");
			// This Fill overload runs the whole ordered query and keeps only PageSize rows
			// starting at index.
			da.Fill(ds,index,PageSize,"tb");  
			P1.DataSource = ds.Tables["tb"].DefaultView;
			P1.DataBind();

			int currentPage = (int)ViewState["CurrentPage"];//当前页
			int pageCount = (int)ViewState["PageCount"];//总页数
			First.Enabled = true;
			Prev.Enabled = true;
			Next.Enabled = true;
			Last.Enabled = true;

			//更改导航按钮
			if(currentPage>=(pageCount-1))
			{
				Next.Enabled = false;
				Last.Enabled = false;
			}
			if(currentPage<=0)
			{
				First.Enabled = false;
				Prev.Enabled = false;
			}
			Lblcurrentpage.Text = (currentPage+1).ToString();

			//设置下拉菜单
			Dp_page.Items.Clear();
			int pageindex;
			int pageIndexStart;
			int pageIndexEnd;
			// The dropdown shows at most about 100 page numbers. For example, currentPage 150 with
			// pageCount 300 gives "1", "..." (value 99), pages 101–200, "..." (value 200), then
			// "300" (value 299).
			if(currentPage<100)
			{
				pageIndexStart = 0;
				pageIndexEnd = 100;
			}
			else
			{
				pageIndexStart = currentPage-50;
				pageIndexEnd = currentPage+ 50;
				Dp_page.Items.Add( new ListItem( "1", "0" ) );
				Dp_page.Items.Add( new ListItem( "...", (pageIndexStart-1).ToString() ) );
			}
			// Clamps the window so it never lists pages past the last one.
			if(pageIndexEnd>=pageCount)//到最后了
			{
				pageIndexEnd = pageCount;
			}
			for( pageindex=pageIndexStart; pageindex<pageIndexEnd; pageindex++ )
			{
				Dp_page.Items.Add(new ListItem( (pageindex+1).ToString(), pageindex.ToString() ) );
			}
			if(pageCount>100 && pageIndexEnd<(pageCount-1))
			{
				Dp_page.Items.Add(new ListItem("...",pageIndexEnd.ToString() ) );
			}
			if(pageIndexEnd<pageCount)
			{
				Dp_page.Items.Add( new ListItem( pageCount.ToString(), (pageCount-1).ToString() ) );
			}
			//选中当前分页
			Dp_page.SelectedIndex = Dp_page.Items.IndexOf( Dp_page.Items.FindByValue(currentPage.ToString()) );
		}   


		private void UpPageInfo()
		{
			// 统计数据，确定分页信息
			int iRecordCount;
			int iPageCount;
			PageSize = int.Parse(this.ViewState["PageSzie"].ToString());
			mem_SQL = "select count(id) as co from pa_favourites where username=?";
			Comm = new OleDbCommand(mem_SQL,Conn);
			Comm.Parameters.AddWithValue("username", m_UserName ?? "");
			OleDbDataReader CountDataReader = Comm.ExecuteReader();
			if(CountDataReader.Read())//有记录
			{
				iRecordCount = int.Parse(CountDataReader["co"].ToString());
			}
			else
				iRecordCount = 0;
			CountDataReader.Close();
			// Ceiling division, for example 25 rows at size 10 gives 3 pages and 20 rows gives 2.
			if(iRecordCount % PageSize == 0)
			{ 
				iPageCount = iRecordCount / PageSize; 
			}
			else
			{ 
				iPageCount = iRecordCount / PageSize + 1; 
			}
			// Stored before the clamp below, so with no rows ViewState keeps 0 pages while the
			// label shows 1.
			this.ViewState["PageCount"] = iPageCount;
			this.ViewState["RecordCount"] = iRecordCount;
			Lblrecordcount.Text = iRecordCount.ToString();//记录总数
			if(iPageCount == 0)
			{
				iPageCount = 1;
			}
			LblpageCount.Text = iPageCount.ToString();
		}   

		//删除
		protected void Data_Delete(object sender,CommandEventArgs e)
		{
			int id;
			// The Delete button's CommandName holds the row id, and a non-numeric value makes
			// int.Parse throw.
			id=int.Parse((String) e.CommandName);
			Conn.Open();
			// The username condition limits deletion to rows owned by the current user.
			mem_SQL = "delete from pa_favourites where id=? and username=?";
			Comm = new OleDbCommand(mem_SQL, Conn);
			Comm.Parameters.AddWithValue("id", id);
			Comm.Parameters.AddWithValue("username", m_UserName ?? "");
			Comm.ExecuteNonQuery();
			Conn.Close();
			// Reopens the connection to recount and redraw, keeping the same CurrentPage.
			Conn.Open();
			UpPageInfo();
			Select_List();
			Conn.Close();
		}

		//管理菜单导航URL
		protected string Get_Url(string Type)
		{
			string menuurl = "index.aspx?s="+siteid + "&type=" + Type;
			return menuurl;
		}
		protected string Get_Url(string Type,string Id)
		{
			string menuurl = "index.aspx?type="+ Type+"&detailid="+Id+"&s="+siteid;
			return menuurl;
		}

		/*-------- 各个按钮的Click 信息 -------------*/
		protected void Page_change(object src,CommandEventArgs  e)
		{
			int currentPage;
			int pageCount =(int)ViewState["PageCount"];//页面总数
			// First and Last jump to the ends, Prev and Next move one from the stored page, and
			// any other command redraws the current page.
			switch((String) e.CommandName)
			{
				case "First":
					currentPage =0;
					break;
				case "Prev":
					currentPage = (int)this.ViewState["CurrentPage"]-1;
					break;
				case "Next":
					currentPage = (int)this.ViewState["CurrentPage"]+1;
					break;
				case "Last":
					currentPage = pageCount-1;
					break;
				default:
					currentPage = (int)this.ViewState["CurrentPage"];
					break;
			}
			ViewState["CurrentPage"] = currentPage;
			Select_List();
		}
    
		protected void Page_select(Object src, EventArgs e)
		{
			int RE;
			RE = int.Parse( Dp_page.SelectedItem.Value );
			this.ViewState["CurrentPage"] = RE;
			Select_List();
		}
    
		protected void P1_Bound(Object src, RepeaterItemEventArgs e)
		{
			// Only data rows hold the Delete button, and the confirm dialog cancels the postback
			// when the user declines.
			if((e.Item.ItemType == ListItemType.AlternatingItem) || (e.Item.ItemType == ListItemType.Item))
			{
				LinkButton en=(LinkButton)e.Item.FindControl("Delete");
				en.Attributes.Add("onclick", "return confirm('确定删除吗？');");
			}
		}  
    

		//初始化数据
		void init()
		{
			XmlDocument doc = new XmlDocument();
			// With no resolver, the document's external references are not fetched.
			doc.XmlResolver = null;
			doc.Load(Server.MapPath(_xmlurl));
			System.Xml.XmlNode xmlnode = doc.SelectSingleNode("ValsaLiaConfig/Member/PageSize");
			System.Xml.XmlElement xmele = (System.Xml.XmlElement) xmlnode; 
			// The page size is stored as text and parsed by int.Parse wherever it is read.
			ViewState["PageSzie"] = xmele.InnerText;
		}
	}
}
