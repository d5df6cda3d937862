/*
 * Lists the field definitions stored in pa_field for one content table and lets an administrator
 * rename, reorder, flag or drop those fields, then regenerates page templates from them. Page_Load
 * checks the admin login, picks the table from the query string and, on a first request, either
 * rebuilds forms (posted act=updateform) or binds the repeater. Data_Update writes each repeater
 * row back to pa_field and then runs the form, list and export generators, which all read pa_field
 * through the shared myconn and need it open. Each generator reads a UTF-8 skeleton file, swaps
 * its placeholder tokens for generated markup and writes the result into a per-table folder under
 * /e/zdyform/ or /e/zdymodel/.
 */
namespace ValsaLia {
using System;
using System.IO;
using System.Data;
using System.Configuration;
using System.Security.Cryptography;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

public class field_list : System.Web.UI.Page {
  /// <summary>
  /// Each repeater item carries the Dl_* checkboxes, Lb_* labels, Tb_Title/Tb_Xuaho text boxes and
  /// the Lb_id label that Data_Bound fills and Data_Update reads back.
  /// </summary>
  protected System.Web.UI.WebControls.Repeater DL_1;

  /// <summary>
  /// Created on every request in Page_Load; each handler opens and closes it itself, and the
  /// generator methods expect it to be open when called.
  /// </summary>
  System.Data.OleDb.OleDbConnection myconn;
  /// <summary>
  /// Comes from the query string, or from the posted form in the updateform case; it is used in
  /// SQL, generated markup and folder paths alike.
  /// </summary>
  protected string TheTable;
  string s_actloginname,s_lc;
  /// <summary>
  /// sqlPrefix is "N" only when DbType is "1"; otherwise it stays null and concatenates as an empty
  /// string, so field_name is written as N'...' or as plain '...'.
  /// </summary>
  string SiteDomain,sqlPrefix;

  ///<summary>
  /// 页面装载 
  ///</summary>
  protected void Page_Load(Object src, EventArgs e)
  {
    //取得管理员登录信息
    Master_Valicate master = new Master_Valicate();
    // The login check runs before anything else reads the request; the user name it yields is
    // later written into the operation log.
    master.Master_Check();
    s_actloginname = master._UserName;
    s_lc = master._LC;
    SiteDomain = master._Domain;
    // May be null when no table parameter is given; Sql_Filter and the "?? \"\"" parameters turn
    // that into an empty string.
    TheTable = Request.QueryString["table"];

    // With DbType "1" the update in Data_Update prefixes the text literal with N, which marks a
    // Unicode string literal in SQL Server syntax.
    if(System.Configuration.ConfigurationManager.AppSettings["DbType"].ToString()=="1"){
      sqlPrefix="N";
    }

    // The connection object is built on postbacks too, because Data_Update and Data_Delete open it
    // themselves; only the first-request branch opens it here.
    Conn conn=new Conn();myconn = conn.OleDbConn();
    // On postback nothing below runs: the repeater is restored from view state and the button
    // handlers do the work.
    if(!Page.IsPostBack){
      myconn.Open();
      // A first-request POST with act=updateform skips the listing and only regenerates templates,
      // taking the table name from the form instead of the query string.
      if (Request.Form["act"]=="updateform")
      {
        TheTable=Request.Form["table"];
        Rebuild_Forms();
      }
      else
      {
        // For the member table the two standard fields are ensured before binding, so they exist
        // in pa_field by the time the list is read.
        if(TheTable=="pa_member"){
          Add_MemberFields();
        }
        Field_Bind();
      }
      myconn.Close();
    }
  }

 //会员表增加 truename email两个字段
 private void Add_MemberFields(){
	   // Each field is looked up by name and table and inserted only when missing, so repeated
	   // page loads do not add duplicate rows.
	   string sqlcheckmss="select id from pa_field where field='truename' and thetable='pa_member'";
	   System.Data.OleDb.OleDbCommand mycommcheckmss = new System.Data.OleDb.OleDbCommand(sqlcheckmss, myconn);
	   System.Data.OleDb.OleDbDataReader mydrcheckmss = mycommcheckmss.ExecuteReader();
	   if(!mydrcheckmss.Read()){
	     // truename is added as a required, visible system field with xuhao 2; sys_field=1 makes
	     // Data_Bound disable its delete button.
	     sqlcheckmss="insert into pa_field(thetable,field,field_name,field_type,value_type,mustitem,sys_field,xuhao,show) values('pa_member','truename','联系人','text','nvarchar',1,1,2,1)";
		System.Data.OleDb.OleDbCommand mycommamss = new System.Data.OleDb.OleDbCommand(sqlcheckmss, myconn);
		mycommamss.ExecuteNonQuery();
	   }
	   mydrcheckmss.Close();

	   sqlcheckmss="select id from pa_field where field='email' and thetable='pa_member'";
	   System.Data.OleDb.OleDbCommand mycommcheckmss2 = new System.Data.OleDb.OleDbCommand(sqlcheckmss, myconn);
	   System.Data.OleDb.OleDbDataReader mydrcheckmss2 = mycommcheckmss2.ExecuteReader();
	   if(!mydrcheckmss2.Read()){
	     // email gets the same flags but xuhao 1 and sortitem 0, so in xuhao order it is listed
	     // before truename.
	     sqlcheckmss="insert into pa_field(thetable,field,field_name,field_type,value_type,mustitem,sortitem,sys_field,xuhao,show) values('pa_member','email','邮箱','text','nvarchar',1,0,1,1,1)";
		System.Data.OleDb.OleDbCommand mycommamss = new System.Data.OleDb.OleDbCommand(sqlcheckmss, myconn);
		mycommamss.ExecuteNonQuery();
	   }
	   mydrcheckmss2.Close();
 }

  private void Field_Bind(){
     DataSet Myds;
     // Only rows with show=1 are listed, ordered by xuhao and then id, so fields with equal xuhao
     // keep their insertion order.
     string sql = "select * from pa_field where thetable='"+Sql_Filter(TheTable)+"' and show=1 order by xuhao,id";
     // 创建DataAapter
     System.Data.OleDb.OleDbDataAdapter myDC = new System.Data.OleDb.OleDbDataAdapter(sql, myconn);
     Myds = new DataSet();
     myDC.Fill(Myds, "tb");
     
     // Data_Bound has the shape of the repeater's item-bound handler and sets the checkboxes from
     // the Lb_* label values of each bound row.
     DL_1.DataSource = Myds.Tables["tb"].DefaultView;
     DL_1.DataBind();
  }

