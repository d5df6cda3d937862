/*
 * Lists, edits, adds and deletes the pa_loginbox rows of one site through a Repeater. Page_Load
 * checks the user, reads SiteId from a cookie and builds the OleDb connection that all handlers
 * share. On first load the rows are read and bound. On postback the posted act field picks update,
 * delete or batch delete, and Data_Add inserts a row. Handlers that change data close the
 * connection, write a log entry and end the response with a script that reloads the page. The user
 * admin works on every row of the site; any other user works only on rows whose username matches,
 * passed as a positional parameter.
 */
using System.Data;
using System.Data.OleDb;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace ValsaLia{
	public class loginbox_list:System.Web.UI.Page {
		protected Repeater DL_1;
		protected TextBox Add_Name,Add_Logintext,Add_ToUrl,Add_xuhao;
		protected DropDownList Add_Reg,Add_Style,Add_Code;
		/// <summary>
		/// Number of rows bound in exeDate, used to suggest the next xuhao.
		/// </summary>
		protected int ListCounts;
		private OleDbConnection Conn = null;
		private int SiteId;
		private string UserName;
		protected void Page_Load(object sender,System.EventArgs e) {
			Master_Valicate sm=new Master_Valicate();
			sm.Master_Check();
			UserName=sm._UserName;
			// Every query below filters on this cookie value, so rows of other sites are never
			// read or changed.
			SiteId=int.Parse(Request.Cookies["SiteId"].Value);
			ValsaLia.Conn myconn=new ValsaLia.Conn();
			Conn=myconn.OleDbConn();
			// Postbacks do not rebind, so Edit reads the Repeater items rebuilt from view state,
			// holding the user's edits.
			if(!IsPostBack){ //如果页面为首次加载则显示Table
				Conn.Open();
				exeDate ();//执行查询
				Conn.Close();
			}else{ //当向服务器发送数据事件（如LinkButton按钮）时执行
				Conn.Open();
				// A missing or unknown act does nothing here, which leaves button events such as
				// Data_Add to run afterwards.
				string act=Request.Form["act"];
				switch(act){
					case "delete"://删除
						Del();
						break;
					case "update"://修改
						Edit();
						break;
					case "pdelete"://批量删除
						Pdel();
						break;
					default:
						break;
				}
				Conn.Close();
			}
		}
		#region 执行查询  
		private void exeDate () {
			DataSet myDataSet=new DataSet();
			string sql;
			OleDbDataAdapter myCommand;
			// admin reads all rows of the site; other users get only rows carrying their username.
			if(UserName=="admin"){
				sql="select * from pa_loginbox where site_id="+SiteId+" order by xuhao";
			}else{
				sql="select * from pa_loginbox where site_id="+SiteId+" and username=? order by xuhao";
			}
			myCommand=new OleDbDataAdapter(sql,Conn);
			if(UserName!="admin"){
				// OleDb binds parameters by position, not by name, so this value fills the single
				// ? in the query.
				myCommand.SelectCommand.Parameters.AddWithValue("@username",UserName);
			}
			myCommand.Fill(myDataSet,"tb"); //创建tb表
			// The connection is closed here, so the Close in Page_Load that follows acts on a
			// connection that is already closed.
			Conn.Close();
			DL_1.DataSource=myDataSet.Tables["tb"].DefaultView;
			DL_1.DataBind();
			ListCounts=myDataSet.Tables["tb"].Rows.Count;
			// Suggests the next order number, e.g. 4 rows bound gives 5 in the add form.
			Add_xuhao.Text=(ListCounts+1).ToString();
		}
		#endregion
		#region 修改项
		private void Edit() {
			string name,tourl,logintext,xuhao;
			int style,code,reg,id;
			// Commas on both ends make the match exact, e.g. ids "1,12" becomes ",1,12," and ",2,"
			// is not found inside it.
			string ids=","+Request.Form["ids"]+",";
			for(int i=0;i<DL_1.Items.Count;i++){
				id=int.Parse(((Label)DL_1.Items[i].FindControl("Lb_id")).Text);
				if(ids.IndexOf(","+id+",")>=0){
					name=Text2Html(((TextBox)DL_1.Items[i].FindControl("Tb_name")).Text.Trim());
					style=int.Parse(((DropDownList)DL_1.Items[i].FindControl("Dl_Style")).SelectedItem.Value);
					code=int.Parse(((DropDownList)DL_1.Items[i].FindControl("Dl_Code")).SelectedItem.Value);
					reg=int.Parse(((DropDownList)DL_1.Items[i].FindControl("Dl_Reg")).SelectedItem.Value);
					xuhao=((TextBox)DL_1.Items[i].FindControl("Tb_xuhao")).Text.Trim();
					logintext=Text2Html((string)((TextBox)DL_1.Items[i].FindControl("Tb_logintext")).Text);
					tourl=Text2Html(((TextBox)DL_1.Items[i].FindControl("Tb_tourl")).Text);
					// A blank or non-digit order number is saved as 0, and parsing drops leading
					// zeros, e.g. "007" is saved as 7.
					if(IsSafeSqlString(xuhao)){
						xuhao=(int.Parse(xuhao)).ToString();
					}else{
						xuhao="0";
					}
					string act="update pa_loginbox set name='"
						   +name		//栏目名称
						   +"',style="
						   +style		//类型
						   +",code="
						   +code		//类别
						   +",showreg="
						   +reg			//是否显示注册控件
						   +",login_text='"
						   +logintext	//提交按钮上的文字
						   +"',tourl='"
						   +tourl		//成功登录后跳到的页面地址
						   +"',xuhao="
						   +xuhao		//序号
						   +" where id="
						   +id
						   +" and site_id="
						   +SiteId
						   ;
					// The username filter goes after the site filter and is the only ? in the
					// statement.
					if(UserName!="admin"){
						act+=" and username=?";
					}
					OleDbCommand myCommand=new OleDbCommand(act,Conn);
					if(UserName!="admin"){
						myCommand.Parameters.AddWithValue("@username",UserName);
					}
					myCommand.ExecuteNonQuery();
				}
			}
			Conn.Close();
			Log mymodel=new Log();
			// Logged once after all selected rows are saved, not once per row.
			mymodel.Save(int.Parse(Request.Cookies["SiteId"].Value),1,"edit",1,UserName,"更新登录调用列表");
			// Response.End stops the request here, so the Close in Page_Load is never reached.
			Response.Write("<script type='text/javascript'>alert('提交成功!');location.href=location.href</script>");
			Response.End();
		}
		#endregion  
		#region 增加 
		protected void Data_Add(object sender,System.EventArgs e) {
			string name,logintext,tourl;int code,style,reg,xuhao;
			name=Text2Html(Add_Name.Text.Trim());
			// An empty name falls back to a default label.
			if(name==""){
				name=	"登录界面";
			} 
			style=int.Parse(Add_Style.SelectedItem.Value);
			code=int.Parse(Add_Code.SelectedItem.Value);
			reg=int.Parse(Add_Reg.SelectedItem.Value);
			logintext=Text2Html(Add_Logintext.Text);
			tourl=Text2Html(Add_ToUrl.Text.Trim());
			if(IsSafeSqlString(Add_xuhao.Text.Trim())){
				xuhao=int.Parse(Add_xuhao.Text.Trim());
			}else{
				xuhao=0;
			}
			OleDbCommand myCommand; //实例化接口对象
			Conn.Open();
			// username is the only bound value, the ? between tourl and xuhao; the other values go
			// into the text.
			string sqlstr="Insert into pa_loginbox(site_id,name,style,code,showreg,login_text,tourl,username,xuhao) values("
						  +SiteId		//栏目站点id
						  +",'"
						  +name			//栏目名称
						  +"',"
						  +style		//类型
						  +","
						  +code			//类别
						  +","
						  +reg			//是否显示注册控件
						  +",'"
						  +logintext	//提交按钮上的文字
						  +"','"
						  +tourl		//成功登录后跳到的页面地址 
						  +"',?,"
						  +xuhao		//序号
						  +")";
			myCommand=new OleDbCommand(sqlstr,Conn);
			myCommand.Parameters.AddWithValue("@username",UserName);
			myCommand.ExecuteNonQuery();  //执行数据库操作
			Conn.Close();
			Log mymodel=new Log();
			mymodel.Save(int.Parse(Request.Cookies["SiteId"].Value),1,"add",1,UserName,"增加登录调用("+name+")");
			Response.Write("<script type='text/javascript'>alert('增加成功!');location.href=location.href</script>");
			Response.End(); 
		}
		#endregion
		#region 删除项
		/// <summary>
		/// Needs Conn already open; the caller closes it and does the logging.
		/// </summary>
		private void Del(int id){
			string sqlstr;
			OleDbCommand myCommand;
			sqlstr="delete from pa_loginbox where id="+id+" and site_id="+SiteId;
			if(UserName!="admin"){
				sqlstr+=" and username=?";
			}
			myCommand=new OleDbCommand(sqlstr,Conn);  //实例化接口对象
			if(UserName!="admin"){
				myCommand.Parameters.AddWithValue("@username",UserName);
			}
			myCommand.ExecuteNonQuery();  //执行数据库操作
		}
		private void Del() {
			int id=0;
			// ids must be one number made only of digits; "3,4" or an empty value leaves id at 0
			// and gives the invalid id alert.
			if(IsSafeSqlString(Request.Form["ids"])){
				id=int.Parse(Request.Form["ids"]);
			}
			if(id==0){
				Conn.Close();
				Response.Write("<script type='text/javascript'>alert('无效id!');location.href=location.href</script>");
				Response.End();
			}else{
				// delname is only used for the log text.
				string delname=Request.Form["delname"];
				Del(id);
				Conn.Close();
				Log mymodel=new Log();
				mymodel.Save(int.Parse(Request.Cookies["SiteId"].Value),1,"delete",1,UserName,"删除登录调用("+delname+")");
				Response.Write("<script language=javascript>location.href=location.href;</script>");
				Response.End();
			}
		}
		#endregion  
		#region 批量删除
		private void Pdel(){
			string ids=Request.Form["ids"];
			if(ids!=""){
				// Parts that are not made only of digits are skipped, e.g. "3,x,5" deletes rows 3
				// and 5.
				string[] idarr=ids.Split(',');
				for(int i=0;i<idarr.Length;i++){
					if(IsSafeSqlString(idarr[i])){
						Del(int.Parse(idarr[i]));
					}
				}
				Conn.Close();
				Log mymodel=new Log();
				mymodel.Save(int.Parse(Request.Cookies["SiteId"].Value),1,"delete",1,UserName,"批量删除登录调用");
				Response.Write("<script language=javascript>location.href=location.href;</script>");
				Response.End();
			}else{
				Conn.Close();
				Response.Write("<script type='text/javascript'>alert('无效ids!');location.href=location.href</script>");
				Response.End();
			}
		}
		#endregion  
		#region 绑定下拉菜单
		/// <summary>
		/// Header and footer items are skipped because only data items hold these controls.
		/// </summary>
		protected void Data_Bound(object Sender,RepeaterItemEventArgs e) {
			if(
				(e.Item.ItemType==ListItemType.Item) ||
				(e.Item.ItemType==ListItemType.AlternatingItem)
			){
				DropDownList DL_Style=(DropDownList)e.Item.FindControl("Dl_Style");
				DropDownList DL_Code=(DropDownList)e.Item.FindControl("Dl_Code");
				DropDownList DL_Reg=(DropDownList)e.Item.FindControl("Dl_Reg");
				//根据记录特定值设定下拉值
				string Ta_style=((Label)e.Item.FindControl("Lb_style")).Text;
				string Ta_code=((Label)e.Item.FindControl("Lb_code")).Text;
				string Ta_reg=((Label)e.Item.FindControl("Lb_reg")).Text;
				// Each list is set to the stored value kept in a label; when no item matches,
				// IndexOf gives -1 and no item is selected.
				DL_Style.SelectedIndex=DL_Style.Items.IndexOf(DL_Style.Items.FindByValue(Ta_style));
				DL_Code.SelectedIndex=DL_Code.Items.IndexOf(DL_Code.Items.FindByValue(Ta_code));
				DL_Reg.SelectedIndex=DL_Reg.Items.IndexOf(DL_Reg.Items.FindByValue(Ta_reg));
			}
		}
		#endregion
		#region SQLSave
		private string Text2Html(string txt){  
			string returnstr;
			if(string.IsNullOrEmpty(txt))
				return "";
			else{
				// Doubling single quotes keeps the text inside the quoted SQL literals, e.g. it's
				// becomes it''s.
				txt=txt.Replace("'","''");
				returnstr=txt;
				return returnstr;
			}
		}
		#endregion  
		#region IsSafeSqlString
		/// <summary>
		/// Returns true only for a non-empty string made only of the digits 0 to 9; null, "" and
		/// "-1" give false.
		/// </summary>
		private bool IsSafeSqlString(string s){
			string zymb="0123456789";//定义白名单
			int i;
			bool IsIn=false;
			if(!string.IsNullOrEmpty(s)){
				IsIn=true;
				for(i=0;i<s.Length;i++){
					if(zymb.IndexOf(s[i])==-1){
						IsIn=false;
						break;
					}
				}
			}
			return IsIn;
		}
		#endregion 
	}
}
