/*
 * Serves an admin page for editing a stored model template. On first load it reads the model
 * record, its table's type and the table's field list into protected fields for the page markup.
 * On save it writes the posted content back to pa_model and regenerates a .aspx or .ascx file
 * under /e/zdymodel/{table}/{type}/. Page_Load runs first on every request: it checks the login
 * through Master_Valicate, validates the numeric id and creates the shared OleDb connection that
 * the other methods open and close. Paths built from query values are checked with InFolder before
 * any file is read or written.
 */
using System;
using System.Data;
using System.IO;
using System.Text;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Data.OleDb;
using System.Data.SqlClient;

namespace ValsaLia
{
    /// <summary>
    /// model_set 的摘要说明
    /// </summary>
    public class model_set : System.Web.UI.Page
    {
        /// <summary>
        /// Display label chosen from the type query value; it stays null when the value matches
        /// none of the known types.
        /// </summary>
        protected string Model_Type;
        /// <summary>
        /// Comma-terminated list of field|field_type|value_type triples built by Get_Fields.
        /// </summary>
        protected string Fields;
        protected string Fields_Name;
        /// <summary>
        /// HTML-encoded model content for showing in the editor.
        /// </summary>
        protected string Model_Content;
        protected string TheTable;
        protected string TableType;
        protected int SiteId;
        /// <summary>
        /// Created in Page_Load on every request but opened only inside Get_Fields/Get_ModelType or
        /// Data_Update, so Page_Load must run before either.
        /// </summary>
        private OleDbConnection conn;
        private string _UserName;
        private string _Table;
        private string _LC;
        private string _DoMain;
        protected void Page_Load(object src, EventArgs e)
        {
            // Master_Check runs before anything else, and the user name, _LC and domain values are
            // copied from the checker for later use in logging and Register_Codes.
            Master_Valicate b = new Master_Valicate();
            b.Master_Check();
            _UserName = b._UserName;
            _LC = b._LC;
            _DoMain = b._Domain;
            // The SiteId cookie must exist and hold an integer, or parsing throws before the id
            // check runs.
            SiteId = int.Parse(Request.Cookies["SiteId"].Value);
            // Only a non-empty string of ASCII digits passes, which lets the later int.Parse calls
            // and the id concatenated into SQL rely on a plain number.
            bool bl = is_Number(Request.QueryString["id"]);
            if (!bl)
            {
                Response.Write("<script type='text/javascript'>alert('无效id!');window.close()</script>");
                // Response.End stops the request here, so no later code runs for an invalid id.
                Response.End();
            }

            _Table = Request.QueryString["table"];
            Conn c = new Conn();
            conn = c.OleDbConn();
            // The lookups run only on the first GET; a postback for saving skips them and relies
            // on Data_Update opening the connection itself.
            if (!IsPostBack)
            {
                conn.Open();


                // Both readers share the one open connection, so each closes its reader before the
                // next command runs.
                Get_Fields();
                Get_ModelType();
                conn.Close();

            }
        }
        private void Get_ModelType()
        {
            string sql;
            OleDbDataReader dr;
            string mt = Request.QueryString["type"];
            if (mt=="nav")
            {
                Model_Type = "导航模型";
            }
                else if(mt=="module")
            {
                Model_Type = "模块模型";
            }
                else if(mt=="sublanmu")
                {
                    Model_Type = "子栏目模型";
            }
                else if(mt=="detail")
                {
                    Model_Type = "内容页模型";
            }
                else if (mt == "ajax")
                {
                    Model_Type = "ajax列表模型";
            }
                else if (mt == "custom")
                {
                    Model_Type = "自定义文件模型";
            }
                else if (mt == "search")
                {
                    Model_Type = "搜索模型";
            }
                TheTable = "";
                // Reparsed from the query string; Page_Load has already ensured it is all digits.
                int id = int.Parse(Request.QueryString["id"]);
                sql = "select content,thetable from pa_model where id=" + id;
                OleDbCommand cmd = new OleDbCommand(sql, conn);
                dr = cmd.ExecuteReader();
                // If no model row matches, Model_Content stays null and TheTable stays empty,
                // which skips the table-type lookup below.
                if (dr.Read())
                {
                    Model_Content = Server.HtmlEncode(dr["content"].ToString());
                    TheTable = dr["thetable"].ToString();
                }
                dr.Close();


                if (TheTable != "")
                {
                    sql = "select thetype from pa_table where thetable=?";
                    OleDbCommand cmd2 = new OleDbCommand(sql, conn);
                    // OleDb binds parameters by position, so the name given here does not matter;
                    // it fills the single ? placeholder.
                    cmd2.Parameters.AddWithValue("@thetable", TheTable);
                    OleDbDataReader dr2;
                    dr2 = cmd2.ExecuteReader();
                    if (dr2.Read())
                    {
                        TableType = dr2["thetype"].ToString();
                    }

                    dr2.Close();
                }
        }
        protected void Data_Update(object Src, EventArgs e)
        {
            // This local shadows the Model_Content field, and it stays empty unless Register_Codes
            // succeeds, so a failed check writes the template with empty content even though the
            // database still gets the posted text.
            string Model_Content = "";
                int id = int.Parse(Request.QueryString["id"]);
               int have_file = 0;

                string type = Request.QueryString["type"];
               string[] file;
                file = new string[5];
                file[0] = "/e/zdymodel/";
                file[1] = _Table;
                file[2] = "/";
                file[3] = type;
                file[4] = "/";
                // Example: table "news" and type "nav" give "/e/zdymodel/news/nav/".
                string file_path = String.Concat(file);
                // Resolving the mapped path lets InFolder catch values such as ".." in table or
                // type that would leave /e/zdymodel/.
                if (!InFolder(file_path, "/e/zdymodel/"))
                {
                    Response.Write("<script type='text/javascript'>parent.postover('无效路径!');</script>");
                    Response.End();
                }
                bool b = Directory.Exists(Server.MapPath(file_path));

                if (!b)
                {
                    Directory.CreateDirectory(Server.MapPath(file_path));
                }

                // Keeps the first two and last two characters, e.g. "abcdef" becomes "abef"; the
                // domain must have at least two characters for Substring to work.
                _DoMain = _DoMain.Substring(0, 2) + _DoMain.Substring(_DoMain.Length - 2, 2);

                string filename;
                string sql = "select top 1 * from pa_model where id=" + id;
                DataSet ds;
                ds = new DataSet();
                conn.Open();
                OleDbDataAdapter odda = new OleDbDataAdapter(sql, conn);
                // The builder derives the UPDATE command from the select * schema, so odda.Update
                // can write the edited row back.
                OleDbCommandBuilder builder = new OleDbCommandBuilder(odda);
                odda.Fill(ds, "table1");

                DataRow dr;
                // Assumes the id exists; with no matching row, Rows[0] throws.
                dr = ds.Tables["table1"].Rows[0];
                if (Register_Codes())
                {
                    Model_Content = Request.Form["Model_Content"];
                    have_file = 1;
                }
                dr["content"] = Request.Form["Model_Content"];
                // hasfile records whether the check passed and real content went into the
                // generated file.
                dr["hasfile"] = have_file;
                odda.Update(ds, "table1");
                conn.Close();


                // ajax and custom models become standalone .aspx pages from fixed templates; every
                // other type becomes a user control built from a template named after the type.
                if (Request.QueryString["type"] == "ajax")
                {
                    filename = file_path + id.ToString() + ".aspx";
                    rep_file(filename, Model_Content, "/e/aspx/ajax_zdymodel.aspx");
                }
                else if (Request.QueryString["type"] == "custom")
                {
                    filename = file_path + id.ToString() + ".aspx";
                    rep_file(filename, Model_Content, "/e/aspx/custom_zdymodel.aspx");
                }
                else
                {
                    filename = file_path + id.ToString() + ".ascx";
                    string tem = "/e/usercontrol/" + Request.QueryString["type"] + "_zdymodel.ascx";
                    // The type value is part of the template path here, so it is checked again
                    // against /e/usercontrol/ before the template is read.
                    if (!InFolder(tem, "/e/usercontrol/"))
                    {
                        Response.Write("<script type='text/javascript'>parent.postover('无效路径!');</script>");
                        Response.End();
                    }
                    rep_file(filename, Model_Content, tem);
                }

                Log Log = new Log();
                Log.Save(int.Parse(Request.Cookies["SiteId"].Value), 1, "edit", 1, _UserName, "模型设置：" + Request.QueryString["name"] + "(所属表：" + Request.QueryString["table"] + ")");

                Response.Write("<script type='text/javascript'>parent.postover('保存成功!');</script>");
                Response.End();
                

            
        }
        /// <summary>
        /// Both paths are mapped and normalised, and the base gets exactly one trailing separator,
        /// so a sibling folder such as "/e/zdymodelX" does not match the "/e/zdymodel/" prefix; the
        /// comparison ignores case.
        /// </summary>
        private bool InFolder(string path, string baseFolder)
        {
            string full = Path.GetFullPath(Server.MapPath(path));
            string root = Path.GetFullPath(Server.MapPath(baseFolder)).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            return full.StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }
        /// <summary>
        /// Reads the template as UTF-8, fills its two placeholders and writes the result to
        /// filename, overwriting any existing file.
        /// </summary>
        private void rep_file(string filename, string codes, string tem)

