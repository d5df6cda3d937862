/*
 * An ASP.NET page that sends a site message, an email or an SMS to one member chosen by username,
 * to a list of member ids, or to a group entered on the form. On a request without the "post" form
 * field, it only prepares page data: the receiver and send mode from the query string, or HTML
 * option lists of member types and departments. On a post, a Get*Receiver method fills the shared
 * comma-separated fields SendMto, EmailSendTo and SmsSendTo. SaveSiteMessage, SendMailMessage or
 * SendMobileMessage then read those fields, add to send_number and set js, which is logged and
 * shown in an alert. The connection opened in Page_Load stays open while these helpers run, and
 * the receiver method must run before any sender.
 */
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
using System.Web.Services;

namespace ValsaLia
{
    public class msgsend : System.Web.UI.Page
    {
        protected Repeater P1;
        protected Label SendState;

        /// <summary>
        /// Set only on a non-post request; SendType becomes "single", "mutiple" or "group"
        /// depending on which query string key is present.
        /// </summary>
        protected string Receiver;
        protected string SendType;
        protected string em_host, em_send, em_pass, em_name,em_sign,em_sendway;//SMTP服务器，发送用户邮箱，邮箱密码，发送邮箱用户名称,邮件签名,邮件发送方式
        /// <summary>
        /// Built by appending option tags, so they start as null and concatenation treats that as
        /// empty text.
        /// </summary>
        protected string MTypeList;
        protected string DepartmentList;
        string msgSender;//系统消息发送者
        /// <summary>
        /// Comma-separated receiver lists filled by GetSingleReceiver, GetMutipleReceiver or
        /// GetGroupReceiver and read by the three send methods.
        /// </summary>
        string SendMto;                                 //发送对象
        string EmailSendTo;                                    //Email发送对象
        string SmsSendTo;//手机短信发送对像
        /// <summary>
        /// Alert text for the response; each send method overwrites it, so the last channel run
        /// decides what the user sees.
        /// </summary>
        string js;//JS提示
        string log_content;//日志内容
        /// <summary>
        /// send_number is added to per inbox row and per valid email, but SMS sending assigns it,
        /// replacing any earlier count.
        /// </summary>
        int siteid, send_number;//siteid站点ID字符  send_number群发数量
        OleDbConnection conn;

