/*
 * Two admin pages manage rows of the style table whose thetype is 'template'. template_style lists
 * those rows in DL_1 by xuhao, saves all edited names and order numbers in one pass, and adds or
 * deletes rows. Each bound row also gets a dropdown of the template rows that point at it.
 * Deleting a style resets those template rows to 0. template_style_set loads the five style
 * columns of the row named by the id query string and writes them back, each cut to 200
 * characters. Both pages set constr in Page_Load, which every handler needs before it opens a
 * connection.
 */
namespace ValsaLia 
{
	using System;
	using System.Collections;
	using System.Data;
	using System.Data.OleDb;
	using System.Web;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
	public class template_style : System.Web.UI.Page
	{
		public DataList DL_1;
		public Label LblErr;
		public TextBox Add_Name;
		public TextBox Add_xuhao;
		OleDbConnection conn;
		string constr;
		/// <summary>
		/// Page_Load runs before postback event handlers, so constr is already set when they run.
		/// On postback the list is not rebound and only the error label is cleared.
		/// </summary>
		public void Page_Load(Object src,EventArgs e)
		{
			Valicate Valicate = new Valicate();
			Valicate.Master_Check();
			Conn Conn_str=new Conn();
			constr=Conn_str.Constr();
			if(!Page.IsPostBack)
			{
				Data_Bind();
			}
			else
			{
				LblErr.Text="";
			}
		}
		/// <summary>
		/// Fill opens and closes the connection itself when it is closed. The returned DefaultView
		/// keeps the xuhao order from the query.
		/// </summary>
		private ICollection CreateTable()
		{
			conn=new OleDbConnection(constr);
			DataSet ds=new DataSet();
			string mysql="select  * from style where thetype='template' order by xuhao";
			OleDbDataAdapter myAdapter=new OleDbDataAdapter(mysql,conn);
			myAdapter.Fill(ds,"style");
			conn.Close();
			return ds.Tables["style"].DefaultView;
		}
		public void Data_Bind() 
		{
			DL_1.DataSource=CreateTable();
			DL_1.DataBind();
		}
		/// <summary>
		/// A placeholder with value "0" goes in at index 0 in both branches, so the dropdown is
		/// never empty.
		/// </summary>
		public void Get_Used_Nav(DropDownList Dl,int Id)
		{
			conn=new OleDbConnection(constr);
			DataSet ds=new DataSet();
			string SQL="select lanmu1+'>'+name  as site from template where template_style="+Id+" order by lanmu1id,id";
			OleDbDataAdapter myAdapter=new OleDbDataAdapter(SQL,conn);
			myAdapter.Fill(ds,"template");
			// The placeholder is inserted after DataBind, because binding replaces the item list.
			if(ds.Tables["template"].Rows.Count>0)
			{
				Dl.DataSource=ds.Tables["template"].DefaultView;
				Dl.DataBind();
				Dl.Items.Insert(0, new ListItem("====应用列表====", "0"));
			}
			else
			{
				Dl.Items.Insert(0, new ListItem("====未被应用====", "0"));
			}
		}
		/// <summary>
		/// Uses one open connection for every DataList item and issues one UPDATE per row. After
		/// the loop, the script reloads the page and Response.End stops further processing.
		/// </summary>
		public void Data_Update(Object src,EventArgs e)
		{
			conn=new OleDbConnection(constr);
			conn.Open();
			string Name,Xuhao,sql;
			int Xh,Uid;
			for(int i=0;i<DL_1.Items.Count;i++)
			{
				Name=Sql_Format(((TextBox)DL_1.Items[i].FindControl("Tb_name")).Text.Trim());
				Xuhao=((TextBox)DL_1.Items[i].FindControl("Tb_xuhao")).Text.Trim();
				// Lb_id carries the row's key; int.Parse throws if its text is not a number.
				Uid=int.Parse(((Label)DL_1.Items[i].FindControl("Lb_id")).Text);
				// The order falls back to 0 when it is not plain digits, e.g. "3a", "" and "-2"
				// all give 0.
				if(IsNum(Xuhao))
				{
					Xh=int.Parse(Xuhao);
				}
				else
				{
					Xh=0;
				}
				sql="update style set name='"+Name+"',xuhao="+Xh+" where id="+Uid;
				OleDbCommand cmd=new OleDbCommand(sql,conn);
				cmd.ExecuteNonQuery();
			}
			conn.Close();
			Response.Write("<script language=javascript>alert('修改成功！');window.location.href='?act=true'</script>");
			Response.End();
		}
		public void Data_Add(Object sender,EventArgs e)
		{
			string Name=Sql_Format(Add_Name.Text.Trim());
			// Trim runs before the check, so a name of only spaces is rejected here.
			if(Name=="")
			{
				LblErr.Text="<font color=#ff0000>错误：</font>请填写名称";
				return;
			}
			int Xh;
			// A long digit string such as "99999999999" passes IsNum but makes int.Parse throw
			// OverflowException.
			if(IsNum(Add_xuhao.Text.Trim()))
			{
				Xh=int.Parse(Add_xuhao.Text.Trim());
			}
			else
			{
				Xh=0;
			}
			string sql="Insert into  style(name,thetype,xuhao) values('"+Name+"','template',"+Xh+")";
			conn=new OleDbConnection(constr);
			conn.Open();
			OleDbCommand cmd=new OleDbCommand(sql,conn);
			cmd.ExecuteNonQuery();
			conn.Close();
			Response.Write("<script language=javascript>alert('增加成功！');window.location.href='?act=true'</script>");
			Response.End();
		}
		public void Data_Delete(Object sender, DataListCommandEventArgs e) 
		{
			int Uid=int.Parse(((Label)e.Item.FindControl("Lb_id")).Text);
			conn=new OleDbConnection(constr);
			conn.Open();
			string sql="delete from style where id="+Uid;
			OleDbCommand cmd=new OleDbCommand(sql,conn);
			cmd.ExecuteNonQuery();
			// Templates that pointed at the deleted id are set to 0. This statement runs
			// separately from the delete, not in a transaction.
			sql="update template set template_style=0 where template_style="+Uid;
			cmd=new OleDbCommand(sql,conn);
			cmd.ExecuteNonQuery();
			conn.Close();
			Response.Write("<script language=javascript>window.location.href='?act=true'</script>");
			Response.End();
		}
		public void Data_Bound(Object sender,DataListItemEventArgs e) 
		{
			// Only data rows hold these controls; header and footer items are skipped. Every data
			// row triggers its own query through Get_Used_Nav.
			if(e.Item.ItemType==ListItemType.Item || e.Item.ItemType==ListItemType.AlternatingItem) 
			{
				LinkButton del= (LinkButton)e.Item.FindControl("Delete");
				del.Attributes.Add("onclick", "return confirm('确定删除吗?');");
				DropDownList Used_Nav=(DropDownList)e.Item.FindControl("Used_Nav");
				Label Lb_id=(Label)e.Item.FindControl("Lb_id");
				int uid=int.Parse(Lb_id.Text);
				Get_Used_Nav(Used_Nav,uid);
			}
		}
		private string Sql_Format(string str)
		{
			// Doubling single quotes keeps the value inside its quoted SQL literal, e.g. O'Neil
			// becomes O''Neil.
			string str2=str.Replace("'","''"); 
			str2=str2.Replace("\"","\""); 
			return str2;
		}
		/// <summary>
		/// Returns true only for a non-empty string made entirely of '0' to '9'.
		/// </summary>
		public bool IsNum(String str)
		{
			string ss="0123456789";
			string tstr=str.ToLower();
			if(tstr=="")
			{
				return false;
			}
			for(int i=0;i<tstr.Length;i++)
			{
				if(ss.IndexOf(tstr[i])==-1)return false;
			}
			return true;
		}
	}
    public class template_style_set : System.Web.UI.Page 
	{
		public TextBox T_box_style;
		public TextBox T_title_style;
    	public TextBox T_content_style;
    	public TextBox T_list_style;
    	public TextBox T_pic_style;
		string constr;
    	public void Page_Load(Object src,EventArgs e)
		{
			Valicate Valicate = new Valicate();
			Valicate.Master_Check();
			Conn Conn_str=new Conn();
			constr=Conn_str.Constr();
			if(!Page.IsPostBack)
			{
 				Data_Bind();
			}
		}
		public void Data_Bind() 
		{
			// A missing id makes int.Parse throw. If no row matches, the boxes stay empty.
			int uid=int.Parse(Request.QueryString["id"]);
			string sql="select * from style where Id="+uid;
			OleDbConnection conn=new OleDbConnection(constr);
			conn.Open();
			OleDbCommand cmd=new OleDbCommand(sql,conn);
			OleDbDataReader dr=cmd.ExecuteReader();
			if(dr.Read())
			{
            	T_box_style.Text=dr["template_box_style"].ToString();
            	T_title_style.Text=dr["template_title_style"].ToString();
				T_content_style.Text=dr["template_content_style"].ToString();
				T_list_style.Text=dr["template_list_style"].ToString();
				T_pic_style.Text=dr["template_pic_style"].ToString();
			}
			conn.Close();
		}
		/// <summary>
		/// OleDbCommandBuilder builds the UPDATE from the SELECT, which needs the key column in the
		/// result. When no row matches, nothing is written, but the alert still shows.
		/// </summary>
		public void Data_Update(Object src,EventArgs e)
		{
			int uid=int.Parse(Request.QueryString["id"]);
			string sql="select * from style where id="+uid;
			OleDbConnection conn=new OleDbConnection(constr);
			conn.Open();
			DataSet ds=new DataSet();
			OleDbDataAdapter myAdapter=new OleDbDataAdapter(sql,conn);
			OleDbCommandBuilder objCommandBuilder=new OleDbCommandBuilder(myAdapter);
			myAdapter.Fill(ds,"table1");
			if(ds.Tables["table1"].Rows.Count>0)
			{
				DataRow mydr=ds.Tables["table1"].Rows[0];
            	mydr["template_box_style"]=SubStr(T_box_style.Text.Trim());
            	mydr["template_title_style"]=SubStr(T_title_style.Text.Trim());
            	mydr["template_content_style"]=SubStr(T_content_style.Text.Trim());
            	mydr["template_list_style"]=SubStr(T_list_style.Text.Trim());
            	mydr["template_pic_style"]=SubStr(T_pic_style.Text.Trim());
				myAdapter.Update(ds,"table1");
			}
			conn.Close();
			Response.Write("<script language=javascript>alert('提交成功');location.href=location.href</script>");
			Response.End();
		}	
		private string SubStr(String Str)
		{
			// Input longer than 200 characters is cut to its first 200, e.g. 250 characters become
			// 200.
			int len=200;
			if(Str.Length>len)
			{
				return Str.Substring(0,len);
			}
			else
			{
				return Str;
			}
		}
		public bool IsNum(String str)
		{
			// Unlike the other page's IsNum, this one checks for null and returns false instead of
			// throwing.
			if(str=="" || str==null)
			{
				return false;
			}
			else
			{
				string ss="0123456789";
				string tss=str.ToLower();
				for(int i=0;i<tss.Length;i++)
				{
					if(ss.IndexOf(tss[i])==-1)return false;
				}
				return true;
			}
		}
	}
}
