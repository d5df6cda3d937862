/*
 * Shows a paged list of public feedback messages for one section and accepts new messages from a
 * form protected by a session verification code. Page_Load picks the language and sets the
 * interface texts. It then opens one shared OleDb connection and calls Get_Lanmu3Id, Get_Lanmu,
 * Tongji and Data_Bind in that order, because each one reads fields the previous one set. A
 * submitted message goes through Data_Add, which stores the row, mails it to the configured
 * address and ends the response with an alert script. Data_Bound reads the shared connection, so
 * rows must be bound while Page_Load's try block still holds it open.
 */
namespace ValsaLia
{
	using System;
	using System.Data;
	using System.Web;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
	using System.Data.OleDb;

	public class feedback : System.Web.UI.UserControl
	{
		public Label Lbinfo;
		public Label LblEmail;

		//单组数据列表
		public PlaceHolder P1;
		//信息数据列表
		public PlaceHolder P2;        
	    //翻页表
		public PlaceHolder Page_panel;

		//状态信息变量
		public string Lanmu_3;
		public string Lanmu_site;
		public string Lanmu_Header;
		/// <summary>
		/// Holds feedback_show_style from the section row: "0" makes P1 visible and any other value
		/// makes P2 visible. With Show_check it also decides which success text Data_Add shows.
		/// </summary>
		public string Show_style;
		/// <summary>
		/// When "1", Data_Add stores new messages with show=0, and the list query only returns rows
		/// with show=1.
		/// </summary>
		public string Show_check;
		/// <summary>
		/// Comma-separated blocked words; Data_Add rejects content that contains any non-empty
		/// entry.
		/// </summary>
		public string I_Keyword;

		public string Check_Js;
		/// <summary>
		/// Js1 to Js4 are alert texts for a wrong code, a blocked word, a posted message awaiting
		/// review and a posted message; GetTags sets them for the chosen language.
		/// </summary>
		public string Js1;
		public string Js2;
		public string Js3;
		public string Js4;

		//动态文字
		public string Tags_1;
		public string Tags_2;
		public string Tags_3;
		public string Tags_4;
		public string Tags_5;		
		public string Tags_6;
		public string Tags_7;
		public string Tags_8;
		public string Tags_9;
		public string Tags_10;
		public string Tags_Email;
		public string Page_Tag1;
		public string Page_Tag2;
		public string Page_Tag3;
		public string Page_Tag4;
		public string Page_Tag5;
		public string[] Feedback_Type;

		/// <summary>
		/// Language code taken from the query string or from the Language app setting. It filters
		/// the listed rows, is stored on new rows and is carried in every page URL.
		/// </summary>
		private string P_Language;

		public Repeater Repeater_1;
		
		//每页显示数
		public int PageSize;
		//记录总数
		public int RecordCount;
		//总页数
		public int PageCount;
		//当前页次
		public int CurrentPage;
        
		//数字翻页数字表
		public DropDownList Dp_page;

		//页面链接(首页，上一页，下一页，尾页)
		public HyperLink First, Prev, Next, Last;

		/// <summary>
		/// Opened once in Page_Load and closed in its finally block; every query method in this
		/// control reads it.
		/// </summary>
		private OleDbConnection conn;

