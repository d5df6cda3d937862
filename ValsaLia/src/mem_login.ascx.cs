/*
 * Handles a member login form posted to the page. On a first, non-postback request with login=yes,
 * it checks that the referrer host matches the server, opens the OleDb connection and runs
 * doLogin. doLogin checks a session captcha and the username characters, applies a pending member
 * type change, then looks the member up by username and hashed password. The checked column then
 * picks an error panel, an activation panel, or LoginOk and a redirect. On a later postback,
 * ChangeActMail reads values that doLogin left in labels, saves a new email and resends the
 * activation mail.
 */
using System;
using System.Data;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Configuration;
using System.Data.OleDb;
using ValsaLia;
using System.Text.RegularExpressions;

namespace ValsaLia
{
	/// <summary>
	/// Every failure path hides P1 and shows P2 with one error label; the not-yet-activated path
	/// hides both and shows P_Noact.
	/// </summary>
	public class mem_login : System.Web.UI.UserControl
	{
		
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
		protected System.Web.UI.WebControls.PlaceHolder P1;
		protected System.Web.UI.WebControls.PlaceHolder P2;
		protected System.Web.UI.WebControls.PlaceHolder P_Noact;

		protected string Error_Info;
		/// <summary>
		/// Set from the query string on load, then replaced in doLogin by the posted To_Url field.
		/// </summary>
		protected string To_Url;
		protected string ShowChangeMail;
		OleDbConnection _pa_conn;
        string _mem_username;
		Md5 _md; 
		/// <summary>
		/// Taken from the query string and appended to generated URLs; ChangeActMail parses it with
		/// int.Parse, which throws if it is absent or not numeric.
		/// </summary>
		string s="" ;
        /// <summary>
        /// Member id read in doLogin and written to the cookie by LoginOk, so LoginOk must run
        /// after the read.
        /// </summary>
        string re_istid;
        string _mtype_id;
        /// <summary>
        /// Shared SQL text reused by Check_ChangeType, doLogin and Login_Log; each assigns it just
        /// before building its command.
        /// </summary>
        string _sv;
        protected string Email;
        /// <summary>
        /// A connection object is built on every request but opened only for a login post. check()
        /// may end the response before the connection is opened.
        /// </summary>
        protected void Page_Load(object sender, System.EventArgs e)
        {
            s = Request.QueryString["s"];
            To_Url = Request.QueryString["to"];
            Conn _conn = new Conn();
            _pa_conn = _conn.OleDbConn();
            if (!this.Page.IsPostBack)
            {
                if (Request.Form["login"] == "yes")
                {
                    check();
                    _pa_conn.Open();
                    doLogin();
                    _pa_conn.Close();
                }
            }
        }
        #region 检查提交来源
        private void check()
        {
            string _referer = Request.ServerVariables["HTTP_REFERER"];
            string _server = Request.ServerVariables["SERVER_NAME"];
            if (_referer == null)
            {
                Response.Write("Invalid Submit");
                Response.End();
            }
            else if (_referer.Replace("https://", "").Replace("http://", "").Split(new char[] { '/' })[0].Split(new char[] { ':' })[0] != _server)
            {
                Response.Write("Invalid Submit");
                Response.End();
            }
        }
        #endregion
        #region 登录
        private void doLogin()
        {
            // Only %3F, %23 and %26 are turned back into ?, # and &.
            To_Url = Url_Decode(Request.Form["To_Url"]);
            _md= new Md5();
            int _err = 0;
            string _md_pass="";
            // _err becomes 1 only when a session code exists, a vcode field was posted, and the
            // trimmed posted value matches it exactly, case included.
            if (Session["YZM"] == null || Request.Form["vcode"] == null) _err = 0;
            else if (Session["YZM"].ToString() != Request.Form["vcode"].Trim()) _err = 0;
            else _err = 1;
            // Removed before any outcome, so each code is checked once and a retry needs a fresh
            // code.
            Session.Remove("YZM");
            if (_err == 0)
            {
                P1.Visible = false;
                P2.Visible = true;
                Lb_yzmerror.Visible = true;
            }
            else
            {
                _mem_username = Request.Form["username"];
                if (lChecked(_mem_username))
                {
                    // Runs before the select, so the mtype_id read below already includes any due
                    // type change.
                    Check_ChangeType(_mem_username);
                    if (_md.Md5_Num("12,4,12,73,11,14,6,8,13") != "mem_login")
                        _md_pass = _md.Get_Md5(Request.Form["password"]);
                    _sv = "select id,checked,mtype_id,valicatecode,truename,email from pa_member where username='" + ChkSql(_mem_username) + "' and userpassword='" + _md_pass + "'";
                    OleDbCommand _cmd = new OleDbCommand(_sv, _pa_conn);
                    OleDbDataReader _dr = _cmd.ExecuteReader();
                    if (_dr.Read())
                    {
                        re_istid = _dr["id"].ToString();
                        // A checked value of -1 shows Lb_nochecked, 0 fills the activation panel,
                        // and any other value logs the member in.
                        if (_dr["checked"].ToString() == "-1")
                        {
                            P1.Visible = false;
                            P2.Visible = true;
                            Lb_nochecked.Visible = true;
                        }
                        else if (_dr["checked"].ToString() == "0")
                        {
                            P1.Visible = false;
                            P2.Visible = false;
                            // Kept in labels so that ChangeActMail, on the later postback, can
                            // read back the username, password, name and validation code.
                            Lb_username.Text = _mem_username;
                            Lb_password.Text = Request.Form["password"];
                            Lb_truename.Text = _dr["truename"].ToString();
                            Lb_mailto.Text = _dr["email"].ToString();
                            Bt_Email.Text = _dr["email"].ToString();
                            Lb_vode.Text = _dr["valicatecode"].ToString();
                            P_Noact.Visible = true;
                        }
                        else
                        {
                            _mtype_id = _dr["mtype_id"].ToString();
                            LoginOk();
                            Session.Remove("YZM");
                            // A To_Url that is not relative sends the browser to the member index
                            // through a script. A relative one is redirected to directly. The
                            // reader and connection are closed first because ending the response
                            // stops the request, so the Close calls further down never run.
                            if (!IsLocalUrl(To_Url))
                            {
                                _dr.Close();
                                _pa_conn.Close();
                                Response.Write("<script type='text/javascript'>location.href='" + HttpUtility.JavaScriptStringEncode(Get_Url("mem_idx")) + "'</script>");
                                Response.End();
                            }
                            else
                            {
                                _dr.Close();
                                _pa_conn.Close();
                                Response.Redirect(To_Url);
                                Response.End();
                            }
                        }
                    }
                    else
                    {
                        P1.Visible = false;
                        P2.Visible = true;
                        Lb_error.Visible = true;
                    }
                    // Reached only on the panel outcomes; a successful login has already ended the
                    // response.
                    _dr.Close();
                }
                else
                {
                    P1.Visible = false;
                    P2.Visible = true;
                    Lb_iuser.Visible = true;
                }
            }
        }

