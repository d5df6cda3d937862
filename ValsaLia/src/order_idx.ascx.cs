/*
 * Lists the logged-in member's orders fifteen per page, reading the member name from the UserName
 * value of the "Member" cookie. Tongji counts the orders, derives the page count, fills the page
 * drop-down and stores PageCount and RecordCount in ViewState. Data_Bind then fetches only the
 * slice for ViewState CurrentPage and enables or disables the navigation buttons from those two
 * values, so Tongji has to run first. Page_change and Page_select update CurrentPage and rebind,
 * and Data_Delete removes an unpaid order with its lines, then recounts and rebinds.
 */
using System;
using System.Data;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Data.OleDb;

namespace ValsaLia
{
	public class order_idx : System.Web.UI.UserControl
	{
		public System.Web.UI.WebControls.Repeater P1;
		public System.Web.UI.WebControls.DropDownList Dp_page;
		public System.Web.UI.WebControls.Label Lblrecordcount;
		public System.Web.UI.WebControls.Label Lblcurrentpage;
		public System.Web.UI.WebControls.Label LblpageCount;
		public System.Web.UI.WebControls.Panel Page_panel;
		public System.Web.UI.WebControls.LinkButton First;
		public System.Web.UI.WebControls.LinkButton Prev;
		public System.Web.UI.WebControls.LinkButton Next;
		public System.Web.UI.WebControls.LinkButton Last;
		private OleDbConnection conn;
		private string constr;
		private int PageSize;
		public int i;
	
		public void Page_Load(Object sender, EventArgs e)
		{
			new Valicate().Member_Check(Request.QueryString["language"]);
			Conn myconn = new Conn();
			constr = myconn.Constr();
			// Fields do not survive postbacks, so the page size is set again on every load.
			PageSize =15;
			i =1;
			if(!Page.IsPostBack)
			{
				// CurrentPage is zero-based; the page label and the drop-down show it plus one.
				this.ViewState["CurrentPage"] = 0;
				Tongji();
				Data_Bind();
			}
		}

		public void Data_Bind()
		{
			// Row offset of the page, e.g. page index 2 gives 2 × 15 = 30.
			int start = (int)this.ViewState["CurrentPage"]*PageSize;
			
			//'--读取当前登陆帐号的姓名
			string UserName=Request.Cookies["Member"].Values["UserName"].ToString();
			string strquery="select * from orders where username=? order by thedate desc,id desc";
			DataSet pageds = new DataSet();
			conn =new OleDbConnection(constr);
			conn.Open();
			OleDbDataAdapter pageda = new OleDbDataAdapter(strquery,conn);
			pageda.SelectCommand.Parameters.AddWithValue("@username", UserName);
			// Fill skips the first start rows and keeps at most PageSize rows of the ordered
			// result.
			pageda.Fill(pageds,start,PageSize,"orders");
			
			P1.DataSource = pageds.Tables["orders"].DefaultView;
			P1.DataBind();
			conn.Close();
			int CurrentPage = (int)this.ViewState["CurrentPage"];
			int PageCount = (int)this.ViewState["PageCount"];
	
			First.Enabled = true;			
			Prev.Enabled = true;
			Next.Enabled = true;
			Last.Enabled = true;

			// With no orders, PageCount is 0, so 0 >= -1 disables Next and Last, and the check
			// below disables First and Prev.
			if(CurrentPage >= PageCount - 1)
			{
				Next.Enabled = false;
				Last.Enabled = false;
			}
			
			if(CurrentPage <=0)
			{
				First.Enabled =false;
				Prev.Enabled = false;
			}
			Lblcurrentpage.Text=(CurrentPage+1).ToString();
		}

		public void Tongji()
		{
			//'--读取当前登陆帐号的姓名
			string UserName=Request.Cookies["Member"].Values["UserName"].ToString();

			string strquery;
			strquery= "select count(*) as co from orders where username=?";
			conn = new OleDbConnection(constr);
			conn.Open();
			int iRecordCount,pageCount;
			OleDbCommand pagecmd=new OleDbCommand(strquery,conn);
			pagecmd.Parameters.AddWithValue("@username", UserName);
			OleDbDataReader pagedr = pagecmd.ExecuteReader();
			if(pagedr.Read())
			{
				iRecordCount=int.Parse(pagedr["co"].ToString());
			}
			else
			{
				iRecordCount=0;
			}
			conn.Close();
			// Ceiling division: 31 orders give 31 / 15 + 1 = 3 pages, while 30 give exactly 2.
			if(iRecordCount%PageSize == 0)
				pageCount = iRecordCount/PageSize;
			else
				pageCount = iRecordCount/PageSize+1;
			
			Dp_page.Items.Clear();
			// Item text and value are the 1-based page numbers that Page_change looks up with
			// FindByValue.
			for(int i=1;i<=pageCount;i++)
			{
				Dp_page.Items.Add(i.ToString());
			}	
		  
				
		    this.ViewState["PageCount"] = pageCount;
			this.ViewState["RecordCount"] = iRecordCount;
			Lblrecordcount.Text = iRecordCount.ToString() ;
			LblpageCount.Text = pageCount.ToString();
		}