		/// <summary>
		/// Section id from the lanmuid query value, or 0 when that value is not all digits.
		/// </summary>
		private int _Id;
        
        
		#region 页面装载
		public void Page_Load(object sender, System.EventArgs e) 
		{
			// A language in the query string overrides the configured default.
			if(Request.QueryString["language"]==null)
			{
				P_Language=System.Configuration.ConfigurationSettings.AppSettings["Language"].ToString();
			}
			else
			{
				P_Language=Request.QueryString["language"];
			}

			// Runs before the connection opens and also sets the pager link texts, so those links
			// must already exist.
			GetTags();
			Conn m=new Conn();

			string str=m.Constr();

			//给PageSize赋值
			PageSize=10;
			conn=new OleDbConnection(str);
			conn.Open();
			try
			{
			// Order matters: Get_Lanmu needs _Id, Tongji divides by the PageSize that Get_Lanmu
			// sets, and Data_Bind uses PageCount to disable links and select the dropdown item.
			Get_Lanmu3Id();
			Get_Lanmu();
			Tongji();
			Data_Bind();

			// The code is compared only when both the session value and the fb_yzm field exist.
			// The session value is removed before the comparison, so each code can be checked once
			// and a retry needs a new one.
			if(Session["YZM"]!=null && Request.Form["fb_yzm"]!=null)
			{
				string yzm=Session["YZM"].ToString();
				Session.Remove("YZM");
				if(Request.Form["fb_yzm"]==yzm)
				{
					Data_Add();
				}
				else
				{
					// history.back returns the visitor to the form they filled in.
					Response.Write("<script language=javascript>alert('"+Js1+"');history.back()</script>");
				}
			}
			}
			finally
			{
				conn.Close();
			}
		}
		#endregion

		#region 取得状态信息
		/// <summary>
		/// Reads the section row for _Id and sets the display mode, review flag, blocked words,
		/// page size, breadcrumb and header. When no row is found these fields stay unset and
		/// PageSize stays 10.
		/// </summary>
		public void Get_Lanmu()
		{			
			int menuid=_Id;
			string strsql="select * from lanmu3 where id="+ menuid;
			OleDbCommand cmd=new OleDbCommand(strsql,conn);
			OleDbDataReader dr=cmd.ExecuteReader();
			if(dr.Read())
			{
				Show_style=dr["feedback_show_style"].ToString();
				if(Show_style=="0")
				{
					P1.Visible=true;
				}
				else
				{
					P2.Visible=true;
				}
				Show_check=dr["feedback_show_check"].ToString(); 
				I_Keyword=dr["feedback_i_keyword"].ToString();

				// A feedback_show_num value that is not all digits falls back to 5, unlike the 10
				// used when no row exists.
				if(IsNum(dr["feedback_show_num"].ToString()))
				{
					PageSize=int.Parse(dr["feedback_show_num"].ToString());
				}
				else
				{
					PageSize=5;
				}

				// When lanmu2 equals lanmu3 the breadcrumb shows one name; lanmu2 "News" with
				// lanmu3 "Letters" gives "News &gt Letters".
				if(dr["lanmu3"].ToString()==dr["lanmu2"].ToString())
				{
					Lanmu_site=dr["lanmu3"].ToString();
				}
				else
				{
					Lanmu_site=dr["lanmu2"].ToString()+" &gt "+ dr["lanmu3"].ToString(); 
				}
				Lanmu_3=dr["lanmu3"].ToString();	
				// Session["wzname"] must already be set, because its ToString is called here.
				Session["title"]=Lanmu_3+Session["wzname"].ToString();
				Lanmu_Header=dr["content"].ToString();
			}
		}
		#endregion

        #region 绑定数据
		/// <summary>
		/// Loads one page of visible, non-member rows for the language, newest first (id breaks
		/// ties on the same date), then sets the pager links.
		/// </summary>
		public void Data_Bind()
		{
			string sql="select * from feedback where planguage=? and  username='' and show=1 order by thedate desc,id desc";
			
		
			// A missing or non-digit page value means page 1; a digit value above PageCount is
			// kept as it is.
			if(Request.QueryString["page"] == null)
			{
				CurrentPage=1;
			}
			else
			{
				if(IsNum(Request.QueryString["page"]))
				{
					CurrentPage=int.Parse(Request.QueryString["page"]);
				}
				else
				{
					CurrentPage=1;
				}
			}
			// Page 3 with PageSize 10 gives start 20, so Fill skips 20 rows and keeps at most 10.
			int start=(CurrentPage-1)*PageSize;

			DataSet myds=new DataSet();
			OleDbDataAdapter myadapter=new OleDbDataAdapter(sql,conn);
			myadapter.SelectCommand.Parameters.AddWithValue("@planguage",P_Language);
			myadapter.Fill(myds,start,PageSize,"feedback");
			Repeater_1.DataSource=myds.Tables["feedback"].DefaultView;
			Repeater_1.DataBind();

			First.NavigateUrl=Get_Url(1);
			// Prev and Next can point to page 0 or to PageCount+1; the checks below disable them
			// at either end.
			Prev.NavigateUrl=Get_Url(CurrentPage-1);
			Next.NavigateUrl=Get_Url(CurrentPage+1);
			Last.NavigateUrl=Get_Url(PageCount);
			// Selects the dropdown item whose value is the current page; when there is no such
			// item the index is -1.
			Dp_page.SelectedIndex=Dp_page.Items.IndexOf(Dp_page.Items.FindByValue(CurrentPage.ToString()));

			// With no rows, PageCount is 0, so page 1 passes both tests and all four links are
			// disabled.
			if(CurrentPage >= PageCount)
			{
				Next.Enabled=false;
				Last.Enabled=false;
			}

			if(CurrentPage <= 1)
			{
				First.Enabled=false;
				Prev.Enabled=false;
			}
		}
		#endregion

