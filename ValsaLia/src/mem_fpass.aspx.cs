/*
 * Handles a forgotten-password form post: after checking that the referrer's host matches this
 * server, it compares the submitted verification code with the one in session, validates the email
 * and username, looks up the member, mails a new six-digit password built from a stored template
 * and, when sending reports success, stores that password's MD5 hash. P1, P2 and P3 switch between
 * the form, an error view with specific labels, and a success view. Each step shares the
 * connection opened in Page_Load and reuses the strsql and objcmd fields.
 */
#define TRACE
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Data.OleDb;
using ValsaLia;
using System.Text.RegularExpressions;
using System.Security.Cryptography;
namespace ValsaLia
{
	/// <summary>
	/// mem_fpass 的摘要说明。
	/// </summary>
	public class mem_fpass : System.Web.UI.UserControl
	{
		OleDbConnection conn;
		OleDbCommand objcmd;
		protected System.Web.UI.WebControls.PlaceHolder P1;
		protected System.Web.UI.WebControls.PlaceHolder P2;
		protected System.Web.UI.WebControls.PlaceHolder P3;
		protected System.Web.UI.WebControls.Label lb_admin;
		protected System.Web.UI.WebControls.Label lb_nofind;
		protected System.Web.UI.WebControls.Label Lb_yzmerror;
		/// <summary>
		/// Set by mail to "1" when sending returned "success", otherwise "0"; Check reads it to
		/// decide whether to update the password.
		/// </summary>
		protected string SendResult;
		/// <summary>
		/// Raw value of the "s" query parameter, passed through to GetUrl and parsed as an integer
		/// in mail.
		/// </summary>
		string style;
		string strsql;


		protected void Page_Load(object sender, EventArgs e)
		{
			style=Request.QueryString["s"];
			// Work runs only on a posted form; check1 goes first so a request from another host is
			// stopped by Response.End before any lookup.
			if (Request.Form["submit"] == "yes")
			{
				Conn myconn = new Conn();
				conn = myconn.OleDbConn();
				conn.Open();
				check1();
				Check();
				conn.Close();
			}
		}
		/// <summary>
		/// 生成6位的验证码。
		/// </summary>
		/// <returns></returns>
		private string getCoder()
		{
			string[] x ="1,2,3,4,5,6,7,8,9,0".Split(',');
			string str="";
			using (RNGCryptoServiceProvider ro=new RNGCryptoServiceProvider())
			{
				// One byte at a time is drawn; bytes 250 to 255 are redrawn so each of the ten
				// remainders has exactly 25 source values.
				byte[] buf=new byte[1];
				for (int i=0;i<6;i++)
				{
					do
					{
						ro.GetBytes(buf);
					}
					while (buf[0] >= 250);
					// Index i maps to digit i+1 and index 9 to "0"; for example byte 137 gives 137
					// % 10 = 7 and so the character "8".
					str += x[buf[0] % 10].ToString();
				}
			}
			return str;
		}

		private void Check()
		{
			string b;
			string username;
			string email;
			bool passed=false;
			OleDbDataReader objdr;
			if(this.Session["YZM"]!=null && Request.Form["vcode"]!=null)
				passed = Session["YZM"].ToString() == Request.Form["vcode"].Trim();
			if(!passed)
			{
				P1.Visible=false;
				P2.Visible=true;
				Lb_yzmerror.Visible = true;
				P3.Visible=false;
			}
			else
			{
				// The stored code is dropped once matched, so each code passes only one
				// submission.
				Session.Remove("YZM");
				if(CheckFormat(Request.Form["email"])&&CheckUserP(Request.Form["username"]))
				{
					username=Request.Form["username"];
					email=Request.Form["email"];
					// The comparison ignores case, so "Admin" also lands on the admin message
					// instead of a reset.
					if(username.ToLower()=="admin")
					{
						P1.Visible=false;
						P2.Visible=true;
						lb_admin.Visible=true;
						lb_nofind.Visible=false;
						P3.Visible=false;
					}
					else
					{
						strsql="select top 1 truename from pa_member where username='"+EncodeString(username)+"' and email='"+EncodeString(email)+"'";
						objcmd=new OleDbCommand(strsql,conn);
						objdr=objcmd.ExecuteReader();
						if(objdr.Read())
						{
							b=getCoder();
							mail(email,username,objdr["truename"].ToString(),b);
							// The success panel is shown either way; only the stored password
							// depends on the mail having been sent.
							if (SendResult=="1")
								Update(username,b);
							P1.Visible=false;
							P2.Visible=false;
							P3.Visible=true;
						}
						else
						{
							P1.Visible=false;
							P2.Visible=true;
							lb_nofind.Visible=true;
							P3.Visible=false;
						}
						objdr.Close();
					}
				}
				else
				{
					P1.Visible=false;
					P2.Visible=true;
					P3.Visible=false;
				}
			}
		}
		private void Update(string username,string password)
		{
			Md5 md=new Md5();
			string pass=md.Get_Md5(password);
			// OleDb binds "?" placeholders by position, so the parameters must be added in this
			// order; their names are not used for matching.
			strsql="update pa_member set userpassword=? where username=?";
			objcmd = new OleDbCommand(strsql, conn);
			objcmd.Parameters.AddWithValue("@userpassword", pass);
			objcmd.Parameters.AddWithValue("@username", username);
			objcmd.ExecuteNonQuery();
		}

