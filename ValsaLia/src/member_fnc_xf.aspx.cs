/*
 * Lets an administrator deduct cash balance or points from the member named in the query string,
 * then record the deduction and write an admin log entry. Page_Load checks the administrator,
 * reads the site id cookie and builds the connection. Data_Add validates the form, opens the
 * connection and starts a transaction kept in the Tran field. getMempoint, updatepoint and adddata
 * each attach Tran to their commands. The order is updatepoint, which reads the balance through
 * getMempoint, then adddata, then commit, so the balance check and both writes share one
 * transaction.
 */
using System;
using System.Data.OleDb;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
namespace ValsaLia
{
    public class member_fnc_xf : System.Web.UI.Page
    {
        protected TextBox Username;
        protected TextBox fnc_xf_amount;
        protected TextBox fnc_xf_cost;
        protected TextBox fnc_xf_product;
        protected TextBox beizhu;
        protected Label Lbl_Info;
        protected DropDownList fnc_rk_way;
        /// <summary>
        /// Created in Page_Load but opened only in Data_Add, so the helper methods can run only
        /// between ConnObj.Open and ConnObj.Close.
        /// </summary>
        private OleDbConnection ConnObj;
        /// <summary>
        /// Set in Data_Add and read by every helper command; it stays null until Data_Add begins
        /// the transaction.
        /// </summary>
        private OleDbTransaction Tran;
        /// <summary>
        /// Parsed from the SiteId cookie on every request, so a missing or non-numeric cookie
        /// throws before any handler runs.
        /// </summary>
        private int SiteId;
        private string adminName;

        /// <summary>
        /// Load runs before postback events, so Username.Text is reset to the query string value on
        /// every request and matches the name getMempoint reads.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            Master_Valicate my_check = new Master_Valicate();
            my_check.Master_Check();
            adminName = my_check._UserName;
            SiteId = int.Parse(Request.Cookies["SiteId"].Value);
            Conn my_conn = new Conn(); ConnObj = my_conn.OleDbConn();
            Username.Text = Request.QueryString["username"];
        }

        //检测会员积分及可用金额
        private double getMempoint(string checktype)
        {
            // Type "1" returns fnc_ky and any other type returns point_ky. An unknown member gives
            // 0, so any positive amount fails the caller's check, while an amount of 0 still
            // passes.
            string username = Request.QueryString["username"];
            string myselect = "select fnc_ky, point_ky from pa_member where username=?";
            double ky_amount = 0;
            OleDbCommand myobject = new OleDbCommand(myselect, ConnObj);
            myobject.Transaction = Tran;
            myobject.Parameters.AddWithValue("@username", username ?? "");
            OleDbDataReader dr = myobject.ExecuteReader();
            if (dr.Read())
            {
                if (checktype == "1")
                {
                    ky_amount = double.Parse(dr["fnc_ky"].ToString());
                }
                else
                {
                    ky_amount = double.Parse(dr["point_ky"].ToString());
                }
            }
            dr.Close();
            return ky_amount;
        }


        //添加新记录
        protected void Data_Add(Object sender, EventArgs e)
        {
            string fnc_type = Request.Form["fnc_type"]; //操作状态
            string username;
            string amount = fnc_xf_amount.Text.Trim();   //消费金额
            string cost = fnc_xf_cost.Text.Trim();     //实付金额
            string product = fnc_xf_product.Text.Trim();  //商品名称
            string beizhu = this.beizhu.Text;  //备注

            // Response.End ends the request here, so no transaction is opened for invalid numbers.
            if (!IsNumber(amount) || !IsNumber(cost))
            {
                Response.Write("<script type='text/javascript'>alert('出错，请输入有效的数值!');location.href=location.href</script>");
                Response.End();
            }
            // A deduction needs either a product name or a remark.
            if (product == "" && beizhu == "")
            {
                Response.Write("<script type='text/javascript'>alert('出错，请输入扣除事由或说明!');location.href=location.href</script>");
                Response.End();
            }
            
            
            ConnObj.Open();
            // The balance update and the record insert run in one transaction, so a failed
            // insert also undoes the balance change.
            Tran = ConnObj.BeginTransaction();
            try
            {
                updatepoint(fnc_type, amount);
                adddata(fnc_type, amount, cost, product, beizhu);
                Tran.Commit();
            }
            catch
            {
                Tran.Rollback();
                // Response.End inside updatepoint raises a thread abort, which also reaches this
                // catch, so a refused deduction rolls back before anything is written.
                throw;
            }
            ConnObj.Close();
            username = Username.Text;
                // Type "1" is logged as a cash deduction and "2" as a points deduction; other
                // values are written to the database but not logged.
                if (fnc_type == "1")
                {
                    Log my_Log = new Log();
                    my_Log.Save(int.Parse(Request.Cookies["SiteId"].Value), 1, "add", 1, adminName, "扣款(会员：" + username + "；金额：" + amount + ")");
                }
                else if (fnc_type == "2")
                {
                    Log my_Log = new Log();
                    my_Log.Save(int.Parse(Request.Cookies["SiteId"].Value), 1, "add", 1, adminName, "扣积分(会员：" + username + "；数量：" + amount + ")");
                }
            // The member name is URL-encoded so names with reserved characters survive the
            // redirect to member_info.aspx.
            Response.Write("<script type='text/javascript'>alert('操作成功!');location.href='member_info.aspx?username=" + Server.UrlEncode(username) + "'</script>");
            Response.End();
        }

