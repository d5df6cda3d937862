/*
 * Serves an admin page that lists member types from pa_member_type in a Repeater and lets the
 * signed-in administrator edit checked rows, add a type and delete one. On the first request
 * Page_Load loads the site list into SiteData and then binds the Repeater. The Repeater's
 * item-bound handler Data_Bound fills each row's drop-downs from SiteData and from the row's
 * hidden labels, and the add form's site list is filled the same way, so Site must run before
 * either binding. On a postback Page_Load runs the bulk update only when the form field act is
 * "update", while Data_Add and Data_Delete are control event handlers that reopen the shared
 * connection themselves. Each successful update, add or delete writes a Log entry and ends the
 * response with a script that reloads the page by a plain GET.
 */
using System;
using System.Data;
using System.Configuration;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Data.OleDb;

namespace ValsaLia
{
    public class member_type : System.Web.UI.Page
    {
        protected Repeater List1;
        protected TextBox Add_Type;
        protected TextBox Add_Point;
        protected TextBox Add_Xuhao;
        protected DropDownList Add_Site;
        protected DropDownList Add_Reg;
        protected DropDownList Add_Check;
        protected DropDownList Add_Delete;
        /// <summary>
        /// Rows of sitename and id from pa_site, filled only by Site on the first request and read
        /// by SData_Bound; on postbacks it stays null.
        /// </summary>
        protected DataTable SiteData;
        protected Label LblErr;
        /// <summary>
        /// One connection shared by every handler; each phase opens it, runs its commands and
        /// closes it again.
        /// </summary>
        private OleDbConnection sqlConn;
        /// <summary>
        /// User name taken from Master_Valicate, written into every Log entry this page saves.
        /// </summary>
        private string memname;
        /// <summary>
        /// Holds "N" when the DbType app setting is "1", otherwise null. It is concatenated right
        /// before each quoted text literal in the update and insert SQL, giving N'...' (a Unicode
        /// literal in SQL Server syntax) or, because concatenating null adds nothing, a plain
        /// '...'.
        /// </summary>
        private string DbTypeDateTime;

        #region 主要函数区
        protected void Page_Load(object src, EventArgs e)
        {
            // Master_Check runs on every request before any database access.
            Master_Valicate mv_md = new Master_Valicate();
            mv_md.Master_Check();
            memname = mv_md._UserName;
            if (ConfigurationManager.AppSettings["DbType"].ToString() == "1")
            {
                DbTypeDateTime = "N";
            }
            Conn md_conn = new Conn();
            sqlConn = md_conn.OleDbConn();
            // On postback the Repeater items are rebuilt from view state, so UpdatDataList can
            // read the edited controls without rebinding. Button events such as Data_Add and
            // Data_Delete fire after Page_Load returns, when this connection is already closed
            // again.
            if (IsPostBack)
            {
                sqlConn.Open();
                if (Request.Form["act"] == "update")
                {
                    UpdatDataList();
                }
                sqlConn.Close();
            }
            else
            {
                // Order matters: Site fills SiteData before DataList_Bound raises Data_Bound for
                // each row and before SData_Bound fills Add_Site.
                sqlConn.Open();
                Site();
                DataList_Bound();
                SData_Bound(Add_Site);
                sqlConn.Close();
            }
        }
        /// <summary>
        /// 绑定列表
        /// </summary>
        private void DataList_Bound()
        {
            string sql;
            sql = "select * from pa_member_type order by xuhao,id";
            DataSet ds = new DataSet();
            OleDbDataAdapter adapter = new OleDbDataAdapter(sql, sqlConn);
            adapter.Fill(ds, "tb");
            List1.DataSource = ds.Tables["tb"].DefaultView;
            List1.DataBind();

            // Suggests the next sort number for a new type, e.g. with 4 existing types Add_Xuhao
            // shows 5.
            Add_Xuhao.Text = (ds.Tables["tb"].Rows.Count + 1).ToString();
        }

        private void Site()
        {
            string sql;
            sql = "select sitename,id from pa_site order by xuhao";
            OleDbDataAdapter adapter = new OleDbDataAdapter(sql, sqlConn);
            DataSet ds = new DataSet();
            adapter.Fill(ds, "tb");
            SiteData = ds.Tables["tb"];
        }

