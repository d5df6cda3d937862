/*
 * Admin page for style rows whose thetype is nav. It lists them in a DataList ordered by xuhao,
 * saves edited names and numbers for all rows at once, adds rows and deletes them. For each listed
 * item, Data_Bound fills a drop-down with the lanmu2 entries that use that style. Each handler
 * opens its own connection from the constr string set in Page_Load. The add, update and delete
 * handlers finish by writing a script that reloads ?act=true and then ending the response.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Data;
using System.Data.OleDb;
using System.Collections;
namespace ValsaLia
{
	  public class nav_style : System.Web.UI.Page
    {
        
public System.Web.UI.WebControls.DataList DL_1;
public Label LblErr;
public  System.Web.UI.WebControls.TextBox Add_Name;
public  System.Web.UI.WebControls.TextBox Add_xuhao;
private System.Data.OleDb.OleDbConnection conn;
/// <summary>
/// Set in every Page_Load before any handler runs. Each method builds a fresh connection from it.
/// </summary>
private string constr;


public void Page_Load(Object src, EventArgs e)
{
	Valicate power=new Valicate(); 
	power.Master_Check();

	Conn g=new Conn();

     constr=g.Constr();
	// On postback only the error label is cleared. The handlers' reload script is what brings back
	// a freshly bound list.
	if(!this.Page.IsPostBack)
	{
	Data_Bind();
	}
	else
	{
	LblErr.Text="";
	
	}

	

}


	private ICollection CreateTable()
	{
	//建立数据库连接
	conn = new System.Data.OleDb.OleDbConnection(constr);

	DataSet objDataSet = new DataSet();
   //查找语句
    string str="select  * from style where thetype='nav' order by xuhao";
	//初始化一个Dataadapter类的实例，用于返回数据集
	OleDbDataAdapter objCommand = new OleDbDataAdapter(str,conn);
	// Fill opens the closed connection for the read and leaves it closed afterwards.
	objCommand.Fill(objDataSet, "style");
    conn.Close();
	return objDataSet.Tables["style"].DefaultView;
	}
public void Data_Bind()
{
      DL_1.DataSource=CreateTable();
      DL_1.DataBind();
}
	
/// <summary>
/// Binds the rows, aliased as site, that use style Id, ordered by lanmu1id then id, and inserts a
/// header item with value 0 at index 0. The header text depends on whether any row uses the style.
/// </summary>
public void Get_Used_Nav(DropDownList Dl, int Id)
{
 conn = new System.Data.OleDb.OleDbConnection(constr);
	DataSet objDataSet = new DataSet();
   //查找语句
    string str="select lanmu1+'>'+lanmu2  as site from lanmu2 where nav_style="+Id+" order by lanmu1id,id";
	//初始化一个Dataadapter类的实例，用于返回数据集
	OleDbDataAdapter objCommand = new OleDbDataAdapter(str,conn);
	objCommand.Fill(objDataSet, "lanmu2");
	if(objDataSet.Tables["lanmu2"].Rows.Count>0)
	{
	 Dl.DataSource=objDataSet.Tables["lanmu2"].DefaultView;
	 Dl.DataBind(); 
	 Dl.Items.Insert(0, new ListItem("====应用列表====", "0"));   
	 }else{
	 Dl.Items.Insert(0, new ListItem("====未被应用====", "0"));   
	      }
}	  
/// <summary>
/// Walks every DataList item, reading the name, xuhao and id from the template controls, and runs
/// one UPDATE per item on a single open connection.
/// </summary>
public void Data_Update(Object src, EventArgs e)
{
conn = new System.Data.OleDb.OleDbConnection(constr);
conn.Open();
string Name,Str_Xuhao,str;
int xuhao,id;
for(int i = 0; i < DL_1.Items.Count; i++)
{   
      // Name goes through Sql_Format because it is concatenated into a quoted SQL literal.
      Name=Sql_Format(((TextBox)DL_1.Items[i].FindControl("Tb_name")).Text.Trim());
      Str_Xuhao=((TextBox)DL_1.Items[i].FindControl("Tb_xuhao")).Text.Trim();
      id=int.Parse(((Label)DL_1.Items[i].FindControl("Lb_id")).Text);
	  // A xuhao that is not all digits is stored as 0. For example, "5" stays 5, while "5a" or an
	  // empty box becomes 0.
	  if(IsNum(Str_Xuhao))
	  {
	     xuhao=int.Parse(Str_Xuhao);
	  }else{
	     xuhao=0;
	  }
	  str="update style set name='"+Name+"',xuhao="+xuhao+" where id="+id;
	OleDbCommand cmd=new OleDbCommand(str,conn);
    cmd.ExecuteNonQuery();

	}
		  conn.Close();
		 //------下面这两行用于刷新页面
          Response.Write ("<script language=javascript>alert('修改成功！');window.location.href='?act=true'</script>");
          Response.End();
}

public void Data_Add(Object sender, EventArgs e)
{  
 // An empty name only sets the error label, and nothing is inserted.
 string Name=Sql_Format(Add_Name.Text.Trim());
 string strXuhao=Add_xuhao.Text.Trim();
 int xuhao;
 if(Name=="")
	  {
	   LblErr.Text="<font color=#ff0000>错误：</font>请填写名称";
        }else{

if(IsNum(strXuhao))
		{
         xuhao=int.Parse(strXuhao);
		}else{
		 xuhao=0;
		}
		 	// New rows always get thetype nav, so they appear in this page's list.
		 	string str="Insert into  style(name,thetype,xuhao) values('"+Name+"','nav',"+xuhao+")";
        conn = new System.Data.OleDb.OleDbConnection(constr);
		conn.Open();
		OleDbCommand cmd=new OleDbCommand(str,conn);
		cmd.ExecuteNonQuery();
	   conn.Close();
	  
    Response.Write ("<script language=javascript>alert('增加成功！');window.location.href='?act=true'</script>");
	   Response.End();

	   }
}
    
public void Data_Delete(Object sender, DataListCommandEventArgs e) 
{   
	int Id=int.Parse(((Label)e.Item.FindControl("Lb_id")).Text);
	conn = new System.Data.OleDb.OleDbConnection(constr);
	  conn.Open();
 	string str;
	// After the style is deleted, any lanmu2 rows that point at it are reset to nav_style 0.
	str="delete from style where id="+Id;
    OleDbCommand cmd=new OleDbCommand(str,conn);
    cmd.ExecuteNonQuery();
    str="update lanmu2 set nav_style=0 where nav_style="+Id;
    cmd=new OleDbCommand(str,conn);
    cmd.ExecuteNonQuery();
	conn.Close();
Response.Write ("<script language=javascript>window.location.href='?act=true'</script>");
	Response.End();
}

//绑定模版中的下拉列表
public void Data_Bound(Object sender, DataListItemEventArgs e)
{
// Only data items carry these template controls, so header, footer and separator items are
// skipped.
if (e.Item.ItemType==ListItemType.Item|| e.Item.ItemType==ListItemType.AlternatingItem)
{
	//绑定删除前的提示
    LinkButton  xz=(LinkButton)e.Item.FindControl("Delete");
    // The confirm result is returned, so declining the dialog cancels the delete postback.
    xz.Attributes.Add("onclick","return confirm('确定删除吗?');");
     
		DropDownList Du=(DropDownList)e.Item.FindControl("Used_Nav");
		Label Lid=(Label)e.Item.FindControl("Lb_id");
		int Id=int.Parse(Lid.Text);
		// Each data item runs its own query through Get_Used_Nav.
		Get_Used_Nav(Du,Id);
}
}

private string Sql_Format(string str)
     {
	   // Doubling single quotes keeps text such as it's inside the SQL literal, as it''s.
	   string Str=str.Replace("'","''");
	   Str=Str.Replace("\"","\""); 
	 return Str;
     }

/// <summary>
/// ToLower leaves digits unchanged, so this is a plain digit check: the text must be non-empty and
/// contain only 0-9. Callers here pass trimmed text box values.
/// </summary>
public bool IsNum (string str) {
        string numStr = "0123456789";

        string s;
        //将所有的字符转换为小写
        s = str.ToLower();

        //短路判断： 为空字符或者不是数字字符则返回false
        if (s == "") {
            return false;
        }

        //依次判断字符是否为数字字符，必须都是才能返回true
        for (int idx = 0; idx < s.Length; idx++) {
            if (-1 == numStr.IndexOf(s[idx])) {
                return false;
            }
        }

        //如果全是数字字符则返回true
        return true;
    }
  }
}
