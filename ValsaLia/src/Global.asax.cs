/*
 * Runs scheduled HTTP tasks stored in the pa_task table, driven by a 15-minute timer that
 * Application_Start creates. On each tick, OnTimeEvent opens one connection whose type comes from
 * the DbType setting. It runs a month, a week and a day query for the host that Session_Start
 * captured, and DoTask re-reads each matching row and passes it to Request_Url. Request_Url calls
 * the task's address, then Update_Task stamps prevdate and Save_Log records the outcome, all over
 * that shared connection. The static AutoTaskVars array carries a busy flag and the host string
 * between ticks.
 */
using System;
using System.Web;
using System.Web.SessionState;
using System.Data.OleDb;
using System.Configuration;
using System.Text.RegularExpressions;
using System.Threading;

namespace ValsaLia {
	public class Global : System.Web.HttpApplication {
		private OleDbConnection conn;
		private OleDbCommand comm;
		private int CurrentWeek,CurrentDay,CurrentHour;
		private string Dbtype,Ids,sql;
		/// <summary>
		/// Index 0 is "1" while a tick is running and "0" otherwise; index 1 holds the
		/// "server:port" host, which stays empty until Session_Start fills it.
		/// </summary>
		private static string[] AutoTaskVars;

		protected void Application_Start(Object sender, EventArgs e) {
			System.Timers.Timer t = new System.Timers.Timer();
			t.Elapsed+=new System.Timers.ElapsedEventHandler(OnTimeEvent);
			// 15 × 60 × 1000 = 900000 ms; with AutoReset true the timer keeps firing every 15
			// minutes.
			t.Interval=15*60*1000;
			t.Enabled=true;
			t.AutoReset=true;
			AutoTaskVars=new string[2]{"0",""};
			BuildLog("Application启动");
		}

		private void BuildLog(string message) {
		}

		private void OnTimeEvent(Object source,System.Timers.ElapsedEventArgs e) {
			BuildLog("AutoTaskVars[0]："+AutoTaskVars[0]);
			// A tick that fires while the previous one still holds the flag returns at once
			// instead of overlapping it; the finally block resets the flag even if a query throws.
			if(AutoTaskVars[0]=="1") {
				return;
			}
			AutoTaskVars[0]="1";
			try {
			DateTime CurrentDate=DateTime.Now;
			CurrentDay=CurrentDate.Day;
			CurrentWeek=GetWeek(CurrentDate);
			CurrentHour=CurrentDate.Hour;
			Dbtype=ConfigurationManager.AppSettings["DbType"].ToString();
			conn=new OleDbConnection(Constr());
			conn.Open();
			string the_domain=AutoTaskVars[1];
			//按月
			if(Dbtype=="0") {
				// DbType "0" selects Access syntax (quoted intervals, Now()), any other value SQL
				// Server syntax. Day and hour lists are stored comma-wrapped, so day 5 matches
				// ",1,5,20," through like '%,5,%' but not ",15,". Requiring prevdate to be at
				// least an hour old stops a task from running twice in one hour, and enddate must
				// fall on a later day than today.
				sql="select id from pa_task where [domain]=? and [isopen]=1 and [do_cycle]='month' and datediff('d',enddate,Now())<0 and [do_day] like '%,"+CurrentDay+",%' and [do_hour] like '%,"+CurrentHour+",%' and datediff('h',prevdate,Now())>=1";
			}
			else {
				sql="select id from pa_task where [domain]=? and [isopen]=1 and [do_cycle]='month' and datediff(day,enddate,getdate())<0 and [do_day] like '%,"+CurrentDay+",%' and [do_hour] like '%,"+CurrentHour+",%' and datediff(hour,prevdate,getdate())>=1";
			}
			DoTask(sql,the_domain);
			//按周
			if(Dbtype=="0") {
				// CurrentWeek runs from 1 for Monday to 7 for Sunday and is matched against the
				// comma-wrapped do_week list.
				sql="select id from pa_task where [domain]=? and [isopen]=1 and [do_cycle]='week' and datediff('d',enddate,Now())<0 and [do_week] like '%,"+CurrentWeek+",%' and [do_hour] like '%,"+CurrentHour+",%' and datediff('h',prevdate,Now())>=1";
			}
			else {
				sql="select id from pa_task where [domain]=? and [isopen]=1 and [do_cycle]='week' and datediff(day,enddate,getdate())<0  and [do_week] like '%,"+CurrentWeek+",%' and [do_hour] like '%,"+CurrentHour+",%' and datediff(hour,prevdate,getdate())>=1";
			}
			DoTask(sql,the_domain);
			//按日
			if(Dbtype=="0") {
				// Daily tasks are filtered by hour only.
				sql="select id from pa_task where [domain]=? and [isopen]=1 and [do_cycle]='day' and datediff('d',enddate,Now())<0 and [do_hour] like '%,"+CurrentHour+",%' and datediff('h',prevdate,Now())>=1";
			}
			else {
				sql="select id from pa_task where [domain]=? and [isopen]=1 and [do_cycle]='day' and datediff(day,enddate,getdate())<0 and [do_hour] like '%,"+CurrentHour+",%' and datediff(hour,prevdate,getdate())>=1";
			}
			DoTask(sql,the_domain);
			}
			finally {
				if(conn!=null) {
					conn.Close();
				}
				AutoTaskVars[0]="0";
			}
			BuildLog("TimeEvent Over");
		}