		#region 统计记录数
		/// <summary>
		/// Counts the same rows that Data_Bind lists, so both queries must keep identical filters.
		/// </summary>
		public void Tongji()
		{
			string sql="select count(*) as co from feedback where planguage=? and username=''  and show=1";
			OleDbCommand mycmd=new OleDbCommand(sql,conn);
			mycmd.Parameters.AddWithValue("@planguage",P_Language);
			OleDbDataReader myreader=mycmd.ExecuteReader();
			if(myreader.Read())
			{
				RecordCount=int.Parse(myreader["co"].ToString());
			}
			else
			{
				RecordCount=0;
			}
            
			//统计总页数
			if(RecordCount%PageSize==0)
			{
				// Ceiling division: 23 rows at 10 per page give 2 plus 1, so PageCount is 3, while
				// 20 rows give exactly 2.
				PageCount=RecordCount/PageSize;
			}
			else
			{
				PageCount=RecordCount/PageSize+1;
			}
			//生成数字翻页代码
			Dp_page.Items.Clear();
			// Each item uses the page number as both text and value, which Data_Bind and
			// Page_select rely on.
			for(int i=1;i <= PageCount ;i++)
			{
				Dp_page.Items.Add(i.ToString());
			}

			// The pager is hidden when all rows fit on one page or when there are none.
			if(PageCount <= 1)
			{
				Page_panel.Visible=false;
			}
		}
		#endregion

		#region 取得回复内容
		/// <summary>
		/// Puts the newest reply (highest id) for a feedback id into the two labels and returns its
		/// text. When there is no reply it returns an empty string and leaves the labels as they
		/// were. fc_id must parse as an integer, or int.Parse throws before the query runs.
		/// </summary>
		public string Get_Replay(string fc_id,Label Lb1,Label Lb2,OleDbConnection Conn)
		{
			int Id=int.Parse(fc_id);
			string sql="select top 1 * from replay where feedbackid="+ fc_id + " order by id desc";
			OleDbCommand mycmd=new OleDbCommand(sql,Conn);
			OleDbDataReader myreader=mycmd.ExecuteReader();
			if(myreader.Read())
			{
				Lb1.Text=myreader["replay"].ToString();
				Lb2.Text=myreader["thedate"].ToString();
                return myreader["replay"].ToString();
			}
			else
			{
                return "";
			}
		}
		#endregion