        protected void Page_Load(object src, EventArgs e)
        {
            Master_Valicate M_Check = new Master_Valicate();
            M_Check.Master_Check();
            msgSender = M_Check._UserName;
            // int.Parse throws if the SiteId cookie is missing or not numeric.
            siteid = int.Parse(Request.Cookies["SiteId"].Value);     //调用Cookies获取当前站点ID
            
            Conn myconn = new Conn();
            conn = myconn.OleDbConn();

            // The posted "post" value picks the mode; any value other than single, mutiple or
            // group falls to default and sends nothing.
            if (Request.Form["post"] != null)
            {
                conn.Open();
                js = "";
                string sTemp = Request.Form["post"];
                Log myLog = new Log();
                int log_r = 0;

                switch (sTemp)
                {
                    case "single":                             //单人发送
                        GetSingleReceiver();
                        // SendMto stays empty when no member matched; Response.End stops the page
                        // so nothing is sent or logged.
                        if (SendMto == "")
                        {
                            Response.Write("<script type='text/javascript'>alert('没有接收用户!');location.href=location.href</script>");
                            Response.End();
                        }
                        // The three flags are independent checkboxes; each later one overwrites
                        // log_content, so with sendmsg and sendsms both "1" the log records only
                        // the SMS entry.
                        if (Request.Form["sendmsg"] == "1") //站内信息
                        {
                            SaveSiteMessage();
                            log_content = "站内信息发送(接收用户：" + SendMto + ")";
                        }
                        if (Request.Form["sendmail"] == "1") //邮件发送
                        {
                            SendMailMessage();
                            log_content = "邮件发送(接收用户：" + SendMto + ")";
                        }
                        if (Request.Form["sendsms"] == "1") //手机短信发送
                        {
                            SendMobileMessage();
                            log_content = "手机短信发送(接收用户：" + SendMto + ")";
                        }

                        conn.Close();
                        //以下添加日志
                        myLog.Save(int.Parse(Request.Cookies["SiteId"].Value), 1, "send", 1, msgSender, log_content);
                        // The receiver is URL-encoded for the query string, then
                        // JavaScript-encoded because it sits inside a quoted script literal.
                        Response.Write("<script type='text/javascript'>alert('" + HttpUtility.JavaScriptStringEncode(js) + "');location.href='msg_single.aspx?receiver=" + HttpUtility.JavaScriptStringEncode(HttpUtility.UrlEncode(SendMto)) + "&send=ok'</script>");
                        Response.End();
                        break;
                    // Same flow as single, except the log records send_number instead of receiver
                    // names.
                    case "mutiple":                            //多人发送
                        GetMutipleReceiver();
                        if (SendMto == "")
                        {
                            Response.Write("<script type='text/javascript'>alert('没有接收用户!');location.href=location.href</script>");
                            Response.End();
                        }
                        if (Request.Form["sendmsg"] == "1") //站内信息
                        {
                            SaveSiteMessage();
                            log_content = "站内信息发送(发送数：" + send_number + ")";
                        }
                        if (Request.Form["sendmail"] == "1") //邮件发送
                        {
                            SendMailMessage();
                            log_content = "邮件发送(发送数：" + send_number + ")";
                        }
                        if (Request.Form["sendsms"] == "1") //手机短信发送
                        {
                            SendMobileMessage();
                            log_content = "手机短信发送(发送数：" + send_number + ")";
                        }

                        conn.Close();
                        //以下添加日志
                        myLog.Save(int.Parse(Request.Cookies["SiteId"].Value), 1, "send", 1, msgSender, log_content);
                        Response.Write("<script type='text/javascript'>alert('" + HttpUtility.JavaScriptStringEncode(js) + "');location.href='msg_single.aspx?receiver=" + HttpUtility.JavaScriptStringEncode(HttpUtility.UrlEncode(SendMto)) + "&send=ok'</script>");
                        Response.End();
                        break;
                    // Here sendmsg is a channel selector (0 site, 1 email, 2 SMS) rather than a
                    // checkbox, and log_r records 1 for a send and 0 when the chosen list was
                    // empty.
                    case "group":                              //分组群发
                        log_r = 1;
                        log_content = "";
                        GetGroupReceiver();
                        if (Request.Form["sendmsg"] == "0") //站内信息
                        {
                            if (SendMto == "")
                            {
                                log_r = 0;
                                js = "没有接收用户!";
                            }
                            else
                            {
                                SaveSiteMessage();
                            }
                            log_content = "站内信息群发(发送数：" + send_number + ")";
                        }
                        else if (Request.Form["sendmsg"] == "1") //如果为邮件发送
                        {
                            if (EmailSendTo == "")//如果群发列表没有Email
                            {
                                log_r = 0;
                                js = "发送的邮箱地址为空或格式错误";
                            }
                            else
                            {
                                SendMailMessage();
                            }
                            log_content = "邮件群发(发送数：" + send_number + ")";
                        }
                        else if (Request.Form["sendmsg"] == "2") //如果为手机短信发送
                        {
                            if (SmsSendTo == "")//如果群发列表没有号码
                            {
                                log_r = 0;
                                js = "发送的手机地址为空或格式错误。";
                            }
                            else
                            {
                                SendMobileMessage();
                            }
                            log_content = "短信群发(发送数：" + send_number + ")";
                        }

                        conn.Close(); //关闭数据连接
                        //以下添加日志
                        myLog.Save(int.Parse(Request.Cookies["SiteId"].Value), 1, "send", log_r, msgSender, log_content);
                        // Returns to this page with the same channel and datafrom values, so the
                        // group form reopens as it was.
                        Response.Write("<script type='text/javascript'>alert('" + HttpUtility.JavaScriptStringEncode(js) + "');location.href='msgsend.aspx?sendmsg=" + HttpUtility.JavaScriptStringEncode(HttpUtility.UrlEncode(Request.Form["sendmsg"])) + "&datafrom=" + HttpUtility.JavaScriptStringEncode(HttpUtility.UrlEncode(Request.Form["datafrom"])) + "'</script>");
                        Response.End();
                        break;
                    default:
                        break;
                }
            }
            else
            {
                conn.Open();

                // receiver takes precedence over receiverids; with neither present, the group form
                // data is built instead.
                if (Request.QueryString["receiver"] != null)           //得到URL传进来的用户名
                {
                    Receiver = Request.QueryString["receiver"];
                    SendType = "single";
                }
                else if (Request.QueryString["receiverids"] != null)          //得到URL传进来的用户名ID(mutiple)
                {
                    Receiver = Request.QueryString["receiverids"];
                    SendType = "mutiple";
                }                
                else
                {
                    //读取用户数据类型   
                    MemberTypeList();

                    //读取部门
                    yiji(0);
                    SendType = "group";
                }

                conn.Close();
            }

        }

