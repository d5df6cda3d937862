/*
 * Same load-and-save form as the alipay page, for the chinabank row of pa_onlinepay, with only
 * name, account and key fields. The first request binds the row or creates it, and the button
 * handler writes the fields back, logs the change and reloads.
 */
using System;
using System.Data.OleDb;
using System.Web.UI.WebControls;

namespace ValsaLia
{
    public class chinabank_set : System.Web.UI.Page
    {
        protected TextBox onlinepay_name, onlinepay_mid, onlinepay_key;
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
            // Skipped on postback so the values typed by the user survive until Data_Update reads
            // them.
            if (isBack == false)//双击回发 ＆ 刷新时不重新加载本页
            {
                Data_Bind();
            }
        }
        private void Data_Bind()
        {
            string insert, select;
            select = "select * from pa_onlinepay where onlinepay_type='chinabank'";
            cnn.Open();
            OleDbDataReader sdrCheck;
            OleDbCommand cmdCheck = new OleDbCommand(select, cnn);
            sdrCheck = (OleDbDataReader)cmdCheck.ExecuteReader();
            // A missing row is created with just the type, leaving every text box blank.
            if (!sdrCheck.Read())
            {
                insert = "insert into pa_onlinepay(onlinepay_type) values('chinabank')";
                cmdCheck = new OleDbCommand(insert, cnn);
                cmdCheck.ExecuteNonQuery();
            }
            else
            {
                bool isOpen;
                // The checkbox is only ever set to true here; any stored value other than "1"
                // leaves its default.
                isOpen = (sdrCheck["onlinepay_open"].ToString() == "1");
                if (isOpen == true)
                {
                    onlinepay_open.Checked = true;
                }
                onlinepay_name.Text = sdrCheck["onlinepay_name"].ToString();//网银在线接口名称
                onlinepay_mid.Text = sdrCheck["onlinepay_mid"].ToString();//商城账号(网银在线登陆邮箱)
                onlinepay_key.Text = sdrCheck["onlinepay_key"].ToString();//安全校验码(Key)
            }
            cnn.Close();
        }
        //更新
        protected void Data_Update(object src, EventArgs e)
        {
            int open = 0;
            // Checked stores 1 and unchecked stores 0.
            if (onlinepay_open.Checked != false)
            {
                open = 1;
            }
            string name = onlinepay_name.Text.Trim(),
                mid = onlinepay_mid.Text.Trim(),
                key = onlinepay_key.Text.Trim();//安全校验码(Key)
            cnn.Open();
            // Placeholders are positional, so the three parameters below must follow name, mid,
            // key in that order; xuhao is fixed at 3 on each save.
            string sql = "update pa_onlinepay set onlinepay_open=" + open + ",onlinepay_name=?,onlinepay_mid=?,onlinepay_key=?,xuhao=3 where onlinepay_type='chinabank'";
            OleDbCommand cmd = new OleDbCommand(sql, cnn);
            cmd.Parameters.AddWithValue("@onlinepay_name", name);
            cmd.Parameters.AddWithValue("@onlinepay_mid", mid);
            cmd.Parameters.AddWithValue("@onlinepay_key", key);
            cmd.ExecuteNonQuery();
            cnn.Close();
            Log log = new Log();
            // Logs under the user from Page_Load; a non-numeric SiteId cookie makes int.Parse
            // throw before the alert is written.
            log.Save(int.Parse(Request.Cookies["SiteId"].Value), 1, "edit", 1, this.name, "网银在线支付接口设置");
            // The script reload issues a fresh GET, which reruns Data_Bind with the saved values.
            Response.Write("<script type='text/javascript'>alert('修改成功');location.href=location.href</script>");
            Response.End();
        }
    }
}
