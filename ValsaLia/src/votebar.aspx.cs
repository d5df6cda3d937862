/*
 * Reads one vote record, chosen by the numeric "id" query-string value, and exposes its fields to
 * the page markup: the title, the options and a language-dependent prompt with two image paths.
 * Page_Load opens the connection, Get_Data reads the row and calls GetTags, and then the
 * connection is closed.
 */
using System;
using System.Data.OleDb;

namespace ValsaLia
{
	public class votebar : System.Web.UI.Page
	{
		public string Vote_Title;
		public string Content;
		public string Style;		
		public string Tags_1,Tags_2,Tags_3;
		
		public int Id;					
		OleDbConnection conn;
		public void Page_Load(object sender, System.EventArgs e)
		{
			Conn MyConn=new Conn();	
			string strcon=MyConn.Constr();
			conn= new OleDbConnection(strcon);
			conn.Open();
			Get_Data();
			conn.Close();
		} 

		#region 取出信息
		//==============================
		public void Get_Data()
		{			
			// A missing, empty or non-digit id ends the response, so int.Parse below only sees
			// digit strings.
			if(IsNum(Request.QueryString["id"])==false)
			{
				Response.End();
			}
			else
			{
				Id=int.Parse(Request.QueryString["id"]);
			}

			
			string strSql;
			strSql="select * from vote where id="+Id;
			OleDbCommand sqlcom=new OleDbCommand(strSql,conn);
			OleDbDataReader m_read=sqlcom.ExecuteReader();
			if(m_read.Read())
			{
				Vote_Title=m_read["title"].ToString();
				// Stored lines become "|"-separated segments, e.g. "Yes,3\r\nNo,1" becomes
				// "Yes,3|No,1".
				Content=m_read["content"].ToString().Replace("\r\n","|");
				Style=m_read["style"].ToString();	
				GetTags(m_read["planguage"].ToString());
			}
		}

		#region 语言包

		public void GetTags(string P_Language)
		{
			// Only "en" selects English; any other value, including empty, gets the Chinese prompt
			// and default images.
			switch(P_Language)
			{
				case "en":
					Tags_1="Please select an option!";
					Tags_2="/images/public/en_vote_1.gif";
					Tags_3="/images/public/en_vote_2.gif";
					break;
				default:
					Tags_1="请选择一个选项!";
					Tags_2="/images/public/vote_1.gif";
					Tags_3="/images/public/vote_2.gif";
					break;
			}
		}

		#endregion
		//==============================
		//判断字符串是否只由数字组成
		public bool IsNum(string str)
		{
			string strNum="0123456789";
			// Null or empty gives false; otherwise every character must be an ASCII digit, so "-1"
			// and "1.5" fail.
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
