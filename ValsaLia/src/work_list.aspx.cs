/*
 * Renders a back-office list of workflows (rows of pa_work) and lets a logged-in administrator
 * add, rename, reorder and delete them. Each request first runs the administrator check, reads the
 * site id from the SiteId cookie and builds an OleDb connection that the handlers open and close
 * themselves. The first load binds the list through GetData, and postbacks go to Data_Add,
 * Data_Update or Data_Delete. Each of these writes to the database, saves a log entry under the
 * administrator name, then ends the response with a script that reloads the page so the list is
 * bound again.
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

namespace ValsaLia
{
    public class work_list : System.Web.UI.Page
    {
        protected Repeater List;
        protected Label LblErr;
        protected TextBox Add_Name;
        protected TextBox Add_Description;
        protected TextBox AddXuhao;

        /// <summary>
        /// Built anew in Page_Load on every request and shared by GetData and the three handlers,
        /// which each open and close it around their own commands.
        /// </summary>
        OleDbConnection conn;
        string Mname;
        int SiteId;
        protected void Page_Load(object sender, EventArgs e)
        {
            //验证管理员是否登陆
            Master_Valicate M_val = new Master_Valicate();
            // Runs before anything else, so the cookie read and any database work come only after
            // the administrator check.
            M_val.Master_Check();
            // Throws if the SiteId cookie is missing or not an integer, which stops the page
            // before any binding.
            SiteId = int.Parse(Request.Cookies["SiteId"].Value);        //站点ID
            Mname = M_val._UserName;
            Conn myconn = new Conn();
            conn = myconn.OleDbConn();
            // Binding only on the first load keeps the repeater's posted text boxes intact for
            // Data_Update to read.
            bool IsPost = this.Page.IsPostBack;
            if (!IsPost)
            {
                GetData();
            }
            else
            {
                LblErr.Text = "";
            }
        }
        /// <summary>
        /// 获取数据
        /// </summary>
        void GetData()
        {
            DataSet ds = new DataSet();
            // Rows come out sorted by xuhao, so the repeater shows them in the saved sequence
            // order.
            string sql = "select * from pa_work order by xuhao";
            OleDbDataAdapter ad = new OleDbDataAdapter(sql, conn);
            // The adapter opens the closed connection for the fill and closes it again afterwards.
            ad.Fill(ds, "tb");
            conn.Close();
            List.DataSource = ds.Tables["tb"].DefaultView;
            List.DataBind();
            // Suggests the next sequence number for a new row, for example 4 rows gives 5.
            AddXuhao.Text = (ds.Tables["tb"].Rows.Count + 1).ToString();
        }
        /// <summary>
        /// 删除
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void Data_Delete(Object sender, CommandEventArgs e)
        {
            // The delete button's CommandArgument carries the row id, and CommandName carries a
            // label used only in the log text.
            int i = int.Parse(e.CommandArgument.ToString());
            string Command_Name = e.CommandName;
            conn.Open();
            string cm_sql = "delete from pa_work where id=" + i;
            OleDbCommand dcmd = new OleDbCommand(cm_sql, conn);
            dcmd.ExecuteNonQuery();

            // The workflow row goes first, then its nodes and issue data; the two updates after
            // these set references in other tables to 0 instead of deleting those rows.
            cm_sql = "delete from pa_work_node where work_id=" + i;			    //工作流节点
            dcmd = new OleDbCommand(cm_sql, conn);
            dcmd.ExecuteNonQuery();

            cm_sql = "delete from pa_issuedata where work_id=" + i;
            dcmd = new OleDbCommand(cm_sql, conn);
            dcmd.ExecuteNonQuery();

            cm_sql = "update pa_member_tgset set tg_workid=0 where tg_workid=" + i;
            dcmd = new OleDbCommand(cm_sql, conn);
            dcmd.ExecuteNonQuery();

            cm_sql = "update pa_sort set work_id=0 where work_id=" + i;			    //栏目关联关系
            dcmd = new OleDbCommand(cm_sql, conn);
            dcmd.ExecuteNonQuery();

            conn.Close();
            //记录日志===========================
            Log ml = new Log();
            ml.Save(int.Parse(Request.Cookies["SiteId"].Value), 1, "delete", 1, this.Mname, "删除工作流(" + Command_Name + ")");
            //end
            Response.Write("<script type='text/javascript'>location.href=location.href;</script>");
            // Ends page processing here, so the reload script is the whole reply.
            Response.End();
        }
        /// <summary>
        /// 提交更新
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void Data_Update(Object sender, EventArgs e)
        {
            conn.Open();
            // Walks every repeater row and writes name, description and sequence back, one UPDATE
            // per row.
            for (int i = 0; i < List.Items.Count; i++)
            {
                // This local Mname hides the field of the same name, so the log call below uses
                // this.Mname to get the administrator.
                string Mname = ((TextBox)List.Items[i].FindControl("Tb_name")).Text.Trim();
                string Mdescription = ((TextBox)List.Items[i].FindControl("Tb_description")).Text.Trim();
                // A row whose name box is blank is skipped and keeps its stored values.
                if (Mname == "")
                    continue;
                //获取序号
                int xh;
                // A sequence that is not all digits, such as "-1" or "", is saved as 0.
                if (IsNumeric(((TextBox)List.Items[i].FindControl("Tb_xuhao")).Text) == false)
                    xh = 0;
                else
                    xh = int.Parse(((TextBox)List.Items[i].FindControl("Tb_xuhao")).Text);
                //end
                int Mid = int.Parse(((Label)List.Items[i].FindControl("Lb_Id")).Text);
                string sql = "update pa_work set [name]=?,description=?,xuhao=" + xh + " where id=" + Mid;
                OleDbCommand dcmd = new OleDbCommand(sql, conn);
                // OleDb binds ? markers by the order of adding, not by name, so name must be added
                // before description.
                dcmd.Parameters.AddWithValue("@name", Mname);
                dcmd.Parameters.AddWithValue("@description", Mdescription);
                dcmd.ExecuteNonQuery();
            }
            conn.Close();
            //记录日志===========================
            Log ml = new Log();
            ml.Save(int.Parse(Request.Cookies["SiteId"].Value), 1, "edit", 1, this.Mname, "更新工作流列表");
            //end
            Response.Write("<script type='text/javascript'>alert('提交成功!');location.href=location.href</script>");
            Response.End();
        }
        /// <summary>
        /// 增加记录
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void Data_Add(Object sender, EventArgs e)
        {
            // A blank name only sets the error label, with no insert and no reload.
            if (Add_Name.Text != "")
            {
                string Mname = Add_Name.Text;
                string Mdescription = Add_Description.Text;
                // Holds the sequence number for the new row; it stays 0 unless AddXuhao is all
                // digits.
                int goto_url = 0;
                //获取序号
                if (IsNumeric(AddXuhao.Text) == true)
                    goto_url = int.Parse(AddXuhao.Text);
                //end
                //打开连接
                conn.Open();
                // The two ? markers take name and description in that order; site id and sequence
                // are put into the SQL text.
                string sql = "insert into pa_work(site_id,[name],[description],xuhao) values(" + SiteId + ",?,?," + goto_url + ")";
                OleDbCommand dcmd = new OleDbCommand(sql, conn);
                dcmd.Parameters.AddWithValue("@name", Mname);
                dcmd.Parameters.AddWithValue("@description", Mdescription);
                dcmd.ExecuteNonQuery();
                conn.Close();
                //记录日志===========================
                Log ml = new Log();
                ml.Save(int.Parse(Request.Cookies["SiteId"].Value), 1, "add", 1, this.Mname, "增加工作流(" + Mname + ")");
                //end
                Response.Write("<script type='text/javascript'>alert('增加成功!');location.href=location.href;</script>");
                Response.End();
            }
            else
            {
                LblErr.Text = "请填写工作流名称!";
            }
        }
        /// <summary>
        /// 数据行绑定事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void Data_Bound(Object sender, RepeaterItemEventArgs e)
        {
            // Header, footer and separator items have no Delete button, so only data rows are
            // handled.
            if (e.Item.ItemType == ListItemType.Item || e.Item.ItemType == ListItemType.AlternatingItem)
            {
                // The onclick returns the result of confirm_delete, and a false result stops the
                // postback, so Data_Delete never runs.
                LinkButton deleteBtn = (LinkButton)e.Item.FindControl("Delete");
                //客户端的脚本
                deleteBtn.Attributes.Add("onclick", "return confirm_delete()");
            }
        }
        /// <summary>
        /// 判断输入是否数字
        /// </summary>
        /// <param name="message"></param>
        /// <returns></returns>
        private bool IsNumeric(string message)
        {
            // Null and empty give false, so callers fall back to 0.
            if (message == null || message == string.Empty)
                return false;
            else
            {
                string Nstr = "0123456789";
                string cstr = message.ToLower();
                for (int i = 0; i < cstr.Length; i++)
                {
                    // Any character outside 0–9 fails the check, so "12a", "-3" and "1.5" are
                    // false, while "007" is true and parses to 7.
                    if (Nstr.IndexOf(cstr[i]) == -1)
                        return false;
                }
                return true;
            }
        }
    }
}