  ///<summary>
  ///提交 修改 
  ///</summary>
  protected void Data_Update(Object sender, EventArgs e) {
    myconn.Open();
    // Each repeater item stands for one pa_field row, identified by the id in its Lb_id label.
    for (int i = 0; i < DL_1.Items.Count; i++) { 
      // Every flag starts at 0 and becomes 1 only when its checkbox is checked; controls that
      // Data_Bound hid keep Checked false, so they are written back as 0.
      int mustitem=0,memberitem=0,masteritem=0
		  ,additem=0,edititem=0,collectionitem=0
		  ,tgitem=0,sortitem=0,xuhao=0;
      if(((CheckBox)DL_1.Items[i].FindControl("Dl_mustitem")).Checked == true){mustitem = 1;}
      if(((CheckBox)DL_1.Items[i].FindControl("Dl_tgitem")).Checked == true){tgitem = 1;}
      if(((CheckBox)DL_1.Items[i].FindControl("Dl_memberitem")).Checked == true){memberitem=1;}
      if(((CheckBox)DL_1.Items[i].FindControl("Dl_masteritem")).Checked == true){masteritem=1;}
      if(((CheckBox)DL_1.Items[i].FindControl("Dl_additem")).Checked == false){additem=0;}else{additem=1;}
      if(((CheckBox)DL_1.Items[i].FindControl("Dl_edititem")).Checked == true){edititem=1;}
	  if(((CheckBox)DL_1.Items[i].FindControl("Dl_collectionitem")).Checked == true){collectionitem=1;}
      if(((CheckBox)DL_1.Items[i].FindControl("Dl_sortitem")).Checked == true){sortitem=1;}
      // IsNum accepts only ASCII digits, so an empty box, "-1" or " 3" all give xuhao 0.
      if(IsNum(((TextBox)DL_1.Items[i].FindControl("Tb_Xuaho")).Text)==false){
          xuhao=0;
      }
      else{
          //序号数字转换
          xuhao=int.Parse(((TextBox)DL_1.Items[i].FindControl("Tb_Xuaho")).Text);
      }

      // The title is trimmed and has its single quotes doubled, so it can sit inside the quoted
      // literal below.
      string Ssoso = Sql_Filter(((TextBox)DL_1.Items[i].FindControl("Tb_Title")).Text.Trim());
      int getID = int.Parse(((Label)DL_1.Items[i].FindControl("Lb_id")).Text);
		
      // Example: title "Price", sqlPrefix "N", only mustitem checked, xuhao "5", id 7 gives
      // "update pa_field set field_name=N'Price',mustitem=1,tgitem=0,...,sortitem=0,xuhao=5 where
      // id=7".
      string sqlStr = "update pa_field set field_name="+sqlPrefix+"'"+Ssoso+"',mustitem="+
              mustitem+",tgitem="+tgitem+",memberitem="+memberitem+",masteritem="+masteritem+",additem="+additem+
              ",edititem="+edititem+",collectionitem="+collectionitem+",sortitem="+sortitem+
              ",xuhao="+xuhao;
      sqlStr+=" where id="+getID;

      System.Data.OleDb.OleDbCommand mycomm = new System.Data.OleDb.OleDbCommand(sqlStr, myconn);
      mycomm.ExecuteNonQuery();
    }
    // The connection is closed and reopened before generation; each generator below runs its own
    // readers on it and needs it open.
    myconn.Close();
    myconn.Open();
    //重建管理和会员表单模板
    Create_FormTemplate("master","add");
    Create_FormTemplate("master","edit");
    Create_FormTemplate("member","add");
    Create_FormTemplate("member","edit");
    //执行写入列表模板文件操作
    Create_ListTemplate("master_dlst");
    Create_ListTemplate("member_dlst");
    //创建导出数据模板
    Create_ExportTemplate();

    myconn.Close();

    //写入操作记录
    Log OurLog=new Log();
        // The site id is parsed from the SiteId cookie; the log text names the table taken from
        // the query string.
        OurLog.Save(int.Parse(Request.Cookies["SiteId"].Value),1,"edit",1,s_actloginname,"更新字段列表(所属表:"+Request.QueryString["table"]+")");
    // The script shows a confirmation and reloads the current URL, and Response.End stops any
    // further page processing.
    Response.Write("<script type='text/javascript'>alert('提交成功!');location.href=location.href</script>");
    Response.End();
  }


  //检查安全码，安全码不存在时重建表单模板
  private void Rebuild_Forms(){
    // When no security_code is posted the method returns without touching any template.
    string cache = Request.Form["security_code"];
    int Correct=0;
    if (cache==null){ return; }
    //去掉危险符号
    cache = cache.Trim().Replace("\"","").Replace("'","");

    // Correct becomes 1 when at least one pa_member_set row has this exact security code.
    string sqlcheck="select id from pa_member_set where security_code='"+Sql_Filter(cache)+"'";
    System.Data.OleDb.OleDbCommand mycommcheck = new System.Data.OleDb.OleDbCommand(sqlcheck, myconn);
    System.Data.OleDb.OleDbDataReader mydrcheck = mycommcheck.ExecuteReader();
    if (mydrcheck.Read()){
        Correct=1;
    }
    mydrcheck.Close();

    // The templates are regenerated only when no row matched; just the member add/edit and master
    // edit forms are rebuilt, not the master add form or the list templates.
    if(Correct==0){
        Create_FormTemplate("member","add");
        Create_FormTemplate("member","edit");
		Create_FormTemplate("master","edit");
    }
  }

  //创建导出数据模板
  private void Create_ExportTemplate(){
     // strhead collects the header cells and strfoot the data-binding cells of one output row, in
     // matching column order.
     string strhead="",strfoot="";

     // Unlike Field_Bind this query has no show filter, so every field of the table becomes an
     // export column; OleDb binds the "?" by position, so the parameter name is not used.
     string sqls="select [field] from pa_field where thetable=? order by xuhao";
     System.Data.OleDb.OleDbCommand mycomms = new System.Data.OleDb.OleDbCommand(sqls, myconn);
     mycomms.Parameters.AddWithValue("@thetable", TheTable ?? "");
     System.Data.OleDb.OleDbDataReader mydrs = mycomms.ExecuteReader();
     // The first two columns are a running counter, evaluated as xuhao++ inside the generated
     // page, and the record id.
     strhead+="<td align=center>[xuhao]</td>";
     strfoot+="<td align=center class=\"xuhao\"><%#xuhao++%></td>";
     strhead+="<td align=center>[id]</td>";
     strfoot+="<td align=center class=\"id\"><%#DataBinder.Eval(Container.DataItem,\"id\")%></td>";
     while(mydrs.Read()){
       strhead=strhead+"<td align=center>"+mydrs["field"].ToString()+"</td>";
       // Each field adds one header cell with its column name and one cell that binds that column
       // of the data item.
       strfoot=strfoot+"<td align=center x:str><%#DataBinder.Eval(Container.DataItem,\""+mydrs["field"].ToString()+"\")%></td>";
     }
     mydrs.Close();

     // Example for pa_member with fields truename, email: username, userpassword, [xuhao], [id],
     // truename, email, thedate; any other table instead ends with clicks, comments, downloads and
     // reserves.
     if(TheTable=="pa_member") {
       strhead="<td align=center>username</td><td align=center>userpassword</td>"+strhead;
       strfoot="<td align=center x:str><%#DataBinder.Eval(Container.DataItem,\"username\")%></td><td align=center x:str><%#DataBinder.Eval(Container.DataItem,\"userpassword\")%></td>"+strfoot;
       strhead+="<td align=center>thedate</td>";
       strfoot+="<td align=center><%#DataBinder.Eval(Container.DataItem,\"thedate\")%></td>";
     }
     else {
       strhead+="<td align=center class=\"clicks\">clicks</td><td align=center class=\"comments\">comments</td><td align=center class=\"downloads\">downloads</td><td align=center class=\"reserves\">reserves</td>";
       strfoot+="<td align=center class=\"clicks\"><%#DataBinder.Eval(Container.DataItem,\"clicks\")%></td><td align=center class=\"comments\"><%#DataBinder.Eval(Container.DataItem,\"comments\")%></td><td align=center class=\"downloads\"><%#DataBinder.Eval(Container.DataItem,\"downloads\")%></td><td align=center class=\"reserves\"><%#DataBinder.Eval(Container.DataItem,\"reserves\")%></td>";
     }

     // The skeleton is data_export.aspx beside this page; the output goes to
     // /e/zdyform/TABLE/master/data_export.aspx.
     string aspxFilePath = Server.MapPath("data_export.aspx");
     string modelPath = "/e/zdyform/"+TheTable+"/master/";
     // Check_ModelPath throws an HTTP 400 error before any folder is created if the table name
     // makes the path resolve outside /e/zdyform/.
     Check_ModelPath("/e/zdyform/", modelPath);
     if(Directory.Exists(Server.MapPath(modelPath))==false){
	    //目录不存在，创建
	    Directory.CreateDirectory(Server.MapPath(modelPath));
     }
     modelPath = modelPath+"data_export.aspx";
     System.Text.Encoding newenc = System.Text.Encoding.GetEncoding("UTF-8");
     FileStream fsaspx = new FileStream(aspxFilePath, FileMode.Open, FileAccess.Read);
     StreamReader srs = new StreamReader(fsaspx, newenc);
     string modelcontent = srs.ReadToEnd();
     //替换内容
     modelcontent = modelcontent.Replace("{pa:FieldHead}", strhead);
     modelcontent = modelcontent.Replace("{pa:FieldContent}", strfoot);
     srs.Close();

     aspxFilePath=Server.MapPath(modelPath);
     // FileMode.Create overwrites any earlier export template for this table.
     FileStream fscountree = new FileStream(aspxFilePath, FileMode.Create, FileAccess.Write);
     StreamWriter mysws = new StreamWriter(fscountree, newenc);
     mysws.Write(modelcontent);
     mysws.Flush();     //清空缓冲区
     mysws.Close();     //关闭流
  }

