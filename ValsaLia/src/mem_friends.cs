/*
 * Shows a signed-in member's friend list as a paged repeater, filtered by an optional category
 * from the "sort" query value, and lets them add, recategorise or delete friends in the pa_friends
 * table. The host must set UserName, and on the first load MemberTypeId, because UserName scopes
 * every query. The first load reads the page size from a per-site XML file, counts the rows, binds
 * the current page and fills the category lists. Page numbers, page count and page size are kept
 * in ViewState for later postbacks. The add, update and delete handlers end by telling the browser
 * to reload the page, which then does a fresh first load.
 */
namespace ValsaLia
{
	using System;
	using System.Data;
	using System.Web;
	using System.Web.UI.WebControls;
	using System.Data.OleDb;
	using System.Xml;
	using System.Web.UI.HtmlControls;

	public class mem_friends : System.Web.UI.UserControl
	{
		/// <summary>
		/// One connection shared by all handlers; each handler opens it before its queries and
		/// closes it afterwards.
		/// </summary>
		private OleDbConnection myConnection;
		private OleDbCommand myCommand;

		protected System.Web.UI.WebControls.Repeater P1;
		protected System.Web.UI.WebControls.DropDownList Dp_page;
		protected System.Web.UI.WebControls.DropDownList Dl_AddType;
		protected  System.Web.UI.WebControls.DropDownList Dl_AddSort;
		protected System.Web.UI.WebControls.DropDownList Dl_Sort;
		protected System.Web.UI.WebControls.TextBox AddName;
		protected System.Web.UI.WebControls.Literal Lblrecordcount;
		protected System.Web.UI.WebControls.Literal Lblcurrentpage;
		protected System.Web.UI.WebControls.Literal LblpageCount;
		protected System.Web.UI.WebControls.Label Lberror;
		protected System.Web.UI.WebControls.Panel Page_panel;
		protected System.Web.UI.WebControls.LinkButton First;
		protected System.Web.UI.WebControls.LinkButton Prev;
		protected System.Web.UI.WebControls.LinkButton Next;
		protected System.Web.UI.WebControls.LinkButton Last;

		private string UserName,MemberTypeSet;
		private string  Friend_UserName,Friend_TrueName;
		private string sql;
		private	string sort,condition;
		private string XmlPath;
		protected string SiteId;
		private int MemberTypeId;
		private int PageSzie;
		private int RecordCount;
		private int PageCount;
		/// <summary>
		/// Caches the category rows for one request, so binding many repeater rows runs the
		/// category query once.
		/// </summary>
		private	DataSet dscount;
		/// <summary>
		/// Write-only; must be set before Page_Load, since every query filters on owner equal to
		/// this value.
		/// </summary>
		public string _UserName
		{
			set
			{
				UserName = value;
			}
		}
		public int _MemberTypeId
		{
			set
			{
				MemberTypeId = value;
			}
		}
		// page load function
		protected void Page_Load(object sender, System.EventArgs e)
		{
			// The site id from "s" picks both the config file and the base of the links built
			// below.
			SiteId = Request.QueryString["s"];
			XmlPath = "/e/incs/site_" + SiteId + ".xml";
			myConnection = new Conn().OleDbConn();
			// Only an integer "sort" value is accepted, and it is then spliced into SQL unquoted;
			// any other value leaves sort null, so no filter is added.
			if(IsNumber(Request.QueryString["sort"]))
			{
				sort = Request.QueryString["sort"];
			}
			// A sort of "0" means all friends, so no category filter is added to the count and
			// list queries.
			if(!string.IsNullOrEmpty(sort) && sort!="0")
			{
				condition = " and friend_sort="+sort;
			}
			// Postbacks skip loading, so the paging handlers rely on the values already in
			// ViewState. GetSortList must come last because it closes the connection itself.
			if(!IsPostBack)
			{
				ViewState["CurrentPage"]=0;
				myConnection.Open();
				Get_MemTypeSet(MemberTypeId);
				XmlPageValue();
				pagecount();
				GetInfo();
				GetSortList();
				myConnection.Close();
			}
			Lberror.Text="";
		}

