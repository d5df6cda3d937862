/*
 * Serves the account page over the login table. On first load it binds every account to the
 * adminlist repeater and shows the name read from the Master cookie. It shows pal1 and pal2 only
 * when that name is admin. A delusername query value deletes that account when the viewer is
 * admin, unless it is admin itself. Bt_Click validates a new password and update_pass writes it to
 * the row named in the Username label. Bt1_Click validates a new name and password and Add_admin
 * inserts the row; each write ends with an alert script and Response.End.
 */
using System;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Net.Mail;
using System.Data.OleDb;
using System.Data;
using System.Configuration;
using System.Collections;

namespace ValsaLia
{
    public class adminset : System.Web.UI.Page
    {
        public Label Username;
        public Label errlbl;
        public Label Addusernamelbl;
        public Label Addpasswordlbl;
        public Panel pal1;
        public Panel pal2;
        public TextBox Newpass;
        public TextBox Newpass1;
        public TextBox Shuoming;
        public TextBox Addusername;
        public TextBox Addpassword;
        public TextBox Addshuoming;
        public Repeater adminlist;
        public string P_Language;

        public void Page_Load(Object src, EventArgs e)
        {
            // Master_Check sits before the postback test, so it runs on every request, including
            // button postbacks.
            Valicate myvalicate = new Valicate();
            myvalicate.Master_Check();
            if (!this.Page.IsPostBack)
            {
                // P_Language is a plain field, so it is set only on first load and is null again
                // on postbacks; a missing Language setting makes ToString throw here.
                P_Language = System.Configuration.ConfigurationManager.AppSettings["Language"].ToString().ToLower();
                BindGrid();
                // The Master cookie and its UserName value are read without a null check, so a
                // request without them throws here.
                string name = Request.Cookies["Master"].Values["UserName"].ToString();
                Username.Text = name;
                // The comparison is exact and case-sensitive, so only the name admin sees both
                // panels.
                if (name != "admin")
                {
                    pal1.Visible = false;
                    pal2.Visible = false;
                }
                else
                {
                    pal1.Visible = true;
                    pal2.Visible = true;
                }
                string delname = Request.QueryString["delusername"];
                // Deletion needs both a delusername value and an admin viewer; a non-admin's
                // delusername is ignored without any message.
                if (delname != null && name == "admin")
                {
                    // The reserved account is refused with an alert and a redirect to ?act=false,
                    // and Response.End stops the page so Del_Data is never reached.
                    if (delname == "admin")
                    {
                        Response.Write("<script language=javascript>alert('admin为保留帐户,不能删除');window.location.href='?act=false'</script>");
                        Response.End();
                    }
                    else
                    {
                        Del_Data(delname);
                    }
                }
            }
        }

        /// <summary>
        /// Lowercases the input, then checks each character against the 37 allowed characters:
        /// "Ab_3" passes and "a-b" fails at '-'. An empty string passes, so the callers' length
        /// checks are what reject it.
        /// </summary>
        public bool IsStr(String str)
        {
            string mystr = "abcdefghijklmnopqrstuvwxyz0123456789_";
            string tr = str.ToLower();
            for (int i = 0; i < tr.Length; i++)
            {
                if (mystr.IndexOf(tr[i]) == -1)
                {
                    return false;
                }
            }
            return true;
        }

        public void Bt_Click(Object src, EventArgs e)
        {
            // Rules run in order: allowed characters, at least 5 characters, then both boxes
            // equal. Only the first failing rule's message is shown, so "ab!" reports the
            // character rule, not the length.
            if (!IsStr(Newpass.Text))
            {
                errlbl.Text = "密码只能由数字，字母和下划线组成";
            }
            else
            {
                // Spaces already fail IsStr, so the Trim in update_pass never changes an accepted
                // password.
                if (Newpass.Text.Length < 5)
                {
                    errlbl.Text = "密码不能少于5个字符";
                }
                else
                {
                    if (Newpass.Text == Newpass1.Text)
                    {
                        update_pass();
                    }
                    else
                    {
                        errlbl.Text = "两次输入的密码不一致";
                    }
                }
            }
        }

