/*
 * Serves an admin page that backs up the site database, lists and deletes backup records, shrinks
 * the SQL Server transaction log and runs batches of SQL typed into a text box. Page_Load checks
 * admin rights and builds the OLE DB connection on every request. Each handler then opens and
 * closes the shared Conn field itself, so each step expects it closed on entry. The DbType app
 * setting picks the backup path: "0" copies an Access file, any other value sends a BACKUP
 * DATABASE command. Successful backups are recorded in pa_backup through basedb and listed by
 * Binddata in repeater P1, and most actions write a Log entry keyed by the SiteId cookie.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Data;
using System.Data.OleDb;
using System.Configuration;
using System.Text.RegularExpressions;

namespace ValsaLia
{
    public class data_manage : System.Web.UI.Page
    {
        protected TextBox Tb_dbtype;
        protected TextBox Tb_dbPath;
        protected TextBox Backup_Path;
        protected TextBox Tb_var_1;
        protected TextBox Tb_var_2;
        protected TextBox Tb_var_3;
        protected TextBox Tb_sql;
        protected Button B_Submit;
        protected Button Bt_Clear;
        protected Repeater P1;
        protected Label lbl_error;
        protected Label lbl_error_1;
        /// <summary>
        /// Shared by every handler on this page; each method opens it before its commands and
        /// closes it afterwards, so a method that runs inside another's open span would fail to
        /// open it again.
        /// </summary>
        private OleDbConnection Conn;
        private string _UserName;
        /// <summary>
        /// 页面初始化
        /// </summary>
        /// <param name="src"></param>
        /// <param name="e"></param>
        protected void Page_Load(Object src, EventArgs e)
        {
            // Master_Check runs before anything else, and _UserName is read only afterwards so
            // every Log entry carries the checked admin's name.
            Master_Valicate master = new Master_Valicate();
            //检测是否具有管理权限，没有权限不得添加
            master.Master_Check();
            _UserName = master._UserName;
            // A new connection object is built on each request, postbacks included, because page
            // fields do not survive between requests.
            Conn oleDbh = new Conn();
            Conn = oleDbh.OleDbConn();
            // The list is bound and the confirm handler attached only on first load; on postbacks
            // the labels are emptied so a message from an earlier action does not show again.
            if (Page.IsPostBack == false)
            {
                Binddata();
                // confirm returns false when the admin cancels, which stops the button's postback.
                B_Submit.Attributes.Add("onclick", "return confirm('确定运行吗?')");
            }
            else
            {
                //'隐藏掉提示框
                lbl_error.Text = "";
                //'隐藏掉提示框
                lbl_error_1.Text = "";
            }
        }
        /// <summary>
        /// 数据绑定
        /// </summary>
        private void Binddata()
        {
            string g_dbtype;
            string sql;
            // The key must exist, since ToString is called on its value; "0" means Access and
            // every other value is treated as SQL Server.
            g_dbtype = ConfigurationManager.AppSettings["DbType"].ToString();
            if ((g_dbtype == "0"))
            {
                // For Access the DbPath value is a virtual path, and Backup_Access maps the text
                // box content back to a file; Bt_Clear is hidden because log clearing only applies
                // to SQL Server.
                Tb_dbPath.Text = ConfigurationManager.AppSettings["DbPath"].ToString();
                Tb_dbtype.Text = "Access";
                Bt_Clear.Visible = false;
            }
            else
            {
                Tb_dbPath.Text = "Sql Server";
                Tb_dbtype.Text = "Microsoft SQL Server";
            }
            // Newest backups come first by id.
            sql = "select * from pa_backup order by id desc";
            Conn.Open();
            DataSet myds = new DataSet();
            OleDbDataAdapter myda = new OleDbDataAdapter(sql, Conn);
            myda.Fill(myds, "db_backup");
            P1.DataSource = myds.Tables["db_backup"].DefaultView;
            P1.DataBind();
            Conn.Close();
        }
        /// <summary>
        /// 备份Access数据库
        /// </summary>
        private void Backup_Access()
        {
            string my_dbpath;
            string ext;
            string ds;
            double db;
            // The extension is the piece after the last dot of the mapped path, so
            // "/data/site.mdb" gives "mdb" and the copy keeps the same file type.
            my_dbpath = (string)(Server.MapPath(Tb_dbPath.Text));
            String[] tmparr;
            tmparr = (String[])(my_dbpath.Split('.'));
            ext = tmparr[tmparr.Length - 1];
            //'保存文件夹路径
            ds = (string)((Backup_Path.Text) + (DateTime.Now.ToString("yyyy-MM") + "/"));
            string toPath = (ds + DateTime.Now.ToString("ddHHmmss") + "." + ext);
            string to_dbpath = (string)(Server.MapPath(toPath));
            bool basePath = System.IO.Directory.Exists(Server.MapPath(ds));
            if (basePath == false)
            {
                //'文件夹不存在，则新建
                System.IO.Directory.CreateDirectory(Server.MapPath(ds));
            }
            basePath = System.IO.File.Exists(my_dbpath);
            if (basePath)
            {
                // File.Copy is called without the overwrite flag, so a second backup within the
                // same second, giving the same name, throws.
                System.IO.File.Copy(my_dbpath, to_dbpath);
                //'获取新数据库的大小
                System.IO.FileInfo props = new System.IO.FileInfo(to_dbpath);
                // Bytes are turned into megabytes, e.g. 5,242,880 bytes gives 5.00 and is stored
                // as "5.00M".
                db = props.Length / 1024.0 / 1024;
                //'保存备份数据路径
                basedb(0, toPath, (db.ToString("F2") + "M"));
                Log pa_log = new Log();
                // The SiteId cookie must be present and hold an integer, or this parse throws.
                pa_log.Save(int.Parse(Request.Cookies["SiteId"].Value), 1, "add", 1, _UserName, "Access数据库备份");
                // location.href=location.href reloads the page with a GET, which is not a
                // postback, so Binddata runs and shows the new record; Response.End stops further
                // output.
                Response.Write("<script type='text/javascript'>alert('备份成功!');location.href=location.href;</script>");
                Response.End();
            }
            else
            {
                Response.Write("<script type='text/javascript'>alert('找不到源文件!');location.href=location.href;</script>");
                Response.End();
            }
        }
        /// <summary>
        /// 备份Sql数据库
        /// </summary>
        private void Backup_Sql()
        {
            string my_dbpath;
            string db_name;
            string ds;
            //'Sql数据库备份
            ds = Backup_Path.Text + DateTime.Now.ToString("yyyy-MM") + "/";
            //'定义备份文件名的方式。以日期作为文件名
            string toPath = ds + DateTime.Now.ToString("ddHHmmss") + ".bak";
            my_dbpath = Server.MapPath(toPath);
            string mystr = (string)(ConfigurationManager.AppSettings["SqlConnection"].ToString().ToLower());
            string[] db_pos = mystr.Split(';');
            // The database name is taken from the third semicolon-separated part of the lowercased
            // connection string, so "provider=x;data source=y;initial catalog=site" gives "site";
            // any other order yields a wrong name.
            db_name = (string)(db_pos[2].Replace("initial catalog=", ""));
            if (!System.IO.Directory.Exists(Server.MapPath(ds)))
            {
                //'文件夹不存在，则新建
                System.IO.Directory.CreateDirectory(Server.MapPath(ds));
            }
            Log pa_log = new Log();
            try
            {
                // BACKUP DATABASE writes the file through the SQL Server service, so the mapped
                // web path must also be reachable from that server; if no file appears, the
                // FileInfo length read below throws and the catch reports it.
                string mySqlstr = (string)("backup DataBase " + db_name + " to disk = '" + my_dbpath + "'");
                Conn.Open();
                OleDbCommand mycomm;
                mycomm = new OleDbCommand(mySqlstr, Conn);
                mycomm.ExecuteNonQuery();
                Conn.Close();
                //'数据库备份的大小
                System.IO.FileInfo props;
                double db;
                props = new System.IO.FileInfo(my_dbpath);
                db = props.Length / 1024.0 / 1024;
                //'保存备份数据库的状态
                basedb(1, toPath, (db.ToString("F2") + "M"));
                pa_log.Save(int.Parse(Request.Cookies["SiteId"].Value), 1, "add", 1, _UserName, "sql数据库备份");
                Response.Write("<script type='text/javascript'>alert('备份成功!');location.href=location.href;</script>");
            }
            catch (System.Exception err)
            {
                // Failures are logged with status 0 and the exception text, which is also shown in
                // lbl_error.
                pa_log.Save(int.Parse(Request.Cookies["SiteId"].Value), 1, "add", 0, _UserName, ("sql数据库备份(" + err.Message + ")"));
                lbl_error.Text = "<font color=#ff0000>错误：</font>" + err.Message;
            }
        }
        /// <summary>
        /// 备份数据库
        /// </summary>
        /// <param name="src"></param>
        /// <param name="e"></param>
        protected void Data_Backup(Object src, EventArgs e)
        {
            string g_dbtype;
            g_dbtype = ConfigurationManager.AppSettings["DbType"].ToString();
            // Same DbType test as Binddata, so the button follows the database type shown on the
            // page.
            if ((g_dbtype == "0"))
            {
                Backup_Access();
            }
            else
            {
                Backup_Sql();
            }
        }
        /// <summary>
        /// 清理sql日志
        /// </summary>
        /// <param name="src"></param>
        /// <param name="e"></param>
        protected void Clear_Log(Object src, EventArgs e)
        {
            string mySqlstr;
            string my_dbname;
            string mystr;
            string my_reg;
            Match m;
            my_dbname = "";
            mystr = ConfigurationManager.AppSettings["SqlConnection"].ToString();
            // The key is matched anywhere and case-insensitively, but a semicolon must follow it:
            // "Initial Catalog=site;" gives "site", while a string ending in "Initial
            // Catalog=site" does not match and shows the locate-failure message.
            my_reg = "Initial Catalog=(?<content>[^;=]+);";
            Regex reg = new Regex(my_reg, RegexOptions.IgnoreCase);
            m = reg.Match(mystr);
            if (m.Success)
            {
                my_dbname = m.Groups["content"].Value;
            }
            if (my_dbname == "")
            {
                lbl_error.Text = "数据库名定位失败";
            }
            else
            {
                Log pa_log = new Log();
                try
                {
                    Conn.Open();
                    OleDbCommand mycomm;
                    // The log is truncated first, then BACKUP LOG WITH NO_LOG does the same, and
                    // only then is the database shrunk, so the space freed from the log can be
                    // released.
                    mySqlstr = "DUMP TRANSACTION " + my_dbname + " WITH NO_LOG";
                    mycomm = new OleDbCommand(mySqlstr, Conn);
                    mycomm.ExecuteNonQuery();
                    mySqlstr = (string)("BACKUP LOG " + my_dbname + " WITH NO_LOG");
                    mycomm = new OleDbCommand(mySqlstr, Conn);
                    mycomm.ExecuteNonQuery();
                    mySqlstr = "DBCC SHRINKDATABASE(" + my_dbname + ")";
                    mycomm = new OleDbCommand(mySqlstr, Conn);
                    mycomm.ExecuteNonQuery();
                    Conn.Close();
                    pa_log.Save(int.Parse(Request.Cookies["SiteId"].Value), 1, "delete", 1, _UserName, "清理sql日志");
                    Response.Write("<script type='text/javascript'>alert('清理成功!');location.href=location.href;</script>");
                }
                catch (System.Exception err)
                {
                    pa_log.Save(int.Parse(Request.Cookies["SiteId"].Value), 1, "delete", 0, _UserName, ("清理sql日志(" + err.Message + ")"));
                    lbl_error.Text = "<font color=#ff0000>错误：</font>" + err.Message;
                }
            }
        }
        /// <summary>
        /// 保存备份记录
        /// </summary>
        /// <param name="db_type"></param>
        /// <param name="db_path"></param>
        /// <param name="dbsize"></param>
        private void basedb(int db_type, string db_path, string dbsize)
        {
            string strsql;
            // OLE DB binds ? placeholders by position, not by name, so the AddWithValue calls must
            // stay in the same order as the column list.
            strsql = "insert into pa_backup(db_type,db_path,db_size) values(?,?,?)";
            Conn.Open();
            OleDbCommand myOleDbCommand = new OleDbCommand(strsql, Conn);
            myOleDbCommand.Parameters.AddWithValue("@db_type", db_type);
            myOleDbCommand.Parameters.AddWithValue("@db_path", db_path);
            myOleDbCommand.Parameters.AddWithValue("@db_size", dbsize);
            myOleDbCommand.ExecuteNonQuery();
            Conn.Close();
        }
        /// <summary>
        /// 删除数据库备份
        /// </summary>
        /// <param name="src"></param>
        /// <param name="e"></param>
        protected void Data_Cancel(Object src, CommandEventArgs e)
        {
            string delpath;
            string sql;
            // CommandName carries the backup's stored virtual path, the same value basedb saved,
            // and it is used both to find the file and to delete the row.
            delpath = e.CommandName;
            sql = "delete from pa_backup where db_path=?";
            Log pa_log = new Log();
            try
            {
                //'删除数据库备份文件
                if (System.IO.File.Exists(Server.MapPath(delpath)))
                {
                    System.IO.File.Delete(Server.MapPath(delpath));
                }
                //'同时相应得处理数据库的内容
                Conn.Open();
                OleDbCommand myOleDbCommand = new OleDbCommand(sql, Conn);
                myOleDbCommand.Parameters.AddWithValue("@db_path", delpath);
                myOleDbCommand.ExecuteNonQuery();
                Conn.Close();
                pa_log.Save(int.Parse(Request.Cookies["SiteId"].Value), 1, "delete", 1, _UserName, ("删除数据库备份(" + delpath + ")"));
            }
            catch (System.Exception err)
            {
                pa_log.Save(int.Parse(Request.Cookies["SiteId"].Value), 1, "delete", 0, _UserName, ("删除数据库备份(" + err.Message + ")"));
            }
            // The list is rebound after success or failure, so it shows the table as it now
            // stands.
            Binddata();
        }
        /// <summary>
        /// 绑定数据库备份列表
        /// </summary>
        /// <param name="src"></param>
        /// <param name="e"></param>
        protected void Data_Bound(Object src, RepeaterItemEventArgs e)
        {
            // Only item and alternating rows contain the Cancel button; header and footer rows are
            // skipped because FindControl would find nothing there.
            if ((e.Item.ItemType == ListItemType.Item || e.Item.ItemType == ListItemType.AlternatingItem))
            {
                LinkButton DB = (LinkButton)(e.Item.FindControl("Cancel"));
                DB.Attributes.Add("onclick", "return confirm('确定删除吗?');");
            }
        }
        /// <summary>
        /// 判断数据备份格式
        /// </summary>
        /// <param name="Type"></param>
        /// <returns></returns>
        protected string Get_BackType(string Type)
        {
            // "0" gives the Access label; any other value, including the 1 stored by Backup_Sql,
            // gives the SQL label.
            string type_str;
            if ((Type == "0"))
            {
                type_str = "Access备份";
            }
            else
            {
                type_str = "sql备份文件";
            }
            return type_str;
        }
        /// <summary>
        /// 批量处理Sql语句
        /// </summary>
        /// <param name="src"></param>
        /// <param name="e"></param>
        protected void Run_Sql(Object src, EventArgs e)
        {
            string error_db = "";
            int error_num;
            error_num = 1;
            if (Tb_sql.Text.Trim() == "")
            {
                Response.Write("<script type='text/javascript'>alert('请输入sql运行语句!');location.href=location.href;</script>");
                Response.End();
                return;
            }
            // Statements are separated by semicolons, so a semicolon inside a string literal also
            // splits there; empty pieces, such as after a trailing ";", are skipped below.
            String[] yh_sql = Tb_sql.Text.Split(';');
            Conn.Open();
            int i;
            for (i = 0; (i < yh_sql.Length); i++)
            {
                if ((yh_sql[i].Trim() != ""))
                {
                    try
                    {
                        string tmpstr;
                        // {VAR1} to {VAR3} are replaced with the text box values after Replacestr
                        // doubles single quotes, so O'Neil becomes O''Neil and fits inside a '...'
                        // literal.
                        tmpstr = yh_sql[i].Trim().Replace("{VAR1}", Replacestr(Tb_var_1.Text)).Replace("{VAR2}", Replacestr((string)(Tb_var_2.Text))).Replace("{VAR3}", Replacestr(Tb_var_3.Text));
                        OleDbCommand myOleDbCommand = new OleDbCommand(tmpstr, Conn);
                        myOleDbCommand.ExecuteNonQuery();
                    }
                    catch (System.Exception err)
                    {
                        // Errors are numbered in the order they fail, not by statement position:
                        // if statements 2 and 5 fail, they appear as "1:" and "2:". The loop
                        // carries on after a failure.
                        error_db += error_num + ":" + err.Message + "<br>";
                        error_num += 1;
                    }
                }
            }
            Conn.Close();
            Log pa_log = new Log();
            // The run is logged with status 1 even when some statements failed; the per-statement
            // errors appear only in lbl_error_1.
            pa_log.Save(int.Parse(this.Request.Cookies["SiteId"].Value), 1, "else", 1, _UserName, "运行sql语句");
            Tb_sql.Text = "";
            if (error_db != "")
            {
                lbl_error_1.Text = "<font color=#ff0000>" + "运行中出现以下错误：" + "</font><br>" + error_db;
            }
            else
            {
                lbl_error_1.Text = "<font color=#ff0000>" + "运行成功！" + "</font>";
            }
        }
        /// <summary>
        /// Returns "" for null or empty input; otherwise returns the text with each single quote
        /// doubled.
        /// </summary>
        private string Replacestr(string u_str)
        {
            string result;
            if (!string.IsNullOrEmpty(u_str))
            {
                //'单引号替换成2个
                u_str = u_str.Replace("'", "''");
                u_str = u_str.Replace("\"", "\"");
                result = u_str;
            }
            else
            {
                result = "";
            }
            return result;
        }
    }
}
