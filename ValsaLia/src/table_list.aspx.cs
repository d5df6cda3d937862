/*
 * Lists the data tables registered in pa_table and, for one chosen table, either removes it or
 * rebuilds its generated page files. Deletion clears references in the navigation tables, deletes
 * dependent rows, upload, model and form folders, and the physical table, then logs the action and
 * reloads the frames. Rebuilding runs in this order: Update_File opens the shared Conn,
 * Update_ModelFile writes model pages from pa_model, Create_FormFile and EditColumn turn pa_field
 * rows into add and edit form controls for master and member, and Update_DataList and
 * Update_Thelist fill list and export templates. Every helper runs its commands on the already
 * open Conn and receives a table name that has already passed the word-character check. Templates
 * are read and written as UTF-8, and their {pa:...} placeholders are replaced by plain string
 * substitution.
 */
namespace ValsaLia
{
	using System;
	using System.Data;
	using System.Web;
	using System.Data.OleDb;
	using ValsaLia;
	using System.Web.UI.WebControls;
	using System.Text.RegularExpressions;
	using System.IO;
	public class table_list : System.Web.UI.Page
	{	
	protected System.Web.UI.WebControls.Repeater DL_1;

		protected System.Web.UI.WebControls.Label LblErr;

	protected System.Web.UI.WebControls.TextBox Add_Name;
		protected System.Web.UI.WebControls.TextBox Add_Table;
	protected System.Web.UI.WebControls.TextBox Add_xuhao;
        protected System.Web.UI.WebControls.DropDownList Add_DataManage;
		protected System.Web.UI.WebControls.DropDownList Add_Code;

		/// <summary>
		/// Number of rows bound on the first, non-postback load; it stays 0 on postbacks because
		/// PageData is not called then.
		/// </summary>
		protected int ListCounts;
    
		/// <summary>
		/// Created in each Page_Load but not opened there; each handler opens it before running
		/// commands and closes it after.
		/// </summary>
		OleDbConnection Conn;
		
		string UserName;
		/// <summary>
		/// Parsed from the SiteId cookie on every request, so a request without a numeric SiteId
		/// cookie throws before any event handler runs.
		/// </summary>
		int SiteId;
		protected void Page_Load(Object src,EventArgs e)
		{
			Master_Valicate Valicate= new Master_Valicate();

			Valicate.Master_Check();//'调用母版验证
			// Read only after Master_Check has run; Data_Delete later writes this name into the
			// log entry.
			UserName=Valicate._UserName;//取得用户登陆名
			SiteId=int.Parse(Request.Cookies["SiteId"].Value);

			Conn my_conn;
			my_conn=new Conn();
			Conn=my_conn.OleDbConn();
			// On postback the repeater is not re-bound; its items come back from view state, which
			// lets the Delete and update command events find their rows.
			if (IsPostBack)
			{
				LblErr.Text="";
			}
			else
			{
				PageData();
			}
		}
		
