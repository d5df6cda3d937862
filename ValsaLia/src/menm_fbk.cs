/*
 * Serves a member feedback form: a plain request loads the signed-in member's name, email and
 * phone into public fields for the markup, and a post carrying a submit field saves the form as a
 * new feedback row, mails an HTML summary and redirects with a script alert. Page_Load opens one
 * connection that Data_Bind, Data_Add and SendMail all share, and closes it in a finally block, so
 * those methods work only when called from inside Page_Load. In both paths the member name comes
 * from the Member cookie.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Data;
using System.Data.OleDb;
using System.Configuration;

namespace ValsaLia
{
	public class menm_fbk : System.Web.UI.UserControl
    {
public System.Web.UI.WebControls.DropDownList Dl_type;
/// <summary>
/// Name, Email and Tel are set only by Data_Bind, and only when a matching member row exists.
/// Otherwise they stay null and render empty.
/// </summary>
public string Name;
public string  Email;
public string Tel;
public System.Web.UI.WebControls.Label Lbinfo;
public System.Web.UI.WebControls.Label LblEmail;
public System.Web.UI.WebControls.Label LblContent;
/// <summary>
/// Opened in Page_Load and closed by its finally block. Every data method in this control reuses
/// it.
/// </summary>
private System.Data.OleDb.OleDbConnection conn;

public void Page_Load(Object sender, EventArgs e)
{
	new ValsaLia.Valicate().Member_Check(Request.QueryString["language"]);

	ValsaLia.Conn conn1=new ValsaLia.Conn();
	System.String Con=conn1.Constr();
	conn = new System.Data.OleDb.OleDbConnection(Con);  

	conn.Open();
	try {
// The presence of a posted submit field decides between showing the form and saving it. IsPostBack
// is not used.
if (Request.Form["submit"]==null)
    {
		Data_Bind();
	}else{
		Data_Add();
	}
	} finally { conn.Close(); }

}

public void Data_Bind()
{
	 // Requires a Member cookie carrying a UserName value.
	 string UserName=Request.Cookies["Member"].Values["UserName"].ToString();

     string str = "select * from member where username=?";
	 
      OleDbCommand cmd = new OleDbCommand(str, conn);
      // OleDb binds ? placeholders by position, so the parameter name is only a label.
      cmd.Parameters.AddWithValue("@username", UserName);
	  OleDbDataReader dr=cmd.ExecuteReader();
	  // Only the first matching row is read. With no match, the fields keep their defaults.
	  if(dr.Read())
	  {
	  Name=dr["truename"].ToString();
	  Email=dr["email"].ToString();
	  Tel=dr["tel"].ToString();
	  }
}
public void Data_Add()
{ 
     string UserName=Request.Cookies["Member"].Values["UserName"].ToString(); 
    // top 1 only supplies the table schema for NewRow and the command builder. The fetched row
    // itself is left unchanged.
    string str="select top 1 * from feedback";
    OleDbDataAdapter objCommand = new OleDbDataAdapter(str,conn);
	// The builder must exist before Update so that the adapter can derive an INSERT from this
	// select.
	OleDbCommandBuilder objCommandBuilder = new OleDbCommandBuilder(objCommand);
	DataSet objDataSet = new DataSet();
	objCommand.Fill(objDataSet, "feedback");
	DataRow objDataRow= objDataSet.Tables["feedback"].NewRow();
	 objDataRow["username"]= UserName;
	 objDataRow["type"]= Request.Form["fb_type"];
	 // The text fields pass through ubb before storage, so the row holds escaped HTML. The type is
	 // stored exactly as posted.
	 objDataRow["title"]= ubb(Request.Form["fb_title"]);
	 objDataRow["name"]= ubb(Request.Form["fb_truename"]);
	 objDataRow["email"]= ubb(Request.Form["fb_email"]);
	 objDataRow["tel"]= ubb(Request.Form["fb_tel"]);
	 objDataRow["content"]= ubb(Request.Form["fb_content"]);
     objDataRow["thedate"]= DateTime.Now ;
	 // A new entry starts with replay set to 0.
	 objDataRow["replay"]= 0 ;

	 objDataSet.Tables["feedback"].Rows.Add(objDataRow);
	 // Only the added row is written, as an insert.
	 objCommand.Update(objDataSet, "feedback");


	//发邮件
	 string body="<br><table border=0 cellpadding=5 cellspacing=1  width=90% align=center bgcolor=#4388A9>";
     // The mail body escapes the same values through ubb, so the member's text shows literally in
     // the HTML table.
     body=body+"<tr><td colspan=2 height=25 align=center bgcolor=#4388A9><b><font color=#ffffff>主题："+ubb(Request.Form["fb_title"])+"</font></b></td>";
	 body=body+"<tr bgcolor=#ffffff><td height=25 align=right bgcolor=#eeeeee width=100>反馈类型：</td><td height=20>"+Request.Form["fb_type"]+"</td></tr>";
     body=body+"<tr bgcolor=#ffffff><td height=25 align=right bgcolor=#eeeeee>联系人：</td><td height=20>"+ubb(Request.Form["fb_truename"])+"</td></tr>";
     body=body+"<tr bgcolor=#ffffff><td height=25 align=right bgcolor=#eeeeee>E_mail：</td><td height=20>"+ubb(Request.Form["fb_email"])+"</td></tr>";
	 body=body+"<tr bgcolor=#ffffff><td height=25 align=right bgcolor=#eeeeee>电话：</td><td height=20>"+ubb(Request.Form["fb_tel"])+"</td></tr>";
	 body=body+"<tr bgcolor=#ffffff><td  align=right bgcolor=#eeeeee>反馈内容：</td><td height=20>"+ubb(Request.Form["fb_content"])+"</td></tr></table>";
    
 // Trim is called on the posted email directly, so the fb_email field must be in the form.
 this.SendMail(Request.Form["fb_type"],Request.Form["fb_email"].Trim(),body);
// goto_fbklst ends the response, so it must stay the last step.
goto_fbklst();
}
public void goto_fbklst()
{
		string Language=Request.QueryString["language"];
		
		// A UrlRewrite setting of "1" selects the rewritten path, and any other value uses the
		// index.aspx query form. For example, language en with rewrite 1 gives
		// /en/member/mem_fbklst.html.
		string rewrite=ConfigurationManager.AppSettings["UrlRewrite"].ToString();
        string ResponseStr;
		switch (rewrite)
		{
			 case "1":
				 ResponseStr="/"+Language+"/member/mem_fbklst.html";
				 break;
			 default:
				 ResponseStr="/member/index.aspx?type=mem_fbklst&language="+Language;
				 break;
		}
    // The target is JavaScript-encoded because it carries the language query value into a script
    // string literal.
    Response.Write ("<script>alert('提交成功!');location.href='"+HttpUtility.JavaScriptStringEncode(ResponseStr)+"'</script>");
	Response.End();
}
public void SendMail(string Type,string ReplayTo,string Body)
		   {	
				 // These locals are assigned only when a webset row is read. Otherwise the method
				 // returns before any of them is used.
				 string SendWay,isOpen,MailServer,Email,Name,Password,ToEmail,Title;
			     //读出自定义常量信息
			     string Sql="select * from webset";
			
				 // Reads the mail settings from the first webset row, using the connection opened
				 // in Page_Load.
				 OleDbCommand comm=new OleDbCommand(Sql,conn);
				 OleDbDataReader dr=comm.ExecuteReader();
				 if(dr.Read())
				 {
				 MailServer=dr["emailserver"].ToString();
				 Email=dr["fajianemail"].ToString();
				 Name=dr["fajianname"].ToString() ;
				 Password=dr["emailpassword"].ToString();
				 SendWay=dr["sendway"].ToString(); 
				 ToEmail=dr["em_feedback"].ToString();
				 // The subject combines the server name with the feedback type.
				 Title="来自"+Request.ServerVariables["SERVER_NAME"]+"网站的用户"+Type;
				 }else{
				      return;
					 }
				//判断是否允许发送邮件
                if(ToEmail!=""&&Name!="")
			  	{
				 //发送邮件
				 global::SendMail  jmail=new global::SendMail();
				 // Mail is sent only when both a recipient and a sender name are set. sendway "0"
				 // selects SendByJmail and any other value selects SendByNetMail. Either way, the
				 // boolean result only leads to a return.
				 switch (SendWay)
				  {
					case "0":
					       if(jmail.SendByJmail(MailServer,Email,Password,Email,Name,ReplayTo,ToEmail,"",Title,Body))
						   return;
					   break;
					default:
					       if(jmail.SendByNetMail(MailServer,Email,Password,Email,Name,ReplayTo,ToEmail,"",Title,Body))
						   return;
					   break;
				   }
				}
		}    

public string ubb(string str)
    {  
       
	   // Angle brackets are escaped before line breaks become <br>, so the inserted tags survive,
	   // and then spaces become &nbsp;. For example, "a <b>\r\nc" becomes "a&nbsp;&lt;b&gt;<br>c".
	   str=str.Replace("<","&lt;");
	   str=str.Replace(">","&gt;");
	   str=str.Replace("\r\n","<br>");
	   str=str.Replace(" ","&nbsp;");
	 return str;
    }


     /// <summary>
     /// Returns true only for a non-empty string made entirely of the ASCII digits 0-9, and false
     /// for null or empty input. For example, "12" is true, while "-1" and "1.5" are false.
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
    }
        }
}
