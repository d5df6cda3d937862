/*
 * Shows the results of one poll and records votes for it. Get_Data takes the id from the form, or
 * else from the query string, reads the vote row and parses its content into DT, which holds an
 * id, a question and a count for each option. When the form posts vote=yes, Add_Votes increments
 * the chosen rows and sets a one-day cookie. Data_Update then rebuilds the content text, sums
 * Votes_Count and, for a posted vote, saves the text. DT is then bound to D_1.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Web;


namespace ValsaLia
{
	/// <summary>
	/// 投票
	/// </summary>
	public class votes : System.Web.UI.Page
	{
		public string Vote_Title;
		public string Tags_1,Tags_2,Tags_3,Tags_4,Tags_5,Tags_6;
		public int Votes_Count;
		/// <summary>
		/// Loaded from the onlyone column; 1 makes Add_Votes check cookie support and a prior-vote
		/// cookie before counting.
		/// </summary>
		int OnlyOne;

		/// <summary>
		/// Rows are added in stored order, so each row's id equals its index; Add_Votes uses posted
		/// numbers directly as row indexes.
		/// </summary>
		private DataTable DT;
		OleDbConnection conn;
		public void Page_Load(object sender, System.EventArgs e)
		{
			Conn MyConn=new Conn();	
			string strcon=MyConn.Constr();
			conn= new OleDbConnection(strcon);
			// Starts at zero because Data_Update adds each row's count into it.
			Votes_Count=0;
			conn.Open();
			Get_Data();
			conn.Close();
		} 

		public System.Web.UI.WebControls.Repeater D_1;

		#region 取出信息
		//==============================
		public void Get_Data()
		{
			// Ends only when neither source holds a digit string; the form id takes precedence
			// below.
			if(IsNum(Request.Form["id"])==false&&IsNum(Request.QueryString["id"])==false)
			{
				Response.End();
			}
			
			int intId;
			if(IsNum(Request.Form["id"]))
			{
				intId=int.Parse(Request.Form["id"]);
			}
			else
			{
				intId=int.Parse(Request.QueryString["id"]);
			}
			
			string strSql;
			strSql="select * from vote where id="+intId;
			OleDbCommand sqlcom=new OleDbCommand(strSql,conn);
			OleDbDataReader m_read=sqlcom.ExecuteReader();
			if(m_read.Read())
			{
				Vote_Title=m_read["title"].ToString();
				string P_Language=m_read["planguage"].ToString();
				GetTags(P_Language);
				OnlyOne=int.Parse(m_read["onlyone"].ToString());
				string Content=m_read["content"].ToString().Replace("\r\n","|");
				
				DT=new DataTable("vote");
				DT.Columns.Add(new DataColumn("id",typeof(int)));
				DT.Columns.Add(new DataColumn("question",typeof(string)));
				DT.Columns.Add(new DataColumn("votes",typeof(int)));
				
				string strProduct=Content;

				DataRow MyDataRow;
				string [] array,array2;
				
				// Each segment is "question,count"; e.g. "Yes,3|No" gives rows (0,Yes,3) and
				// (1,No,0). A segment with extra commas or a non-digit count also gets 0.
				array=strProduct.Split('|');
					for(int j=0;j<array.Length;j++)
					{
						MyDataRow=DT.NewRow();
						array2=array[j].Split(',');
						MyDataRow["id"]=j;
						MyDataRow["question"]=array2[0];
						
						if(array2.Length==2)
						{
							if(IsNum(array2[1]))
							{
								MyDataRow["votes"]=int.Parse(array2[1]);
							}
							else
							{
								MyDataRow["votes"]=0;
							}
						}
						else
						{
							MyDataRow["votes"]=0;
						}
						
						DT.Rows.Add(MyDataRow);
					}

					// Counts are added to DT before Data_Update, so the total and the saved text
					// include the new vote.
					if(Request.Form["vote"]=="yes")
					{
						Add_Votes(intId,P_Language);
					}
					Data_Update(intId);
					D_1.DataSource=DT;
					D_1.DataBind();
				
			}
		}

		#region 更新最终结果

		public void Add_Votes(int ID,string P_Language)
		{
			string str,str2;
			// When OnlyOne is not 1 no cookie is checked, yet one is still set after counting.
			if(OnlyOne==1)
			{
				if(P_Language=="en")
				{
					str="Sorry,Your browser does not support functions Cookie!";
                    str2 = "You have already voted, thank you!";
				}
				else
				{
					str="您好，您的计算机没有开启Cookie功能!";
                    str2 = "感谢您的支持，您已经投过票了!";
				}

			
				HttpBrowserCapabilities bc=Request.Browser;

				//如果不支持Cookie,提示
				if(!bc.Cookies)
				{
					Response.Write("<script>alert('"+str+"')</script>");
					return;
				}

				//检查是否已有Cookies:如果votes是空则继续
				if(Request.Cookies["votes"+ID] != null)
				{
					Response.Write("<script>alert('"+str2+"')</script>");
					return;
				}
			}

			DataRow MyDataRow;
			int i;
			// voteitem may hold comma-joined indexes; each distinct in-range one counts once, so
			// "0,2,2" adds one to rows 0 and 2. A null value returns before any cookie is set.
			string title = Request.Form["voteitem"];
			if (title == null) return;
            string[] votes = title.Split(',');
            bool[] counted = new bool[DT.Rows.Count];
            for (int j = 0; j < votes.Length; j++)
            {
                if (!int.TryParse(votes[j].Trim(), out i) || i < 0 || i >= DT.Rows.Count || counted[i])
                {
                    continue;
                }
                counted[i] = true;
                MyDataRow = DT.Rows[i];
                MyDataRow["votes"] = int.Parse(MyDataRow["votes"].ToString()) + 1;
            }
		
			
			//设置Cookies
			HttpCookie userCookie=new HttpCookie("votes"+ID);
			// The cookie lasts 24 hours and blocks another vote only while OnlyOne is 1.
			userCookie.Expires=System.DateTime.Now.Add(new System.TimeSpan(24,0,0));
			
			//设置Cookies值
			userCookie.Value="voted";
			
			//将Cookies写入客户端.
			Response.AppendCookie(userCookie);

		}
		//=============================
		//将结果更新到数据库
		public void Data_Update(int ID)
		{
			string Values="";
			DataRow MyDataRow;

			for(int i=0;i<DT.Rows.Count;i++)
			{
				MyDataRow=DT.Rows[i];
				// The last row gets no trailing "\r\n", keeping the format Get_Data splits; rows
				// Yes/4 and No/1 give "Yes,4\r\nNo,1".
				if(DT.Rows.Count==i+1)
				{
					Values=Values+MyDataRow["question"].ToString()+","+MyDataRow["votes"].ToString();
				}
				else
				{
					Values=Values+MyDataRow["question"].ToString()+","+MyDataRow["votes"].ToString()+"\r\n";
				}
				Votes_Count=Votes_Count+int.Parse(MyDataRow["votes"].ToString());
					
			}
			
			// Only a posted vote writes back. The text goes through the positional "?" parameter.
			if(Request.Form["vote"]=="yes")
			{
				string strSql2;
				strSql2="update  vote set content=? where id="+ID;
				OleDbCommand sqlcom2=new OleDbCommand(strSql2,conn);
				sqlcom2.Parameters.AddWithValue("@content",Values);
				sqlcom2.ExecuteNonQuery();
			}
		}



		#endregion

		//=============================
		//百分比

		public string Get_Percent(string StrWidth,int CountNum)
		{
			// For example, "3" of 4 gives 0.75 × 100, returned as "75.00". With a CountNum of 0,
			// double division does not throw.
			double Widthdd=Convert.ToDouble(StrWidth)/Convert.ToDouble(CountNum);
			double i=Widthdd*100;
			return i.ToString("f2");
		}
		//=============================
		//获取宽度
		public string Get_Width(string width,int num)
		{
			// Uses integer division: width 300 with num 7 gives "42". Any width below num returns
			// "1".
			if(int.Parse(width)<num)
			{
				return "1";
			}
			else
			{
				return (int.Parse(width)/num).ToString();
			}
		}
		//=============================
		//语言包
		public void GetTags(string P_Language)
		{
			// Only "en" selects English. Session["title"] is set to the heading followed by
			// Session["wzname"].
			switch(P_Language)
			{
				case "en":
					Tags_1="Vote";
					Tags_2="The voting project:";
					Tags_3="The total number of voting:";
					Tags_4="Options";
					Tags_5="Proportion";
					Tags_6="Amount";
					Session["title"]="Vote"+Session["wzname"];
					break;
				default:
					Tags_1="投票结果";
					Tags_2="调查项目：";
					Tags_3="总投票数：";
					Tags_4="选项";
					Tags_5="比例";
					Tags_6="票数";
					Session["title"]="投票结果"+Session["wzname"];
					break;
			}
		}
		//==============================
		//判断字符串是否只由数字组成
		public bool IsNum(string str)
		{
			string strNum="0123456789";
			// Null or empty gives false; any non-digit character also gives false.
			if(str==""||str==null) return false; 
			for(int i=0;i<str.Length;i++)
			{
				if(strNum.IndexOf(str[i])==-1) return false; 
			 }
			return true;
		} 

		#endregion

	}
}
