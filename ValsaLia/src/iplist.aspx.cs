/*
 * Lists rows of the ip table for one day, given by year, month and day in the query string, 20 per
 * page, with first/prev/next/last links, a page drop-down and per-row delete. On the first request
 * Page_Load stores the list and count queries in ViewState, so every postback reuses them. Tongji
 * counts rows and rebuilds the page list; Data_Bind then sets the navigation links and binds the
 * page that CreateTable reads. CurrentPage and PageCount are kept in ViewState between requests
 * and reloaded by each handler.
 */
using System;
using System.Data;
using System.Collections;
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
	public class iplist : System.Web.UI.Page
	{
        public DataList Dlist1;
		public Label TheDate;
		
		public Label LblRecordcount;
		public Label LblPageCount; 
		public Label LblCurrentPage; 
        public DropDownList Dp_page;
		public LinkButton First; 
		public LinkButton Prev; 
		public LinkButton Next; 
		public LinkButton Last; 
		private int PageSize;
		private int PageCount;
		private int RecordCount;
		private int CurrentPage;
		string constr;
		
        public void Page_Load(Object src,EventArgs e)
        {
			// PageSize is set on every request because Tongji and the paging handlers read it, and
			// it is not kept in ViewState.
			PageSize=20;
			//验证权限
			Valicate v1=new Valicate();
			v1.Master_Check();

			Conn c=new Conn();
			constr=c.Constr();
            if (! Page.IsPostBack)
			{
				ViewState["CurrentPage"]=0;
				
				// A missing month or day redirects to tongji.aspx, which ends the response. If any
				// of the three values is not all digits, nothing is bound.
				if (Request.QueryString["month"]==null || Request.QueryString["day"]==null)
				{
					Response.Redirect("tongji.aspx");
				}
				else
				{
                if (IsNum(Request.QueryString["year"]) && IsNum(Request.QueryString["month"]) && IsNum(Request.QueryString["day"]))
				{
					int y=int.Parse(Request.QueryString["year"]);
					int m=int.Parse(Request.QueryString["month"]);
					int d=int.Parse(Request.QueryString["day"]);

					ViewState["sql"]="select * from ip where year([thedate])="+y+" and month([thedate])="+m+" and day([thedate])="+d+" order by id desc";
					ViewState["sql_tj"]="select count(*) as co from ip where year([thedate])="+y+" and month([thedate])="+m+" and day([thedate])="+d;

					Tongji();
					Data_Bind();
					TheDate.Text=y+"年"+m+"月"+d+"日";
				}	
				}
			}
		}
		//内容连接到datalist
		private ICollection CreateTable()
		{
			// The drop-down is synced with the page number read from ViewState, and the label
			// shows that page one-based.
			CurrentPage=(int)ViewState["CurrentPage"];
			Dp_page.SelectedIndex=Dp_page.Items.IndexOf(Dp_page.Items.FindByValue(CurrentPage.ToString()));
			LblCurrentPage.Text=(CurrentPage+1).ToString() ;
			
			int offset=CurrentPage*PageSize;
			OleDbConnection conn=new OleDbConnection(constr);
			conn.Open();

			string strselect=(string)ViewState["sql"];
			DataSet ds=new DataSet();
			OleDbDataAdapter da=new OleDbDataAdapter(strselect, conn);
			// Fill skips the first offset rows of the result and keeps at most PageSize; with
			// CurrentPage 2 the offset is 40, giving rows 41 to 60 in descending id order.
			da.Fill(ds,offset,PageSize,"ip");
			conn.Close();

			return ds.Tables["ip"].DefaultView; 
		}
		public void Data_Bind()
		{
			CurrentPage=(int)ViewState["CurrentPage"];
			PageCount=(int)ViewState["PageCount"];
			First.Enabled=true;
			Prev.Enabled=true;
			Next.Enabled=true;
			Last.Enabled=true;

			// With no records, PageCount is 0 and CurrentPage is 0, so both tests hold and all
			// four links are disabled.
			if (CurrentPage>=PageCount-1) 
			{ 
				Next.Enabled=false;
				Last.Enabled=false;
			}
              if (CurrentPage<=0) 
			{ 
				First.Enabled=false;
				Prev.Enabled=false;
			}
			
			Dlist1.DataSource=CreateTable();
			Dlist1.DataBind();
		}
		//统计函数
		public void Tongji()
		{
	
			OleDbConnection conn=new OleDbConnection(constr);
			conn.Open();
			string strselect=(string)ViewState["sql_tj"];
			OleDbCommand cmd=new OleDbCommand(strselect, conn);
			
			OleDbDataReader dr=cmd.ExecuteReader();
			if (dr.Read()) 
			{
				RecordCount=int.Parse(dr["co"].ToString());
			}
			else
			{
				RecordCount=0;
			}
            LblRecordcount.Text = RecordCount.ToString();
			
			// Rounds up: 45 records give 45 / 20 + 1 = 3 pages, while 40 records give exactly 2.
			if (RecordCount % PageSize==0) 
			{
				PageCount=RecordCount/ PageSize;
			}
			else
			{
				PageCount=RecordCount/PageSize +1;
			}
			ViewState["PageCount"]=PageCount;
			Dp_page.Items.Clear();
			for(int i=0;i<PageCount;i++)
			{
				// The item text is the one-based page number, and the value is the zero-based
				// index that Page_select parses.
				Dp_page.Items.Add(new ListItem((i+1).ToString(),i.ToString()));

			}
			LblPageCount.Text=PageCount.ToString() ;
			conn.Close();
		}
		public void Page_change(Object src,CommandEventArgs e)
		{
			CurrentPage=(int)ViewState["CurrentPage"];
			PageCount=(int)ViewState["PageCount"];

			string CmdName=e.CommandName;
			// Prev and Next move by one without bounds checks; Data_Bind disables them on the
			// first and last page, so they are not offered there.
			switch(CmdName)
			{
				case "First" :
					CurrentPage=0;
					break;
				case "Prev" :
					CurrentPage-=1;
					break ;
				case "Next" :
					CurrentPage+=1;
					break;
				case "Last" :
					CurrentPage=PageCount-1;
					break;
			}
			Dp_page.SelectedIndex=Dp_page.Items.IndexOf(Dp_page.Items.FindByValue(CurrentPage.ToString()));
			ViewState["CurrentPage"]=CurrentPage;
			Data_Bind();
		}
		public void Page_select(Object src,EventArgs e)
		{
			CurrentPage=int.Parse(Dp_page.SelectedItem.Value);
			ViewState["CurrentPage"]=CurrentPage;
			Data_Bind();
		}
		public void Data_Delete(Object src,CommandEventArgs e)
		{
			OleDbConnection conn=new OleDbConnection(constr);
			conn.Open();
			// The row id is carried in the button's CommandName.
			int id=int.Parse(e.CommandName);

			
			string strdel="delete from ip where id="+id;
			OleDbCommand cmd=new OleDbCommand(strdel,conn);
			cmd.ExecuteNonQuery();
			conn.Close();
			// Recounting before rebinding keeps the record count, page count and page list in step
			// with the deletion.
			Tongji();
			Data_Bind();
		}
		public void Del_Bind(Object src,DataListItemEventArgs e)
		{
			// Only data rows carry the Delete button, so header and footer items are skipped
			// before FindControl is called.
			if(e.Item.ItemType==ListItemType.Item || e.Item.ItemType==ListItemType.AlternatingItem)
			{
				Button btndel=(Button)e.Item.FindControl("Delete");
				btndel.Attributes.Add("onclick","return confirm('确定删除吗？');");
			}
		}

		public bool IsNum(string str)
		{
			string s="0123456789";
			if (str == null)
			{
				return false;
			}
			string str1=str.ToLower();
			if (str1 == "") 
			{
				return false;
			}
			for(int i = 0; i <str1.Length; i++) 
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
