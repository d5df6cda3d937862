/*
 * Shows one member's details to the logged-in owner (UserName, set through _UserName) and lets the
 * owner add, re-sort or remove that member in their friend list. On first load Page_Load checks
 * the "friend" query value and opens the connection. SortList then fills the category drop-down,
 * and MemberDetail reads pa_friends, pa_member and pa_member_type on that same open connection
 * before Page_Load closes it. Each button handler opens and closes the connection itself, then
 * writes a script that reloads or redirects and calls Response.End. sPath carries the "s" query
 * value into the links the control builds.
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
using System.Text.RegularExpressions;

namespace ValsaLia
{
    /// <summary>
    /// Friends_Detail 的摘要说明
    /// </summary>
    public class mem_friendsdtl : System.Web.UI.UserControl
    {
        protected PlaceHolder Friends_Detail;
        protected DropDownList Dl_Sort;
        protected Button Tb_Update;
        protected Button Tb_Add;
        protected Button Delete;
        protected Label Lb_TrueName;
        /// <summary>
        /// UserName is the owner, F_UserName is the viewed member taken from the "friend" query
        /// value, and IsFrend is "1" or "0" as set by MemberDetail.
        /// </summary>
        protected string UserName, F_UserName, F_UserName_Type, Sex, Email, Province, City, Address, Postcode, Tel, Fax, QQ, Msn, IsFrend;
        private string sPath, strSql;
        private OleDbConnection MyConn;
        private OleDbCommand MyCmd;
        /// <summary>
        /// UserName is assigned only here; if it is unset, every owner parameter below binds as an
        /// empty string.
        /// </summary>
        public string _UserName
        {
            set { UserName = value; }
        }
        protected void Page_Load(object sender, EventArgs e)
        {
            // Read on every request, postbacks included, because Date_Delete builds its redirect
            // from it through Get_Url.
            sPath = Request.QueryString["s"];
            Conn MyConnObj = new Conn();
            MyConn = MyConnObj.OleDbConn();
            // Lookups run only on the first request; on a postback the clicked button's handler
            // does the work instead.
            if (!Page.IsPostBack )
            {
                // A missing or rejected name ends the response here, so no query runs.
                if (isUserName(Request.QueryString["friend"]) != true)
                {
                    Response.Write("<script type='text/javascript'>alert('非法用户名!');history.back()</script>");
                    Response.End();
                }
                else
                {
                    // SortList must run before MemberDetail, which preselects a drop-down item by
                    // value and needs the list already bound.
                    MyConn.Open();

                    SortList();
                    MemberDetail();

                    Delete.Attributes.Add("onclick", "return confirm('确定删除吗?')");
                    // An owner viewing their own profile cannot add themselves.
                    if (UserName == Request.QueryString["friend"])
                    {
                        Tb_Add.Visible = false;
                    }
                    MyConn.Close();
                }
            }
        }
        /// <summary>
        /// Runs its queries in sequence on the connection Page_Load opened, closing each reader
        /// before the next ExecuteReader on that connection.
        /// </summary>
        private void MemberDetail()
        {
            int mtype_id = 0;
            int member_id = 0;
            F_UserName = Request.QueryString["friend"];
            IsFrend = "0";
            strSql = "select top 1 friend_username,friend_sort  from pa_friends where friend_username=? and owner=?";
            MyCmd = new OleDbCommand(strSql, MyConn);
            // OleDb binds parameters by position, so the AddWithValue order must match the order
            // of the ? marks.
            MyCmd.Parameters.AddWithValue("@friend_username", F_UserName ?? "");
            MyCmd.Parameters.AddWithValue("@owner", UserName ?? "");
            OleDbDataReader MyCmdr = MyCmd.ExecuteReader();
            // If the owner already filed this member, the stored category is preselected; when
            // that value is absent, FindByValue gives null, IndexOf returns -1 and the selection
            // is cleared.
            if (MyCmdr.Read())
            {
                Dl_Sort.SelectedIndex = Dl_Sort.Items.IndexOf
                    (Dl_Sort.Items.FindByValue(MyCmdr["friend_sort"].ToString()));
            }
            MyCmdr.Close();

            strSql = "select top 1 * from pa_member where username=?";
            MyCmd = new OleDbCommand(strSql, MyConn);
            MyCmd.Parameters.AddWithValue("@username", F_UserName ?? "");
            MyCmdr = MyCmd.ExecuteReader();
            // An unknown member ends the response, so the code below runs only for an existing
            // row.
            if (!MyCmdr.Read())
            {
                Response.Write("<script type='text/javascript'>alert('用户名:" + F_UserName + "不存在!');history.back()</script>");
                Response.End();
            }
            else
            {
                Lb_TrueName.Text = MyCmdr["truename"].ToString();
                Email = MyCmdr["email"].ToString();
                mtype_id = int.Parse(MyCmdr["mtype_id"].ToString());
                member_id = int.Parse(MyCmdr["id"].ToString());
            }
            MyCmdr.Close();
            //获取会员类型
            strSql = "select  name from pa_member_type where id=" + mtype_id;
            MyCmd = new OleDbCommand(strSql, MyConn);
            MyCmdr = MyCmd.ExecuteReader();
            if (MyCmdr.Read())
            {
                F_UserName_Type = MyCmdr["name"].ToString();
            }
            MyCmdr.Close();

            // Same owner/friend lookup as above: an existing entry hides Add and keeps Update and
            // Delete, and no entry does the reverse.
            strSql = "select top 1 id from pa_friends where friend_username=? and owner=?";
            MyCmd = new OleDbCommand(strSql, MyConn);
            MyCmd.Parameters.AddWithValue("@friend_username", F_UserName ?? "");
            MyCmd.Parameters.AddWithValue("@owner", UserName ?? "");
            MyCmdr = MyCmd.ExecuteReader();
            if (MyCmdr.Read())
            {
                Tb_Add.Visible = false;
            }
            else
            {
                Tb_Update.Visible = false;
                Delete.Visible = false;
            }
            MyCmdr.Close();

            // With the parameters swapped, this asks whether the viewed member lists the owner.
            // For example, owner "amy" viewing "bob" gets "1" only if a row has owner=bob and
            // friend_username=amy.
            if (UserName == F_UserName)
            {
                IsFrend = "1";
            }
            else
            {
                strSql = "select top 1 id from pa_friends where friend_username=? and owner=?";
                MyCmd = new OleDbCommand(strSql, MyConn);
                MyCmd.Parameters.AddWithValue("@friend_username", UserName ?? "");
                MyCmd.Parameters.AddWithValue("@owner", F_UserName ?? "");
                MyCmdr = MyCmd.ExecuteReader();
                if (MyCmdr.Read())
                {
                    IsFrend = "1";
                }
                MyCmdr.Close();
            }

            // The edit form for the member's pa_member row is loaded only for the owner or for a
            // member who lists the owner.
            if (IsFrend == "1")
            {
                paform form = (paform)this.Page.LoadControl("/e/zdyform/pa_member/member/edit.ascx");
                form.PostType = "edit";
                form.Table = "pa_member";
                form.Id = member_id;
                Friends_Detail.Controls.Add(form);
            }
        }
        /// <summary>
        /// Fills the drop-down with the owner's categories ordered by xuhao and puts a "0" item
        /// first for uncategorised entries.
        /// </summary>
        private void SortList()
        {
            DataSet MyDs;
            OleDbDataAdapter MyAdapter;
            MyDs = new DataSet();
            strSql = "select * from pa_friends_sort where owner=? order by xuhao" ;
            MyAdapter = new OleDbDataAdapter(strSql, MyConn);
            MyAdapter.SelectCommand.Parameters.AddWithValue("@owner", UserName ?? "");
            MyAdapter.Fill(MyDs, "tb");
            // IsDataSet is true when no rows came back, so the binding runs only when the owner
            // has categories.
            bool IsDataSet = MyDs.Tables["tb"].Rows.Count <= 0;
            if (!IsDataSet)
            {
                Dl_Sort.DataSource = MyDs.Tables["tb"].DefaultView;
                Dl_Sort.DataBind();
                // Inserted after DataBind because binding replaces the existing items.
                Dl_Sort.Items.Insert(0, new ListItem("未分类", "0"));
            }
        }
        /// <summary>
        /// Inserts an entry with the owner, the query-string friend, the shown true name as the
        /// note, the chosen category and the current time as text.
        /// </summary>
        protected void Add_Friend(object src, EventArgs e)
        {
            string pathfriend;
            int friend_sort;
            DateTime thedate;
            pathfriend = Request.QueryString["friend"] ?? "";
            string Lb_Name = Lb_TrueName.Text ?? "";
            // The category id is parsed as an int; the leading item gives 0.
            friend_sort = int.Parse(Dl_Sort.SelectedItem.Value);
            thedate = DateTime.Now;
            MyConn.Open();
            strSql = "insert into pa_friends(owner,friend_username,friend_beizhu,friend_sort,thedate) values(?,?,?,?,?)";
            MyCmd = new OleDbCommand(strSql, MyConn);
            MyCmd.Parameters.AddWithValue("@owner", UserName ?? "");
            MyCmd.Parameters.AddWithValue("@friend_username", pathfriend);
            MyCmd.Parameters.AddWithValue("@friend_beizhu", Lb_Name);
            MyCmd.Parameters.AddWithValue("@friend_sort", friend_sort);
            MyCmd.Parameters.AddWithValue("@thedate", thedate.ToString());
            MyCmd.ExecuteNonQuery();

            MyConn.Close();
            // Reloading the same URL reruns the first-load path, so the buttons reflect the new
            // entry.
            Response.Write(@"<script type='text/javascript'>alert('添加成功!');location.href=location.href</script>");
            Response.End();
            return;
        }
        /// <summary>
        /// Moves the existing owner/friend entry to the selected category. The parsed integer goes
        /// into the statement text, and the names stay parameters.
        /// </summary>
        protected void Update_Friend(object src, EventArgs e)
        {
            string pathfriend;
            int friend_sort;
            pathfriend = Request.QueryString["friend"] ?? "";
            friend_sort = int.Parse(Dl_Sort.SelectedItem.Value);
            MyConn.Open();
            strSql = "update pa_friends set friend_sort=" + friend_sort + " where friend_username=? and owner=?";
            MyCmd = new OleDbCommand(strSql, MyConn);
            MyCmd.Parameters.AddWithValue("@friend_username", pathfriend);
            MyCmd.Parameters.AddWithValue("@owner", UserName ?? "");
            MyCmd.ExecuteNonQuery();
            MyConn.Close();
            Response.Write("<script type='text/javascript'>alert('更改成功!');location.href=location.href</script>");
            Response.End();
        }
        /// <summary>
        /// Deletes every row matching this owner and friend, then redirects to the friend list
        /// page.
        /// </summary>
        protected void Date_Delete(object src, EventArgs e)
        {
            string pathfriend = Request.QueryString["friend"] ?? "";
            strSql = "delete from pa_friends where friend_username=? and owner=?";
            MyConn.Open();
            MyCmd = new OleDbCommand(strSql, MyConn);
            MyCmd.Parameters.AddWithValue("@friend_username", pathfriend);
            MyCmd.Parameters.AddWithValue("@owner", UserName ?? "");
            MyCmd.ExecuteNonQuery();
            MyConn.Close();
            // The URL is escaped for use inside the JavaScript string literal.
            Response.Write("<script type='text/javascript'>location.href='" + HttpUtility.JavaScriptStringEncode(Get_Url("mem_friends")) + "'</script>");
            Response.End();
        }
        /// <summary>
        /// For example, sPath "abc" and Type "mem_friends" give
        /// "index.aspx?s=abc&amp;type=mem_friends"; a null sPath concatenates as empty.
        /// </summary>
        protected string Get_Url(string Type)
        {
            string ReturnUrl = "index.aspx?s=" + sPath + "&type=" + Type;
            return ReturnUrl;
        }
        /// <summary>
        /// Adds sendto with the viewed member's name. F_UserName is set only in MemberDetail, so on
        /// a postback it is null and sendto is empty.
        /// </summary>
        protected string Get_SendUrl(string Type)
        {
            string ReturnUrl;
            string[] send = new string[6];
            send[0] = "index.aspx?s=";
            send[1] = sPath;
            send[2] = "&type=";
            send[3] = Type;
            send[4] = "&sendto=";
            send[5] = F_UserName;
            ReturnUrl = string.Concat(send);
            return ReturnUrl;
        }
        /// <summary>
        /// Empty or null names fail. Characters from U+4E00 to U+9FA5 are stripped first: a name
        /// made only of them passes, and any remainder must pass isSafeUser. "abc_1" passes and
        /// "a-b" fails.
        /// </summary>
        private Boolean isUserName(string str_UserName)
        {
            Boolean returnStr;
            if (string.IsNullOrEmpty(str_UserName))
            {
                returnStr = false;
                return returnStr;
            }
            Regex rgex = new Regex("[\u4E00-\u9FA5]+");
            str_UserName = rgex.Replace(str_UserName, "");
            if (str_UserName.Length == 0)
            {
                returnStr = true;
                return returnStr;
            }
            returnStr = isSafeUser(str_UserName);
            return returnStr;
        }
        //只能小写字母和数字组成
        private bool isSafeUser(string str)
        {
            if (String.IsNullOrEmpty(str))
            {
                return false;
            }
            // Lowercasing first means uppercase letters are accepted too, and the allowed set also
            // includes the underscore.
            string temp = str.ToLower();
            for (int i = 0; i < temp.Length; i++)
            {
                if ("abcdefghijklmnopqrstuvwxyz0123456789_".IndexOf(temp[i]) == -1)
                {
                    return false;
                }
            }
            return true;
        }
        //参数防注入
        private string SqlSeach(string str)
        {
            // Doubles single quotes, so "O'Neil" becomes "O''Neil"; null or empty input returns
            // "".
            if (string.IsNullOrEmpty(str))
            {
                return "";
            }
            str = str.Replace("'", "''");
            str = str.Replace("\"", "\"");
            return str;
        }
    }
}
