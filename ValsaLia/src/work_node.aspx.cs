/*
 * Lists the steps of one workflow chosen by the workid query value, and deletes a step together
 * with its issue data. Page_Load checks the signed-in user, reads the site cookie and workid, and
 * builds the connection the handlers share. A delete writes a log entry, then reloads the page so
 * the list is bound again.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
namespace ValsaLia
{
	public class work_node : System.Web.UI.Page
	{
protected System.Web.UI.WebControls.Repeater List;
protected System.Web.UI.WebControls.Label LblErr;
protected System.Web.UI.WebControls.TextBox Add_Name;
protected System.Web.UI.WebControls.TextBox Add_Description;
protected System.Web.UI.WebControls.TextBox AddXuhao;
		OleDbConnection myconn;
		string myname;
        int mysite;
        int myworkid;

protected void Page_Load(object src, EventArgs e) {
Master_Valicate M=new Master_Valicate();
M.Master_Check();
myname=M._UserName;
mysite=Int32.Parse(Request.Cookies["SiteId"].Value);
myworkid=Int32.Parse(Request.QueryString["workid"]);
Conn myconn1=new Conn();
myconn=myconn1.OleDbConn();
			if(!this.Page.IsPostBack){
if(IsNumber(Request.QueryString["workid"])){DataGrid1_Bind();}
}
else{
LblErr.Text="";
}
}
/// <summary>
/// Rows come back in id order; Fill opens the closed connection itself.
/// </summary>
void DataGrid1_Bind(){
OleDbDataAdapter myda;
string mysql;
DataSet myds=new DataSet();
mysql="select * from pa_work_node where work_id="+myworkid+" order by id";
myda=new OleDbDataAdapter(mysql,myconn);
myda.Fill(myds,"tb");
myconn.Close();
List.DataSource=myds.Tables["tb"].DefaultView;
List.DataBind();
}
protected void Data_Delete(object sender,CommandEventArgs e){
int myid;
string myname;
OleDbCommand mycom;
string mysql;
myworkid=Int32.Parse(Request.QueryString["workid"]);
myid=Int32.Parse(e.CommandArgument.ToString());
myname=e.CommandName;
myconn.Open();
mysql="delete from pa_work_node where id="+myid;
mycom=new OleDbCommand(mysql,myconn);
mycom.ExecuteNonQuery();
// The removed step's issue data is matched on both work id and step id.
mysql="delete from pa_issuedata where work_id="+myworkid+" and work_node="+myid;
mycom=new OleDbCommand(mysql,myconn);
mycom.ExecuteNonQuery();
myconn.Close();
Log mylog=new Log();
// this.myname is the signed-in user, while the local myname, taken from the command name, names
// the step in the log text.
mylog.Save(Int32.Parse(Request.Cookies["SiteId"].Value),1,"delete",1,this.myname,"删除工作流步骤("+Request.QueryString["workname"]+" &gt; "+myname+")");Response.Write("<script type='text/javascript'>location.href=location.href;</script>");Response.End();
}
protected void Data_Bound(object sender,RepeaterItemEventArgs e){
LinkButton mylink;
            if((e.Item.ItemType==ListItemType.Item)||(e.Item.ItemType==ListItemType.AlternatingItem)){
mylink=(LinkButton)e.Item.FindControl("Delete");
// Only data items get the confirm prompt.
mylink.Attributes.Add("onclick","return confirm_delete();");
}
}
/// <summary>
/// Returns true only when every character is an ASCII digit, so "12" passes and "1a" fails; null or
/// empty gives false.
/// </summary>
private bool IsNumber(string num){
                string NumberString="0123456789";
            string str;
           
            if (string.IsNullOrEmpty(num))
                return false;
            else
                str = num.ToLower();
           
            for (int i = 0; i < str.Length; i++)
            {
                if (NumberString.IndexOf(str[i]) == -1)
                    return false;
            }
            return true;
}
	}
}
