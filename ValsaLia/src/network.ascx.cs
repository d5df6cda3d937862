/*
 * User control for a location page. Page_Load resolves the language, reads lanmuid, sets the
 * position label, and loads the heading and intro from lanmu3 over one connection. It also handles
 * client callbacks: RaiseCallbackEvent receives a province, builds an HTML list of that province's
 * network entries on its own connection, and stores it, and GetCallbackResult then returns the
 * stored text.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Data.OleDb;
using System.Text;
using System.Configuration;
namespace ValsaLia
{
	 public class network: System.Web.UI.UserControl,ICallbackEventHandler
{
	      public string Lanmu_site;
		  public string Lanmu_3;
		  public string Lanmu_Header;
		  public string Tags_1;
	     /// <summary>
	     /// Carries the callback result from RaiseCallbackEvent to GetCallbackResult, which the
	     /// framework calls in that order.
	     /// </summary>
	     private string Back_Canchu;
		 private System.Data.OleDb.OleDbConnection conn;
		 private string P_Language;
		 private int _Id;
		 public void RaiseCallbackEvent(string eventArgument)
		 {
		 Back_Canchu=N_List(eventArgument);
		 }
		 public string GetCallbackResult()
		 {
			return Back_Canchu;
		 }
public void Page_Load(Object sender,EventArgs e)
{
	 //得到语言参数
			if(Request.QueryString["language"]==null)
			{
			// When there is no language query value, the Language app setting is used.
			P_Language=ConfigurationManager.AppSettings["Language"].ToString();
			}else{
			P_Language=Request.QueryString["language"];
			}
  
	ValsaLia.Conn conn1=new ValsaLia.Conn();
	System.String Con=conn1.Constr();
	conn = new System.Data.OleDb.OleDbConnection(Con);  
	conn.Open();
    // Get_Lanmu3Id must run before Get_Lanmu, because Get_Lanmu reads _Id.
    Get_Lanmu3Id();
    GetTags();
	Get_Lanmu();
	conn.Close();
}

public void Get_Lanmu()
{
int Id =_Id ;

string StrSql="select * from lanmu3 where id="+Id;
OleDbCommand cmd =new OleDbCommand(StrSql,conn);
OleDbDataReader dr=cmd.ExecuteReader(); 
if(dr.Read())
{
       // When lanmu2 and lanmu3 match, one name is shown. Otherwise they are joined, so lanmu2 A
       // and lanmu3 B give "A &gt B".
       if(dr["lanmu3"].ToString()==dr["lanmu2"].ToString())
	   {
	     Lanmu_site=dr["lanmu3"].ToString() ;
	   }else{
	   Lanmu_site=dr["lanmu2"].ToString()+" &gt "+dr["lanmu3"].ToString();
	   }

      // Session wzname must already be set, because the title is the lanmu3 name followed by it.
      Lanmu_3=dr["lanmu3"].ToString();
	 //为title赋值
	 Session["title"]=Lanmu_3+Session["wzname"].ToString();
		 
	  Lanmu_Header=dr["content"].ToString();
}
}
private string N_List(string Pv)
{   
		string str="select * from network where province=? order by xuhao";
		Conn Constr=new Conn();
		conn = new System.Data.OleDb.OleDbConnection(Constr.Constr());
	
		conn.Open();
	    OleDbCommand cmd=new OleDbCommand(str,conn);
	    // The province is bound positionally, and a null argument becomes an empty string.
	    cmd.Parameters.AddWithValue("@province",Pv ?? "");
		OleDbDataReader dr=cmd.ExecuteReader();

			StringBuilder stb = new StringBuilder();

	        
			stb.Append("<ul>");
	        while (dr.Read())
			{   string s="<li>"+dr["content"].ToString()+"</li>";
	            stb.Append(s);
			 }
	        stb.Append("</ul>");
		    conn.Close();
	        Back_Canchu=stb.ToString();
			// No rows produce exactly <ul></ul>, which is replaced by a centred no-data message.
			if(Back_Canchu=="<ul></ul>")
			{
			Back_Canchu="<div align=center>暂无数据</div>";
			}
		return Back_Canchu;					
	
}

public void GetTags()
{
	  string Language;
	   //得到语言参数
		if(Request.QueryString["language"]==null)
		{
		Language=ConfigurationManager.AppSettings["Language"].ToString();
		}else{
		Language=Request.QueryString["language"];
		}

		// Only en gets the English label. Any other language gets the Chinese default.
		switch(Language)
	   {
		 case "en":
		    Tags_1="Home";
			break;
		 default:
			Tags_1="当前位置：首页";
			break;	
	   }

}


private void Get_Lanmu3Id()
{
// A missing or non-digit lanmuid falls back to 0.
if(IsNum(Request.QueryString["lanmuid"]))
{
_Id=int.Parse(Request.QueryString["lanmuid"]);
}else{
_Id=0;
}
}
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
    }
		 }
}
