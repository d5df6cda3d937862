/*
 * Shows one member's points history as a paged list read through OleDb, with first, previous, next
 * and last links, a page drop-down and a type filter. Page_Load reads the site id and an optional
 * one-letter sort from the query string. On first load it also reads the page size from the site's
 * XML config, counts the rows, loads the member's point balances and binds the current page. Each
 * handler opens the shared connection, calls the helpers that need it open, and closes it again.
 * Current page, page count, page size and the chosen filter are kept in ViewState between
 * postbacks.
 */
using System;
using System.Data;
using System.Web.Security;
using System.Data.OleDb;
using System.Xml;
namespace ValsaLia
{
	public partial class mem_ptlst : System.Web.UI.UserControl
	{
		/// <summary>
		/// Shared by every helper, which all assume the caller has already opened it.
		/// </summary>
		private OleDbConnection conn;

		private OleDbCommand cmd;


		protected System.Web.UI.WebControls.Repeater P1;

		protected System.Web.UI.WebControls.Literal Lblrecordcount;

		protected System.Web.UI.WebControls.Literal Lblcurrentpage;

		protected System.Web.UI.WebControls.Literal LblpageCount;

		protected System.Web.UI.WebControls.TextBox S_name;

		protected System.Web.UI.WebControls.TextBox S_truename;

		protected System.Web.UI.WebControls.LinkButton First;

		protected System.Web.UI.WebControls.LinkButton Last;

		protected System.Web.UI.WebControls.LinkButton Prev;

		protected System.Web.UI.WebControls.LinkButton Next;

		protected System.Web.UI.WebControls.DropDownList D_fnc_type;

		protected System.Web.UI.WebControls.DropDownList Dp_page;

		protected string SiteId;

		protected string Point_Rk;

		protected string Point_Ky;

		protected string Point_Xf;

		protected string Point_Fk;

		protected string Point_Sort;

		private int pagesize;

		private string UserName;

		private string sql;

		private string siteconfig;

		private string act;

		/// <summary>
		/// Write-only; the host must set this before Page_Load runs, because every query filters on
		/// it. A null name is sent as an empty string.
		/// </summary>
		public string _UserName
		{
			set
			{
UserName =value;
			}
		}

		protected void Page_Load(object src, System.EventArgs e)
		{
			Conn conn_db=new Conn();
			conn=conn_db.OleDbConn();
			SiteId=Request.QueryString["s"];
			siteconfig="/e/incs/site_"+SiteId+".xml";
			Point_Sort=Request.QueryString["sort"];
			// Only a sort value of exactly one character turns on the act filter; longer values
			// are ignored and every type is listed.
			if(!(String.IsNullOrEmpty(Point_Sort)))
			{
				if(Point_Sort.Length==1)
				{
					act=" and [act]=?";
				}
			}
			if(!Page.IsPostBack)
			{
				ViewState["CurrentPage"]=0;
				// The page size must be in ViewState before the counting and binding helpers parse
				// it; postbacks reuse the stored value and do not read the config again.
				GetPageSize();
				conn.Open();
				GetRecordCount();
				DataBtn();
				BindPageList();
				conn.Close();
			}
			else
			{
				// A type chosen in the drop-down is stored as FncType and replaces the
				// query-string sort on later postbacks; an empty string clears the filter.
				if(ViewState["FncType"]!=null)
				{
					Point_Sort=(string)ViewState["FncType"];
					act=(Point_Sort!="")?" and [act]=?":null;
				}
				conn.Open();
				DataBtn();
				conn.Close();
			}
		}

		/// <summary>
		/// OleDb matches ? placeholders by position, so the username value must be added before the
		/// act value, in the same order as in the SQL text.
		/// </summary>
		private void AddQueryParameters(OleDbCommand command)
		{
			command.Parameters.AddWithValue("@username",UserName ?? "");
			if(!String.IsNullOrEmpty(act))
			{
				command.Parameters.AddWithValue("@act",Point_Sort);
			}
		}