  //自定义表单代码，不是整行时补全行
  private string Get_CustomRow(string rowhead,string customhtml){
      // Custom code that does not start with "<tr" at index 0 (leading spaces count as not
      // starting) is wrapped into a row after the field's head cell. Example: "<input name=x>"
      // becomes rowhead + "</td><td><input name=x></td></tr>"; code that starts with "<tr" is used
      // as it is.
      if(customhtml.IndexOf("<tr")!=0){
          customhtml=rowhead+"</td><td>"+customhtml+"</td></tr>";
      }
      return customhtml+"\r\n";
  }

  //生成表单字段代码
  private string Get_FormFields(string ptables,string postzt){
     // mytexts collects the table rows of the form; mymusti, mymustf and myallmustf are parallel
     // comma-terminated lists of the required fields' names, columns and types.
     string mytexts="";
     //必填项列表
     string mymusti="";
     string mymustf="";
     string myallmustf="";
     //提交前执行的脚本
     string mywordmax="";
     // Set to 1 after the first editor field, so kindeditor.js is included once per form however
     // many editor fields there are.
     int editorloaded=0;

     string stringadd;
     // Master forms take fields with masteritem=1, member forms those with memberitem=1; both also
     // need show=1.
     if(ptables=="master"){
         stringadd = "select * from pa_field where thetable=? and masteritem=1 and show=1 order by xuhao";
     }
     else{
         stringadd = "select * from pa_field where thetable=? and memberitem=1 and show=1 order by xuhao";
     }
     System.Data.OleDb.OleDbCommand mycomm = new System.Data.OleDb.OleDbCommand(stringadd, myconn);
     mycomm.Parameters.AddWithValue("@thetable", TheTable ?? "");
     System.Data.OleDb.OleDbDataReader mydr = mycomm.ExecuteReader();
     // The "pa_" part is removed for row ids: for pa_news the title field's row gets id
     // tr_news_title.
     string tablename=TheTable.Replace("pa_","");

     while (mydr.Read()){
        string thisftype=mydr["field_type"].ToString();
        string thisfieldc=mydr["field_name"].ToString();
        string thisfield=mydr["field"].ToString();
        // Each field's tip is wrapped in a span with id FIELD_tip, such as title_tip.
        string fieldtip="<span id=\""+thisfield+"_tip\">"+mydr["field_tip"].ToString()+"</span>";
        string valuetype=mydr["value_type"].ToString();
        string extrahtml="";
        if(mydr["submit_js"].ToString().Trim()!=""){
            mywordmax=mywordmax+mydr["submit_js"].ToString()+"\r\n";
        }
        // Line breaks in the stored attributes become spaces so the attribute text stays on one
        // line inside the tag; the leading space separates it from the preceding markup.
        string attribute=" "+mydr["field_attribute"].ToString().Replace("\"","\"").Replace("\r\n","  ");
        string defaultvalue=mydr["defaultvalue"].ToString();
        // Option lists are stored one per line or separated by "|", each item either "value,label"
        // or one text used for both; "1,Red\r\n2,Blue" gives items "1,Red" and "2,Blue".
        string[] theitems=mydr["items"].ToString().Replace("\r\n","|").Split('|');
        // theitem is reused across items: a two-part split replaces the array, otherwise both
        // slots are overwritten with the whole item.
        string[] theitem=new string[2];
        string style=mydr["style"].ToString().Trim();
        // A non-empty style is wrapped into a style attribute; an empty one adds nothing to the
        // tag.
        if(style!=""){style=" style='"+style+"' ";}
        string fckstyle=mydr["fck_style"].ToString();
        string mustitem=mydr["mustitem"].ToString();

        //自定义表单代码
        string customhtml;
        // The custom code column is chosen by form side (master or member) and mode (add or edit).
        if(ptables=="master"){
            if(postzt=="add"){customhtml=mydr["master_form_add"].ToString();}
            else{customhtml=mydr["master_form_edit"].ToString();}
        }
        else{
            if(postzt=="add"){customhtml=mydr["member_form_add"].ToString();}
            else{customhtml=mydr["member_form_edit"].ToString();}
        }

        // Example: required fields title (text) and pic (image) named Title and Picture give
        // mustname "Title,Picture,", mustfield "title,pic," and musttype "text,image,".
        if(mustitem=="1"){
            mustitem="<span style='color:#ff0000'>*</span>";
            mymusti=mymusti+thisfieldc+",";
            mymustf=mymustf+thisfield+",";
            myallmustf=myallmustf+thisftype+",";
        }
        else{
            mustitem="";
        }
        // Custom code replaces the standard control unless it starts with the <!--add--> marker;
        // in that case the standard control is built and the code is appended after it, since
        // every branch appends customhtml.
        bool custom=customhtml!="" && customhtml.IndexOf("<!--add-->")!=0;
        // rowhead opens the row and the head cell but leaves the head cell open, so each branch
        // closes it.
        string rowhead="<tr id='tr_"+tablename+"_"+thisfield+"'><td class='tdhead'>"+thisfieldc+mustitem;

        // A field type that matches no case, such as "special", produces no form row, although a
        // required one still appears in the required-field lists.
        switch (thisftype)
        {
            //附件字段
            case "file":
              if(custom){mytexts=mytexts+Get_CustomRow(rowhead,customhtml);break;}
              // The <%= %> and <% %> parts are written into the generated control and evaluated
              // when it runs, showing the delete link only when the stored value is non-empty and
              // the upload link only when it is empty.
              extrahtml="<a href=\"javascript:delete_file('"+TheTable+"','"+thisfield+"',<%=InforId%>)\" id=\"delete_"+thisfield+"\" style=\"padding-left:2px;display:<%=r(\""+thisfield+"\")==\"\"?\"none\":\"\"%>\" title='删除文件'><img src=/e/images/public/del.gif border=0></a><a id='upload_"+thisfield+"' href=\"javascript:open_upload('<%=SiteId%>','','file','"+TheTable+"','"+thisfield+"','"+thisfield+"')\" style=\"display:<%=r(\""+thisfield+"\")==\"\"?\"\":\"none\"%>\"><img src='/e/images/public/attachment.gif' border=0  hspace=2 alt='上传文件' align=absbottom></a>";
              // On member forms the upload and delete links appear only when the page's
              // Field_AttachmentUpload value is "true" at run time.
              if(ptables=="member"){extrahtml="<%if(Field_AttachmentUpload==\"true\"){%>"+extrahtml+"<%}%>";}
              // In add mode the input shows the field's default value; in edit mode it shows
              // r(field), the stored value; the default is embedded inside a C# string literal of
              // the generated code.
              mytexts=mytexts+rowhead+"</td><td><input ondblclick=\"if(this.value!='')window.open(this.value)\" type=text name='"+thisfield+"' id='"+thisfield+"'  value=\"<%if(post==\"add\"){Response.Write(\""+defaultvalue+"\");}else{Response.Write(r(\""+thisfield+"\"));}%>\""+style+attribute+" >"+extrahtml+fieldtip+customhtml+"</td></tr>";
              break;

            //图片字段
            case "image":
              if(custom){mytexts=mytexts+Get_CustomRow(rowhead,customhtml);break;}
              extrahtml="<a href=\"javascript:delete_file('"+TheTable+"','"+thisfield+"',<%=InforId%>)\" id=\"delete_"+thisfield+"\" style=\"padding-left:2px;display:<%=r(\""+thisfield+"\")==\"\"?\"none\":\"\"%>\" title='删除图片'><img src=/e/images/public/del.gif border=0></a><a id='upload_"+thisfield+"' href=\"javascript:open_upload('<%=SiteId%>','','image','"+TheTable+"','"+thisfield+"','"+thisfield+"')\" style=\"display:<%=r(\""+thisfield+"\")==\"\"?\"\":\"none\"%>\"><img src='/e/images/public/attachimg.gif' border=0  hspace=2 alt='上传图片' align=absbottom></a>";
              // Same as the file case, except that member forms check Field_ImageUpload and the
              // upload dialog opens in image mode.
              if(ptables=="member"){extrahtml="<%if(Field_ImageUpload==\"true\"){%>"+extrahtml+"<%}%>";}
              mytexts=mytexts+rowhead+"</td><td><input ondblclick=\"if(this.value!='')window.open(this.value)\" type=text name='"+thisfield+"' id='"+thisfield+"'  value=\"<%if(post==\"add\"){Response.Write(\""+defaultvalue+"\");}else{Response.Write(r(\""+thisfield+"\"));}%>\""+style+attribute+" >"+extrahtml+fieldtip+customhtml+"</td></tr>";
              break;

            //图片组字段
            case "images":
              // Image groups are left out entirely on the member add form of the member table
              // itself.
              if(ptables=="member" && postzt=="add" && TheTable=="pa_member"){break;}
              if(custom){mytexts=mytexts+Get_CustomRow(rowhead,customhtml);break;}
              // The head cell gets an add button that opens the file picker and a refresh button
              // that starts hidden; both reach the list frame by its iframe_FIELD name.
              mytexts=mytexts+rowhead+"<br><input type='button' value='增加图片' class='f_bt' onclick=\"open_files('<%=SiteId%>','0','"+TheTable+"','"+thisfield+"','images','<%=InforId%>')\"><br><input type='button' id='Edit_"+thisfield+"' value='刷新图片' class='f_bt' onclick=\"Iframe_Submit('iframe_"+thisfield+"')\" style='display:none'></td><td>";
              // The hidden input always posts 0; the group's files are listed in an iframe from
              // file_list.aspx keyed by record id, table, field and form side.
              mytexts=mytexts+"<div id='"+thisfield+"_box' style='width:98%;border:1px solid #cccccc;background-color:#ffffff;padding:5px 5px 5px 5px'><input type=hidden value='0' name='"+thisfield+"' id='"+thisfield+"'><iframe  id='iframe_"+thisfield+"' name='iframe_"+thisfield+"' allowtransparency='true' src='/e/aspx/file_list.aspx?id=<%=InforId%>&table="+TheTable+"&field="+thisfield+"&fieldtype=images&sid=<%=SiteId%>&from="+ptables+"' frameborder=0 scroling=auto height=150px width=100% marginwidth=0 marginheight=0 align=center></iframe></div>"+fieldtip+customhtml+"</td></tr>";
              break;

            //附件组字段
            case "files":
              // Same rule as image groups: no file-group row on the member add form of the member
              // table.
              if(ptables=="member" && postzt=="add" && TheTable=="pa_member"){break;}
              if(custom){mytexts=mytexts+Get_CustomRow(rowhead,customhtml);break;}
              mytexts=mytexts+rowhead+"<br><input type='button' value='增加文件' class='f_bt' onclick=\"open_files('<%=SiteId%>','0','"+TheTable+"','"+thisfield+"','files','<%=InforId%>')\"><br><input type='button' id='Edit_"+thisfield+"' value='刷新文件' class='f_bt' onclick=\"Iframe_Submit('iframe_"+thisfield+"')\" style='display:none'></td><td>";
              mytexts=mytexts+"<div id='"+thisfield+"_box' style='width:98%;border:1px solid #cccccc;background-color:#ffffff;padding:5px 5px 5px 5px'><input type=hidden value='0' name='"+thisfield+"' id='"+thisfield+"'><iframe  id='iframe_"+thisfield+"' name='iframe_"+thisfield+"' allowtransparency='true' src='/e/aspx/file_list.aspx?id=<%=InforId%>&table="+TheTable+"&field="+thisfield+"&fieldtype=files&sid=<%=SiteId%>&from="+ptables+"' frameborder=0 scroling=auto height=150px width=100% marginwidth=0 marginheight=0 align=center></iframe></div>"+fieldtip+customhtml+"</td></tr>";
              break;

            //单行文本字段
            case "text":
              if(custom){mytexts=mytexts+Get_CustomRow(rowhead,customhtml);break;}
              // Date fields get a calendar link after the input.
              if(valuetype=="datetime"){
                 //日期选择
                 extrahtml="<a href=\"javascript:open_calendar('"+thisfield+"',1)\"><img src=/e/images/icon/date.gif border=0 height=20 hspace=2 align=absbottom></a>";
              }
              // Numeric fields with no default get "0", so add forms start with a number.
              if(valuetype=="int" || valuetype=="float"){
                 if(defaultvalue==""){defaultvalue="0";}
              }
              // A maxlength of 100 is added unless the stored attributes already contain
              // "maxlength=" in any letter case.
              if(attribute.ToLower().IndexOf("maxlength=")<0){attribute=attribute+" maxlength='100' ";}
              if(valuetype=="datetime"){
                 // For dates the add mode shows the default or, when it is empty, the current
                 // time; the edit mode parses the stored value and reformats it as yyyy-MM-dd
                 // HH:mm:ss.
                 mytexts=mytexts+rowhead+"</td><td><input type=text name='"+thisfield+"' id='"+thisfield+"' value=\"<%if(post==\"add\"){Response.Write(\""+defaultvalue+"\"==\"\"?DateTime.Now.ToString(\"yyyy-MM-dd HH:mm:ss\"):\""+defaultvalue+"\");}else{Response.Write(DateTime.Parse(r(\""+thisfield+"\")).ToString(\"yyyy-MM-dd HH:mm:ss\"));}%>\""+style+attribute+">"+extrahtml+fieldtip+customhtml+"</td></tr>\r\n";
              }
              else
              {
                 mytexts=mytexts+rowhead+"</td><td><input type=text name='"+thisfield+"' id='"+thisfield+"' value=\"<%if(post==\"add\"){Response.Write(\""+defaultvalue+"\");}else{Response.Write(r(\""+thisfield+"\"));}%>\""+style+attribute+">"+extrahtml+fieldtip+customhtml+"</td></tr>\r\n";
              }
              break;

            //多行文本字段
            case "textarea":
              if(custom){mytexts=mytexts+Get_CustomRow(rowhead,customhtml);break;}
              // The textarea case builds its own row instead of using rowhead, and its head cell
              // repeats the row's id.
              mytexts=mytexts+"<tr id='tr_"+tablename+"_"+thisfield+"'><td class='tdhead' id='tr_"+tablename+"_"+thisfield+"'>"+thisfieldc+mustitem+"</td><td><textarea name='"+thisfield+"' id='"+thisfield+"'"+style+attribute+" ><%if(post==\"add\"){Response.Write(\""+defaultvalue+"\");}else{Response.Write(r(\""+thisfield+"\"));}%></textarea>"+fieldtip+customhtml+"</td></tr>\r\n";
              break;

            //编辑器字段
            case "editor":
              string contentoptions="";
              // The remote-image and thumbnail options go only under the master form's content
              // field; they are built before the custom check and dropped when custom code
              // replaces the row.
              if(thisfield=="content" && ptables=="master"){
                  contentoptions="<table width='100%' border='0' cellspacing='0' cellpadding='0'><tr><td><input name='saveimage' type='checkbox' value='1'/>保存远程图片(<input type='checkbox' name='addwatermark' value='1' checked/>加水印)&nbsp;<input name='autotitlepic' type='checkbox' value='1'/>提取第<input type='text' name='titlepic_num' value='1' size='2' onkeyup=if(isNaN(value))execCommand('undo') onblur=if(this.value=='')execCommand('undo')>张图为缩略图(缩略图宽<input type='text' name='thumbnail_width' id='thumbnail_width' value='400' size='2' onkeyup=if(isNaN(value))execCommand('undo') onblur=if(this.value=='')execCommand('undo')>px&nbsp;高<input type='text' name='thumbnail_height' id='thumbnail_height' value='400' size='2' onkeyup=if(isNaN(value))execCommand('undo') onblur=if(this.value=='')execCommand('undo')>px)</td></tr></table>";
              }
              if(custom){mytexts=mytexts+Get_CustomRow(rowhead,customhtml);break;}
              // Without a stored style the editor's textarea defaults to full width and 300px
              // height.
              if(style==""){style=" style=\"width:100%;height:300px\" ";}
              mytexts=mytexts+rowhead+"</td><td><textarea name='"+thisfield+"' id='"+thisfield+"'"+style+attribute+" ><%if(post==\"add\"){Response.Write(\""+defaultvalue+"\");}else{Response.Write(r(\""+thisfield+"\"));}%></textarea>";
              //编辑器脚本只加载一次
              if(editorloaded==0){
                  mytexts=mytexts+"<script charset=\"utf-8\" src=\"/e/incs/kindeditor/kindeditor.js\" type=\"text/javascript\"></script>";
                  editorloaded=1;
              }
              // The editor is created in KindEditor.ready and kept in a page-wide KE_FIELD
              // variable, which the sync call added to mywordmax uses before submission.
              mytexts=mytexts+"<script type=\"text/javascript\">var KE_"+thisfield+";";
              mytexts+="KindEditor.ready(function(K) {";
              mytexts=mytexts+"KE_"+thisfield+"= K.create(\"#"+thisfield+"\",";
              mytexts+="{";
              mytexts+="uploadJson :kindeditor_uploadJson,";
              mytexts+="fileManagerJson :kindeditor_fileManagerJson,";
              // Master forms get the file manager; member forms take their upload switches from
              // Editor_* values of the generated page at run time and have no file manager.
              if(ptables=="master"){
                  mytexts+="allowFileManager :true,";
              }
              else
              {
                  mytexts+="allowImageUpload:<%=Editor_ImageUpload%>,";
                  mytexts+="allowFlashUpload:<%=Editor_FlashUpload%>,";
                  mytexts+="allowMediaUpload:<%=Editor_FlashUpload%>,";
                  mytexts+="allowFileUpload:<%=Editor_AttachmentUpload%>,";
                  mytexts+="allowFileManager :false,";
              }
              // The toolbar set is chosen by fck_style: a value of "simple" selects the script
              // variable kindeditor_simpleItems.
              mytexts=mytexts+"items :kindeditor_"+fckstyle+"Items,";
              mytexts+="filterMode :false,";
              mytexts+="extraFileUploadParams:{siteid:\"<%=SiteId%>\"}";
              mytexts+="}";
              mytexts+=");";
              mytexts+="});";
              mytexts+="</script>";
              mywordmax=mywordmax+"KE_"+thisfield+".sync();\r\n";
              mytexts=mytexts+fieldtip+contentoptions+customhtml+"</td></tr>\r\n";
              break;

            //下拉菜单字段
            case "select":
              if(custom){mytexts=mytexts+Get_CustomRow(rowhead,customhtml);break;}
              mytexts=mytexts+rowhead+"</td><td><select name='"+thisfield+"' id='"+thisfield+"' "+attribute+" >";
              for(int xxk=0;xxk<theitems.Length;xxk++){
                 // An item with exactly one comma is split into value and label; "a,b,c" splits
                 // into three parts, so the whole string is used as both.
                 if(theitems[xxk].Split(',').Length==2){
                     theitem=theitems[xxk].Split(',');
                 }
                 else{
                     theitem[0]=theitems[xxk];
                     theitem[1]=theitems[xxk];
                 }
                 // Items that are empty on both sides, such as the one left by a trailing line
                 // break, produce no option.
                 if(theitem[0]!="" || theitem[1]!=""){
                     mytexts=mytexts+"<option value=\""+theitem[0]+"\">"+theitem[1]+"</option>";
                 }
              }
              // The option to select is picked in the browser by Set_Selected, using the default
              // in add mode and the stored value in edit mode.
              mytexts=mytexts+"</select>"+fieldtip+"<%if(post==\"add\"){%><script type=\"text/javascript\">Set_Selected(\""+defaultvalue+"\",\""+thisfield+"\")</script><%}else{%><script type=\"text/javascript\">Set_Selected(\"<%=r(\""+thisfield+"\")%>\",\""+thisfield+"\")</script><%}%>"+customhtml+"</td></tr>";
              break;

            //单选字段
            case "radio":
              if(custom){mytexts=mytexts+Get_CustomRow(rowhead,customhtml);break;}
              mytexts=mytexts+rowhead+"</td><td>";
              for(int xxr=0;xxr<theitems.Length;xxr++){
                 if(theitems[xxr].Split(',').Length==2){
                     theitem=theitems[xxr].Split(',');
                 }
                 else{
                     theitem[0]=theitems[xxr];
                     theitem[1]=theitems[xxr];
                 }
                 // Radio buttons are checked while the generated page renders, by comparing each
                 // item's value with the default or the stored value; all buttons of a field share
                 // one id.
                 mytexts=mytexts+" <input type=radio value=\""+theitem[0]+"\"  name='"+thisfield+"' id='"+thisfield+"' <%if(post==\"add\"){Response.Write(\""+defaultvalue+"\"==\""+theitem[0]+"\"?\"checked\":\"\");}else{Response.Write(r(\""+thisfield+"\")==\""+theitem[0]+"\"?\"checked\":\"\");}%>>"+theitem[1];
              }
              mytexts=mytexts+fieldtip+customhtml+"</td></tr>";
              break;

            //多选字段
            case "checkbox":
              if(custom){mytexts=mytexts+Get_CustomRow(rowhead,customhtml);break;}
              mytexts=mytexts+rowhead+"</td><td>";
              for(int xxc=0;xxc<theitems.Length;xxc++){
                 if(theitems[xxc].Split(',').Length==2){
                     theitem=theitems[xxc].Split(',');
                 }
                 else{
                     theitem[0]=theitems[xxc];
                     theitem[1]=theitems[xxc];
                 }
                 // Checkbox items are rendered unchecked here; the Set_Checked script after the
                 // list ticks them from the default or the stored value.
                 mytexts=mytexts+" <input type=checkbox  value=\""+theitem[0]+"\" name='"+thisfield+"' id='"+thisfield+"'>"+theitem[1];
              }
              mytexts=mytexts+fieldtip+"<%if(post==\"add\"){%><script type=\"text/javascript\">Set_Checked(\""+defaultvalue+"\",\""+thisfield+"\")</script><%}else{%><script type=\"text/javascript\">Set_Checked(\"<%=r(\""+thisfield+"\")%>\",\""+thisfield+"\")</script><%}%>"+customhtml+"</td></tr>";
              break;
        }
    }
    // The reader is closed before returning so the next command on myconn can run.
    mydr.Close();

    //必填项和提交检查
    mytexts=mytexts+"\r\n<input type='hidden' name='mustname' value='"+mymusti+"'><input type='hidden' name='mustfield' value='"+mymustf+"'><input type='hidden' name='musttype' value='"+myallmustf+"'>";
    // For pa_news the generated function is pa_news_zdycheck; it runs the collected scripts and
    // then returns true.
    mytexts=mytexts+"\r\n<script  type='text/javascript'>\r\nfunction "+TheTable+"_zdycheck(){\r\n"+mywordmax+"return true;\r\n}\r\n</script>";
    return mytexts;
  }

