/*
 * Builds two HTML snippets for a user-defined table named by the "table" query value: a submission
 * form placed in Content and a search form placed in Search. Page_Load checks the admin through
 * Master_Valicate, reads the site id from the SiteId cookie, and opens one OleDb connection that
 * every helper uses through the shared cn field. The helpers must run in the order Page_Load calls
 * them. GetShowYzm sets the captcha flag, the two sort binders fill the category option strings,
 * and OrderBind fills the sort dropdown, all before FormBind and SearchBind read those fields.
 * Field rows come from pa_field, filtered by tgitem, searchitem or sortitem and ordered by xuhao.
 */
namespace ValsaLia
{
	using System;
	using System.Web; 
	using System.Web.UI;
	using System.Data.OleDb;
	using System.Web.UI.WebControls;

	/// <summary>
	/// Per-row field values live in instance fields that FormBind and SearchBind overwrite on every
	/// reader row, so they carry no meaning from one row to the next.
	/// </summary>
	public class get_form : System.Web.UI.Page
	{
		protected System.Web.UI.WebControls.TextBox Content;
		protected System.Web.UI.WebControls.TextBox Search;
		/// <summary>
		/// sortid_form and sortid_search start null and gather option HTML across recursive calls;
		/// C# concatenation treats the null start as empty.
		/// </summary>
		string sortid_form,sortid_search,table,field_name,field,forms_type,value_type,defaultvalue,items;
		/// <summary>
		/// mustfield and needckeditor are only ever appended to, so they start null on each
		/// request's new page instance; NeedCheck and zdycheck are reset at the start of the bind
		/// methods.
		/// </summary>
		string zdycheck,style,fck_style,mustitem,NeedCheck,mustfield,needckeditor,field_attribute,calendar;
		/// <summary>
		/// Open only inside the first-load branch of Page_Load; every helper assumes it is already
		/// open.
		/// </summary>
		OleDbConnection cn;
		int siteid;
		int sort_level;
		string order_search,sort_prefix;
		/// <summary>
		/// Set by GetShowYzm, which defaults it to "0" before any lookup.
		/// </summary>
		string submit_showyzm;//是否启用提交验证码 参数1为启用
		string lc,Domain;

		protected void Page_Load(object src,EventArgs e)
		{
			Master_Valicate author=new Master_Valicate();
			author.Master_Check();
			lc=author._LC;
			Domain=author._Domain;
			// A missing SiteId cookie raises a NullReferenceException, and a non-numeric value
			// raises a FormatException.
			siteid =int.Parse (Request.Cookies["SiteId"].Value);
			table=Request.QueryString["table"];
			// A name that is empty or has any character outside ASCII letters, digits and
			// underscore becomes "". The name is later spliced into form names and JavaScript
			// identifiers such as set_<table>, which these characters keep valid.
			if(!IsSafeWord(table)) table="";
		    // On postback nothing is rebuilt and no connection is opened.
		    if(! this.Page.IsPostBack)
		    {
				Conn m=new Conn();
				string strconn= m.Constr();
				cn=new OleDbConnection(strconn);
				cn.Open();
				GetShowYzm(table);
				// Parent id 0 starts the walk at the root categories.
				FormSortBind(0);
				SearchSortBind(0);
		        OrderBind();
		        FormBind();
		        SearchBind();
				cn.Close();
		    }
		}