		private void mail(string mailaddress,string username,string truename,string pass)
		{
			string cntstr; 
			string cnttitle;
			string str="";
			OleDbDataReader objdr;
			strsql="select top 1 * from pa_member_set order by id";
			objcmd = new OleDbCommand(strsql, conn);
			objdr = objcmd.ExecuteReader();
			if (objdr.Read())
			{
				// Title and body both come from the first settings row by id, with the three
				// placeholders filled in.
				cnttitle =objdr["passmail_title"].ToString().Replace("{pa:username}",username).Replace("{pa:truename}",truename).Replace("{pa:password}",pass);						
				cntstr = objdr["passmail_Content"].ToString().Replace("{pa:username}", username).Replace("{pa:truename}", truename).Replace("{pa:password}", pass);
				// style must hold an integer string here, as int.Parse throws on null or
				// non-numeric text.
				SendMessage Send=new SendMessage(int.Parse(style));
				str=Send.SendEmail(mailaddress,"","",cnttitle,cntstr);
			}
			objdr.Close();
			if (str=="success")
			{
				SendResult="1";
			}
			else
			{
				SendResult="0";
				}
		}

		#region//验证输入是否合法
		private bool CheckFormat(string strFormat)
		{
			Regex r = new Regex(@"^\w+([-+.]\w+)*@\w+([-.]\w+)*\.\w+([-.]\w+)*",RegexOptions.IgnoreCase);//匹配E-Mail格式
			if (!r.Match(strFormat).Success)
				return false;
			else
				return true;
		}
		#endregion
		/// <summary>
		/// 获得背景url
		/// </summary>
		/// <param name="Type"></param>
		/// <returns></returns>
		protected string GetUrl(string Type)
		{
				return "index.aspx?s="+ style +"&type="+Type;
		}
		private void check1()
		{
			string url;
			url =Request.ServerVariables["HTTP_REFERER"];
			string domain;
			domain=Request.ServerVariables["SERVER_NAME"];			
			if (url==null)
				{
					Response.Write("Invalid Submit");
					Response.End();
					}
				else
				{
					string host=url.Replace("http://","").Replace("https://","").Split('/')[0];
					if (!((host.Split(':'))[0]==domain))
				 {
					Response.Write("<script type='text/javascript'>alert('Invalid Submit');</script>");
					Response.End();
					}
					}
		}
		#region//过滤函数
		private string EncodeString(string str)
		{
			string strText;
			if (string.IsNullOrEmpty(str))
				strText = "";
			else
			{
				// Doubling single quotes keeps the value inside the quoted SQL literal built in
				// Check.
				str = str.Replace("'", "''");
				str = str.Replace("\"","\"");
				strText=str;
				}
			return strText;
		}
		#endregion 
		/// <summary>
		/// 2003-12-21 && 2004-01-13
		/// 判断用户名合法性，只允许 汉字、字母、数字、下划线
		/// </summary>
		/// <param name="str">用户名</param>
		/// <returns></returns>
		private bool CheckUserP(string str)
		{
			if (string.IsNullOrEmpty(str))
				return false;
			// Removes every character in the U+4E00 to U+9FA5 range, so a name made only of those
			// characters passes with nothing left to check.
			Regex r = new Regex("[\u4e00-\u9fa5]+");
			str = r.Replace(str, @"");
			if( str.Length == 0)
				return true;
			else
				return CheckString(str);
		}
		/// <summary>
		/// 检查字符是否合法
		/// </summary>
		/// <param name="str">需要检查字符</param>
		/// <returns>bool值</returns>
		private bool CheckString(string str)
		{
			if(!string.IsNullOrEmpty(str))
			{
				// Any other character fails; for example "张三_a1" is reduced to "_a1" by CheckUserP
				// and then passes here.
				string strUnHold = "0123456789abcdefghijklmnopqrstuvwxyz_";
				string strTolow = str.ToLower();
				for(int i=0; i < strTolow.Length; i++)
				{
					if( strUnHold.IndexOf( strTolow[i] ) == -1 )
						return false;
				}
				return true;
			}
			return false;
		}
	}
}