        /// <summary>
        /// 读取用户数据类型
        /// </summary>
        void MemberTypeList()
        {
            // One option per member type, ordered by xuhao and then id.
            string sqlt = "select id,name from pa_member_type  order by xuhao,id";
            OleDbCommand ocmdt = new OleDbCommand(sqlt, conn);
            OleDbDataReader odrt = ocmdt.ExecuteReader();
            while (odrt.Read())
            {
                MTypeList += "<option value='" + odrt["id"].ToString() + "'>" + odrt["name"].ToString() + "</option>\r\n";
            }
            odrt.Close();
        }
        
        /// <summary>
        /// 读取部门
        /// </summary>
        /// <param name="s"></param>
        void yiji(int s)
        {
            // s is the parent id, and 0 lists top-level departments; the int is concatenated, so
            // only digits reach the SQL.
            string sqlstr_JS = "select id,parent_id,name,xuhao,list_level from pa_department where parent_id=" + s + " order by xuhao,id";
            OleDbCommand odcmd = new OleDbCommand(sqlstr_JS, conn);
            OleDbDataReader odr = odcmd.ExecuteReader();
            string kj = "";
            int j = 1;
            while (odr.Read())
            {
                kj = "";
                // The indent comes from list_level. For example, level 3 gives two pairs of &nbsp;
                // followed by "|-", and level 1 gets no prefix.
                j = int.Parse(odr["list_level"].ToString());               
                for (int i = 1; i < j; i++)
                {
                    kj += "&nbsp;&nbsp;";
                }
                if (j > 1) { kj += "|-"; }
                DepartmentList += "<option  value='" + odr["id"].ToString() + "'>" + kj + odr["name"].ToString() + "</option>\r\n";
                // Recursing right after each row lists every department's children directly below
                // it, giving a depth-first tree order in DepartmentList.
                yiji(int.Parse(odr["id"].ToString()));
            }
            odr.Close();
        }

