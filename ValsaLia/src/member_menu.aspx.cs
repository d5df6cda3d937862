/*
 * An ASP.NET page that lists, adds, edits and deletes rows of the pa_member_menu table over one
 * OleDb connection. Page_Load first runs the Master_Valicate check, reads the SiteId cookie and
 * builds the connection. A first request fills the Repeater through data_load. A postback opens
 * the connection and dispatches on the posted "act" field to data_update, data_delete or pdelete.
 * Data_Add handles the add form, and each write path closes the connection, saves a Log entry,
 * writes a script that reloads the page and ends the response.
 */
using System;
using System.IO;
using System.Data.OleDb;
using System.Web.UI;
using System.Web;
using System.Web.UI.WebControls;
using System.Text;
using System.Data;
using ValsaLia;
using System.Configuration;
namespace ValsaLia
{
    public class member_menu : System.Web.UI.Page
    {
        protected  Repeater DL_1;
        protected  Label LblErr;
        protected  TextBox Add_Name;
        protected  TextBox Add_xuhao;
        protected  DropDownList Add_Style;
        /// <summary>
        /// Built in Page_Load and shared by every method; each path opens and closes it itself.
        /// </summary>
        private OleDbConnection Conn;
        /// <summary>
        /// Row count from the last data_load, also used to prefill the next sort number.
        /// </summary>
        protected  int ListCounts;
        private int siteid;
        private string user_name;
        private string chenkresult;
        protected void Page_Load(object src, EventArgs e)
        {
            Master_Valicate checkuser = new Master_Valicate();
            checkuser.Master_Check();
            user_name = checkuser._UserName;
            // int.Parse throws if the cookie value is not a number, so the page needs SiteId set
            // before it loads.
            siteid = int.Parse(Request.Cookies["SiteId"].Value);
            if (ConfigurationManager.AppSettings["DbType"].ToString() == "1")
            {
                chenkresult = "N";
            }
            Conn database = new Conn(); Conn = database.OleDbConn();
            // On postback the list is not rebound, so data_update reads the edited text boxes from
            // the Repeater items restored from view state.
            if (!(this.Page.IsPostBack))
            {
                data_load();
            }
            else
            {
                LblErr.Text = "";
                // Opened once for all three actions. Each action closes it and calls Response.End,
                // so the Close below only runs when act is missing or unrecognised.
                Conn.Open();
                if (Request.Form["act"] != null)
                {
                    string action = Request.Form["act"];
                    switch (action)
                    {
                        case "delete":
                            data_delete();
                            break;
                        case "pdelete":
                            pdelete();
                            break;
                        case "update":
                            data_update();
                            break;
                    }
                }
                Conn.Close();
            }
        }
        private void data_load()
        {
            DataSet DS = new DataSet();
            string sqlstr = "select * from pa_member_menu order by xuhao";
            OleDbDataAdapter myCommand = new OleDbDataAdapter(sqlstr, Conn);
            myCommand.Fill(DS, "tb");
            Conn.Close();
            ListCounts = (DS.Tables["tb"]).Rows.Count;
            // Suggests the next position, e.g. with 5 rows the add box shows 6.
            Add_xuhao.Text = (ListCounts + 1).ToString();
            DL_1.DataSource = DS.Tables["tb"].DefaultView;
            DL_1.DataBind();
        }
        private void data_update()
        {
            int i;
            string xuhao_st;
            // Wrapping the list in commas makes IndexOf match whole ids. For ids "3,12" the string
            // is ",3,12,", so id 2 looks for ",2," and is not matched even though 12 contains 2.
            string ii = "," + Request.Form["ids"] + ",";
            int s = 0;
            string oldcontent = "";
            // Page_Load has normally opened it already; the check avoids opening an open
            // connection.
            if (Conn.State != ConnectionState.Open)
            {
                Conn.Open();
            }
            for (s = 0; s < DL_1.Items.Count; s++)
            {
                int id = int.Parse(((Label)DL_1.Items[s].FindControl("Lb_id")).Text);
                if (ii.IndexOf("," + id + ",") >= 0)
                {
                    string name = ((TextBox)DL_1.Items[s].FindControl("Tb_name")).Text.Trim();
            
                        xuhao_st = ((TextBox)DL_1.Items[s].FindControl("Tb_xuhao")).Text.Trim();
                    // An empty or non-digit sort number is saved as 0.
                    if (VaildInt(xuhao_st))
                    {
                        i = int.Parse(xuhao_st);
                    }
                    else
                    {
                        i = 0;
                    }
                    // OleDb binds ? placeholders by position, so the parameters must be added in
                    // the order name, xuhao, id; their names are ignored.
                    string sql_str = "update pa_member_menu set name=?,xuhao=? where id=?";
                    OleDbCommand Command = new OleDbCommand(sql_str, Conn);
                    Command.Parameters.AddWithValue("@name", name);
                    Command.Parameters.AddWithValue("@xuhao", i);
                    Command.Parameters.AddWithValue("@id", id);
                    Command.ExecuteNonQuery();
                   
                }
            }
            Conn.Close();
            Log b=new Log();
            b.Save(siteid,1,"edit",1,user_name,"更新会员菜单列表"+oldcontent);
            // Reassigning location.href reloads the page as a GET, so the list is rebound with the
            // new values.
            Response.Write("<script type='text/javascript'>alert('提交成功!');location.href=location.href</script>");
            Response.End(); 
        }
        /// <summary>
        /// Runs as a control event after Page_Load. It only gets here when no act field was posted,
        /// because otherwise the action ends the response first.
        /// </summary>
        protected void Data_Add(object sender, EventArgs e)
        {
            string name=Add_Name.Text.Trim();
            int xuhao;
            // An empty name only shows the error in LblErr and writes nothing.
            if (name == "")
            {
                LblErr.Text = "<font color=#ff0000>错误：</font>请填写菜单名称";
                return;
            }
            if (VaildInt(Add_xuhao.Text.Trim()))
            {
                xuhao = int.Parse(Add_xuhao.Text.Trim());
            }
            else
            {
                xuhao = 0;
            }
            string query = "Insert into  pa_member_menu(site_id,name,xuhao,username) values(?,?,?,?)";
            Conn.Open();
            OleDbCommand Command = new OleDbCommand(query, Conn);
            Command.Parameters.AddWithValue("@site_id", siteid);
            Command.Parameters.AddWithValue("@name", name);
            Command.Parameters.AddWithValue("@xuhao", xuhao);
            // A null user name is stored as an empty string.
            Command.Parameters.AddWithValue("@username", user_name ?? "");
            Command.ExecuteNonQuery();
            Conn.Close();
            Log b=new Log();
            b.Save(int.Parse(Request.Cookies["SiteId"].Value),1,"add",1,user_name,"增加会员菜单("+name+")");
            Response.Write("<script type='text/javascript'>alert('增加成功!');location.href=location.href</script>");
            Response.End();         
        }
        /// <summary>
        /// Removes the row and its control file, e.g. id 7 deletes /e/member/m_7.ascx if present.
        /// The caller must have Conn open.
        /// </summary>
        private void deletepage(int id)
        {
            string sql_str = "delete from pa_member_menu where id=" + id;
            OleDbCommand Command = new OleDbCommand(sql_str,Conn);
            Command.ExecuteNonQuery();
            string DelPath = Server.MapPath("/e/member/m_" + id+".ascx");
            if (File.Exists(DelPath))
            {
                File.Delete(DelPath);
            }
        }
        private void data_delete()
        {
            int id;
            bool isExit = false;
            // The ids field must be all digits; anything else becomes 0 and is rejected below with
            // an alert.
            if (VaildInt(Request.Form["ids"]))
            {
                id = int.Parse(Request.Form["ids"]);
            }
            else
            {
                id = 0;
            }
            if (!(id == 0))
            {
                isExit = true;
            }
            if (isExit != true)
            {
                Conn.Close();
                Response.Write("<script type='text/javascript'>alert('无效id!');location.href=location.href</script>");
                Response.End();
                return;
            }
            // Used only in the log text.
            string delname = Request.Form["delname"];


            deletepage(id);
          
            Conn.Close();
            
            Log b=new Log();
            b.Save(int.Parse(Request.Cookies["SiteId"].Value),1,"delete",1,user_name,"删除会员菜单(" +delname+ ")");
            Response.Write("<script language=javascript>location.href=location.href;</script>");
            Response.End();
        }
        private void pdelete()
        {
            string[] str;
            // An empty ids field is rejected with an alert and nothing is deleted.
            if (Request.Form["ids"] == "")
            {
                Conn.Close();
                Response.Write("<script type='text/javascript'>alert('无效ids!');location.href=location.href</script>");
                Response.End();
                return;
            }
            string ids = Request.Form["ids"];
            // Each piece is checked separately, e.g. "4,x,9" deletes 4 and 9 and skips x. Empty
            // pieces from a trailing comma fail VaildInt and are skipped.
            str = ids.Split(new Char[] { ',' });
            for (int i = 0; i < str.Length; i++)
            {
                if (VaildInt(str[i]))
                {
                    deletepage(int.Parse(str[i]));
                }
            }
            Conn.Close();
            Log b=new Log();
            b.Save(int.Parse(Request.Cookies["SiteId"].Value),1,"delete",1,user_name,"批量删除会员菜单");
            Response.Write("<script language=javascript>location.href=location.href;</script>");
            Response.End();
        }
        /// <summary>
        /// Header, footer and separator items return at once; data items need no extra work here.
        /// </summary>
        protected void Data_Bound(Object sender, RepeaterItemEventArgs e)
        {
            if (e.Item.ItemType != ListItemType.Item && e.Item.ItemType != ListItemType.AlternatingItem)
            {
                return;
            }
        }
        /// <summary>
        /// Doubles single quotes for use inside SQL string literals, e.g. "it's" becomes "it''s";
        /// null or empty input gives "".
        /// </summary>
        private string dataencode(string str)
        {
            string restr;
            if ((!(string.IsNullOrEmpty(str))))
            {
                str = str.Replace("'", "''");
                str = str.Replace("\"", "\"");
                restr = str;
            }
            else
            {
                restr = "";
            }
            return restr;
        }
        /// <summary>
        /// True only for a non-empty string made entirely of the characters 0 to 9. "-3", "+3", "
        /// 3" and "" all give false. A digit string larger than int.MaxValue still passes, and the
        /// later int.Parse then throws OverflowException.
        /// </summary>
        private bool VaildInt(string str)
        {
            string VaildChar = "0123456789";
            bool result;
            
            if ((!(string.IsNullOrEmpty(str))))
            {
                for (int j = 0; j < str.Length; j++)
                {
                    if ((VaildChar.IndexOf(str[j]) == -1))
                    {
                        result = false;
                        return result;
                    }
                }
                result = true;
            }
            else
            {
                result = false;
            }
            
            return result;
        }
    }
}
