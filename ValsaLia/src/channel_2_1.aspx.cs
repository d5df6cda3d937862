/*
 * Admin edit form for one network row, identified by the id query value. After Master_Check, the
 * first request loads the row into the controls. On postback the controls keep the edited values,
 * and Data_Update writes them back through a data adapter. It then redirects to the list page for
 * the chosen province.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

namespace ValsaLia
{
    public class channel_2_1 : System.Web.UI.Page
    {
        public DropDownList Province;
        public TextBox Name;
        public TextBox City;
        public TextBox Content;
        public TextBox Xuhao;

        private OleDbConnection Conn;
        //绑定网页数据
        public void Page_Load(Object src, EventArgs e)
        {
            Valicate r = new Valicate();
            r.Master_Check(); //权限检查
            // Binding only on the first request keeps the user's edits in the controls during
            // postback instead of overwriting them from the database.
            if (!Page.IsPostBack)
            {
                Data_Bind();
            }
        }
        //绑定详细数据
        public void Data_Bind()
        {
            int Id = 0;
            if (IsNum(Request.QueryString["id"]))
            {
                Id = int.Parse(Request.QueryString["id"]);
            }
            else
            {
                Response.Write("<script>history.back();</script>");
                Response.End();
            }
            Conn = new OleDbConnection(new Conn().Constr());
            Conn.Open();
            string sqlStr = "select * from network where id=" + Id;

            OleDbCommand command = new OleDbCommand(sqlStr, Conn);
            OleDbDataReader reader = command.ExecuteReader();
            if (reader.Read())
            {
                Name.Text = reader["name"].ToString();
                // FindByValue returns null for an unknown province, and IndexOf(null) gives -1,
                // which leaves no item selected.
                Province.SelectedIndex = Province.Items.IndexOf(Province.Items.FindByValue(reader["province"].ToString()));
                City.Text = reader["city"].ToString();
                Content.Text = reader["content"].ToString();
                Xuhao.Text = reader["xuhao"].ToString();
                Conn.Close();
            }
            else
            {
                Conn.Close();
                Response.Write("<script>history.back();</script>");
                Response.End();
            }
        }
        //更新
        public void Data_Update(Object src, EventArgs e)
        {
            string name = Name.Text.Trim();
            string province = Province.SelectedItem.Value;
            string city = City.Text.Trim();
            string content = Content.Text;
            // xuhao must parse as an int; empty or non-numeric input throws before anything is
            // written.
            int xuhao = int.Parse(Xuhao.Text);

            // id is not checked again here; Data_Bind already rejected a non-numeric id on the
            // first request.
            int Id = int.Parse(Request.QueryString["id"]);
            string sqlStr = "select top 1 * from  network where id=" + Id;
            Conn = new OleDbConnection(new Conn().Constr());
            Conn.Open();
            DataSet ds = new DataSet();
            OleDbDataAdapter adapter = new OleDbDataAdapter(sqlStr, Conn);
            // The command builder generates the UPDATE from this select, which needs the table's
            // primary key among the selected columns.
            OleDbCommandBuilder builder = new OleDbCommandBuilder(adapter);
            adapter.Fill(ds, "table1");
            if (ds.Tables["table1"].Rows.Count > 0)
            {
                DataRow datarow = ds.Tables["table1"].Rows[0];
                datarow["xuhao"] = xuhao;
                datarow["name"] = name;
                datarow["province"] = province;
                datarow["city"] = city;
                datarow["content"] = content;
                //更新栏目
                adapter.Update(ds, "table1");
            }
            Conn.Close();
            Response.Write("<script>alert('修改成功');</script>");
            Response.Write("<script>location.href='channel_1.aspx?province=" + province + "'</script>");
            Response.End();
        }
        //数值类型判断
        public bool IsNum(string str)
        {
            string strNum = "0123456789";
            // Null is treated as empty; lower-casing leaves digits unchanged.
            string tempw = str == null ? "" : str.ToLower();
            if ((tempw == ""))
            {
                return false;
            }
            for (int i = 0; i < tempw.Length; i++)
            {
                if (strNum.IndexOf(tempw[i]) == -1)
                {
                    return false;
                }
            }
            return true;
        }
        public string ubb(string str)
        {
            // Turns plain text into HTML for display: "a b\r\nc" becomes "a&nbsp;b<br>c".
            str = str.Replace("\r\n", "<br>");
            str = str.Replace(" ", "&nbsp;");
            return str;
        }
    }
}
