/*
 * Lists, adds and deletes keyword-link rows of the pa_keylink table for the site whose id comes
 * from the SiteId cookie, showing them one page at a time in a Repeater. On first load, Page_Load
 * builds the select and count queries and stores them in ViewState with the current page. DataSet1
 * then counts the rows and fills the page dropdown, and RepeaterBind fetches one page. Later
 * postbacks reuse those stored queries: posted delete actions, the Prev/Next buttons, the dropdown
 * and the add form each change state, and all but a duplicate add end by rebinding. Every database
 * step needs cn opened first and closed after.
 */
using System; 
using System.Data;
using System.Data.OleDb;
using System.Configuration;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using ValsaLia;

namespace ValsaLia
{
public class keylink_list : System.Web.UI.Page
{
	protected System.Web.UI.WebControls.Repeater DL_1;
		protected System.Web.UI.WebControls.Label Lblrecordcount; 
		protected System.Web.UI.WebControls.Label Lblcurrentpage; 
		protected System.Web.UI.WebControls.Label LblpageCount; 
		protected System.Web.UI.WebControls.Label LblErr; 
		protected System.Web.UI.WebControls.Button LblPrev; 
		protected System.Web.UI.WebControls.Button LblNext; 
		protected System.Web.UI.WebControls.TextBox Add_Key; 
		protected System.Web.UI.WebControls.TextBox Add_Link; 
		protected System.Web.UI.WebControls.TextBox Tb_pagesize; 
		protected System.Web.UI.WebControls.DropDownList DLpage; 
		/// <summary>
		/// Number of rows bound on the current page, set at the end of RepeaterBind.
		/// </summary>
		protected int ListCounts;  
		private OleDbConnection cn;
		private int siteid; 
		/// <summary>
		/// Rows per page. It takes the digits in Tb_pagesize, or 20 if there are none; on a first
		/// load, an all-digit pagesize query value overrides it.
		/// </summary>
		private int TemPageSize; 
		private string UserName;
		private string LowC;
		private string Domain;
		private string SearchSql; 
		private string Sql2;  
	/// <summary>
	/// Runs on every request before the button and dropdown handlers, so cn is created here for
	/// them. On postback it only handles the posted act value; on first load it builds the queries.
	/// </summary>
	protected void Page_Load(object src, EventArgs e)
	{       
		Master_Valicate ml=new Master_Valicate();
		ml.Master_Check();
		UserName=ml._UserName;  
		LowC=ml._LC;
		Domain=ml._Domain;  
		// Throws if the SiteId cookie is missing or not an integer; the list and count queries are
		// scoped by this id.
		siteid=int.Parse(Request.Cookies["SiteId"].Value);
		if(IsNumberId(Tb_pagesize.Text.Trim()))
		{
			TemPageSize=int.Parse(Tb_pagesize.Text.Trim());  
		}
		else
		{					
			TemPageSize=20;
		} 
		if (ConfigurationManager.AppSettings["DbType"].ToString()=="1")
		{
			 SearchSql="N";
		}
		Conn CN=new Conn();
		cn=CN.OleDbConn();  
	    if (IsPostBack)
		{
		LblErr.Visible=false; 
		cn.Open();
		// act comes from the posted form: delete removes the single id in ids, pdelete removes the
		// comma-separated ids, and any other value does nothing.
		string sAction=Request.Form["act"];
		if (sAction!=null)
		{
			if (sAction=="delete")
				{
				D3();
				}
				else if (sAction=="pdelete")
				{
					D4();
				}
		}
		cn.Close();
	   }
		else
		{   
			if (IsNumberId(Request.QueryString["pagesize"]))
			{ 
				TemPageSize=int.Parse(Request.QueryString["pagesize"]);
				Tb_pagesize.Text=TemPageSize.ToString(); 
			}
			Sql2="";
			// field is joined in as a column name, so it must pass IsBigStr; keyword has its
			// single quotes doubled. Example: field=link and keyword=ab give " and link like
			// '%ab%'".
			if (IsBigStr(Request.QueryString["field"])&&!string.IsNullOrEmpty(Request.QueryString["keyword"])){
				Sql2=Sql2+" and "+Request.QueryString["field"]+" like '%"+SqlEncode(Request.QueryString["keyword"])+"%'";
			}
			// Both queries are kept in ViewState so postbacks page through the same filtered set
			// without re-reading the query string.
			this.ViewState["sql"]="select * from pa_keylink where site_id="+siteid+Sql2+" order by id desc";
			ViewState["Calculatesql"]="select count(id) as co from pa_keylink where site_id="+siteid+Sql2;  
			ViewState["CurrentPage"] = 0; 
			cn.Open();
			 DataSet1();
			RepeaterBind();
			cn.Close();  
		}
	}

	
	/// <summary>
	/// Fetches only the current page: Fill skips CurrentPage*TemPageSize rows and keeps at most
	/// TemPageSize. For example, page index 2 at 20 per page skips 40 rows and binds rows 41 to 60.
	/// Needs PageCount already in ViewState from DataSet1 and cn open.
	/// </summary>
	private void RepeaterBind()
	{	 
			 string mysql;
			 int inttempcurrentpage;
			 int mymax;
			 mysql = (string)this.ViewState["sql"];
			 inttempcurrentpage = (int) ViewState["CurrentPage"]; 
			  if (inttempcurrentpage>0) 
			  {
				  LblPrev.Enabled=true; 
			  }
			  else
			  {
				  LblPrev.Enabled=false; 
			  }
			  // With zero records PageCount is 0, so the comparison is against -1 and Next stays
			  // disabled.
			  if(inttempcurrentpage<(int)ViewState["PageCount"]-1)
		      {
					LblNext.Enabled=true; 
			  }
			  else
			  {
					LblNext.Enabled=false; 
			  }
			  Lblcurrentpage.Text=(inttempcurrentpage+1).ToString();   
			  // Dropdown values are zero-based page indexes, while the labels and item text are
			  // one-based.
			  DLpage.SelectedIndex=DLpage.Items.IndexOf(DLpage.Items.FindByValue(inttempcurrentpage.ToString())); 
			  
			 mymax=(inttempcurrentpage)*TemPageSize; 
			 DataSet dt=new DataSet();
			 OleDbDataAdapter da=new OleDbDataAdapter(mysql,cn); 
			 da.Fill(dt,mymax,TemPageSize,"tb"); 
			 DL_1.DataSource=dt.Tables["tb"].DefaultView;
			 DL_1.DataBind();
			 ListCounts=dt.Tables["tb"].Rows.Count;   
	}
			
