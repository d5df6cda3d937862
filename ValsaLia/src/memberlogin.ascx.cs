/*
 * Handles two posted login forms: a plain one marked by login=yes and a login-box form marked by
 * loginbox=yes. Each path opens its own connection in conn, checks the one-time captcha held in
 * Session["YZM"], and looks up the member by username and the Md5.Jiami value of the password. On
 * success it writes a Member cookie, updates lastdate and redirects with a script. Most failures
 * either swap P1 for P2 and set Error_Info for the markup, or, for the login box with a return
 * address, alert and navigate back. Return and target addresses count only when they resolve to
 * http or https on the current host, and text placed in scripts passes through ScriptText.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

using System.Data.OleDb; //OleDb数据库专用 
using System.Configuration; //调用数据库链接配置文件

namespace ValsaLia
{
	public partial class memberlogin : System.Web.UI.UserControl
	{
	    public System.Web.UI.WebControls.PlaceHolder P1;
        public System.Web.UI.WebControls.PlaceHolder P2;
	    OleDbConnection conn;
	    /// <summary>
	    /// Read from app settings on every load; "1" selects the rewritten /language/member/...
	    /// addresses used by the redirects and by Get_Url.
	    /// </summary>
	    string UrlRewrite;
	    string P_Language;	
	    /// <summary>
	    /// Filled by the check methods when a login fails; public so that the markup can show it
	    /// inside P2.
	    /// </summary>
	    public string Error_Info;  
		public void Page_Load(object sender, System.EventArgs e)
		{
            //以下是对连接数据数据库操作
            Conn xl1 = new Conn();
 		    string constr = xl1.Constr();		             		    
		   
		    UrlRewrite=ConfigurationManager.AppSettings["UrlRewrite"].ToString();       
            P_Language = Request.QueryString["language"];                         		     
		    //直接按账号和密码登录
		    if (Request.Form["login"]=="yes")
		    {
                conn = new OleDbConnection(constr);
     	        conn.Open();               
		        Login_Check();
		        conn.Close();
		    }		    
		    if (Request.Form["loginbox"]=="yes")
		    {
                conn = new OleDbConnection(constr);
     	        conn.Open();               
		        LoginBox_Check();
		        conn.Close();
		    }		    
		}
		
		public void LoginBox_Check()
		{		
		    //检查允许登陆的
		    string Type= Request.Form["Allow_Login"];                            		       
		    // Allow_Login is a comma-separated list of member type ids; a missing field gives null
		    // and Split throws.
		    string[]  AllowType=Type.Split(',');   
		    string ToUrl = Request.Form["To_Url"];                            		       
		    string BackUrl = Unescape(Request.Form["Back_Url"]); 
		    // A return address that is not on this host is blanked, which sends later errors to
		    // the P2 display instead of a redirect.
		    if (!IsLocalUrl(BackUrl)) BackUrl = "";
		    string UserName=Unescape(Request.Form["login_box_username"]);                      
		    //检查验证码			
	        if (Request.QueryString["code"]==null)
	        {
		    string YzmCode=Session["YZM"] as string;
		    // The code is removed before comparing, so each captcha is used at most once; a wrong
		    // guess also uses it up.
		    Session.Remove("YZM");
		    if (YzmCode==null || Request.Form["login_box_yzm"]!=YzmCode)
		    {
		    Error_Info="对不起，验证码输入错误，请返回重新输入!";
		    //以下是显示错误	
		    if (BackUrl == "")
		    {
		    P1.Visible=false;
		    P2.Visible=true;
		    // Returning here skips the member lookup entirely.
		    return;
		    }
		    else
		    {
		    Response.Write("<script>alert('"+ScriptText(Error_Info)+"');location.href='" + ScriptText(BackUrl) + "'</script>");
		    Response.End();	
		    }
		    }
		    }		
		    
		    Md5 MD5 = new Md5();
		    string UserPassword=MD5.Jiami(Request.Form["login_box_password"]); 		    
		    string Source;
            Source = "select * from member where username=? and userpassword=? order by id";
            OleDbCommand mycmd= new OleDbCommand(Source,conn);
            // OleDb parameters bind by position, so these must be added in the order of the ?
            // marks.
            mycmd.Parameters.AddWithValue("@username", UserName ?? "");
            mycmd.Parameters.AddWithValue("@userpassword", UserPassword ?? "");
            OleDbDataReader myread = mycmd.ExecuteReader(); 
            if (myread.Read())
            {
            //检查是否审核
            if (myread["checked"].ToString()=="0")
            {
		    Error_Info="对不起，此用户还未通过审核!";
		    if (BackUrl == "")
		    {
		    P1.Visible=false;
		    P2.Visible=true;		
            }		
            else
            {
		    Response.Write("<script>alert('"+ScriptText(Error_Info)+"');location.href='" + ScriptText(BackUrl) + "'</script>");
		    Response.End();
            }            
            }
            else
            {
            bool AllowLogin = false;
            string Mtype = myread["m_type"].ToString();
            // m_type must parse as an integer for Get_TypeName, which supplies the name used in
            // the refusal message.
            string MtypeName=Get_TypeName(int.Parse(Mtype));
            // "0" or an empty list allows every type; otherwise the member's type must equal one
            // entry exactly. For example, with "1,3" a type of "3" is allowed and "2" is refused,
            // and "1, 3" would not match "3" because of the space.
            if (Type != "0" && Type != "")
            {
                for (int i = 0; i < AllowType.Length; i++)
                {
                    if (Mtype == AllowType[i])
                    {
                    AllowLogin = true;
                    break;
                    }
                }             
            }
            else
            {
            AllowLogin = true;
            } 
            
            if (!AllowLogin)
            {
            Error_Info="对不起，"+MtypeName+"禁止登陆!";
            Response.Write("<script>alert('"+ScriptText(Error_Info)+"');location.href='" + ScriptText(BackUrl) + "'</script>");
            Response.End();	
            }
            else
            {            
            //客户端保存信息
            HttpCookie MemberCookies = new HttpCookie("Member");
            MemberCookies.Values.Add("UserName", UserName);   
            MemberCookies.Values.Add("M_type", Mtype);
            // The cookie holds the user name, the type id and the Valicate.Member_Key value built
            // from those two.
            MemberCookies.Values.Add("Valicate", Valicate.Member_Key(UserName, Mtype));
            Response.AppendCookie(MemberCookies);                    
            //修改用户的最后登录时间
            Update_Member(UserName);
            //跳转

            if (ToUrl == "" || !IsLocalUrl(ToUrl)) //没有或非本站地址就进入会员中心
            {
                if (UrlRewrite == "1")
                {
                    Response.Write("<script>location.href='/" + ScriptText(P_Language) + "/member/index.html'</script>");
                }
                else
                {
                    Response.Write("<script>location.href='/member/index.aspx?language=" + ScriptText(P_Language) + "'</script>");
                }
            } 
            else //按设置的跳转
            {
                Response.Write("<script>location.href='" + ScriptText(ToUrl) + "'</script>");
            }              
            }
            }
            }            
		    else
		    {    
		    Error_Info="对不起，用户名或密码错误，请返回重新登陆!";  
		    if (BackUrl == "")
		    {
		    P1.Visible=false;
		    P2.Visible=true;
		    }
		    else
		    {
		    Response.Write("<script>alert('"+ScriptText(Error_Info)+"');location.href='" + ScriptText(BackUrl) + "'</script>");
		    Response.End();		            
		    }		    
		    }		
		    return;		          	    
		}
		
		public void Login_Check()
		{
		    string YzmCode=Session["YZM"] as string;
		    Session.Remove("YZM");
		    // Same one-time captcha rule as the login box, but the error is always shown through
		    // P2.
		    if (YzmCode==null || Request.Form["yzm"]!=YzmCode)
		    {
		    P1.Visible=false;		    
		    P2.Visible=true;
		    Error_Info="对不起，验证码输入错误，请返回重新输入。";
		    }
		    else
		    {		    
		    string UserName=Request.Form["username"];                      	
            //检查是否符合验证条件
		    Md5 MD5 = new Md5();
		    string UserPassword=MD5.Jiami(Request.Form["password"]); 		    
		    string Source;
            Source = "select * from member where username=? and userpassword=? order by id";
            OleDbCommand mycmd= new OleDbCommand(Source,conn);
            mycmd.Parameters.AddWithValue("@username", UserName ?? "");
            mycmd.Parameters.AddWithValue("@userpassword", UserPassword ?? "");
            OleDbDataReader myread = mycmd.ExecuteReader(); 		    
		    if (myread.Read())
		    {
		    //检查是否审核
		    if (myread["checked"].ToString()=="0")
		    {
		    P1.Visible=false;		    
		    P2.Visible=true;
		    Error_Info="对不起，此用户还未通过审核。";
		    }
		    else
		    {
            //客户端保存信息
            HttpCookie MemberCookies = new HttpCookie("Member");
            // Same cookie keys as LoginBox_Check, which loginbox.aspx reads back as UserName and
            // M_type.
            MemberCookies.Values.Add("UserName", UserName);   
            MemberCookies.Values.Add("M_type", myread["m_type"].ToString());
            MemberCookies.Values.Add("Valicate", Valicate.Member_Key(UserName, myread["m_type"].ToString()));
            Response.AppendCookie(MemberCookies);                    
            //修改用户的最后登录时间
            Update_Member(UserName);
            //跳转
            if (UrlRewrite=="1")
            {
            Response.Write("<script>location.href='/"+ScriptText(P_Language)+"/member/index.html'</script>");           
            }
            else
            {
            Response.Write("<script>location.href='/member/index.aspx?language="+ScriptText(P_Language)+"'</script>");           
            }
		    }
		    }
		    else
		    {
		    P1.Visible=false;		    
		    P2.Visible=true;
		    Error_Info="对不起，用户名或密码错误，请返回重新登陆。";                      
		    }		          	    
		    }
		}
		
		public void Update_Member(string UserName)
		{		
            // DateTime.Now.ToString uses the server's current culture format, and the result is
            // stored as a quoted text literal.
            string TheTime=System.DateTime.Now.ToString();   
            string MyConnStr="update member set lastdate='" + TheTime + "' where username=?";                   
            OleDbCommand myCommand = new OleDbCommand(MyConnStr,conn); 
            myCommand.Parameters.AddWithValue("@username", UserName ?? "");
            myCommand.ExecuteNonQuery();                      
      }	     
	    
	    public string Get_Url(string Type)
	    {
	    // Reads the language from the query string itself, the same source as P_Language.
	    string Language1 = Request.QueryString["language"];
        switch (UrlRewrite)
        {
        case "1":
        return "/" + Language1 + "/member/" + Type + ".html";
        default:
        return "/member/index.aspx?type=" +  Type + "&language=" + Language1;
        }
	    }
	    
        public string Get_TypeName(int Id)
	    {
	    string ChkMember;
        ChkMember = "select * from member_type where id="+Id;
        OleDbCommand MyCmd = new OleDbCommand(ChkMember,conn);
        OleDbDataReader MyReader = MyCmd.ExecuteReader(); 
        if (MyReader.Read())
        {
        return MyReader["m_type"].ToString(); 
        }
        else
        {
        return "普通会员"; 
        }               
	    }		

	    private string Unescape(string Url)
	    {
       // Decodes only %3F, %23 and %26; for example "list.aspx%3Fid=1%26p=2" becomes
       // "list.aspx?id=1&p=2". A null argument throws.
       return Url.Replace("%3F","?").Replace("%23","#").Replace("%26","&");	        
	    }
	    //写入脚本字符串中的文本
	    private static string ScriptText(string Text)
	    {
	    // Null becomes an empty string; JavaScriptStringEncode escapes quotes and backslashes so
	    // the text cannot close the quoted script string.
	    return HttpUtility.JavaScriptStringEncode(Text ?? "");
	    }
	    //判断是否是本站的http地址
	    private bool IsLocalUrl(string Url)
	    {
	    Uri Target;
	    // Relative addresses are resolved against the current request, so "/member/index.aspx"
	    // passes, while "//other.example/x" resolves to another host and fails.
	    if (Url == null || !Uri.TryCreate(Request.Url, Url, out Target)) return false;
	    // The host is compared without case, and the port is not compared.
	    return (Target.Scheme == Uri.UriSchemeHttp || Target.Scheme == Uri.UriSchemeHttps) && string.Equals(Target.Host, Request.Url.Host, StringComparison.OrdinalIgnoreCase);
	    }
	    //判断是否是数字
	    private bool IsNum(string str)
	    {
		// Digit-only test: true only for a non-empty string of 0 to 9.
		string t="1234567890";                     
                if (str == "" || str==null) {
                  return false;
                }
                for(int i = 0; i < str.Length; i++) {
                  if (t.IndexOf(str[i]) == -1) {
                    return false; //不为特定字符返回false
                  }
                }
                return true;
	    }	
	}
}