        /// <summary>
        /// 保存站内信息到收件箱和发件箱
        /// </summary>
        void SaveSiteMessage()
        {
            string title = Request.Form["fb_title"];
            string TXCONTENT = Request.Form["Content"];
            DateTime TXTIME = System.DateTime.Now;

            //添加收件箱
            string sSql = "select top 1 * from pa_msg_inbox";
            OleDbDataAdapter Oldp = new OleDbDataAdapter(sSql, conn);
            // The command builder must exist for Update to generate the INSERT command, even
            // though odb is not used directly.
            OleDbCommandBuilder odb = new OleDbCommandBuilder(Oldp);
            DataSet ds = new DataSet();
            Oldp.Fill(ds, "msg");

            string[] SendToList;
            SendToList = SendMto.Split(',');
            DataRow Datarw;

            for (int j = 0; j < SendToList.Length; j++)
            {
                // Empty entries from doubled or trailing commas are skipped; "a,,b" adds two rows
                // and raises send_number by 2.
                if (SendToList[j] == "") continue;
                Datarw = ds.Tables["msg"].NewRow();
                send_number++;
                Datarw["Site_id"] = siteid;
                Datarw["sender"] = msgSender;
                Datarw["receiver"] = SendToList[j];
                Datarw["title"] = title;
                Datarw["content"] = TXCONTENT;
                Datarw["readed"] = 0;
                Datarw["thedate"] = TXTIME;

                ds.Tables["msg"].Rows.Add(Datarw);
            }
            Oldp.Update(ds, "msg");

            //添加发件箱
            sSql = "select top 1 * from pa_msg_outbox";
            Oldp = new OleDbDataAdapter(sSql, conn);
            odb = new OleDbCommandBuilder(Oldp);
            ds = new DataSet();
            Oldp.Fill(ds, "msg");

            // The outbox gets a single row whose receiver is the whole comma-separated list.
            Datarw = ds.Tables["msg"].NewRow();
            Datarw["Site_id"] = siteid;
            Datarw["sender"] = msgSender;
            Datarw["receiver"] = SendMto;
            Datarw["title"] = title;
            Datarw["content"] = TXCONTENT;
            Datarw["sended"] = 1;
            Datarw["thedate"] = TXTIME;

            ds.Tables["msg"].Rows.Add(Datarw);
            Oldp.Update(ds, "msg");

            js = "发送成功!";
        }

        //发送邮件信息
        void SendMailMessage()
        {
            if (EmailSendTo != "")
            {
                string title = Request.Form["fb_title"];
                string TXCONTENT = Request.Form["Content"];
                string[] SendToList = EmailSendTo.Split(',');
                SendMessage m_email = new SendMessage(siteid);
                for (int j = 0; j < SendToList.Length; j++)
                {
                    // Entries that fail isEmail are skipped without being counted; in group mode
                    // the list is raw form text, so spacing around commas makes an address fail.
                    if (isEmail(SendToList[j]))
                    {
                        send_number++;
                        m_email.SendEmail(SendToList[j], "", "", title, TXCONTENT);
                    }
                }
            }
            js = "发送成功!";
        }

        /// <summary>
        /// 发送手机短信信息
        /// </summary>
        void SendMobileMessage()
        {
            if (SmsSendTo != "")
            {
                string smscon = Request.Form["SmsContent"];
                // Counts every comma-separated entry, including empty ones, so "a,b," gives 3.
                int i = SmsSendTo.Split(',').Length;
                send_number = i;
                SendMessage m_sms = new SendMessage(siteid);
                // SendSms returns a status string; only "success" is replaced with the local
                // success text, and any other value is shown as returned.
                js = m_sms.SendSms(SmsSendTo, smscon);
            }
            else
            {
                js = "用户的手机号码未填写或格式错误";
            }

            if (js == "success")
            {
                js = "发送成功!";
            }
        }

        /// <summary>
        /// 单人发送时读取接收用户通讯信息
        /// </summary>
        void GetSingleReceiver()
        {
            // Reset so that a username with no match leaves all three lists empty, which Page_Load
            // checks.
            SendMto = "";
            EmailSendTo = "";
            SmsSendTo = "";

            string sqlstr = "select username,email,mobile from pa_member where username=?";
            OleDbCommand odcmd1 = new OleDbCommand(sqlstr, conn);
            // OleDb binds parameters by position to "?", so the name is only a label; a missing
            // form value becomes an empty string.
            odcmd1.Parameters.AddWithValue("@username", Request.Form["Receiver"] ?? "");
            OleDbDataReader dr = odcmd1.ExecuteReader();

            if (dr.Read())
            {
                SendMto = dr["username"].ToString();
                EmailSendTo = dr["email"].ToString();

                // The email is kept without checking here because SendMailMessage filters it,
                // while an invalid mobile is dropped.
                if (IsMobile(dr["mobile"].ToString()))
                {
                    SmsSendTo = dr["mobile"].ToString();
                }
            }
            dr.Close();
        }