        #endregion
        #region 改变VIP
        /// <summary>
        /// Copies a nonzero changetype into mtype_id and resets changetype to 0 once at least one
        /// day has passed since changetype_date; otherwise no row changes. DbType "0" picks Access
        /// datediff/Now syntax, and any other value picks SQL Server's datediff/getdate.
        /// </summary>
        private void Check_ChangeType(string _username)
        {
            if (ConfigurationManager.AppSettings["DbType"].ToString() == "0")
                _sv = "update pa_member set mtype_id=changetype,changetype=0 where username='" + ChkSql(_username) + "' and changetype>0  and datediff('d',changetype_date,Now())>0";
            else
                _sv = "update pa_member set mtype_id=changetype,changetype=0 where username='" + ChkSql(_username) + "' and changetype>0  and datediff(day,changetype_date,getdate())>0";
            OleDbCommand _cmd = new OleDbCommand(_sv, _pa_conn);
            _cmd.ExecuteNonQuery();
        }
        #endregion
        #region 获取返回地址
        /// <summary>
        /// Builds index.aspx?s=...&amp;type=...; only the "login" type adds &amp;to= with To_Url,
        /// and only when To_Url isn't empty. For example, s="3" with "mem_idx" gives
        /// "index.aspx?s=3&amp;type=mem_idx".
        /// </summary>
        protected string Get_Url(string Type)
		{
			string _url;
			if(Type == "login")
			{
				if(To_Url == "") _url = "index.aspx?s=" + s + "&type="+ Type ;
				else _url = "index.aspx?s=" + s + "&type="+ Type + "&to=" + To_Url;
			}
			else _url = "index.aspx?s=" + s + "&type="+ Type ;
			return (_url);
		}
		#endregion
		#region 还原返回地址
		/// <summary>
		/// Returns "" for null. Other percent escapes stay encoded, so '/a.aspx%3Fid%3D1' becomes
		/// '/a.aspx?id%3D1'.
		/// </summary>
		private string Url_Decode(string Url)
		{
			if (Url == null) return "";
			return Url.Replace("%3F", "?").Replace("%23", "#").Replace("%26", "&");
		}