	/// <summary>
	/// Runs the stored count query, shows the total, and rounds the page count up: 45 rows at 20
	/// per page give 45/20+1 = 3 pages, while 40 rows give 2.
	/// </summary>
	private void DataSet1()
	{
		int RecordCount=0,tempintcount=0;  
		string mysql;
		mysql=(string)this.ViewState["Calculatesql"];

		OleDbCommand command = new OleDbCommand(mysql, cn);
		OleDbDataReader dr = command.ExecuteReader();  
		if (dr.Read())
		{
			 RecordCount=(int)dr["co"];
		}
		else
		{
			 RecordCount=0; 
		}
		 
		Lblrecordcount.Text=RecordCount.ToString();
		if (RecordCount % TemPageSize ==0 )
		{
			 tempintcount=RecordCount/TemPageSize ; 
		}  
		else
		{ 
			tempintcount=RecordCount/TemPageSize +1 ;
		}
		 
		// With no rows the page count stays 0 and the dropdown stays empty, but the label still
		// shows 1.
		if (RecordCount==0)  
		{
			 ViewState["PageCount"]=tempintcount; 
			 LblpageCount.Text="1"; 
		}
		else
		{
			 ViewState["PageCount"]=tempintcount;
			 LblpageCount.Text=tempintcount.ToString();  
		}		   
		
		DLpage.Items.Clear();
		int i=0;   
		while(i<tempintcount)
		{
			DLpage.Items.Add(new ListItem((i+1).ToString(),i.ToString()));   
			i=i+1;   
		}
	}
	
   	
	/// <summary>
	/// Adds a key and link for this site unless the key already exists. The values go in as
	/// parameters, and the SqlEncode copies are used only in the log text.
	/// </summary>
	protected void Data_Add(Object sender, EventArgs e)
	{
		string addkey;
		string addlink;
		OleDbDataReader dr;
		Log mylog;
  
		addkey=SqlEncode(Add_Key.Text.Trim());
		addlink=SqlEncode(Add_Link.Text.Trim());  
		cn.Open();
		 
		string sqlk; 
		
		// The lookup has no site_id condition, so a key present in any row blocks the add and
		// shows LblErr.
		sqlk="select id from pa_keylink where [key]=?";
		OleDbCommand command = new OleDbCommand(sqlk, cn);  
		command.Parameters.AddWithValue("@key", Add_Key.Text.Trim());
		dr=command.ExecuteReader();  
		if (dr.Read()==true)
		{  
			LblErr.Visible=true;  
			dr.Close(); 
			cn.Close(); 
		} 
		else
		{  
		string str;
		str="Insert into pa_keylink(site_id,[key],[link],weight) values("+siteid+",?,?,0)"; 
		command = new OleDbCommand(str, cn);
		command.Parameters.AddWithValue("@key", Add_Key.Text.Trim());
		command.Parameters.AddWithValue("@link", Add_Link.Text.Trim());
		command.ExecuteNonQuery(); 
		dr.Close(); 
		cn.Close(); 
		Add_Key.Text="";
		Add_Link.Text=""; 
		// Logged only after the insert; the duplicate branch writes no log and does not rebind.
		mylog=new Log();
		mylog.Save(int.Parse(Request.Cookies["SiteId"].Value),1,"add",1,UserName,"增加关键词链接："+addkey);      
			
		// Recounts before rebinding so the total, page count and dropdown include the new row.
		cn.Open();  
		DataSet1();
		RepeaterBind();
		cn.Close(); 
		}
   }  
       
