/*
 * This page credits a member's account. Page_Load checks the administrator session, reads the site
 * id from a cookie, fills the member name from the query string on first load and creates the
 * shared OleDb connection. Data_Add then validates the amount for the chosen type, opens that
 * connection, and runs doing (a balance update on pa_member) before addintolist (a row in
 * pa_fnc_list). It then closes the connection, writes an operation log and returns a script alert
 * that redirects to the member's info page. Page_Load must run before Data_Add, because Data_Add
 * uses the connection and site id that Page_Load sets.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Data.OleDb;
using ValsaLia;

namespace ValsaLia
{
    public class member_fnc_rk : System.Web.UI.Page
    {
        protected System.Web.UI.WebControls.TextBox fnc_rk_amount;
        protected System.Web.UI.WebControls.TextBox beizhu;
        protected System.Web.UI.WebControls.TextBox Username;
        protected System.Web.UI.WebControls.Label Lbl_Info;
        protected System.Web.UI.WebControls.DropDownList fnc_rk_way;
        //数据连接字符串
        private System.Data.OleDb.OleDbConnection objCommOpen;
        /// <summary>
        /// Read from the SiteId cookie on every request; a missing or non-numeric cookie makes
        /// Page_Load throw before any handler runs.
        /// </summary>
        private int SiteId;
        private string UserName;
        protected void Page_Load(object sender, EventArgs e)
        {
            Master_Valicate MVModel = new Master_Valicate();
            MVModel.Master_Check();
            // UserName is the signed-in operator name taken after Master_Check, and it is stored
            // as the operator column in the finance row.
            UserName = MVModel._UserName;
            SiteId = int.Parse(Request.Cookies["SiteId"].Value);

            // Only the first load copies the query string into the box; on postback the posted
            // text is kept, so the account credited is whatever the box holds at submit time.
            if (!this.Page.IsPostBack)
            {
                Username.Text = Request.QueryString["username"];
            }
            Conn iConn = new Conn();
            // The connection is only created here; Data_Add opens and closes it around the two SQL
            // statements.
            this.objCommOpen = iConn.OleDbConn();
        }
        //确定入款
        protected void Data_Add(object sender, EventArgs e)
        {
            string fnc_type = Request.Form["fnc_type"];
            string fnc_amount = fnc_rk_amount.Text.Trim();
            string fnc_way = fnc_rk_way.SelectedItem.Value;
            string fnc_beizhu = beizhu.Text;
            //验证输入数值
            if (fnc_type == "1" && IsDecimal(fnc_amount) == false)
            {
                Response.Write("<script type='text/javascript'>alert('出错，请输入有效的返款金额数值!');location.href=location.href</script>");
                // Response.End stops the request, so no SQL runs after a failed check.
                Response.End();
            }
            else
            {
                if (fnc_type == "2" && IsInteger(fnc_amount) == false)
                {
                    Response.Write("<script type='text/javascript'>alert('出错，请输入有效的入账点数!');location.href=location.href</script>");
                    Response.End();
                }
                else
                {
                    //打开Open记录集
                    this.objCommOpen.Open();
                    //增加积分加入到会员账户
                    doing(fnc_type, fnc_amount);
                    addintolist(fnc_type, fnc_amount, fnc_way, fnc_beizhu);
                    //关闭数据连接
                    this.objCommOpen.Close();
                    string TheUserName = Username.Text;
                    Log iLog = new Log();
                    if (fnc_type == "1")
                    {
                        // Only types "1" and "2" write a log entry, each with its own message
                        // text.
                        iLog.Save(int.Parse(Request.Cookies["SiteId"].Value), 1, "add", 1, UserName, "入款(会员：" + TheUserName + "；金额：" + fnc_amount + ")");
                    }
                    else if (fnc_type == "2")
                    {
                        iLog.Save(int.Parse(Request.Cookies["SiteId"].Value), 1, "add", 1, UserName, "充积分(会员：" + TheUserName + "；数量：" + fnc_amount + ")");
                    }
                    Response.Write("<script type='text/javascript'>alert('操作成功!');location.href='member_info.aspx?username=" + Server.UrlEncode(TheUserName) + "'</script>");
                    Response.End();
                }
            }
        }
        //添加点数
        private void doing(string fnc_type, string fnc_amount)
        {
            string username = Username.Text;
            if (fnc_type == "1")//返款-余额
            {
                // Type "1" adds the same amount to both fnc_rk and fnc_ky; for example "12.5"
                // raises each column by 12.5. The member name is bound through the ? parameter.
                string strSql = "update pa_member set fnc_rk=fnc_rk+" + double.Parse(fnc_amount) + ",fnc_ky=fnc_ky+" + double.Parse(fnc_amount) + "  where username=?";
                System.Data.OleDb.OleDbCommand objCmdInsert = new System.Data.OleDb.OleDbCommand(strSql, this.objCommOpen);
                objCmdInsert.Parameters.AddWithValue("@username", username ?? "");
                objCmdInsert.ExecuteNonQuery();
            }
            else//充值-积分
            {
                // Any type other than "1" lands here and adds an integer amount to point_rk and
                // point_ky.
                string strSql = "update pa_member set point_rk=point_rk+" + int.Parse(fnc_amount) + ",point_ky=point_ky+" + int.Parse(fnc_amount) + "  where username=?";
                System.Data.OleDb.OleDbCommand objCmdInsert = new System.Data.OleDb.OleDbCommand(strSql, this.objCommOpen);
                objCmdInsert.Parameters.AddWithValue("@username", username ?? "");
                objCmdInsert.ExecuteNonQuery();
            }
        }
        //加入财务流水
        private void addintolist(string fnc_type, string fnc_amount, string fnc_way, string fnc_beizhu)
        {
            string username = Username.Text;
            if (fnc_type == "2")
            {
                // For points, the dropdown choice is replaced by fixed text in the detail column.
                fnc_way = "系统充值";
            }
            // OleDb binds ? placeholders by position, not by name, so the username parameter must
            // be added before the operator parameter. thedate is DateTime.Now converted to text in
            // the current culture's format.
            string strSql = "insert into pa_fnc_list(site_id,thetype,username,act,amount,detail,beizhu,operator,thedate) values(" + SiteId + "," + int.Parse(fnc_type) + ",?,'c'," + double.Parse(fnc_amount) + ",'" + SqlFilter(fnc_way) + "','" + SqlFilter(fnc_beizhu) + "',?,'" + DateTime.Now + "')";
            System.Data.OleDb.OleDbCommand objCmdInsert = new System.Data.OleDb.OleDbCommand(strSql, this.objCommOpen);
            objCmdInsert.Parameters.AddWithValue("@username", username ?? "");
            objCmdInsert.Parameters.AddWithValue("@operator", UserName ?? "");
            objCmdInsert.ExecuteNonQuery();
        }
        //SQL语句处理，防止SQL注入式攻击
        private string SqlFilter(string str)
        {
            // Null or empty input becomes "", so the SQL gets an empty quoted literal.
            if (string.IsNullOrEmpty(str))
            {
                return "";
            }
            else
            {
                // Doubling single quotes keeps the value inside its quoted literal; for example
                // O'Neil becomes O''Neil.
                str = str.Replace("'", "''");
                str = str.Replace("\"", "\"");
                return str;
            }
        }
        //---此函数用来验证输入的数字是否正确true or false end
        private bool IsDecimal(string str)
        {
            bool result;
            if (!string.IsNullOrEmpty(str))
            {
                string chars = "0123456789.";
                // Counts dots by the length lost when they are removed; "1.2.3" loses 2 and is
                // rejected. Signs and exponents are not in the allowed set, so "-5" is false.
                if (str.Length - str.Replace(".", string.Empty).Length <= 1)
                {
                    for (int i = 0; i < str.Length; i++)
                    {
                        if (chars.IndexOf(str[i]) != -1)
                        {
                            continue;
                        }
                        result = false;
                        return result;
                    }
                    result = true;
                    return result;
                }
                result = false;
                return result;
            }
            result = false;
            return result;
        }
        //---此函数用来验证输入的数字是否正确true or false end
        private bool IsInteger(string str)
        {
            bool result;
            if (!string.IsNullOrEmpty(str))
            {
                string chars = "0123456789";
                // Accepts only the digits 0-9; "12a" fails at 'a', and null or empty input is
                // false.
                for (int i = 0; i < str.Length; i++)
                {
                    if (chars.IndexOf(str[i]) != -1)
                    {
                        continue;
                    }
                    result = false;
                    return result;
                }
                result = true;
                return result;
            }
            else
            {
                result = false;
                return result;
            }
        }
    }
}