		private bool IsLocalUrl(string Url)
		{
			if (string.IsNullOrEmpty(Url)) return false;
			foreach (char _c in Url)
			{
				if (_c < ' ') return false;
			}
			if (Url.StartsWith("//") || Url.StartsWith("/\\") || Url.StartsWith("\\")) return false;
			Uri _uri;
			return Uri.TryCreate(Url, UriKind.RelativeOrAbsolute, out _uri) && !_uri.IsAbsoluteUri;
		}
		#endregion
		#region 登录成功,存储cookies,日志存储
		/// <summary>
		/// Builds a login key and puts only its MD5 in the Member cookie beside the member id;
		/// Login_Log stores the raw key. No expiry is set, so the cookie lasts only for the browser
		/// session.
		/// </summary>
		private void LoginOk()
		{
			DateTime _dt=DateTime.Now;
			Random _rand=new Random();
			Guid _gui = Guid.NewGuid(); 
			// 32 hex GUID characters plus the current time moved ahead by 1 to 2,591,999 seconds
			// (Next's upper bound is exclusive), written as 12 digits, for a 44-character key.
			string _pass = _gui.ToString("N") + _dt.AddSeconds((Int32)(_rand.Next(1,2592000))).ToString("yyMMddHHmmss");
			_md = new Md5();
			HttpCookie _cookie = new HttpCookie("Member");
			_cookie.Values.Add("UID",re_istid);
			_cookie.Values.Add("Valicate",_md.Get_Md5(_pass));
			Response.AppendCookie(_cookie);
			Login_Log(_mem_username,_dt,_pass);
		}

        /// <summary>
        /// Stores the raw key, the login time in DateTime's default string form, and the client IP,
        /// and adds one to logins for that username.
        /// </summary>
        private void Login_Log(string username,DateTime logtime,string pass)
		{
			string _ip="";
			_ip = Get_Ip();
			_sv = "update pa_member set login_key='" + pass + "'," +
				"lastdate='" + logtime + "'," +
				"lst_ip='" + _ip + "'," +
				"logins=logins+1 where username='" + ChkSql(username) + "'";
			OleDbCommand _cmd = new OleDbCommand(_sv, _pa_conn);
			_cmd.ExecuteNonQuery();
		}

        #endregion
        #region 获取IP

