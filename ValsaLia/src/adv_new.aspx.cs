/*
 * Reads the first adv row by id into two public strings for the page markup, opening the
 * connection only around that single read in Page_Load. Double quotes in the content are replaced
 * with single quotes, so Adv1_content never contains a double quote.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Data.OleDb;

namespace ValsaLia
{
    public class adv_new : System.Web.UI.Page
    {
        public string Adv1_title;
        public string Adv1_content;
        OleDbConnection conn;
        public void Page_Load(Object sender, EventArgs e)
        {
            Conn myconn = new Conn();
            string constr = myconn.Constr();
            conn = new OleDbConnection(constr);
            conn.Open();
            Get_Value();
            conn.Close();
        }
        public void Get_Value()
        {
            string sql = "select top 1 * from adv order by id";
            OleDbCommand com = new OleDbCommand(sql, conn);
            OleDbDataReader dr=com.ExecuteReader();
            // When the table is empty, both strings stay null.
            if (dr.Read())
            {
                Adv1_title = dr["adv1_title"].ToString();
                Adv1_content = dr["adv1_content"].ToString().Replace("\"", "'");
            }
        }
    }
}