		#region 数据添加
		/// <summary>
		/// The command builder derives the INSERT from the select on the whole table. Fill loads
		/// every existing row, and the one row added here is what Update inserts.
		/// </summary>
		public void Data_Add()
		{
			string sql="select * from feedback";
			OleDbDataAdapter myadap=new OleDbDataAdapter(sql,conn);
			OleDbCommandBuilder mycmd=new OleDbCommandBuilder(myadap);
			DataSet myds=new DataSet();
			myadap.Fill(myds,"feedback");
			DataRow dr=myds.Tables["feedback"].NewRow();
			dr["username"]="";
			dr["planguage"]=P_Language;
			dr["type"]=Request.Form["fb_type"];
			dr["name"]=ubb(Request.Form["fb_truename"]);
			dr["email"]=ubb(Request.Form["fb_email"]);
			dr["tel"]=ubb(Request.Form["fb_tel"]);
			string[] mystr=I_Keyword.Split(',');
			string Lb_Title;
			string Lb_Content;
			// Content is cut to 250 characters before ubb runs, so escaping can make the stored
			// text longer than 250.
			if(Request.Form["fb_content"].Length>250)
			{
				Lb_Content=ubb(Request.Form["fb_content"].Substring(0,250));
			}
			else
			{
				Lb_Content=ubb(Request.Form["fb_content"]);
			}

			// The title is the first 20 characters of the escaped content plus "..."; 30
			// characters of content give 20 characters and three dots.
			if(Lb_Content.Length>20)
			{
				Lb_Title=Lb_Content.Substring(0,20)+"...";
			}
			else
			{
				Lb_Title=Lb_Content;
			}

			// Blocked words are matched against the escaped content, so a word containing a space
			// or angle bracket only matches when written in its escaped form.
			if(I_Keyword != "")
			{
				for(int i=0;i<mystr.Length;i++)
				{
					if(mystr[i]!="" && Lb_Content.IndexOf(mystr[i])>=0)
					{
						// Response.End stops the request here, so no row is saved and no mail is
						// sent.
						Response.Write("<script language=javascript>alert('"+Js2 + mystr[i] + "!');location.href='"+Get_Url(1)+"'</script>");
						Response.End();
						return;
					}
				}
			}
			
			dr["title"]=Lb_Title;
			dr["content"]=Lb_Content;
			dr["thedate"]=DateTime.Now;

			// replay 0 marks the message as not yet answered.
			dr["replay"]=0;

			// With review on, the row is saved hidden and stays out of the list until show becomes
			// 1.
			if(Show_check=="1")
			{
				dr["show"]=0;
			}
			else
			{
				dr["show"]=1;
			}
			
			myds.Tables["feedback"].Rows.Add(dr);
			myadap.Update(myds,"feedback");

			// The mail escapes each form field again without the 250-character cut, so the full
			// content is mailed.
			string Mail_Body = "<br><table border=0 cellpadding=5 cellspacing=1  width=90% align=center bgcolor=#4388A9>";
            Mail_Body = Mail_Body + "<tr bgcolor=#ffffff><td height=25 align=right bgcolor=#eeeeee width=100>反馈类型：</td><td height=20>" + ubb(Request.Form["fb_type"]) + "</td></tr>";
            Mail_Body = Mail_Body + "<tr bgcolor=#ffffff><td height=25 align=right bgcolor=#eeeeee>联系人：</td><td height=20>" + ubb(Request.Form["fb_truename"]) + "</td></tr>";
            Mail_Body = Mail_Body + "<tr bgcolor=#ffffff><td height=25 align=right bgcolor=#eeeeee>E_mail：</td><td height=20>" + ubb(Request.Form["fb_email"]) + "</td></tr>";
            Mail_Body = Mail_Body + "<tr bgcolor=#ffffff><td height=25 align=right bgcolor=#eeeeee>电话：</td><td height=20>" + ubb(Request.Form["fb_tel"]) + "</td></tr>";
            Mail_Body = Mail_Body + "<tr bgcolor=#ffffff><td  align=right bgcolor=#eeeeee>反馈内容：</td><td height=20>" + ubb(Request.Form["fb_content"]) + "</td></tr></table>";
			
			// fb_type goes into the subject as posted, and the escaped e-mail becomes the reply-to
			// address.
			this.SendMail(Request.Form["fb_type"],ubb(Request.Form["fb_email"]),Mail_Body);

			// The review notice appears only when review is on and the style is "1"; every other
			// case shows the plain success text.
			if(Show_check=="1" && Show_style=="1")
			{
				Response.Write("<script language=javascript>alert('"+Js3+"');location.href='"+Get_Url(1)+"'</script>");
			}
			else
			{
				Response.Write("<script language=javascript>alert('"+Js4+"');location.href='"+Get_Url(1)+"'</script>");
			}
			Response.End();
		}
		#endregion