		//加载数据列表
		void PageData()
		{
			System.Data.DataSet ds=new DataSet();
			string strsql;//SQL语句
			// Rows are listed in xuhao order, so that column sets the display order of the tables.
			strsql="select * from pa_table order by xuhao";
			OleDbDataAdapter myCommand = new OleDbDataAdapter(strsql, Conn);
			// Fill opens the closed connection itself and returns it to the closed state, so the
			// Close call that follows changes nothing.
			myCommand.Fill(ds,"tb"); 
			Conn.Close();//关闭数据链接
			DL_1.DataSource = ds.Tables["tb"].DefaultView;
			DL_1.DataBind();	

			ListCounts=ds.Tables["tb"].Rows.Count;
		}
		
		
		protected void Data_Delete(object sender, CommandEventArgs e)
		{
			// The repeater button carries the table name in CommandName, for example "pa_news".
			string thetable=e.CommandName;
			// Only letters, digits and underscores pass, so the SQL text and folder paths built
			// below contain nothing else; null or a name such as "a b" ends the handler silently
			// with no change.
			if(thetable==null||!Regex.IsMatch(thetable,"^\\w+$")){return;}
			OleDbCommand cmd;
			string path;
			
			Conn.Open();//打开数据链接

			// References to the table in pa_sublanmu, pa_module and pa_nav are reset to zero or
			// empty rather than deleted, so those menu rows survive without a model.
			cmd=new OleDbCommand("update pa_sublanmu set model_id=0,detail_model_id=0,thetable='',sort_id=0,is_sortsublanmu=0 where thetable='"+thetable+"'", Conn);
			cmd.ExecuteNonQuery();
			cmd=new OleDbCommand("update pa_module set model_id=0,thetable='',sort_id=0 where thetable='"+thetable+"'", Conn);
			cmd.ExecuteNonQuery();
			cmd=new OleDbCommand("update pa_nav set model_id=0,thetable='',sort_id=0 where thetable='"+thetable+"'", Conn);
			cmd.ExecuteNonQuery();
			// File rows are kept but marked with detail_id -1, which detaches them from any
			// record.
			cmd=new OleDbCommand("update pa_file set detail_id=-1 where thetable='"+thetable+"'", Conn);
			cmd.ExecuteNonQuery();
			path="";
			
			//删除上传图片或文件
			cmd=new OleDbCommand("select id from pa_site", Conn);
			// One upload folder per site is removed: for site 3 and table pa_news the path is
			// /e/upload/s3/pa_news/. A failed delete is ignored so that the remaining sites are
			// still processed.
			OleDbDataReader SiteReader=cmd.ExecuteReader();
			while(SiteReader.Read()){
				path=Server.MapPath("/e/upload/s"+SiteReader["id"].ToString()+"/"+thetable+"/");
				if (System.IO.Directory.Exists(path))
				{
					try
					{
						System.IO.Directory.Delete(path,true);
					}
					catch{}
				}				
			}
			// The reader is closed before the next command runs on the same connection.
			SiteReader.Close();


			//删除所有内容
			string[] Thelist="pa_model,pa_field,pa_sort,pa_favourites,pa_mood,pa_sign,pa_comments,pa_reply,pa_issue,pa_member_tgset,pa_issuedata,pa_signdata,pa_replydata,pa_pushdata,pa_alldata".Split(',');
			string strSql;
			for(int i=0;i<Thelist.Length;i++){
				if(Thelist[i]!=""){
					strSql="delete from "+Thelist[i]+" where thetable='"+thetable+"'";
					cmd=new OleDbCommand(strSql, Conn);
					cmd.ExecuteNonQuery();
				}
			}


			// pa_collection names the table in c_table rather than thetable, so it is handled
			// apart from the list above.
			cmd=new OleDbCommand("delete from pa_collection where c_table='"+thetable+"'", Conn);
			cmd.ExecuteNonQuery();

			//删除模型文件
			path=Server.MapPath("/e/zdymodel/"+thetable+"/");
			if (System.IO.Directory.Exists(path))
			{
				try
				{
					System.IO.Directory.Delete(path,true);
				}
				catch{}
			}

			//删除表单设计
			path=(Server.MapPath("/e/zdyform/"+thetable+"/"));
			if (System.IO.Directory.Exists(path))
			{
				try
				{
					System.IO.Directory.Delete(path,true);
				}
				catch{}
			}
			
			// A failed drop, for example when the physical table no longer exists, is ignored, so
			// the registry row below is still deleted.
			try{cmd=new OleDbCommand("drop table "+thetable, Conn);cmd.ExecuteNonQuery();}catch{}//删除系统表

			// The pa_table row goes last; until this point the table still shows in the list.
			cmd=new OleDbCommand("delete from pa_table where thetable='"+thetable+"'", Conn);
			cmd.ExecuteNonQuery();
				
			Conn.Close();
			
			Log log=new Log();
			// Log entry for the current site cookie, recording the user and the removed table
			// name.
			log.Save(int.Parse(Request.Cookies["SiteId"].Value),1,"delete",1,UserName,"删除数据表("+thetable+")");
			// The script reloads this page and the frame named left so both show the reduced table
			// list; Response.End stops the rest of the page from rendering.
			Response.Write("<script language=javascript>location.href=location.href;parent.frames['left'].location.href=parent.frames['left'].location.href</script>");
			Response.End();
		}
	


		
		/// <summary>
		/// Rebuilds every generated file for one table; the same word-character check as in
		/// Data_Delete guards the name.
		/// </summary>
		protected void Update_File(object sender, CommandEventArgs e)
		{
			string thetable = e.CommandName;
			if(thetable==null||!Regex.IsMatch(thetable,"^\\w+$")){return;}
			// Opened once here for all the helpers below, which run their commands on this
			// connection and never open it themselves.
			Conn.Open();
			
			Update_ModelFile(thetable);
			// Four calls produce master/add, master/edit, member/add and member/edit controls,
			// each querying pa_field again.
			Create_FormFile("master", "add", thetable);
			Create_FormFile("master", "edit", thetable);
			Create_FormFile("member", "add", thetable);
			Create_FormFile("member", "edit", thetable);
			
			Update_DataList("master_dlst", thetable);
			Update_DataList("member_dlst", thetable);
			
			Update_Thelist(thetable);
			
			Conn.Close();
			// The command source must be a Button for this cast; its caption then reports the
			// update to the user.
			Button bt = (Button)sender;
			bt.Text="已更新!";
		}
				

		
		/*------------------------------------------------------------
		功　　能：更新模型文件
		--------------------------------------------------------------*/
		


