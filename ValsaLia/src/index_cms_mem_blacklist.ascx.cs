/*
 * Shows and saves the blacklist text of one member row in pa_member, keyed by the username the
 * host sets through _UserName. Page_Load opens a shared connection, then Save writes the posted
 * Content field back and reloads the page, or Mod_view reads the field into The_Content for the
 * markup. Get_Url builds links that keep the s query value.
 */
using System;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Data.OleDb;

namespace ValsaLia
{
    public partial class mem_blacklist : System.Web.UI.UserControl
    {
        protected string The_Content;
        string s, UserName, Sql;
        OleDbConnection Conn;
        OleDbCommand Cmd;
        /// <summary>
        /// Write-only; the host must set it before Page_Load, or both queries match an empty
        /// username.
        /// </summary>
        public string _UserName { set { UserName = value; } }
        protected void Page_Load(object sender, EventArgs e)
        {
            s = Request.QueryString["s"];
            Conn dataconn = new Conn();
            Conn = dataconn.OleDbConn();
            Conn.Open();

            // Only a post with Submit equal to save writes; any other request reads.
            if (Request.Form["Submit"] == "save")
            {
                Save();
            }
            else
            {
                Mod_view();
            }
            Conn.Close();
        }
        void Mod_view()
        {
            Sql = "select top 1 blacklist from pa_member where username=? order by id";
            Cmd = new OleDbCommand(Sql, Conn);
            Cmd.Parameters.AddWithValue("@username", UserName ?? "");
            OleDbDataReader Rs = (OleDbDataReader)Cmd.ExecuteReader(); if (Rs.Read())
            {
                // HTML-encoding keeps stored text from rendering as markup.
                The_Content = Server.HtmlEncode(Rs["blacklist"].ToString());
                Rs.Close();
            }
            else
            {
                Response.Write("<script type='text/javascript'>history.back()</script>");
                Response.End();
            }
        }
        void Save()
        {
            Sql = "select top 1 * from pa_member where username=?";
            OleDbDataAdapter Rs = new OleDbDataAdapter(Sql, Conn);
            Rs.SelectCommand.Parameters.AddWithValue("@username", UserName ?? "");
            // The command builder derives the UPDATE from this select.
            OleDbCommandBuilder Builder = new OleDbCommandBuilder(Rs); DataSet Ds = new DataSet();
            // With no matching row, Rows[0] throws.
            Rs.Fill(Ds, "tb"); DataRow Dr = Ds.Tables["tb"].Rows[0]; Dr["blacklist"] = Request.Form["Content"];
            Rs.Update(Ds, "tb");
            Response.Write("<script type='text/javascript'>alert('保存成功!');location.href=location.href</script>");
            Response.End();
        }
        protected string Get_Url(string Type)
        {
            // Example: s "a b" and Type "list" give index.aspx?s=a+b&type=list.
            string Url_Str = "index.aspx?s=" + HttpUtility.UrlEncode(s) + "&type=" + HttpUtility.UrlEncode(Type);
            return Url_Str;
        }
    }
}
