/*
 * Code-behind for a page that lists, edits, adds and deletes rows of pa_sendway for the site whose
 * id is in the SiteId cookie. Page_Load checks the user and opens nothing yet; it only builds the
 * connection, which Bind fills on the first GET. Each change handler writes SQL by string
 * concatenation, logs the action, then writes a script that reloads the page and ends the
 * response. The reload arrives as a fresh GET, so the list is rebound from the database.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Configuration;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
namespace ValsaLia
{
    public class sendway_list : System.Web.UI.Page
    {
        protected Repeater List;
        protected Label LblErr;
        protected TextBox Add_Name;
        protected TextBox Add_Spending;
        protected TextBox Add_Introduct;
        protected TextBox AddXuhao;
        /// <summary>
        /// Shared by every handler; each opens and closes it around its own commands.
        /// </summary>
        OleDbConnection myConn;
        string UserName;
        /// <summary>
        /// Stays null unless DbType is "1". Concatenating null adds nothing, so string literals get
        /// an N prefix only in that case.
        /// </summary>
        string formXP_Valiparam;
        int SiteId;
        protected void Page_Load(object sender, EventArgs e)
        {
            Master_Valicate master = new Master_Valicate();
            master.Master_Check();
            UserName = master._UserName;
            // Throws if the SiteId cookie is missing or not an integer.
            SiteId = int.Parse(((HttpCookie)Request.Cookies["SiteId"]).Value);
            if (System.Configuration.ConfigurationManager.AppSettings["DbType"].ToString() == "1")
            {
                formXP_Valiparam = "N";
            }
            myConn = new Conn().OleDbConn();
            if (!Page.IsPostBack)
            {
                Bind();
            }
            else
            {
                LblErr.Text = "";
            }
        }

        /// <summary>
        /// Fill opens and closes the connection itself when it is closed, so no Open is needed
        /// here. Rows sort by xuhao.
        /// </summary>
        void Bind()
        {
            DataSet ds = new DataSet();
            String strSql = "select  * from pa_sendway  where site_id=" + SiteId + " order by xuhao";
            OleDbDataAdapter myCommand = new OleDbDataAdapter(strSql, myConn);
            myCommand.Fill(ds, "tb");
            List.DataSource = ds.Tables["tb"].DefaultView;
            List.DataBind();
            myConn.Close();
        }
        /// <summary>
        /// The button's CommandArgument carries the row id and its CommandName carries the title
        /// written to the log.
        /// </summary>
        protected void Data_Delete(object sender, CommandEventArgs e)
        {
            int id;
            string title;
            id = int.Parse(e.CommandArgument.ToString());
            title = e.CommandName;
            string orderStr;
            orderStr = "delete from pa_sendway where id=" + id;
            OleDbCommand cmdDel = new OleDbCommand(orderStr, myConn);
            myConn.Open();
            cmdDel.ExecuteNonQuery(); myConn.Close();
            new Log().Save(int.Parse(Request.Cookies["SiteId"].Value), 1, "delete", 1, UserName, "删除配送方式(" + title + ")");
            Response.Write("<script type='text/javascript'>location.href=location.href;</script>");
            Response.End();
        }

        protected void Data_Update(object sender, EventArgs e)
        {
            int i, xuhao;
            string sql;
            myConn.Open();
            // Each repeater row is handled on its own. A row is skipped if spending is not all
            // digits or the trimmed name is empty. For example, "-5" or "12.5" fails IsIntNum and
            // the row is left unchanged.
            for (i = 0; i < List.Items.Count; i++)
            {
                if (IsIntNum(((TextBox)List.Items[i].FindControl("Tb_spending")).Text) == false)
                {
                    continue;
                }
                string tb_name = InputFilter(((TextBox)List.Items[i].FindControl("Tb_sendway")).Text.Trim());
                int tb_spending = int.Parse((((TextBox)List.Items[i].FindControl("Tb_spending")).Text.Trim()));
                string introduct = InputFilter(((TextBox)List.Items[i].FindControl("Tb_introduct")).Text.Trim());
                if (tb_name == "")
                {
                    continue;
                }
                if (IsIntNum(((TextBox)List.Items[i].FindControl("Tb_xuhao")).Text))
                {
                    xuhao = int.Parse(((TextBox)List.Items[i].FindControl("Tb_xuhao")).Text);
                }
                else
                {
                    // A blank or non-numeric xuhao becomes 0.
                    xuhao = 0;
                }
                int Id = int.Parse(((Label)List.Items[i].FindControl("Lb_Id")).Text);
                sql = "update pa_sendway set sendway=" + formXP_Valiparam + "'" + tb_name + "',spending=" + tb_spending + ",introduct=" + formXP_Valiparam + "'" + introduct + "',xuhao=" + xuhao + " where id=" + Id;
                OleDbCommand cmdUpdate = new OleDbCommand(sql, myConn);
                cmdUpdate.ExecuteNonQuery();
            }
            myConn.Close();
            // The log entry and success alert are written even when every row was skipped.
            new Log().Save(int.Parse(Request.Cookies["SiteId"].Value), 1, "edit", 1, UserName, "更新配送方式列表");
            Response.Write("<script type='text/javascript'>alert('修改成功!');location.href=location.href</script>");
            Response.End();
        }
        protected void Data_Add(object sender, EventArgs e)
        {
            // An empty name or a non-digit spending sets LblErr and returns without touching the
            // database. LblErr is cleared again on the next postback by Page_Load.
            if (Add_Name.Text != "")
            {
                if (IsIntNum(Add_Spending.Text) == false)
                {
                    LblErr.Text = "配送费用只能填写数字!";
                    return;
                }

                string n = InputFilter(Add_Name.Text);
                int m = int.Parse(Add_Spending.Text);
                string l = InputFilter((Add_Introduct.Text));
                int k;
                if (IsIntNum(AddXuhao.Text))
                {
                    k = int.Parse(AddXuhao.Text);
                }
                else
                {
                    k = 0;
                }
                myConn.Open();
                // A name of O'Neil arrives here as O''Neil after InputFilter, so the quoted
                // literal stays one value.
                string j = "insert into pa_sendway(site_id,sendway,spending,introduct,xuhao) values(" + SiteId + "," + formXP_Valiparam + "'" + n + "'," + m + "," + formXP_Valiparam + "'" + l + "'," + k + ")";
                OleDbCommand myCommand = new OleDbCommand(j, myConn);
                myCommand.ExecuteNonQuery(); myConn.Close();
                new Log().Save(int.Parse(((HttpCookie)Request.Cookies["SiteId"]).Value), 1, "add", 1, UserName, "增加配送方式(" + n + ")");
                Response.Write("<script type='text/javascript'>alert('增加成功!');location.href=location.href;</script>");
                Response.End();
            }
            else
            {
                LblErr.Text = "请填写好配送方式名称!";
            }
        }

        protected void Data_Bound(Object sender, RepeaterItemEventArgs e)
        {
            // Limits the lookup to data rows, so header and footer items are not searched for a
            // Delete control.
            if (e.Item.ItemType == ListItemType.Item || e.Item.ItemType == ListItemType.AlternatingItem)
            {
                LinkButton delete = (LinkButton)e.Item.FindControl("Delete");
                delete.Attributes.Add("onclick", "return confirm('确定删除吗?');");
            }
        }

        /// <summary>
        /// Returns "" for null or empty input, and otherwise doubles each single quote.
        /// </summary>
        string InputFilter(string str)
        {
            if (string.IsNullOrEmpty(str))
            {
                return "";
            }
            str = str.Replace("'", "''");
            str = str.Replace("\"", "\"");
            return str;
        }

        /// <summary>
        /// Accepts only strings made entirely of the digits 0 to 9. A sign, space or decimal point
        /// fails, and so do null and "". A digit string beyond int range passes this check, but the
        /// int.Parse that follows then throws.
        /// </summary>
        bool IsIntNum(string str)
        {
            string intstr = "0123456789";
            bool IsInt = true;
            if (string.IsNullOrEmpty(str))
            {
                IsInt = false;
                return IsInt;
            }
            string thestr = str.ToLower();
            for (int i = 0; i < thestr.Length; i++)
            {
                if (intstr.IndexOf(thestr[i]) == -1)
                {
                    IsInt = false;
                    return IsInt;
                }
            }
            return IsInt;

        }
    }
}
