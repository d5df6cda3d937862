/*
 * Loads and saves the alipay row of pa_onlinepay for an admin form. Page_Load runs the login check
 * and creates the connection. On the first request only, Data_Bind fills the form from that row,
 * creating the row if it is missing. Data_Update writes the trimmed fields back, logs the edit and
 * reloads the page.
 */
using System;
using System.Data.SqlClient;
using System.Data.OleDb;
using System.Web.UI.WebControls;

namespace ValsaLia
{
    public class alipay_set : System.Web.UI.Page
    {
        protected TextBox onlinepay_name, onlinepay_partnerid, onlinepay_mid, onlinepay_key, onlinepay_url;
        protected CheckBox onlinepay_open;
        OleDbConnection cnn;
        string name, LC, domain;
        protected void Page_Load(object src, EventArgs e)
        {
            //判断登陆
            Master_Valicate cookie = new Master_Valicate();
            cookie.Master_Check();
            name = cookie._UserName;
            LC = cookie._LC;
            domain = cookie._Domain;
            Conn db_conn = new Conn();
            cnn = db_conn.OleDbConn();

            bool isBack = Page.IsPostBack;//判断是第一次加载本页面
            // Page_Load runs before the button handler, so rebinding on postback would overwrite
            // the edited text boxes before Data_Update reads them.
            if (isBack == false)//双击回发 ＆ 刷新时不重新加载本页
            {
                Data_Bind();
            }
        }
        protected void Data_Bind()
        {
            string insert, select;
            select = "select * from pa_onlinepay where onlinepay_type='alipay'";
            cnn.Open();
            OleDbDataReader sdrCheck;
            OleDbCommand cmdCheck = new OleDbCommand(select, cnn);
            sdrCheck = (OleDbDataReader)cmdCheck.ExecuteReader();
            // With no alipay row, insert one holding only the type so the later update has a row
            // to match; the form stays empty.
            if (!sdrCheck.Read())
            {
                insert = "insert into pa_onlinepay(onlinepay_type) values('alipay')";
                cmdCheck = new OleDbCommand(insert, cnn);
                cmdCheck.ExecuteNonQuery();
            }
            else
            {
                bool isOpen;
                // Only the exact text "1" counts as enabled; any other value leaves the box
                // unchanged.
                isOpen = (sdrCheck["onlinepay_open"].ToString() == "1");
                if (isOpen == true)
                {
                    onlinepay_open.Checked = true;
                }
                onlinepay_name.Text = sdrCheck["onlinepay_name"].ToString();//支付宝接口名称
                onlinepay_partnerid.Text = sdrCheck["onlinepay_partnerid"].ToString();//合作伙伴partner id
                onlinepay_mid.Text = sdrCheck["onlinepay_mid"].ToString();//商城账号(支付宝登陆邮箱)
                onlinepay_key.Text = sdrCheck["onlinepay_key"].ToString();//安全校验码(Key)
                onlinepay_url.Text = sdrCheck["url"].ToString();
            }
            cnn.Close();
        }
        //更新
        protected void Data_Update(object src, EventArgs e)
        {
            int open = 0;
            // Because open is an int, only 0 or 1 is concatenated into the SQL.
            if (onlinepay_open.Checked != false)
            {
                open = 1;
            }
            string name = onlinepay_name.Text.Trim(),
                partnerid = onlinepay_partnerid.Text.Trim(),
                mid = onlinepay_mid.Text.Trim(),
                key = onlinepay_key.Text.Trim(),
                url = onlinepay_url.Text.Trim();
            cnn.Open();
            // OLE DB binds ? placeholders by position, not name, so the AddWithValue calls must
            // keep this column order; xuhao is set to 1 on every save.
            string sql = "update pa_onlinepay set onlinepay_open=" + open + ",onlinepay_name=?,onlinepay_partnerid=?,onlinepay_mid=?,onlinepay_key=?,[url]=?,xuhao=1 where onlinepay_type='alipay'";
            OleDbCommand cmd = new OleDbCommand(sql, cnn);
            cmd.Parameters.AddWithValue("@onlinepay_name", name);
            cmd.Parameters.AddWithValue("@onlinepay_partnerid", partnerid);
            cmd.Parameters.AddWithValue("@onlinepay_mid", mid);
            cmd.Parameters.AddWithValue("@onlinepay_key", key);
            cmd.Parameters.AddWithValue("@url", url);
            cmd.ExecuteNonQuery();
            cnn.Close();
            Log log = new Log();
            // this.name is the logged-in user, since the local name holds the form value;
            // int.Parse throws if the SiteId cookie is not an integer.
            log.Save(int.Parse(Request.Cookies["SiteId"].Value), 1, "edit", 1, this.name, "支付宝接口设置");
            // Reassigning location.href reloads the page as a GET, so Page_Load binds fresh data;
            // Response.End stops further page output.
            Response.Write("<script type='text/javascript'>alert('修改成功!');location.href=location.href</script>");
            Response.End();
        }
    }
}