        private void SData_Bound(DropDownList ddl)
        {
            DataRow myRow;
            for (int i = 0; i < SiteData.Rows.Count; i++)
            {
                myRow = SiteData.Rows[i];
                // Items are appended, not replaced; text is the site name and value is the site
                // id, which Data_Bound matches and Data_Add and UpdatDataList parse back as an
                // int.
                ddl.Items.Add(new ListItem(myRow["sitename"].ToString(), myRow["id"].ToString()));
            }
        }

        /// <summary>
        /// 更新会员类别
        /// </summary>
        private void UpdatDataList()
        {
            string typename;
            int reg;
            int check;
            int delete;
            int mdpoint;
            int xuhao;
            int siteid;
            int id;
            string SQL;
            OleDbCommand myCommand;
            // Wrapping in commas makes the match exact: ids "1,12" becomes ",1,12,", so row 1
            // matches ",1," and row 2's ",2," is not found inside "12".
            string ids = "," + Request.Form["ids"] + ",";
            for (int i = 0; i < List1.Items.Count; i++)
            {
                id = int.Parse(((Label)List1.Items[i].FindControl("Lb_id")).Text);
                if (ids.IndexOf("," + id + ",") >= 0)
                {
                    siteid = int.Parse(((DropDownList)List1.Items[i].FindControl("DL_Site")).SelectedItem.Value);
                    reg = int.Parse(((DropDownList)List1.Items[i].FindControl("DL_Reg")).SelectedItem.Value);
                    check = int.Parse(((DropDownList)List1.Items[i].FindControl("DL_check")).SelectedItem.Value);
                    delete = int.Parse(((DropDownList)List1.Items[i].FindControl("DL_delete")).SelectedItem.Value);
                    typename = NoHTML(((TextBox)List1.Items[i].FindControl("Tb_type")).Text.Trim());
                    // A row whose trimmed name is empty is skipped, leaving its database row
                    // unchanged even if it was checked.
                    if (typename != "")
                    {
                        // A point or sort value that is not all digits, such as empty, "-5" or
                        // "1.5", is stored as 0.
                        if (!IfInt(((TextBox)List1.Items[i].FindControl("Tb_dpoint")).Text))
                        {
                            mdpoint = 0;
                        }
                        else
                        {
                            mdpoint = int.Parse(((TextBox)List1.Items[i].FindControl("Tb_dpoint")).Text);
                        }
                        if (!IfInt(((TextBox)List1.Items[i].FindControl("Tb_xuhao")).Text))
                        {
                            xuhao = 0;
                        }
                        else
                        {
                            xuhao = int.Parse(((TextBox)List1.Items[i].FindControl("Tb_xuhao")).Text);
                        }

                        // Text values pass through NoHTML, which doubles single quotes so they
                        // stay inside the quoted literal.
                        SQL = "update pa_member_type set site_id=" + siteid + ",[name]=" + DbTypeDateTime + "'" + typename + "',m_reg=" + reg + ",m_check=" + check + ",m_delete=" + delete + ",default_point=" + mdpoint + ",xuhao=" + xuhao + ",beizhu="
                            + DbTypeDateTime + "'" + NoHTML(((TextBox)List1.Items[i].FindControl("Tb_beizhu")).Text.Trim()) + "' where id=" + id;
                        myCommand = new OleDbCommand(SQL, sqlConn);
                        myCommand.ExecuteNonQuery();
                    }
                }
            }
            // Closed here because Response.End below stops the request, so Page_Load's own Close
            // after this call is never reached.
            sqlConn.Close();
            //更新日志开始
            Log li = new Log();
            // Needs a SiteId cookie holding an integer.
            li.Save(int.Parse(Request.Cookies["SiteId"].Value), 1, "edit", 1, memname, "更新会员类别列表");
            //更新日志结束
            Response.Write("<script type='text/javascript'>alert('提交成功!');location.href=location.href</script>");
            // The script reloads via location.href, a GET, so a browser refresh afterwards does
            // not resend the form.
            Response.End();
        }

