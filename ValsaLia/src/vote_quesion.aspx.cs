/*
 * Shows, adds, edits and deletes the question rows of one vote in pa_vote_quesions, picking the
 * vote by the id in the query string. Page_Load checks permission, reads the site id cookie and
 * builds the shared connection. It binds the list only on the first request. The add, update and
 * delete event handlers each open and close that connection themselves, write a log entry, then
 * send a script that reloads the page and end the response. Deleting a question also deletes its
 * rows in pa_vote_choices, and Data_Bound prepares each row's delete confirmation and type
 * dropdown while the list is bound.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace ValsaLia
{
    public class vote_quesion : Page
    {
        protected System.Web.UI.WebControls.DataList List;
        protected System.Web.UI.WebControls.Label LblErr;
        protected System.Web.UI.WebControls.TextBox AddXuhao;
        protected System.Web.UI.WebControls.TextBox Add_quesion;
        protected System.Web.UI.WebControls.DropDownList Add_Type;

        /// <summary>
        /// Created closed on every request; each method that queries opens and closes it itself, so
        /// none can assume it is already open.
        /// </summary>
        private OleDbConnection Conn;

        //类全局变量
        private int siteId;
        /// <summary>
        /// User name from the permission check, written into every log entry.
        /// </summary>
        private string usern;
        /// <summary>
        /// Set to "N" only when the DbType setting is "1"; otherwise it stays null.
        /// </summary>
        private string demos;

        protected void Page_Load(System.Object src, EventArgs e)
        {
            Master_Valicate Users_Check = new Master_Valicate();
            //验证权限
            Users_Check.Master_Check();
            usern = Users_Check._UserName;
            //站点id
            siteId = Int32.Parse(Request.Cookies["SiteId"].Value);
            if (System.Configuration.ConfigurationManager.AppSettings["DbType"].ToString() == "1")
            {
                demos = "N";
            }

            Conn connstr = new Conn();
            //连接数据库
            Conn = connstr.OleDbConn();
            // Only the first request reads from the database here; on postback the handlers work
            // with the list items as they came back with the form, and the error label is just
            // cleared.
            if (!Page.IsPostBack)
            {
                Conn.Open();
                Page_Load_main();//执行子函数
                Conn.Close();
            }
            else
            {
                LblErr.Text = "";
            }
        }


        //默认列表
        private void Page_Load_main()
        {
            // The digit check guards int.Parse; a missing id or one like "-3" or "1a" shows an
            // alert and ends the response.
            if (isunum(Request.QueryString["id"]))
            {
                int id = int.Parse(Request.QueryString["id"]);
                string q = "select * from pa_vote_quesions where vote_id=" + id + " order by xuhao";

                DataSet DS = new DataSet();
                OleDbDataAdapter AD = new OleDbDataAdapter(q, Conn);
                // Rows come back ordered by xuhao, and their count seeds the number box below, so
                // 4 existing questions give 5.
                AD.Fill(DS, "tb");
                List.DataSource = DS.Tables["tb"].DefaultView;
                List.DataBind();
                //设置序号文本框中的初始值为数据库表记录的条数再加1
                AddXuhao.Text = (DS.Tables["tb"].Rows.Count + 1).ToString();
            }
            else
            {
                Response.Write("<script type='text/javascript'>alert('无效id');history.back()</script>");
                Response.End();
            }
        }

        //增加记录
        protected void Data_Add(System.Object sender, EventArgs e)
        {
            LblErr.Text = "";
            // The id is parsed again without the digit check, so a bad id in the query string
            // throws here.
            int id = int.Parse(Request.QueryString["id"]);
            string quesion = Add_quesion.Text.Trim();
            string thetype = Add_Type.SelectedItem.Value ?? "";
            if (quesion == "")
            {
                LblErr.Text = "<font color=#ff0000>错误:</font>请填写问题！";
            }
            else
            {
                int xuhao;
                // Anything that is not all digits, including an empty box, is stored as 0, e.g.
                // "3a" gives 0.
                if (isunum(AddXuhao.Text))
                {
                    xuhao = int.Parse(AddXuhao.Text);
                }
                else
                {
                    xuhao = 0;
                }

                // OLE DB matches the ? placeholders by position, not by name, so the parameters
                // must be added in the order question, then type.
                string sql =
                    "insert into pa_vote_quesions(site_id,vote_id,quesion,thetype,xuhao) values(" +
                    siteId + ","
                    + id + ",?,?," +
                    xuhao + ")";

                Conn.Open();
                OleDbCommand cmd = new OleDbCommand(sql, Conn);
                cmd.Parameters.AddWithValue("@quesion", quesion);
                cmd.Parameters.AddWithValue("@thetype", thetype);
                cmd.ExecuteNonQuery();
                Conn.Close();

                //日志
                Log Mylog = new Log();
                // The question text goes through FilterStr first, which doubles single quotes,
                // e.g. it's becomes it''s.
                Mylog.Save(int.Parse(Request.Cookies["SiteId"].Value), 1, "add", 1,
                    usern,
                    "增加问卷问题项(" + FilterStr(quesion) + ")");

                // Reloading the same URL makes a fresh GET, so the list is bound again with the
                // new row and the form is cleared.
                Response.Write("<script type='text/javascript'>alert('增加成功!');location.href=location.href;</script>");
                Response.End();
            }
        }

        //更新记录
        protected void Data_Update(System.Object sender, EventArgs e)
        {
            string quesion;
            string thexuhao, thetype;
            int xuhao;
            int myid;
            OleDbCommand Mycomm;
            Conn.Open();
            // Rows are written one by one as the loop reaches them, each with its own update
            // command.
            for (int i = 0; i <= List.Items.Count - 1; ++i)
            {
                quesion =
                    ((TextBox)List.Items[i].FindControl("tb_quesion")).Text.Trim();
                thetype = ((DropDownList)List.Items[i].FindControl("DL_Type"))
                    .SelectedItem.Value ?? "";
                // An empty question stops the loop: rows before it are already saved, the rest are
                // not, and no log or reload follows; with 5 rows and the 3rd empty, only rows 1
                // and 2 are updated.
                if (quesion != "")
                {
                    thexuhao =
                        ((TextBox)List.Items[i].FindControl("tb_xuhao")).Text;
                    if (isunum(thexuhao))
                    {
                        xuhao = int.Parse(thexuhao);
                    }
                    else
                    {
                        xuhao = 0;
                    }

                    // The hidden Lb_id label carries the row's database id, which the WHERE clause
                    // relies on.
                    myid = int.Parse(((Label)List.Items[i].FindControl("Lb_id"))
                        .Text);

                    string sql = "update pa_vote_quesions set quesion=?,thetype=?,xuhao=" +
                                 xuhao + " where id=" + myid;

                    Mycomm = new OleDbCommand(sql, Conn);
                    Mycomm.Parameters.AddWithValue("@quesion", quesion);
                    Mycomm.Parameters.AddWithValue("@thetype", thetype);
                    Mycomm.ExecuteNonQuery();
                }
                else
                {
                    //向标签LblErr传递数据
                    LblErr.Text = "<font color=#ff0000>错误：</font>问题不能留空!";
                    Conn.Close();
                    return;
                }
            }
            Conn.Close();

            //日志
            Log Mylog = new Log();
            Mylog.Save(int.Parse(Request.Cookies["SiteId"].Value), 1, "edit", 1,
                usern,
                "更新问卷问题项列表(" + Request.QueryString["title"] + ")");

            Response.Write("<script type='text/javascript'>alert('修改成功!');location.href=location.href</script>");
            Response.End();
        }

        //删除记录
        protected void Data_Delete(Object sender,
            DataListCommandEventArgs e)
        {
            int myid =
                int.Parse(((Label)e.Item.FindControl("Lb_id")).Text);
            OleDbCommand Mycomm;
            string sql =
                "delete from pa_vote_quesions where id=" + myid;

            // The question is deleted first, then all choices whose quesion_id equals the same id,
            // as two separate commands on one open connection.
            Conn.Open();
            Mycomm = new OleDbCommand(sql, Conn);
            Mycomm.ExecuteNonQuery();
            //删除该问题下的所有选项
            sql = "delete from pa_vote_choices where quesion_id=" + myid;
            Mycomm = new OleDbCommand(sql, Conn);
            Mycomm.ExecuteNonQuery();
            Conn.Close();

            //日志
            Log Mylog = new Log();
            Mylog.Save(int.Parse(Request.Cookies["SiteId"].Value), 1, "delete", 1,
                usern,
                "删除问卷问题项(" + Request.QueryString["title"] + ")");

            Response.Write("<script language=javascript>" +
                           "location.href=location.href;" + "</script>");
            Response.End();
        }

        //绑定数据
        protected void Data_Bound(System.Object sender,
            DataListItemEventArgs e)
        {
            //添加删除选项
            if (e.Item.ItemType == ListItemType.Item ||
                e.Item.ItemType == ListItemType.AlternatingItem)
            {
                LinkButton delc =
                    (LinkButton)e.Item.FindControl("Delete");

                delc.Attributes.Add("onclick", "return confirm('确定删除吗?');");

                //绑定下拉框数据
                Label type = (Label)e.Item.FindControl("Lb_type");
                string theType = type.Text;

                DropDownList D_type =
                    (DropDownList)e.Item.FindControl("DL_Type");
                // When the stored type is not among the options, FindByValue gives null and the
                // index becomes -1.
                D_type.SelectedIndex =
                    D_type.Items.IndexOf(D_type.Items.FindByValue(theType));
            }
        }

        //函数（返回过滤后的字符）
        private string FilterStr(string Input)
        {
            string fStr;

            // Null or empty input returns "".
            if (!(string.IsNullOrEmpty(Input)))
            {
                Input = Input.Replace("'", "''");
                Input = Input.Replace("\"", "\"");

                fStr = Input;
            }
            else
            {
                fStr = "";
            }

            return fStr;
        }

        //函数（判断是否为数值）
        private bool isunum(string str)
        {
            string strz = "0123456789";
            bool isunum = true;

            // True only when every character is one of 0 to 9; null, empty, "-1" and "1.5" give
            // false, while a long digit string such as "99999999999" passes even though int.Parse
            // would overflow on it.
            if (!string.IsNullOrEmpty(str))
            {
                for (int i = 0; i < str.Length; i++)
                {
                    if (strz.IndexOf(str[i]) == -1)
                    {
                        isunum = false;
                        break;
                    }
                }
            }
            else
            {
                isunum = false;
            }

            return isunum;
        }
    }
}
