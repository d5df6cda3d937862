/*
 * Renders a member login box configured by the login_box row that the id query-string value names.
 * Page_Load opens one connection in conn, runs Get_Data, and closes the connection in a finally
 * block, even when Get_Data ends the response or throws. Get_Data fills public fields for the
 * markup from the row and, when a Member cookie exists, resolves the member's type name through
 * Get_TypeName on the same connection. It then chooses a placeholder pair from the row's style and
 * the presence of the cookie. Get_Url builds member-area links from P_Language and the UrlRewrite
 * setting.
 */
using System;
using System.Configuration;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Data.OleDb; //OleDb数据库专用 
namespace ValsaLia
{
    public partial class loginbox : System.Web.UI.Page
    {
        public PlaceHolder P1;
        public PlaceHolder P1_Logined;
        public PlaceHolder P2;
        public PlaceHolder P2_Logined;

        /// <summary>
        /// Public so that the page markup can read these values after Get_Data has filled them from
        /// the login_box row.
        /// </summary>
        public string  LoginName;
        public string  Allow_Login;
        public string  ToUrl;
        public string  BackUrl;
        public string  ShowReg;
        
        public string UserName;
        public string UserType;
        
        public string Id;
        public string P_Language;
        
        
        public string Show_Code;

        
        OleDbConnection conn;
   
        public void Page_Load(Object sender, EventArgs e)
        {
             Conn xl1 = new Conn();
 		    string constr = xl1.Constr();
				
		    conn = new OleDbConnection(constr);
    	    Id = Request.QueryString["id"];
     	    conn.Open();   
      	    try
      	    {
      	        Get_Data();
      	    }
      	    finally
      	    {
      	        conn.Close();
      	    }
        }                                   
        
        public void Get_Data()
        {
            // A missing or non-digit id ends the response before any query runs.
            if (!IsNum(Id)) 
            {
                Response.End() ;               
            }
            else
            {  
                if (Request.Cookies["Member"]!=null)
                {
                    UserName = Request.Cookies["Member"].Values["UserName"].ToString();
                    // M_type must parse as an integer; Get_TypeName runs on conn before the
                    // login_box reader is opened.
                    UserType = Get_TypeName(int.Parse(Request.Cookies["Member"].Values["M_type"].ToString()));                           
                }
                
            	int ID=int.Parse(Id);
                //以下是对连接数据数据库操作
                string MyConnStr="select * from login_box where id=" + ID;
                OleDbCommand myCommand = new OleDbCommand(MyConnStr,conn); 
                OleDbDataReader myReader = myCommand.ExecuteReader();			    
		
		   	    if(myReader.Read())
		   	    {
		   	        P_Language=myReader["planguage"].ToString();	
		   	        LoginName=myReader["login_name"].ToString();	
		   	        Show_Code=myReader["code"].ToString();	
		   	        Allow_Login=myReader["allow"].ToString();	
		   	        ToUrl=myReader["tourl"].ToString();	
		   	        BackUrl=myReader["backurl"].ToString();
		   	        ShowReg=myReader["showreg"].ToString();
		   	        // A style of "0" uses the P1 pair and any other value uses the P2 pair; in
		   	        // each pair the plain form shows without a Member cookie and the logged-in
		   	        // view shows with one.
		   	        if (myReader["style"].ToString()=="0")
		   	        {
		   	            if (Request.Cookies["Member"] == null)
		   	            {
		   	                P1.Visible = true;
		   	                P1_Logined.Visible = false;
		   	            }
		   	            else
		   	            {
		   	                P1.Visible =false;
		   	                P1_Logined.Visible =true; 
		   	            }
		   	        }
		   	        else
		   	        {
		   	            if (Request.Cookies["Member"] == null)
		   	            {
		   	                P2.Visible = true; 
		   	                P2_Logined.Visible = false; 
		   	            }
		   	            else
		   	            {
		   	                P2.Visible = false; 
		   	                P2_Logined.Visible = true; 
		   	            }
		   	        }		   	   
		   	    }
           }	    
        } 
        public string Get_TypeName(int Id)
	    {
	    string ChkMember;
        ChkMember = "select * from member_type where id=" + Id;
        OleDbCommand MyCmd = new OleDbCommand(ChkMember,conn);
        OleDbDataReader MyReader = MyCmd.ExecuteReader(); 
        if (MyReader.Read())
        {
        return MyReader["m_type"].ToString(); 
        }
        else
        {
        // Fallback type name used when no member_type row has that id.
        return "普通会员"; 
        }               
	    }
	              	    	  	    	    	    	 

	    public string Get_Url(string Type)
	    {
        // A missing UrlRewrite setting makes ToString throw on null.
        string UrlRewrite=ConfigurationManager.AppSettings["UrlRewrite"].ToString();
        switch (UrlRewrite)
        {
        // Example with P_Language "cn" and Type "info": "/cn/member/info.html" when rewriting is
        // on, otherwise "/member/index.aspx?type=info&language=cn".
        case "1":
        return "/" + P_Language + "/member/" + Type + ".html";
        default:
        return "/member/index.aspx?type=" + Type +"&language=" + P_Language;
        }
	    }       
	    //判断是否是数字
	    public bool IsNum(string str)
	    {
		// Same digit-only test as the page classes: true only for a non-empty string of 0 to 9.
		string t="0123456789";                     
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