  //写入表单模板
  private void Create_FormTemplate(string modeltable,string modelact){
	  // The fields are generated first, which needs myconn open; the skeleton is
	  // /e/zdyform/template.ascx from the site root.
	  string strfield=Get_FormFields(modeltable,modelact);
      string modelPath = Server.MapPath("/e/zdyform/template.ascx");
      string modelPath_1;
      if(modeltable=="master"){
        // Output goes to /e/zdyform/TABLE/master/ or /member/, with file name add.ascx or
        // edit.ascx, such as /e/zdyform/pa_news/master/edit.ascx.
        modelPath_1="/e/zdyform/"+TheTable+"/master/";
      }
      else{
         modelPath_1="/e/zdyform/"+TheTable+"/member/";
      }
      // Rejects a table name that would place the folder outside /e/zdyform/ before the directory
      // is created.
      Check_ModelPath("/e/zdyform/", modelPath_1);
      if(Directory.Exists(Server.MapPath(modelPath_1))==false){
	    //目录不存在，创建
	    Directory.CreateDirectory(Server.MapPath(modelPath_1));
      }
      modelPath_1=modelPath_1+modelact+".ascx";
      System.Text.Encoding newenc = System.Text.Encoding.GetEncoding("UTF-8");
      FileStream fsaspx = new FileStream(modelPath, FileMode.Open, FileAccess.Read);
      StreamReader srs = new StreamReader(fsaspx, newenc);
      string modelcontent = srs.ReadToEnd();
      //替换内容
      modelcontent = modelcontent.Replace("{pa:ReplaceContent}", strfield);
      srs.Close();

      modelPath=Server.MapPath(modelPath_1);
      // FileMode.Create overwrites the earlier template of the same form.
      FileStream fscountree = new FileStream(modelPath, FileMode.Create, FileAccess.Write);
      StreamWriter mysws = new StreamWriter(fscountree, newenc);

      mysws.Write(modelcontent);
      mysws.Flush();     //清空缓冲区
      mysws.Close();     //关闭流
  }


//写入列表模板
private void Create_ListTemplate(string modeltables){
     string htm3="",htm2="",thetype="";
     // The table's type is read from pa_table; it stays empty when no row matches.
     System.Data.OleDb.OleDbCommand mycomm = new System.Data.OleDb.OleDbCommand("select thetype from pa_table where thetable=?", myconn);
     mycomm.Parameters.AddWithValue("@thetable", TheTable ?? "");
     System.Data.OleDb.OleDbDataReader mydr = mycomm.ExecuteReader();
     if(mydr.Read()){
        thetype=mydr["thetype"].ToString();
     }
     mydr.Close();

    string modelPath,modelPath_1,modelPath_2,sqlstring;
    // The master list uses data_list.ascx beside this page and fields with masterlistitem=1; the
    // member list uses /e/member/mem_datalst.ascx and fields with memberlistitem=1. Both write
    // into /e/zdymodel/TABLE/.
    if(modeltables=="master_dlst"){
       modelPath_1 = Server.MapPath("data_list.ascx");
       modelPath_2 = "/e/zdymodel/"+TheTable+"/master/";
       modelPath = modelPath_2+"data_list.ascx";
       sqlstring="select field,field_name,listitem_words,field_type,value_type from pa_field where thetable=? and masterlistitem=1 order by xuhao,id";
    }
    else{
       modelPath_1 = Server.MapPath("/e/member/mem_datalst.ascx");
       modelPath_2 = "/e/zdymodel/"+TheTable+"/member/";
       modelPath = modelPath_2+"mem_datalst.ascx";
       sqlstring="select field,field_name,listitem_words,field_type,value_type from pa_field where thetable=? and memberlistitem=1 order by xuhao,id";
    }

    mycomm = new System.Data.OleDb.OleDbCommand(sqlstring, myconn);
    mycomm.Parameters.AddWithValue("@thetable", TheTable ?? "");
    mydr = mycomm.ExecuteReader();
	//组合数据列表代码
	while(mydr.Read()){
		// htm3 collects the header cells and htm2 the matching data cells, one per listed field in
		// xuhao and id order.
		htm3=htm3+"<td noWrap>"+mydr["field_name"].ToString()+"</td>";
		string htm1;
		// Any image-type field is shown from the titlepic column, falling back to
		// /e/images/noimage.gif when that value is empty.
		if(mydr["field_type"].ToString()=="image"){
			htm1="<img class=\"image\" src=\"<%#(DataBinder.Eval(Container.DataItem,\"titlepic\").ToString())==\"\"?\"/e/images/noimage.gif\":DataBinder.Eval(Container.DataItem,\"titlepic\").ToString()%>\">";
		}
		else if(mydr["value_type"].ToString()=="datetime"){
			// listitem_words is inserted as a bare argument of SubStr in the generated code, so it
			// has to be a numeric literal for that code to compile.
			htm1="<%#SubStr(DataBinder.Eval(Container.DataItem,\""+mydr["field"].ToString()+"\",\"{0:yyyy-MM-dd}\").ToString(),\""+mydr["field"].ToString()+"\",\""+mydr["field_type"].ToString()+"\","+mydr["listitem_words"].ToString()+",true)%>";
		}
		else{
			htm1="<%#SubStr(DataBinder.Eval(Container.DataItem,\""+mydr["field"].ToString()+"\").ToString(),\""+mydr["field"].ToString()+"\",\""+mydr["field_type"].ToString()+"\","+mydr["listitem_words"].ToString()+",true)%>";
		}
		// The title column is wrapped in a link built by DetailUrl from the row's columns and
		// preceded by the GetSortName output.
		if(mydr["field"].ToString()=="title"){
			htm1 = "<%#GetSortName(DataBinder.Eval(Container.DataItem,\"sort_id\").ToString())%><a <%#DetailUrl(DataBinder.Eval(Container.DataItem,\"static_dir\").ToString(),DataBinder.Eval(Container.DataItem,\"static_file\").ToString(),DataBinder.Eval(Container.DataItem,\"lanmu_id\").ToString(),DataBinder.Eval(Container.DataItem,\"subLanmu_id\").ToString(),DataBinder.Eval(Container.DataItem,\"id\").ToString(),DataBinder.Eval(Container.DataItem,\"zdy_url\").ToString(),DataBinder.Eval(Container.DataItem,\"permissions\").ToString(),DataBinder.Eval(Container.DataItem,\"checked\").ToString(),DataBinder.Eval(Container.DataItem,\"html\").ToString())%> target=\"_blank\">"+htm1+"</a>";
			if(modeltables=="master_dlst" || modeltables=="member_dlst"){
				   // After the title come a title-picture icon, shown only when titlepic is set,
				   // and top, recommended, new and hot badges driven by Get_Bool of the matching
				   // columns.
				   htm1=htm1+"<img src=\"images/image.gif\" height=\"20px\" align=\"absmiddle\" title=\"带标题图片\" style=\"display:<%#(DataBinder.Eval(Container.DataItem,\"titlepic\").ToString())==\"\"?\"none\":\"\"%>\"><asp:Label ForeColor=\"#ff0000\" text=\"[顶]\"  visible='<%#Get_Bool(DataBinder.Eval(Container.DataItem,\"istop\").ToString())%>' runat=\"server\" Title='<%#\"置顶结束日期：\"+(DataBinder.Eval(Container.DataItem,\"actdate\")).ToString()%>' /><asp:Label ForeColor=\"#ff0000\" text=\"[荐]\"  visible='<%#Get_Bool(DataBinder.Eval(Container.DataItem,\"isgood\").ToString())%>' runat=\"server\" title=\"推荐信息\"/><asp:Label ForeColor=\"#ff0000\" text=\"[新]\"  visible='<%#Get_Bool(DataBinder.Eval(Container.DataItem,\"isnew\").ToString())%>' runat=\"server\" title=\"设为最新的信息\"/><asp:Label ForeColor=\"#ff0000\" text=\"[热]\"  visible='<%#Get_Bool(DataBinder.Eval(Container.DataItem,\"ishot\").ToString())%>' runat=\"server\" title=\"热门信息\"/><asp:Label id=\"lb_sign\" runat=\"server\" />";
			}
		}
		htm2=htm2+"<td noWrap>"+htm1+"</td>";
	}
	mydr.Close();

    Check_ModelPath("/e/zdymodel/", modelPath_2);
    if(Directory.Exists(Server.MapPath(modelPath_2))==false){
        //目录不存在，创建
        Directory.CreateDirectory(Server.MapPath(modelPath_2));
    }
    System.Text.Encoding newenc = System.Text.Encoding.GetEncoding("UTF-8");
    FileStream fsaspx = new FileStream(modelPath_1, FileMode.Open, FileAccess.Read);
    StreamReader srs = new StreamReader(fsaspx, newenc);
    string modelcontent = srs.ReadToEnd();

    //替换内容
     modelcontent = modelcontent.Replace("{pa:ReplaceListHead}", htm3);
     modelcontent = modelcontent.Replace("{pa:ReplaceListData}", htm2);
     //留言模型显示留言相关内容
     if(thetype=="feedback"){
         modelcontent = modelcontent.Replace("<!--feedback", "").Replace("feedback-->", "");
     }
     srs.Close();

     // FileMode.Create overwrites the list template written by the previous save.
     FileStream fscountree = new FileStream(Server.MapPath(modelPath), FileMode.Create, FileAccess.Write);
     StreamWriter mysws = new StreamWriter(fscountree, newenc);
     //创建模板内容
     mysws.Write(modelcontent);
     mysws.Flush();     //清空缓冲区
     mysws.Close();     //关闭流
}

