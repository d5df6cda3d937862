/*
 * Writes one audit row into the pa_log table for each call to Save, recording the site, master
 * flag, state, type, user name, description, request URL, client IP and current time. Save gets
 * the address from GetClientIP, which checks it with IsNum, cuts long text fields, then opens its
 * own connection, runs the insert and closes it.
 */
using System;
using System.Web;
using System.Data.OleDb;
using System.Configuration;

namespace ValsaLia
{
    public class Log
    {
        public void Save(int SiteId, int IsMaster, string thetype,int state,string username,string description)
        {
            string ip = GetClientIP();
            Conn conn = new Conn();
            OleDbConnection adocn = conn.OleDbConn();
            adocn.Open();
            string m_SqlType="";
            // When the DbType setting is "1", the date literal gets an N prefix; otherwise it
            // stays a plain quoted string.
            if (ConfigurationManager.AppSettings["DbType"].ToString()=="1")
            {
                m_SqlType = "N";//Mssql需要的类型格式
            }
            //防止行过长报 参数太多
           
            if (description.Length>250)
            {
                // A 300-character description keeps only its first 250 characters.
                description=description.Substring(0, 250);
            }
            string thisurl = HttpContext.Current != null ? HttpContext.Current.Request.RawUrl : "";
            if (thisurl.Length>250)
            {
                thisurl=thisurl.Substring(0,250);
            }
            string adotext = "insert into pa_log([site_id],[task_id],[ismaster],[state],[thetype],[username],[url],[description],[ip],[thedate])"
						  + " values(" + +SiteId + ",0," + IsMaster + "," + state + ",?,?,?,?,?," + m_SqlType + "'" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "')";
            OleDbCommand command_1 = new OleDbCommand(adotext, adocn);
            // OleDb binds "?" placeholders by position, not by name, so these five calls must stay
            // in the column order thetype, username, url, description, ip.
            command_1.Parameters.AddWithValue("@thetype", thetype);
            command_1.Parameters.AddWithValue("@username", username);
            command_1.Parameters.AddWithValue("@url", thisurl);
            command_1.Parameters.AddWithValue("@description", description);
            command_1.Parameters.AddWithValue("@ip", ip);
            command_1.ExecuteNonQuery();
            adocn.Close();
        }

        // 获取登录用户IP地址
        private string GetClientIP()
        {
            // With no HTTP context, such as outside a request, the loopback address is logged.
            if (System.Web.HttpContext.Current == null)
                return "127.0.0.1";
            HttpRequest Request = System.Web.HttpContext.Current.Request;
            string ip_value = Request.ServerVariables["HTTP_X_FORWARDED_FOR"];
            if (String.IsNullOrEmpty(ip_value))
            {
                ip_value = Request.ServerVariables["REMOTE_ADDR"];
            }
            if (String.IsNullOrEmpty(ip_value))
            {
                ip_value = Request.UserHostAddress;
            }
            if (ip_value.IndexOf(",") > 0)
            {
                ip_value = ip_value.Split(',')[0];
            }
            if (!(IsNum(ip_value.Replace(".", ""))))
            {
                ip_value = "unknown";
            }
            return ip_value;
        }

        /// <summary>
        /// Returns true only for a non-empty string made up entirely of the characters 0 to 9.
        /// </summary>
        private bool IsNum(string str)
        {
            if (String.IsNullOrEmpty(str))
            {
                return false;
            }
            string num = "0123456789";
            for (int i = 0; i < str.Length; i++)
            {
                if (num.IndexOf(str[i]) == -1)
                {
                    return false;
                }
            }
            return true;
        }
        
    }
}
