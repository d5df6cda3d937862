/*
 * Shows one message from the signed-in member's outbox and lets that member delete it. Page_Load
 * creates a connection through Conn and, on a first load whose detailid query value is an integer,
 * calls Show_Detail. Show_Detail reads the row matching both sender and id and fills the protected
 * string fields the markup reads, calling helpers that resolve group names and send-type labels
 * over the same open connection. The host must set _UserName before load, because it is the sender
 * filter for both reading and deleting. The query value s is carried into every link the URL
 * helpers build.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Data.OleDb;

namespace ValsaLia
{
    public class mem_msgoutdtl : System.Web.UI.UserControl
    {
        protected System.Web.UI.WebControls.Button Delete;
        /// <summary>
        /// These stay null unless Show_Detail finds the message row.
        /// </summary>
        protected String Title, Content, Receiver, Receiver_Sort, TheDate, TrueName, Sended, SendType;
        private OleDbConnection myConn;
        private OleDbCommand myCommand;
        private string s, _sqlText, UserName;
        private int DetailId;

        /// <summary>
        /// Write-only. Queries replace a null value with an empty string, so an unset name matches
        /// only rows whose sender is empty.
        /// </summary>
        public string _UserName
        {
            set { UserName = value; }
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            // The connection is created on every request, postbacks included, because Data_Delete
            // opens it and Get_Url needs s.
            Conn myclass = new Conn();
            myConn = myclass.OleDbConn();
            s = Request.QueryString["s"];

            if (!Page.IsPostBack)
            {
                // A missing or non-integer detailid renders the control with empty fields and no
                // query.
                if (IsInt(Request.QueryString["detailid"]))
                {
                    // Show_Detail and the helpers it calls expect this connection to be open
                    // already, so it is opened here and closed once they return.
                    myConn.Open();
                    Show_Detail();
                    Delete.Attributes.Add("onclick", "return confirm('确定删除吗?')");
                    myConn.Close();
                }
            }
        }


        private void Show_Detail()
        {
            string flag = "1";
            OleDbDataReader myReader;

            DetailId = int.Parse(Request.QueryString["detailid"]);

            // DetailId came from int.Parse, so only digits are concatenated, and the sender value
            // is bound to the single ? placeholder.
            _sqlText = "select * from pa_msg_outbox where sender=? and id=" + DetailId + "";
            myCommand = new OleDbCommand(_sqlText, myConn);
            myCommand.Parameters.AddWithValue("@sender", UserName ?? "");
            myReader = myCommand.ExecuteReader();

            // With no matching row, for example an id that belongs to another sender, a script
            // redirects to the outbox list and the response ends.
            if (myReader.Read())
            {
                Title = Server.HtmlEncode(myReader["title"].ToString());

                // The Receiver column is comma-separated, so "amy,bob" becomes a link for amy,
                // then "&nbsp;," and a link for bob, with empty entries skipped.
                string[] Receivers = myReader["Receiver"].ToString().Split(',');

                for (int i = 0; i < Receivers.Length; i++)
                {
                    if (Receivers[i] != "")
                    {
                        if (i >= 1) Receiver = Receiver + "&nbsp;,";

                        Receiver = Receiver + "<a href='" + Get_FriendUrl("mem_friendsdtl", Receivers[i]) + "'>" + Receivers[i] + "</a>";
                    }
                }
                Receiver_Sort = Get_SortName(myReader["receiver_friendsort"].ToString());

                Content = myReader["content"].ToString();
                TheDate = myReader["thedate"].ToString();
                Sended = myReader["sended"].ToString();
                SendType = Get_SendTypeText(myReader["sendtype"].ToString());
            }
            else
            {
                Response.Write("<script type='text/javascript'>location.href='" + Get_Url("mem_msgout") + "'</script>");
                Response.End();
            }
            myReader.Close();

            if (flag == "0")
            {
                _sqlText = "update pa_msg_inbox set readed=1 where id=" + DetailId + "";
                myCommand = new OleDbCommand(_sqlText, myConn);
                myCommand.ExecuteNonQuery();
            }
        }


        /// <summary>
        /// Returns the member's truename, or an empty string when no member row matches, and closes
        /// its reader before returning.
        /// </summary>
        private string Get_TrueName(string UserName)
        {
            string TrueName;

            _sqlText = "select truename from pa_member where username=?";
            myCommand = new OleDbCommand(_sqlText, myConn);
            myCommand.Parameters.AddWithValue("@username", UserName ?? "");
            OleDbDataReader TrueReader = myCommand.ExecuteReader();

            if (TrueReader.Read())
            {
                TrueName = TrueReader["truename"].ToString();
            }
            else
            {
                TrueName = "";
            }

            TrueReader.Close();
            return TrueName;
        }


        /// <summary>
        /// Commas are stripped and the rest must be all digits before the ids go into an IN list.
        /// For example, "3,7" is checked as "37" and queries ids 3 and 7, and the names come back
        /// joined with commas in reader order. Empty input or any other character yields "".
        /// </summary>
        private string Get_SortName(string SortIds)
        {
            string sort_name = "";
            OleDbDataReader myReader;

            if (IsNumeric(SortIds.Replace(",", "")))
            {
                _sqlText = "select sort_name from pa_friends_sort where id in (" + SortIds + ")";
                myCommand = new OleDbCommand(_sqlText, myConn);
                myReader = myCommand.ExecuteReader();

                while (myReader.Read())
                {
                    if (sort_name == "")
                        sort_name = myReader["sort_name"].ToString();
                    else
                        sort_name = sort_name + "," + myReader["sort_name"].ToString();
                }

                myReader.Close();
            }
            else
            {
                sort_name = "";
            }

            return sort_name;
        }


        /// <summary>
        /// Codes "0", "1" and "2" get their own labels, and any other value, including an empty
        /// one, gets the same label as "0".
        /// </summary>
        private string Get_SendTypeText(string Sendtype)
        {
            string SendTypeText;

            switch (Sendtype)
            {
                case "0":
                    SendTypeText = "站内短信";
                    break;
                case "1":
                    SendTypeText = "邮件";
                    break;
                case "2":
                    SendTypeText = "手机短信";
                    break;
                default:
                    SendTypeText = "站内短信";
                    break;
            }

            return SendTypeText;
        }


        /// <summary>
        /// The delete button posts back, so the connection is opened here and detailid is parsed
        /// again, which throws if it is missing or not an integer. The sender filter limits the
        /// delete to this member's rows, and then the page redirects to the outbox list.
        /// </summary>
        protected void Data_Delete(Object src, EventArgs e)
        {
            DetailId = int.Parse(Request.QueryString["detailid"]);
            _sqlText = "delete  from pa_msg_outbox where sender=? and id=" + DetailId + "";
            myConn.Open();
            myCommand = new OleDbCommand(_sqlText, myConn);
            myCommand.Parameters.AddWithValue("@sender", UserName ?? "");
            myCommand.ExecuteNonQuery();
            myConn.Close();

            Response.Write("<script type='text/javascript'>location.href='" + Get_Url("mem_msgout") + "'</script>");
            Response.End();
        }


        protected string Get_Url(string Type)
        {
            // s is escaped and a null becomes empty, while Type is appended as given.
            string _url = "index.aspx?s=" + Uri.EscapeDataString(s ?? "") + "&type=" + Type;
            return _url;
        }


        /// <summary>
        /// DetailId is set only by Show_Detail or Data_Delete, so before either runs the forward id
        /// is 0. Here s is concatenated unescaped.
        /// </summary>
        protected string Get_ForwardUrl(string Type)
        {
            string _url;
            string[] s1 = new string[6];

            s1[0] = "index.aspx?s=";
            s1[1] = s;
            s1[2] = "&type=";
            s1[3] = Type;
            s1[4] = "&forwardid=";
            s1[5] = DetailId.ToString();
            _url = s1[0] + s1[1] + s1[2] + s1[3] + s1[4] + s1[5];

            return _url;
        }


        /// <summary>
        /// This builds the same form as Get_ForwardUrl but ends with the friend name, which is
        /// appended as given.
        /// </summary>
        protected string Get_FriendUrl(string Type, string Friend)
        {
            string _FriendUrl;
            string[] _FriendUrls = new string[6];

            _FriendUrls[0] = "index.aspx?s=";
            _FriendUrls[1] = s;
            _FriendUrls[2] = "&type=";
            _FriendUrls[3] = Type;
            _FriendUrls[4] = "&friend=";
            _FriendUrls[5] = Friend;
            _FriendUrl = _FriendUrls[0] + _FriendUrls[1] + _FriendUrls[2] + _FriendUrls[3] + _FriendUrls[4] + _FriendUrls[5];

            return _FriendUrl;
        }


        /// <summary>
        /// True only for non-empty text that int.TryParse accepts, so "-5" passes and "99999999999"
        /// fails on range.
        /// </summary>
        private bool IsInt(string Str)
        {
            bool Boolean;
            int i;

            if (!string.IsNullOrEmpty(Str))
            {
                if (!int.TryParse(Str, out i))
                {
                    Boolean = false;
                }
                else
                {
                    Boolean = true;
                }
            }
            else
            {
                Boolean = false;
            }

            return Boolean;
        }


        /// <summary>
        /// Accepts only the ASCII digits 0 to 9, with no sign and no length limit, so "37" is true,
        /// while "3 7", null and empty are false.
        /// </summary>
        private bool IsNumeric(string Str)
        {
            string Letter = "1234567890";
            bool Flag;
            int i;

            if (!string.IsNullOrEmpty(Str))
            {
                i = 0;
                Flag = true;
                while (i < Str.Length)
                {
                    if (Letter.IndexOf(Str[i]) == -1)
                    {
                        Flag = false;
                        break;
                    }
                    else
                    {
                        i++;
                    }
                }
            }
            else
            {
                Flag = false;
            }

            return Flag;
        }

    }
}
