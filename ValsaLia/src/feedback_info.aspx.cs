/*
 * Shows one feedback record chosen by the "id" query string, lists its replies in a repeater, and
 * lets the signed-in user add, edit or delete replies or mark the feedback as ended. Page_Load
 * checks the login, reads the site id from a cookie and creates one shared OleDb connection that
 * each handler opens and closes itself. On the first request Show fills the display fields and,
 * through Show_Reply, binds the reply list. The add and update handlers call Member_Operate to
 * fill truename and reply_type before writing a row, and can call OnEvenSend to mail the reply to
 * the address shown in Lb_Email.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Data.OleDb;
using System.Text.RegularExpressions;
using System.Web.Configuration;

namespace ValsaLia
{
    public class feedback_info : System.Web.UI.Page
    {
        /// <summary>
        /// Holds the sender's HTML-encoded email, set by Show; OnEvenSend later reads its Text as
        /// the recipient address.
        /// </summary>
        protected Label Lb_Email;
        protected Label Username;
        /// <summary>
        /// Keeps the id of the reply picked for editing across the postback, so Data_Update knows
        /// which pa_reply row to change.
        /// </summary>
        protected Label Lbl_id;
        protected TextBox Reply;
        protected Repeater P1;
        protected Button Bt_Update;
        protected Button Bt_Add;
        protected Button Bt_Cancel;
        protected LinkButton Lbt_Over;

        /// <summary>
        /// Created on every request in Page_Load and opened and closed by each method itself, so a
        /// caller must close it before calling Show, which opens it again.
        /// </summary>
        private OleDbConnection Conn;
        /// <summary>
        /// Filled by Show with HTML-encoded record values for display; Fb_State instead holds fixed
        /// text or markup chosen from the reply state.
        /// </summary>
        protected string Fb_Title;
        protected string Fb_Type;

        protected string Fb_Name;
        protected string Fb_Tel;
        protected string Fb_Content;
        protected string Fb_State;
        protected string Fb_Date;
        private string username = "";
        /// <summary>
        /// Department name of the current user, set by Member_Operate and written to the reply's
        /// department column; it stays empty when the member has department id 0 or is not found.
        /// </summary>
        private string reply_type = "";
        /// <summary>
        /// The current user's real name from pa_member, written with each added or updated reply.
        /// </summary>
        private string truename = "";
        private string strSql;
        /// <summary>
        /// Parsed from the SiteId cookie in Page_Load; OnEvenSend uses it to pick the pa_webset
        /// row.
        /// </summary>
        private int SiteId = 0;

        protected void Page_Load(object src, System.EventArgs e)
        {
            //验证登录
            Master_Valicate ck = new Master_Valicate();
            ck.Master_Check();
            // A missing SiteId cookie makes Request.Cookies return null here, and a non-numeric
            // value makes Int32.Parse throw.
            SiteId = Int32.Parse(Request.Cookies["SiteId"].Value);
            username = ck._UserName;	//当前用户名

            Conn cn = new Conn();
            Conn = cn.OleDbConn();
            // Show runs only on the first request; on postbacks each handler that changes data
            // calls Show itself afterwards.
            if (!Page.IsPostBack)
            {
                Show();		//载入信息
            }
        }
        //载入信息
        private void Show()
        {
            int Id;

            // Is_Numeric accepts only ASCII digits, so "12" passes while "", "-3" or "1a" send the
            // browser back; Response.End stops the request so the parse below never sees them.
            if (!Is_Numeric(Request.QueryString["id"]))
            {
                Response.Write("<script>history.back()</script>");
                Response.End();
            }
            // A digit string too long for an int, such as "99999999999", still passes Is_Numeric
            // and makes int.Parse throw OverflowException.
            Id = int.Parse(Request.QueryString["id"]);
            Conn.Open();
            strSql = "select * from pa_feedback where id=" + Id;
            OleDbCommand myComm = new OleDbCommand(strSql, Conn);
            OleDbDataReader myReader = myComm.ExecuteReader();
            if (myReader.Read())
            {

                // State 1 is set by Data_Add and 2 by Feedback_Over; any other value, including an
                // empty column, is shown as unanswered in red.
                string strState = myReader["reply_state"].ToString();
                if (strState == "1")
                {
                    Fb_State = "已回复";
                }
                else if (strState == "2")
                {
                    Fb_State = "已结束";
                    // An ended feedback hides the end link so it cannot be ended twice.
                    Lbt_Over.Visible = false;
                }
                else
                {
                    Fb_State = "<span style='color:#ff0000'>未回复</span>";
                }

                if (myReader["username"].ToString() == "")
                {
                    Username.Text = "非会员";
                }
                else
                {
                    string fbUser = myReader["username"].ToString();
                    // The name is URL-encoded for the query string and then attribute-encoded for
                    // the href, while the visible text is HTML-encoded.
                    Username.Text = "<a href='member_info.aspx?username=" + HttpUtility.HtmlAttributeEncode(HttpUtility.UrlEncode(fbUser)) + "'>" + HttpUtility.HtmlEncode(fbUser) + "</a>";
                }
                Fb_Type = HttpUtility.HtmlEncode(myReader["type"].ToString());
                Fb_Title = HttpUtility.HtmlEncode(myReader["title"].ToString()); ;
                Lb_Email.Text = HttpUtility.HtmlEncode(myReader["email"].ToString());
                Fb_Tel = HttpUtility.HtmlEncode(myReader["tel"].ToString());
                Fb_Name = HttpUtility.HtmlEncode(myReader["name"].ToString());

                Fb_Content = HttpUtility.HtmlEncode(myReader["content"].ToString());
                // The cast throws if thedate is null in the database; the format gives a 24-hour
                // time.
                Fb_Date = ((DateTime)myReader["thedate"]).ToString("yyyy-MM-dd HH:mm:ss");

                // Show_Reply reuses the connection opened above, so it has to run before the
                // Conn.Close below.
                Show_Reply(Id);
            }
            else
            {
                Response.Write("<script type='text/javascript'>history.back()</script>");
                myReader.Close();
                Conn.Close();
                Response.End();
            }
            Conn.Close();

        }

        //载入回复
        private void Show_Reply(int Id)
        {
            // Replies are matched by parent table name and parent id and listed in ascending id
            // order.
            strSql = "select * from pa_reply where thetable='pa_feedback' and detail_id=" + Id + " order by id";
            DataSet myds = new DataSet();
            OleDbDataAdapter myda = new OleDbDataAdapter(strSql, Conn);

            // Fill works on the connection already opened by Show and leaves it open.
            myda.Fill(myds, "reply");	//查询结果
            P1.DataSource = myds.Tables["reply"].DefaultView;
            P1.DataBind();
        }
        //结束
        protected void Feedback_Over(object src, System.EventArgs e)
        {
            int Id;
            // The id comes from the same query string that Show checked when the page first
            // loaded.
            Id = int.Parse(Request.QueryString["id"]);
            Conn.Open();

            //改变状态
            #region
            strSql = "update pa_feedback set reply_state=2 where id=" + Id;
            OleDbCommand myComm = new OleDbCommand(strSql, Conn);
            myComm.ExecuteNonQuery();
            #endregion

            //关闭链接 重新载入
            #region
            Conn.Close();
            // The connection is closed just before because Show opens it again.
            Show();
            #endregion

        }
        //编辑列表回复
        protected void Reply_Edit(object src, System.Web.UI.WebControls.CommandEventArgs e)
        {
            int Id;
            // The reply id arrives in the button's CommandName, so the repeater template has to
            // place it there.
            Id = int.Parse(e.CommandName);

            //打开链接
            Conn.Open();

            //读取点击编辑的数据
            #region
            strSql = "select * from pa_reply where id=" + Id;
            OleDbCommand myComm = new OleDbCommand(strSql, Conn);
            OleDbDataReader myReader = myComm.ExecuteReader();
            if (myReader.Read())		//如果读取成功
            {
                // Remembered for Data_Update on the next postback.
                Lbl_id.Text = Id.ToString();
                Reply.Text = myReader["reply"].ToString();	//读取回复的内容

                //扩展的添加修改按钮
                #region
                Bt_Update.Visible = true;
                Bt_Cancel.Visible = true;
                Bt_Add.Visible = false;
                #endregion
            }
            #endregion

            //关闭链接和对象
            myReader.Close();
            Conn.Close();
            Show();	//重新载入
        }

        //列表回复删除
        protected void Reply_Delete(object src, System.Web.UI.WebControls.CommandEventArgs e)
        {

            int Id;
            Id = int.Parse(e.CommandName);
            Conn.Open();
            strSql = "delete from pa_reply where id=" + Id;
            OleDbCommand myComm = new OleDbCommand(strSql, Conn);
            myComm.ExecuteNonQuery();
            Conn.Close();
            //添加日志
            Log log = new Log();
            // The site id is read again from the cookie here rather than taken from SiteId.
            log.Save(int.Parse(Request.Cookies["SiteId"].Value), 1, "delete", 1, username, "会员留言回复删除");
            Show();	//重新载入

        }

        //更新回复
        protected void Data_Update(object src, System.EventArgs e)
        {
            int Id;
            Conn.Open();
            // Lbl_id is set only by Reply_Edit; if no reply was picked the empty label makes
            // int.Parse throw FormatException.
            Id = int.Parse(Lbl_id.Text);
            string strReply = Reply.Text;//回复内容

            // Whitespace-only text is rejected; the connection opened above is closed and nothing
            // is saved.
            if (Reply.Text.Trim() == "")
            {

                Response.Write("<script type='text/javascript'>alert('请输入回复的内容!');</script>");
                Conn.Close();
            }
            else
            {
                #region
                {
                    //读取当前用户的部门和姓名
                    Member_Operate(username);
                    // Member_Operate overwrites strSql, so the select has to be assigned after it.
                    strSql = "select top 1 * from pa_reply where id=" + Id;
                }
                #endregion
                DataSet myds = new DataSet();
                OleDbDataAdapter myda = new OleDbDataAdapter(strSql, Conn);
                // The command builder derives the UPDATE from this select, which needs the table's
                // primary key among the selected columns.
                OleDbCommandBuilder cb = new OleDbCommandBuilder(myda);	//逐级添加数据的容器
                myda.Fill(myds, "reply");
                // Rows[0] throws if the reply was deleted after it was picked for editing.
                DataRow myrow = myds.Tables["reply"].Rows[0];
                myrow["reply"] = strReply;
                myrow["department"] = reply_type;
                myrow["truename"] = truename;
                // Only the reply text, department and real name change; the original username and
                // date stay as they were.
                myda.Update(myds, "reply");

                // Mail is sent only when the posted sendmail field equals "1".
                if (Request.Form["sendmail"] == "1")
                {
                    //发送邮件
                    OnEvenSend(strReply);
                }
                Conn.Close();
                //添加日志
                Log log = new Log();
                log.Save(int.Parse(Request.Cookies["SiteId"].Value), 1, "edit", 1, username, "会员留言回复修改");
                //操作日志结束

                Response.Write("<script type='text/javascript'>alert('修改成功!');location.href=location.href</script>");

            }

        }
        //取消
        protected void Data_Cancel(object src, System.EventArgs e)
        {
            Bt_Update.Visible = false;
            Bt_Cancel.Visible = false;
            Bt_Add.Visible = true;
            Reply.Text = "";	//清空编辑框
            this.Show();	//重新载入
        }
        //添加新的回复
        protected void Data_Add(object src, System.EventArgs e)
        {
            int Id;
            Conn.Open();
            Id = int.Parse(Request.QueryString["id"]);

            string myReply = Reply.Text;
            if (Reply.Text.Trim() == "")
            {
                // After the alert the page reloads itself, which clears the form.
                Response.Write("<script type='text/javascript'>alert('请输入回复的内容!');;location.href=location.href</script>");
                Conn.Close();
                return;
            }

            #region
            {
                //读取当前用户的部门和姓名
                Member_Operate(username);
            }
            #endregion
            DateTime thedate = System.DateTime.Now;	//当前日期和时间

            // The state is set to 1 before the insert, so replying to an ended feedback (state 2)
            // makes it answered again and shows the end link once more.
            strSql = "update pa_feedback set reply_state=1 where id=" + Id;
            OleDbCommand myComm = new OleDbCommand(strSql, Conn);
            myComm.ExecuteNonQuery();

            // The single row fetched is never changed; the select only gives the schema for the
            // new row and lets the command builder build the INSERT.
            strSql = "select top 1 * from pa_reply order by id";
            DataSet myds = new DataSet();
            OleDbDataAdapter myda = new OleDbDataAdapter(strSql, Conn);
            OleDbCommandBuilder cb = new OleDbCommandBuilder(myda);	//逐级添加数据的容器
            myda.Fill(myds, "reply");	//将数据填充到容器
                                        //产生一个新行

            DataRow myrow = myds.Tables["reply"].NewRow();	//产生和数据对应的行

            myrow["thetable"] = "pa_feedback";
            // Together with thetable this links the reply to the feedback, and Show_Reply uses the
            // same pair to find it.
            myrow["detail_id"] = Id;	//回复ID=提问ID

            myrow["reply"] = myReply;
            myrow["username"] = username;

            myrow["department"] = reply_type;

            myrow["truename"] = truename;
            myrow["thedate"] = thedate;
            myds.Tables["reply"].Rows.Add(myrow);
            // Update sends only the added row, as an INSERT built by the command builder.
            myda.Update(myds, "reply");

            //当用户选择"发送E-mail提醒"单选框"时
            if (Request.Form["sendmail"] == "1")
            {
                //发送邮件
                OnEvenSend(myReply);
            }
            Conn.Close();
            Log log = new Log();
            log.Save(Int32.Parse(Request.Cookies["SiteId"].Value), 1, "add", 1, username, "会员留言回复");
            Response.Write("<script type='text/javascript'>alert('回复成功!');location.href=location.href</script>");


        }

        //读取回复人的部门和姓名
        private void Member_Operate(string myUsername)
        {
            string department_id = string.Empty;//部门ID
            // OleDb matches the ? placeholder by position, so the parameter name below is ignored.
            strSql = "select department_id,truename from pa_member where username=?";
            OleDbCommand myComm = new OleDbCommand(strSql, Conn);
            myComm.Parameters.AddWithValue("@username", myUsername ?? "");
            OleDbDataReader myReader = myComm.ExecuteReader();
            if (myReader.Read())
            {
                department_id = myReader["department_id"].ToString();
                truename = myReader["truename"].ToString();
            }
            else
            {
                // An unknown user gets department "0" and an empty real name, which also skips the
                // department lookup below.
                department_id = "0";
                truename = "";
            }
            myReader.Close();//关闭链接

            // With department "0" no lookup runs and reply_type keeps its earlier value, empty on
            // a fresh request.
            if (department_id != "0")
            {
                strSql = "select name from pa_department where id=" + department_id;
                myComm = new OleDbCommand(strSql, Conn);
                myReader = myComm.ExecuteReader();
                if (myReader.Read())
                {
                    // A department id with no matching row leaves reply_type empty.
                    reply_type = myReader["name"].ToString();
                }
                else
                {
                    reply_type = "";
                }
                myReader.Close();
            }
        }

        //事件发送
        private void OnEvenSend(string ReplyContent)
        {
            string FajianName = string.Empty;//发件人
            string FaEmail = string.Empty;//发件人邮箱
            string ToEmail = string.Empty;//收件人邮箱
            string Subject = string.Empty;//邮件标题

            #region//读取邮件设置
            {

                FajianName = "";
                //系统邮箱地址
                strSql = "select top 1 * from pa_webset where site_id=" + SiteId;
                OleDbCommand myComm = new OleDbCommand(strSql, Conn);
                OleDbDataReader myReader = myComm.ExecuteReader();
                if (myReader.Read())
                {
                    //发件人	
                    FajianName = myReader["fajianname"].ToString();
                    //发件人邮箱
                    FaEmail = myReader["em_feedback"].ToString();
                    // The recipient is the feedback sender, taken from the label Show filled.
                    ToEmail = Lb_Email.Text;
                }//End of Read
                else
                {
                    // Without a settings row no mail is sent.
                    return;
                }


            }

            #endregion

            Subject = "来自于" + FajianName + "的留言反馈回复。";
            // An empty or malformed address fails Is_Email, so no mail is sent and no error is
            // shown.
            if (Is_Email(ToEmail))
            {
                SendMessage mymail = new SendMessage(SiteId);
                mymail.SendEmail(ToEmail, FaEmail, "", Subject, ReplyContent);

            }
        }

        //回复列表操作事件
        protected void P1_Bind(object src, System.Web.UI.WebControls.RepeaterItemEventArgs e)
        {
            // Only data rows carry the Delete button; header, footer and separator items are
            // skipped so FindControl is not called on them.
            if (e.Item.ItemType == ListItemType.Item || e.Item.ItemType == ListItemType.AlternatingItem)
            {
                LinkButton Delete = (LinkButton)e.Item.FindControl("Delete");
                // The browser's confirm dialog cancels the postback when the user declines.
                Delete.Attributes.Add("onclick", "return confirm('确定删除吗?');");
            }

        }

        //获取回复人
        protected string GetDepartMent(string Username, string Department)
        {
            string name = "";

            // For example ("admin", "Support") gives "admin[Support]", while an empty department
            // gives just "admin".
            if (Department != "")
            {
                name = Username + "[" + Department + "]";
            }
            else
            {
                name = Username;
            }
            return name;
        }
        //邮箱认证
        private bool Is_Email(string email)
        {

            bool Is_Result;
            // Matches letters, digits, underscore, hyphen or dot before the @, then either a
            // bracketed dotted numeric prefix or dot-ended name labels, ending in two to four
            // letters or one to three digits and an optional closing bracket; a host with no dot
            // after the @ fails.
            string www = "^([a-zA-Z0-9_\\-\\.]+)@((\\[[0-9]{1,3}\\.[0-9]{1,3}\\.[0-9]{1," +
            "3}\\.)|(([a-zA-Z0-9\\-]+\\.)+))([a-zA-Z]{2,4}|[0-9]{1,3})(\\]?)" +
            "$";
            Regex regex = new Regex(www);
            if (regex.IsMatch(email))
            {
                Is_Result = true;
            }
            else
            {
                Is_Result = false;
            }
            return Is_Result;

        }
        //判断是否全为数字
        private bool Is_Numeric(string str)
        {
            bool Is_Result;

            // Null and empty input both count as not numeric.
            if (str == "" || str == null)
            {
                Is_Result = false;
            }
            else
            {
                Is_Result = true;
                int i;
                for (i = 0; i < str.Length; i++)
                {
                    // The loop stops at the first character outside the ten ASCII digits, so "12a"
                    // fails at 'a'.
                    if ("0123456789".IndexOf(str[i]) == -1)
                    {
                        Is_Result = false;
                        break;
                    }
                }
            }
            return Is_Result;

        }
    }
}
