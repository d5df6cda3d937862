/*
 * Edits a site's partial-content settings: a switch and text in pa_webset, plus, when a thetype
 * query value is given, one site-level pa_partparameter row for member pages ("member") or search
 * pages (any other non-empty value). Page_Load checks the administrator and sets the shared fields
 * SiteId, TheType, SqlN and Conn, so both handlers depend on it running first. On the first
 * request Show_Set fills the form and inserts the pa_partparameter row if it is missing.
 * Data_Update writes the form back, saves a log entry and answers with a script that calls the
 * parent frame.
 */
namespace ValsaLia
{
    using System;
    using System.Configuration;
    using System.Data;
    using System.Data.OleDb;
    using System.Runtime.CompilerServices;
    using System.Web;
    using System.Web.UI;
    using System.Web.UI.WebControls;

    /// <summary>
    /// 栏目替换设置 的摘要说明。
    /// </summary>
    public class lanmu_spc : Page
    {
        protected TextBox Content;
        protected TextBox tb_csspath;
        protected TextBox Headzdy;
        protected TextBox Wztopzdy;
        protected TextBox Lanmuzdy;
        protected TextBox Banner;
        protected TextBox Wzbottomzdy;
        protected TextBox tb_title;
        protected TextBox tb_keywords;
        protected TextBox tb_description;
        protected CheckBox Spe_lanmu_open;
        /// <summary>
        /// Holds the id of the loaded pa_partparameter row, or "0" when the row had to be inserted.
        /// It is protected, so the page markup can reach it.
        /// </summary>
        protected string FieldId;
        private OleDbConnection Conn;
        private string UserName;
        private string TheType;
        /// <summary>
        /// Set to "N" when DbType is "1" and left null otherwise; string.Concat treats null as
        /// empty, so the text is then written as a plain quoted literal.
        /// </summary>
        private string SqlN;
        private int SiteId;

        /// <summary>
        /// 页面载入
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void Page_Load(object src, EventArgs e)
        {
            Master_Valicate Master_Valicate1 = new Master_Valicate();
            Master_Valicate1.Master_Check();
            UserName = Master_Valicate1._UserName;
            // A missing SiteId cookie throws here, and so does a value that is not an integer.
            SiteId = int.Parse(Request.Cookies["SiteId"].Value);
            TheType = Request.QueryString["thetype"];
            if (ConfigurationManager.AppSettings["DbType"].ToString() == "1")
            {
                SqlN = "N";
            }

            // The connection is only created here; each handler opens and closes it itself.
            Conn Conn1 = new Conn();
            Conn = Conn1.OleDbConn();

            // Runs only on the first request, so a postback does not overwrite the user's edits
            // before Data_Update reads them.
            if (!Page.IsPostBack)
            {
                Show_Set();
            }
        }

        /// <summary>
        /// 显示设置
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void Show_Set()
        {
            string SQL;
            OleDbCommand Comm;
            OleDbDataReader dr;

            SQL = "select zdy_lanmu_open,zdy_lanmu from pa_webset where site_id=" + SiteId;
            Conn.Open();
            Comm = new OleDbCommand(SQL, Conn);
            dr = Comm.ExecuteReader();
            // Only the first matching row is used; with no row, the checkbox and Content keep
            // their defaults.
            if (dr.Read())
            {
                if (dr["zdy_lanmu_open"].ToString() == "1")
                {
                    Spe_lanmu_open.Checked = true;
                }
                else
                {
                    Spe_lanmu_open.Checked = false;
                }

                Content.Text = dr["zdy_lanmu"].ToString();
            }

            // The reader must be closed before another command runs on the same connection.
            dr.Close();
            if (!string.IsNullOrEmpty(TheType))
            {
                // The lanmu_id=0 and sublanmu_id=0 filter selects the site-level row, and the flag
                // added below picks member or search.
                SQL = "select * from pa_partparameter where site_id=" + SiteId + " and lanmu_id=0 and sublanmu_id=0";
                if (TheType == "member")
                {
                    SQL += " and ismember=1";
                }
                else
                {
                    SQL += " and issearch=1";
                }

                Comm = new OleDbCommand(SQL, Conn);
                dr = Comm.ExecuteReader();
                if (dr.Read())
                {
                    FieldId = dr["id"].ToString();
                    tb_csspath.Text = dr["zdy_csspath"].ToString();
                    tb_title.Text = dr["zdy_title"].ToString();
                    tb_keywords.Text = dr["zdy_keywords"].ToString();
                    tb_description.Text = dr["zdy_description"].ToString();
                    Headzdy.Text = dr["zdy_head"].ToString();
                    Wztopzdy.Text = dr["zdy_wztop"].ToString();
                    Lanmuzdy.Text = dr["zdy_lanmu"].ToString();
                    Banner.Text = dr["zdy_banner"].ToString();
                    Wzbottomzdy.Text = dr["zdy_bottom"].ToString();
                }
                else
                {
                    // The new row gets zt_id 0 and only one of ismember or issearch set to 1. The
                    // form fields stay empty, and the next load finds this row.
                    FieldId = "0";
                    if (TheType == "member")
                    {
                        SQL = "insert into pa_partparameter(site_id,lanmu_id,sublanmu_id,zt_id,ismember,issearch) values(" + SiteId + ",0,0,0,1,0)";
                    }
                    else
                    {
                        SQL = "insert into pa_partparameter(site_id,lanmu_id,sublanmu_id,zt_id,ismember,issearch) values(" + SiteId + ",0,0,0,0,1)";
                    }

                    Comm = new OleDbCommand(SQL, Conn);
                    Comm.ExecuteNonQuery();
                }

                dr.Close();
            }

            Conn.Close();
        }