        //扣除会员金额或积分
        private void updatepoint(string fnc_type, string amount)
        {
            // The fnc_type passed through also selects which balance getMempoint returns.
            double ky_amount = getMempoint(fnc_type);      //当前会员可用金额或积分数量
            string username = Username.Text;
            string upstr;
            if (fnc_type == "1")
            {
                if (double.Parse(amount) > ky_amount)
                {
                    Response.Write("<script type='text/javascript'>alert('扣款失败，账户可用金额不足!');location.href=location.href</script>");
                    Response.End();
                }
                // The balance check reads before this update runs with no lock, so
                // two deductions at once can both pass the check against the same balance.
                upstr = "update pa_member set fnc_xf=fnc_xf+" + double.Parse(amount) + ",fnc_ky=fnc_ky-" + double.Parse(amount) + "  where username=?";
            }
            else
            {
                if (double.Parse(amount) > ky_amount)
                {
                    Response.Write("<script type='text/javascript'>alert('扣除积分失败，账户可用积分不足!');location.href=location.href</script>");
                    Response.End();
                }
                // Points are parsed with int.Parse, so a value such as 2.5 passes IsNumber but
                // throws here, and Data_Add rolls back and rethrows.
                upstr = "update pa_member set point_xf=point_xf+" + int.Parse(amount) + ",point_ky=point_ky-" + int.Parse(amount) + "  where username=?";
            }
            OleDbCommand myobject = new OleDbCommand(upstr, ConnObj);
            myobject.Transaction = Tran;
            myobject.Parameters.AddWithValue("@username", username ?? "");
            myobject.ExecuteNonQuery();
        }

        //添加消费记录
        private void adddata(string fnc_type, string amount, string cost, string product, string beizhu)
        {
            string _username = Username.Text;
            // OleDb binds "?" markers by position, so the four parameters below must stay in the
            // order username, detail, beizhu, operator. The 'k' act marks a deduction, and the
            // date is a literal formatted by the server culture.
            string sql = "insert into pa_fnc_list(site_id,thetype,username,act,[amount],[cost],detail,beizhu,operator,thedate) values(" + SiteId + "," +int.Parse(fnc_type) + ",?,'k'," + double.Parse(amount) + "," + double.Parse(cost) + ",?,?,?,'" + DateTime.Now + "')";
            OleDbCommand myobject = new OleDbCommand(sql, ConnObj);
            myobject.Transaction = Tran;
            myobject.Parameters.AddWithValue("@username", _username ?? "");
            myobject.Parameters.AddWithValue("@detail", product ?? "");
            myobject.Parameters.AddWithValue("@beizhu", beizhu ?? "");
            myobject.Parameters.AddWithValue("@operator", adminName ?? "");
            myobject.ExecuteNonQuery();
        }

        //去除不安全字符
        private string SafeString(string myvalue)
        {
            // Doubles single quotes for use inside SQL literals, so "O'Neil" becomes "O''Neil";
            // null or empty input returns "".
            string returnvalue;
            if (!string.IsNullOrEmpty(myvalue))
            {
                myvalue = myvalue.Replace("'", "''");
                myvalue = myvalue.Replace("\"", "\"");
                returnvalue = myvalue;
            }
            else
            {
                returnvalue = "";
            }
            return returnvalue;
        }

        //验证是否为数据
        private bool IsNumber(string setValue)
        {
            // Accepts only digits and at most one dot, so "12.5" is true, while "1.2.3", "-5" and
            // "" are false.
            bool flagIsNum = false;
            if (!string.IsNullOrEmpty(setValue))
            {
                string numstr = "0123456789.";
                for (int i = 0; i < setValue.Length; i++)
                {
                    if (numstr.IndexOf(setValue[i]) == -1)
                    {
                        return false;
                    }
                }
                //判断setValue出现字符"."的个数，有且只有1个，或0个，true 否则 false
                if (setValue.Length - setValue.Replace(".", string.Empty).Length <= 1)
                    return true;
                return false;
            }

            return flagIsNum;
        }

        //验证是否为纯数字
        private bool IsDigits(string checkEmail)
        {
            // True only for a non-empty string made up entirely of 0 to 9; a dot, sign or space
            // returns false.
            bool flag;
            if (!string.IsNullOrEmpty(checkEmail))
            {
                string cNum = "0123456789";
                for (int i = 0; i < checkEmail.Length; i++)
                {
                    if (cNum.IndexOf(checkEmail[i]) == -1)
                    {
                        return false;
                    }
                }
                flag = true;
            }
            else
            {
                flag = false;
            }
            return flag;
        }
    }
}
