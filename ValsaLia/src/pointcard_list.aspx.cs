/*
 * Runs a back-office page that lists, edits, adds and deletes point-card recharge types (name,
 * spending, points, description, sort order) in the pa_pointcard table for the site id read from
 * the SiteId cookie. Page_Load checks the user, reads the site id and builds the OleDb connection;
 * on the first request it fills the Repeater through Bind. Postbacks then reach Data_Update,
 * Data_Add or Data_Delete, each of which writes to the table, logs the action, and ends the
 * response with a script that reloads the page so the list is rebound from the database.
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
    public class pointcard_list : System.Web.UI.Page
    {
        protected Repeater List;
        protected Label LblErr;
        protected TextBox Add_Name;
        protected TextBox Add_Spending;
        protected TextBox Add_Point;
        protected TextBox Add_Introduct;
        protected TextBox AddXuhao;
        /// <summary>
        /// Built fresh on each request in Page_Load and left closed; each handler opens and closes
        /// it around its own commands.
        /// </summary>
        private OleDbConnection myConn;
        private string UserName;
        private string Content_uid;
        /// <summary>
        /// Parsed from the SiteId cookie; a missing cookie or non-integer value throws in Page_Load
        /// before any handler runs.
        /// </summary>
        private int nowSiteId;

        protected void Page_Load(object src, EventArgs e)
        {
            Master_Valicate Master_Check = new Master_Valicate();
            // Runs before the cookie and database are touched, and supplies the UserName written
            // into every log entry.
            Master_Check.Master_Check();
            UserName = Master_Check._UserName;
            nowSiteId = int.Parse(Request.Cookies["SiteId"].Value);
            // Content_uid is set to "N" only when the DbType setting is "1"; otherwise it stays
            // null.
            if (System.Configuration.ConfigurationManager.AppSettings["DbType"].ToString() == "1")
            {
                Content_uid = "N";
            }
            Conn conn = new Conn();
            myConn = conn.OleDbConn();
            // Binding only on the first request keeps the posted TextBox values in the Repeater
            // rows, which Data_Update reads; rebinding on postback would replace the user's edits
            // with database values.
            if (!IsPostBack)
            {
                Bind();
            }
            else
            {
                LblErr.Text = "";
            }
        }
        private void Bind()
        {
            DataSet ds;
            string sql;
            ds = new DataSet();
            sql = "select * from pa_pointcard where site_id=" + nowSiteId + " order by xuhao";
            // Fill opens the closed connection itself and closes it again, so no explicit Open is
            // needed before it.
            OleDbDataAdapter myCommand = new OleDbDataAdapter(sql, myConn);
            myCommand.Fill(ds, "tb");
            myConn.Close();
            List.DataSource = ds.Tables["tb"].DefaultView;//注意:如果直接取表，最好转成DataView
            List.DataBind();
        }
        //删除项
        protected void Data_Delete(object sender, CommandEventArgs e)
        {
            // The delete button carries the row id in CommandArgument and the type name in
            // CommandName, which is used only in the log text.
            int id = int.Parse(e.CommandArgument.ToString());
            string type = e.CommandName;
            myConn.Open();
            OleDbCommand com = new OleDbCommand("delete from pa_pointcard where id=" + id, myConn);
            com.ExecuteNonQuery();
            myConn.Close();
            Log Mylog = new Log();
            Mylog.Save(int.Parse(Request.Cookies["SiteId"].Value), 1, "delete", 1, UserName, "删除积分充值类型(" + type + ")");
            //重新指定
            Response.Write("<script type='text/javascript'>location.href=location.href;</script>");
            // Ends the response here so nothing further is rendered after the script.
            Response.End();
        }
        //修改项
        protected void Data_Update(object sender, EventArgs e)
        {
            string name = null;
            int point = 0;
            int spending = 0;
            int xuhao = 0;
            String introduct_uid = "";
            bool isNumeric;
            String sql;
            sql = "";
            myConn.Open();
            // Each Repeater row is saved on its own; a row is skipped with no message when its
            // spending or point is not all digits or its trimmed name is empty, e.g. spending
            // "12a" leaves that row unchanged while the others are still updated.
            for (int i = 0; i < List.Items.Count; i++)
            {
                //购买费用
                isNumeric = isnumeric(((TextBox)List.Items[i].FindControl("Tb_spending")).Text);
                if (!isNumeric)
                {
                    continue;
                }
                //充值点数
                isNumeric = isnumeric(((TextBox)List.Items[i].FindControl("Tb_point")).Text);
                if (!isNumeric)
                {
                    continue;
                }
                //类型名称
                name = ((TextBox)List.Items[i].FindControl("Tb_name")).Text.Trim();
                //购买费用
                spending = int.Parse(((TextBox)List.Items[i].FindControl("Tb_spending")).Text.Trim());//获取textbox值
                //充值点数
                point = int.Parse(((TextBox)List.Items[i].FindControl("Tb_point")).Text.Trim());
                introduct_uid = ((TextBox)List.Items[i].FindControl("Tb_introduct")).Text.Trim();
                if (name == "")
                {
                    continue;
                }
                //排序
                isNumeric = isnumeric(((TextBox)List.Items[i].FindControl("Tb_xuhao")).Text);
                if (isNumeric)
                {
                    // A blank or non-digit sort box stores 0, so such rows sort first under Bind's
                    // order by xuhao.
                    xuhao = int.Parse(((TextBox)List.Items[i].FindControl("Tb_xuhao")).Text);//获取textbox值
                }
                else
                {
                    xuhao = 0;
                }
                //ID
                int id = int.Parse(((Label)List.Items[i].FindControl("Lb_Id")).Text);
                // OleDb binds ? placeholders by position, not by the @ names, so the AddWithValue
                // calls must stay in the same order as the columns and the where clause.
                sql = "update pa_pointcard set name=?,spending=?,point=?,introduct=?,xuhao=? where id=?";
                OleDbCommand objSqlCd = new OleDbCommand(sql, myConn);
                objSqlCd.Parameters.AddWithValue("@name", name);
                objSqlCd.Parameters.AddWithValue("@spending", spending);
                objSqlCd.Parameters.AddWithValue("@point", point);
                objSqlCd.Parameters.AddWithValue("@introduct", introduct_uid);
                objSqlCd.Parameters.AddWithValue("@xuhao", xuhao);
                objSqlCd.Parameters.AddWithValue("@id", id);
                objSqlCd.ExecuteNonQuery();
            }
            myConn.Close();
            Log Mylog = new Log();
            // The log entry and success alert are written even when every row was skipped.
            Mylog.Save(int.Parse(Request.Cookies["SiteId"].Value), 1, "edit", 1, UserName, "更新积分充值列表");
            Response.Write("<script type='text/javascript'>alert('修改成功!');location.href=location.href</script>");
            Response.End();
        }
        //新建
        protected void Data_Add(object sender, EventArgs e)
        {
            String introduct_uid = "";
            string name;
            int spending = 0;
            int point = 0;
            int xuhao;
            bool isNumeric;
            //类型名称
            if (Add_Name.Text == "")
            {
                LblErr.Text = "请填写好类型名称!";
                return;
            }
            //购买费用只能是数字
            isNumeric = isnumeric(Add_Spending.Text);
            if (!isNumeric)
            {
                LblErr.Text = "购买费用只能填写数字!";
                return;
            }
            //充值点数只能是数字
            isNumeric = isnumeric(Add_Point.Text);
            if (!isNumeric)
            {
                LblErr.Text = "充值点数只能填写整数!";
                return;
            }
            name = Add_Name.Text;
            //购买费用
            spending = int.Parse(Add_Spending.Text);
            //充值点数
            point = int.Parse(Add_Point.Text);
            //说明
            introduct_uid = Add_Introduct.Text ?? "";
            //排序
            xuhao = 0;
            isNumeric = isnumeric(AddXuhao.Text);
            // As in Data_Update, a missing or non-digit sort value leaves xuhao at 0.
            if (isNumeric != false)
            {
                xuhao = int.Parse(AddXuhao.Text);
            }
            myConn.Open();
            String sql = "insert into pa_pointcard(site_id,name,[spending],[point],introduct,xuhao) values(?,?,?,?,?,?)";
            OleDbCommand objSqlCd = new OleDbCommand(sql, myConn);
            // The new row takes the site id parsed in Page_Load, so it appears in this site's list
            // after the reload.
            objSqlCd.Parameters.AddWithValue("@site_id", nowSiteId);
            objSqlCd.Parameters.AddWithValue("@name", name);
            objSqlCd.Parameters.AddWithValue("@spending", spending);
            objSqlCd.Parameters.AddWithValue("@point", point);
            objSqlCd.Parameters.AddWithValue("@introduct", introduct_uid);
            objSqlCd.Parameters.AddWithValue("@xuhao", xuhao);
            objSqlCd.ExecuteNonQuery();
            myConn.Close();
            Log Mylog = new Log();
            Mylog.Save(int.Parse(Request.Cookies["SiteId"].Value), 1, "add", 1, UserName, "增加积分充值(" + name + ")");
            Response.Write("<script type='text/javascript'>alert('增加成功!');location.href=location.href;</script>");
            Response.End();
        }
        protected void Data_Bound(object sender, RepeaterItemEventArgs e)
        {
            // Header, footer and separator items have no Delete button, so only data rows get the
            // confirm handler.
            if (e.Item.ItemType == ListItemType.Item || e.Item.ItemType == ListItemType.AlternatingItem)
            {
                LinkButton deleteButton = (LinkButton)e.Item.FindControl("Delete");
                deleteButton.Attributes.Add("onclick", "return confirm('确定删除吗?');");
            }
        }
        /// <summary>
        /// Returns "" for null or empty input; otherwise each single quote is doubled, e.g. O'Neil
        /// becomes O''Neil.
        /// </summary>
        private string replace_str(string str_name)
        {
            string return_name;
            if (!string.IsNullOrEmpty(str_name))
            {
                {
                    str_name = str_name.Replace("'", "''");
                    str_name = str_name.Replace("\"", "\"");
                    return_name = str_name;
                    return return_name;
                }
            }
            else
            {
                return_name = "";
                return return_name;
            }
        }
        /// <summary>
        /// 判断是否是数字
        /// </summary>
        /// <param name="str"></param>
        /// <returns>
        ///如果这个str只包括数字就返回true，否则返回false    
        /// </returns>
        private bool isnumeric(string str)
        {
            bool flag;
            if (!string.IsNullOrEmpty(str))
            {
                {
                    string chars = "0123456789";
                    string strTemp = str.ToLower();
                    for (int i = 0; i < strTemp.Length; i++)
                    {
                        if (chars.IndexOf(strTemp[i]) == -1)
                        {
                            flag = false;
                            return flag;
                        }
                    }
                    flag = true;
                    return flag;
                }
            }
            flag = false;
            return flag;
        }
    }
}
