/*
 * Lists network entries ten per page, optionally filtered by the province query value. The first
 * load stores the list query, the count query and the province in ViewState. Caculater then stores
 * RecordCount and PageCount, and Date_Bind sets the pager buttons and binds the current page.
 * Later postbacks from the pager buttons or the page drop-down only change CurrentPage in
 * ViewState and rebind, so the paging state survives between requests through ViewState.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Data;
using System.Data.OleDb;
using System.Collections;

namespace ValsaLia
{
	 public class networklist:System.Web.UI.Page
    {
 

public System.Web.UI.WebControls.Panel       Page_panel ;
public System.Web.UI.WebControls.LinkButton        First ;
public System.Web.UI.WebControls.LinkButton       Prev ;
public System.Web.UI.WebControls.LinkButton       Next ;
public System.Web.UI.WebControls.LinkButton       Last ;
public System.Web.UI.WebControls.Repeater         DL_1;
public Label        No;
public Label        LblTitle;
public DropDownList Dp_page ;

/// <summary>
/// These copies are reloaded from ViewState inside the paging methods. PageSize is set to 10 on
/// every load instead.
/// </summary>
public int      RecordCount ;
public int      CurrentPage ;
public int      PageSize ;
public int      PageCount;

private System.Data.OleDb.OleDbConnection conn;

public void Page_Load(Object sender, EventArgs e)

{
	//使用配置文件
	 Conn constr1=new ValsaLia.Conn();
	conn = new System.Data.OleDb.OleDbConnection(constr1.Constr());
PageSize=10;
if(!this.Page.IsPostBack)
{


 CurrentPage=0;
 this.ViewState["CurrentPage"]=CurrentPage;

//对省份参数进行解码方便中文传递
string province=Server.UrlDecode(Request.QueryString["province"]);
// A missing or empty province selects the unfiltered queries ordered by province. Otherwise both
// queries take the province through their single ? parameter.
if((province==null)||(province==""))
{

	string sql="select * from network order by province,city,thedate desc";
    string Tjsql="select count(*) as co from network";
   this.ViewState["sql"]=sql;
   this.ViewState["tjsql"]=Tjsql;
   
}else{
	string sql="select * from network where province=? order by city,thedate desc";
 	string Tjsql="select count(*) as co from network where province=?";
      this.ViewState["sql"]=sql;
   this.ViewState["tjsql"]=Tjsql;
   this.ViewState["province"]=province;
}
   // Caculater must run first, because Date_Bind unboxes PageCount and RecordCount from ViewState,
   // and a missing entry would throw.
   Caculater();
      Date_Bind();
	}

	
}


	public void Date_Bind()
	{
	CurrentPage=(int)this.ViewState["CurrentPage"]; 
	PageCount=(int)this.ViewState["PageCount"];
	RecordCount=(int)this.ViewState["RecordCount"];

	// All four buttons start enabled. Page 0 disables First and Prev, and the last page disables
	// Next and Last. With no records, PageCount is 0, so page 0 disables all four.
	First.Enabled=true ;
	Prev.Enabled=true ;
	Next.Enabled=true ;
	Last.Enabled=true ;
	//如果为首页,前为禁用状态
	if (CurrentPage==0)
	{
	    First.Enabled=false ;
	    Prev.Enabled=false ;
	    }
	//如果为尾页,后为禁用状态
	if (CurrentPage>=PageCount-1)
	{
	    Next.Enabled=false ;
		Last.Enabled=false ;
	    }
	// With zero or one page, the whole pager panel is hidden.
	if (PageCount<=1)
		{
		Page_panel.Visible=false;
		}
	DL_1.DataSource=CreateTable();
	DL_1.DataBind();
	
	}

private ICollection CreateTable()
{
// The start row is CurrentPage times PageSize. For example, page 2 at 10 per page starts at row
// 20.
CurrentPage=(int)this.ViewState["CurrentPage"]; 
//起始记录数（客观）
int StarRecNo=(CurrentPage)*PageSize;
//数据库命令
 string StrCmd;
 StrCmd=(string)this.ViewState["sql"];
	//创建DataSet类实例
DataSet objDataSet = new DataSet();
    conn.Open();
	//初始化一个Dataadapter类的实例，用于返回数据集
	OleDbDataAdapter objCommand = new OleDbDataAdapter(StrCmd,conn);
	if(this.ViewState["province"]!=null)
	{
	// The province is added only when the filtered query is in use.
	objCommand.SelectCommand.Parameters.AddWithValue("@province",(string)this.ViewState["province"]);
	}
	// This overload skips the first StarRecNo rows of the full result and keeps at most PageSize
	// of them.
	objCommand.Fill(objDataSet, StarRecNo , PageSize, "network");

    int W= objDataSet.Tables["network"].Rows.Count;
	// An empty page shows the no-entries text in No. Otherwise LblTitle gets the heading. The
	// province is HTML-encoded because it goes into label markup.
	if(W==0)
	{
	No.Text="<b>"+ Server.HtmlEncode(Request.QueryString["province"])   +"</b>暂无服务网点";
	}else{
	LblTitle.Text="<b>"+ Server.HtmlEncode(Request.QueryString["province"]) +"服务网络一览</b>";
	}
	conn.Close();
	//返回视图
	return objDataSet.Tables["network"].DefaultView;
}


public void Caculater()
{
	//用来取得记录数的SQL语句
 string tjsql=(string)this.ViewState["tjsql"];

	conn.Open();
	OleDbCommand cmd=new OleDbCommand(tjsql,conn);
	if(this.ViewState["province"]!=null)
	{
	cmd.Parameters.AddWithValue("@province",(string)this.ViewState["province"]);
	}
	OleDbDataReader dr=cmd.ExecuteReader();

 if(dr.Read())

			{
				//总记录数
			RecordCount=int.Parse(dr["co"].ToString());
		 }
	
  // Rounds up. 25 records at 10 per page leave a remainder of 5, so PageCount is 3, while 20
  // records give exactly 2.
  if (RecordCount%PageSize == 0)	{
			    //确定总页数
				PageCount=RecordCount/PageSize;  }
				else{
				PageCount=RecordCount/PageSize+1;
				}


//将页数作为下拉菜单的选项
for(int i=1;i<=PageCount;i++)
{
// Adds one item per page, whose text and value both run from 1 to PageCount.
Dp_page.Items.Add(new System.Web.UI.WebControls.ListItem(i.ToString()));
}

this.ViewState["RecordCount"]=RecordCount;
this.ViewState["PageCount"]=PageCount;
conn.Close();

}


	//翻页操作

	    public void Page_change(Object src, CommandEventArgs e)
	        {
	
		 // 取得当前页
		CurrentPage=(int)this.ViewState["CurrentPage"]; 
		PageCount=(int)this.ViewState["PageCount"];
	     // Prev and Next are not bounded here. They rely on Date_Bind disabling the buttons at
	     // either end.
	     string StrButtonName=e.CommandName;
			switch(StrButtonName )
			{

		      case "First":CurrentPage=0 ;
			        break ;
		      case "Prev":CurrentPage-=1 ;
				    break ;
	 	      case "Next":CurrentPage+=1 ;
			        break ;
		      // Last goes to PageCount-1. The drop-down is then moved to value CurrentPage+1,
		      // because its items count from 1.
		      case "Last":CurrentPage=PageCount-1 ;
			        break ;
	          }
	//自动发送下拉列表的选项
	   Dp_page.SelectedIndex=Dp_page.Items.IndexOf(Dp_page.Items.FindByValue((CurrentPage+1).ToString()));
		// 更新视图状态
  	    this.ViewState["CurrentPage"]=CurrentPage;
		//以当前页为数据源
	    Date_Bind();
	}

	//下拉菜单跳转操作
	  public void Page_select(Object src, EventArgs e)
	        {
	
		 // 取得当前页
		CurrentPage= int.Parse(Dp_page.SelectedItem.Value) -1;
		// 更新视图状态
		this.ViewState["CurrentPage"]=CurrentPage;
		//以当前页为数据源
	    Date_Bind();
	}

//Ubb自定义
public string ubb(string str)
    {  
       
	   // Only line breaks and spaces are converted. Angle brackets pass through unchanged.
	   str=str.Replace("\r\n","<br>");
	   str=str.Replace(" ","&nbsp;");
	 return str;
    }


 /// <summary>
 /// Returns true only for non-empty text made entirely of the digits 0-9.
 /// </summary>
 public bool IsNum (string str) {
        string numStr = "0123456789";

        //短路判断： 为空字符或者不是数字字符则返回false
        if ((str == "") || (str == null)) {
            return false;
        }

        //依次判断字符是否为数字字符，必须都是才能返回true
        for (int idx = 0; idx < str.Length; idx++) {
            if (-1 == numStr.IndexOf(str[idx])) {
                return false;
            }
        }

        //如果全是数字字符则返回true
        return true;
    }}
}