        /// <summary>
        /// 保存数据
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void Data_Update(object src, EventArgs e)
        {
            int Spe_lanmu;
            string Lanmu;
            string SQL;
            DataSet ds;
            OleDbDataAdapter myCommand;
            DataRow dr;

            if (Spe_lanmu_open.Checked)
            {
                Spe_lanmu = 1;
            }
            else
            {
                Spe_lanmu = 0;
            }

            Lanmu = Content.Text;
            Conn.Open();
            // Worked example: checkbox on, DbType "1", text "it's" and SiteId 5 give update
            // pa_webset set zdy_lanmu_open=1,zdy_lanmu=N'it''s' where site_id=5.
            object[] args = new object[8];
            args[0] = "update pa_webset set zdy_lanmu_open=";
            args[1] = Spe_lanmu;
            args[2] = ",zdy_lanmu=";
            args[3] = SqlN;
            args[4] = "'";
            args[5] = Sql_Format(Lanmu);
            args[6] = "' where site_id=";
            args[7] = SiteId;
            SQL = string.Concat(args);
            OleDbCommand Comm = new OleDbCommand(SQL, Conn);
            Comm.ExecuteNonQuery();
            // Same row selection as in Show_Set, so the save targets the row that was shown.
            if (!string.IsNullOrEmpty(TheType))
            {
                SQL = "select * from pa_partparameter where site_id=" + SiteId + " and lanmu_id=0 and sublanmu_id=0";
                if (TheType == "member")
                {
                    SQL += " and ismember=1";
                }
                else
                {
                    SQL += " and issearch=1";
                }

                ds = new DataSet();
                myCommand = new OleDbDataAdapter(SQL, Conn);
                // The command builder derives the UPDATE statement from this select, which lets
                // myCommand.Update at the end write the changed row back.
                OleDbCommandBuilder objCommandBuilder = new OleDbCommandBuilder(myCommand);
                myCommand.Fill(ds, "table1");
                // If no row exists, for example because Show_Set never ran for this type, none of
                // the pa_partparameter fields are saved.
                if (ds.Tables["table1"].Rows.Count > 0)
                {
                    dr = ds.Tables["table1"].Rows[0];
                    // Only the CSS path is trimmed; the other fields are stored as typed.
                    dr["zdy_csspath"] = tb_csspath.Text.Trim();
                    dr["zdy_title"] = tb_title.Text;
                    dr["zdy_keywords"] = tb_keywords.Text;
                    // The description is capped at 250 characters, so a 300-character entry keeps
                    // its first 250.
                    if (tb_description.Text.Length <= 250)
                    {
                        dr["zdy_description"] = tb_description.Text;
                    }
                    else
                    {
                        dr["zdy_description"] = tb_description.Text.Substring(0, 250);
                    }

                    dr["zdy_head"] = Headzdy.Text;
                    dr["zdy_wztop"] = Wztopzdy.Text;
                    dr["zdy_lanmu"] = Lanmuzdy.Text;
                    dr["zdy_banner"] = Banner.Text;
                    dr["zdy_bottom"] = Wzbottomzdy.Text;
                    myCommand.Update(ds, "table1");
                }
            }

            Conn.Close();
            Log Log1 = new Log();
            Log1.Save(
                int.Parse(Request.Cookies["SiteId"].Value),
                1,
                "edit",
                1,
                UserName,
                "局部内容设置");
            // The script reports success through the parent frame's postover function.
            // Response.End then stops any further page output.
            Response.Write("<script type='text/javascript'>parent.postover('提交成功!');</script>");
            Response.End();
        }

        /// <summary>
        /// 对表中的单引号进行处理
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private string Sql_Format(string str)
        {
            // Null and empty input both give "", so the SQL literal becomes ''.
            if (string.IsNullOrEmpty(str))
            {
                return "";
            }

            // Doubling single quotes keeps the text inside the SQL string literal; "it's" becomes
            // "it''s".
            str = str.Replace("'", "''");
            str = str.Replace("\"", "\"");
            return str;
        }
    }
}
