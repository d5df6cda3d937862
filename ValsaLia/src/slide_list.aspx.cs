/*
 * Code-behind for a page that lists, adds, edits and deletes slide records in the pa_slide table
 * for the site whose id comes from the SiteId cookie. Page_Load resolves the user and site, opens
 * the OleDb connection and either binds the list on first load or runs the action named in the
 * posted "act" field. Users named "admin" act on every row of the site, while other users reach
 * only rows whose username matches theirs. Each action writes a log entry, then ends the response
 * with a script that shows a message and reloads the page.
 */
using System;
using System.Configuration;
using System.Data;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.IO;
using ValsaLia;

namespace ValsaLia
{
	public  class slide_list : System.Web.UI.Page
	{
		protected System.Web.UI.WebControls.Repeater DL_1;
		protected System.Web.UI.WebControls.TextBox Add_Name;
		protected System.Web.UI.WebControls.TextBox Add_xuhao;
		protected System.Web.UI.WebControls.DropDownList Add_Style;
		protected int ListCounts;
		System.Data.OleDb.OleDbConnection conn;
		int SiteId;
		string Users;
		/// <summary>
		/// Set to "N" only when DbType is "1", so string literals in the built SQL get SQL Server's
		/// Unicode prefix; otherwise it stays null and adds nothing when concatenated.
		/// </summary>
		string JsChange;
		protected void Page_Load(object src, EventArgs e)
		{
			Master_Valicate a = new Master_Valicate();
		    //判断有没有权限操作的代码
			a.Master_Check();
			Users=a._UserName;
			// SiteId limits every query to one site.
			SiteId=int.Parse(Request.Cookies["SiteId"].Value);
			bool isSqlServer;
		    isSqlServer = ConfigurationManager.AppSettings["DbType"].ToString().Equals("1");
			if(isSqlServer)
				{
				JsChange="N";
				}
			Conn Conn = new Conn();
			conn = Conn.OleDbConn();
		    // A first load only shows the list, while a postback runs one action; an unknown or
		    // missing "act" just opens and closes the connection.
		    if (!IsPostBack)
		    	{
				conn.Open();
				ListData();
				conn.Close();
				}
			else {
				conn.Open();
				string act=Request.Form["act"];
				if(act!=null)
					{
					switch(act)
						{
						case "delete":Delete_Click();break;
						case "update":DL_Save();break;
						case "pdelete":BatDel_Click();break;
						}
					}
			    conn.Close();
			    }
			}

		/// <summary>
		/// Binds the repeater to the site's rows sorted by xuhao; the connection must already be
		/// open.
		/// </summary>
		void ListData()
			{
			DataSet ds;System.Data.OleDb.OleDbDataAdapter adapter;
			if(Users=="admin")
				{
				adapter=new System.Data.OleDb.OleDbDataAdapter("select * from pa_slide where site_id="+SiteId+" order by xuhao",conn);
			    }
			else 
				{
				adapter=new System.Data.OleDb.OleDbDataAdapter("select * from pa_slide where site_id="+SiteId+" and username=? order by xuhao",conn);
				// OleDb binds parameters by position, so this value fills the single "?" whatever
				// name it is given.
				adapter.SelectCommand.Parameters.AddWithValue("@username",Users ?? "");
			    }
			ds=new DataSet();
			//存放数据到带有别名的数据集
            adapter.Fill(ds,"tb");
		    DL_1.DataSource=ds.Tables["tb"].DefaultView;
		    DL_1.DataBind();
            ListCounts=ds.Tables["tb"].Rows.Count;
		    // Suggests the next sort number: with 4 rows listed, the add box shows 5.
		    Add_xuhao.Text=(ListCounts+1).ToString();
		    }
		    