 ///<summary>
 ///删除 表中字段
 ///</summary>
 protected void Data_Delete(Object sender, CommandEventArgs e)
 {
	 string sqlStr;
     //获取删除记录的id
     int del_id = int.Parse(e.CommandArgument.ToString());
	 string thefield=e.CommandName;
	 //获取当前表名
	 string thetable=Request.QueryString["table"];

	 // The steps run in order: drop the column, clear the saved field lists, delete the definition
	 // row, then detach the field's files.
	 myconn.Open();

	 //删除表中字段
     sqlStr = "alter table " + Quote_Name(thetable) + " drop column " + Quote_Name(thefield);
     System.Data.OleDb.OleDbCommand myComm = new System.Data.OleDb.OleDbCommand(sqlStr, myconn);
     myComm.ExecuteNonQuery();

	 // The LIKE test is a substring match: deleting "tel" also clears a list that only holds
	 // "hotel".
	 sqlStr="update pa_table set alldata_fields='' where thetable=? and alldata_fields like ?";
     myComm = new System.Data.OleDb.OleDbCommand(sqlStr, myconn);
     myComm.Parameters.AddWithValue("@thetable", thetable ?? "");
     myComm.Parameters.AddWithValue("@field", "%"+thefield+"%");
     myComm.ExecuteNonQuery();

     sqlStr="delete from pa_field where id="+del_id;
     myComm = new System.Data.OleDb.OleDbCommand(sqlStr, myconn);
     myComm.ExecuteNonQuery();

     //删除字段对应的文件记录
     sqlStr="update pa_file set detail_id=-1 where thetable=? and [field]=?";
     myComm = new System.Data.OleDb.OleDbCommand(sqlStr, myconn);
     myComm.Parameters.AddWithValue("@thetable", thetable ?? "");
     myComm.Parameters.AddWithValue("@field", thefield ?? "");
     myComm.ExecuteNonQuery();
     myconn.Close();     //关闭连接

     Log OurLog=new Log();
        OurLog.Save(int.Parse(Request.Cookies["SiteId"].Value),1,"delete",1,s_actloginname,"删除字段："+thefield+"(所属表:"+Request.QueryString["table"]+")");
   // Reloads the page so the list is rebound without the deleted field.
   Response.Write("<script language=javascript>location.href=location.href</script>");
   Response.End();
 }

///<summary>
///绑定 完成之后
///</summary>
  protected void Data_Bound(Object sender, RepeaterItemEventArgs e)
  {
    //如果不是数据项则返回
    if ( e.Item.ItemType  != ListItemType.AlternatingItem  )
    {
        // Header, footer and separator items return here; only Item and AlternatingItem rows are
        // processed.
        if ( e.Item.ItemType  != ListItemType.Item  ) {return;}
    }

    // The Lb_* labels hold the stored 0/1 flags, the field type and the system flag; each checkbox
    // is ticked when its label reads "1".
    LinkButton aButton = ( LinkButton )e.Item.FindControl( "Delete" );
    CheckBox checkbox1 = ( CheckBox )e.Item.FindControl( "Dl_mustitem" );
    CheckBox checkbox2 = ( CheckBox )e.Item.FindControl( "Dl_tgitem" );
    CheckBox checkbox3 = ( CheckBox )e.Item.FindControl( "Dl_memberitem" );
    CheckBox checkbox4 = ( CheckBox )e.Item.FindControl( "Dl_additem" );
    CheckBox checkbox5 = ( CheckBox )e.Item.FindControl( "Dl_edititem" );
    CheckBox checkbox6 = ( CheckBox )e.Item.FindControl( "Dl_collectionitem" );
    CheckBox checkbox7 = ( CheckBox )e.Item.FindControl( "Dl_sortitem" );
    CheckBox checkbox99 = ( CheckBox )e.Item.FindControl( "Dl_masteritem" );
    Label y_checkbox1 = ( Label )e.Item.FindControl( "Lb_mustitem" );
    Label y_checkbox2 = ( Label )e.Item.FindControl( "Lb_tgitem" );
    Label y_checkbox3 = ( Label )e.Item.FindControl( "Lb_memberitem" );
    Label y_checkbox4 = ( Label )e.Item.FindControl( "Lb_additem" );
    Label y_checkbox5 = ( Label )e.Item.FindControl( "Lb_edititem" );
    Label y_checkbox6 = ( Label )e.Item.FindControl( "Lb_collectionitem" );
    Label y_checkbox7= ( Label )e.Item.FindControl( "Lb_sortitem" );
    Label y_checkbox8 = ( Label )e.Item.FindControl( "Lb_type" );
    Label y_checkbox9= ( Label )e.Item.FindControl( "Lb_sysfield" );
    Label checkbox999 = ( Label )e.Item.FindControl( "Lb_masteritem" );

    //如果可以则显示
    if(y_checkbox1.Text=="1"){
        checkbox1.Checked = true;
    }
    if(y_checkbox2.Text=="1"){
        checkbox2.Checked = true;
    }
    if(y_checkbox3.Text=="1"){
        checkbox3.Checked = true;
    }
    if(checkbox999.Text=="1"){
        checkbox99.Checked = true;
    }
    if(y_checkbox4.Text=="1"){
        checkbox4.Checked = true;
    }
    if(y_checkbox5.Text=="1"){
        checkbox5.Checked = true;
    }
    if(y_checkbox6.Text=="1"){
        checkbox6.Checked = true;
    }
    if(y_checkbox7.Text=="1"){
        checkbox7.Checked = true;
    }

    //系统字段不能删除
    if( y_checkbox9.Text=="1")
    {
        // System fields (Lb_sysfield "1") cannot be deleted; the others ask for confirmation,
        // since deletion also drops the column and its data.
        aButton.Enabled = false;
    }
    else {
        aButton.Attributes.Add( "onclick", "return confirm('确定删除吗?此操作将同时删除此数据库中对应字段和数据!');" );
    }

    //图片组和附件组屏蔽这些选项
    if(y_checkbox8.Text=="images" || y_checkbox8.Text=="files"){
        // Image and file groups lose the tg, collection and sort options; hidden boxes stay
        // unchecked, so Data_Update stores 0 for them.
        checkbox2.Checked = false;
        checkbox2.Visible = false;
        checkbox6.Checked = false;
        checkbox6.Visible = false;
        checkbox7.Checked = false;
        checkbox7.Visible = false;
    }
	
    //图片和附件屏蔽此两个选项
    if(y_checkbox8.Text=="image" || y_checkbox8.Text=="file"){
        // Single image and file fields lose the collection and sort options.
        checkbox6.Checked = false;
        checkbox6.Visible = false;
        checkbox7.Checked = false;
        checkbox7.Visible = false;
    }

    //多行文本和编辑器不能排序
    if (y_checkbox8.Text == "textarea" || y_checkbox8.Text == "editor")
    {
        // Multi-line text and editor fields cannot be sort items.
        checkbox7.Checked=false;
        checkbox7.Visible=false;
    }
  }