		private void DoTask(string sql,string domain) {
			// Ids starts as the placeholder "0". After reading ids 3 and 7 it is "0,3,7", and
			// stripping "0," leaves "3,7". With no rows it stays "0" and the method returns.
			Ids="0";
			BuildLog("读取sql"+sql);
			comm=new OleDbCommand(sql,conn);
			comm.Parameters.AddWithValue("@domain",domain);
			OleDbDataReader rsObj=comm.ExecuteReader();
			while(rsObj.Read()) {
				Ids+=","+rsObj["id"].ToString();
			}
			rsObj.Close();
			if(Ids.StartsWith("0,")) {
				Ids=Ids.Substring(2);
			}
			if(Ids=="0") {
				return;
			}
			string[] taskIds=Ids.Split(',');
			for(int i=0;i<taskIds.Length;i++) {
				if(taskIds[i]=="") {
					continue;
				}
				// Each id is read again to get the fields Request_Url needs, and each reader is
				// closed before the next command runs on the shared connection. Rows with an empty
				// fileurl are skipped and not stamped.
				sql="select [site_id],[name],[domain],[fileurl],[parameter],[isloop] from pa_task where id="+taskIds[i];
				comm=new OleDbCommand(sql,conn);
				rsObj=comm.ExecuteReader();
				if(rsObj.Read()) {
					if(rsObj["fileurl"].ToString()!="") {
						Request_Url(int.Parse(rsObj["site_id"].ToString()),rsObj["domain"].ToString().Trim(),rsObj["fileurl"].ToString(),rsObj["parameter"].ToString(),int.Parse(taskIds[i]),rsObj["name"].ToString(),rsObj["isloop"].ToString());
					}
				}
				rsObj.Close();
			}
		}

		/// <summary>
		/// Maps DayOfWeek to 1 for Monday through 7 for Sunday, whereas DayOfWeek itself numbers
		/// Sunday as 0.
		/// </summary>
		private int GetWeek(DateTime today) {
			int WeekDay=0;
			if(today.DayOfWeek==DayOfWeek.Monday) {
				WeekDay=1;
			}
			else {
				if(today.DayOfWeek==DayOfWeek.Tuesday) {
					WeekDay=2;
				}
				else {
					if(today.DayOfWeek==DayOfWeek.Wednesday) {
						WeekDay=3;
					}
					else {
						if(today.DayOfWeek==DayOfWeek.Thursday) {
							WeekDay=4;
						}
						else {
							if(today.DayOfWeek==DayOfWeek.Friday) {
								WeekDay=5;
							}
							else {
								if(today.DayOfWeek==DayOfWeek.Saturday) {
									WeekDay=6;
								}
								else {
									if(today.DayOfWeek==DayOfWeek.Sunday) {
										WeekDay=7;
									}
								}
							}
						}
					}
				}
			}
			return WeekDay;
		}

