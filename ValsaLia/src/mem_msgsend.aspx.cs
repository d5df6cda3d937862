/*
 * Renders and handles a member's compose form for messages that go to inbox rows, email or SMS,
 * and records each outgoing message in an outbox table. Page_Load opens one OleDb connection,
 * which every helper shares through the myConnection field, and closes it in a finally block. On a
 * GET it checks the member's permission string and builds the friend-category options. It may also
 * prefill the form from a reply, a forward or a sendto query value, and the protected string
 * fields carry these values to the markup. On a POST it checks the referer and then either sends
 * or saves a draft. Sending expands friend categories into receivers, looks up contacts and writes
 * inbox rows, and both paths write an outbox row and end the response with a script alert and
 * redirect.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Text;
using System.Data.OleDb;
using System.Text.RegularExpressions;

namespace ValsaLia
{
    /// <summary>
    /// Expects _UserName and either _DepartmentId or _MemberTypeId to be set before Page_Load,
    /// since every query and permission lookup reads them.
    /// </summary>
    public class mem_msgsend : System.Web.UI.UserControl
    {
        /// <summary>
        /// Opened in Page_Load and closed there in finally, so every helper assumes it is already
        /// open.
        /// </summary>
        OleDbConnection myConnection;
        /// <summary>
        /// Scratch command reassigned by most queries; nothing relies on it between calls.
        /// </summary>
        OleDbCommand myCommand;

        /// <summary>
        /// Values read by the markup: receivers, title and content prefill the form, Friend_Sort
        /// holds option elements, and the Editor_ and Send fields hold permission flags set by
        /// Init.
        /// </summary>
        protected string Receiver_Users;
        protected string Receiver_Sort;
        protected string The_Title;
        protected string The_Content;
        protected string Editor_ImageUpload;
        protected string Editor_AttachmentUpload;
        protected string Friend_Sort;
        protected string SendEmail;
        protected string SendSms;

        private string SiteId;
        private string UserName;
        /// <summary>
        /// Set by Check_User_In for the member just checked and read straight afterwards in the
        /// Send_Msg loop, so it holds the current recipient's address only inside that loop.
        /// </summary>
        private string Receiver_Email;
        private string sql;
        /// <summary>
        /// Text shown in the final alert of Send_Msg; set by Send_Sms, Send_Email or the inbox
        /// branch.
        /// </summary>
        private string Result_Msg;
        /// <summary>
        /// Comma-separated lists without a trailing comma, filled by Get_Contacts and read by
        /// Send_Email and Send_Sms, so Get_Contacts must run first.
        /// </summary>
        private string Email_List;
        private string Mobile_List;
        /// <summary>
        /// Init and IsPermit read the department's m_set when DepartmentId is above zero, otherwise
        /// the member type's m_set.
        /// </summary>
        private int MemberTypeId;
        private int DepartmentId;
        //-------------------------------------------
        public string _UserName
        {
            // Set-only inputs: UserName is the sender and owner in every query, and the two ids
            // pick the permission row.
            set
            {
                UserName = value;
            }
        }
        public int _MemberTypeId
        {
            set
            {
                MemberTypeId = value;
            }
        }
        public int _DepartmentId
        {
            set
            {
                DepartmentId = value;
            }
        }
        /// <summary>
        /// The finally block closes the connection on every path, including the early exits through
        /// Response.End inside the helpers.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            Conn myconn = new Conn();
            myConnection = myconn.OleDbConn();
            myConnection.Open();
            try
            {
            // SiteId comes from the s query value and is parsed with int.Parse wherever rows or
            // senders are created, so a non-numeric s makes those paths throw.
            SiteId = Request.QueryString["s"];
            //---------------------------------------------
            if (Request.Form["post"] != null)
            {
                CheckSubmit();
                // Any post value other than send saves a draft instead.
                if (Request.Form["post"] == "send") { Send_Msg(); }
                else
                {
                    Save_Msg();
                }
            }
            else
            {
                // Init runs first because it ends the response when the member lacks the message
                // permission.
                Init();
                Get_FriendSort();
                //----------------------------------------------
                if (Check_Id(Request.QueryString["replyid"]))
                {
                    Get_ReplyMsg();
                }
                // If both replyid and forwardid are present, the forward values overwrite the
                // reply prefill when an outbox row is found.
                if (Check_Id(Request.QueryString["forwardid"]))
                {
                    Get_ForwardMsg();
                }
                // sendto prefills the receiver only when it is made of CJK characters, or letters,
                // digits and underscore, or both; see Is_Arguments.
                if (Is_Arguments(Request.QueryString["sendto"]))
                {
                    Receiver_Users = Request.QueryString["sendto"];
                }
            }
            }
            finally
            {
                myConnection.Close();
            }
        }

        //================================
        private void Get_FriendSort() //好友分类
        {
            // The default category with value 0 comes first, followed by one option per category
            // owned by the current user.
            Friend_Sort = "<option value='0'>默认分类</option>";
            sql = "select id,sort_name from pa_friends_sort where owner='" + Inject_Str(UserName) + "'";
            myCommand = new OleDbCommand(sql, myConnection);
            OleDbDataReader myreader = myCommand.ExecuteReader();
            while (myreader.Read())
            {
                Friend_Sort = Friend_Sort + "<option value='" + myreader["id"].ToString() + "'>" + myreader["sort_name"].ToString() + "</option>";
            }
            myreader.Close();
        }
        //------------------------------------
        private void Get_ReplyMsg() //回复
        {
            int myMsgid;
            OleDbDataReader myDataReader;
            // Check_Id has already accepted this string, so the conversion succeeds; the receiver
            // parameter limits the lookup to messages addressed to the current user.
            myMsgid = Convert.ToInt32(Request.QueryString["replyid"]);
            sql = "select * from pa_msg_inbox where id=" + myMsgid + " and receiver=?";
            myCommand = new OleDbCommand(sql, myConnection);
            myCommand.Parameters.AddWithValue("@receiver", UserName ?? "");
            myDataReader = myCommand.ExecuteReader();
            if (myDataReader.Read())
            {
                // The reply goes back to the original sender with a re: prefix on the title, and
                // the original is quoted below a header with its title, the sender login with true
                // name in angle brackets, and the date.
                The_Title = "re:" + Format_Html(myDataReader["title"].ToString());
                Receiver_Users = myDataReader["sender"].ToString();
                The_Content = "------------------原信息------------------<br>"
                + "<b>标题:</b>" + Format_Html(myDataReader["title"].ToString()) + "<br>"
                + "<b>发件人:</b>" + myDataReader["sender"].ToString() + "<" + Get_SenderTrueName(myDataReader["sender"].ToString()) + "><br>"
                + "<b>发送时间:</b>" + myDataReader["thedate"].ToString() + "<br>"
                + Format_Html(myDataReader["content"].ToString())
                + "<br>------------------原信息------------------<br><br>";
            }
            myDataReader.Close();
        }
        //------------------------------------
        private void Get_ForwardMsg() //转发
        {
            int myMsgid;
            myMsgid = Convert.ToInt32(Request.QueryString["forwardid"]);
            // Only the current user's own outbox rows match, and the stored receiver list and
            // category list are restored unchanged.
            sql = "select title,receiver,receiver_friendsort,content from pa_msg_outbox where id=" + myMsgid + " and sender=?";
            myCommand = new OleDbCommand(sql, myConnection);
            myCommand.Parameters.AddWithValue("@sender", UserName ?? "");
            OleDbDataReader myDataReader = myCommand.ExecuteReader();
            if (myDataReader.Read())
            {
                The_Title = Format_Html(myDataReader["title"].ToString());
                Receiver_Sort = myDataReader["receiver_friendsort"].ToString();
                Receiver_Users = myDataReader["receiver"].ToString();
                The_Content = Format_Html(myDataReader["content"].ToString());
            }
            myDataReader.Close();
        }
        //------------------------------------
        private void Send_Msg() //发送信息
        {
            string Msg_Title;
            string Msg_Content;
            int Msg_Type;
            string SiteUrl;
            DateTime thedate;
            OleDbDataAdapter myDataAdapter;
            OleDbCommandBuilder myCommandBuilder;
            DataSet ds;
            DataRow myNewRow;
            // Null form values become empty strings so the later Replace, Split and concatenation
            // calls always have a string to work on.
            Receiver_Sort = Request.Form["receiver_sort"];
            Receiver_Users = Request.Form["receiver_users"];
            if (String.IsNullOrEmpty(Receiver_Sort))
            {
                Receiver_Sort = "";
            }
            if (String.IsNullOrEmpty(Receiver_Users))
            {
                Receiver_Users = "";
            }
            Msg_Title = Request.Form["fb_title"];
            Msg_Content = Request.Form["Content"];
            // sendtype selects the channel: 2 is SMS, 1 is email, and any other number writes
            // inbox rows; int.Parse throws if the field is missing or not numeric.
            Msg_Type = int.Parse(Request.Form["sendtype"]);
            SiteUrl = Request.ServerVariables["SERVER_NAME"];
            thedate = DateTime.Now;
            //------------------------------------
            StringBuilder sort_users = new StringBuilder();
            // Commas are removed only for the check, so a value like 1,3 becomes 13 and passes;
            // the list reaching the in(...) clause therefore holds only digits and commas.
            if (Check_Num(Receiver_Sort.Replace(",", ""))) //按好友分类添加接收人
            {
                sql = "select friend_username from pa_friends where owner='" + Inject_Str(UserName) + "' and friend_sort in(" + Receiver_Sort + ")";
                myCommand = new OleDbCommand(sql, myConnection);
                OleDbDataReader myDataReader = myCommand.ExecuteReader();
                while (myDataReader.Read())
                {
                    sort_users.Append(myDataReader["friend_username"].ToString() + ",");
                }
                myDataReader.Close();
            }
            // Example: receiver_users tom with categories yielding amy and bob gives tom,amy,bob,
            // with a trailing comma; empty entries are dealt with later.
            if (sort_users.ToString() != "")
            {
                Receiver_Users = Receiver_Users + "," + sort_users.ToString();
            }
            // Empty only when neither the form nor the categories named anyone; Response.End stops
            // the request here.
            if (String.IsNullOrEmpty(Receiver_Users)) //接收人列表不能为空
            {
                myConnection.Close();
                Response.Write("<script type='text/javascript'>alert('对不起，发送对象为空!');location.href=location.href</script>");
                Response.End();
            }
            // Must run before Send_Sms or Send_Email, which read the lists it builds; for type 0
            // it only clears them.
            Get_Contacts(Msg_Type, Receiver_Users);
            if (Msg_Type == 2) //手机短信
            {
                // Channel permission is re-read from the database here, because Init and its flags
                // only ran on the GET.
                if (IsPermit("sendsms"))
                {
                    Msg_Content = Request.Form["SmsContent"];
                    // The SMS title is the first 50 characters plus ..., so a 60-character text
                    // gives a 53-character title; shorter text is used whole.
                    if (Msg_Content.Length > 50)
                    {
                        Msg_Title = Msg_Content.Substring(0, 50) + "...";
                    }
                    else
                    {
                        Msg_Title = Msg_Content;
                    }
                    Send_Sms(Msg_Content);
                }
            }
            else if (Msg_Type == 1) //邮件
            {
                if (IsPermit("sendemail"))
                {
                    Send_Email(Msg_Title, Msg_Content);
                }
            }
            else //站内短信
            {
                // top 1 fills the table schema so the command builder can generate an insert;
                // Update then sends only the added rows, since the filled row stays unchanged.
                sql = "select top 1 * from pa_msg_inbox";
                myDataAdapter = new OleDbDataAdapter(sql, myConnection);
                myCommandBuilder = new OleDbCommandBuilder(myDataAdapter);
                ds = new DataSet();
                myDataAdapter.Fill(ds, "msg");
                // Each comma-separated entry, including empty ones from doubled or trailing
                // commas, goes through Check_User_In, which admits it only if a member row matches
                // and the sender is not on that member's blacklist.
                string[] myarray = Receiver_Users.Split(',');
                SendMessage ThemyEmail = new SendMessage(int.Parse(SiteId));
                for (int i = 0; i < myarray.Length; i++)
                {
                    if (Check_User_In(myarray[i]))
                    {
                        myNewRow = ds.Tables["msg"].NewRow();
                        myNewRow["site_id"] = int.Parse(SiteId);
                        myNewRow["sender"] = UserName;
                        myNewRow["receiver"] = myarray[i];
                        myNewRow["title"] = Msg_Title;
                        myNewRow["content"] = Msg_Content;
                        myNewRow["readed"] = 0;
                        myNewRow["thedate"] = thedate;
                        ds.Tables["msg"].Rows.Add(myNewRow);
                        // Relies on Check_User_In having just set Receiver_Email for this
                        // recipient; the notice is sent only when the form asked for it and the
                        // address matches Is_Email.
                        if (Request.Form["sendmail"] == "1" && Is_Email(Receiver_Email))  //邮件通知
                        {
                            string m = "您有新的站内短信,请查收！";
                            string body = "尊敬的<b>" + myarray[i] + "</b>：您好!<br><br>您的好友<b>" + UserName + "</b>给您发送了一封站内短信,浏览地址:<br><a href='http://" + SiteUrl + "/e/member/index.aspx?s=" + SiteId + "&type=mem_msg' target='_blank'>http://" + SiteUrl + "</a>，请登录到会员中心后及时查收!";
                            ThemyEmail.SendEmail(Receiver_Email, "", "", m, body);
                        }
                    }
                }
                // All inbox rows are inserted in one Update after the loop, once any notification
                // emails have gone out.
                myDataAdapter.Update(ds, "msg");
                Result_Msg = "发送成功!";
            }
            //保存到发件箱
            sql = "select top 1 * from pa_msg_outbox";
            myDataAdapter = new OleDbDataAdapter(sql, myConnection);
            myCommandBuilder = new OleDbCommandBuilder(myDataAdapter);
            ds = new DataSet();
            myDataAdapter.Fill(ds, "msg");
            myNewRow = ds.Tables["msg"].NewRow();
            myNewRow["site_id"] = int.Parse(SiteId);
            myNewRow["sendtype"] = Msg_Type;
            myNewRow["sender"] = UserName;
            myNewRow["receiver_friendsort"] = Receiver_Sort;
            // Stores the raw form receivers rather than the expanded list, so Get_ForwardMsg
            // restores what the user typed and the categories separately.
            myNewRow["receiver"] = Request.Form["receiver_users"];
            myNewRow["title"] = Msg_Title;
            myNewRow["content"] = Msg_Content;
            myNewRow["sended"] = 1;
            myNewRow["thedate"] = thedate;
            ds.Tables["msg"].Rows.Add(myNewRow);
            myDataAdapter.Update(ds, "msg");
            // Get_Url's result is encoded for a JavaScript string before it is placed in the
            // redirect script.
            Response.Write("<script type='text/javascript'>alert('" + Result_Msg + "');location.href='" + HttpUtility.JavaScriptStringEncode(Get_Url("mem_msgout")) + "'</script>");
            Response.End();
        }
        //------------------------------------
        private void Save_Msg() //存稿箱
        {
            string Msg_Title;
            string Msg_Content;
            int Msg_Type;
            DateTime thedate;
            OleDbDataAdapter myDataAdapter;
            OleDbCommandBuilder myCommandBuilder;
            DataSet ds;
            DataRow myNewRow;
            // Unlike Send_Msg, null form values are stored as they come, and no receiver expansion
            // or contact lookup happens.
            Receiver_Sort = Request.Form["receiver_sort"];
            Receiver_Users = Request.Form["receiver_users"];
            Msg_Title = Request.Form["fb_title"];
            Msg_Content = Request.Form["Content"];
            Msg_Type = int.Parse(Request.Form["sendtype"]);
            // For SMS drafts the content and title come from SmsContent, with the same
            // 50-character title rule as Send_Msg.
            if (Msg_Type == 2)
            {
                Msg_Content = Request.Form["SmsContent"];
                if (Msg_Content.Length > 50)
                {
                    Msg_Title = Msg_Content.Substring(0, 50) + "...";
                }
                else
                {
                    Msg_Title = Msg_Content;
                }
                Send_Sms(Msg_Content);
            }
            thedate = DateTime.Now;
            sql = "select top 1 * from pa_msg_outbox";
            myDataAdapter = new OleDbDataAdapter(sql, myConnection);
            myCommandBuilder = new OleDbCommandBuilder(myDataAdapter);
            ds = new DataSet();
            myDataAdapter.Fill(ds, "msg");
            myNewRow = ds.Tables["msg"].NewRow();
            myNewRow["site_id"] = int.Parse(SiteId);
            myNewRow["sendtype"] = Msg_Type;
            myNewRow["sender"] = UserName;
            myNewRow["receiver_friendsort"] = Receiver_Sort;
            myNewRow["receiver"] = Receiver_Users;
            myNewRow["title"] = Msg_Title;
            myNewRow["content"] = Msg_Content;
            // sended 0 marks the row as a draft, against 1 for sent messages.
            myNewRow["sended"] = 0;
            myNewRow["thedate"] = thedate;
            ds.Tables["msg"].Rows.Add(myNewRow);
            myDataAdapter.Update(ds, "msg");
            Response.Write("<script type='text/javascript'>alert('保存成功!');location.href='" + HttpUtility.JavaScriptStringEncode(Get_Url("mem_msgout")) + "'</script>");
            Response.End();
        }
        //------------------------------------
        private void Init()  //初始化编辑器及权限
        {
            string m_set = "";
            OleDbDataReader myDataReader;
            // Both editor flags start as false and switch to true only for granted permissions;
            // SendEmail and SendSms stay null unless granted.
            Editor_ImageUpload = Editor_AttachmentUpload = "false";
            if (DepartmentId > 0)
            {
                sql = "select m_set from pa_department where id=" + DepartmentId;
            }
            else
            {
                sql = "select m_set from pa_member_type where id=" + MemberTypeId;
            }
            OleDbCommand myCommand = new OleDbCommand(sql, myConnection);
            myDataReader = myCommand.ExecuteReader();
            if (myDataReader.Read())
            {
                m_set = myDataReader["m_set"].ToString();
            }
            myDataReader.Close();
            // m_set is a comma-separated list with commas at both ends, and each check looks for
            // the name wrapped in commas so one name cannot match inside another; for example
            // ,message,sendsms, grants message and sendsms but not sendemail, and an empty m_set
            // fails this check.
            if (m_set.IndexOf(",message,") < 0) //无短消息功能权限
            {
                Response.Write("<script>alert('No permission!');history.back()</script>");
                Response.End();
            }
            if (m_set.IndexOf(",sendemail,") >= 0) //短消息邮件通知权限
            {
                SendEmail = "1";
            }
            if (m_set.IndexOf(",sendsms,") >= 0) //短消息手机通知权限
            {
                SendSms = "1";
            }
            if (m_set.IndexOf(",upload_editor_image,") >= 0) //启用编辑器图片上传权
            {
                Editor_ImageUpload = "true";
            }
            if (m_set.IndexOf(",upload_editor_attachment,") >= 0) //启用编辑器附件上传权
            {
                Editor_AttachmentUpload = "true";
            }
        }

        //检查权限
        private bool IsPermit(string Permit)
        {
            string m_set;
            OleDbCommand myCommand;
            OleDbDataReader myDataReader;
            m_set = "";
            if (DepartmentId > 0)
            {
                sql = "select m_set from pa_department where id=" + DepartmentId;
            }
            else
            {
                sql = "select m_set from pa_member_type where id=" + MemberTypeId;
            }
            myCommand = new OleDbCommand(sql, myConnection);
            myDataReader = myCommand.ExecuteReader(); bool IsPremit = false;
            if (myDataReader.Read())
            {
                m_set = myDataReader["m_set"].ToString();
            }
            myDataReader.Close();
            // Uses the same lookup and comma-wrapped match as Init, repeated on each call;
            // IsPermit("sendsms") is true for ,message,sendsms,.
            if (m_set.IndexOf("," + Permit + ",") >= 0) { IsPremit = true; }
            return IsPremit;
        }

        //获取接收人的邮箱或手机号码
        private void Get_Contacts(int int_SendType, String str_Receivers)
        {
            StringBuilder email_array;
            StringBuilder mobile_array;
            Email_List = "";
            Mobile_List = "";
            // Type 0 needs no contacts, so both lists stay empty.
            if (int_SendType == 0)
            {
                return;
            }
            email_array = new StringBuilder();
            mobile_array = new StringBuilder();
            string[] myarray = str_Receivers.Split(',');
            for (int i = 0; i < myarray.Length; i++)
            {
                // One query per non-empty receiver; usernames with no member row add nothing.
                if (myarray[i] != "")
                {
                    sql = "select email,mobile from pa_member where username='" + Inject_Str(myarray[i]) + "'";
                    OleDbCommand myCommand = new OleDbCommand(sql, myConnection);
                    OleDbDataReader myDataReader = myCommand.ExecuteReader();
                    if (myDataReader.Read())
                    {
                        // Type 1 collects email addresses unchecked, since Send_Email validates
                        // each one; any other nonzero type collects only mobile numbers that pass
                        // isMobile.
                        if (int_SendType == 1)
                        {
                            email_array.Append(myDataReader["email"].ToString() + ",");
                        }
                        else if (isMobile(myDataReader["mobile"].ToString()))
                        {
                            mobile_array.Append(myDataReader["mobile"].ToString() + ",");
                        }
                    }
                    myDataReader.Close();
                }
            }
            Email_List = email_array.ToString();
            Mobile_List = mobile_array.ToString();
            // Drops the trailing comma, so x,y, becomes x,y.
            if (Email_List != "")
            {
                Email_List = Email_List.Substring(0, (Email_List.Length - 1));
            }
            if (Mobile_List != "")
            {
                Mobile_List = Mobile_List.Substring(0, (Mobile_List.Length - 1));
            }
        }
        //发送手机短信
        private void Send_Sms(string SmsContent)
        {
            // An empty list sets an error text without calling the sender; a success reply from
            // SendSms is replaced by the page's success text, and any other reply is shown as
            // returned.
            if (String.IsNullOrEmpty(Mobile_List))
            {
                Result_Msg = "用户的手机号码未填写或格式错误";
            }
            else
            {
                SendMessage SMSsender = new SendMessage(int.Parse(SiteId));
                Result_Msg = SMSsender.SendSms(Mobile_List, SmsContent);
            }
            if (Result_Msg == "success")
            {
                Result_Msg = "发送成功!";
            }
        }
        //发送邮件
        private void Send_Email(string subject, string body)
        {
            // Each address is sent separately and only if it passes Is_Email; the success text is
            // set even when the list is empty.
            if (!String.IsNullOrEmpty(Email_List))
            {
                SendMessage Mail = new SendMessage(int.Parse(SiteId));
                string[] myarray = Email_List.Split(',');
                for (int i = 0; i < myarray.Length; i++)
                {
                    if (Is_Email(myarray[i]))
                    {
                        Mail.SendEmail(myarray[i], "", "", subject, body);
                    }
                }
            }
            Result_Msg = "发送成功!";
        }

        protected string Get_Url(string Type)
        {
            string tmpStr;
            // For example, SiteId 3 and Type mem_msgout give index.aspx?s=3&type=mem_msgout.
            tmpStr = "index.aspx?s=" + SiteId + "&type=" + Type;
            return tmpStr;
        }
        protected string Get_BackUrl()
        {
            // The back link points to the outbox for a forward, to the friends list when a sendto
            // value is present (even an empty one), and otherwise to the inbox.
            string urlstr = "";
            if (Check_Id(Request.QueryString["forwardid"]))
            {
                urlstr = "index.aspx?s=" + SiteId + "&type=mem_msgout";
                return urlstr;
            }
            if (Request.QueryString["sendto"] != null)
            {
                urlstr = "index.aspx?s=" + SiteId + "&type=mem_friends";
            }
            else urlstr = "index.aspx?s=" + SiteId + "&type=mem_msg";
            return urlstr;
        }

        //检查提交来源
        private void CheckSubmit()
        {
            // Ends the request when there is no Referer or when its host differs from SERVER_NAME.
            string Referer = Request.ServerVariables["HTTP_REFERER"];
            string ServerName = Request.ServerVariables["SERVER_NAME"];
            if (Referer == null)
            {
                Response.Write("Invalid Submit");
                Response.End();
            }
            else
            {
                string host = Referer.Replace("http://", "").Replace("https://", "").Split('/')[0].Split(':')[0];
                if (host != ServerName)
                {
                    Response.Write("Invalid Submit");
                    Response.End();
                }
            }
        }

        //获取发信人姓名
        private string Get_SenderTrueName(string em)
        {
            string Truename;
            OleDbDataReader myDataReader;
            // Returns an empty string when no member has this username.
            sql = "select top 1 truename from pa_member where username='" + Inject_Str(em) + "'";
            myCommand = new OleDbCommand(sql, myConnection);
            myDataReader = myCommand.ExecuteReader();
            if (myDataReader.Read())
            {
                Truename = myDataReader["truename"].ToString();
            }
            else
            {
                Truename = "";
            }
            myDataReader.Close();
            return Truename;
        }
        //-----------------------------------------------------
        //过滤sql特殊字符
        string Inject_Str(string str)
        {
            string tmpStr;
            // Doubles single quotes so the value stays inside the quoted SQL literals it is
            // concatenated into; null or empty input becomes an empty string.
            if (String.IsNullOrEmpty(str))
            {
                tmpStr = "";
            }
            else
            {
                str = str.Replace("'", "''");
                str = str.Replace("\"", "\"");
                tmpStr = str;
            }
            return tmpStr;
        }
        //转换特殊字符
        string Format_Html(string tmp_Str)
        {
            string tmpStr;
            if (String.IsNullOrEmpty(tmp_Str))
            {
                tmpStr = "";
            }
            else
            {
                // Ampersands are escaped first so the &quot; entities added next are not escaped a
                // second time; only & and double quotes are converted.
                tmp_Str = tmp_Str.Replace("&", "&amp;");
                tmp_Str = tmp_Str.Replace("\"", "&quot;");
                tmpStr = tmp_Str;
            }
            return tmpStr;
        }
        bool isMobile(string str_Input)
        {
            // Accepts exactly 11 digits, starting with 1 followed by 3, 5 or 8, as in 13812345678;
            // IgnoreCase has no effect on digits.
            bool ret = Regex.IsMatch(str_Input, @"^1[358]\d{9}$", RegexOptions.IgnoreCase);
            return ret;
        }
        //检验用户名(允许中文)
        private bool Is_Arguments(string Arguments)
        {
            Regex emreg;
            bool flag;
            if (String.IsNullOrEmpty(Arguments))
            {
                flag = false;
            }
            else
            {
                emreg = new Regex(@"[\u4e00-\u9fa5]+");
                Arguments = emreg.Replace(Arguments, "");
                if (Arguments.Length == 0)  //非中文长度为0
                {
                    flag = true;  //为中文
                }
                else
                {
                    flag = Check_Username(Arguments);
                }
            }
            return flag;
        }
        private bool Check_User_In(string username)
        {
            bool thevalue = false;
            sql = "select email,blacklist from pa_member where username='" + Inject_Str(username) + "'";
            myCommand = new OleDbCommand(sql, myConnection);
            OleDbDataReader myDataReader = myCommand.ExecuteReader();
            if (myDataReader.Read())
            {
                Receiver_Email = myDataReader["email"].ToString();
                // Blacklist entries may be separated by ASCII or full-width commas, spaces, tabs
                // or line breaks, and the sender is matched case-sensitively; Receiver_Email is
                // set even when the sender is blacklisted.
                if (Array.IndexOf(myDataReader["blacklist"].ToString().Split(new char[] { ',', '，', ' ', '\r', '\n', '\t' }, StringSplitOptions.RemoveEmptyEntries), UserName) < 0)
                {
                    thevalue = true;
                }
            }
            myDataReader.Close();
            return thevalue;
        }
        //检验 Email
        private bool Is_Email(String Email)
        {
            // The local part allows letters, digits, underscore, hyphen and dot; the domain is
            // dotted labels or a bracketed dotted-number prefix, ending in 2 to 4 letters or 1 to
            // 3 digits with an optional closing bracket.
            string strRegex = @"^([a-zA-Z0-9_\-\.]+)@((\[[0-9]{1,3}\.[0-9]{1,3}\.[0-9]{1,3}\.)|(([a-zA-Z0-9\-]+\.)+))([a-zA-Z]{2,4}|[0-9]{1,3})(\]?)$";
            Regex re = new Regex(strRegex);
            if (re.IsMatch(Email))
                return true;
            else
                return false;

        }
        //检验 用户名
        private bool Check_Username(string Username)
        {
            string chkStr = "abcdefghijklmnopqrstuvwxyz0123456789_";
            if (String.IsNullOrEmpty(Username))
            {
                return false;
            }
            // Lowercasing first lets uppercase letters pass the lowercase allow-list.
            Username = Username.ToLower();
            for (int i = 0; i < Username.Length; i++)
            {
                if (chkStr.IndexOf(Username[i]) == -1)
                {
                    return false;
                }
            }
            return true;
        }
        //检查是否是整数
        private bool Check_Id(string value)
        {
            int result;
            if (String.IsNullOrEmpty(value)) return false;
            // Accepts anything int.TryParse accepts in the Int32 range, including a sign or
            // surrounding whitespace, so the later Convert.ToInt32 on the same value does not
            // throw.
            return int.TryParse(value, out result);
        }

        //检查字符串是否是数字
        private bool Check_Num(string chk_str)
        {
            // Only ASCII digits pass and an empty string fails, so a receiver_sort made only of
            // commas counts as no categories.
            if (String.IsNullOrEmpty(chk_str))
            {
                return false;
            }
            string myString = "1234567890";
            for (int i = 0; i < chk_str.Length; i++)
            {
                if (myString.IndexOf(chk_str[i]) == -1)
                {
                    return false;
                }
            }
            return true;
        }
    }
}
