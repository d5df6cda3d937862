/*
 * Admin page that backs up the site database and keeps a list of backups in the db_backup table.
 * The DbType setting picks the method: "0" copies the Access file, and any other value has SQL
 * Server run BACKUP DATABASE. Each successful backup is recorded by Add_Data, and the page reloads
 * through a script. Deleting a list entry removes both the row and the file, then rebinds the
 * Repeater. Master_Check runs on every request before any of this.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Configuration;
using System.IO;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

namespace ValsaLia
{
    public class data_backup : System.Web.UI.Page
    {
        public TextBox Tb_dbtype;
        public TextBox Tb_dbPath;
        public TextBox Backup_Path;//数据备份路径

        public Repeater P1;

        /// <summary>
        /// Connection string read once in Page_Load and reused for every query on the page.
        /// </summary>
        private string constr;

        //绑定网页数据
        public void Page_Load(Object src, EventArgs e)
        {
            Valicate r = new Valicate();
            r.Master_Check(); //权限检查
            Conn c = new Conn();
            constr = c.Constr();
            if (!Page.IsPostBack)
            {
                Data_Bind();
            }
        }

        //绑定详细数据
        public void Data_Bind()
        {
            string MyDbType = System.Configuration.ConfigurationManager.AppSettings["DbType"].ToString();
            // "0" means Access, shown with its configured path; any other DbType shows SQL Server
            // labels.
            if (MyDbType == "0")
            {
                Tb_dbPath.Text = System.Configuration.ConfigurationManager.AppSettings["DbPath"].ToString();
                Tb_dbtype.Text = "Access";
            }
            else
            {
                Tb_dbPath.Text = "Sql Server";
                Tb_dbtype.Text = "Microsoft SQL Server";
            }

            string sqlStr = "select * from db_backup order by id desc";
            OleDbConnection Conn = new OleDbConnection(constr);
            DataSet ds = new DataSet();
            OleDbDataAdapter adapter = new OleDbDataAdapter(sqlStr, Conn);
            // Ordered by id descending, so the highest id is listed first.
            adapter.Fill(ds, "db_backup");
            P1.DataSource = ds.Tables["db_backup"].DefaultView;
            P1.DataBind();

        }
        //Access数据库备份
        public void Access_Backup()
        {
            // MapPath turns the configured virtual path into a physical file path.
            string db_path = Server.MapPath(System.Configuration.ConfigurationManager.AppSettings["DbPath"].ToString());//得到actual数据库文件路径
            string[] h = db_path.Split('.');
            // The last dot-separated segment is used as the extension so the copy keeps the source
            // type, e.g. "site.mdb" gives "mdb".
            string ht = h[h.Length - 1];//获取actual数据库文件扩展名
            string db_backup_path = Backup_Path.Text + DateTime.Now.ToString("yyyy-MM") + "/";//生成备份路径
            // Backups go into a per-month folder under Backup_Path with a day-hour-minute-second
            // name, e.g. "/backup/" gives "/backup/<yyyy-MM>/<ddHHmmss>.mdb"; Backup_Path must end
            // with "/" to form a separate folder.
            string backup_Path = db_backup_path + DateTime.Now.ToString("ddHHmmss") + "." + ht;//真正备份
            string mp = Server.MapPath(backup_Path);
            if (!Directory.Exists(Server.MapPath(db_backup_path)))
            {
                Directory.CreateDirectory(Server.MapPath(db_backup_path));
            }

            if (File.Exists(db_path))
            {
                // File.Copy without overwrite throws if a file with the same name exists, which
                // happens with two backups in the same second.
                File.Copy(db_path, mp);
                FileInfo fileInfo = new FileInfo(mp);
                // Bytes to megabytes: 3,145,728 bytes give 3.00, stored as "3.00M".
                double fileSize = fileInfo.Length / 1024.0 / 1024.0;
                Add_Data(0, backup_Path, fileSize.ToString("F2") + "M");
                Response.Write("<script language=javascript>alert('备份成功');window.location.href=window.location.href;</script>");
                Response.End();
            }
            else
            {
                Response.Write("<script language=javascript>alert('找不到源文件');window.location.href=window.location.href;</script>");
                Response.End();

            }
        }
        //SqlServer数据库备份
        public void Sql_Backup()
        {
            string db_backup_path = Backup_Path.Text + DateTime.Now.ToString("yyyy-MM") + "/";//生成备份路径
            string backup_Path = db_backup_path + DateTime.Now.ToString("ddHHmmss") + ".bak";//真正备份
            string mp = Server.MapPath(backup_Path);
            // The database name is taken from the third ';'-separated part of the SqlConnection
            // setting, which must therefore be "Initial Catalog=..."; lower-casing lets the
            // replace match any casing.
            string[] connets = ConfigurationManager.AppSettings["SqlConnection"].ToString().ToLower().Split(';');
            string db_name = connets[2].Replace("initial catalog=", "");//获取当前数据库名称
            string sm;
            if (!Directory.Exists(Server.MapPath(db_backup_path)))
            {
                Directory.CreateDirectory(Server.MapPath(db_backup_path));
            }
            try
            {
                // Closing brackets in the name are doubled inside [ ], and single quotes in the
                // path are doubled inside the literal. The path is the web server's mapped path,
                // yet SQL Server writes the file, so the location must be reachable from the
                // database server.
                sm = "backup DataBase [" + db_name.Trim().Replace("]", "]]") + "] to disk = '" + mp.Replace("'", "''") + "'";
                OleDbConnection conn = new OleDbConnection(constr);
                conn.Open();
                OleDbCommand command = new OleDbCommand(sm, conn);
                command.ExecuteNonQuery();
                conn.Close();
                //获得备份数据库大小
                FileInfo fileInfo = new FileInfo(mp);
                double fileSize = fileInfo.Length / 1024.0 / 1024.0;
                Add_Data(1, backup_Path, fileSize.ToString("F2") + "M");
                Response.Write("<script language=javascript>alert('备份成功');window.location.href=window.location.href;</script>");
                Response.End();
            }
            catch (System.Threading.ThreadAbortException)
            {
                throw;
            }
            catch
            {
                Response.Write("<script language=javascript>alert('备份失败，请重新操作。');window.location.href=window.location.href;</script>");
                Response.End();
            }

        }
        //数据库备份
        public void Data_Backup(Object src, EventArgs e)
        {
            string MyDbType = System.Configuration.ConfigurationManager.AppSettings["DbType"].ToString();
            if (MyDbType == "0")
            {
                Access_Backup();

            }
            else
            {
                Sql_Backup();
            }
        }
        //保存备份数据到数据库
        public void Add_Data(int Db_type, string Db_path, string FileSize)
        {
            string sqlStr;
            // db_type is an int, so it is written into the SQL text directly; path and size go in
            // as positional parameters.
            sqlStr = "insert into db_backup(db_type,db_path,db_size) values(" + Db_type + ",?,?)";//插入
            OleDbConnection conn = new OleDbConnection(constr);
            conn.Open();
            OleDbCommand command = new OleDbCommand(sqlStr, conn);
            command.Parameters.AddWithValue("@db_path", Db_path);
            command.Parameters.AddWithValue("@db_size", FileSize);
            command.ExecuteNonQuery();
            conn.Close();
        }
        //删除备份
        public void Data_Cancel(Object src, CommandEventArgs e)
        {
            // The delete button carries the stored backup path as its CommandName, which
            // identifies both the row and the file.
            string path = e.CommandName;
            string sqlStr;
            sqlStr = "delete from db_backup where db_path=?";
            OleDbConnection conn = new OleDbConnection(constr);
            conn.Open();
            OleDbCommand command = new OleDbCommand(sqlStr, conn);
            command.Parameters.AddWithValue("@db_path", path);
            command.ExecuteNonQuery();
            conn.Close();
            //删除文件
            if (File.Exists(Server.MapPath(path)))
            {
                File.Delete(Server.MapPath(path));
            }

            // Rebinding reloads the list so the removed entry disappears in the same response.
            Data_Bind();

        }
        //删除弹出确认
        public void Data_Bound(Object src, RepeaterItemEventArgs e)
        {
            // Header and footer rows have no Cancel button, so only data rows get the prompt; if
            // confirm returns false, the postback is cancelled.
            if (e.Item.ItemType == ListItemType.Item || e.Item.ItemType == ListItemType.AlternatingItem)
            {
                LinkButton deleteBtn = (LinkButton)e.Item.FindControl("Cancel");
                deleteBtn.Attributes.Add("onclick", "return confirm('确定删除吗?');");
            }
        }

        //备份类型名称
        public string Get_BackType(string Type)
        {
            // db_type "0" is labelled as an Access backup, and every other value as a SQL backup
            // file.
            if (Type == "0")
            {
                return "Access备份";
            }
            else
            {
                return "sql备份文件";
            }
        }
        //字符判断
        public bool IsNum(string str)
        {
            // Only non-empty strings of ASCII digits pass.
            string strNum = "0123456789";
            if ((str == "") || (str == null))
            {
                return false;
            }
            for (int i = 0; i < str.Length; i++)
            {
                if (strNum.IndexOf(str[i]) == -1)
                {
                    return false;
                }
            }
            return true;
        }
    }
}