		#region 发送邮件
		/// <summary>
		/// Reads mail settings from the first webset row. It returns without sending when there is
		/// no row or when em_feedback or fajianemail is empty. sendway "0" uses SendByJmail and any
		/// other value uses SendByNetMail; the result is not read.
		/// </summary>
		public void SendMail(string Type,string ReplayTo,string Body)
		{
			string Url,Server,FaSong,YaoFa,Pass,EmailWay,Email_Feedback;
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
				Email_Feedback=dds["em_feedback"].ToString();
				Url="来自"+Request.ServerVariables["SERVER_NAME"]+"网站的用户"+Type;
			}
			else
			{
				return;
			}

			if(Email_Feedback!="" && FaSong!="")
			{
				SendMail mysm=new SendMail();
				bool Result;
				switch(EmailWay)
				{
					case "0":
						Result=mysm.SendByJmail(Server,FaSong,Pass,FaSong,YaoFa,ReplayTo,Email_Feedback,"",Url,Body);
						break;
					default:
						Result=mysm.SendByNetMail(Server,FaSong,Pass,FaSong,YaoFa,ReplayTo,Email_Feedback,"",Url,Body);
						break;
				}
			}
		}
		#endregion

        #region 绑定数据
		/// <summary>
		/// For normal and alternating rows, reads the feedback id from Lb_id and shows Place_Replay
		/// when a reply exists; it uses conn, which must still be open.
		/// </summary>
		public void Data_Bound(Object src,RepeaterItemEventArgs e) 
		{
			if(e.Item.ItemType==ListItemType.Item || e.Item.ItemType==ListItemType.AlternatingItem) 
			{
				Label f_Label1=((Label)e.Item.FindControl("Lb_id"));
				Label lbl1=((Label)e.Item.FindControl("Lb_Replay"));
				Label lbl2=((Label)e.Item.FindControl("Lb_Replay_Time"));
                PlaceHolder P_Ph=((PlaceHolder)e.Item.FindControl("Place_Replay"));
				string str=Get_Replay(f_Label1.Text,lbl1,lbl2,conn);
				if(str!="")
				{
					P_Ph.Visible=true;
				}
			}
		}
		#endregion

		#region 选择页面
		public void Page_select(Object src,EventArgs e) 
		{
			// Redirects rather than rebinding, so the chosen page travels in the query string like
			// the pager links.
			int num=int.Parse(Dp_page.SelectedItem.Value);
			Response.Redirect(Get_Url(num));
			Response.End();
		}
		#endregion

		#region 取得URL
		/// <summary>
		/// Builds a link to the given page, keeping menuid, lanmuid and language. UrlRewrite "1"
		/// gives /en/feedback/lanmu_3_7_2.html for menuid 3, lanmuid 7 and page 2; any other value
		/// gives the index.aspx query form.
		/// </summary>
		public string Get_Url(int IPage)
		{
			string page=IPage.ToString();
			string menuid=Url_Part(Request.QueryString["menuid"]);
			string lanmuid=Url_Part(Request.QueryString["lanmuid"]);
			string language=Url_Part(P_Language);
			// The UrlRewrite app setting must exist, or ToString throws.
			string UrlRewrite=System.Configuration.ConfigurationSettings.AppSettings["UrlRewrite"].ToString();
			switch(UrlRewrite)
			{
				case "0":
					return "/index.aspx?menuid="+menuid+"&type=feedback&lanmuid="+lanmuid+"&page="+page + "&language="+language;
				case "1":
					return "/" + language + "/feedback/lanmu_" + menuid + "_" + lanmuid + "_" + page + ".html";
				default :
					return "/index.aspx?menuid="+menuid+"&type=feedback&lanmuid="+lanmuid+"&page="+page + "&language="+language;
			}
		}