  //搜索类型显示
  protected string Get_SearchType(string str){
      string result;
      // "2" shows green exact, "1" shows fuzzy, and any other value shows a single space.
      switch(str){
          case "2":
              result="<font color=#009900>精确</font>";
              break;
          case "1":
              result="<font color=#0099CC>模糊</font>";
              break;
          default:
              result=" ";
              break;
      }
      return result;
  }

  //字段类型显示
  protected string Get_Field_type(string Str){
      string result;
      // Any type not listed, "text" included, is shown as single-line text.
      switch(Str){
          case "editor":
              result="编辑器";
              break;
          case "textarea":
              result="多行文本";
              break;
          case "select":
              result="下拉列表";
              break;
          case "radio":
              result="单选框";
              break;
          case "checkbox":
              result="多选框";
              break;
          case "image":
              result="图片";
              break;
          case "images":
              result="图片组";
              break;
          case "file":
              result="附件";
              break;
          case "files":
              result="附件组";
              break;
          case "special":
              result="特殊字段";
              break;
          default:
              result="单行文本";
              break;
      }
      return result;
  }

//SQL语句替换
private string Sql_Filter(string subsql){
    // Null or empty input gives "", so callers always get a string they can concatenate.
    if(string.IsNullOrEmpty(subsql)){
        return "";
    }
    // Doubling single quotes keeps the value inside a quoted SQL literal: O'Neil becomes O''Neil.
    subsql=subsql.Replace("'","''");
    subsql=subsql.Replace("\"","\"");
    return subsql;
}

//模板目录必须位于指定的根目录之内
private void Check_ModelPath(string baseVirtualPath, string dirVirtualPath){
    // Both paths are mapped to disk, normalized with GetFullPath and given one trailing separator,
    // so "..\" segments resolve and "zdyform" cannot match a sibling such as "zdyformx". Example:
    // table "../x" resolves outside the base folder and throws HTTP 400.
    string baseDir = Path.GetFullPath(Server.MapPath(baseVirtualPath)).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
    string dir = Path.GetFullPath(Server.MapPath(dirVirtualPath)).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
    if(!dir.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase)){
        throw new HttpException(400, "Invalid table name.");
    }
}

//表名、字段名加定界符
private string Quote_Name(string name){
    // Closing brackets are doubled inside the brackets: "a]b" becomes "[a]]b]" and null becomes
    // "[]".
    return "["+(name ?? "").Replace("]","]]")+"]";
}

//检查是否为数字
 private bool IsNum(string sText) {
     bool bRet = false;

     // Null or empty text returns false; otherwise every character must be one of the ASCII digits
     // 0-9.
     if(!string.IsNullOrEmpty(sText))
     {
         string sNumber = "0123456789";
         bRet = true;

         // The loop body is the following if, which stops at the first non-digit: "12a" returns
         // false.
         for(int i = 0; i < sText.Length; i++)

         if(sNumber.IndexOf(sText[i]) == -1)
         {
             bRet = false;
             break;
         }

     }

     return bRet;
 }
}
}
