/*
 * A user control that handles a member feedback form. On a request without a "post" form field it
 * checks the member's feedback permission and preloads their name and email. On a request with
 * one, it checks the referer host, rechecks permission, stores the submission as a new pa_feedback
 * row, emails an HTML summary and redirects by script. A single OleDbConnection opened in
 * Page_Load is shared by every helper through the conn field, so they only work between Open and
 * Close. UserName, DepartmentId and MemberTypeId arrive through write-only properties and stay
 * null or 0 unless set before Page_Load runs.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Data.OleDb;
using System.Text.RegularExpressions;
using ValsaLia;

namespace ValsaLia
{
    public class mem_fbk : System.Web.UI.UserControl
    {
        protected DropDownList Dl_type;
        protected Label Lbinfo, LblEmail, LblContent;
        /// <summary>
        /// Filled by GetMemberInfo on the first request, for the form markup to prefill.
        /// </summary>
        protected string Name;
        protected string Email;
        protected string Fck_Upload;
        /// <summary>
        /// Hold the text "true" or "false", set by GetUploadPower from the member's permission
        /// list.
        /// </summary>
        protected string Editor_ImageUpload;
        protected string Editor_AttachmentUpload;
        private String SiteId;
        private String UserName;
        private String sql;
        private Int32 MemberTypeId;
        private Int32 DepartmentId;
        private OleDbConnection conn;
        private OleDbCommand objCmdSelect = null;
        public string _UserName { set { UserName = value; } }
        public int _DepartmentId { set { DepartmentId = value; } }
        public int _MemberTypeId { set { MemberTypeId = value; } }
        protected void Page_Load(object sender, EventArgs e)
        {
            Conn myConn = new Conn();
            conn = myConn.OleDbConn();
            conn.Open();
          
            // SiteId stays null when "s" is absent, and the later int.Parse calls throw on a
            // missing or non-numeric value.
            SiteId = Request.QueryString["s"];
            if (Request.Form["post"] == null)
            {
                GetUploadPower();
                GetMemberInfo();
            }
            else
            {
                // The referer check runs before any database write, and it ends the response when
                // it fails.
                Page_Validate();
                GetUploadPower();
                AddMemberFBK();
            }
            conn.Close();
        }
        //初始化用户信息
        private void GetMemberInfo()
        {
            sql = "select  truename,email from pa_member where username=?";
            objCmdSelect = new OleDbCommand(sql, conn);
            // OleDb binds parameters by position to the ? placeholder, so the name is not used. A
            // null UserName becomes "", which matches no row and leaves Name and Email null.
            objCmdSelect.Parameters.AddWithValue("@username", UserName ?? "");
            OleDbDataReader objDataRead;
            objDataRead = objCmdSelect.ExecuteReader();
            if (objDataRead.Read())
            {
                Name = objDataRead["truename"].ToString();
                Email = objDataRead["email"].ToString();
            }
            objDataRead.Close();
        }
        //添加
        private void AddMemberFBK()
        {
                OleDbDataAdapter da;
                DataSet ds;
                DataRow dr;
                // The top-1 query only loads the table schema so the DataSet has the right
                // columns. The fetched row itself is never changed.
                sql = "select top 1 * from pa_feedback";
                da = new OleDbDataAdapter(sql, conn);
                // The command builder gives the adapter the INSERT command that Update uses for
                // the added row.
                OleDbCommandBuilder objNewCommandBuilder = new OleDbCommandBuilder(da);
                ds = new DataSet();
                da.Fill(ds, "feedback");
                dr = ds.Tables["feedback"].NewRow();
                dr["site_id"] = int.Parse(SiteId);
                dr["type"] = filt_content(Request.Form["fb_type"]);	
                dr["name"]=filt_content(Request.Form["fb_truename"]);		
                dr["title"] =filt_content( Request.Form["fb_title"]);
                dr["email"] = filt_content(Request.Form["fb_email"]);
                dr["tel"] = filt_content(Request.Form["fb_tel"]);
                // Content goes through the regex filter instead of HTML encoding, so its markup is
                // kept apart from the patterns filt strips.
                string fb_content = filt(Request.Form["fb_content"]);
                dr["content"] =fb_content;
                dr["thedate"] = DateTime.Now;
                dr["username"] = UserName;
                dr["reply_state"] = 0;
                ds.Tables["feedback"].Rows.Add(dr);
                da.Update(ds, "feedback");//更新数据库
                // The mail body encodes the form fields again with filt_content and reuses the
                // already filtered content.
                string msgcontent = "<br><table border=0 cellpadding=5 cellspacing=1  width=90% align=center bgcolor=#4388A9><tr><td colspan=2 height=25 align=center bgcolor=#4388A9><b><font color=#ffffff>"+filt_content(Request.Form["fb_type"])+"："+ filt_content(Request.Form["fb_title"]) +"</font></b></td>";
                msgcontent = msgcontent + "<tr bgcolor=#ffffff><td height=25 align=right bgcolor=#eeeeee>联系人：</td><td height=20>" + filt_content(Request.Form["fb_truename"]) + "</td></tr>";
                msgcontent = msgcontent + "<tr bgcolor=#ffffff><td height=25 align=right bgcolor=#eeeeee>E_mail：</td><td height=20>" + filt_content(Request.Form["fb_email"]) + "</td></tr>";
                msgcontent = msgcontent + "<tr bgcolor=#ffffff><td height=25 align=right bgcolor=#eeeeee>电话：</td><td height=20>" + filt_content(Request.Form["fb_tel"]) + "</td></tr>";
                msgcontent = msgcontent + "<tr bgcolor=#ffffff><td  align=right bgcolor=#eeeeee>反馈内容：</td><td height=20>" + fb_content + "</td></tr></table>";
                SendMail((Request.Form["fb_email"]).Trim(), msgcontent);
                string url = "index.aspx?type=mem_fbklst&s=" + SiteId;
                Response.Write("<script type='text/javascript'>alert('提交成功!');location.href='" + url + "'</script>");
                // Response.End stops the request here, so the script redirect is the last output.
                Response.End();
        }


        //发送邮件//消息反馈输入的电子信箱
        private void SendMail(string UE_mail, string content)
        {
            string FM_Mail = "";
            string Title = "";//邮件标题
            string sendername = "";
            // Reads the site's sender name and feedback address. Mail goes out only when a row
            // exists and em_feedback is not empty.
            sql = "select top 1 fajianname,em_feedback from pa_webset where site_id=" + int.Parse(SiteId);//发反馈公司的信息
            OleDbCommand myCommand = new OleDbCommand(sql, conn);
            OleDbDataReader reader = myCommand.ExecuteReader();               
            if (reader.Read())					//如果读到了内容的话
            {
                FM_Mail = reader["em_feedback"].ToString();
                sendername=reader["fajianname"].ToString();	
                Title="来自"+sendername+"的用户留言";
                if(FM_Mail != "")
                {
                 SendMessage mymail = new SendMessage(int.Parse(SiteId));			//实例化邮箱对象
                 mymail.SendEmail(FM_Mail, UE_mail, "", Title, content);		//发送邮件
                }
            }
            reader.Close();
        }

        /// <summary>
        /// Takes m_set from the department when DepartmentId is positive, otherwise from the member
        /// type.
        /// </summary>
        private void GetUploadPower()
        {

            string MemberPower = "";
            Editor_ImageUpload = Editor_AttachmentUpload = "false";
            if (DepartmentId > 0)
            {
                sql = "select m_set from pa_department where id=" + DepartmentId;
            }
            else
            {
                sql = "select m_set from pa_member_type where id=" + MemberTypeId;
            }
            OleDbCommand myCommand = new OleDbCommand(sql, conn);
            OleDbDataReader reader = myCommand.ExecuteReader();
            if (reader.Read())					//如果读到了内容的话
            {
                MemberPower = reader["m_set"].ToString();
            }
            reader.Close();
            // m_set is treated as a comma-separated list whose entries are matched with commas on
            // both sides. For example ",feedback,upload_editor_image," grants feedback and image
            // upload but not attachments, while "feedback,..." without a leading comma fails. A
            // missing row leaves MemberPower empty, which also ends the page.
            if (MemberPower.IndexOf(",feedback,") < 0)
            {
                Response.Write("<script>alert('No permission!');history.back()</script>");
                Response.End();
            }
            if (MemberPower.IndexOf(",upload_editor_image,") >= 0)
            {
                Editor_ImageUpload = "true";
            }
            if (MemberPower.IndexOf(",upload_editor_attachment,") >= 0)
            {
                Editor_AttachmentUpload = "true";
            }
        }

        private void Page_Validate()
        {
            bool flag = false;
            string Http_referer = Request.ServerVariables["HTTP_REFERER"];
            string www = Request.ServerVariables["SERVER_NAME"];
            flag = (Http_referer != null);
            if (flag == false)
            {
                Response.Write("Invalid Submit");
                Response.End();
            }
            else
            {
                flag = (Http_referer.Replace("https://", "").Replace("http://", "").Split('/')[0].Split(':')[0] == www);
                if (flag == false)
                {
                    Response.Write("Invalid Submit");
                    Response.End();
                }
            }
        }

        //过滤XSS攻击过滤器
        private String filt(String text)
        {
            // Each pattern is applied in turn. The greedy [\s\S]+ in r1, r4 and r5 removes
            // everything from the first opening tag to the last closing tag, including any text
            // between two separate blocks.
            Regex r1;
            Regex r2;
            Regex r3;
            Regex r4;
            Regex r5;
            //标记<script... </script>  
            r1 = new Regex("<script[\\s\\S]+</script *>", RegexOptions.IgnoreCase);
            //标记href = "js:..."
            r2 = new Regex(" href *= *[\\s\\S]*script *:", RegexOptions.IgnoreCase);
            //标记事件属性
            r3 = new Regex("[\\s/]on\\w+\\s*=", RegexOptions.IgnoreCase);
            //<iframe[\\s\\S]+</iframe *>
            r4 = new Regex("<iframe[\\s\\S]+</iframe *>", RegexOptions.IgnoreCase);
            //标记<frameset[\\s\\S]+</frameset *>  防止出现框架 过滤掉它
            r5 = new Regex("<frameset[\\s\\S]+</frameset *>", RegexOptions.IgnoreCase);
            text = r1.Replace(text, "");
            text = r2.Replace(text, "");
            // Event attributes are renamed rather than deleted: " onerror=" becomes "
            // _disibledevent=", so the value text stays but no longer names an event handler.
            text = r3.Replace(text, " _disibledevent=");
            text = r4.Replace(text, "");
            text = r5.Replace(text, "");
            return text;
        }
        //获取查看权限连接
        protected string Get_Url(string Type)
        {
            // For SiteId "3" and Type "mem_fbklst" this gives "index.aspx?s=3&type=mem_fbklst".
            string url = "index.aspx?s=" + SiteId + "&type=" + Type;

            return url;
        }

        /// <summary>
        /// Returns "" for null or empty input, so missing form fields store as empty strings.
        /// Anything else is HTML-encoded.
        /// </summary>
        private string filt_content(string Cont)
        {
            string _Cont;
            if (string.IsNullOrEmpty(Cont))
            {
                _Cont = "";
            }
            else
            {
                _Cont = Server.HtmlEncode(Cont);
            }
            return _Cont;
        }


    }
}