		/// <summary>
		/// Binds one page of rows and sets the pager buttons from CurrentPage and PageCount, which
		/// must already be in ViewState.
		/// </summary>
		private void GetInfo()
		{
			PageSzie = int.Parse(ViewState["PageSzie"].ToString());
			int c = (int)ViewState["CurrentPage"] * PageSzie;
			//recordset
			sql = "select * from pa_friends where owner='"+FormatSql(UserName)+"'"+condition+" order by id desc";
			DataSet ds = new DataSet();
			OleDbDataAdapter da = new OleDbDataAdapter(sql,myConnection);
			// Fill skips c rows and keeps PageSzie rows: page index 2 with size 10 gives c = 20,
			// so rows 21 to 30 of the newest-first list.
			da.Fill(ds,c,PageSzie,"table1");
			P1.DataSource = ds.Tables["table1"].DefaultView;
			P1.DataBind();
			int i = (int)ViewState["CurrentPage"];
			int n = (int)ViewState["PageCount"];
			//button control
			First.Enabled=true;
			Prev.Enabled=true;
			Next.Enabled=true;
			Last.Enabled=true;
			// With no records PageCount is 0, so i = 0 satisfies both tests and all four buttons
			// are disabled.
			if(i >= n-1)
			{
				Next.Enabled=false;
				Last.Enabled=false;
			}
			if(i<=0)
			{
				First.Enabled=false;
				Prev.Enabled=false;
			}
			Lblcurrentpage.Text=(i+1).ToString();
		}

		/// <summary>
		/// Counts this owner's friends under the current filter and works out the number of pages
		/// by rounding up: 23 rows at 10 per page gives 23 % 10 = 3, so 23 / 10 + 1 = 3 pages,
		/// while 20 rows gives exactly 2.
		/// </summary>
		private void pagecount()
		{
			PageSzie = int.Parse(ViewState["PageSzie"].ToString());
			sql = "select count(id) as co from pa_friends where owner='" + FormatSql(UserName) + "'"+condition;
			myCommand = new OleDbCommand(sql,myConnection);
			OleDbDataReader dr = myCommand.ExecuteReader();
			if(dr.Read())
			{
				RecordCount=int.Parse(dr["co"].ToString());
			}
			else
			{
				RecordCount = 0;
			}
			if(RecordCount%PageSzie==0)
			{
				PageCount=RecordCount/PageSzie;
			}
			else
			{
				PageCount=RecordCount/PageSzie+1;
			}
			Dp_page.Items.Clear();
			for(int h=1;h<=PageCount;h++)
			{
				Dp_page.Items.Add(h.ToString());
			}
			ViewState["PageCount"]=PageCount;
			ViewState["RecordCount"]=RecordCount;
			Lblrecordcount.Text=RecordCount.ToString();
			LblpageCount.Text=PageCount.ToString();
			dr.Close();
		}

		/// <summary>
		/// Fills the add-form category list and the filter list from one query. It closes the
		/// shared connection, so callers must not query after it.
		/// </summary>
		private void GetSortList()
		{
			DataSet ds=new DataSet();
			sql = "select * from pa_friends_sort where owner='" + FormatSql(UserName) + "' order by xuhao";
			OleDbDataAdapter da=new OleDbDataAdapter(sql,myConnection);
			da.Fill(ds,"tb");
			myConnection.Close();
			if(ds.Tables["tb"].Rows.Count>0)
			{
				Dl_AddSort.DataSource=ds.Tables["tb"].DefaultView;
				Dl_AddSort.DataBind();
				Dl_AddSort.Items.Insert(0,new ListItem("默认分类","0"));
				Dl_Sort.DataSource=ds.Tables["tb"].DefaultView;
				Dl_Sort.DataBind();
			}
			// The "0" entry stands for all friends, and it is selected when sort is null or "0".
			Dl_Sort.Items.Insert(0,new ListItem("----所有好友----","0"));
			Dl_Sort.SelectedIndex=Dl_Sort.Items.IndexOf(Dl_Sort.Items.FindByValue(sort));
		}

		/// <summary>
		/// Fills a row's category list from the cached rows, with a "0" default entry at the top so
		/// a friend with no category still matches an item.
		/// </summary>
		private void BindSortList(DropDownList dl)
		{
			DataSet ds = new DataSet();
			if(dscount==null)
			{
				sql = "select * from pa_friends_sort where owner='" + FormatSql(UserName) + "' order by xuhao";
				OleDbDataAdapter da = new OleDbDataAdapter(sql,myConnection);
				da.Fill(ds,"tb");
				dscount = ds;
			}
			else
			{
				ds = dscount;
			}
			if(ds.Tables["tb"].Rows.Count>0)
			{
				dl.DataSource = ds.Tables["tb"].DefaultView;
				dl.DataBind();
			}
			dl.Items.Insert(0,new ListItem("默认分类","0"));
		}

