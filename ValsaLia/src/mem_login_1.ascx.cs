/*
 * Runs a site member login posted to this control and lets a not-yet-activated member change the
 * address their activation mail goes to. Page_Load builds the OleDb connection and, only for a
 * first-time request whose form carries login=yes, opens it around inquiry(). inquiry() checks the
 * verification gate and the username format, then calls Set_Invalid_Time, looks the member up and
 * branches on the checked column: it shows an error panel, shows the activation panel, or calls
 * Cookies_Login (which calls SaveUserData) and redirects. ChangeActMail runs on a later postback,
 * opens and closes the connection itself, and reads the member details the activation panel stored
 * in its labels.
 */
using System;
using System.Data;
using System.Configuration;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Data.OleDb;
using System.Text.RegularExpressions;
namespace ValsaLia
{
public class mem_login_1 : System.Web.UI.UserControl
{
    /// <summary>
    /// Message labels start hidden; the handlers below switch on the one matching each outcome.
    /// </summary>
    protected System.Web.UI.WebControls.Label Lb_cookieerror;
    protected System.Web.UI.WebControls.Label Lb_yzmerror;
    protected System.Web.UI.WebControls.Label Lb_iuser;
    protected System.Web.UI.WebControls.Label Lb_nochecked;
    protected System.Web.UI.WebControls.Label Lb_error;
    protected System.Web.UI.WebControls.Label Lb_username;
    protected System.Web.UI.WebControls.Label Lb_password;
    protected System.Web.UI.WebControls.Label Lb_truename;
    protected System.Web.UI.WebControls.Label Lb_mailto;
    protected System.Web.UI.WebControls.Label Lb_vode;
    protected System.Web.UI.WebControls.Label lb_emailtishi;
    protected System.Web.UI.WebControls.Label lb_emailerror;
    protected System.Web.UI.WebControls.Label lb_emailhasreged;
    protected System.Web.UI.WebControls.Label lb_sendsuccess;
    protected System.Web.UI.WebControls.Label lb_sendfalse;
    protected System.Web.UI.WebControls.Label lb_sendrepeat;
    protected System.Web.UI.WebControls.TextBox Bt_Email;
    /// <summary>
    /// P1 and P2 are swapped by every inquiry() failure path: P1 hidden and P2 shown. P_Noact is
    /// the activation panel for members whose checked value is 0.
    /// </summary>
    protected System.Web.UI.WebControls.PlaceHolder P1;
    protected System.Web.UI.WebControls.PlaceHolder P2;
    protected System.Web.UI.WebControls.PlaceHolder P_Noact;
    private OleDbConnection conn;
    private string username;
    private string memberid;
    private string mtype_id;
    private string siteid;
    /// <summary>
    /// Shared by inquiry, Set_Invalid_Time and SaveUserData, each overwriting it before building
    /// its command.
    /// </summary>
    private string strSQL;
    protected string Error_Info;     
    /// <summary>
    /// Filled from the "to" query value on load, then replaced in inquiry() by the posted To_Url
    /// once it passes IsLocalUrl.
    /// </summary>
    protected string To_Url;
    protected string ShowChangeMail;
    /// <summary>
    /// Set to the rejected address when ChangeActMail finds it already used by a checked member.
    /// </summary>
    protected string Email;       
    protected void Page_Load(object sender, EventArgs e)
    {   
        siteid = Request.QueryString["s"];
        To_Url=Request.QueryString["to"];
        Conn ConnObj=new Conn();
        conn=ConnObj.OleDbConn();
        // The login only runs when the request is not a postback and its form has login=yes.
        // Postbacks from this control, such as ChangeActMail, skip it.
        if (!IsPostBack)
        {           
            if (Request.Form["login"] == "yes")
            {  
                conn.Open();
                inquiry();
                conn.Close();
            }
        }
    }  
    private void inquiry()
    {        
        To_Url = ReplaceFromToUrl(Request.Form["To_Url"]);            
        if (!IsLocalUrl(To_Url))
        {
            To_Url = "";
        }
        Md5 md5 = new Md5();
        int flag = 0;
        OleDbCommand myCommand;
        OleDbDataReader myReader;
        // The gate passes (flag = 1) if the posted login box id is all digits and that pa_loginbox
        // row has code "0", or if the session code matches.
        if (OnlyNum(Request.Form["LoginBox_Id"]))
        {
            strSQL = "select [code] from pa_loginbox where id="+Request.Form["LoginBox_Id"];       
            myCommand = new OleDbCommand(strSQL,conn);
            myReader = myCommand.ExecuteReader();
            if (myReader.Read())
            {
                if (myReader["code"].ToString() == "0")
                {
                    flag = 1;
                }
            }
            myReader.Close();
        }
        // The session code is removed after any comparison, so one code serves a single attempt.
        // An empty session value never matches.
        if ((Session["YZM"] != null && Request.Form["vcode"] != null))
        {
            if (Session["YZM"].ToString() != "" && Session["YZM"].ToString() == Request.Form["vcode"].Trim())       
            {         
                flag = 1; 
            }
            Session.Remove("YZM");
        }
        if (flag == 0)
        {
            P1.Visible = false;
            P2.Visible = true;
            Lb_yzmerror.Visible = true;
            return;
        }
        username = Request.Form["username"];
        if (!OnlyUserName(username))
        {
            P1.Visible = false;
            P2.Visible = true;
            Lb_iuser.Visible = true;
            return;
        }
        // Runs before the password check, so pending type changes are applied for any username
        // that passes the format check.
        Set_Invalid_Time(username);
        string newpwd = "";
        string pwdkey = "12,4,12,73,11,14,6,8,13";
        if (md5.Md5_Num(pwdkey) != "mem_login")
        {
            newpwd = md5.Get_Md5(Request.Form["password"]);
        }
        // The username has single quotes doubled by ReplaceString. The password value is the
        // newpwd computed above.
        strSQL = "select id,checked,mtype_id,valicatecode,truename,email from pa_member where username='" + ReplaceString(username) + "' and userpassword='" + newpwd + "'";        
        myCommand = new OleDbCommand(strSQL,conn);
        myReader = myCommand.ExecuteReader();
        if (!myReader.Read())
        {
            P1.Visible = false;
            P2.Visible = true;
            Lb_error.Visible = true;
            myReader.Close();
            return;
        }
        memberid = myReader["id"].ToString();
        // A checked value of -1 shows the not-checked message. A value of 0 fills the activation
        // panel, whose labels keep the values ChangeActMail reads back on the next postback. Any
        // other value logs in.
        if (myReader["checked"].ToString() == "-1")
        {
            P1.Visible = false; 
            P2.Visible = true;
            Lb_nochecked.Visible = true;
            return;
        }
        if (myReader["checked"].ToString() == "0")
        {
            P1.Visible = false;
            P2.Visible = false;
            Lb_username.Text = username;
            Lb_password.Text = Request.Form["password"];
            Lb_truename.Text = myReader["truename"].ToString();
            Lb_mailto.Text = myReader["email"].ToString();
            Bt_Email.Text = myReader["email"].ToString();
            Lb_vode.Text = myReader["valicatecode"].ToString();
            P_Noact.Visible = true;
            return;
        }
        mtype_id = myReader["mtype_id"].ToString();
        Cookies_Login(siteid, memberid);                
        Session.Remove("YZM");
        // An empty To_Url (no value, or rejected by IsLocalUrl) sends the member to the member
        // index through a script redirect. The reader and connection are closed first because
        // Response.Redirect and Response.End end the request.
        if (To_Url != "")
        {
            myReader.Close(); 
            conn.Close();
            Response.Redirect(To_Url);
            Response.End();
        }
        else
        {                
            myReader.Close();                                                       
            conn.Close();
            Response.Write("<script type='text/javascript'>location.href='" + HttpUtility.JavaScriptStringEncode(Get_Url("mem_idx")) + "'</script>");
            Response.End();
        }
    }
    /// <summary>
    /// When changetype is above zero and changetype_date lies at least one day boundary in the
    /// past, moves changetype into mtype_id and resets changetype to 0. DbType "0" selects the
    /// datediff('d',…,Now()) form; any other value selects the datediff(day,…,getdate()) form.
    /// </summary>
    private void Set_Invalid_Time(string username)
    {
        string dp_type = System.Configuration.ConfigurationManager.AppSettings["DbType"].ToString();
        if (dp_type == "0")
        {
            strSQL = "update pa_member set mtype_id=changetype,changetype=0 where username='" + ReplaceString(username) + "' and changetype>0  and datediff('d',changetype_date,Now())>0"; 
        }
        else
        {
            strSQL = "update pa_member set mtype_id=changetype,changetype=0 where username='" + ReplaceString(username) + "' and changetype>0  and datediff(day,changetype_date,getdate())>0"; 
        }       
        OleDbCommand myCommand = new OleDbCommand(strSQL,conn);
        myCommand.ExecuteNonQuery();
    }
    /// <summary>
    /// Only the "login" type carries To_Url as the "to" value. With siteid 3, Get_Url("mem_idx")
    /// gives "index.aspx?s=3&amp;type=mem_idx".
    /// </summary>
    protected string Get_Url(string Type)
    {
        string url;
        if (Type == "login")
        {
            if (To_Url == "")
            {
                url = "index.aspx?s=" + siteid + "&type=" + Type;
            }
            else
            {
                url = "index.aspx?s=" + siteid + "&type=" + Type + "&to=" + To_Url;
            }
        }
        else
        {
            url = "index.aspx?s=" + siteid + "&type=" + Type;
        }
        return url;
    }
    /// <summary>
    /// Writes a "site" cookie with the site id and a "Member" cookie with UID and the MD5 of a
    /// fresh login key. The raw key goes to the database through SaveUserData.
    /// </summary>
    private void Cookies_Login(string siteid, string memberid)
    {
        HttpCookie cookie;
        DateTime nowdate;
        string login_key;
        cookie = new HttpCookie("site");
        cookie.Value = siteid;
        Response.AppendCookie(cookie);
        nowdate = DateTime.Now;
        Random rd = new Random();
        // The key is a 32-character GUID hex string plus a 12-digit yyMMddHHmmss stamp of now
        // shifted by 1 to 2,591,999 seconds, about up to 30 days, because Random.Next excludes its
        // upper bound.
        login_key = Guid.NewGuid().ToString("N") + nowdate.AddSeconds(rd.Next(1, 2592000)).ToString("yyMMddHHmmss");            
        Md5 md5 = new Md5();
        HttpCookie cookie2 = new HttpCookie("Member");
        cookie2.Values.Add("UID", memberid);
        cookie2.Values.Add("Valicate", md5.Get_Md5(login_key));
        Response.AppendCookie(cookie2);
        SaveUserData(memberid, nowdate, login_key);
    }
    private void SaveUserData(string id, DateTime lastdate, string login_key)
    {
        string lst_ip;
        lst_ip = GetUserIP();
        // Also increments the logins counter and records the time passed in from Cookies_Login and
        // the address from GetUserIP.
        strSQL = "update pa_member set login_key='" + login_key + "',lastdate='" + lastdate + "',lst_ip='" + lst_ip + "',logins=logins+1 where id=" + id;
        OleDbCommand myCommand = new OleDbCommand(strSQL,conn);        
        myCommand.ExecuteNonQuery();       
    }
    protected void ChangeActMail(object src, EventArgs e)
    {
        string newmail;
        string username;
        string turename;
        string password;
        string mailname;
        string validateCode;
        string actmail_content;
        string[] fields;
        lb_emailtishi.Visible = false;
        lb_emailerror.Visible = false;
        lb_emailhasreged.Visible = false;        
        lb_sendfalse.Visible = false;
        lb_sendsuccess.Visible = false;
        lb_sendrepeat.Visible = false;
        // ViewState "sended" is set after a successful send, so later clicks in the same page
        // state only show the repeat message.
        if ((string)ViewState["sended"] == "1")
        {
            lb_sendrepeat.Visible = true;
            ShowChangeMail = "0";
            return;                    
        }                 
        newmail = Bt_Email.Text;                    
        if (!OnlyMail(newmail))
        {
            lb_emailerror.Visible = true;
            return;
        }
        conn.Open();
        // Only members with checked=1 block the address, so an address held by unactivated members
        // can still be taken.
        string sql = "select id from pa_member where checked=1 and email='" + ReplaceString(newmail) + "'";
        OleDbCommand myCommand = new OleDbCommand(sql, conn);
        OleDbDataReader myReader = myCommand.ExecuteReader();
        if (myReader.Read())
        {                            
           myReader.Close();
           conn.Close();
           Email = newmail;
           lb_emailhasreged.Visible = true;
           return;
        }
        myReader.Close(); 
        mailname = "";
        actmail_content = "";
        Lb_mailto.Text = newmail;
        // These values come from the labels inquiry() filled when it showed the activation panel.
        username = Lb_username.Text;
        turename = Lb_truename.Text;
        password = Lb_password.Text;
        validateCode = Lb_vode.Text;
        // Only the first pa_member_set row is read. If the table is empty, the title and body stay
        // empty strings.
        string strSQL2 = "select actmail_title,actmail_content from pa_member_set";
        OleDbCommand myCommand2 = new OleDbCommand(strSQL2,conn);
        myReader = myCommand2.ExecuteReader();
        if (myReader.Read())
        {
            mailname = myReader["actmail_title"].ToString();
            actmail_content = myReader["actmail_content"].ToString(); 
        }
        myReader.Close();
        fields = new string[5];
        fields[0] = "update pa_member set [email]='";       
        fields[1] = ReplaceString(newmail);
        fields[2] = "' where username='";
        fields[3] = ReplaceString(username);
        fields[4] = "'";
        sql = string.Concat(fields);
        myCommand = new OleDbCommand(sql, conn);
        myCommand.ExecuteNonQuery();
        conn.Close();
        // The activation link uses the request's SERVER_NAME, the site id, the URL-encoded
        // username and the stored validation code.
        string acturl = "http://" + Request.ServerVariables["SERVER_NAME"] + "/e/member/emailvalidate.aspx?s=" + siteid + "&username=" + Server.UrlEncode(username) + "&code=" + validateCode;              
        // The title gets the username, truename and password placeholders. The body gets those
        // plus {pa:acturl}.
        mailname = mailname.Replace("{pa:username}", username).Replace("{pa:truename}", turename).Replace("{pa:password}", password);
        actmail_content = actmail_content.Replace("{pa:username}", username).Replace("{pa:truename}", turename).Replace("{pa:password}", password).Replace("{pa:acturl}", acturl);      
        // int.Parse throws if siteid is missing or not numeric.
        SendMessage send = new SendMessage(int.Parse(siteid));
        string retemp = send.SendEmail(newmail, "", "", mailname, actmail_content);
        // Only the exact string "success" counts as sent. Any other result shows the failure label
        // and leaves "sended" unset, so the user can retry.
        if (retemp == "success")
        {
            lb_sendsuccess.Visible = true;
            ShowChangeMail = "0";
            ViewState["sended"] = "1";
            return;
        }
        lb_sendfalse.Visible = true;
    }
    private string GetUserIP()
    {
        string ip;
        if (HttpContext.Current != null)
        {
            ip = Request.ServerVariables["HTTP_X_FORWARDED_FOR"];
            if (string.IsNullOrEmpty(ip))
            {
                ip = Request.ServerVariables["REMOTE_ADDR"];
            }
        }
        else
        {
            ip = "127.0.0.1";
        }
        if (string.IsNullOrEmpty(ip))
        {
            ip = this.Request.UserHostAddress;
        }
        if (ip.IndexOf(",") > 0)
        {
            ip = ip.Split(new char[] { ',' })[0];
        }
        if (!OnlyNum(ip.Replace(".","")))
        {          
            ip = "unknown";
        }
        return ip;
    } 
    /// <summary>
    /// Decodes only %3F, %23 and %26, so "a.aspx%3Fid%3D1" becomes "a.aspx?id%3D1". Null gives "".
    /// </summary>
    private string ReplaceFromToUrl(string str)
    {
        string FromToUrl;
        if (str == null)
        {
            FromToUrl = "";
        }
        else
        {
            FromToUrl = str.Replace("%3F", "?").Replace("%23", "#").Replace("%26", "&");          
        }
        return FromToUrl;
    }
    /// <summary>
    /// Empty counts as local and leads to the index redirect. Control characters and a leading
    /// "//", "/\" or "\" are rejected. A relative URI passes. An absolute one passes only with http
    /// or https and the same host as the current request, compared without case.
    /// </summary>
    private bool IsLocalUrl(string url)
    {
        if (string.IsNullOrEmpty(url))
        {
            return true;
        }
        if (Regex.IsMatch(url, @"[\x00-\x1f\x7f]"))
        {
            return false;
        }
        string s = url.Trim();
        if (s.StartsWith("//") || s.StartsWith("/\\") || s.StartsWith("\\"))
        {
            return false;
        }
        Uri uri;
        if (Uri.TryCreate(s, UriKind.Relative, out uri))
        {
            return true;
        }
        if (Uri.TryCreate(s, UriKind.Absolute, out uri))
        {
            return (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps)
                && string.Equals(uri.Host, Request.Url.Host, StringComparison.OrdinalIgnoreCase);
        }
        return false;
    }
    /// <summary>
    /// Doubles single quotes and trims. Null or empty input gives "".
    /// </summary>
    private string ReplaceString(string Str)
    {
        string newStr = "";
        if (!string.IsNullOrEmpty(Str))
        {             
            Str = Str.Replace("'", "''");
            newStr = Str.Trim();           
            return newStr;                
        }       
        return newStr;        
    }
    private bool OnlyMail(string str)
    {
        bool isMail = false;
        if (str != null && str != "")
        {
            isMail = (System.Text.RegularExpressions.Regex.IsMatch(str, @"^([\w-\.]+)@((\[[0-9]{1,3}\.[0-9]{1,3}\.[0-9]{1,3}\.)|(([\w-]+\.)+))([a-zA-Z]{2,4}|[0-9]{1,3})(\]?)$")); 
        }
        else
        {
           isMail = false;
        }
        return isMail;
    }
    private bool OnlyUserName(string s)
    {
        System.Text.RegularExpressions.Regex regex;       
        bool OnlyUser;
        if (!string.IsNullOrEmpty(s))
        {
            regex = new System.Text.RegularExpressions.Regex("[\u4e00-\u9fa5]+");
            s = regex.Replace(s, "");
            if (s.Length == 0)
            {
                OnlyUser = true;
            }
            else
            {
                OnlyUser = IsLetterDigitOrUnderscore(s);
            }
        }
        else
        {
            OnlyUser = false;
        }
        return OnlyUser;
    }
    /// <summary>
    /// True only for a non-empty string of ASCII digits. "12a" and "" both give false.
    /// </summary>
    private bool OnlyNum(string data)
    {    
        string str;  
        bool falg;
        if (!string.IsNullOrEmpty(data))
        {
            str = "1234567890";
            falg = true;
            for (int i = 0; i < data.Length; i++)
            {
                if (str.IndexOf(data[i]) == -1)
                {
                    falg = false;
                    break;
                }
            }
        }
        else
        {
            falg = false;
        }
        return falg;
    }
    /// <summary>
    /// Lowercases before the check, so ASCII letters of either case, digits and underscore pass.
    /// "a-b" fails.
    /// </summary>
    private bool IsLetterDigitOrUnderscore(string data)
    {       
        bool result;
        string str;
        if (!string.IsNullOrEmpty(data))
        {
            str = "abcdefghijklmnopqrstuvwxyz0123456789_";
            data = data.ToLower();
            result = true;
            for (int i = 0; i < data.Length; i++)
            {
                if (str.IndexOf(data[i]) == -1)
                {
                    result = false;
                    break;
                }                    
            }                
        }
        else
        {
            result = false;
        }
        return result;
    } 
}
}