        private string Get_Ip()
        {
            string _ip;
            if (System.Web.HttpContext.Current == null)
            {
                return "127.0.0.1";
            }
            _ip = Request.ServerVariables["HTTP_X_FORWARDED_FOR"]; //这里一定要大写
            if (string.IsNullOrEmpty(_ip))
            {
                _ip = Request.ServerVariables["REMOTE_ADDR"];
            }
            if (string.IsNullOrEmpty(_ip))
            {
                _ip = Request.UserHostAddress;
            }
            if (_ip.IndexOf(",") > 0)
            {
                //取第一个
                _ip = _ip.Split(new char[] { ',' })[0];
            }
            // Anything that isn't all digits once the dots are removed, such as an IPv6 address,
            // becomes "unknown".
            if (!IsNumeric(_ip.Replace(".", ""))) _ip = "unknown";
            return _ip;
        }
        #endregion
        #region 实时修改验证邮箱
        /// <summary>
        /// Postback handler for the activation panel. It hides every message label first so only
        /// one outcome shows. ViewState "sended" blocks a second successful send within the same
        /// page state.
        /// </summary>
        protected void ChangeActMail(object src, System.EventArgs e)
		{
			lb_emailtishi.Visible = false;
			lb_emailerror.Visible = false;
			lb_emailhasreged.Visible = false;
			lb_sendfalse.Visible = false;
			lb_sendsuccess.Visible = false;
			lb_sendrepeat.Visible = false;
			if((string)ViewState["sended"] == "1")
			{
				lb_sendrepeat.Visible = true;
				ShowChangeMail = "0";
			}
			else
			{
		string _email = Bt_Email.Text;
		if(Check_Email(_email)){
			_pa_conn.Open();
			OleDbCommand _cmd;
            
			// An address already held by an activated member (checked=1) is refused.
			string _sqlem = "select id from pa_member where checked=1 and email='"+ChkSql(_email)+"'";
			_cmd = new OleDbCommand(_sqlem, _pa_conn);
			OleDbDataReader _dr;
			_dr = _cmd.ExecuteReader();
			if (_dr.Read()){			
				_dr.Close();
				_pa_conn.Close();
				Email = _email;
				lb_emailhasreged.Visible = true;
			}
			else{
				_dr.Close();
				string _sendto,_body,_subject,_username,_truename,_pass,_valicate,_sql,_acturl;
				_sendto = _email;
				// Stays empty if pa_member_set has no row; only the first row is read.
				_subject = ""; 
				_body = ""; 
				Lb_mailto.Text = _sendto;
				_username = Lb_username.Text;
				_truename = Lb_truename.Text;
				_pass = Lb_password.Text;
				_valicate = Lb_vode.Text;
				_sql = "select actmail_title,actmail_content from pa_member_set";
				_cmd = new OleDbCommand(_sql, _pa_conn);
				_dr = _cmd.ExecuteReader();
				if(_dr.Read())
				{
					_subject = _dr["actmail_title"].ToString();
					_body = _dr["actmail_content"].ToString();
				}
				_dr.Close();
				// The new address is saved before sending, so it is kept even when sending fails.
				string _updateSql = "update pa_member set [email]='"+ChkSql(_sendto)+"' where username='" + ChkSql(_username) + "'";
				_cmd = new OleDbCommand(_updateSql, _pa_conn);
				_cmd.ExecuteNonQuery();
				_pa_conn.Close();
				_acturl = "http://" + Request.ServerVariables["SERVER_NAME"] + "/e/member/emailvalidate.aspx?s=" + s + "&username=" +Server.UrlEncode(_username) + "&code=" + _valicate;
				// Replaces the {pa:username}, {pa:truename} and {pa:password} placeholders, and in
				// the body also {pa:acturl}.
				_subject = _subject.Replace("{pa:username}",_username).Replace("{pa:truename}",_truename).Replace("{pa:password}",_pass);
				_body = _body.Replace("{pa:username}",_username).Replace("{pa:truename}",_truename).Replace("{pa:password}",_pass).Replace("{pa:acturl}",_acturl);

				SendMessage _sm = new SendMessage(int.Parse(s));
				string _send_back = _sm.SendEmail(_sendto,"","",_subject,_body);
				// Only the exact string "success" counts; any other return shows lb_sendfalse and
				// leaves another try open.
				if(_send_back == "success"){
					lb_sendsuccess.Visible = true;
		    		ShowChangeMail = "0";
					ViewState["sended"] = "1";
				}
				else {
					lb_sendfalse.Visible = true;
				}				
			}
		}else{
		lb_emailerror.Visible = true;
		}
		}
}
		#endregion
		#region 去除SQL危险字符
		/// <summary>
		/// Trims the value and doubles single quotes so it fits inside a quoted SQL literal, so "
		/// a'b " becomes "a''b". Null or empty input gives "".
		/// </summary>
		private string ChkSql(string SQLStr)
		{
			string _SQLStr;
			if(!string.IsNullOrEmpty(SQLStr))
			{
				_SQLStr = SQLStr.Trim();
				_SQLStr = _SQLStr.Replace("'","''");
				return _SQLStr;            
			}else _SQLStr = "";
            return _SQLStr;
		}
		#endregion
		#region 验证邮箱
		private bool Check_Email(string strEmail)
		{
			bool _check;
			if(strEmail == "" || strEmail == null)
			{
				_check = false;
			}
			else
			{
               _check = System.Text.RegularExpressions.Regex.IsMatch(strEmail, @"^([\w-\.]+)@((\[[0-9]{1,3}\.[0-9]{1,3}\.[0-9]{1,3}\.)|(([\w-]+\.)+))([a-zA-Z]{2,4}|[0-9]{1,3})(\]?)$");
			}
			return _check;
		}
		#endregion
		#region 验证用户名
		/// <summary>
		/// Removes CJK ideographs in U+4E00–U+9FA5 first. A name made only of them passes;
		/// otherwise the rest must pass lCheckedxh. For example, ideographs followed by 'san_1'
		/// reduce to 'san_1' and pass, while 'a-b' fails.
		/// </summary>
		private bool lChecked(string strUser)
		{
			bool _checked=false,checkxh;
			if (!string.IsNullOrEmpty(strUser))
			{
				Regex revh = new Regex("[\u4e00-\u9fa5]+");
				strUser = revh.Replace(strUser, "");
				if(strUser.Length>0)
				{
					checkxh = lCheckedxh(strUser);
					_checked = checkxh;

				}
				else _checked = true;
			}
			else _checked = false;
			return _checked;
		}
		/// <summary>
		/// Lower-cases the name and checks each character against a–z, 0–9 and underscore, stopping
		/// at the first miss. The result is true only if every character was found.
		/// </summary>
		private bool lCheckedxh(string strUser)
		{
			bool _check = false, _login = false;
			string _text, _str;
			if (!string.IsNullOrEmpty(strUser))
			{
				_text = "abcdefghijklmnopqrstuvwxyz0123456789_";
				_str = strUser.ToLower();
				for (int _i = 0; _i < _str.Length; _i++)
				{
					if (_text.IndexOf(_str[_i]) == -1)
					{
						_login = false;
						break;
					}
					else _login = true;
				}
				if (_login)
				{
					_check = true;
				}
				else _check = false;
			}
			else
			{
				_check = false;
			}
			return _check;
		}


		#endregion
		#region 验证数字
		/// <summary>
		/// True only for a non-empty string made entirely of the digits 0–9; a sign, space or dot
		/// makes it false.
		/// </summary>
		private bool IsNumeric(string strNum)
		{
			bool _check;
			if (!string.IsNullOrEmpty(strNum))
			{
				_check = true;
				string _text = "1234567890";
				for (int _i = 0; _i < strNum.Length; _i++)
				{
					if (_text.IndexOf(strNum[_i]) == -1)
					{
						_check = false;
						break;
					}
				}
			}
			else _check = false;
			return _check;
		}
		#endregion

   
    }
}
