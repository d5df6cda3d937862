/*
 * Lets an administrator view and edit the tenpay row of the pa_onlinepay table. Every request runs
 * the admin check and gets a connection. The first, non-postback request fills the form from that
 * row, or inserts an empty row when none exists, so a later save has a row to update. Saving
 * writes the form back, logs the edit and reloads the page.
 */
using System;
using System.Web;
using System.Linq;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using ValsaLia;
using System.Data.OleDb;

namespace ValsaLia
{
    public class tenpay_set : System.Web.UI.Page
    {
        protected TextBox onlinepay_name;
        protected TextBox onlinepay_mid;
        protected TextBox onlinepay_key;
        protected TextBox onlinepay_url;
        protected CheckBox onlinepay_open;
        private OleDbConnection conn;
        string adminname;
        protected void Page_Load(object src, EventArgs e)
        {
            Master_Valicate MasterCheck = new Master_Valicate();
            MasterCheck.Master_Check();
            this.adminname = MasterCheck._UserName;
            Conn helper = new Conn();
            this.conn = helper.OleDbConn();
            // Loading only on the first request keeps postbacks from overwriting typed values
            // before Data_Update reads them.
            if (!this.IsPostBack)LoadSettings();
        }
        private void LoadSettings()
        {
            string sql = "";
            OleDbCommand cmd;
            OleDbDataReader Idr;
            sql = "select * from pa_onlinepay where onlinepay_type='tenpay'";
            conn.Open();
            cmd = new OleDbCommand(sql, conn);
            Idr = cmd.ExecuteReader();
            if (!Idr.Read())
            {
                // The reader is closed first so the connection can run the insert.
                Idr.Close();
                sql = "insert into pa_onlinepay(onlinepay_type) values('tenpay')";
                cmd = new OleDbCommand(sql, conn);
                cmd.ExecuteNonQuery();
            }
            else
            {
                // This only ever sets Checked to true; any other stored value leaves the control's
                // default.
                if ((Idr["onlinepay_open"].ToString()) == "1") { onlinepay_open.Checked = true; } 
                onlinepay_name.Text = Idr["onlinepay_name"].ToString();
                onlinepay_mid.Text = Idr["onlinepay_mid"].ToString();
                onlinepay_key.Text = Idr["onlinepay_key"].ToString();
                onlinepay_url.Text=Idr["url"].ToString();
            }
            conn.Close();

        }
        protected void Data_Update(object src, EventArgs e)
        {
            int open;
            string pay_name, pay_mid, pay_key, url;
            if (onlinepay_open.Checked == true) { open = 1; } else { open = 0; }
            pay_name = onlinepay_name.Text.Trim();
            pay_mid = onlinepay_mid.Text.Trim();
            pay_key = onlinepay_key.Text.Trim();
            url = onlinepay_url.Text.Trim();
            conn.Open();
            string usql = "update pa_onlinepay set onlinepay_open=" + open + ",onlinepay_name=?,onlinepay_mid=?,onlinepay_key=?,url=?,xuhao=2 where onlinepay_type='tenpay'";
            OleDbCommand cmd = new OleDbCommand(usql, conn);
            // OleDb binds ? placeholders by position, not by name, so these calls must keep the
            // column order used in the statement.
            cmd.Parameters.AddWithValue("@onlinepay_name", pay_name);
            cmd.Parameters.AddWithValue("@onlinepay_mid", pay_mid);
            cmd.Parameters.AddWithValue("@onlinepay_key", pay_key);
            cmd.Parameters.AddWithValue("@url", url);
            cmd.ExecuteNonQuery();
            conn.Close();
            Log logadmin = new Log();
            logadmin.Save(int.Parse(Request.Cookies["SiteId"].Value), 1, "edit", 1, this.adminname, "财付通支付接口设置");
            // The script shows a message, then loads the same address as a fresh request, so
            // LoadSettings refills the form from the saved row.
            Response.Write(("<script type='text/javascript'>alert('修改成功');" + "location.href=" + "location.href" + "</script>")); Response.End();
        }


    }
}
