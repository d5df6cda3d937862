/*
 * Resets a member's password when a posted username and e-mail match a member row. Page_Load acts
 * only when the submit form field equals "yes", and opens the connection around Member_Check.
 * Member_Check makes a six-digit code with Build_Pass and stores the value Md5.Jiami returns for
 * it through Pass_Update. It then mails the plain code to the posted address and shows P3 after a
 * match, or P2 otherwise.
 */
namespace ValsaLia
{
	using System;
	using System.Data;
	using System.Web;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
	using System.Data.OleDb;

	public class find_pass : System.Web.UI.UserControl
	{
		public PlaceHolder P1,P2,P3;
		public string Result;
		private OleDbConnection conn;

		public void Page_Load(object sender, System.EventArgs e) 
		{
			Conn m=new Conn();

			string str=m.Constr();

			conn=new OleDbConnection(str);	

			if(Request.Form["submit"]=="yes")
			{
				conn.Open();
				Member_Check();
				conn.Close();
			}
		}

		/// <summary>
		/// Draws six random digits. Bytes 250 to 255 are drawn again, so byte%10 gives each index
		/// 25 of 250 equal chances. Index 0 maps to "1" and index 9 maps to "0".
		/// </summary>
		public string Build_Pass()
		{
			System.Security.Cryptography.RNGCryptoServiceProvider rd=new System.Security.Cryptography.RNGCryptoServiceProvider();
			string numbers="1,2,3,4,5,6,7,8,9,0";
			string[] code=numbers.Split(',');
			string MyCode="";
			byte[] buffer=new byte[1];

			for(int i=0; i < 6 ; i ++)
			{
				do
				{
					rd.GetBytes(buffer);
				}
				while(buffer[0]>=250);
				MyCode+=code[buffer[0]%10].ToString();
			}
			return MyCode;
		}
		public void Pass_Update(string UserName,string NewPass)
		{
			Md5 mymd5=new Md5();
			string MD5NewPass=mymd5.Jiami(NewPass);
			
			// OleDb parameters are positional, so they are added in the order of the ? marks:
			// password first, then username.
			string sql="update member set userpassword=?  where username=?";
			OleDbCommand mycmd=new OleDbCommand(sql,conn);
			mycmd.Parameters.AddWithValue("@userpassword",MD5NewPass ?? "");
			mycmd.Parameters.AddWithValue("@username",UserName ?? "");
			mycmd.ExecuteNonQuery();
		}

		public void Member_Check()
		{
			string UserName=Request.Form["username"];
			string TheEmail=Request.Form["email"];

			string sql="select * from member where username=? and email=? order by id";
			OleDbCommand mycmd=new OleDbCommand(sql,conn);
			mycmd.Parameters.AddWithValue("@username",UserName ?? "");
			mycmd.Parameters.AddWithValue("@email",TheEmail ?? "");
			OleDbDataReader dds=mycmd.ExecuteReader();
			// The reader is closed before Pass_Update and SendMail run commands on the same
			// connection.
			bool found=dds.Read();
			dds.Close();
			if(found)
			{
				//生成新密码
				string NewPass=Build_Pass();
				Pass_Update(UserName,NewPass);

				
				string Mail_Body="您好！<br>&nbsp;&nbsp;&nbsp;&nbsp;您的用户名："+UserName+"&nbsp;&nbsp;新密码："+ NewPass;
				this.SendMail(TheEmail,Mail_Body);

				P1.Visible=false;
				P2.Visible=false;
				P3.Visible=true;
			}
			else
			{
				P1.Visible=false;
				P2.Visible=true;
				P3.Visible=false;
			}
		}

		#region 发送邮件
		/// <summary>
		/// Result gets success or failure text only when a send is attempted. It stays null when
		/// webset has no row or when emailserver or fajianemail is empty.
		/// </summary>
		public void SendMail(string MailTo,string Body)
		{
			string Url,Server,FaSong,YaoFa,Pass,EmailWay;
			string ReplayTo;
			string strsql="select * from webset";
			OleDbCommand mycmd=new OleDbCommand(strsql,conn);
			OleDbDataReader dds=mycmd.ExecuteReader();
			if(dds.Read())
			{
				Server=dds["emailserver"].ToString();
				FaSong=dds["fajianemail"].ToString();
				YaoFa=dds["fajianname"].ToString();
				Pass=dds["emailpassword"].ToString();
				EmailWay=dds["sendway"].ToString();
				ReplayTo=FaSong;
				Url="来自"+Request.ServerVariables["SERVER_NAME"]+"的密码发送邮件";
			}
			else
			{
				return;
			}

			if(Server!="" && FaSong!="")
			{
				SendMail mysm=new SendMail();
				bool Temp;
				switch(EmailWay)
				{
					case "0":
						Temp=mysm.SendByJmail(Server,FaSong,Pass,FaSong,YaoFa,ReplayTo,MailTo,"",Url,Body);
						if(Temp)
						{
							this.Result="密码发送邮件发送成功";
						}
						else
						{
							this.Result="密码发送邮件发送失败";
						}
						break;
					default:
						Temp=mysm.SendByNetMail(Server,FaSong,Pass,FaSong,YaoFa,ReplayTo,MailTo,"",Url,Body);
						if(Temp)
						{
							this.Result="密码发送邮件发送成功";
						}
						else
						{
							this.Result="密码发送邮件发送失败";
						}
						break;
				}
			}
			
		}
		#endregion

		#region 取得URL
		/// <summary>
		/// UrlRewrite "1" gives /member/&lt;Type&gt;.html and any other value gives the index.aspx
		/// query form; Type is inserted without encoding.
		/// </summary>
		public string GetUrl(string Type)
		{
			string UrlRewrite=System.Configuration.ConfigurationSettings.AppSettings["UrlRewrite"].ToString();
			switch(UrlRewrite)
			{
				case "0":
					return "/member/index.aspx?type="+Type;
				case "1":
					return "/member/"+ Type +".html";
				default :
					return "/member/index.aspx?type="+Type;
			}
		}
		#endregion

		#region 自定义函数
		/// <summary>
		/// True only for a non-empty string made up entirely of ASCII digits.
		/// </summary>
		public bool IsNum(string str) 
		{
			string corpusnum="1234567890";
			if(str == "" || str == null)
			{
				return false;
			}

			for (int i=0; i < str.Length; i++)
			{
				if(corpusnum.IndexOf(str[i])==-1)
				{
					return false;
				}
			}
			return true;
		}
		#endregion
	}
}