		protected void Update_ModelFile(string Ftable)
		{ 
			string strSql;//SQL语句
			
			//模型ID
			string Fid;
			//模型类型
			string Ftype;
			//模型内容
			string Fcontrol;
			//页面代码
			string Fhtml;
			//加载模型页的地址
			string UrlPath;
		
		
			
			// Each pa_model row of the table becomes one generated file named data_<id> inside
			// /e/zdymodel/<table>/<thetype>/.
			OleDbCommand w=new OleDbCommand("select id,content,thetype from pa_model where thetable='"+Ftable+"'", Conn);
			OleDbDataReader 模型读取=w.ExecuteReader();
			while(模型读取.Read()){
				Fid=模型读取["id"].ToString();
				Ftype=模型读取["thetype"].ToString();
				Fcontrol=模型读取["content"].ToString();
				// For table pa_news and type list this joins to /e/zdymodel/pa_news/list/.
				string[] UrlPathList=new string[5]{"/e/zdymodel/",Ftable,"/",Ftype,"/"};
				UrlPath=string.Concat(UrlPathList);
				if(!System.IO.Directory.Exists(Server.MapPath(UrlPath))){System.IO.Directory.CreateDirectory(Server.MapPath(UrlPath));}//如果文件夹不存在就创建
				// ajax and custom types produce .aspx pages from their own templates; any other
				// type produces an .ascx from /e/usercontrol/<type>_zdymodel.ascx, which must
				// exist or opening it throws and stops the loop.
				if(Ftype=="ajax")
				{
					Fhtml=UrlPath+"data_"+Fid+".aspx";
					RegHTML(Fhtml,Fcontrol,"/e/aspx/ajax_zdymodel.aspx",Fid);
					continue;
				}
				else if(Ftype=="custom")
				{
					Fhtml=UrlPath+"data_"+Fid+".aspx";
					RegHTML(Fhtml,Fcontrol,"/e/aspx/custom_zdymodel.aspx",Fid);
				}
				else
				{
					Fhtml=UrlPath+"data_"+Fid+".ascx";
					RegHTML(Fhtml,Fcontrol,"/e/usercontrol/"+Ftype+"_zdymodel.ascx",Fid);
					
				}
			}
			模型读取.Close();
			
			
			// hasfile is set for every model of the table at once, and only after all files were
			// written without an exception.
			strSql="update pa_model set hasfile=1 where thetable='"+Ftable+"'";
			OleDbCommand cmd=new OleDbCommand(strSql, Conn);	
			cmd.ExecuteNonQuery();
		}
		/// <summary>
		/// Reads the template at UrlPath, fills its placeholders and writes the result to Fhtml;
		/// FileMode.Create overwrites any earlier file at that path.
		/// </summary>
		private void RegHTML(string Fhtml,string Fcontrol,string UrlPath,string Fid)
		{
			//服务器绝对路径
			string ServerPath;
			//二进制文件流
			FileStream fs;
			// Templates are read and written as UTF-8.
			System.Text.Encoding utf8=System.Text.Encoding.GetEncoding("UTF-8");
			ServerPath=Server.MapPath(UrlPath);

			fs = new FileStream(ServerPath, System.IO.FileMode.Open,System.IO.FileAccess.Read);
			System.IO.StreamReader myReader = new StreamReader(fs,utf8);
			string Ftemplate=myReader.ReadToEnd();//读取模板文件
			myReader.Close();
			
			// The model content goes in first, so a {pa:Model_Id} inside that content is also
			// replaced by the id on the next line.
			Ftemplate=Ftemplate.Replace("{pa:Model_Content}",Fcontrol);//将模型内容插入模板
			Ftemplate=Ftemplate.Replace("{pa:Model_Id}",Fid);
								
			ServerPath=Server.MapPath(Fhtml);
			fs = new FileStream(ServerPath, System.IO.FileMode.Create,System.IO.FileAccess.Write);
			StreamWriter myWriter = new StreamWriter(fs,utf8);
			myWriter.Write(Ftemplate);//写入数据到模型文件			
			myWriter.Flush();
			myWriter.Close();
			fs.Close();         	
		}
		/*=================结束：更新模型文件=======================*/
		
		
		/*------------------------------------------------------------
		功　　能：生成表单字段代码
		--------------------------------------------------------------*/
		private string EditColumn(string type,string  iId,string FieldName)
		{
		// Builds the HTML rows for one table's form: "master" picks fields flagged masteritem,
		// anything else picks memberitem, and iId "add" takes the *_form_add column while any
		// other value takes *_form_edit. The returned text holds server tags that use post,
		// r(...), InforId and SiteId, which are evaluated only when the generated control runs.
		string strSql;
		if(type=="master")
		{
			strSql="select * from pa_field where thetable='"+FieldName+"' and masteritem=1 and show=1 order by xuhao";
		}
		else
		{
			strSql="select * from pa_field where thetable='"+FieldName+"' and memberitem=1 and show=1 order by xuhao";
		}
		OleDbCommand Command = new OleDbCommand(strSql, Conn);
		OleDbDataReader EditReader=Command.ExecuteReader();
		string Control="";
		string checklist="";//提交前执行的脚本
		string mustname="";
		string mustfield="";
		string musttype="";
		// Makes sure the KindEditor script include is emitted once per form, even when the form
		// has several editor fields.
		int editorcount=0;//已加载编辑器脚本的标记
		// Used in row ids: for pa_news and field title the row id is tr_news_title.
		string shortname=FieldName.Replace("pa_","");
		string field;
		string FieldType;
		string showname;
		string showtip;
		string valuetype;
		string extra;
		string attribute;
		string default_value;
		string[] li;
		string[] value;
		string style;
		string fck_style;
		string necessary;//标记为必填项
		string formcode;//自定义表单代码
		bool iscustom;
		string customrow;
		while(EditReader.Read())
			{
				FieldType=EditReader["field_type"].ToString();
				showname=EditReader["field_name"].ToString();
				field=EditReader["field"].ToString();
				showtip="<span id=\""+field+"_tip\">"+EditReader["field_tip"].ToString()+"</span>";
				valuetype=EditReader["value_type"].ToString();
				extra="";
				// Each field's submit script is collected into the check function written at the
				// end of the form.
				if (EditReader["submit_js"].ToString().Trim() != "") { checklist += EditReader["submit_js"].ToString() + "\r\n"; }
				attribute = " " + EditReader["field_attribute"].ToString().Replace("\"", "\"").Replace("\r\n", "  ");
				default_value = EditReader["defaultvalue"].ToString();
				// Items are split on both newlines and "|", so "1,Yes\r\n2,No" and "1,Yes|2,No"
				// both give the entries "1,Yes" and "2,No".
				li=EditReader["items"].ToString().Replace("\r\n","|").Split('|');
				// Reused for each item; single-part items overwrite both of its slots.
				value=new string[2];
				style=EditReader["style"].ToString().Trim();
				// A non-empty style is wrapped into a style attribute, so the row markup can
				// append it directly.
				if(style!=""){style=" style='"+style+"' ";}
				fck_style=EditReader["fck_style"].ToString();
				necessary=EditReader["mustitem"].ToString();
				if(type=="master")
				{
					if(iId=="add"){formcode=EditReader["master_form_add"].ToString();}
					else{formcode=EditReader["master_form_edit"].ToString();}
				}
				else
				{
					if(iId=="add"){formcode=EditReader["member_form_add"].ToString();}
					else{formcode=EditReader["member_form_edit"].ToString();}
				}
				// Required fields get a red star and are appended to three comma lists that keep
				// the same order, each with a trailing comma, for example "title,content,".
				if(necessary=="1")
				{
					necessary="<span style='color:#ff0000'>*</span>";
					mustname+=showname+",";
					mustfield+=field+",";
					musttype+=FieldType+",";
				}
				else
				{
					necessary="";
				}

				//自定义表单代码，以<!--add-->开头时附加在默认控件之后
				iscustom=formcode!="" && formcode.IndexOf("<!--add-->")!=0;
				customrow=formcode;
				// Custom code that does not start with <tr is wrapped in a standard labelled row;
				// code that starts with <tr is used as given.
				if(formcode.IndexOf("<tr")!=0)
				{
					customrow="<tr id='tr_"+shortname+"_"+field+"'><td class='tdhead'>"+showname+necessary+"</td><td>"+formcode+"</td></tr>";
				}
				
				switch(FieldType)
				{
				case "text":
					if(iscustom){Control+=customrow+"\r\n";break;}
					if(valuetype=="datetime")
					{
						extra="<a href=\"javascript:open_calendar('"+field+"',1)\"><img src=/e/images/icon/date.gif border=0 height=20 hspace=2 align=absbottom></a>";
					}
					// Numeric text fields with no default start at "0" on the add form.
					if((valuetype=="int"||valuetype=="float")&&default_value=="")
					{
						default_value="0";
					}
					// Text inputs get maxlength 100 unless the field attribute already contains
					// maxlength=, checked without regard to case.
					if(attribute.ToLower().IndexOf("maxlength=")<0){attribute+=" maxlength='100' ";}
					if(valuetype=="datetime")
					{
						// On add, an empty default shows the current time; on edit, the stored
						// value is parsed and shown as yyyy-MM-dd HH:mm:ss.
						Control+="<tr id='tr_"+shortname+"_"+field+"'><td class='tdhead'>"+showname+necessary+"</td><td><input type=text name='"+field+"' id='"+field+"' value=\"<%if(post==\"add\"){Response.Write(\""+default_value+"\"==\"\"?DateTime.Now.ToString(\"yyyy-MM-dd HH:mm:ss\"):\""+default_value+"\");}else{Response.Write(DateTime.Parse(r(\""+field+"\")).ToString(\"yyyy-MM-dd HH:mm:ss\"));}%>\""+style+attribute+">"+extra+showtip+formcode+"</td></tr>\r\n";
					}
					else
					{
						Control+="<tr id='tr_"+shortname+"_"+field+"'><td class='tdhead'>"+showname+necessary+"</td><td><input type=text name='"+field+"' id='"+field+"' value=\"<%if(post==\"add\"){Response.Write(\""+default_value+"\");}else{Response.Write(r(\""+field+"\"));}%>\""+style+attribute+">"+extra+showtip+formcode+"</td></tr>\r\n";
					}
				break;
				
				case "textarea":
					if(iscustom){Control+=customrow+"\r\n";break;}
					Control+="<tr id='tr_"+shortname+"_"+field+"'><td class='tdhead' id='tr_"+shortname+"_"+field+"'>"+showname+necessary+"</td><td><textarea name='"+field+"' id='"+field+"'"+style+attribute+" ><%if(post==\"add\"){Response.Write(\""+default_value+"\");}else{Response.Write(r(\""+field+"\"));}%></textarea>"+showtip+formcode+"</td></tr>\r\n";
				break;
				
				
				case "editor":
					{
						string images_show_div="";
						// The remote-image and thumbnail options are added only for the master
						// form's content field.
						if(field=="content"&&type=="master"){
							images_show_div="<table width='100%' border='0' cellspacing='0' cellpadding='0'><tr><td><input name='saveimage' type='checkbox' value='1'/>保存远程图片(<input type='checkbox' name='addwatermark' value='1' checked/>加水印)&nbsp;<input name='autotitlepic' type='checkbox' value='1'/>提取第<input type='text' name='titlepic_num' value='1' size='2' onkeyup=if(isNaN(value))execCommand('undo') onblur=if(this.value=='')execCommand('undo')>张图为缩略图(缩略图宽<input type='text' name='thumbnail_width' id='thumbnail_width' value='400' size='2' onkeyup=if(isNaN(value))execCommand('undo') onblur=if(this.value=='')execCommand('undo')>px&nbsp;高<input type='text' name='thumbnail_height' id='thumbnail_height' value='400' size='2' onkeyup=if(isNaN(value))execCommand('undo') onblur=if(this.value=='')execCommand('undo')>px)</td></tr></table>";
						}
						if(iscustom){Control+=customrow+"\r\n";break;}
						// Editors with no configured style default to full width and 300px height.
						if (style==""){style=" style=\"width:100%;height:300px\" ";}
						Control+="<tr id='tr_"+shortname+"_"+field+"'><td class='tdhead'>"+showname+necessary+"</td><td><textarea name='"+field+"' id='"+field+"'"+style+attribute+" ><%if(post==\"add\"){Response.Write(\""+default_value+"\");}else{Response.Write(r(\""+field+"\"));}%></textarea>";
                        
						if(editorcount==0){
							Control+="<script charset=\"utf-8\" src=\"/e/incs/kindeditor/kindeditor.js\" type=\"text/javascript\"></script>";
							editorcount=1;
						}
					
						// A global KE_<field> variable keeps the editor instance so the check
						// function can sync its text back into the textarea before submit.
						Control+="<script type=\"text/javascript\">var KE_"+field+";";	//用于保存数据时自动把内容写入文本框					
						Control+="KindEditor.ready(function(K) {";
						Control+="KE_"+field+"= K.create(\"#"+field+"\",";
						Control+="{";
						Control+="uploadJson :kindeditor_uploadJson,";
						Control+="fileManagerJson :kindeditor_fileManagerJson,";
						// Master forms always allow the file manager; member forms take their
						// upload flags from server values in the generated control and never get
						// the file manager.
						if(type=="master")
						{
							Control+="allowFileManager :true,";
						}
						else
						{
							Control+="allowImageUpload:<%=Editor_ImageUpload%>,";
							Control+="allowFlashUpload:<%=Editor_FlashUpload%>,";
							Control+="allowMediaUpload:<%=Editor_FlashUpload%>,";
							Control+="allowFileUpload:<%=Editor_AttachmentUpload%>,";
							Control+="allowFileManager :false,";
						}
						// fck_style picks the toolbar variable: "simple" gives
						// kindeditor_simpleItems.
						Control+="items :kindeditor_"+fck_style+"Items,";
						Control+="filterMode :false,";
						Control+="extraFileUploadParams:{siteid:\"<%=SiteId%>\"}";
						Control+="}";
						Control+=");";
						Control+="});";
						Control+="</script>";
						checklist+="KE_"+field+".sync();\r\n";
						Control+=showtip+images_show_div+formcode+"</td></tr>\r\n";
					}
				break;
				
				case "image":
					if(iscustom){Control+=customrow+"\r\n";break;}
					// The delete link is visible only when the field has a value and the upload
					// link only when it is empty, so exactly one of them shows.
					extra="<a href=\"javascript:delete_file('"+FieldName+"','"+field+"',<%=InforId%>)\" id=\"delete_"+field+"\" style=\"padding-left:2px;display:<%=r(\""+field+"\")==\"\"?\"none\":\"\"%>\" title='删除图片'><img src=/e/images/public/del.gif border=0></a><a id='upload_"+field+"' href=\"javascript:open_upload('<%=SiteId%>','','image','"+FieldName+"','"+field+"','"+field+"')\" style=\"display:<%=r(\""+field+"\")==\"\"?\"\":\"none\"%>\"><img src='/e/images/public/attachimg.gif' border=0  hspace=2 alt='上传图片' align=absbottom></a>";
					if(type=="member")
					{
						// Member forms show the upload and delete links only when
						// Field_ImageUpload is "true".
						extra="<%if(Field_ImageUpload==\"true\"){%>"+extra+"<%}%>";
					}
					Control+="<tr id='tr_"+shortname+"_"+field+"'><td class='tdhead'>"+showname+necessary+"</td><td><input ondblclick=\"if(this.value!='')window.open(this.value)\" type=text name='"+field+"' id='"+field+"'  value=\"<%if(post==\"add\"){Response.Write(\""+default_value+"\");}else{Response.Write(r(\""+field+"\"));}%>\""+style+attribute+" >"+extra+showtip+formcode+"</td></tr>";
				break;
				


				case "images":
					// The member add form of pa_member gets no multi-image row at all.
					if(type=="member"&&iId=="add"&&FieldName=="pa_member"){break;}
					if(iscustom){Control+=customrow+"\r\n";break;}
					Control+="<tr id='tr_"+shortname+"_"+field+"'><td class='tdhead'>"+showname+necessary+"<br><input type='button' value='增加图片' class='f_bt' onclick=\"open_files('<%=SiteId%>','0','"+FieldName+"','"+field+"','images','<%=InforId%>')\"><br><input type='button' id='Edit_"+field+"' value='刷新图片' class='f_bt' onclick=\"Iframe_Submit('iframe_"+field+"')\" style='display:none'></td><td>";
					// The hidden input always posts 0; the images themselves are listed in an
					// iframe of file_list.aspx keyed by record, table, field and form type.
					Control+="<div id='"+field+"_box' style='width:98%;border:1px solid #cccccc;background-color:#ffffff;padding:5px 5px 5px 5px'><input type=hidden value='0' name='"+field+"' id='"+field+"'><iframe  id='iframe_"+field+"' name='iframe_"+field+"' allowtransparency='true' src='/e/aspx/file_list.aspx?id=<%=InforId%>&table="+FieldName+"&field="+field+"&fieldtype=images&sid=<%=SiteId%>&from="+type+"' frameborder=0 scroling=auto height=150px width=100% marginwidth=0 marginheight=0 align=center></iframe></div>"+showtip+formcode+"</td></tr>";
				break;


				case "file":
					if(iscustom){Control+=customrow+"\r\n";break;}
					extra="<a href=\"javascript:delete_file('"+FieldName+"','"+field+"',<%=InforId%>)\" id=\"delete_"+field+"\" style=\"padding-left:2px;display:<%=r(\""+field+"\")==\"\"?\"none\":\"\"%>\" title='删除文件'><img src=/e/images/public/del.gif border=0></a><a id='upload_"+field+"' href=\"javascript:open_upload('<%=SiteId%>','','file','"+FieldName+"','"+field+"','"+field+"')\" style=\"display:<%=r(\""+field+"\")==\"\"?\"\":\"none\"%>\"><img src='/e/images/public/attachment.gif' border=0  hspace=2 alt='上传文件' align=absbottom></a>";
					if(type=="member")
					{
						// Member forms show the attachment links only when Field_AttachmentUpload
						// is "true".
						extra="<%if(Field_AttachmentUpload==\"true\"){%>"+extra+"<%}%>";
					}
					Control+="<tr id='tr_"+shortname+"_"+field+"'><td class='tdhead'>"+showname+necessary+"</td><td><input ondblclick=\"if(this.value!='')window.open(this.value)\" type=text name='"+field+"' id='"+field+"'  value=\"<%if(post==\"add\"){Response.Write(\""+default_value+"\");}else{Response.Write(r(\""+field+"\"));}%>\""+style+attribute+" >"+extra+showtip+formcode+"</td></tr>";
				break;

				case "files":
					// The member add form of pa_member gets no multi-file row.
					if(type=="member"&&iId=="add"&&FieldName=="pa_member"){break;}
					if(iscustom){Control+=customrow+"\r\n";break;}
					Control+="<tr id='tr_"+shortname+"_"+field+"'><td class='tdhead'>"+showname+necessary+"<br><input type='button' value='增加文件' class='f_bt' onclick=\"open_files('<%=SiteId%>','0','"+FieldName+"','"+field+"','files','<%=InforId%>')\"><br><input type='button' id='Edit_"+field+"' value='刷新文件' class='f_bt' onclick=\"Iframe_Submit('iframe_"+field+"')\" style='display:none'></td><td>";
					Control+="<div id='"+field+"_box' style='width:98%;border:1px solid #cccccc;background-color:#ffffff;padding:5px 5px 5px 5px'><input type=hidden value='0' name='"+field+"' id='"+field+"'><iframe  id='iframe_"+field+"' name='iframe_"+field+"' allowtransparency='true' src='/e/aspx/file_list.aspx?id=<%=InforId%>&table="+FieldName+"&field="+field+"&fieldtype=files&sid=<%=SiteId%>&from="+type+"' frameborder=0 scroling=auto height=150px width=100% marginwidth=0 marginheight=0 align=center></iframe></div>"+showtip+formcode+"</td></tr>";
				break;
				
				case "select":
					if(iscustom){Control+=customrow+"\r\n";break;}
					Control+="<tr id='tr_"+shortname+"_"+field+"'><td class='tdhead'>"+showname+necessary+"</td><td><select name='"+field+"' id='"+field+"' "+attribute+" >";
					
					 //循环列出选项的下拉
					 for(int k=0; k<li.Length;k++)
					 {
						// "1,Red" gives value 1 and label Red; "Red" or "a,b,c" (not exactly two
						// parts) uses the whole text for both.
						if(li[k].Split(',').Length==2)
						{
						value=li[k].Split(',');
						}
						else
						{
						 value[0]=li[k];
						 value[1]=li[k];
						}
						// Skips blank entries such as the one left by a trailing newline; this
						// check exists only for select lists.
						if(value[0]==""&&value[1]==""){continue;}
						Control+="<option value=\""+value[0]+"\">"+value[1]+"</option>";
				   }

				   // The initial choice is made in the browser with Set_Selected, using the
				   // default on add and the stored value on edit.
				   Control+="</select>"+showtip+"<%if(post==\"add\"){%><script type=\"text/javascript\">Set_Selected(\""+default_value+"\",\""+field+"\")</script><%}else{%><script type=\"text/javascript\">Set_Selected(\"<%=r(\""+field+"\")%>\",\""+field+"\")</script><%}%>"+formcode+"</td></tr>";
				break;	
				
				
				
				case "checkbox":
					if(iscustom){Control+=customrow+"\r\n";break;}
					Control+="<tr id='tr_"+shortname+"_"+field+"'><td class='tdhead'>"+showname+necessary+"</td><td>";
					
					 //循环列出复选项
					 for(int k=0; k<li.Length;k++)
					 {
						if(li[k].Split(',').Length==2)
						{
						value=li[k].Split(',');
						}
						else
						{
						 value[0]=li[k];
						 value[1]=li[k];
						}
						// All boxes of a field share one name and id, so they post as one field;
						// Set_Checked below ticks them from the default or stored value.
						Control+=" <input type=checkbox  value=\""+value[0]+"\" name='"+field+"' id='"+field+"'>"+value[1];
				    }

					Control+=showtip+"<%if(post==\"add\"){%><script type=\"text/javascript\">Set_Checked(\""+default_value+"\",\""+field+"\")</script><%}else{%><script type=\"text/javascript\">Set_Checked(\"<%=r(\""+field+"\")%>\",\""+field+"\")</script><%}%>"+formcode+"</td></tr>";
				break;
				
				
				case "radio":
					if(iscustom){Control+=customrow+"\r\n";break;}
					Control+="<tr id='tr_"+shortname+"_"+field+"'><td class='tdhead'>"+showname+necessary+"</td><td>";
					
					 //循环列出单选项
					for(int k=0; k<li.Length;k++)
					 {
						if(li[k].Split(',').Length==2)
						{
						value=li[k].Split(',');
						}
						else
						{
						 value[0]=li[k];
						 value[1]=li[k];
						}
						// Radio buttons are marked checked by server code that compares each value
						// with the default on add or the stored value on edit.
						Control+=" <input type=radio value=\""+value[0]+"\"  name='"+field+"' id='"+field+"' <%if(post==\"add\"){Response.Write(\""+default_value+"\"==\""+value[0]+"\"?\"checked\":\"\");}else{Response.Write(r(\""+field+"\")==\""+value[0]+"\"?\"checked\":\"\");}%>>"+value[1];
				   }

					Control+=showtip+formcode+"</td></tr>";
				break;
				}
			}
			EditReader.Close();

		// Hidden lists of required labels, field names and types posted with the form, in matching
		// order.
		Control+="\r\n<input type='hidden' name='mustname' value='"+mustname+"'><input type='hidden' name='mustfield' value='"+mustfield+"'><input type='hidden' name='musttype' value='"+musttype+"'>";
		// Defines <table>_zdycheck, for example pa_news_zdycheck, which runs the collected submit
		// scripts and editor syncs and then returns true.
		Control+="\r\n<script  type='text/javascript'>\r\nfunction "+FieldName+"_zdycheck(){\r\n"+checklist+"return true;\r\n}\r\n</script>";

		 return Control;
		
		}
		/*=================结束：生成表单字段代码=======================*/
		

		

		
		/*------------------------------------------------------------
		功　　能：生成表单页面
		--------------------------------------------------------------
		type:master或member
		handlename:add或edit
		tablename:数据表
		--------------------------------------------------------------*/
		private void Create_FormFile(string type,string handlename,string tablename)
		{
			// Generated first, which needs the open Conn; the result replaces {pa:ReplaceContent}
			// in the shared template.ascx.
			string Content=EditColumn(type,handlename,tablename);
			string windowss;//表单文件路径
			string serverpath;
			
			//读取模板文件
			System.Text.Encoding utf8=System.Text.Encoding.GetEncoding("UTF-8");
			System.IO.FileStream fs = new FileStream(Server.MapPath("/e/zdyform/template.ascx"), System.IO.FileMode.Open,System.IO.FileAccess.Read);
			System.IO.StreamReader myReader = new StreamReader(fs,utf8);
			string ymoban=myReader.ReadToEnd();
			ymoban=ymoban.Replace("{pa:ReplaceContent}",Content);//将字段控件写入模板文件
			myReader.Close();


            //生成模板文件
            string tempath;
			if(type=="master")
			{
				tempath="/e/zdyform/"+tablename+"/master/"; 
			}
			else
			{
				tempath="/e/zdyform/"+tablename+"/member/";
			}
			
			if(System.IO.Directory.Exists(Server.MapPath(tempath))==false)
			{
				System.IO.Directory.CreateDirectory(Server.MapPath(tempath));//如果文件夹不存在就创建
			}
			
			// The result is stored as /e/zdyform/<table>/<master|member>/<add|edit>.ascx, for
			// example /e/zdyform/pa_news/member/edit.ascx.
			windowss=tempath+handlename+".ascx";//相对路径
			serverpath=Server.MapPath(windowss);
			fs = new FileStream(serverpath, System.IO.FileMode.Create,System.IO.FileAccess.Write);
			System.IO.StreamWriter myWriter = new StreamWriter(fs,utf8);
			myWriter.Write(ymoban);
			myWriter.Flush();
			myWriter.Close();
			fs.Close();
				                
		}
		