		/// <summary>
		/// The add flow: check the input, look up the member and reject duplicates in
		/// Check_AddName, then insert using the name fields that the lookup set.
		/// </summary>
		protected void Data_Add(object src, System.EventArgs e) 
		{
			string argValue = FormatSql(AddName.Text.Trim());
			string argTypes = Dl_AddType.SelectedItem.Value;
			int MemberSortId = int.Parse(Dl_AddSort.SelectedItem.Value);
			DateTime theDate = System.DateTime.Now;
			// Any choice other than "username" becomes "truename", so only these two column names
			// reach the lookup query.
			if(argTypes=="username")
			{
				if(argValue=="")
				{
					Lberror.Text = "请输入要添加的好友用户名";
					return;
				}
			}
			else
			{
				argTypes = "truename";
				if(argValue=="")
				{
					Lberror.Text = "请输入要添加的好友真实姓名";
					return;
				}
			}
			myConnection.Open();
			bool match = Check_AddName(argTypes,argValue);
			if(match==false)
			{
				myConnection.Close();
				return;
			}
			// Compares with the looked-up username, so adding oneself is refused whichever way the
			// member was found.
			if(UserName != Friend_UserName)
			{
				sql = "insert into pa_friends(owner,friend_username,friend_beizhu,friend_sort,thedate) values('"+FormatSql(UserName)+"','"+FormatSql(Friend_UserName)+"','"+FormatSql(Friend_TrueName)+"',"+MemberSortId+",'"+theDate+"')";
				myCommand = new OleDbCommand(sql,myConnection);
				myCommand.ExecuteNonQuery();
				myConnection.Close();
				// The client-side reload followed by Response.End stops this request, and the next
				// GET request rebinds the list.
				Response.Write("<script type='text/javascript'>location.href=location.href</script>");
				Response.End();
			}
			else
			{
				myConnection.Close();
				Lberror.Text="不能添加自己。";
			}
		}
		
		/// <summary>
		/// Returns false after setting an error message if no member matches or the member is
		/// already a friend. On success it fills Friend_UserName and Friend_TrueName for Data_Add.
		/// </summary>
		protected bool Check_AddName(string Type,string Name)
		{
			sql = "select top 1 username,truename from pa_member where " + Type + "='" + FormatSql(Name) + "'";
			myCommand=new OleDbCommand(sql,myConnection);
			OleDbDataReader dr= myCommand.ExecuteReader();
			if(!dr.Read())
			{
				if(Type=="username")
				{
					Lberror.Text="用户名：\"" + HttpUtility.HtmlEncode(Name) + "\"不存在";
				}
				else
				{
					Lberror.Text = "未查到姓名为：\"" + HttpUtility.HtmlEncode(Name) + "\"的用户";
				}
				dr.Close();
				return false;
			}
			Friend_UserName=dr["username"].ToString();
			Friend_TrueName=dr["truename"].ToString();
			dr.Close();
			sql="select top 1 id from pa_friends where friend_username='"+FormatSql(Friend_UserName)+"' and owner='"+FormatSql(UserName)+"'";
			myCommand = new OleDbCommand(sql,myConnection);
			dr = myCommand.ExecuteReader();
			if(dr.Read())
			{
				Lberror.Text = HttpUtility.HtmlEncode("好友：" + Friend_UserName + "<" + Friend_TrueName + ">" + "已经在您的好友列表中");
				dr.Close();
				return false;
			}
			dr.Close();
			return true;
		}

		protected void Data_Update(object sender, System.EventArgs e)
		{
			string ids=Request.Form["ids"];
			myConnection.Open();
			// Wrapping the list in commas makes the match whole-token: with "3,15" the search for
			// ",5," does not match inside ",15,".
			ids = "," + ids + ",";
			for(int i=0; i<P1.Items.Count; i++)
			{
				int ID=Int32.Parse(((Label)P1.Items[i].FindControl("lb_id")).Text);
				if(ids.IndexOf(","+ID+",") >= 0)
				{
					int MemberSortId=int.Parse(((DropDownList)P1.Items[i].FindControl("Dpl_Sort")).SelectedItem.Value);
					string beizhu =((TextBox)(P1.Items[i].FindControl("tb_beizhu"))).Text.Trim();
					sql = "update pa_friends set friend_sort="+MemberSortId+",friend_beizhu='"+FormatSql(beizhu)+"' where owner='"+FormatSql(UserName)+"' and id="+ID;
					myCommand = new OleDbCommand(sql,myConnection);
					myCommand.ExecuteNonQuery();
				}
			}
			myConnection.Close();
			Response.Write("<script>location.href=location.href</script>");
			Response.End();
			myConnection.Open();
			pagecount();
			GetInfo();
			myConnection.Close();
		}

		protected void Data_Delete(object sender, System.EventArgs e)
		{
			string ids=Request.Form["ids"];
			// A null form value becomes an empty list. Empty or non-numeric pieces fail IsNumber
			// and are skipped, and the owner condition limits deletes to this user's rows.
			string[] idsp=(ids ?? "").Split(',');
			myConnection.Open();
			for(int i=0; i<idsp.Length; i++)
			{
				if(IsNumber(idsp[i]))
				{
					sql = "delete from pa_friends where owner='" + FormatSql(UserName) + "' and id=" + idsp[i];
					myCommand = new OleDbCommand(sql,myConnection);
					myCommand.ExecuteNonQuery();
				}
			}
			myConnection.Close();
			Response.Write("<script>location.href=location.href</script>");
			Response.End();
		}

