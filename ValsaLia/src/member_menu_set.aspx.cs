/*
 * Code-behind for an admin page that edits one member menu item, chosen by the numeric "id" query
 * value. On first load it checks the admin login, reads the item into the form, and builds HTML
 * option strings for member types and for an indented department tree. On postback, Data_Update
 * writes the form back to pa_member_menu. For menu type "1" it then renders the item's content
 * into an .ascx control file; for any other type it deletes that file. Finally it logs the edit.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using ValsaLia;

namespace ValsaLia
{
	public class member_menu_set : System.Web.UI.Page
	{
		String UserName ;
		System.Data.OleDb.OleDbConnection  myConnection;
		protected System.Web.UI.WebControls.DropDownList TheType;//菜单类型
		protected System.Web.UI.WebControls.DropDownList Target;//打开方式
		protected System.Web.UI.WebControls.DropDownList DlShow;
		protected System.Web.UI.WebControls.TextBox Tb_Url;//地址
		protected System.Web.UI.WebControls.TextBox Tb_Content;//内容
		protected System.Web.UI.WebControls.TextBox Tb_Name;//名称
		protected System.Web.UI.WebControls.TextBox Tb_Xuhao;
		
		protected string MTypeList; //会员类型
		protected string DepartmentList; //归属部门列表
		protected string Mtype_Ids; //会员类型
		protected string Department_Ids; //归属部门列表
		
		#region   页面初始处理
		protected void Page_Load(Object src, EventArgs e)
		{
			// Runs on every request, postbacks included, so the admin check also guards
			// Data_Update.
			Master_Valicate Mv= new Master_Valicate();
			Mv.Master_Check();
			
			UserName=Mv._UserName ;
			
			ValsaLia.Conn ConnObj= new ValsaLia.Conn();
			// The connection is created on each request but opened here only for the first load;
			// Data_Update opens it again itself.
			myConnection  =ConnObj.OleDbConn();
			if(!this.Page.IsPostBack)
			{
				myConnection.Open();
				//数据初始化
				LoadData();
				// DepartmentList has not been built yet, so MTypeList starts as null, which string
				// concatenation treats as empty.
				MTypeList=DepartmentList;
				//创建会员类型列表
				BuildMemberTypeList();
				//创建部门树型数据
				BuildDepartmentList(0);
				myConnection.Close();
			}
		}
		#endregion
		#region  数据初始化
		private void LoadData()
		{
			// Response.End stops the request, so a missing or non-digit id never reaches int.Parse
			// below.
			if(!IsNumber(Request.QueryString["id"]))
			{
				Response.End();
			}
			System.Data.OleDb.OleDbCommand myCommand;
			System.Data.OleDb.OleDbDataReader myReader;

			int ItemId=int.Parse(Request.QueryString["id"]);
			string sql="select * from pa_member_menu where id="+ItemId;
			myCommand= new System.Data.OleDb.OleDbCommand(sql,myConnection);
			myReader=myCommand.ExecuteReader();
			// If no row matches, the controls keep their defaults and both id strings stay null.
			if(myReader.Read())
			{
			Tb_Name.Text=myReader["name"].ToString();
			// FindByValue returns null for an unknown value, IndexOf then gives -1, and that
			// clears the selection.
			TheType.SelectedIndex=TheType.Items.IndexOf(TheType.Items.FindByValue(myReader["thetype"].ToString()));
			Target.SelectedIndex=Target.Items.IndexOf(Target.Items.FindByValue(myReader["target"].ToString()));
			Tb_Url.Text=myReader["url"].ToString();
			Tb_Content.Text=myReader["content"].ToString();
			Mtype_Ids=myReader["mtype_ids"].ToString();
			Department_Ids=myReader["department_ids"].ToString();
			DlShow.SelectedIndex=DlShow.Items.IndexOf(DlShow.Items.FindByValue(myReader["show"].ToString())); 
			Tb_Xuhao.Text=myReader["xuhao"].ToString();
			}
			myReader.Close();
		}
		#endregion

		#region   创建会员类型列表
		private void BuildMemberTypeList()
		{
			string sql="select id,name from pa_member_type  order by xuhao,id";
			
			//创建会员类型
			System.Data.OleDb.OleDbCommand myCommand2 = new System.Data.OleDb.OleDbCommand(sql,myConnection);
			System.Data.OleDb.OleDbDataReader myReader2 = myCommand2.ExecuteReader();
			while(myReader2.Read())
			{
				MTypeList=MTypeList + "<option value='"+myReader2["id"].ToString()+"'>"+myReader2["name"].ToString()+"</option>\r\n";		

			}
			myReader2.Close();
		}
		#endregion
		#region  创建部门树型数据
		/// <summary>
		/// Depth-first: each department's option is appended before its children, which the
		/// recursive call adds right after it. The first call passes 0 to start from the top-level
		/// rows.
		/// </summary>
		private void BuildDepartmentList(int ParentId)
		{
			System.Data.OleDb.OleDbDataReader myReader2;
			string htmlchar="" ;
			int level = 1;
			string sql="select id,parent_id,name,xuhao,list_level from pa_department where parent_id="+ParentId+" order by xuhao,id";
			System.Data.OleDb.OleDbCommand myCommand2 = new System.Data.OleDb.OleDbCommand(sql,myConnection);
			myReader2 =myCommand2.ExecuteReader();
			while(myReader2.Read())
			{
				htmlchar="" ;
				level=int.Parse(myReader2["list_level"].ToString());
				// Indentation comes from list_level: level 3 loops twice, giving four &nbsp;
				// followed by "|-", while level 1 gets no prefix.
				for(int i=1;i<level;i++)
				{
				htmlchar=htmlchar+"&nbsp;&nbsp;";
				}
				if(level>1)
				{
				htmlchar=htmlchar+"|-";
				}
				DepartmentList=DepartmentList+"<option  value='"+myReader2["id"].ToString()+"'>"+htmlchar+myReader2["name"].ToString()+"</option>\r\n";
				//调用自身循环
				BuildDepartmentList(int.Parse(myReader2["id"].ToString()));
			}
			myReader2.Close();
		}
		#endregion
		#region  修改保存
		protected void Data_Update(object src, EventArgs e)
		{
			//当前页面ID
			int ItemId=int.Parse(Request.QueryString["id"]);
			string sql= "select top 1 * from pa_member_menu where id="+ItemId ;
			myConnection.Open();
			System.Data.DataSet myDataSet= new System.Data.DataSet();
			System.Data.OleDb.OleDbDataAdapter myCommand = new System.Data.OleDb.OleDbDataAdapter(sql, myConnection);
			// The command builder creates the UPDATE that myCommand.Update uses for the changed
			// row.
			System.Data.OleDb.OleDbCommandBuilder objCommandBuilder = new System.Data.OleDb.OleDbCommandBuilder(myCommand);
			myCommand.Fill(myDataSet,"tb");
			System.Data.DataRow myDataRow;
			myDataRow=myDataSet.Tables["tb"].Rows[0];

			myDataRow["name"]=Tb_Name.Text;
			myDataRow["thetype"]=TheType.SelectedItem.Value;//菜单类别
			myDataRow["url"]=Tb_Url.Text;
			// A blank or non-digit entry leaves the stored xuhao unchanged.
			if(IsNumber(Tb_Xuhao.Text))
			{//是数字
			myDataRow["xuhao"]=Tb_Xuhao.Text;
			}
			myDataRow["content"]=Tb_Content.Text;
			// Several posted fields with the same name arrive comma-joined, so "3,7" is stored as
			// ",3,7,", with commas on both ends.
			myDataRow["department_ids"]=","+Request.Form["Department_Ids"]+",";
			myDataRow["mtype_ids"]=","+Request.Form["Mtype_Ids"]+",";
			myDataRow["target"]=Target.SelectedItem.Value;
			myDataRow["show"]=DlShow.SelectedItem.Value;

			myCommand.Update(myDataSet,"tb");
			myConnection.Close();
			
			//生成静态文件
			if(TheType.SelectedItem.Value=="1"){
				CreateCss(Tb_Content.Text);
			}
			else
			{
				DeleteCommonFile(ItemId);
			}
			Log objLog = new Log();
			// The site id comes from the SiteId cookie, and the logged name from the "name" query
			// value.
			objLog.Save(int.Parse(Request.Cookies["SiteId"].Value), 1, "edit", 1, UserName, "会员菜单内容设置("+Request.QueryString["name"]+")");//操作日志
			// Notifies the parent frame through its postover function, then ends the response.
			Response.Write("<script type='text/javascript'>parent.postover('提交成功!')</script>");
			Response.End();
		}
		#endregion
		#region 生成静态文件
		private void CreateCss(string con)
		{//生成静态模板文件
			string templatePath=Server.MapPath("/e/zdytag/member_template.ascx");
			System.IO.FileStream fs=new System.IO.FileStream(templatePath,System.IO.FileMode.Open,System.IO.FileAccess.Read);
			System.Text.Encoding encoding = System.Text.Encoding.GetEncoding("UTF-8");
			System.IO.StreamReader sr=new System.IO.StreamReader(fs,encoding);
			string str = sr.ReadToEnd(); 
			sr.Close();
			// Turns "<%" into "&lt;%", renames runat= to data-runat=, and turns "<!-- #" into a
			// plain comment, so the content is not compiled as server code, server controls or
			// include directives.
			con = System.Text.RegularExpressions.Regex.Replace(System.Text.RegularExpressions.Regex.Replace(con.Replace("<%", "&lt;%"), @"runat\s*=", "data-runat=", System.Text.RegularExpressions.RegexOptions.IgnoreCase), @"<!--\s*#", "<!-- ", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
			str=str.Replace("{pa:ReplaceContent}",con);
			str=str.Replace("{pa:ReplaceName}",HttpUtility.HtmlEncode(Request.QueryString["name"]));
			//生成目标扩展文件
			string targetPath=Server.MapPath("/e/member/m_"+Request.QueryString["id"]+".ascx");
			fs=new System.IO.FileStream(targetPath,System.IO.FileMode.Create,System.IO.FileAccess.Write);
			System.IO.StreamWriter sw=new System.IO.StreamWriter(fs,encoding);
			sw.Write(str);
			sw.Flush(); 
			sw.Close();
			fs.Close();
		}
		#endregion
		#region 删除模板文件
		private void DeleteCommonFile(int id)
		{
			string tempPath;
			bool IstempPath;
			tempPath=Server.MapPath("/e/member/m_"+id+".ascx" );
			IstempPath=System.IO.File.Exists(tempPath);
			// Deletes only when the file exists.
			if (IstempPath==true){
			System.IO.File.Delete(tempPath);
			}
		}
		#endregion
		#region 验证是否是Int数字
		/// <summary>
		/// Accepts only ASCII digits, with no sign and no spaces: "12" gives true, while "12a",
		/// "-1", "" and null give false.
		/// </summary>
		private bool IsNumber(string theid)
		{
			//检查是否为空或null
			if(string.IsNullOrEmpty(theid))
			{
				return false;
			}
			//检查字符合法性
			string valids="0123456789";
			for(	int i=0;i<theid.Length;i++)
			{
				if(valids.IndexOf(theid[i])==-1)
				{
					return false;
				}
			}
			return true;
		}
		#endregion
	}
}