	  private void Update_Thelist(string thetable)
	  {
	  string head="";
	  string list="";
	  string strSql;
	  // Every field of the table is exported in xuhao order, with no list flag applied, unlike
	  // Update_DataList.
	  strSql="select [field] from pa_field where thetable='"+thetable+"' order by xuhao";

		OleDbCommand w=new OleDbCommand(strSql, Conn);
		OleDbDataReader Reader=w.ExecuteReader();
		// A running row number and the id column always come first in the export.
		head+="<td align=center>[xuhao]</td>";
		list+="<td align=center class=\"xuhao\"><%#xuhao++%></td>";
		head+="<td align=center>[id]</td>";
		list+="<td align=center class=\"id\"><%#DataBinder.Eval(Container.DataItem,\"id\")%></td>";
		while(Reader.Read())
		{
			head+="<td align=center>"+Reader["field"].ToString()+"</td>";
			list+="<td align=center x:str><%#DataBinder.Eval(Container.DataItem,\""+Reader["field"].ToString()+"\")%></td>";
		}
		Reader.Close();
		// pa_member gets username and password columns in front and thedate at the end; every
		// other table gets the four counter columns instead.
		if(thetable=="pa_member")
		{
			head="<td align=center>username</td><td align=center>userpassword</td>"+head;
			list="<td align=center x:str><%#DataBinder.Eval(Container.DataItem,\"username\")%></td><td align=center x:str><%#DataBinder.Eval(Container.DataItem,\"userpassword\")%></td>"+list;
			head+="<td align=center>thedate</td>";
			list+="<td align=center><%#DataBinder.Eval(Container.DataItem,\"thedate\")%></td>";
		}
		else{
			head+="<td align=center class=\"clicks\">clicks</td><td align=center class=\"comments\">comments</td><td align=center class=\"downloads\">downloads</td><td align=center class=\"reserves\">reserves</td>";
			list+="<td align=center class=\"clicks\"><%#DataBinder.Eval(Container.DataItem,\"clicks\")%></td><td align=center class=\"comments\"><%#DataBinder.Eval(Container.DataItem,\"comments\")%></td><td align=center class=\"downloads\"><%#DataBinder.Eval(Container.DataItem,\"downloads\")%></td><td align=center class=\"reserves\"><%#DataBinder.Eval(Container.DataItem,\"reserves\")%></td>";
		}
		
		
		//读取导出模板
		System.Text.Encoding utf8=System.Text.Encoding.GetEncoding("UTF-8");
		
		string windows;//文件绝对路径
		string url;//保存路径
		// The relative path resolves against this page's own folder, so the export template sits
		// next to this page.
		windows=Server.MapPath("data_export.aspx");
		url="/e/zdyform/"+thetable+"/master/";
		if(!System.IO.Directory.Exists(Server.MapPath(url))){System.IO.Directory.CreateDirectory(Server.MapPath(url));}
		// Output goes to /e/zdyform/<table>/master/data_export.aspx, inside the folder Data_Delete
		// removes.
		url+="data_export.aspx";
		
		FileStream fs = new FileStream(windows, System.IO.FileMode.Open,System.IO.FileAccess.Read);
		System.IO.StreamReader myReader = new StreamReader(fs,utf8);
		string wl=myReader.ReadToEnd();
		wl=wl.Replace("{pa:FieldHead}",head);
		wl=wl.Replace("{pa:FieldContent}",list);
		myReader.Close();
		
		//向文件中写入数据
		windows=Server.MapPath(url);
		
		fs = new FileStream(windows, System.IO.FileMode.Create,System.IO.FileAccess.Write);
		System.IO.StreamWriter myWriter = new StreamWriter(fs,utf8);
		myWriter.Write(wl);
		myWriter.Flush();
		myWriter.Close();
	  }
	  