		/// <summary>
		/// Returns true only for the exact string "1"; anything else, including null, gives false.
		/// </summary>
		public bool Get_State(string Str)
		{
			if(Str=="1")
			{
				return true;
			}
			else
			{
				return false;
			}
		}

        public void P1_Bound(object src, RepeaterItemEventArgs e)
        {
            if (e.Item.ItemType == ListItemType.Item || e.Item.ItemType == ListItemType.AlternatingItem)
            {
                LinkButton DeleteButton = (LinkButton)e.Item.FindControl("Delete");
                Label lblPaystate = (Label)e.Item.FindControl("Lb_Paystate");
                string Str=lblPaystate.Text;
                

                // A pay state of "1" makes the button show an alert and cancel the click; any
                // other value asks for confirmation.
                if (Str == "1")
                {
                    DeleteButton.Attributes.Add("onclick", "alert('对不起，付费订单不能删除！');return false;");
                }
                else
                {
                    DeleteButton.Attributes.Add("onclick", "return confirm('确定删除吗？');");
                }
            }
        }

    public void Data_Delete(object sender, CommandEventArgs e)
	{

		string DeleteId = e.CommandName;
		// Repeats the client-side rule on the server: the sender's naming container is its
		// repeater item, and a Lb_Paystate of "1" there stops the delete.
		Label lblPaystate = (Label)((Control)sender).NamingContainer.FindControl("Lb_Paystate");
		if (lblPaystate != null && lblPaystate.Text == "1")
		{
			return;
		}
		string UserName=Request.Cookies["Member"].Values["UserName"].ToString();
	   conn = new OleDbConnection(constr);
		conn.Open();
		// Matching on the member's username as well means an order id belonging to someone else
		// deletes nothing.
		string strquery="delete from orders where orderid=? and username=?";
		OleDbCommand pagecmd=new OleDbCommand(strquery,conn);
		pagecmd.Parameters.AddWithValue("@orderid", DeleteId);
		pagecmd.Parameters.AddWithValue("@username", UserName);
		int deleted = pagecmd.ExecuteNonQuery();
		
		// The order's lines are removed only when an order row was actually deleted.
		if (deleted > 0)
		{
		strquery="delete from orderlist where orderid=?";
		pagecmd=new OleDbCommand(strquery,conn);
		pagecmd.Parameters.AddWithValue("@orderid", DeleteId);
		pagecmd.ExecuteNonQuery();
		}
	
		conn.Close();
		// The count is rebuilt before rebinding, because Data_Bind reads PageCount from ViewState.
		Tongji();
		Data_Bind();
	
	}
public string Get_Url(string Type,string orderid){

            string mylanguage = Request.QueryString["language"];
            string strRewrite = System.Configuration.ConfigurationManager.AppSettings["UrlRewrite"].ToString();
                        // A UrlRewrite of "1" gives "/{language}/member/{Type}_{orderid}.html";
                        // any other value gives the query-string form on member/index.aspx.
                        switch (strRewrite)
            {
                case "1":
                    return "/" + mylanguage + "/" + "member/" + Type + "_" + orderid + ".html";
                default:
                    return "/member/index.aspx?type=" + Type + "&detailid=" + orderid + "&language=" + mylanguage;
            }

}

	public  void Page_change(object src,CommandEventArgs e)
	{
		int CurrentPage =(int) this.ViewState["CurrentPage"];
		int PageCount = (int)this.ViewState["PageCount"];
       
		// An unknown command name leaves the page unchanged; edge buttons are kept in range only
		// by Data_Bind disabling them.
		switch(e.CommandName)
		{
			case "First":
				CurrentPage =0;
				break;
		    case "Prev":
				CurrentPage-=1;
				break;
			case "Next":
				CurrentPage+=1;
				break;
			case "Last":
				CurrentPage = PageCount-1;
				break;
		}
		
		Dp_page.SelectedIndex=Dp_page.Items.IndexOf(Dp_page.Items.FindByValue((CurrentPage+1).ToString()));
		this.ViewState["CurrentPage"] = CurrentPage;
		Data_Bind();
	}

	public void Page_select(object src,EventArgs e)
	{
		// Drop-down values are 1-based, so subtracting 1 gives the zero-based page index.
		int CurrentPage = int.Parse(Dp_page.SelectedItem.Value) - 1;
		this.ViewState["CurrentPage"] = CurrentPage;
		Data_Bind();
	}
		

		/// <summary>
		/// True only for a non-empty string of the digits 0–9; "" and "-5" fail.
		/// </summary>
		public bool IsNum(string str)
		{
			string matchstr = "1234567890";
			if(str=="" || str==null)
			{
				return false;
			}
			else
			{
				for(int i=0;i<str.Length;i++)
				{
					if(matchstr.IndexOf(str[i])== -1)
					{
						return false;
					}
				}
				return true;
			}
		}
	}
}