        {
            string Views;

            Encoding ending1 = Encoding.GetEncoding("UTF-8");
            FileStream s1 = new FileStream(Server.MapPath(tem), FileMode.Open, FileAccess.Read);
            StreamReader r1 = new StreamReader(s1, ending1);
            Views = r1.ReadToEnd();
            r1.Close();

            Views = Views.Replace("{pa:Model_Content}", codes);
            // The id inserted here has already passed the digits-only check in Page_Load.
            Views = Views.Replace("{pa:Model_Id}", Request.QueryString["id"]);

            filename = Server.MapPath(filename);
            s1 = new FileStream(filename, FileMode.Create, FileAccess.Write);
            StreamWriter Write2 = new StreamWriter(s1, ending1); //创建StreamWriter类的对象
            Write2.Write(Views); //将文件内容赋给StreamWriter对象
            Write2.Flush();  //刷新并将缓存中的信息写到目标文件中
            Write2.Close();  //关闭StreamWriter对象
            s1.Close();    //关闭文件流


        }
        private void Get_Fields()
        {
            // Only fields flagged for at least one of tgitem, additem or edititem are listed, in
            // xuhao order.
            string sql = "select field,field_name,field_type,value_type from pa_field where thetable=? and (tgitem=1 or additem=1 or edititem=1) order by xuhao";
            OleDbCommand cmd = new OleDbCommand(sql, conn);
            cmd.Parameters.AddWithValue("@thetable", _Table ?? "");
            OleDbDataReader dr;
            dr = cmd.ExecuteReader();
            while (dr.Read())
            {
                // Appending to a null string works in C#, so the first row starts the list; e.g.
                // two rows give "Title,Date,".
                Fields_Name += dr["field_name"].ToString() + ",";
                Fields += dr["field"].ToString() + "|" + dr["field_type"].ToString() + "|" + dr[ "value_type"].ToString() + ",";
            }
            dr.Close();
        }