        /// <summary>
        /// 增加会员组
        /// </summary>
        protected void Data_Add(object sender, EventArgs e)
        {
            string Type;
            int siteid;
            int reg;
            int check;
            int delete;
            int mdpoint=0;
            int xuhao=0;
            string SQL;
            Type = NoHTML(Add_Type.Text.Trim());
            siteid = int.Parse(Add_Site.SelectedItem.Value);
            reg = int.Parse(Add_Reg.SelectedItem.Value);
            check = int.Parse(Add_Check.SelectedItem.Value);
            delete = int.Parse(Add_Delete.SelectedItem.Value);
            // An empty name only sets the error text; nothing is written to the database.
            if (Type == "")
            {
                LblErr.Text = "<font color=#ff0000>错误：</font>请填写会员级别名称";
            }
            else
            {
                // Checks the name across all sites, with no site_id filter, so an existing type of
                // the same name on any site blocks the insert.
                SQL = "select id from pa_member_type where name='" + Type + "'";
                OleDbCommand myCommand = new OleDbCommand(SQL, sqlConn);
                sqlConn.Open();
                OleDbDataReader myreader = myCommand.ExecuteReader();
                if (myreader.Read())
                {
                    LblErr.Text = "<font color=#ff0000>错误：</font>此会员组名称已经存在，请重新输入。";
                    myCommand.Connection.Close();
                    sqlConn.Close();
                }
                else
                {
                    myreader.Close();
                    // An empty point keeps the initial 0; a non-digit entry also becomes 0, and
                    // the sort number below follows the same rule.
                    if (!string.IsNullOrEmpty(Add_Point.Text.Trim()))
                    {
                        if (IfInt(NoHTML(Add_Point.Text.Trim())))
                        {
                            mdpoint = int.Parse(Add_Point.Text.Trim());
                        }
                        else
                        {
                            mdpoint = 0;
                        }
                    }
                    if (!string.IsNullOrEmpty(Add_Xuhao.Text.Trim()))
                    {
                        if (IfInt(Add_Xuhao.Text.Trim()))
                        {
                            xuhao = int.Parse(Add_Xuhao.Text.Trim());
                        }
                        else
                        {
                            xuhao = 0;
                        }
                    }
                    // m_group is always 'users' here, so Data_Bound leaves the delete link enabled
                    // for types added through this form.
                    SQL = "Insert into pa_member_type(site_id,[name],m_reg,m_check,m_group,m_delete,default_point,xuhao) values(" +
                        siteid + "," + DbTypeDateTime + "'" + Type + "'," + reg + "," + check + ",'users'," + delete + "," + mdpoint + "," + xuhao + ")";
                    myCommand = new OleDbCommand(SQL, sqlConn);
                    myCommand.ExecuteNonQuery();
                    sqlConn.Close();
                    //日志增加开始
                    Log li = new Log();
                    li.Save(int.Parse(Request.Cookies["SiteId"].Value), 1, "add", 1, memname, "增加会员类别(" + Type + ")");
                    //日志增加结束
                    Response.Write("<script type='text/javascript'>alert('增加成功!');location.href=location.href</script>");
                    Response.End();
                }
            }
        }

        /// <summary>
        /// 绑定列表
        /// </summary>
        protected void Data_Bound(object src, RepeaterItemEventArgs e)
        {
            LinkButton TmpDelete;
            string group;
            string siteid;
            string reg;
            string check;
            string delete;
            DropDownList DL_siteid;
            DropDownList DL_reg;
            DropDownList DL_check;
            DropDownList DL_delete;
            if (e.Item.ItemType == ListItemType.Item || e.Item.ItemType == ListItemType.AlternatingItem)
            {
                siteid = ((Label)e.Item.FindControl("Lb_siteid")).Text;
                reg = ((Label)e.Item.FindControl("Lb_reg")).Text;
                check = ((Label)e.Item.FindControl("Lb_check")).Text;
                delete = ((Label)e.Item.FindControl("Lb_delete")).Text;
                DL_siteid = (DropDownList)e.Item.FindControl("DL_Site");
                DL_reg = (DropDownList)e.Item.FindControl("DL_Reg");
                DL_check = (DropDownList)e.Item.FindControl("DL_check");
                DL_delete = (DropDownList)e.Item.FindControl("DL_delete");
                SData_Bound(DL_siteid);
                // Selects the item whose value equals the hidden label, e.g. Lb_siteid "3" selects
                // the site with id 3. If no item matches, FindByValue returns null, IndexOf gives
                // -1 and the selection is cleared.
                DL_siteid.SelectedIndex = DL_siteid.Items.IndexOf(DL_siteid.Items.FindByValue(siteid));
                DL_reg.SelectedIndex = DL_reg.Items.IndexOf(DL_reg.Items.FindByValue(reg));
                DL_check.SelectedIndex = DL_check.Items.IndexOf(DL_check.Items.FindByValue(check));
                DL_delete.SelectedIndex = DL_delete.Items.IndexOf(DL_delete.Items.FindByValue(delete));
                group = ((Label)e.Item.FindControl("Lb_Group")).Text;
                // Rows in the admin and defaultusers groups get a disabled delete link; every
                // other row asks for confirmation before posting back.
                if (group == "admin" || group == "defaultusers")
                {
                    TmpDelete = (LinkButton)e.Item.FindControl("Delete");
                    TmpDelete.Enabled = false;
                }
                else
                {
                    TmpDelete = (LinkButton)e.Item.FindControl("Delete");
                    TmpDelete.Attributes.Add("onclick", "return confirm('确定删除吗?');");
                }

            }
        }