		 #region 保存列表页
        private void DL_Save()
		{
		int newnumber; int id; string updateIds;string newname,errmsg;string tips;Label lb;TextBox tb_name;TextBox tb_xuhao;
		int loglevel;
		System.Data.OleDb.OleDbCommand cmd;
		// Wrapping the posted ids in commas lets the IndexOf test match whole ids only: for "3,12"
		// the text is ",3,12,", so id 12 is found and id 1, searched as ",1,", is not.
		updateIds=","+Request.Form["ids"]+",";
		loglevel=1;errmsg="";
		for(int i=0;i<DL_1.Items.Count;i++)
			{
			lb=(Label)DL_1.Items[i].FindControl("Lb_id");
			id=int.Parse(lb.Text);
			if(updateIds.IndexOf(","+id+",")<0) {continue;}
			tb_name=(TextBox)DL_1.Items[i].FindControl("Tb_name");newname=Matches(tb_name.Text.Trim());
			tb_xuhao=(TextBox)DL_1.Items[i].FindControl("Tb_xuhao");tips=tb_xuhao.Text.Trim();
            // A sort number that is not all digits is saved as 0.
            if(IsNumber(tips)){newnumber=int.Parse(tips);}
            else{newnumber=0;}
			cmd=new System.Data.OleDb.OleDbCommand("update pa_slide set name="+JsChange+"'"+newname+"',xuhao="+newnumber+" where id="+id+(Users=="admin"?"":" and username=?"),conn);
			if(Users!="admin"){cmd.Parameters.AddWithValue("@username",Users ?? "");}
			cmd.ExecuteNonQuery();
		    }
		// The connection is closed before the JS files are rebuilt, since that step runs no
		// database commands here.
		conn.Close();
		string[] newids=updateIds.Split(',');
		for(int i=0;i<newids.Length;i++)
			{
			if(newids[i]!="")
				{
				try
				{
				// Rebuilds one slide's script file from its page; a failure sets the log level to
				// 0, and errmsg keeps only the text of the last failure.
				Build_Html html=new Build_Html();html.Build_File("/e/aspx/slide.aspx?id="+newids[i],"/e/d/slide_"+newids[i]+".js");
				}
				catch(Exception ex)
				{loglevel=0;errmsg="，/e/aspx/slide.aspx?id="+newids[i]+"生成js文件出错：<span style='color:#ff0000'>"+ex.Message+"</span>";}
				}
			}
		Log log=new Log();
		log.Save(int.Parse(Request.Cookies["SiteId"].Value),1,"edit",loglevel,Users,"更新幻灯片列表"+errmsg);
		Response.Write("<script type='text/javascript'>alert('提交成功!');location.href=location.href</script>");
		Response.End();
		}

		#endregion

		#region 增加列表
		protected void Data_Add(Object sender,EventArgs e)
		{
		string adds,insertSql;int xuhao;
		adds=Matches(Add_Name.Text.Trim());
		// An empty name falls back to a default label; the remaining new-row columns get fixed
		// starting values in the insert.
		if(adds==""){adds="幻灯片调用";}
		if(IsNumber(Add_xuhao.Text.Trim()))
		{xuhao=int.Parse(Add_xuhao.Text.Trim());}
		else{xuhao=0;}
		insertSql="Insert into pa_slide(site_id,name,sort_id,username,style,width,height,tf_effect,tf_time,xuhao) values("+SiteId+","+JsChange+"'"+adds+"',0,?,1,200,150,0,5,"+xuhao+")";
		System.Data.OleDb.OleDbCommand snrcmd;
		conn.Open();	snrcmd=new System.Data.OleDb.OleDbCommand(insertSql,conn);snrcmd.Parameters.AddWithValue("@username",Users ?? "");snrcmd.ExecuteNonQuery();conn.Close();
	    Log log=new Log();
		log.Save(int.Parse(Request.Cookies["SiteId"].Value),1,"add",1,Users,"增加幻灯片("+adds+")");
	    Response.Write("<script type='text/javascript'>alert('增加成功!');location.href=location.href</script>");
		Response.End();
		}
		#endregion