	/// <summary>
	/// "master_dlst" selects the master list template and pa_field rows flagged masterlistitem; any
	/// other value selects the member template and memberlistitem rows.
	/// </summary>
	private void Update_DataList(string DL_type,string thetable)
	{
	string thetype_="";
	string head="";
	string list="";

	string strSql;
	// When pa_table has no row for the name, thetype_ stays empty and the feedback block below
	// stays commented out.
	strSql="select thetype from pa_table where thetable='"+thetable+"'";
	OleDbCommand cmd=new OleDbCommand(strSql, Conn);
	OleDbDataReader ListReader=cmd.ExecuteReader();
	if(ListReader.Read())
	{
		thetype_=ListReader["thetype"].ToString();
	}
	ListReader.Close();

	string windows;//模板文件路径
	string url;//保存目录
	string url1;//保存路径
	switch(DL_type)
	{
	case "master_dlst":
	windows=Server.MapPath("data_list.ascx");
	url="/e/zdymodel/"+thetable+"/master/";
	url1=url+"data_list.ascx";
	strSql="select field,field_name,listitem_words,field_type,value_type from pa_field where thetable='"+thetable+"' and masterlistitem=1 order by xuhao,id";
	break;
	default:
	windows=Server.MapPath("/e/member/mem_datalst.ascx");
	url="/e/zdymodel/"+thetable+"/member/";
	url1=url+"mem_datalst.ascx";
	strSql="select field,field_name,listitem_words,field_type,value_type from pa_field where thetable='"+thetable+"' and memberlistitem=1 order by xuhao,id";
	break;
	}

	string trstr="";
	cmd=new OleDbCommand(strSql, Conn);
	ListReader=cmd.ExecuteReader();
	while(ListReader.Read())
	{
	head+="<td noWrap>"+ListReader["field_name"].ToString()+"</td>";
	
	// An image field always shows the record's titlepic, falling back to noimage.gif, and never
	// the field's own value.
	if(ListReader["field_type"].ToString()=="image"){
			trstr="<img class=\"image\" src=\"<%#(DataBinder.Eval(Container.DataItem,\"titlepic\").ToString())==\"\"?\"/e/images/noimage.gif\":DataBinder.Eval(Container.DataItem,\"titlepic\").ToString()%>\">";
	  }
	  else if(ListReader["value_type"].ToString()=="datetime")
	  {
	   // listitem_words is pasted in as a literal argument of SubStr in the generated code, so it
	   // must hold a number; dates are formatted yyyy-MM-dd before being cut.
	   trstr="<%#SubStr(DataBinder.Eval(Container.DataItem,\""+ListReader["field"].ToString()+"\",\"{0:yyyy-MM-dd}\").ToString(),\""+ListReader["field"].ToString()+"\",\""+ListReader["field_type"].ToString()+"\","+ListReader["listitem_words"].ToString()+",true)%>";
	  }
	  else
	  {
	   trstr="<%#SubStr(DataBinder.Eval(Container.DataItem,\""+ListReader["field"].ToString()+"\").ToString(),\""+ListReader["field"].ToString()+"\",\""+ListReader["field_type"].ToString()+"\","+ListReader["listitem_words"].ToString()+",true)%>";
	  }
	  // The title column is wrapped in a detail link and prefixed with the sort name, replacing
	  // the text built above.
	  if(ListReader["field"].ToString()=="title")
	  {
	   trstr="<%#GetSortName(DataBinder.Eval(Container.DataItem,\"sort_id\").ToString())%><a <%#DetailUrl(DataBinder.Eval(Container.DataItem,\"static_dir\").ToString(),DataBinder.Eval(Container.DataItem,\"static_file\").ToString(),DataBinder.Eval(Container.DataItem,\"lanmu_id\").ToString(),DataBinder.Eval(Container.DataItem,\"subLanmu_id\").ToString(),DataBinder.Eval(Container.DataItem,\"id\").ToString(),DataBinder.Eval(Container.DataItem,\"zdy_url\").ToString(),DataBinder.Eval(Container.DataItem,\"permissions\").ToString(),DataBinder.Eval(Container.DataItem,\"checked\").ToString(),DataBinder.Eval(Container.DataItem,\"html\").ToString())%> target=\"_blank\">"+trstr+"</a>";
	   // True for both values that Update_File passes; it adds the title-picture icon and the top,
	   // recommended, new and hot labels.
	   if(DL_type=="master_dlst"||DL_type=="member_dlst")
	   {
	    trstr+="<img src=\"images/image.gif\" height=\"20px\" align=\"absmiddle\" title=\"带标题图片\" style=\"display:<%#(DataBinder.Eval(Container.DataItem,\"titlepic\").ToString())==\"\"?\"none\":\"\"%>\"><asp:Label ForeColor=\"#ff0000\" text=\"[顶]\"  visible='<%#Get_Bool(DataBinder.Eval(Container.DataItem,\"istop\").ToString())%>' runat=\"server\" Title='<%#\"置顶结束日期：\"+(DataBinder.Eval(Container.DataItem,\"actdate\")).ToString()%>' /><asp:Label ForeColor=\"#ff0000\" text=\"[荐]\"  visible='<%#Get_Bool(DataBinder.Eval(Container.DataItem,\"isgood\").ToString())%>' runat=\"server\" title=\"推荐信息\"/><asp:Label ForeColor=\"#ff0000\" text=\"[新]\"  visible='<%#Get_Bool(DataBinder.Eval(Container.DataItem,\"isnew\").ToString())%>' runat=\"server\" title=\"设为最新的信息\"/><asp:Label ForeColor=\"#ff0000\" text=\"[热]\"  visible='<%#Get_Bool(DataBinder.Eval(Container.DataItem,\"ishot\").ToString())%>' runat=\"server\" title=\"热门信息\"/><asp:Label id=\"lb_sign\" runat=\"server\" />";
	   }
	  }
	  list+="<td noWrap>"+trstr+"</td>";

  }
  ListReader.Close();
  
	// Creates /e/zdymodel/<table>/<master|member>/ when missing, before the file is written there.
	if(!System.IO.Directory.Exists(Server.MapPath(url))){System.IO.Directory.CreateDirectory(Server.MapPath(url));}
	
	System.Text.Encoding utf8=System.Text.Encoding.GetEncoding("UTF-8");
	
	FileStream fs = new FileStream(windows, System.IO.FileMode.Open,System.IO.FileAccess.Read);
	System.IO.StreamReader myReader = new StreamReader(fs,utf8);
	string wl=myReader.ReadToEnd();

    wl = wl.Replace("{pa:ReplaceListHead}", head).Replace("{pa:ReplaceListData}", list);
    if(thetype_=="feedback")
    {
        // For feedback tables the markers <!--feedback and feedback--> are removed, which turns
        // the block between them in the template into live markup.
        wl = wl.Replace("<!--feedback", "").Replace("feedback-->", "");
    }
	myReader.Close();

	windows=Server.MapPath(url1);
	
	fs = new FileStream(windows, System.IO.FileMode.Create,System.IO.FileAccess.Write);
	System.IO.StreamWriter myWriter = new StreamWriter(fs,utf8);
	myWriter.Write(wl);
	myWriter.Flush();
	myWriter.Close();
	}
	
		
		