       //删除关键词链接（关键词链接没有生成的文件）
    private void  JSfile(int id){
        // Deletes the row with this id; callers must have cn open and pass an id already checked
        // as digits.
        string ssql="delete from pa_keylink where id="+id;
        OleDbCommand command = new OleDbCommand(ssql, cn);
		command.ExecuteNonQuery();
    }
    
	/// <summary>
	/// Deletes the single id posted in ids. A missing, non-numeric or zero id shows an alert,
	/// reloads the page and ends the response, so nothing after it runs.
	/// </summary>
	private void D3()
	{ 
		  int id=0;
		  string tempname;  
		  Log mylog; 
		  bool isRID;
		  isRID=IsNumberId(Request.Form["ids"]);
		  if (isRID)
		  {
			 id=int.Parse(Request.Form["ids"]);
		  }
		 
		  if (id==0)
		  {
			 cn.Close();
			 Response.Write("<script type='text/javascript'>alert('无效id!');location.href=location.href</script>");
			 Response.End();
		  }
		  // delname is used only in the log message.
		  tempname=Request.Form["delname"];
		  JSfile(id);
		  // cn is closed before logging and reopened for the recount; Page_Load closes it again
		  // afterwards.
		  cn.Close();  
			 
		  mylog=new Log(); 
		  mylog.Save(int.Parse(Request.Cookies["SiteId"].Value),1,"delete",1,UserName,"删除关键词链接("+tempname+")"); 
		  cn.Open();
		  DataSet1();
		  RepeaterBind();
		  cn.Close();
	}
	
	  
	/// <summary>
	/// Deletes each comma-separated id in ids and skips entries that are not all digits: "3,x,7"
	/// deletes 3 and 7 and writes one log entry for the whole batch.
	/// </summary>
	private void D4()
	{ 
		  int i;
		  int id;
		  Log mylog;
		  bool isRID;
		  string MyIDS; 
		  if (string.IsNullOrEmpty(Request.Form["ids"]))
		  {
			  cn.Close();
			  Response.Write("<script type='text/javascript'>alert('无效ids!');location.href=location.href</script>");
			  Response.End();
		  }
		  MyIDS=Request.Form["ids"];
		  string[] MyID;   
		  MyID=MyIDS.Split(new Char[]{ ',' });//把查询字符串用char数组分割  
      
		  for (i=0;i<MyID.Length;i++)//一个个删除。 
		  { 
			 isRID=IsNumberId(MyID[i]);
			 if(isRID)
		 	 { 
				id=int.Parse(MyID[i]);
				JSfile(id);
			 }
		  }
			 
		  cn.Close();   
 
		mylog=new Log();
		mylog.Save(int.Parse(Request.Cookies["SiteId"].Value),1,"delete",1,UserName,"删除关键词链接");   	   
		cn.Open(); 
		DataSet1();
		RepeaterBind();
		cn.Close();
		
	}
 
    
	protected void Data_Bound(Object sender, RepeaterItemEventArgs e)
	{
		if (e.Item.ItemType==ListItemType.Item || e.Item.ItemType==ListItemType.AlternatingItem )
		{
		  
		}
  	        
	}  
  