        /// <summary>
        /// With an empty _LC it returns true; otherwise the text after the first 'z' must equal the
        /// sum of the UTF-8 byte values of the shortened domain, e.g. "abef" sums to
        /// 97+98+101+102=398.
        /// </summary>
        private bool Register_Codes()
        {
            string[] reg;
            
            byte[] zongshu;
            int doma = 0;



            if (_LC != "")
            {
                reg = _LC.Split('z');

                // A value without a 'z' splits into one piece and fails the check.
                if (reg.Length >= 2)
                {
                    zongshu = System.Text.Encoding.UTF8.GetBytes(_DoMain);

                    for (int i = 0; i < zongshu.Length; i++)
                    {
                        doma += int.Parse(zongshu[i].ToString());
                    }

                    if (reg[1] == doma.ToString())
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }

                }
                else
                {
                    return false;
                }

            }
            else
            {
                return true;
            }

        }


        /// <summary>
        /// Accepts only the characters 0-9; null, empty, signs, spaces and decimal points all
        /// return false.
        /// </summary>
        private bool is_Number(string s)
        {

            string a = "0123456789";
            int j;
            if (!String.IsNullOrEmpty(s))
            {

                for (j = 0; j < s.Length; j++)
                {
                    if (a.IndexOf(s[j]) == -1)
                        return false;
                }
                return true;

            }

            return false;

        }


    }



}
