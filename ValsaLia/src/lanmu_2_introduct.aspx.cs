/*
 * Admin page that loads and saves the introduct_content text of one lanmu2 row, chosen by the
 * lanmu2id query value. Page_Load runs the access check on every request. It fills the Content box
 * from the database only on the first load, so a postback keeps the edited text for Data_Update.
 * Data_Update writes that text back through a DataSet and a command builder, then reloads the page
 * with a script alert.
 */
namespace ValsaLia
{
  using System;
  using System.Data;
  using System.Web;
  using System.Web.UI;
  using System.Web.UI.WebControls;
  using System.Web.UI.HtmlControls;
  using System.Data.OleDb;
  public class lanmu_2_introduct : System.Web.UI.Page
  {
    public TextBox Content;
    public void Page_Load(Object src, EventArgs e)
    {
      // Master_Check runs on every request; the connection string is loaded on the server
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
      // int.Parse throws if lanmu2id is missing or is not a whole number, so the page fails
      // instead of showing an empty row.
      int lanmu2id = int.Parse(Request.QueryString["lanmu2id"]);
      String queryString = "select * from lanmu2 where id=" + lanmu2id;
      OleDbConnection myConnection = new OleDbConnection(new Conn().Constr());
      myConnection.Open();
      OleDbCommand myCommand = new OleDbCommand(queryString, myConnection);
      OleDbDataReader myReader = myCommand.ExecuteReader();
      // When no row matches, the text box keeps its markup default.
      if (myReader.Read())
      {
        Content.Text = myReader["introduct_content"].ToString();
      }
      myConnection.Close();
    }
    //*******************修改****************************
    public void Data_Update(Object src, EventArgs e)
    {
      string content=Content.Text;

      int lanmu2id = int.Parse(Request.QueryString["lanmu2id"]);
      String selectCommand = "select * from  lanmu2  where id=" + lanmu2id;
      OleDbConnection myConnection = new OleDbConnection(new Conn().Constr());
      myConnection.Open();
      DataSet myDataSet = new DataSet();
      OleDbDataAdapter myCommand = new OleDbDataAdapter(selectCommand, myConnection);
      // The builder derives the UPDATE from this select, so the selected columns must include the
      // table's primary key or a unique column.
      OleDbCommandBuilder myCommandBuilder = new OleDbCommandBuilder(myCommand);
      myCommand.Fill(myDataSet, "table1");
      // A missing id skips the write, but the success alert below is still sent.
      if (myDataSet.Tables["table1"].Rows.Count > 0)
      {
        DataRow myRow;
        myRow = myDataSet.Tables["table1"].Rows[0];
        
        myRow["introduct_content"] = content;
        
        myCommand.Update(myDataSet, "table1");
      }
      myConnection.Close();
      // Setting location.href reloads the page, so Data_Bind shows the saved text; Response.End
      // stops any further output.
      Response.Write("<script language=javascript>alert('提交成功');location.href=location.href</script>");
      Response.End();
    }
    //*************************以下为常用函数********************/
    //判断字符串是否为数字型
    public bool IsNum(string str)
    {
      // Only ASCII digits count: "42" gives true, while "-4", "4.2" and null give false.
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
