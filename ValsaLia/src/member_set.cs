/*
 * Shows and saves the single member-system settings row in pa_member_set for an admin page.
 * Page_Load runs Master_Check, reads the site id cookie and opens the OleDb connection on every
 * request. On the first request only, it fills the form from the row with the lowest id, or
 * inserts a default row when the table is empty. Data_Update writes the form back to the table,
 * logs the edit and returns a script to the parent frame. IsNum decides whether the two numeric
 * text boxes are used or replaced by 0.
 */
using System;
using System.Linq;
using System.Web.UI.WebControls;

namespace ValsaLia
{
    /// <summary>
    /// 会员系统设置
    /// </summary>
    public class member_set : System.Web.UI.Page
    {
        protected DropDownList Dl_Reg;
        protected DropDownList Dl_SpaceOpen;
        protected TextBox Tb_forbid_username;
        protected TextBox Tb_regtime_limit;
        protected TextBox Tb_msg_expire;
        protected TextBox Tb_security_code;
        protected TextBox Agreement;
        protected TextBox regmail_title;
        protected TextBox regmail_content;
        protected TextBox actmail_title;
        protected TextBox actmail_content;
        protected TextBox passmail_title;
        protected TextBox passmail_content;

        //声明域名
        protected string FieldId;
        private string _UserName, _LC, _Domain, _Manager;
        private int _SiteId;
        private System.Data.OleDb.OleDbConnection DbObj;

        /// <summary>
        /// 数据库操作界面
        /// </summary>
        /// <param name="src"></param>
        /// <param name="e"></param>
        protected void Page_Load(object src, EventArgs e)
        {
            // Master_Check runs before the user fields are copied, so they are read only after it
            // returns.
            Master_Valicate Master = new Master_Valicate();
            Master.Master_Check();
            _UserName = Master._UserName;
            _LC = Master._LC;
            _Domain = Master._Domain;
            // The SiteId cookie must hold an integer; any other value makes int.Parse throw before
            // the page loads.
            _SiteId = int.Parse(Request.Cookies["SiteId"].Value);
            if (System.Configuration.ConfigurationManager.AppSettings["DbType"].ToString() == "1")
            {
                _Manager = "N";
            }
            Conn c = new Conn();
            DbObj = c.OleDbConn();
            if (!this.Page.IsPostBack)
            {
                //装载配置文件
                string strsql;
                System.Data.OleDb.OleDbDataReader dr;
                // Only one settings row is used: the one with the lowest id.
                strsql = "select top 1 * from pa_member_set order by id";
                DbObj.Open();
                System.Data.OleDb.OleDbCommand cmd = new System.Data.OleDb.OleDbCommand(strsql, DbObj);
                dr = cmd.ExecuteReader();
                if (dr.Read())
                {
                    FieldId = dr["id"].ToString();
                    // If the stored value matches no list item, FindByValue gives null, IndexOf
                    // gives -1, and the list ends up with nothing selected.
                    Dl_Reg.SelectedIndex = Dl_Reg.Items.IndexOf(Dl_Reg.Items.FindByValue(dr["member_reg"].ToString()));
                    Tb_forbid_username.Text = dr["forbid_username"].ToString();
                    Tb_msg_expire.Text = dr["msg_expire"].ToString();
                    Tb_regtime_limit.Text = dr["regtime_limit"].ToString();

                    Tb_security_code.Text = dr["security_code"].ToString();
                    Agreement.Text = dr["member_agreement"].ToString();
                    regmail_title.Text = dr["regmail_title"].ToString();
                    regmail_content.Text = dr["regmail_content"].ToString();
                    actmail_title.Text = dr["actmail_title"].ToString();
                    actmail_content.Text = dr["actmail_content"].ToString();
                    passmail_title.Text = dr["passmail_title"].ToString();
                    passmail_content.Text = dr["passmail_content"].ToString();
                }
                else
                {
                    // Seeds a row with member_reg 1 so later loads find a row to read. On this
                    // first visit the form keeps its markup defaults.
                    strsql = "insert into pa_member_set(member_reg) values(1)";
                    cmd = new System.Data.OleDb.OleDbCommand(strsql, DbObj);
                    cmd.ExecuteNonQuery();
                }
                // The reader is not closed before this, so the connection close is what ends it.
                DbObj.Close();
            }
        }

