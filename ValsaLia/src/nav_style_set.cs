/*
 * Admin page that edits the five nav style strings of one style row, chosen by the id query value.
 * On first load, Data_Bind copies the row's columns into the text boxes. Data_Update reloads the
 * same row through an adapter with a command builder, writes back the trimmed box values cut to
 * 200 characters, and reloads the page with a script.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Data;
using System.Data.OleDb;
namespace ValsaLia
{
	  public class nav_style_set : System.Web.UI.Page
    {
        public System.Web.UI.WebControls. TextBox     Nav_box_style;
public System.Web.UI.WebControls. TextBox     Nav_title_style;
public System.Web.UI.WebControls. TextBox    Nav_content_style;
public System.Web.UI.WebControls. TextBox    Nav_list_style;
public System.Web.UI.WebControls. TextBox    Nav_pic_style;
private string constr;



public void Page_Load(Object src, EventArgs e)
{
	Valicate power=new Valicate(); 
	power.Master_Check();
	Conn g=new Conn();
	constr=g.Constr();
	if(!this.Page.IsPostBack)
	{
		Data_Bind();

	}
}
public void Data_Bind()
{
// int.Parse requires id to be an integer string, so the query only ever receives the parsed
// number.
int Id=int.Parse(Request.QueryString["id"]);
 string StrSql="select * from style where Id="+Id;

OleDbConnection conn = new System.Data.OleDb.OleDbConnection(constr);
   conn.Open();
   OleDbCommand objCommand = new OleDbCommand(StrSql, conn);
   OleDbDataReader objDataReader=objCommand.ExecuteReader();
// When no row matches, the boxes keep their markup defaults.
if(objDataReader.Read())
  {
  Nav_box_style.Text=objDataReader["nav_box_style"].ToString();
	      Nav_title_style.Text=objDataReader["nav_title_style"].ToString();
	 Nav_content_style.Text=objDataReader["nav_content_style"].ToString();
	 Nav_list_style.Text=objDataReader["nav_list_style"].ToString();
	 Nav_pic_style.Text=objDataReader["nav_pic_style"].ToString();
}
    conn.Close();
}
public void Data_Update(Object src, EventArgs e)
{
	int Id=int.Parse(Request.QueryString["id"]);
 string StrSql="select * from style where id="+Id;
OleDbConnection conn = new System.Data.OleDb.OleDbConnection(constr);
conn.Open();

DataSet objDataSet = new DataSet();
OleDbDataAdapter objCommand =new OleDbDataAdapter(StrSql,conn);
// The builder derives the UPDATE from this select, which needs the table's key among the selected
// columns.
OleDbCommandBuilder objCommandBuilder = new OleDbCommandBuilder(objCommand);
objCommand.Fill(objDataSet, "table1");
// When the id matches no row, nothing is written, but the success script below still runs.
if(objDataSet.Tables["table1"].Rows.Count>0)
   {
		DataRow objDataRow=objDataSet.Tables["table1"].Rows[0];
          objDataRow["nav_box_style"]=SubStr(Nav_box_style.Text.Trim());
	      objDataRow["nav_title_style"]=SubStr(Nav_title_style.Text.Trim());
		  objDataRow["nav_content_style"]=SubStr(Nav_content_style.Text.Trim());
		  objDataRow["nav_list_style"]=SubStr(Nav_list_style.Text.Trim());
		  objDataRow["nav_pic_style"]=SubStr(Nav_pic_style.Text.Trim());
          objCommand.Update(objDataSet, "table1");
   }
   conn.Close();
 //----------------显示操作成功信息
	Response.Write ("<script language=javascript>alert('提交成功');location.href=location.href</script>");
	   Response.End();

}

	/// <summary>
	/// Cuts text to at most 200 characters. For example, a 250-character entry keeps its first 200,
	/// and a 150-character one is unchanged.
	/// </summary>
	private string SubStr(string Str)
	{
		int temp=200;
		if(Str.Length>temp)
		{
	     return Str.Substring(0, temp);
		  }else{
		  return Str;
		  }

	}

/// <summary>
/// Returns false for null or empty input, and true only when every character is 0-9.
/// </summary>
public bool IsNum (string str) 
{
	if((str=="")||(str==null))
     {
	   return(false);
	 }else{
        string numStr = "0123456789";

        string s;
        //将所有的字符转换为小写
        s = str.ToLower();

        //依次判断字符是否为数字字符，必须都是才能返回true
        for (int idx = 0; idx < s.Length; idx++) {
            if (numStr.IndexOf(s[idx])==-1) {
                return false;
            }
        }

        //如果全是数字字符则返回true
        return true;
	}
}
}
}
