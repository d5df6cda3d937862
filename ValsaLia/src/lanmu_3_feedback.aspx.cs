/*
 * Admin page for the feedback settings of one lanmu3 row, chosen by the id query value. Page_Load
 * runs the access check on every request. On first load, Data_Bind copies the four feedback
 * columns into two lists and two text boxes. Data_Update parses those controls back, writes them
 * in one UPDATE, and reloads the page with an alert so the saved values show again.
 */
namespace ValsaLia
{
  using System;
  using System.Web;
  using System.Web.UI;
  using System.Web.UI.WebControls;
  using System.Web.UI.HtmlControls;
  using System.Data.OleDb;
  public class lanmu_3_feedback : System.Web.UI.Page
  {
    //*****************以下为控件声明部分*************************
    public DropDownList Show_style;
    public DropDownList Show_check;
    public TextBox I_keyword;
    public TextBox Show_num;
    public void Page_Load(Object src, EventArgs e)
    {
      // The access check runs on every request; the connection string is loaded on the server
      // wherever a connection is opened.
      Valicate valicate = new Valicate();
      valicate.Master_Check();
      if (!IsPostBack)
      {
        Data_Bind();
      }
    }

    //********************数值绑定函数************************
    public void Data_Bind()
    {
      int id = int.Parse(Request.QueryString["id"]);
      String queryString = "select * from lanmu3 where id=" + id;
      OleDbConnection myConnection = new OleDbConnection(new Conn().Constr());
      myConnection.Open();
      OleDbCommand myCommand = new OleDbCommand(queryString, myConnection);
      OleDbDataReader myReader = myCommand.ExecuteReader();
      if (myReader.Read())
      {
        // A saved value missing from the list makes FindByValue return null, and IndexOf then
        // gives -1, which clears the selection.
        Show_style.SelectedIndex = Show_style.Items.IndexOf(Show_style.Items.FindByValue(myReader["feedback_show_style"].ToString()));
        Show_check.SelectedIndex = Show_check.Items.IndexOf(Show_check.Items.FindByValue(myReader["feedback_show_check"].ToString()));
        I_keyword.Text = myReader["feedback_i_keyword"].ToString();
        Show_num.Text = myReader["feedback_show_num"].ToString();
      }
      myConnection.Close();
    }
    //*******************修改****************************
    public void Data_Update(Object src, EventArgs e)
    {
      int id = int.Parse(Request.QueryString["id"]);
      int show_style=int.Parse(Show_style.SelectedItem.Value);
      int show_check=int.Parse(Show_check.SelectedItem.Value);
      // int.Parse throws on an empty or non-numeric count, so nothing is saved in that case.
      int show_num=int.Parse(Show_num.Text);
      // Trim removes spaces around the keyword before it is stored.
      string i_keyword=I_keyword.Text.Trim();

      String updateCmd = "update lanmu3 set feedback_show_style=" + show_style + ",feedback_show_check=" + show_check+ ",feedback_i_keyword=?,feedback_show_num=" + show_num + " where id=" + id;
      OleDbConnection myConnection = new OleDbConnection(new Conn().Constr());
      myConnection.Open();
      OleDbCommand myCommand = new OleDbCommand(updateCmd, myConnection);
      // The keyword is the only bound value; OleDb matches by position, so it fills the single "?"
      // placed at feedback_i_keyword.
      myCommand.Parameters.AddWithValue("?", i_keyword);
      myCommand.ExecuteNonQuery();

      myConnection.Close();
      Response.Write("<script language=javascript>alert('提交成功');location.href=location.href</script>");
      Response.End();
    }
    //*************************以下为常用函数********************/
    //判断字符串是否为数字型
    public bool IsNum(string str)
    {
      // Returns true only for a non-empty run of ASCII digits; null and "" both give false, and
      // "12a" fails at the letter.
      if (str == "" || str == null) return false;
      else
      {
        string digit = "0123456789";
        string lower = str.ToLower();
        for (int i = 0; i < lower.Length; i++)
        {
          if (digit.IndexOf(lower[i]) == -1) return false;
        }
      }
      return true;
    }
    //******************以上为常用函数*******************************
  }
}