		/// <summary>
		/// Missing values become empty. Other values are URL-encoded with single quotes also
		/// encoded, because these URLs are placed inside single-quoted script strings.
		/// </summary>
		private static string Url_Part(string value)
		{
			if(value==null)
			{
				return "";
			}
			return HttpUtility.UrlEncode(value).Replace("'","%27");
		}
		#endregion
        
		/// <summary>
		/// Only "en" gets English texts; any other code, including null, gets the Chinese texts.
		/// </summary>
		public void GetTags()
		{
			switch(P_Language)
			{
				case "en":
					Tags_1="Home";
					Tags_2="Feedback Type:";
					Tags_3="Name:";
					Tags_4="Tel:";
					Tags_5="Message:";
					Tags_6="validated:";
					Tags_7="Submit";
					Tags_8="Reset";
					Tags_9="Publisher:";
					Tags_10="Reply:";
					Tags_Email="E-mail:";
					Page_Tag1="Total ";
					Page_Tag2=" Records";
					Page_Tag3="Current Page:";
					First.Text="First";
					Prev.Text="Previous";
					Next.Text="Next";
					Last.Text="Last";
					Page_Tag4="Go TO Page ";
					Page_Tag5="";
					Feedback_Type=new string[]{"Advisory","Issue","Complaints","Advice","Cooperation","Other"};
					Check_Js="En_Check_Feedback()";
					Js1="Sorry,wrong Verification code!";
					Js2="Sorry,your message contains keywords Screened:";
					Js3="Submitted successfully,you need to review the message to appear after!";
					Js4="Submitted successfully,please wait for replies!";
					break;
				default:
					Tags_1="当前位置：首页";
					Tags_2="反馈类型：";
					Tags_3="联系人：";
					Tags_4="电话：";
					Tags_5="留言：";
					Tags_6="验证码：";
					Tags_7="提交";
					Tags_8="重写";
					Tags_9="留言：";
					Tags_10="回复：";
					Tags_Email="E-mail：";
					Page_Tag1="共";
					Page_Tag2="条记录";
					Page_Tag3="当前页次：";
					First.Text="首页";
					Prev.Text="上一页";
					Next.Text="下一页";
					Last.Text="尾页";
					Page_Tag4="转到：";
					Page_Tag5="页";
					Feedback_Type=new string[]{"咨询","问题","投诉","建议","合作","其他"};
					Check_Js=" Check_Feedback()";
					Js1="对不起，验证码输入错误!";
					Js2="对不起，您发布的留言包含了被屏蔽的关键字：";
					Js3="提交成功，您的留言需审核后才能显示!";
					Js4="提交成功，请等待回复!";
					break;
			}

		}

		private void Get_Lanmu3Id()
		{
			if(IsNum(Request.QueryString["lanmuid"]))
			{
				_Id=int.Parse(Request.QueryString["lanmuid"]);
			}
			else
			{
				_Id=0;
			}
		}
		
		#region 字符串进行转换
		/// <summary>
		/// Escapes angle brackets, turns CRLF into &lt;br&gt; and each space into &amp;nbsp;. The
		/// escaping must come before the &lt;br&gt; step, or the inserted breaks would be escaped
		/// too. "a &lt;b&gt;\r\nc" becomes "a&amp;nbsp;&amp;lt;b&amp;gt;&lt;br&gt;c".
		/// </summary>
		public string ubb(string str)
		{
			str=str.Replace("<","&lt;");
			str=str.Replace(">","&gt;");
			str=str.Replace("\r\n","<br>");
			str=str.Replace(" ","&nbsp;");
			return str;
		}
        #endregion
        
		#region 自定义函数
		/// <summary>
		/// True only for a non-empty string of ASCII digits, so signs, spaces and decimal points
		/// fail. It checks characters only, not magnitude.
		/// </summary>
		public bool IsNum(string str) 
		{
			string corpusnum="0123456789";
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