        /// <summary>
        /// 删除会员组
        /// </summary>
        protected void Data_Delete(object src, CommandEventArgs e)
        {
            int ID;
            string type;
            string SQL;
            // The delete link carries the row id in CommandName and the type name in
            // CommandArgument, which is used only for the log text.
            ID = int.Parse(e.CommandName);
            type = (string)e.CommandArgument;
            sqlConn.Open();
            SQL = "select id from pa_member where mtype_id=" + ID;
            OleDbCommand myCommand = new OleDbCommand(SQL, sqlConn);
            OleDbDataReader myReader = myCommand.ExecuteReader();
            // Any member still assigned to this type blocks deletion; the response ends here, so
            // no log entry is written for the refusal.
            if (myReader.Read())
            {
                sqlConn.Close();
                Response.Write("<script type='text/javascript'>alert('此会员组下有会员，无法删除!');location.href=location.href</script>");
                Response.End();
            }
            else
            {
                SQL = "delete from pa_member_type where id=" + ID;
                myCommand = new OleDbCommand(SQL, sqlConn);
                myCommand.ExecuteNonQuery();
                // Members whose changetype pointed at the deleted type are reset to 0, and the
                // type's pa_member_tgset rows are removed next.
                SQL = "update pa_member set changetype=0 where changetype=" + ID;
                myCommand = new OleDbCommand(SQL, sqlConn);
                myCommand.ExecuteNonQuery();
                SQL = "delete from pa_member_tgset where mtype_id=" + ID;
                myCommand = new OleDbCommand(SQL, sqlConn);
                myCommand.ExecuteNonQuery();
            }
            myReader.Close();
            sqlConn.Close();
            //写日志
            Log li = new Log();
            li.Save(int.Parse(Request.Cookies["SiteId"].Value), 1, "delete", 1, memname, "删除会员类别(" + type + ")");
            Response.Write("<script type='text/javascript'>location.href=location.href</script>");
            Response.End();
        }

        /// <summary>
        /// Doubles every single quote for use inside a quoted SQL literal, e.g. it's becomes it''s;
        /// null or empty input returns "".
        /// </summary>
        private string NoHTML(string Htmlstring)
        {
            if (!string.IsNullOrEmpty(Htmlstring))
            {

                Htmlstring = Htmlstring.Replace("'", "''");
                Htmlstring = Htmlstring.Replace("\"", "\""); //替换引号
                return Htmlstring;
            }
            return "";
        }

        #endregion

        #region 判断是否为整数
        /// <summary>
        /// Returns true only for a nonempty string made entirely of ASCII digits: "42" is true,
        /// while "", "-3" and "4 2" are false.
        /// </summary>
        private bool IfInt(string Htmlstring)
        {
            string Pattern;
            if (string.IsNullOrEmpty(Htmlstring))
            {
                return false;
            }
            Pattern = "0123456789";
            Htmlstring = Htmlstring.ToLower();
            for (int i = 0; i < Htmlstring.Length; i++)
            {
                if (Pattern.IndexOf(Htmlstring[i]) == -1)
                {
                    return false;
                }
            }
            return true;
        }
        #endregion
    }
}