		private void BindPageList()
		{
			int startRecord;
			DataSet ds;
			DataTable dt;
			OleDbDataAdapter adapter;
			// Depends on GetPageSize having stored PageSzie on first load.
			pagesize=int.Parse(ViewState["PageSzie"].ToString());
			startRecord=(int)ViewState["CurrentPage"]*pagesize;
			sql="select * from pa_fnc_list where thetype=2 and username=?"+act+" order by id desc";
			ds=new DataSet();
			adapter=new OleDbDataAdapter(sql,conn);
			AddQueryParameters(adapter.SelectCommand);
			// Fill skips startRecord rows and keeps the next pagesize. For example, page index 2
			// with a page size of 20 skips 40 rows and shows rows 41 to 60.
			adapter.Fill(ds,startRecord,pagesize,"orders");
			dt=ds.Tables["orders"];
			P1.DataSource=dt.DefaultView;
			P1.DataBind();
			int currentpage=(int)ViewState["CurrentPage"];
			int pagecount=(int)ViewState["PageCount"];
			First.Enabled=true;
			Prev.Enabled=true;
			Next.Enabled=true;
			Last.Enabled=true;
			// When there are no rows, pagecount is 0 and currentpage is 0, so all four links are
			// disabled.
			if(currentpage>=pagecount-1)
			{
				Next.Enabled=false;
				Last.Enabled=false;
			}
			if(currentpage<=0)
			{
				First.Enabled=false;
				Prev.Enabled=false;
			}
			Lblcurrentpage.Text=(currentpage+1).ToString();
			Dp_page.Items.Clear();
			int maxpages=100;
			int halfpages=50;
			int startpage;
			int endpage;
			// From page index 100 onward, the list shows a window of 50 pages on each side, headed
			// by page 1 and a "..." item that jumps to the page just before the window. For
			// example, index 120 with 300 pages lists 71 to 170, then "...", then 300.
			if(currentpage>=maxpages)
			{
				startpage=currentpage-halfpages;
				endpage=currentpage+halfpages;
				Dp_page.Items.Add(new System.Web.UI.WebControls.ListItem("1","0"));
				Dp_page.Items.Add(new System.Web.UI.WebControls.ListItem("...",(startpage-1).ToString()));
			}
			else
			{
				startpage=0;
				endpage=maxpages;
			}
			// Trims the window so it never offers a page beyond the last one.
			if(endpage>=pagecount)
			{
				endpage=pagecount;
			}
			for(int i=startpage;i<endpage;i++)
			{
				Dp_page.Items.Add(new System.Web.UI.WebControls.ListItem((i+1).ToString(),i.ToString()));
			}
			if(pagecount>maxpages && endpage<pagecount-1)
			{
				Dp_page.Items.Add(new System.Web.UI.WebControls.ListItem("...",endpage.ToString()));
			}
			if(endpage<pagecount)
			{
				Dp_page.Items.Add(new System.Web.UI.WebControls.ListItem(pagecount.ToString(),(pagecount-1).ToString()));
			}
			// Selects the item whose value is the current zero-based index.
			Dp_page.SelectedIndex=Dp_page.Items.IndexOf(Dp_page.Items.FindByValue(currentpage.ToString()));
		}

		private void GetRecordCount()
		{
			int RecordCount;
			int pagecount;
			OleDbDataReader objReader;
			pagesize=int.Parse(ViewState["PageSzie"].ToString());
			sql="select count(id) as co from pa_fnc_list where thetype=2 and username=?"+act;
			cmd=new OleDbCommand(sql,conn);
			AddQueryParameters(cmd);
			objReader=cmd.ExecuteReader();
			if(objReader.Read())
			{
				RecordCount=int.Parse(objReader["co"].ToString());
			}
			else
			{
				RecordCount=0;
			}
			objReader.Close();
			// Rounds up, so a partial last page counts as a page. For example, 45 rows with a page
			// size of 20 gives 45/20 = 2, plus 1, so 3 pages.
			if(RecordCount%pagesize!=0)
			{
				pagecount=RecordCount/pagesize+1;
			}
			else
			{
				pagecount=RecordCount/pagesize;
			}
			ViewState["PageCount"]=pagecount;
			ViewState["RecordCount"]=RecordCount;
			Lblrecordcount.Text=RecordCount.ToString();
			// ViewState keeps the real count of 0, but the label shows at least 1 page.
			if(pagecount==0)
			{
				pagecount=1;
			}
			LblpageCount.Text=pagecount.ToString();
		}

		/// <summary>
		/// Loads the member's four point totals from the first matching row; if there is no row
		/// they are left as they were.
		/// </summary>
		private void DataBtn()
		{
			OleDbDataReader objReader;
			sql="select top 1 point_rk,point_ky,point_xf,point_fk from pa_member where username=?";
			cmd=new OleDbCommand(sql,conn);
			cmd.Parameters.AddWithValue("@username",UserName ?? "");
			objReader=cmd.ExecuteReader();
			if(objReader.Read())
			{
				Point_Rk=objReader["point_rk"].ToString();
				Point_Ky=objReader["point_ky"].ToString();
				Point_Xf=objReader["point_xf"].ToString();
				Point_Fk=objReader["point_fk"].ToString();
			}
			objReader.Close();
		}

