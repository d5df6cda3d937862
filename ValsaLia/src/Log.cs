/*
 * Save inserts one pa_log row holding the caller's values, the current request URL, a client IP
 * from GetClientIP and the current time; outside a web request the URL is null and the IP is
 * loopback.
 */
using System;
using System.Data.OleDb;
using System.Web;

namespace ValsaLia
{
	public class Log
	{
		public void Save(int SiteId,int IsMaster,string thetype,int state,string username,string description)
		{
			string ip=GetClientIP();		
            Conn Conn=new Conn();
            OleDbConnection myConn=new OleDbConnection(Conn.Constr());
			myConn.Open();			
			// OleDb binds the ? placeholders by position, so the five parameters below must be
			// added in column order; their names are ignored.
			string SqlStr="insert into pa_log([site_id],[task_id],[ismaster],[state],[thetype],[username],[url],[description],[ip],[thedate]) values("+SiteId+",0,"+IsMaster+","+state+",?,?,?,?,?,'"+DateTime.Now+"')";
			OleDbCommand myCmd=new OleDbCommand(SqlStr, myConn);
			myCmd.Parameters.AddWithValue("@thetype",(object)thetype??DBNull.Value);
			myCmd.Parameters.AddWithValue("@username",(object)username??DBNull.Value);
			myCmd.Parameters.AddWithValue("@url",(object)(HttpContext.Current!=null?HttpContext.Current.Request.RawUrl:null)??DBNull.Value);
			myCmd.Parameters.AddWithValue("@description",(object)description??DBNull.Value);
			myCmd.Parameters.AddWithValue("@ip",(object)ip??DBNull.Value);
			myCmd.ExecuteNonQuery();
			myConn.Close();
		}

		private string GetClientIP()
		{
			if(HttpContext.Current==null)
			{
				return "127.0.0.1";
			}
			HttpRequest currentRequest = HttpContext.Current.Request;
			string myIP=currentRequest.ServerVariables["HTTP_X_FORWARDED_FOR"];	
			if(string.IsNullOrEmpty(myIP))
			{
				myIP=currentRequest.ServerVariables["REMOTE_ADDR"];	
			}
			if(string.IsNullOrEmpty(myIP))
			{
				myIP=currentRequest.UserHostAddress;
			}
			if (myIP.IndexOf(",") > 0)
			{
				myIP = myIP.Split(new char[] { ',' })[0];
			}
			// Dots are removed and the rest must be digits, so an IPv6 address, with its colons,
			// becomes "unknown".
			if(!IsNum(myIP.Replace(".","")))
			{
				myIP="unknown";				
			}						
			return myIP;
		}
		
		private bool IsNum(string str) 
		{ 
			// Empty input returns false, so an address made only of dots also becomes "unknown".
			if (string.IsNullOrEmpty(str)) 
			{ 
				return false; 
			}
			string numStr="0123456789"; 
			// 逐个比较 
			for(int i=0;i<str.Length;i++)  
			{ 
				if(numStr.IndexOf(str[i])==-1) 
				{ 
					return false; 
				} 
			} 
			return true; 
		}
	}
}