		/*------------------------------------------------------------
		功　　能：获取字符串（发布类型）
		--------------------------------------------------------------
		Type:模型类型
		--------------------------------------------------------------*/
		protected string GetType(string Type)
		{
		// Maps a thetype value to its display label: "feedback" and "product" have their own
		// labels, and any other value, including empty, gets the general label.
		string name;
			switch(Type)
			{
				case "feedback":
					name="互动型";
					break;
				case "product":
					name="产品型";
					break;
				default:
					name="通用型";
					break;
			}
			return name;
		}
		/*================结束：获取字符串（发布类型）==========================*/
		
		
		/*------------------------------------------------------------
		功　　能：母版页>列表>绑定数据时触发
		--------------------------------------------------------------*/
		protected void Data_Bound(Object sender, RepeaterItemEventArgs e)
		{
		
		// Only item and alternating rows hold a Delete button; header and footer rows are skipped
		// so the lookup below finds a control.
		if (e.Item.ItemType == ListItemType.Item || e.Item.ItemType == ListItemType.AlternatingItem)
		{
		LinkButton DeleteButton = (LinkButton)e.Item.FindControl("Delete");
		// If the confirm dialog is cancelled, the handler returns false and no postback, and so no
		// delete, happens.
		DeleteButton.Attributes.Add("onclick", "return confirm('确定删除吗?此操作将同时删除此表相关的所有数据!');");
		}
		  
		}
		/*================结束：母版页>列表>绑定数据时触发==========================*/
		
		private bool IsNumber(string str)
		{
		//空字符串不是数字
        if (string.IsNullOrEmpty(str)) return false;
		//合法字符
		string Legal="0123456789";
		// Lowercasing changes none of the accepted characters; only ASCII digits pass, so "12" is
		// true, while "-1", "1.5" and an empty string are false.
		string lowerValue = str.ToLower();
		//遍历字符串
		for (int i = 0; i < lowerValue.Length; i++)
		{
			//不在合法字符中，返回False
			if (Legal.IndexOf(lowerValue[i]) == -1)
			{
				return false;
			}
		}
		//全部为数字输出True
		return true;
		}
		
	}
}