	/// <summary>
	/// Command names Prev and Next move CurrentPage by one within 0 to PageCount-1; any other name
	/// just rebinds the same page.
	/// </summary>
	protected void Bt_Click(Object sender, CommandEventArgs e)
	{
		string cmdName;
		string cmdArg;

		cmdName = e.CommandName;
		cmdArg = cmdName;
			 
		if (cmdArg!=null)
		{ 
			if (cmdArg.Equals("Prev"))
			{
				if ((int)this.ViewState["CurrentPage"] > 0)
				{
					 this.ViewState["CurrentPage"]  = (int)this.ViewState["CurrentPage"] - 1;
				}
			}
			else if (cmdArg.Equals("Next"))
			{
				if ((int)this.ViewState["CurrentPage"] < (int)this.ViewState["PageCount"]-1)
				{
					ViewState["CurrentPage"]  = (int)ViewState["CurrentPage"] + 1;
				}
			}  
		}  
			
		cn.Open();
		RepeaterBind();
		cn.Close();
	}
		
	/// <summary>
	/// SelectedItem.Value is the zero-based index set in DataSet1, so it goes straight into
	/// CurrentPage.
	/// </summary>
	protected void Page_Changed(Object sender, EventArgs e)
	{    
		int tempcurrentpage;
		tempcurrentpage=int.Parse(DLpage.SelectedItem.Value);
		this.ViewState["CurrentPage"]= tempcurrentpage; 
		cn.Open();
		RepeaterBind();
		 cn.Close();
	}
  	
	/// <summary>
	/// Returns an empty string for null or empty input; otherwise it doubles single quotes so the
	/// text can sit inside a quoted SQL literal.
	/// </summary>
	private string SqlEncode(string inputStr)
	{
		string retStr;
		if (string.IsNullOrEmpty(inputStr))
		{
			retStr = "";
		}
		else
		{
			inputStr = inputStr.Replace("'","''");
			inputStr = inputStr.Replace("\"","\"");
			retStr=inputStr;
		}
		return retStr;
	}
	/// <summary>
	/// True only for a non-empty string made entirely of ASCII digits; null, empty, a sign, a space
	/// or a decimal point gives false.
	/// </summary>
	private bool IsNumberId(string src_string) //判断是否有效的数字型防止注入
	{
		string sourceString;
		int i;
		bool result;

		result = true;
		if (string.IsNullOrEmpty(src_string))
		{
			result = false;
		}
		else
		{
			sourceString = "0123456789";
			for (i = 0; i < src_string.Length; i++)
			{
				if (sourceString.IndexOf(src_string[i]) == -1)
				{
					result = false;
					break;
				}
			}
		}
		return result;

	}
	/// <summary>
	/// Case-insensitive check that the string is non-empty and holds only letters a to z, digits
	/// and underscore.
	/// </summary>
	private bool IsBigStr(string src_string) //判断是不是有效的连接数据库查询字符
	{
		string sourceString;
		string smallString;
		int i;
		bool result;

		result = true;
		if (string.IsNullOrEmpty(src_string))
		{
			result = false;
		}
		else
		{
			sourceString = "0123456789abcdefghijklmnopqrstuvwxyz_";
			smallString = src_string.ToLower();
			for (i = 0; i < smallString.Length; i++)
			{
				if (sourceString.IndexOf(smallString[i]) == -1)
				{
					result = false;
					break;
				}
			}
		}
		
		return result;

	}

	
	}
}