        /// <summary>
        /// 提交配置
        /// </summary>
        /// <param name="src"></param>
        /// <param name="e"></param>
        protected void Data_Update(object src, EventArgs e)
        {
            // The selected list value must parse as an integer; it becomes member_reg.
            int int_reg = int.Parse(Dl_Reg.SelectedItem.Value);
            string str_forbid = Tb_forbid_username.Text;
            int int_msg_expire = 0, int_regtime_limit = 0;
            // Trims the code, then removes both quote kinds, so " 'ab\"c' " is stored as abc.
            string str_security_code = Tb_security_code.Text.Trim().Replace("\"", "").Replace("'", "");
            // Each text field is mapped to an empty string if null, so no parameter is passed a
            // null value.
            string str_regmail_title = regmail_title.Text ?? "", str_regmail_content = regmail_content.Text ?? "", str_actmail_title = actmail_title.Text ?? "", str_actmail_content = actmail_content.Text ?? "", str_passmail_title = passmail_title.Text ?? "", str_passmail_content = passmail_content.Text ?? "", str_member_argument = Agreement.Text ?? "";
            //判断注册时间限制是否为数字
            if (IsNum(Tb_regtime_limit.Text.Trim()))
            {
                // IsNum allows any number of digits, so a digit string too large for an int makes
                // int.Parse throw here.
                int_regtime_limit = int.Parse(Tb_regtime_limit.Text.Trim());
            }
            //判断短消息过期时间是否为数字
            if (IsNum(Tb_msg_expire.Text.Trim()))
            {
                int_msg_expire = int.Parse(Tb_msg_expire.Text.Trim());
            }
            DbObj.Open();
            // The statement has no WHERE clause, so it sets these columns on every row in
            // pa_member_set, not only the row shown.
            string strsql = "update pa_member_set set member_reg=?,msg_expire=?,regtime_limit=?,security_code=?,forbid_username=?,member_agreement=?,regmail_title=?,regmail_content=?,actmail_title=?,actmail_content=?,passmail_title=?,passmail_content=?";
            System.Data.OleDb.OleDbCommand cmd = new System.Data.OleDb.OleDbCommand(strsql, DbObj);
            // OleDb binds ? placeholders by position, not name, so these calls must stay in the
            // same order as the columns in the SQL.
            cmd.Parameters.AddWithValue("@member_reg", int_reg);
            cmd.Parameters.AddWithValue("@msg_expire", int_msg_expire);
            cmd.Parameters.AddWithValue("@regtime_limit", int_regtime_limit);
            cmd.Parameters.AddWithValue("@security_code", str_security_code);
            cmd.Parameters.AddWithValue("@forbid_username", str_forbid ?? "");
            cmd.Parameters.AddWithValue("@member_agreement", str_member_argument);
            cmd.Parameters.AddWithValue("@regmail_title", str_regmail_title);
            cmd.Parameters.AddWithValue("@regmail_content", str_regmail_content);
            cmd.Parameters.AddWithValue("@actmail_title", str_actmail_title);
            cmd.Parameters.AddWithValue("@actmail_content", str_actmail_content);
            cmd.Parameters.AddWithValue("@passmail_title", str_passmail_title);
            cmd.Parameters.AddWithValue("@passmail_content", str_passmail_content);
            cmd.ExecuteNonQuery();
            DbObj.Close();
            Log userlog = new Log();
            // The log entry is written only after ExecuteNonQuery returns without throwing.
            userlog.Save(_SiteId, 1, "edit", 1, _UserName, "会员系统设置");
            // Calls postover on the parent window, then ends the response so the rest of the page
            // is not rendered.
            Response.Write("<script type='text/javascript'>parent.postover('提交成功!');</script>");
            Response.End();
        }

        /// <summary>
        /// 替换字符
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        private string QuotationReplace(string str)
        {
            string res;
            // Null or empty input gives an empty string. Otherwise each single quote is doubled,
            // so O'Neil becomes O''Neil.
            if (string.IsNullOrEmpty(str))
            {
                res = "";
            }
            else
            {
                str = str.Replace("'", "''");
                str = str.Replace("\"", "\"");
                res = str;
            }
            return res;
        }

        /// <summary>  
        /// 判断是否为数字  
        /// </summary>  
        /// <param name="oText">要判断的数据</param>  
        /// <returns>true 是 false 不是</returns>  
        private bool IsNum(string oText)
        {
            // Only ASCII digits count; signs, spaces, decimal points and full-width digits all
            // make the result false.
            string BaseNUM = "0123456789";
            oText = oText.ToLower();
            int oint = 0;
            bool result;
            // An empty string is not a number, so blank boxes fall back to 0 in Data_Update.
            if (!string.IsNullOrEmpty(oText))
            {
                while (oint < oText.Length)
                {
                    // Returns false at the first character not found in BaseNUM; for "12a" that
                    // happens at index 2.
                    if ((BaseNUM.IndexOf(oText[oint]) == -1))
                    {
                        result = false;
                        return result;
                    }
                    else
                    {
                        oint += 1;
                    }
                }
                // Reached only when every character is a digit, so "007" is accepted and parses to
                // 7.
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