		protected string Get_Url(string Type)
		{
			string u = "index.aspx?s=" + SiteId +"&type=" + Type;
			return u;
		}

		/// <summary>
		/// The friend name is URL-encoded so spaces or ampersands don't break the query string.
		/// </summary>
		protected string Get_FriendUrl(string Type,string Friend)
		{
			string u = "index.aspx?s=" + SiteId +"&type=" + Type + "&friend=" + Server.UrlEncode(Friend);
			return u;
		}

		/// <summary>
		/// Moves the page index by command name, keeps the page dropdown in sync, and rebinds.
		/// Unknown command names leave the index unchanged.
		/// </summary>
		protected void Page_change(Object src, CommandEventArgs e)
		{
			int i = (int)ViewState["CurrentPage"];
			int n = (int)ViewState["PageCount"];
			switch(e.CommandName)
			{
				case "First":
					i = 0;
					break;
				case "Prev":
					i--;
					break;
				case "Next":
					i++;
					break;
				case "Last":
					i = n - 1;
					break;
			}
			Dp_page.SelectedIndex=Dp_page.Items.IndexOf(Dp_page.Items.FindByValue((i+1).ToString()));
			ViewState["CurrentPage"] = i;
			myConnection.Open();
			GetInfo();
			myConnection.Close();
		}

		protected void Page_select(Object src, EventArgs e)
		{
			//转换下拉列表当前的值。
			int i = int.Parse(Dp_page.SelectedItem.Value) - 1;
			// The dropdown holds 1-based numbers, so selecting "3" stores index 2.
			ViewState["CurrentPage"]=i;
			myConnection.Open();
			GetInfo();
			myConnection.Close();
		}

		/// <summary>
		/// Reads the member type's m_set value, or an empty string when no row has this id.
		/// </summary>
		private void Get_MemTypeSet(int TypeId)
		{
			string typeSql = "select m_set from pa_member_type where id=" + TypeId;
			myCommand = new OleDbCommand(typeSql,myConnection);
			OleDbDataReader dr = myCommand.ExecuteReader();
			if(dr.Read())
			{
				MemberTypeSet = dr["m_set"].ToString();
			}
			else
			{
				MemberTypeSet = "";
			}
			dr.Close();
		}

		/// <summary>
		/// Stores the PageSize element's text as a string; GetInfo and pagecount parse it on each
		/// use.
		/// </summary>
		private void XmlPageValue()
		{
			XmlDocument hmt=new XmlDocument();
			// With no resolver, external DTDs or entities referenced by the file are not fetched.
			hmt.XmlResolver = null;
			hmt.Load(Server.MapPath(XmlPath));
			XmlNode TempNode = hmt.SelectSingleNode("ValsaLiaConfig/Member/PageSize");
			XmlElement PageSize = (XmlElement)TempNode;
			ViewState["PageSzie"] = PageSize.InnerText;
		}

		protected void P1_Bound(Object src, RepeaterItemEventArgs e)
		{
			// Header, footer and separator rows have none of these controls, so only data rows are
			// handled.
			if(e.Item.ItemType == ListItemType.Item || e.Item.ItemType == ListItemType.AlternatingItem)
			{
				DropDownList Dpl_Sort=(DropDownList)e.Item.FindControl("Dpl_Sort");
				BindSortList(Dpl_Sort);
				Label lb_sortid=(Label)e.Item.FindControl("lb_sortid");
				Dpl_Sort.SelectedIndex=Dpl_Sort.Items.IndexOf(Dpl_Sort.Items.FindByValue(lb_sortid.Text));
			}
		}

		private bool IsNumber(string TextToValidate)
		{
			int num;
			// Null or empty input is rejected before parsing. TryParse also rejects values outside
			// the int range.
			return !string.IsNullOrEmpty(TextToValidate) && int.TryParse(TextToValidate, out num);
		}

		//函数功能：格式化用户输入的SQL数据
		private string FormatSql(string str_sql)
		{
			// Null or empty input gives "", so callers can concatenate the result straight into
			// SQL.
			if(string.IsNullOrEmpty(str_sql))
			{
				return "";
			}
			// Doubling single quotes keeps the value inside its quoted SQL literal: O'Neil becomes
			// O''Neil.
			str_sql = str_sql.Replace("'", "''");
			str_sql = str_sql.Replace("\"", "\"");
			return str_sql;
		}
	}
}