		#region 删除列表
		/// <summary>
		/// Deletes one row and the two generated files named after its id; the connection must be
		/// open.
		/// </summary>
		void ListDel(int ID)
			{string sqldel;
			System.Data.OleDb.OleDbCommand sqlcom;sqldel="delete from pa_slide where id="+ID+""+(Users=="admin"?"":" and username=?");sqlcom=new System.Data.OleDb.OleDbCommand(sqldel,conn);
			if(Users!="admin"){sqlcom.Parameters.AddWithValue("@username",Users ?? "");}
			// For a non-admin, zero affected rows means the row is absent or owned by someone
			// else, so the files stay; an admin deletes the files even when no row was removed.
			if(sqlcom.ExecuteNonQuery()==0 && Users!="admin"){return;}
			string JsPath=Server.MapPath("/e/d/slide_"+ID+".js");
			if(System.IO.File.Exists(JsPath)){System.IO.File.Delete(JsPath);}
			//顺便把调用文件可能存在的代码删除
		    string FilesPath;
		    FilesPath=Server.MapPath("/e/d/slide_"+ID+".ascx");
			if(System.IO.File.Exists(FilesPath)){System.IO.File.Delete(FilesPath);}
		    }
        private void Delete_Click()//删除方法
		{
		int DelID;
		DelID=0;
		if(IsNumber(Request.Form["ids"]))
			{
			DelID=int.Parse(Request.Form["ids"]);
			}
		// Response.End stops the request here, so an id that is missing, not all digits or 0 never
		// reaches ListDel.
		if(DelID==0)
			{
			conn.Close();
			Response.Write("<script type='text/javascript'>alert('无效id!');location.href=location.href</script>");
			Response.End();
			}
		string delname;delname=Request.Form["delname"];
        ListDel(DelID);
		conn.Close();
		Log log=new Log();
		log.Save(int.Parse(Request.Cookies["SiteId"].Value),1,"delete",1,Users,"删除幻灯片("+delname+")");
        Response.Write("<script language=javascript>location.href=location.href;</script>");
		Response.End();
		}
		#endregion
		#region 批量删除列表
		private void BatDel_Click()//删除方法
		{
		string[] sAll;int i;
		if(Request.Form["ids"]=="")
			{conn.Close();
			Response.Write("<script type='text/javascript'>alert('无效ids!');location.href=location.href</script>");
			Response.End();}
		string s=Request.Form["ids"];
		// Ids that are not all digits, including empty pieces from extra commas, are skipped
		// silently.
		sAll=s.Split(',');
		for(i=0;i<sAll.Length;i++)
			{
			if(IsNumber(sAll[i]))
				{ListDel(int.Parse(sAll[i]));
				}
			}
		conn.Close();
		Log log=new Log();
		log.Save(int.Parse(Request.Cookies["SiteId"].Value),1,"delete",1,Users,"批量删除幻灯片");
        Response.Write("<script language=javascript>location.href=location.href;</script>");
		Response.End();
		}
		#endregion
		protected void Data_Bound(object sender, RepeaterItemEventArgs e)
		  {
		    if(e.Item.ItemType==ListItemType.Item ||e.Item.ItemType == ListItemType.AlternatingItem)
		      {
		      }
		 }

		#region 数据转换
		/// <summary>
		/// Doubles each single quote so the text can sit inside a quoted SQL literal; null or empty
		/// input gives "".
		/// </summary>
		string Matches(string TempStr)
			{string TempStr2;
			if(!string.IsNullOrEmpty(TempStr))
				{TempStr2=TempStr.Replace("'","''");TempStr2=TempStr2.Replace("\"","\""); 
				return TempStr2;
				}
			else {return ""; }
			}

		/// <summary>
		/// True only for a non-empty string made entirely of the characters 0 to 9, so signs,
		/// spaces and decimal points make it false.
		/// </summary>
		bool IsNumber(string TempStr)
			{
			if(!string.IsNullOrEmpty(TempStr))
				{string checkStr;int i;checkStr="0123456789";
				for(i=0;i<TempStr.Length;i++)
					{
					if(checkStr.IndexOf(TempStr[i])==-1)
						{
						return false;
						}
					}
				return true;
				}
			else {return false;}
			}
		#endregion

	}
}