		//提交表单
		private void FormBind()
		{
			// The labels carry padding spaces that show inside the buttons.
			string submit_text=" 提交 ";
			string reset_text=" 重设 ";
			string forms_form;
			string[] va_array,va;
			int needcalendar;
			int j;

		    //取出表单字段
		    string strSql="select * from pa_field where thetable=? and tgitem=1 order by  xuhao";
		    OleDbCommand cmd=new  OleDbCommand(strSql,cn);
		    // OleDb binds parameters by position, so the name is ignored and the value fills the
		    // single ? placeholder. table is never null here, because Page_Load already turned a
		    // failing name into "".
		    cmd.Parameters.AddWithValue("@thetable",table==null?"":table);
		    OleDbDataReader dr=cmd.ExecuteReader();

			//form表单信息，javascript信息
		    forms_form="<script type=\"text/javascript\" src=\"/e/js/zdyform.js\"></script>\r\n<form name=\"" + table + "\" method=\"post\" Enctype=\"multipart/form-data\" action=\"/e/aspx/post.aspx\">\r\n<table border=1 cellpadding=5 cellspacing=0  align=center width=95%>";

			//定义
			NeedCheck="";
			// Collects each field's submit_js text; the collected text becomes the body of the
			// <table>_zdycheck script function ahead of its final return true.
			zdycheck="";
			// Becomes 1 when any text field has value type datetime, so calendar.js is prepended
			// once rather than once per field.
			needcalendar=0;

			//分类相关
			if(sortid_form!="" && sortid_form!=null)
			{
				// The category select appears only when FormSortBind produced options; non-leaf
				// categories in it are disabled and have an empty value.
				forms_form+="<tr><td align=right>分类&nbsp;&nbsp;</td><td><select name=\"sort\" id=\"sort\"><option value=\"\">选择分类</option>"+sortid_form+"</select></td></tr>";
			}
			
			while(dr.Read())
			{
			       //读必要参数
			       forms_type=dr["field_type"].ToString();
			       field_name=dr["field_name"].ToString();
			       field=dr["field"].ToString();
			       value_type=dr["value_type"].ToString();
			       calendar="";
			       // Line breaks inside the extra attributes become two spaces, so the attributes
			       // stay on the tag's line.
			       field_attribute=dr["field_attribute"].ToString().Replace(@"""",@"""").Replace("\r\n",@"  ");

			       if(dr["submit_js"].ToString().Trim()!="")
			       {
			            zdycheck+=dr["submit_js"].ToString()+"\r\n";
			       }

			       defaultvalue=dr["defaultvalue"].ToString();
			       // Option entries may be separated by line breaks or by "|". For example,
			       // "1,Yes\r\n0,No" becomes ["1,Yes","0,No"].
			       items=dr["items"].ToString().Replace("\r\n","|");
			       va_array = items.Split('|');
			       // va is reused for every entry. An entry that splits into exactly two comma
			       // parts replaces va with value and label; any other entry, such as "red" or
			       // "a,b,c", is written whole into both slots.
			       va= new string[2]; 
			       style=dr["style"].ToString();
			       fck_style=dr["fck_style"].ToString();

			       //提示性文字
			       mustitem=dr["mustitem"].ToString();
			       // A required field adds its display name, column and type, each followed by a
			       // comma, to three lists. Those lists are posted as the hidden mustname,
			       // mustfield and musttype values. An editor whose fck_style is "textarea" is
			       // listed as textarea, because no rich editor replaces it.
			       if(mustitem=="1")
			       {
			            mustitem=" <span style=\"color:#ff0000\">*</span>";
			            NeedCheck+=field_name+",";
			            mustfield+=field+",";
			            if(forms_type=="editor" && fck_style=="textarea")
			            {
			                 needckeditor+="textarea,";
			            }
			            else
			            {
			                 needckeditor+=forms_type+",";
			            }
			       }
			       else mustitem="&nbsp;&nbsp;";

			       switch(forms_type)
			       {
			              case "text":
			              //文本框
			                   if(field_attribute.ToLower().IndexOf("maxlength=")<0)   field_attribute+=" maxlength=\"50\" ";
			                   if(value_type=="datetime")
			                   {
			                        needcalendar=1;
			                        // The link passes the input's id to open_calendar, which
			                        // relies on the calendar.js include added after the loop.
			                        calendar="<a href=javascript:open_calendar(\"" + field + "\")><img src=/e/images/public/date.gif border=0 height=20 hspace=2 align=absbottom></a>";
			                   }
			                   forms_form+="\r\n<tr><td align=right>" + field_name + mustitem + "</td><td><input type=text name=\"" + field + "\" id=\"" + field + "\" value=\"" + defaultvalue + "\" style=\"" + style + "\" " + field_attribute + ">" + calendar + "</td></tr>";
			                   break;
			              case "textarea":
			              ////文本域
			                   forms_form+="\r\n<tr><td align=right>" + field_name + mustitem + "</td><td><textarea name=\"" + field + "\" id=\"" + field + "\"  style=\"" + style + "\" " + field_attribute + " >" + defaultvalue + "</textarea></td></tr>";
			                   break;
			              case "editor":
			              ////编辑器
			                   forms_form+="\r\n<tr><td align=right>" + field_name + mustitem + "</td><td><textarea name=\"" + field + "\" id=\"" + field + "\"  style=\"" + style + "\" " + field_attribute + " >" + defaultvalue + "</textarea></td></tr>";
			                   // Any fck_style other than "textarea" attaches FCKeditor to the
			                   // textarea of the same name, with fck_style as the toolbar set and
			                   // link, image and flash browsing and upload switched off. The
			                   // fckeditor.js include is written again for every such editor
			                   // field.
			                   if(fck_style!="textarea")
			                   {
			                        forms_form+=@"<script type=""text/javascript"" src=""/e/incs/fckeditor/fckeditor.js""></script>";
			                        forms_form+=@"<script  type=""text/javascript"">";
			                        forms_form+=@"var FCKeditor = new FCKeditor("""+field+@""");";
			                        forms_form+=@"FCKeditor.BasePath = ""/e/incs/fckeditor/"";";
			                        forms_form+=@"FCKeditor.Height = 400;";
			                        forms_form+=@"FCKeditor.Config[""LinkBrowser""]= false;";
			                        forms_form+=@"FCKeditor.Config[""ImageBrowser""]=false;";
			                        forms_form+=@"FCKeditor.Config[""FlashBrowser""]=false;";
			                        forms_form+=@"FCKeditor.Config[""LinkUpload""] = false;";
			                        forms_form+=@"FCKeditor.Config[""ImageUpload""] =false;";
			                        forms_form+=@"FCKeditor.Config[""FlashUpload""] =false;";
			                        forms_form+=@"FCKeditor.ToolbarSet =""" + fck_style + @""";";
			                        forms_form+=@"FCKeditor.ReplaceTextarea();";
			                        forms_form+=@"</script>";
			                   }
			                   break;
			              // Image and file fields render the same file input with no id attribute.
			              case "image":
			              //图片上传
			                   forms_form+="\r\n<tr><td align=right>" + field_name + mustitem + "</td><td><input type=file name=\"" + field + "\"  value=\"" + defaultvalue + "\" style=\"" + style + "\" " + field_attribute + " ></td></tr>";
			                   break;
			              case "file":
			              //文件上传
			                   forms_form+="\r\n<tr><td align=right>" + field_name + mustitem + "</td><td><input type=file name=\"" + field + "\"  value=\"" + defaultvalue + "\" style=\"" + style + "\" " + field_attribute + " ></td></tr>";
			                   break;
			              case "select":
			              //下拉菜单
			                   forms_form+="\r\n<tr><td align=right>" + field_name + mustitem + "</td><td><select name=\"" + field + "\" " + field_attribute + " >";
			                   for( j=0;j<va_array.Length;j++)                      
			                   {
			                        // An option is preselected only when its value equals the
			                        // whole defaultvalue string exactly.
			                        if(va_array[j].Split(',').Length==2) {va=va_array[j].Split(',');}else{va[0]=va_array[j];va[1]=va_array[j];}
			                        if(va[0]==defaultvalue)
			                             forms_form+="<option value=\"" + va[0] + "\" selected>" + va[1] + "</option>";
			                        else forms_form+="<option value=\"" + va[0] + "\">" + va[1] + "</option>";
			                   }
			                   forms_form+="</select></td></tr>";
			                   break;
			              case "checkbox":
			              //多值复选框
			                   forms_form+="\r\n<tr><td align=right>" + field_name + mustitem + "</td><td>";
			                   for( j=0;j<va_array.Length;j++)                      
			                   {
			                        if(va_array[j].Split(',').Length==2) {va=va_array[j].Split(',');}else{va[0]=va_array[j];va[1]=va_array[j];}
			                        // Because the comparison is against the whole defaultvalue, at
			                        // most the boxes whose value equals that one string start
			                        // checked.
			                        if(va[0]==defaultvalue)
			                             forms_form+=" <input type=checkbox  value=\"" + va[0] + "\" checked name=\"" + field + "\">" + va[1];
			                        else forms_form+=" <input type=checkbox  value=\"" + va[0] + "\" name=\"" + field + "\">" + va[1];
			                   }
			                   forms_form+="</td></tr>";
			                   break;
			              case "radio":
			              //单选框radio
			                   forms_form+="\r\n<tr><td align=right>" + field_name + mustitem + "</td><td>";
			                   for( j=0;j<va_array.Length;j++)                      
			                   {
			                        if(va_array[j].Split(',').Length==2) {va=va_array[j].Split(',');}else{va[0]=va_array[j];va[1]=va_array[j];}
			                        if(va[0]==defaultvalue)
			                             forms_form+=" <input type=radio value=\"" + va[0] + "\" checked name=\"" + field + "\">" + va[1];
			                        else forms_form+=" <input type=radio value=\"" + va[0] + "\"  name=\"" + field + "\">" + va[1];
			                   }
			                   forms_form+="</td></tr>";
			                   break;
			       }  //跳出switch

			}//while
			dr.Close();

			//添加验证码支持
			if(submit_showyzm=="1")
			{
			   // The captcha row appears only when the table's show_tgyzm is "1"; clicking the
			   // image calls Code_Change with the image id.
			   forms_form+="\r\n<tr><td align=right>验证码<span style=\"color:#ff0000\">*</span></td><td><input type=text name=\"vcode\" id=\"vcode\" maxlength=4 size=4> <img src=\"/e/aspx/yzm.aspx\" onclick=Code_Change(\"vcode_img\") align=absmiddle border=0 id=\"vcode_img\" style=\"cursor:pointer\" alt=\"点击更换\"></td></tr>";
			}

			// insertdatabase is posted as 1, formtable and siteid name the target, and the mail
			// fields start empty. The send control is a plain button, so posting depends on the
			// set_<table> function its onclick calls.
			forms_form+="\r\n<tr><td colspan=2 align=center><input type=\"hidden\" name=\"checked\" value=\"0\"><input type=\"hidden\" name=\"showcode\" value=\"0\"><input type=\"hidden\" name=\"to\" value=\"\"><input type=\"hidden\" name=\"mailto\" value=\"\"><input type=\"hidden\" name=\"mailreply\" value=\"\"><input type=\"hidden\" name=\"mailsubject\" value=\"\"><input type=\"hidden\" name=\"mailbody\" value=\"\"><input type=\"hidden\" name=\"insertdatabase\" value=\"1\"><input type=\"hidden\" name=\"siteid\" value=\"" + siteid + "\"><input type=\"hidden\" name=\"formtable\" value=\"" + table + "\"><input type=\"hidden\" name=\"mustname\" value=\"" + NeedCheck + "\"><input type=\"hidden\" name=\"mustfield\" value=\"" + mustfield + "\"><input type=\"hidden\" name=\"musttype\" value=\"" + needckeditor + "\"><input type=\"button\" class=\"bt\" value=\"" + submit_text + "\" onclick=\"return set_" + table + "()\"> <input type=\"reset\" value=\"" + reset_text + "\" class=\"bt\"></td></tr></table>\r\n</form>";

			// set_<table> empties the four mail fields and then returns whatever Check_ZdyForm
			// returns for this form name.
			forms_form+="\r\n<script type=\"text/javascript\">\r\nfunction set_" + table + "()\r\n{\r\ndocument.forms[\"" + table + "\"].mailto.value=\"\";\r\ndocument.forms[\"" + table + "\"].mailreply.value=\"\";\r\ndocument.forms[\"" + table + "\"].mailsubject.value=\"\";\r\ndocument.forms[\"" + table + "\"].mailbody.value=\"\";\r\nreturn Check_ZdyForm(\"" + table + "\");\r\n}\r\n";

			//类型检测函数
			forms_form+="\r\nfunction " + table + "_zdycheck(){\r\n" + zdycheck + "return true;\r\n}\r\n</script>";

			if(needcalendar==1)
			{
				// The calendar script is placed before the script that loads zdyform.js, so it is
				// the first tag in the snippet.
				forms_form="<script type=\"text/javascript\" src=\"/e/js/calendar.js\"></script>"+forms_form;
			}
			// The whole snippet is assigned as plain text to the Content box.
			Content.Text=forms_form;
		}
			
		//搜索表单
		private void SearchBind()
		{
			string search_text=" 搜索 ";
			string search_form,modelid;
			string[] va_array,va;
			int needcalendar;
			int j;

		    //取出搜索字段
		    string strSql="select * from pa_field where thetable=? and searchitem>0  order by xuhao";
		    OleDbCommand cmd=new  OleDbCommand(strSql,cn);
		    // As in FormBind, the value goes to the single ? placeholder, and table is never null
		    // at this point.
		    cmd.Parameters.AddWithValue("@thetable",table==null?"":table);
		    OleDbDataReader dr=cmd.ExecuteReader();
		    // The search form submits by GET to /e/search/ in a target named zdy_search. Its name
		    // gets an S_ prefix so it differs from the submission form's name.
		    search_form="<form name=\"S_" + table + "\" method=\"get\" target=\"zdy_search\" action=\"/e/search/\">\r\n";

			//定义
			NeedCheck="";
			// Set to 1 only by datetime text fields, which also switch to range inputs below.
			needcalendar=0;

			//分类相关
			if(sortid_search!="" && sortid_search!=null)
			{
				// Value 0 stands for all categories. Unlike the submission form, non-leaf
				// categories here are enabled and keep their ids, as built by SearchSortBind.
				search_form+="分类：<select name=\"sortid\" id=\"sortid\"><option value=\"0\">所有类别</option>"+sortid_search+"</select><br>";
			}

		    while (dr.Read()) 
			{ 
			       calendar="";
			       forms_type=dr["field_type"].ToString();    //字段类型
			       field_name=dr["field_name"].ToString(); //字段显示名称
			       field=dr["field"].ToString();    //字段名称
			       value_type=dr["value_type"].ToString();     //字段参数值类型
			       field_attribute=dr["field_attribute"].ToString().Replace(@"""",@"""").Replace("\r\n",@"  ");
			       defaultvalue=dr["defaultvalue"].ToString();
			       items=dr["items"].ToString().Replace("\r\n","|");
			       va_array = items.Split('|');
			       va= new string[2]; 
			       style=dr["style"].ToString();

			       switch(forms_type)
			       {
			              case "text":
			              //文本框
			                   if(field_attribute.ToLower().IndexOf("maxlength=")<0)   field_attribute+=" maxlength=\"50\" ";
			                   // A datetime field becomes a range of two inputs, <field>_min and
			                   // <field>_max, each limited to 10 characters and each with its own
			                   // calendar link. For field "pubdate" the names are pubdate_min and
			                   // pubdate_max.
			                   if(value_type=="datetime")
			                   {
			                        //日期范围
			                        needcalendar=1;
			                        calendar="<a href=javascript:open_calendar(\"" + field + "_min\")><img src=/e/images/public/date.gif border=0 height=20 hspace=2 align=absbottom></a>";
			                        search_form+=field_name + "：<input type=text name=\"" + field + "_min\" id=\"" + field + "_min\" maxlength=\"10\">" + calendar;
			                        calendar="<a href=javascript:open_calendar(\"" + field + "_max\")><img src=/e/images/public/date.gif border=0 height=20 hspace=2 align=absbottom></a>";
			                        search_form+=" 至 <input type=text name=\"" + field + "_max\" id=\"" + field + "_max\" maxlength=\"10\">" + calendar + "<br>";
			                   }
			                   else
			                   {
			                        search_form+=field_name + "：<input type=text name=\"" + field + "\" id=\"" + field + "\" value=\"" + defaultvalue + "\" " + field_attribute + "><br>";
			                   }
			                   break;
			              case "select":
			              ////下拉项列表
			                   search_form+=field_name + "： <select name=\"" + field + "\" id=\"" + field + "\" " + field_attribute + " >";
			                   for( j=0;j<va_array.Length;j++)                      
			                   {
			                        if(va_array[j].Split(',').Length==2) {va=va_array[j].Split(',');}else{va[0]=va_array[j];va[1]=va_array[j];}
			                        if(va[0]==defaultvalue)
			                             search_form+="<option value=\"" + va[0] + "\" selected>" + va[1] + "</option>";
			                        else search_form+="<option value=\"" + va[0] + "\">" + va[1] + "</option>";
			                   }
			                   search_form+="</select><br>";
			                   break;
			              case "checkbox":
			              //多值复选框
			                   search_form+=field_name+"：";
			                   for( j=0;j<va_array.Length;j++)                      
			                   {
			                        if(va_array[j].Split(',').Length==2) {va=va_array[j].Split(',');}else{va[0]=va_array[j];va[1]=va_array[j];}
			                        if(va[0]==defaultvalue)
			                             search_form+=" <input type=checkbox value=\"" + va[0] + "\" checked name=\"" + field + "\">" + va[1];
			                        else search_form+=" <input type=checkbox value=\"" + va[0] + "\" name=\"" + field + "\">" + va[1];
			                   }
			                   search_form+="<br>";
			                   break;
			              case "radio":
			              ////单值单选框radio
			                   search_form+=field_name+"：";
			                   for( j=0;j<va_array.Length;j++)                      
			                   {
			                        if(va_array[j].Split(',').Length==2) {va=va_array[j].Split(',');}else{va[0]=va_array[j];va[1]=va_array[j];}
			                        if(va[0]==defaultvalue)
			                             search_form+=" <input type=radio value=\"" + va[0] + "\" checked name=\"" + field + "\">" + va[1];
			                        else search_form+=" <input type=radio value=\"" + va[0] + "\"  name=\"" + field + "\">" + va[1];
			                   }
			                   search_form+="<br>";
			                   break;
			              // Any other type, such as textarea, editor, image or file, is searched
			              // through a plain text input.
			              default:
			                   search_form+=field_name + "：<input type=text name=\"" + field + "\" id=\"" + field + "\" value=\"" + defaultvalue + "\" " + field_attribute + "><br>";
			                   break;
			       }
			}
			dr.Close();

			//搜索模型
			modelid="0";
			// Only the first search model by xuhao is used; modelid stays "0" when the table has
			// none.
			strSql="select id from pa_model where thetable=? and thetype='search'  order by xuhao";
			cmd=new OleDbCommand(strSql,cn);
			cmd.Parameters.AddWithValue("@thetable",table==null?"":table);
			dr=cmd.ExecuteReader();
			if(dr.Read())
			{
				modelid=dr["id"].ToString();
			}
			dr.Close();

			// order_search is the dropdown OrderBind built earlier in Page_Load.
			search_form+="排序："+order_search+"<br>";
			// The page size defaults to 20.
			search_form+="每页显示数：<input type=\"text\" name=\"pagesize\" value=\"20\" size=\"5\" maxlength=\"9\"><br>";
			search_form+="<!--以上html代码可根据需要删除和修改-->";
			search_form+="<input type=\"hidden\" name=\"modelid\" value=\"" + modelid + "\"><input type=\"hidden\" name=\"siteid\" value=\"" + siteid + "\"><input type=\"submit\" class=\"bt\" value=\"" + search_text + "\">\r\n</form>";

			if(needcalendar==1)
			{
				search_form="<script type=\"text/javascript\" src=\"/e/js/calendar.js\"></script>"+search_form;
			}
			Search.Text=search_form;
		}

		//排序选项
		private void OrderBind()
		{
			 // Rebuilt from scratch on each call, so the value does not grow across calls.
			 order_search="<select name=\"order\" id=\"order\">\r\n";
			 string strSql="select [field],[field_name] from pa_field where thetable=? and sortitem=1 order by xuhao";
			 OleDbCommand cmd=new  OleDbCommand(strSql,cn);
			 cmd.Parameters.AddWithValue("@thetable",table==null?"":table);
			 OleDbDataReader dr=cmd.ExecuteReader();	
			 while (dr.Read()) 
			 { 
			        // Each sortable field gives two options, descending first. For field "price"
			        // named 价格, the values are "price desc" and "price".
			        order_search+="<option value=\"" + dr["field"].ToString() +" desc\">按"+dr["field_name"].ToString()+ "↓</option>\r\n";
			        order_search+="<option value=\"" + dr["field"].ToString() +"\">按"+dr["field_name"].ToString()+"↑</option>\r\n";
			 }
			 dr.Close();
			 // Four fixed descending orders (id, clicks, downloads, comments) always follow the
			 // field-based ones.
			 order_search+="<option value=\"id desc\">按Id↓</option>\r\n";
			 order_search+="<option value=\"clicks desc\">按点击↓</option>\r\n";
			 order_search+="<option value=\"downloads desc\">按下载↓</option>\r\n";
			 order_search+="<option value=\"comments desc\">按评论↓</option>\r\n";
			 order_search+="</select>\r\n";
		}

		//提交表单的栏目读取
		private void FormSortBind(int parentID)
		{
			// parentID and siteid are integers written into the SQL; the table name goes through
			// the ? parameter.
			string strSql="select id,sort_level,sort_name,final_sort from pa_sort where parent_id="+parentID+" and thetable=? and site_id="+siteid+" order by xuhao";
			OleDbCommand cmd=new  OleDbCommand(strSql,cn);
			cmd.Parameters.AddWithValue("@thetable",table==null?"":table);
			OleDbDataReader dr=cmd.ExecuteReader();
			string selected="";
			while(dr.Read())
			{
				sort_prefix="";
				// The indent is (level-1) groups of three &nbsp; plus "|-" for levels above 1.
				// Level 3 gives six &nbsp; then "|-", and level 1 gets no prefix.
				sort_level=int.Parse(dr["sort_level"].ToString());
				for(int i=0;i<sort_level-1;i++)
				{ 
					sort_prefix+="&nbsp;&nbsp;&nbsp;";
				}
				if(sort_level>1) sort_prefix+="|-";

				// Leaf categories (final_sort "1") are selectable and carry their id. Other
				// categories become disabled headings with an empty value, marked rootnode at
				// level 1 and childnode deeper.
				if(dr["final_sort"].ToString()=="1")
				{
					sortid_form+="<option value=\"" + dr["id"].ToString() + "\">" + sort_prefix + dr["sort_name"].ToString() + "</option>\r\n";
				}
				else
				{
					if(sort_level==1) selected=" class=\"rootnode\" ";else selected=" class=\"childnode\" ";
					sortid_form+="<option value=\"\" " + selected + " disabled=\"disabled\">" + sort_prefix + dr["sort_name"].ToString() + "</option>\r\n";
					// The recursion runs while this level's reader is still open, so each child's
					// options follow its heading in depth-first order. sort_level and sort_prefix
					// are shared fields, but each row sets them before use, so the recursive call
					// does not disturb them.
					FormSortBind(int.Parse(dr["id"].ToString()));
				}
			}
			dr.Close();
		}

		//搜索表单的栏目读取
		private void SearchSortBind(int parentID)
		{
			// Same walk as FormSortBind, with the same indenting and depth-first order; it differs
			// only in how non-leaf categories are emitted.
			string strSql="select id,sort_level,sort_name,final_sort from pa_sort where parent_id="+parentID+" and thetable=? and site_id="+siteid+" order by xuhao";
			OleDbCommand cmd=new  OleDbCommand(strSql,cn);
			cmd.Parameters.AddWithValue("@thetable",table==null?"":table);
			OleDbDataReader dr=cmd.ExecuteReader();
			string selected="";
			while(dr.Read())
			{
				sort_prefix="";
				sort_level=int.Parse(dr["sort_level"].ToString());
				for(int i=0;i<sort_level-1;i++)
				{ 
					sort_prefix+="&nbsp;&nbsp;&nbsp;";
				}
				if(sort_level>1) sort_prefix+="|-";

				if(dr["final_sort"].ToString()=="1")
				{
					sortid_search+="<option value=\"" + dr["id"].ToString() + "\">" + sort_prefix + dr["sort_name"].ToString() + "</option>\r\n";
				}
				else
				{
					if(sort_level==1) selected=" class=\"rootnode\" ";else selected=" class=\"childnode\" ";
					// Non-leaf categories stay enabled and carry their id, so a whole branch can
					// be picked in the search form.
					sortid_search+="<option value=\"" + dr["id"].ToString() + "\" " + selected + ">" + sort_prefix + dr["sort_name"].ToString() + "</option>\r\n";
					SearchSortBind(int.Parse(dr["id"].ToString()));
				}
			}
			dr.Close();
		}

		private bool IsSafeWord(string word)
		{
			string full;
            char cell;
            int i;
			bool retint;
            // Null or empty input returns false, which makes Page_Load set the table name to "".
            if(word==null || word=="")
			{
				retint=false;
			}
            else
			{
				retint=true;
				// The input is lowercased before each check, so capitals pass too. "News_2"
				// returns true, while "a-b" stops at '-' and returns false.
				full = "0123456789abcdefghijklmnopqrstuvwxyz_";
				for (i = 0; i < word.Length; i++)
				{
					cell = word.ToLower()[i];
					if (full.IndexOf(cell) == -1)
					{
						retint = false;
						break;
					}
				}
			}
			return retint;		
		}
		
		//读取是否启用提交验证码
		private void GetShowYzm(string thetables)
		{
			// The flag stays "0" when the name fails the check or when pa_table has no row for it.
			submit_showyzm="0";
			if(IsSafeWord(thetables))
			{
				// The name is written straight into the SQL only after IsSafeWord limits it to
				// letters, digits and underscore.
				string strSql="select show_tgyzm from pa_table where thetable='"+thetables+"'";
			    OleDbCommand cmd=new OleDbCommand(strSql,cn);
			    OleDbDataReader dr=cmd.ExecuteReader();
				if(dr.Read())
				{
					submit_showyzm=dr["show_tgyzm"].ToString();
				}
				dr.Close();
			}
		}
	}
}