        public void Bt1_Click(Object src, EventArgs e)
        {
            // The name is fully checked before the password, and the messages go to separate
            // labels, so a bad name leaves the password label untouched.
            if (!IsStr(Addusername.Text))
            {
                Addusernamelbl.Text = "用户名只能由数字，字母和下划线组成";
            }
            else
            {
                if (Addusername.Text.Length < 5)
                {
                    Addusernamelbl.Text = "用户名不能少于5个字符";
                }
                else
                {
                    if (!IsStr(Addpassword.Text))
                    {
                        Addpasswordlbl.Text = "密码只能由数字，字母和下划线组成";
                    }
                    else
                    {
                        if (Addpassword.Text.Length < 5)
                        {
                            Addpasswordlbl.Text = "密码不能少于5个字符";
                        }
                        else
                        {
                            Add_admin();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Loads the row whose username equals the Username label through a parameterised adapter.
        /// The command builder derives an UPDATE from that select, so Update writes the changed row
        /// back. Rows[0] throws when no row has that name.
        /// </summary>
        public void update_pass()
        {
            Md5 mymd5 = new Md5();
            OleDbConnection conn = new OleDbConnection(new Conn().Constr());
            DataSet myds = new DataSet();
            string sql = "select * from login where username=?";
            OleDbDataAdapter apt = new OleDbDataAdapter(sql, conn);
            // Username.Text holds the cookie name after first load, but Bt_Edit can replace it
            // with another account's name, and then that account's password is changed.
            apt.SelectCommand.Parameters.AddWithValue("@username", Username.Text);
            OleDbCommandBuilder odb = new OleDbCommandBuilder(apt);
            apt.Fill(myds, "login1");
            DataRow drow = myds.Tables["login1"].Rows[0];
            drow["loginpass"] = mymd5.Jiami(Newpass.Text.Trim());
            // An empty description leaves the stored shuoming value as it was.
            if (Shuoming.Text != "")
            {
                drow["shuoming"] = Shuoming.Text.Trim();
            }            
            apt.Update(myds, "login1");
            conn.Close();
            Response.Write("<script language=javascript>alert('提交成功');window.location.href='?act=over';</script>");
            Response.End();
        }

        public void Add_admin()
        {
            Md5 mymd5 = new Md5();
            OleDbConnection conn = new OleDbConnection(new Conn().Constr());
            string sql = "select  * from login where username=?";
            OleDbCommand com = new OleDbCommand(sql, conn);
            com.Parameters.AddWithValue("@username", Addusername.Text);
            com.Connection.Open();
            OleDbDataReader dr = com.ExecuteReader();
            // An existing row with the requested name stops the insert and only sets the label
            // message.
            if (dr.Read())
            {
                Addusernamelbl.Text = "此帐号名已经存在，请重新输入";
            }
            else
            {
                // The reader's connection is closed before the adapter uses conn; Fill and Update
                // open and close a closed connection themselves.
                com.Connection.Close();
                DataSet myds = new DataSet();
                sql = "select * from login where username=?";
                OleDbDataAdapter apt = new OleDbDataAdapter(sql, conn);
                // This select, keyed on the signed-in name, supplies the table schema that NewRow
                // and the command builder need. Update then inserts only the row added in Added
                // state and leaves the fetched row unchanged.
                apt.SelectCommand.Parameters.AddWithValue("@username", Username.Text);
                OleDbCommandBuilder odb = new OleDbCommandBuilder(apt);
                apt.Fill(myds, "login1");

                DataRow newrow = myds.Tables["login1"].NewRow();
                newrow["username"] = Addusername.Text.Trim();
                newrow["loginpass"] = mymd5.Jiami(Addpassword.Text.Trim());
                if (Addshuoming.Text != "")
                {
                    newrow["shuoming"] = Addshuoming.Text.Trim();
                }
                myds.Tables["login1"].Rows.Add(newrow);
                apt.Update(myds, "login1");
                conn.Close();
                Response.Write("<script language=javascript>alert('增加成功');window.location.href='?act=over';</script>");
                Response.End();
            }
        }

        /// <summary>
        /// Deletes by a parameterised name; a name with no row affects zero rows and still reports
        /// success.
        /// </summary>
        public void Del_Data(string name)
        {
            OleDbConnection conn = new OleDbConnection(new Conn().Constr());
            conn.Open();
            string strsql = "delete from login where username=?";
            OleDbCommand dcmd = new OleDbCommand(strsql, conn);
            dcmd.Parameters.AddWithValue("@username", name);
            dcmd.ExecuteNonQuery();
            conn.Close();
            Response.Write("<script language=javascript>alert('删除成功');window.location.href='?act=deleted';</script>");
            Response.End();
        }

        /// <summary>
        /// Fills every login row ordered by id and returns the table's DefaultView, which the
        /// Repeater accepts as its data source.
        /// </summary>
        private System.Collections.ICollection CreateTable()
        {
            OleDbConnection conn = new OleDbConnection(new Conn().Constr());
            DataSet myds = new DataSet();
            string sql = "select  * from login order by id";
            OleDbDataAdapter myda = new OleDbDataAdapter(sql, conn);
            myda.Fill(myds, "webset1");
            conn.Close();
            return myds.Tables["webset1"].DefaultView;
        }

        public void BindGrid()
        {
            adminlist.DataSource = CreateTable();
            adminlist.DataBind();
        }
        /// <summary>
        /// The command argument becomes the Username label text, which update_pass then uses to
        /// choose the row it changes.
        /// </summary>
        public void Bt_Edit(object sender, CommandEventArgs e)
        {
            Username.Text = e.CommandArgument.ToString();
        }
    }
}