        /// <summary>
        /// 列表发送时读取接收用户通讯信息
        /// </summary>
        void GetMutipleReceiver()
        {
            SendMto = "";
            EmailSendTo = "";
            SmsSendTo = "";

            string ids = Request.Form["Receiver"];
            string str;
            // A list that is not all digits is split and only all-digit ids are kept, so the SQL
            // text can contain only digits and commas; " 5, x,7" becomes "5,7".
            if (isNumber(ids))
            {
                str = "select username,email,mobile from pa_member where id=" + ids;
            }
            else
            {
                string idlist = "";
                if (ids != null)
                {
                    foreach (string id in ids.Split(','))
                    {
                        if (isNumber(id.Trim())) idlist += (idlist == "" ? "" : ",") + id.Trim();
                    }
                }
                // "0" keeps the IN clause syntactically valid when no usable id remains.
                if (idlist == "") idlist = "0";
                str = "select username,email,mobile from pa_member where id in(" + idlist + ")";
            }

            OleDbCommand cmd = new OleDbCommand(str, conn);
            OleDbDataReader dr = cmd.ExecuteReader();

            while (dr.Read())
            {
                // Each value is followed by a comma, and the last comma is trimmed after the loop.
                SendMto = SendMto + dr["username"].ToString() + ",";
                EmailSendTo = EmailSendTo + dr["email"].ToString() + ",";
                // Members without a valid mobile are left out of SmsSendTo, so the three lists
                // need not line up by position.
                if (IsMobile(dr["mobile"].ToString()))
                {
                    SmsSendTo = SmsSendTo + dr["mobile"].ToString() + ",";
                }
            }
            dr.Close();

            if (SendMto != "")
                SendMto = SendMto.Substring(0, SendMto.Length - 1);

            if (EmailSendTo != "")
                EmailSendTo = EmailSendTo.Substring(0, EmailSendTo.Length - 1);

            if (SmsSendTo != "")
                SmsSendTo = SmsSendTo.Substring(0, SmsSendTo.Length - 1);
        }

        /// <summary>
        /// 分组发送时读取接收对象
        /// </summary>
        void GetGroupReceiver()
        {
            SendMto = "";                      //发送对象
            EmailSendTo = "";
            SmsSendTo = "";

            // Only the list for the chosen channel is filled from the one "receiver" field; the
            // other two stay empty.
            if (Request.Form["sendmsg"] == "0")           //站内信息
            {
                SendMto = Request.Form["receiver"];
            }
            else if (Request.Form["sendmsg"] == "1")      //邮件
            {
                EmailSendTo = Request.Form["receiver"];
            }
            else if (Request.Form["sendmsg"] == "2")      //手机短信
            {
                SmsSendTo = Request.Form["receiver"];
            }
        }

        bool isEmail(string isStr)
        {
            string pattern = "^([a-zA-Z0-9_\\-\\.]+)@((\\[[0-9]{1,3}\\.[0-9]{1,3}\\.[0-9]{1,3}\\.)|(([a-zA-Z0-9\\-]+\\.)+))([a-zA-Z]{2,4}|[0-9]{1,3})(\\]?)$";
            Regex regex = new Regex(pattern);
            return regex.IsMatch(isStr);
        }

        bool IsMobile(string _m)
        {
            // Needs exactly 11 digits starting with 1 and then 3, 4, 5 or 8; "13812345678" matches
            // and "17012345678" does not.
            return Regex.IsMatch(_m, "^1[3458]\\d{9}$", RegexOptions.IgnoreCase);
        }

        bool isNumber(string str)
        {
            // Null or empty returns false; only the characters 0-9 are accepted, so "12 " or "-3"
            // fails, and there is no length limit.
            if (string.IsNullOrEmpty(str))
            {
                return false;
            }
            string text = "0123456789";
            for (int i = 0; i < str.Length; i++)
            {
                if (text.IndexOf(str[i]) == -1)
                {
                    return false;
                }
            }
            return true;
        }
    }
}