		private void Request_Url(int SiteId,string TheDoamin,string TaskFile,string Parameter,int TaskId,string Name,string IsLoop) {
			//TaskId任务ID
			//Name任务名称
			string the_domain=AutoTaskVars[1];
			// A "?" is added only when the file part has no query string yet, so fileurl "a.aspx"
			// with parameter "x=1" gives "a.aspx?x=1".
			if(TaskFile.IndexOf("?")<0) {
				Parameter="?"+Parameter;
			}
			string TheUrl;
			if(TaskFile.IndexOf("http://")>=0) {
				TheUrl=TaskFile+Parameter;
			}
			else {
				TheUrl="http://"+TheDoamin+"/e/task/"+TaskFile+Parameter;
			}
			BuildLog("Request_Url任务开始(任务名称"+Name+"，任务地址"+TheUrl+")");
			int state=1;
			string description="执行："+Name;
			try {
				System.Net.HttpWebRequest myRequest=(System.Net.HttpWebRequest)System.Net.HttpWebRequest.Create(TheUrl);
				// The timeout is 600000 ms, or 10 minutes, and the busy flag stays set while the
				// request waits.
				myRequest.Timeout=600000;
				myRequest.Referer=the_domain;
				System.Net.HttpWebResponse myResponse=(System.Net.HttpWebResponse)myRequest.GetResponse();
				myResponse.Close();
			}
			catch(System.Exception ex) {
				// Any failure, including an error status that GetResponse raises as a
				// WebException, sets state 0 and adds the message to the description; an attached
				// error response is closed.
				System.Net.WebException wex=ex as System.Net.WebException;
				if(wex!=null && wex.Response!=null) {
					wex.Response.Close();
				}
				state=0;
				description="执行："+Name+"(错误："+ex.Message+")";
			}
			// The task is stamped whether the call succeeded or not, so a failing task is not
			// retried within the same hour.
			Update_Task(TaskId,IsLoop);
			Save_Log(SiteId,TaskId,"dotask",state,description);
		}

		private void Update_Task(int Id,string isloop_task) {
			DateTime now_date=DateTime.Now;
			string sql;
			// An isloop of "0" marks a one-shot task, so isopen is cleared and later queries no
			// longer select it.
			if(isloop_task=="0") {
				sql="update pa_task set [isopen]=0,[prevdate]='"+now_date+"' where id="+Id;
			}
			else {
				sql="update pa_task set [prevdate]='"+now_date+"' where id="+Id;
			}
			OleDbCommand updateComm=new OleDbCommand(sql,conn);
			updateComm.ExecuteNonQuery();
		}

		private void Save_Log(int SiteId,int TaskId,string thetype,int state,string description) {
			// Tasks whose site_id is below 1 get no log row.
			if(SiteId<1) {
				return;
			}
			string sql="insert into pa_log([site_id],[task_id],[state],[thetype],[description],[thedate]) values("+SiteId+","+TaskId+","+state+",'"+thetype+"',?,'"+DateTime.Now+"')";
			OleDbCommand logComm=new OleDbCommand(sql,conn);
			logComm.Parameters.AddWithValue("@description",description);
			logComm.ExecuteNonQuery();
		}

		private string Constr() {
			string connStr;
			// DbType "1" uses the SqlConnection setting as is. Otherwise the Access string has the
			// application base directory put in front of its Data Source path, and if the pattern
			// does not match, the string is used unchanged.
			if(Dbtype=="1") {
				connStr=ConfigurationManager.AppSettings["SqlConnection"].ToString();
			}
			else {
				connStr=ConfigurationManager.AppSettings["AccessConnection"].ToString();
				Regex reg=new Regex("Provider=(?<Provider>.+);Data Source=(?<Path>.+)",RegexOptions.IgnoreCase);
				Match mc=reg.Match(connStr);
				if(mc.Success) {
					connStr="Provider="+mc.Groups["Provider"].Value+";Data Source="+AppDomain.CurrentDomain.BaseDirectory+mc.Groups["Path"].Value;
				}
			}
			return connStr;
		}

		private string sql_format(string str) {
			string  SQLStr=str.Replace("'","''");
			SQLStr=SQLStr.Replace("\"","\"");
			return SQLStr;
		}

		private void Application_Error(Object sender, EventArgs e) {
		}

		private void Session_Start(Object sender, EventArgs e) {
			// Only the first session sets the host, for example "localhost:8080"; later sessions
			// leave it as it is.
			if(AutoTaskVars[1]=="") {
				AutoTaskVars[1]=HttpContext.Current.Request.ServerVariables["SERVER_NAME"]+":"+HttpContext.Current.Request.Url.Port;
			}
		}

		private void Session_End(Object sender, EventArgs e) {
		}

		protected void Application_End(Object sender, EventArgs e) {
			// Waits one second, then requests restore_application.aspx on the stored host with a
			// one-second timeout.
			System.Threading.Thread.Sleep(1000);
			string the_domain=AutoTaskVars[1];
			string TheUrl="http://"+the_domain+"/e/aspx/restore_application.aspx";
			System.Net.HttpWebRequest myRequest=(System.Net.HttpWebRequest)System.Net.HttpWebRequest.Create(TheUrl);
			myRequest.Timeout=1000;
			BuildLog("Application结束(同时请求"+TheUrl+")");
			System.Net.HttpWebResponse myResponse=(System.Net.HttpWebResponse)myRequest.GetResponse();
		}
	}
}