		protected void Page_change(Object src,System.Web.UI.WebControls.CommandEventArgs e)
		{
			int PageIndex=0;
			int count;
			string arg;
			PageIndex=(int)ViewState["CurrentPage"];
			count=(int)ViewState["PageCount"];
			arg=e.CommandName;
			// The index is not clamped here; it stays in range because BindPageList disables the
			// links at either end.
			switch(arg)
			{
				case "First":
					PageIndex=0;
					break;
				case "Prev":
					PageIndex=PageIndex-1;
					break;
				case "Next":
					PageIndex=PageIndex+1;
					break;
				case "Last":
					PageIndex=count-1;
					break;
				default:
					break;
			}
			ViewState["CurrentPage"]=PageIndex;
			conn.Open();
			BindPageList();
			conn.Close();
		}

		/// <summary>
		/// The selected item's value is a zero-based page index, including the values carried by
		/// the "..." items.
		/// </summary>
		protected void Page_select(object src,System.EventArgs e)
		{
			int PageIndex;
			PageIndex=int.Parse(Dp_page.SelectedItem.Value);
			ViewState["CurrentPage"]=PageIndex;
			conn.Open();
			BindPageList();
			conn.Close();
		}

		protected void Fnc_type_change(object sender,System.EventArgs e)
		{
			string type;
			type=D_fnc_type.Text;
			if(type!="")
			{
				ViewState["CurrentPage"]=0;
				ViewState["Calculatesql"]="select count(*) as co from pa_fnc_list where thetype=2 and act='"+type+"' and username='"+UserName+"'";
				ViewState["sql"]="select  * from pa_fnc_list where thetype=2 and act='"+type+"' and username='"+UserName+"' order by thedate desc,id desc";
			}
			else
			{
				ViewState["CurrentPage"]=0;
				ViewState["Calculatesql"]="select  count(id) as co from pa_fnc_list where thetype=2 and username='"+UserName+"'";
				ViewState["sql"]="select * from pa_fnc_list where thetype=2 and username='"+UserName+"' order by id desc";
			}
			Point_Sort=type;
			// Setting act and FncType here makes GetRecordCount, BindPageList and later postbacks
			// use the new filter, and the page goes back to the first one.
			act=(type!="")?" and [act]=?":null;
			ViewState["FncType"]=type;
			conn.Open();
			GetRecordCount();
			BindPageList();
			conn.Close();
		}

		protected string Get_Type(string fnc_type)
		{
			string type;
			switch(fnc_type)
			{
				// Maps the one-letter act code to the HTML shown in the list; unknown codes give
				// the text "null".
				case "c":
					type="<span style='color:#ff0000'>充值</span>";
					break;
				case "k":
					type="扣除</span>";
					break;
				case "f":
					type="<span style='color:#3399ff'>返积分</span>";
					break;
				default:
					type="null";
					break;
			}
			return type;
		}

		protected string Get_Symbol(string fnc_type)
		{
			string symbol;
			switch(fnc_type)
			{
				// Only "k" is shown with a minus sign; every other code, unknown ones included,
				// gets a plus.
				case "k":
					symbol="-";
					break;
				default:
					symbol="+";
					break;
			}
			return symbol;
		}

		private  void GetPageSize()
		{
			XmlDocument xmldoc;
			XmlNode node;
			xmldoc=new XmlDocument();
			// With no resolver, the parser does not fetch any external entities or DTDs named in
			// the file.
			xmldoc.XmlResolver=null;
			string configdir=System.IO.Path.GetFullPath(Server.MapPath("/e/incs/")).TrimEnd(System.IO.Path.DirectorySeparatorChar,System.IO.Path.AltDirectorySeparatorChar)+System.IO.Path.DirectorySeparatorChar;
			string configpath=System.IO.Path.GetFullPath(Server.MapPath(siteconfig));
			// Rejects any site id whose resolved path falls outside the /e/incs/ folder, for
			// example one that contains "..".
			if(!configpath.StartsWith(configdir,StringComparison.OrdinalIgnoreCase))
			{
				throw new System.Web.HttpException(400,"Invalid site id.");
			}
			xmldoc.Load(configpath);
			node=xmldoc.SelectSingleNode("ValsaLiaConfig/Member/PageSize");
			// The cast and the InnerText read assume the config has a
			// ValsaLiaConfig/Member/PageSize element.
			XmlElement element=(XmlElement)node;
			ViewState["PageSzie"]=element.InnerText;
		}

		protected string Get_Url(string Type)
		{
			string Url;
			// Keeps the current site id and appends the given type to the index page's query
			// string.
			Url="index.aspx?s="+SiteId+"&type="+Type;
			return Url;
		}
	}
}
