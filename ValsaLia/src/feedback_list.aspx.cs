/*
 * An admin list of feedback records from pa_feedback, with paging, filtering and sorting, plus
 * per-row and batch delete and show/hide toggles. Page_Load builds a WHERE fragment from the
 * login, the SiteId cookie and the query string. On the first request it stores the list SQL, the
 * count SQL and page 0 in ViewState, then calls countPages and IndexPages. Postback handlers
 * change that ViewState or the database and call IndexPages again. Each handler opens the shared
 * myConnection around these calls, and countPages must run before IndexPages because it stores the
 * PageCount that IndexPages reads.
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


namespace ValsaLia
{ 
	public class feedback_list: System.Web.UI.Page
	{
		protected System.Web.UI.WebControls.Repeater dtl1;
		protected System.Web.UI.WebControls.Label Lblrecordcount; 
		protected System.Web.UI.WebControls.Label Lblcurrentpage;
		protected System.Web.UI.WebControls.Label LblpageCount; 
		protected System.Web.UI.WebControls.Button LblPrev;
		protected System.Web.UI.WebControls.Button LblNext;
		protected System.Web.UI.WebControls.TextBox Tb_pagesize;
		protected System.Web.UI.WebControls.DropDownList DLpage;
		private OleDbConnection myConnection;
		/// <summary>
		/// Name returned by Master_Valicate; the value "admin" lifts the restriction to the
		/// cookie's site.
		/// </summary>
		protected string TheMaster;
		/// <summary>
		/// HTML option tags for every site, built by LoadSiteList for the page markup.
		/// </summary>
		protected string Site_List;
		private int SiteId;
		private int pagesize;
		/// <summary>
		/// Clauses that each start with " and ", so they can follow "where id&gt;0" in any
		/// combination.
		/// </summary>
		private string searchsql;//搜索SQL
		private string order;
		private string _username;
		
		protected void Page_Load(object src,EventArgs e)
		{  
			Master_Valicate myvalidate = new Master_Valicate();
			searchsql = "";
			myvalidate.Master_Check();
			TheMaster = myvalidate._UserName;
			SiteId=int.Parse(Request.Cookies["SiteId"].Value);
			if(isFullNum(Request.QueryString["pagesize"]))  pagesize=int.Parse(Request.QueryString["pagesize"]);
			else pagesize=20;
			Tb_pagesize.Text=pagesize.ToString();
			if(TheMaster!="admin")
			{
				// Users other than admin only ever see their own site's rows.
				searchsql=" and site_id="+SiteId+" ";
			}
			else
			{
				// For admin, a missing siteid or siteid 0 leaves out the site filter, so every
				// site is listed.
				if(isFullNum(Request.QueryString["siteid"]) && Request.QueryString["siteid"]!="0")
				{
					searchsql=" and site_id="+int.Parse(Request.QueryString["siteid"])+" ";
				}
			}
			_username=Request.QueryString["username"];
			if(!string.IsNullOrEmpty(_username))
			{
				// killSql doubles single quotes so the name stays inside the quoted literal.
				searchsql=searchsql+" and username='"+killSql(_username)+"' ";
			}
			// Any other or missing type value adds no reply_state filter.
			switch(Request.QueryString["type"])
			{
				case "noreply":
					searchsql=searchsql+" and reply_state=0 ";
					break;
				case "replyed":
					searchsql=searchsql+" and reply_state=1 ";
					break;
				case "over":
					searchsql=searchsql+" and reply_state=2 ";
					break;
			}
			order="id desc";
			// The order value is accepted only if, once spaces and commas are removed, it is just
			// letters, digits and underscores; for example "id desc,username" becomes
			// "iddescusername" and passes.
			if(Request.QueryString["order"]!=null && Request.QueryString["order"]!="" && CkeckSqlStr(Request.QueryString["order"].Replace(" ","").Replace(",","")))
			{
				order=Request.QueryString["order"];
			}
			Conn myconn = new Conn();
			myConnection = myconn.OleDbConn();
			if(!IsPostBack)
			{
				// Later postbacks reuse this stored SQL rather than rebuilding it.
				ViewState["sql"]="select * from pa_feedback where id>0 "+searchsql+" order by "+order;
				ViewState["Calculatesql"] = "select count(id) as co from pa_feedback where id>0 "+searchsql;
				ViewState["CurrentPage"]=0;
				myConnection.Open();
				countPages();
				IndexPages();
				myConnection.Close();
			}
			else if(Request.Form["act"]=="delete")
			{
				DeleteMuch();
			}
		}

		/// <summary>
		/// Counts matching rows and rounds up to whole pages, e.g. 45 rows at pagesize 20 gives 2
		/// with remainder 5, so 3 pages; needs an open connection.
		/// </summary>
		private void countPages()
		{
			string sql=(string) ViewState["Calculatesql"];
			OleDbCommand myCommand1 = new OleDbCommand(sql,myConnection);
			OleDbDataReader myReader2=myCommand1.ExecuteReader();
			int totalrecord;
			int totalPage;
			if(myReader2.Read()){
				totalrecord=(int)myReader2["co"];
			}
			else{
				totalrecord=0;
			}
			myReader2.Close(); 
			Lblrecordcount.Text=totalrecord.ToString();					//Display total records

			//Calculate Total Pages
			if (totalrecord % pagesize == 0)
			{
				totalPage = totalrecord / pagesize;
			}
			else
			{
				totalPage = totalrecord / pagesize + 1;
			}
			// PageCount is stored as 0 when there are no rows, while the label below shows 1.
			ViewState["PageCount"] = totalPage;
		
			if(totalPage==0)
			{totalPage=1;}
			LblpageCount.Text=totalPage.ToString();
		}
		/// <summary>
		/// Renders the page at ViewState CurrentPage; it needs an open connection and the ViewState
		/// set by Page_Load and countPages.
		/// </summary>
		private void IndexPages()
		{
			LoadSiteList();
			Lblcurrentpage.Text =((int)ViewState["CurrentPage"]+1).ToString();
			string sql=(string)ViewState["sql"];
			int PageIndex = (int)ViewState["CurrentPage"];
			int TotalPage = (int)ViewState["PageCount"];
			LblPrev.Enabled = true;
			LblNext.Enabled = true;

			//Calculate Current Page
			if(PageIndex <= 0)
			{
				LblPrev.Enabled = false;
			}
				
			// With PageCount 0, index 0 is at least -1, so Next is disabled too.
			if(PageIndex >= (TotalPage-1))
			{
				LblNext.Enabled = false;
			}	

			DLpage.Items.Clear();
			// Below index 200 the dropdown lists the first 200 pages; from index 200 on it lists
			// 100 pages either side. For example, index 250 of 400 pages gives "1", "..." (value
			// 149), pages 151 to 350, "..." (value 350) and "400".
			int numm=200;
			int _shou=100;
			int shou;
			int mo;
			if(PageIndex>=numm)
			{
				shou=PageIndex-_shou;
				mo=PageIndex+_shou;
				DLpage.Items.Add(new ListItem("1","0"));
				DLpage.Items.Add(new ListItem("...",(shou-1).ToString()));
			}
			else
			{
				shou=0;
				mo=numm;
			}
			if(mo>=TotalPage)
			{
				mo=TotalPage;
			}
			for (int i=shou;i<mo;i++)
			{
				DLpage.Items.Add(new ListItem((i+1).ToString(),i.ToString()));
			}
			if(TotalPage>numm && mo<TotalPage-1)
			{
				DLpage.Items.Add(new ListItem("...",mo.ToString()));
			}
			if(mo<TotalPage)
			{
				DLpage.Items.Add(new ListItem(TotalPage.ToString(),(TotalPage-1).ToString()));
			}
			DLpage.SelectedIndex=DLpage.Items.IndexOf(DLpage.Items.FindByValue(PageIndex.ToString()));

			DataSet data = new DataSet();
			OleDbDataAdapter sqlda = new OleDbDataAdapter(sql,myConnection);
			// Fill skips PageIndex*pagesize rows and keeps pagesize rows, e.g. index 2 at size 20
			// reads rows 40 to 59.
			sqlda.Fill(data,PageIndex*pagesize,pagesize,"default");
			// Reloads just those ids so the rows shown come from a query sorted by order.
			data=GetDataSetPart(data,"pa_feedback",order);
			dtl1.DataSource=(data.Tables["default"]).DefaultView;
			dtl1.DataBind();
		}


		/// <summary>
		/// Gathers the ids of the rows in the "default" table and replaces those rows with a fresh
		/// query for the same ids in orderby order.
		/// </summary>
		private DataSet GetDataSetPart(DataSet ds,string table,string orderby)
		{
			int count=ds.Tables["default"].Rows.Count;
			// The list starts at 0 so the in clause is never empty when the page has no rows.
			string id="0";
			if(count>0)
			{
				for(int i=0;i<count;i++)
				{
					DataRow row=ds.Tables["default"].Rows[i];
					id=id+","+row["id"];
				}
			}
			// Clear empties the rows but keeps the "default" table, so the Fill below refills it.
			ds.Clear();
			string sql="select * from "+table+" where id in("+id+") order by "+orderby;
			OleDbDataAdapter sqlda=new OleDbDataAdapter(sql,myConnection);
			sqlda.Fill(ds,"default");
			return ds;
		}

		//Read Buttons
		protected void Bt_Click(Object sender, CommandEventArgs e)
		{
			string Direction = e.CommandName;
			switch (Direction)
			{
				case "Next":
					if ((int)ViewState["CurrentPage"] < ((int)ViewState["PageCount"] - 1))
					{
						ViewState["CurrentPage"] = (int)ViewState["CurrentPage"] + 1;
					}
					break;
				case "Prev":
					if ((int)ViewState["CurrentPage"] > 0)
					{
						ViewState["CurrentPage"] = (int)ViewState["CurrentPage"] - 1;
					}
					break;	
			}
			myConnection.Open();
			IndexPages();
			myConnection.Close();
		}
		//Go to specified page
		protected void Page_Changed(Object sender,EventArgs e)
		{
			myConnection.Open();
			int  pageIndex = int.Parse(DLpage.SelectedItem.Value);
			ViewState["CurrentPage"]=pageIndex;
			IndexPages();
			myConnection.Close();
		}
		//绑定操作按钮：删除、显示、隐藏
		protected void Data_Bound(Object src,RepeaterItemEventArgs e)
		{
			if (e.Item.ItemType==ListItemType.Item || e.Item.ItemType==ListItemType.AlternatingItem)
			{
				LinkButton Delete=(LinkButton)e.Item.FindControl("Delete");
				LinkButton show=(LinkButton)e.Item.FindControl("Show");
				LinkButton hidden=(LinkButton)e.Item.FindControl("Hidden");
				Label _show=(Label)e.Item.FindControl("Lb_show");
				Label _username=(Label)e.Item.FindControl("Lb_username");
				Delete.Attributes.Add("onclick","return confirm('确定删除吗？');");
				if(_username.Text=="")
				{
					if(_show.Text=="1")
					{
						hidden.Visible=true;
					}
					else
					{
						show.Visible=true;
					}
				}
			}
		}

		/// <summary>
		/// Maps reply_state "1" and "2" to labels; every other value, null included, gives the red
		/// HTML span.
		/// </summary>
		protected string Get_state(string Str)
		{
			string _change;
			switch (Str)
			{
					case "1":
						_change="已回复";
						break;
					case "2":
						_change="已结束";
						break;
					default:
						_change="<span style='color:#ff0000'>未回复</span>";
						break;
			}
			return _change;
		}

		/// <summary>
		/// Doubles single quotes; null or empty input returns "".
		/// </summary>
		private string killSql(string sqlStr)  
		{
			string outstr="";
			if(sqlStr!=null && sqlStr!="")
			{
				sqlStr = sqlStr.Replace("'", "''");
				sqlStr=sqlStr.Replace("\"","\""); 
			}
			else
			{
				sqlStr="";
			}
			outstr=sqlStr;
			return outstr; 
		} 

		/// <summary>
		/// True only for a non-empty string made solely of letters, digits and underscores, in any
		/// letter case.
		/// </summary>
		private bool CkeckSqlStr(string sqlStr)
		{
			bool result=true;
			if(sqlStr!=null && sqlStr!="")
			{
				string str="0123456789abcdefghijklmnopqrstuvwxyz_";
				string _str=sqlStr.ToLower();
				for(int i=0;i<_str.Length;i++)
				{
					if(str.IndexOf(_str[i])==-1)
					{
						result=false;
						break;
					}
				}
			}
			else
			{
				result=false;
			}  
			return result; 
		}

		/// <summary>
		/// True only for a non-empty string of ASCII digits, so "0" passes and "-1" or "1.5" fail.
		/// </summary>
		private bool isFullNum(string str)//检查是否是正整数
		{
			bool tryagain=true;
			if( str!= null && str!="")
			{
				string c="0123456789";
				string _c=str.ToLower();
				for(int i=0;i<_c.Length;i++)
				{
					if(c.IndexOf(_c[i])==-1)
					{
						tryagain=false;
						break;
					}
				}
			}
			else
			{
				tryagain=false;
			}
			return tryagain;
		}
		//批量删除
		private void DeleteMuch()
		{
			// A comma-separated list of ids; entries that are not all digits are skipped.
			string ids=Request.Form["ids"];
			if(ids!="")
			{
				string[] delids=ids.Split(',');
				myConnection.Open();
				int i=0;
				while(i<delids.Length)
				{
					if(isFullNum(delids[i]))
					{
						string sql="delete from pa_feedback where id="+delids[i]+(TheMaster!="admin"?" and site_id="+SiteId:"");
						OleDbCommand myCommand2 = new OleDbCommand(sql,myConnection);
						// Replies are deleted only when the feedback row itself was deleted, so
						// for users other than admin ids from other sites leave their replies
						// alone.
						if(myCommand2.ExecuteNonQuery()>0)
						{
							sql="delete from pa_reply where detail_id="+delids[i]+" and thetable='pa_feedback'";
							myCommand2 = new OleDbCommand(sql,myConnection);
							myCommand2.ExecuteNonQuery();
						}
					}
					i++;
				}
				myConnection.Close(); 
				Log mylog=new Log();
				mylog.Save(int.Parse(Request.Cookies["SiteId"].Value),1,"delete",1,TheMaster,"批量删除会员留言");
				myConnection.Open(); 
				// Recounts because deleting changes the number of rows and pages.
				countPages();
				IndexPages();
				myConnection.Close();
			}
		}
	
		//删除记录
		protected void Data_Delete(Object sender, CommandEventArgs e) 
		{
			// The row id arrives in the command name.
			int id=int.Parse(e.CommandName);
			myConnection.Open();
			string sql="delete from pa_feedback where id="+id;
			OleDbCommand myCommand;
			myCommand = new OleDbCommand(sql,myConnection);
			myCommand.ExecuteNonQuery();		
			sql="delete from pa_reply where detail_id="+id+" and thetable='feedback'";
			myCommand = new OleDbCommand(sql,myConnection);
			myCommand.ExecuteNonQuery();
			myConnection.Close(); 
			Log mylog=new Log();
			mylog.Save(int.Parse(Request.Cookies["SiteId"].Value),1,"delete",1,TheMaster,"删除会员留言");
			myConnection.Open(); 
			countPages();
			IndexPages();
			myConnection.Close();
		}
		//显示
		protected void Data_Show(Object sender, CommandEventArgs e) 
		{
			int ID=int.Parse(e.CommandName);
			string sql="update pa_feedback set show=1 where id="+ID;
			myConnection.Open(); 
			OleDbCommand myCommand = new OleDbCommand(sql,myConnection);
			myCommand.ExecuteNonQuery();
			myConnection.Close(); 
			myConnection.Open();
			IndexPages();
			myConnection.Close();
		}

		//隐藏
		protected void Data_Hidden(Object sender, CommandEventArgs e) 
		{
			int ID=int.Parse(e.CommandName);
			myConnection.Open();
			string sql="update pa_feedback set show=0 where id="+ID;
			OleDbCommand myCommand = new OleDbCommand(sql,myConnection);
			myCommand.ExecuteNonQuery();
			myConnection.Close(); 
			myConnection.Open();
			IndexPages();
			myConnection.Close();
		}

		//站点列表
		private void LoadSiteList()
		{
			string sql="select id,sitename from pa_site order by xuhao,id";
			OleDbCommand myCommand = new OleDbCommand(sql,myConnection);
			OleDbDataReader myReader1=myCommand.ExecuteReader();
			while (myReader1.Read())
			{
				Site_List+="<option value='"+myReader1["id"].ToString()+"'>"+myReader1["sitename"].ToString()+"</option>\r\n";
			}
			myReader1.Close();
		}
	}
}
