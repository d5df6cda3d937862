/*
 * Admin page that edits the content text of one lanmu3 row, chosen by the id query value.
 * Data_Bind fills the Content box on first load only, so a postback keeps the typed text.
 * Data_Update saves that text through a DataSet and a command builder, then reloads the page with
 * an alert.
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

  public class lanmu_3_introduct : System.Web.UI.Page
  {
    //*****************以下为控件声明部分*************************
    public TextBox Content;
    public DropDownList DLlanmu1;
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
    //数据修改
    public void Data_Update(Object src, EventArgs e)
    {

      int id = int.Parse(Request.QueryString["id"]);
      string content = Content.Text;

      String selectCommand = "select * from lanmu3  where id=" + id;
      OleDbConnection myConnection = new OleDbConnection(new Conn().Constr());
      myConnection.Open();
      DataSet myDataSet = new DataSet();
      OleDbDataAdapter myCommand = new OleDbDataAdapter(selectCommand, myConnection);
      // The builder generates the UPDATE from this select * query, so the table's key must be
      // among the selected columns.
      OleDbCommandBuilder myCommandBuilder = new OleDbCommandBuilder(myCommand);
      myCommand.Fill(myDataSet, "table1");
      // If no row matches, nothing is written, yet the success alert is still sent.
      if (myDataSet.Tables["table1"].Rows.Count > 0)
      {
        DataRow myRow;
        myRow = myDataSet.Tables["table1"].Rows[0];


        myRow["content"] = content;

        myCommand.Update(myDataSet, "table1");
      }
      myConnection.Close();

      Response.Write("<script language=javascript>alert('提交成功');location.href=location.href</script>");
      Response.End();
    }
    //数值绑定
    public void Data_Bind()
    {
      OleDbConnection myConnection = new OleDbConnection(new Conn().Constr());
      
      int id = int.Parse(Request.QueryString["id"]);
      String queryString = "select * from lanmu3 where id=" + id;
      OleDbCommand myCommand = new OleDbCommand(queryString, myConnection);
      // The command's connection is myConnection, so this opens and later closes the same object;
      // the second Close below has no further effect.
      myCommand.Connection.Open();
      OleDbDataReader myReader = myCommand.ExecuteReader();
      if (myReader.Read())
      {
        Content.Text = myReader["content"].ToString();
      }
      myCommand.Connection.Close();
      myConnection.Close();
    }
  }
}
