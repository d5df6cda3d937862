/*
 * Manages the registry of content tables in pa_table and creates, renames or copies the matching
 * physical database tables. Page_Load checks the administrator and builds the connection; on a
 * first GET it binds the site list and, when act is given, fills the form from an existing
 * pa_table row. The three postback handlers Data_Add, Data_Update and Data_Copy each validate the
 * form, open the shared connection, run their SQL in sequence and close it, then log the action
 * and reply with a script that alerts and navigates. Rename_Table, Update_SysFields and Add_Field
 * run on the already open connection, while CheckStr, IsNum, Check_TableName and Check_Chars check
 * input strings.
 */
using System;
using System.Configuration;
using System.Data;
using System.Data.OleDb;
using System.Web.UI.WebControls;

namespace ValsaLia
{
    /// <summary>
    /// A new page instance serves each request, so the fields below start empty every time;
    /// Page_Load refills them, and only the controls carry values across a postback.
    /// </summary>
    public class table_add : System.Web.UI.Page
    {
    /// <summary>
    /// Site list that Bind_Site fills from pa_site.
    /// </summary>
    protected Repeater P_Site;
    protected Label Lb1;
    /// <summary>
    /// In copy mode Load_Data puts the source table name here, and Data_Copy reads it back on
    /// postback, so the value relies on the label keeping its text across the round trip.
    /// </summary>
    protected Label Lb_Copytable;
    protected TextBox Add_Name;
    /// <summary>
    /// Holds the table name as loaded; Data_Update and Rename_Table compare it with Add_Table to
    /// decide whether a rename is needed.
    /// </summary>
    protected TextBox Old_Table;
    protected TextBox Add_Table;
    protected TextBox Add_Static_Dir;
    protected TextBox Add_Default_Sort;
    protected TextBox Add_AllData_Fields;
    protected TextBox Add_xuhao;
    protected DropDownList Add_DataManage;
    protected DropDownList Add_Type;
    protected DropDownList Add_InLanmu;
    protected DropDownList D_User_Delete_Same;
    protected DropDownList Add_TgYzm;
    protected Button BT1;
    protected Button BT2;
    protected Button BT3;

    /// <summary>
    /// Built in Page_Load for every request but opened only by the code that uses it; Rename_Table,
    /// Update_SysFields, Add_Field and Bind_Site expect it to be open already.
    /// </summary>
    OleDbConnection myconn;
        
    /// <summary>
    /// site_ids value of the loaded record, stored comma-wrapped, such as ',1,3,', and exposed to
    /// the page.
    /// </summary>
    protected string SiteIds;
    protected string M_types;
    /// <summary>
    /// Message set by the postback handlers when validation fails; Page_Load clears it on each
    /// postback before the handler runs.
    /// </summary>
    protected string ErrInfo;
    protected string EditTable;
    /// <summary>
    /// Record id parsed from the query string; stays 0 when Load_Data rejects it.
    /// </summary>
    int Eid;
    string Master_UserName;
    //检测非法关键字
    string Forbidden_Names;
    string Master_Name;
    string Master_Domain;
    protected void Page_Load(object src,EventArgs e)
    {
    // Runs first so the user name used in the log entries is available; its members are read
    // straight after the check.
    Master_Valicate Check=new Master_Valicate();
    Check.Master_Check();
    Master_UserName=Check._UserName;
    Master_Name=Check._LC;
    Master_Domain=Check._Domain;
    // Searched as one string, so a name is refused if it occurs anywhere inside it, not only as a
    // whole entry: 'a' is found at index 8 inside ',case,' and is refused. The leading comma means
    // a real match never sits at index 0, which is why the callers test for >0.
    Forbidden_Names=",bin,e,case,select,update,unio,and,or,where,from,delete,";
    // Only the connection object is created here; it stays closed until a branch below or a
    // handler opens it.
    Conn DC=new Conn();myconn=DC.OleDbConn();
    if (!this.Page.IsPostBack)
    {
        // Opened once so Load_Data and Bind_Site can share it.
        myconn.Open();
        // Without act the form stays blank; any act value loads the record, and Load_Data picks
        // edit or copy mode from it.
        if(Request.QueryString["act"]!=null)
        Load_Data();
        //绑定站点
        Bind_Site();
        myconn.Close();
    }
    else
    {
        // Postback handlers run after Page_Load, so they start with an empty message.
        ErrInfo="";
    }
    }

   /// <summary>
   /// Fills the form from the pa_table row given by id and puts the page in edit mode when act is
   /// 'edit', or copy mode for any other act value. A missing or non-numeric id sends a script that
   /// steps back in the browser history and ends the response. If no row matches, the controls keep
   /// their markup values but the mode switch still happens.
   /// </summary>
   void Load_Data()
    {
    Eid=0;
    // IsNum accepts only ASCII digits, so '-1' or ' 5' is refused; it checks characters, not size,
    // so a digit string beyond int range still passes and Int32.Parse then throws
    // OverflowException.
    if(IsNum(Request.QueryString["id"]))
    {
        Eid=Int32.Parse(Request.QueryString["id"]);
    }
    else
    {
        Response.Write("<script language=javascript>history.back()</script>");
        Response.End();
    }
    // Eid is an int, so only digits reach this SQL text.
    string sql="select * from pa_table where id="+Eid;
    
    OleDbCommand myCommand = new OleDbCommand(sql,myconn);
    OleDbDataReader aReader=myCommand.ExecuteReader();
    if(aReader.Read())
    {
        // The name goes into Add_Table for editing and into Old_Table as the reference used later
        // to detect a rename.
        EditTable=aReader["thetable"].ToString();Add_Table.Text=EditTable;Old_Table.Text=EditTable;
        Add_Static_Dir.Text=aReader["static_dir"].ToString();
        Add_Default_Sort.Text=aReader["default_sort"].ToString();
        Add_AllData_Fields.Text=aReader["alldata_fields"].ToString();
        Add_Name.Text=aReader["table_name"].ToString();
        // FindByValue returns null when the stored value is not among the items; IndexOf(null)
        // then gives -1, which leaves no item selected.
        Add_Type.SelectedIndex=Add_Type.Items.IndexOf(Add_Type.Items.FindByValue(aReader["thetype"].ToString()));
        Add_DataManage.SelectedIndex=Add_DataManage.Items.IndexOf(Add_DataManage.Items.FindByValue(aReader["datamanage"].ToString()));
        Add_InLanmu.SelectedIndex=Add_InLanmu.Items.IndexOf(Add_InLanmu.Items.FindByValue(aReader["inlanmu"].ToString()));
        D_User_Delete_Same.SelectedIndex=D_User_Delete_Same.Items.IndexOf(D_User_Delete_Same.Items.FindByValue(aReader["user_delete_same"].ToString()));
        Add_TgYzm.SelectedIndex=Add_TgYzm.Items.IndexOf(Add_TgYzm.Items.FindByValue(aReader["show_tgyzm"].ToString()));
        Add_xuhao.Text=aReader["xuhao"].ToString();
        SiteIds=aReader["site_ids"].ToString();
    }
    aReader.Close();
    // Edit mode shows only BT2, the button for Data_Update.
    if(Request.QueryString["act"]=="edit")
    {BT1.Visible=false;BT2.Visible=true;BT3.Visible=false;Lb1.Text="修改表";}
    else
    {
        // Copy mode keeps the source name in Lb_Copytable and replaces Add_Table with a prompt, so
        // a new name must be typed; the prompt text itself fails Check_TableName because it holds
        // characters outside a-z, 0-9 and _.
        Lb_Copytable.Text=Add_Table.Text.Trim().ToLower();
        Add_Table.Text="请填写新表名称";
        BT1.Visible=false;BT2.Visible=false;BT3.Visible=true;Lb1.Text="复制表";
    }
    }




    /// <summary>
    /// Registers a new table: validates the form, refuses a name already in pa_table, inserts the
    /// pa_table row, creates the physical table with the base column set and writes the pa_field
    /// rows that describe the system fields for the chosen type. On success it logs, reloads the
    /// left frame and goes to table_list.aspx; on a validation failure it sets ErrInfo and returns.
    /// </summary>
    protected void Data_Add(object sender,EventArgs e)
    {
    // Wrapped in commas before escaping, so a posted '1,3' becomes ',1,3,' and a missing value
    // becomes ',,'.
    string Add_sitenames=CheckStr(","+Request.Form["SiteIds"]+",");
    string new_table;
    string add_name;
    string add_static_dir;
    string add_default_sort;
    string add_type;
    int add_datamanage;
    int add_inlanmu;
    // Checked on the trimmed raw text and lowercased afterwards, which gives the same result
    // because Check_Chars compares in lower case.
    if(Check_TableName(Add_Table.Text.Trim())==false)
    {ErrInfo="错误：表名称格式错误!";return;}
    if(Add_Name.Text.Trim()=="")
    {ErrInfo="错误：请填写数据表标识!";return;}
    new_table=Add_Table.Text.Trim().ToLower();
    add_name=CheckStr(Add_Name.Text.Trim());
    // pa_ is the prefix of this program's own tables such as pa_table and pa_field, so names
    // starting with it are refused.
    if(new_table.IndexOf("pa_")==0 || Forbidden_Names.IndexOf(new_table)>0)
    {ErrInfo="错误：此表名被禁止，请重新填写!";return;}
    add_static_dir=CheckStr(Add_Static_Dir.Text.Trim());
    add_default_sort=CheckStr(Add_Default_Sort.Text.Trim());
    add_type=CheckStr(Add_Type.SelectedItem.Value);
    // Int32.Parse throws if the selected value is not an integer, so these lists must hold numeric
    // values.
    add_datamanage=Int32.Parse(Add_DataManage.SelectedItem.Value);
    add_inlanmu=Int32.Parse(Add_InLanmu.SelectedItem.Value);
    int userdelete=Int32.Parse(D_User_Delete_Same.SelectedItem.Value);
    int tgyzm=Int32.Parse(Add_TgYzm.SelectedItem.Value);
    // An empty or non-numeric entry becomes 0.
    int xuhao=0;
    if(IsNum(Add_xuhao.Text))
    xuhao=Int32.Parse(Add_xuhao.Text);
    // Uniqueness is checked only against names registered in pa_table, not against tables that
    // exist in the database without a row there.
    string sql="select id from  pa_table where thetable='"+new_table+"'";
    myconn.Open();
    OleDbCommand myCommand = new OleDbCommand(sql,myconn);
    OleDbDataReader aReader=myCommand.ExecuteReader();
    if(aReader.Read())
    {
        myconn.Close();
        ErrInfo="错误："+new_table+"已经存在,请重新设置数据表名!";
        return;
    }
    else
    {
        aReader.Close();
        // These statements run one by one with no transaction, so an error in CREATE TABLE or the
        // pa_field inserts leaves this row in place.
        sql="Insert into pa_table(table_name,thetable,datamanage,thetype,static_dir,default_sort,inlanmu,user_delete_same,show_tgyzm,site_ids,xuhao) values('"+add_name+"','"+new_table+"',"+add_datamanage+",'"+add_type+"','"+add_static_dir+"','"+add_default_sort+"',"+add_inlanmu+","+userdelete+","+tgyzm+",'"+Add_sitenames+"',"+xuhao+")";
        myCommand = new OleDbCommand(sql,myconn);
        myCommand.ExecuteNonQuery();
     
        // Base column set for content tables; the same text appears in Data_Copy and Rename_Table,
        // and the row copy in Rename_Table depends on all three producing the same column order.
        sql="create table "+new_table+" (id int identity(1,1) primary key,[site_id] int default 0,[site_dir] varchar(50),[static_dir] varchar(50),static_file varchar(50),[lanmu_id] int default 0,[sublanmu_id] int default 0,[detail_model_id] int default 0,[sort_id] int default 0,[html] int default 0,[title] nvarchar(250),[titlepic] varchar(250),[zdy_title] nvarchar(250),[zdy_keywords] nvarchar(250),[zdy_description] nvarchar(250),[zdy_url] nvarchar(250),[price] float default 0,[member_price] nvarchar(250),[reserves] int default 0,[clicks] int default 0,[downloads] int default 0,[comments] int default 0,[checked] int default 0,[iscg] int default 0,[istg] int default 0,[vote_id] int default 0,[istop] int default 0,[isgood] int default 0,[isnew] int default 0,[ishot] int default 0,[iszt] int default 0,[source_id] int default 0,[has_titlepic] int default 0,[comment_open] int default 0,[comment_check] int default 1,[comment_anonymous] int default 1,[tags] nvarchar(250),zt_ids varchar(250),related_ids varchar(250),[permissions] varchar(250),[point] int default 0,sendpoint int default 0,[username] varchar(50),[email] varchar(50),[content] ntext,[reply_state] int default 0,[code] varchar(50),[ip] varchar(50),[actdate] datetime,[thedate] datetime)";
        myCommand = new OleDbCommand(sql,myconn);
        myCommand.ExecuteNonQuery();

        // Each branch writes one pa_field row per base column that forms show, all with
        // sys_field=1; Data_Copy and Rename_Table skip sys_field=1 rows when adding columns,
        // because CREATE TABLE has already made them. Here xuhao runs 1 to 5.
        if(add_type=="product")
        {
        sql="insert into pa_field(thetable,field,field_name,field_type,value_type,mustitem,sys_field,masterlistitem,memberlistitem,listitem_words,xuhao,show) values('"+new_table+"','title','产品名称','text','nvarchar',1,1,1,1,50,1,1)";
        myCommand = new OleDbCommand(sql,myconn);
        myCommand.ExecuteNonQuery();
        
        sql="insert into pa_field(thetable,field,field_name,field_type,value_type,file_ext,maxfilesize,mustitem,sys_field,xuhao,show) values('"+new_table+"','titlepic','产品缩略图','image','nvarchar','.jpg,.jpeg,.gif,.bmp',1024,0,1,2,1)";
        myCommand = new OleDbCommand(sql,myconn);
        myCommand.ExecuteNonQuery();
        sql="insert into pa_field(thetable,field,field_name,field_type,value_type,mustitem,sortitem,sys_field,xuhao,show) values('"+new_table+"','price','产品价格','text','float',0,0,1,3,1)";
        myCommand = new OleDbCommand(sql,myconn);
        myCommand.ExecuteNonQuery();
        sql="insert into pa_field(thetable,field,field_name,field_type,value_type,mustitem,sortitem,sys_field,masterlistitem,memberlistitem,listitem_words,xuhao,show) values('"+new_table+"','thedate','发布日期','text','datetime',1,1,1,1,1,10,4,1)";
        myCommand = new OleDbCommand(sql,myconn);
        myCommand.ExecuteNonQuery();
        sql="insert into pa_field(thetable,field,field_name,field_type,fck_style,value_type,mustitem,sortitem,sys_field,xuhao,show) values('"+new_table+"','content','产品介绍','editor','Normal','ntext',1,0,1,5,1)";
        myCommand = new OleDbCommand(sql,myconn);
        myCommand.ExecuteNonQuery();
        }
        else if(add_type=="feedback")
        {
        sql="insert into pa_field(thetable,field,field_name,field_type,value_type,mustitem,sys_field,masterlistitem,memberlistitem,listitem_words,xuhao,show) values('"+new_table+"','title','主题','text','nvarchar',1,1,1,1,50,1,1)";
        myCommand = new OleDbCommand(sql,myconn);
        myCommand.ExecuteNonQuery();
        sql="insert into pa_field(thetable,field,field_name,field_type,value_type,file_ext,maxfilesize,mustitem,sys_field,xuhao,show) values('"+new_table+"','titlepic','标题图片','image','nvarchar','.jpg,.jpeg,.gif,.bmp',1024,0,1,2,1)";
        myCommand = new OleDbCommand(sql,myconn);
        myCommand.ExecuteNonQuery();
        sql="insert into pa_field(thetable,field,field_name,field_type,value_type,mustitem,sortitem,sys_field,xuhao,show) values('"+new_table+"','email','邮箱','text','nvarchar',1,0,1,3,1)";
        myCommand = new OleDbCommand(sql,myconn);
        myCommand.ExecuteNonQuery();
        sql="insert into pa_field(thetable,field,field_name,field_type,value_type,mustitem,sortitem,sys_field,masterlistitem,memberlistitem,listitem_words,xuhao,show) values('"+new_table+"','thedate','发布日期','text','datetime',1,1,1,1,1,10,4,1)";
        myCommand = new OleDbCommand(sql,myconn);
        myCommand.ExecuteNonQuery();
        sql="insert into pa_field(thetable,field,field_name,field_type,fck_style,value_type,mustitem,sortitem,sys_field,xuhao,show) values('"+new_table+"','content','反馈内容','editor','Normal','ntext',1,0,1,5,1)";
        myCommand = new OleDbCommand(sql,myconn);
        myCommand.ExecuteNonQuery();
        }
        else
        {
        // Any other type gets four rows, with content at xuhao 4.
        sql="insert into pa_field(thetable,field,field_name,field_type,value_type,mustitem,sys_field,masterlistitem,memberlistitem,listitem_words,xuhao,show) values('"+new_table+"','title','标题','text','nvarchar',1,1,1,1,50,1,1)";
        myCommand = new OleDbCommand(sql,myconn);
        myCommand.ExecuteNonQuery();
        sql="insert into pa_field(thetable,field,field_name,field_type,value_type,file_ext,maxfilesize,mustitem,sys_field,xuhao,show) values('"+new_table+"','titlepic','标题图片','image','nvarchar','.jpg,.jpeg,.gif,.bmp',1024,0,1,2,1)";
        myCommand = new OleDbCommand(sql,myconn);
        myCommand.ExecuteNonQuery();
        sql="insert into pa_field(thetable,field,field_name,field_type,value_type,mustitem,sortitem,sys_field,masterlistitem,memberlistitem,listitem_words,xuhao,show) values('"+new_table+"','thedate','发布日期','text','datetime',1,1,1,1,1,10,4,1)";
        myCommand = new OleDbCommand(sql,myconn);
        myCommand.ExecuteNonQuery();
        sql="insert into pa_field(thetable,field,field_name,field_type,fck_style,value_type,mustitem,sortitem,sys_field,xuhao,show) values('"+new_table+"','content','详细内容','editor','Normal','ntext',1,0,1,4,1)";
        myCommand = new OleDbCommand(sql,myconn);
        myCommand.ExecuteNonQuery();
        }
        }
    myconn.Close();

    Log Add_Log=new Log();
    // Needs a numeric SiteId cookie: a missing cookie throws on .Value and a non-numeric one
    // throws in Int32.Parse, after the tables are already created.
    Add_Log.Save(Int32.Parse(Request.Cookies["SiteId"].Value),1,"add",1,Master_UserName,"增加数据表("+add_name+")");

    // The left frame is reloaded so it picks up the new table.
    Response.Write("<script type=text/javascript>alert('增加成功!');parent.frames['left'].location.href=parent.frames['left'].location.href;location.href='table_list.aspx';</script>");
    Response.End();
    }
    /// <summary>
    /// Saves edits to an existing pa_table row and, when the name changes, moves the physical table
    /// and the records that refer to it through Rename_Table. Validation mirrors Data_Add, plus a
    /// format check on the original name in Old_Table, since that name also goes into SQL.
    /// </summary>
    protected void Data_Update(object sender,EventArgs e)
    {
    // id comes from the query string of the posting page; a missing or non-numeric id throws here.
    Eid=Int32.Parse(Request.QueryString["id"]);
    string new_table=Add_Table.Text.Trim().ToLower();
    string old_table=Old_Table.Text.Trim().ToLower();
    string add_name=CheckStr(Add_Name.Text.Trim());
    string add_static_dir=CheckStr(Add_Static_Dir.Text.Trim());
    string add_default_sort=CheckStr(Add_Default_Sort.Text.Trim());
    // Only this path writes alldata_fields; Data_Add and Data_Copy leave it unset.
    string add_alldata_fields=CheckStr(Add_AllData_Fields.Text.Trim());
    string add_sitenames=CheckStr(","+Request.Form["SiteIds"]+",");
    if(Check_TableName(Add_Table.Text.Trim())==false)
    {ErrInfo="错误：表名称格式错误!";return;}
    if(add_name=="")
    {ErrInfo="错误：请填写数据表标识!";return;}
    if(new_table.IndexOf("pa_")==0 || Forbidden_Names.IndexOf(new_table)>0)
    {ErrInfo="错误：此表名被禁止，请重新填写!";return;}
    if(Check_TableName(old_table)==false)
    {ErrInfo="错误：原始表出错!";return;}
    myconn.Open();
    // id<>Eid lets the record keep its own name while still refusing a name held by another
    // record.
    string sql="select id from pa_table where thetable='"+new_table+"' and id<>"+Eid;
    OleDbCommand myCommand = new OleDbCommand(sql,myconn);
    OleDbDataReader aReader=myCommand.ExecuteReader();
    if(aReader.Read())
    {
        myconn.Close();
        ErrInfo="错误："+new_table+"已经存在,请重新设置数据表名!";
        return;
    }
    aReader.Close();
    string add_type=CheckStr(Add_Type.SelectedItem.Value);
    int add_datamanage=Int32.Parse(Add_DataManage.SelectedItem.Value);
    int add_inlanmu=Int32.Parse(Add_InLanmu.SelectedItem.Value);
    int userdelete=Int32.Parse(D_User_Delete_Same.SelectedItem.Value);
    int tgyzm=Int32.Parse(Add_TgYzm.SelectedItem.Value);
    int xuhao=0;
    if(IsNum(Add_xuhao.Text))
    xuhao=int.Parse(Add_xuhao.Text);
    // pa_table is repointed here; Rename_Table handles the physical table and the other tables
    // that store the name.
    sql="update pa_table set thetable='"+new_table+"',table_name='"+add_name+"',datamanage="+add_datamanage+",thetype='"+add_type+"',static_dir='"+add_static_dir+"',default_sort='"+add_default_sort+"',alldata_fields='"+add_alldata_fields+"',inlanmu="+add_inlanmu+",user_delete_same="+userdelete+",show_tgyzm="+tgyzm+",site_ids='"+add_sitenames+"',xuhao="+xuhao+" where id="+Eid;
    myCommand = new OleDbCommand(sql,myconn);
    myCommand.ExecuteNonQuery();
    
    // Reads both names from the controls itself and returns at once when they match.
    Rename_Table();
    // Must follow Rename_Table: it looks up pa_field rows under new_table, and they carry that
    // name only after Rename_Table has moved them.
    Update_SysFields(add_type,new_table);
    myconn.Close();

    Log Edit_Log=new Log();
    Edit_Log.Save(Int32.Parse(Request.Cookies["SiteId"].Value),1,"edit",1,Master_UserName,"修改数据表("+add_name+")");
    
    // The left frame is reloaded only when the name changed.
    if(new_table!=old_table)
    Response.Write("<script type=text/javascript>alert('修改成功!');parent.frames['left'].location.href=parent.frames['left'].location.href;location.href=location.href;</script>");
    else
    Response.Write("<script type=text/javascript>alert('修改成功!');location.href=location.href</script>");
    Response.End();
    }
    /// <summary>
    /// Creates a new table with the structure of the one named in Lb_Copytable: base columns, the
    /// source's custom columns, all its pa_field rows and its pa_model rows. Data rows are not
    /// copied, and the new pa_table row takes its settings from the form, not from the source row.
    /// </summary>
    protected void Data_Copy(object sender,EventArgs e)
    {
    // Empty when the page was not opened in copy mode, which is rejected here.
    string old_table=Lb_Copytable.Text;
    if(old_table=="" || Check_TableName(old_table)==false)
    {ErrInfo="错误：原始表出错!";return;}
    string new_table=Add_Table.Text.Trim().ToLower();
    string add_name=CheckStr(Add_Name.Text.Trim());
    string add_static_dir=CheckStr(Add_Static_Dir.Text.Trim());
    string add_default_sort=CheckStr(Add_Default_Sort.Text.Trim());
    string add_sitenames=CheckStr(","+Request.Form["SiteIds"]+",");
    if(Check_TableName(Add_Table.Text.Trim())==false)
    {ErrInfo="错误：表名称格式错误!";return;}
    if(add_name=="")
    {ErrInfo="错误：请填写数据表标识!";return;}
    if(new_table.IndexOf("pa_")==0 || Forbidden_Names.IndexOf(new_table)>0)
    {ErrInfo="错误：此表名被禁止，请重新填写!";return;}
    string add_type=CheckStr(Add_Type.SelectedItem.Value);
    int add_datamanage=Int32.Parse((Add_DataManage.SelectedItem).Value);
    int add_inlanmu=Int32.Parse((Add_InLanmu.SelectedItem).Value);
    int userdelete=Int32.Parse(D_User_Delete_Same.SelectedItem.Value);
    int tgyzm=Int32.Parse(Add_TgYzm.SelectedItem.Value);
    int xuhao=0;
    if(IsNum(Add_xuhao.Text))
    xuhao=Int32.Parse(Add_xuhao.Text);
    string sql="select * from  pa_table where thetable='"+new_table+"'";
    myconn.Open();
    OleDbCommand myCommand = new OleDbCommand(sql,myconn);
    OleDbDataReader old_Reader=myCommand.ExecuteReader();
    if(old_Reader.Read())
    {
        myconn.Close();
        ErrInfo="错误："+new_table+"已经存在,请重新设置数据表名!";
        return;
    }
    else
    {
        old_Reader.Close();
        sql="Insert into  pa_table(table_name,thetable,datamanage,thetype,static_dir,default_sort,inlanmu,user_delete_same,show_tgyzm,site_ids,xuhao) values('"+add_name+"','"+new_table+"',"+add_datamanage+",'"+add_type+"','"+add_static_dir+"','"+add_default_sort+"',"+add_inlanmu+","+userdelete+","+tgyzm+",'"+add_sitenames+"',"+xuhao+")";
        myCommand = new OleDbCommand(sql,myconn);
        myCommand.ExecuteNonQuery();
        sql="create table "+new_table+" (id int identity(1,1) primary key,[site_id] int default 0,[site_dir] varchar(50),[static_dir] varchar(50),static_file varchar(50),[lanmu_id] int default 0,[sublanmu_id] int default 0,[detail_model_id] int default 0,[sort_id] int default 0,[html] int default 0,[title] nvarchar(250),[titlepic] varchar(250),[zdy_title] nvarchar(250),[zdy_keywords] nvarchar(250),[zdy_description] nvarchar(250),[zdy_url] nvarchar(250),[price] float default 0,[member_price] nvarchar(250),[reserves] int default 0,[clicks] int default 0,[downloads] int default 0,[comments] int default 0,[checked] int default 0,[iscg] int default 0,[istg] int default 0,[vote_id] int default 0,[istop] int default 0,[isgood] int default 0,[isnew] int default 0,[ishot] int default 0,[iszt] int default 0,[source_id] int default 0,[has_titlepic] int default 0,[comment_open] int default 0,[comment_check] int default 1,[comment_anonymous] int default 1,[tags] nvarchar(250),zt_ids varchar(250),related_ids varchar(250),[permissions] varchar(250),[point] int default 0,sendpoint int default 0,[username] varchar(50),[email] varchar(50),[content] ntext,[reply_state] int default 0,[code] varchar(50),[ip] varchar(50),[actdate] datetime,[thedate] datetime)";
        myCommand = new OleDbCommand(sql,myconn);
        myCommand.ExecuteNonQuery();

        // sys_field=0 picks only columns beyond the base set; the base ones already exist from
        // CREATE TABLE, and adding a column that exists makes ALTER TABLE fail.
        sql="select [field],[value_type] from pa_field where thetable='"+old_table+"' and sys_field=0";
        myCommand = new OleDbCommand(sql,myconn);
        OleDbDataReader dr=myCommand.ExecuteReader();
        while(dr.Read())
        {
        // Add_Field runs on the same connection while dr is open.
        Add_Field(new_table,dr["field"].ToString(),dr["value_type"].ToString());
        }
        dr.Close();
        
        // Same column list on both sides of INSERT ... SELECT, so each copied row keeps its
        // attributes while thetable is replaced by the new name.
        string hs="field,field_name,field_type,value_type,defaultvalue,items,style,file_ext,maxfilesize,mustitem,additem,edititem,tgitem,memberitem,masteritem,searchitem,collectionitem,sortitem,field_attribute,max_num,sys_field,member_form_add,member_form_edit,master_form_add,master_form_edit,fck_style,searchmustitem,masterlistitem,memberlistitem,listitem_words,submit_js,show,xuhao";
        // Copies every field row of the source, system and custom alike, before Update_SysFields
        // adjusts email and price to the new type.
        sql="insert into pa_field(thetable,"+hs+") select '"+new_table+"',"+hs+" from pa_field where thetable='"+old_table+"'";
        myCommand = new OleDbCommand(sql,myconn);
        myCommand.ExecuteNonQuery();
        // For example, copying a product table with the type set to something other than product
        // or feedback leaves its copied price row hidden with show=0.
        Update_SysFields(add_type,new_table);
        hs="[language],thetype,name,content,xuhao";
        // Model rows are copied with hasfile set to 0 and thetable set to the new name.
        sql="insert into pa_model(thetable,hasfile,"+hs+") select '"+new_table+"',0,"+hs+" from pa_model where thetable='"+old_table+"'";
        myCommand = new OleDbCommand(sql,myconn);
        myCommand.ExecuteNonQuery();
        }
    myconn.Close();
    
    Log Add_Log=new Log();
    // Same SiteId cookie rule as in Data_Add.
    Add_Log.Save(Int32.Parse(Request.Cookies["SiteId"].Value),1,"add",1,Master_UserName,"复制数据表("+add_name+")");
    Response.Write("<script type='text/javascript'>alert('复制成功!');parent.frames['left'].location.href=parent.frames['left'].location.href;location.href='table_list.aspx';</script>");
    Response.End();
    }

    //动态绑定站点
    void Bind_Site()
    {
    // Sorted by xuhao, then id to order sites with equal xuhao.
    string sql="select id,sitename from pa_site order by xuhao,id";
    DataSet myDataSet = new DataSet();
    OleDbDataAdapter myCommand = new OleDbDataAdapter(sql,myconn);
    myCommand.Fill(myDataSet,"table");
    P_Site.DataSource=myDataSet.Tables["table"].DefaultView;
    P_Site.DataBind();
    }
    /// <summary>
    /// Fits the email and price field rows of s_table to the table type on the open connection:
    /// feedback gets an email row and product a price row when missing, and any other type has both
    /// hidden with show=0. Product leaves email as it is and feedback leaves price as it is.
    /// </summary>
    void Update_SysFields(string add_type,string s_table)
    {
    string sql;
    OleDbCommand myCommand;
    if(add_type=="feedback")
    {
        sql="select id from pa_field where [field]='email' and thetable='"+s_table+"'";
        myCommand = new OleDbCommand(sql,myconn);
        OleDbDataReader aReader=myCommand.ExecuteReader();
        // Inserts only when no row exists, so calling this again on the same table adds no
        // duplicate.
        if(!aReader.Read())
        {
        sql="insert into pa_field(thetable,field,field_name,field_type,value_type,mustitem,sortitem,sys_field,xuhao,show) values('"+s_table+"','email','邮箱','text','nvarchar',1,0,1,3,1)";
        myCommand = new OleDbCommand(sql,myconn);
        myCommand.ExecuteNonQuery();
        }
        aReader.Close();
    }
    else if(add_type=="product")
    {
        sql="select id from pa_field where [field]='price' and thetable='"+s_table+"'";
        myCommand = new OleDbCommand(sql,myconn);
        OleDbDataReader aReader=myCommand.ExecuteReader();
        if(!aReader.Read())
        {
        sql="insert into pa_field(thetable,field,field_name,field_type,value_type,mustitem,sortitem,sys_field,xuhao,show) values('"+s_table+"','price','产品价格','text','float',0,0,1,3,1)";
        myCommand = new OleDbCommand(sql,myconn);
        myCommand.ExecuteNonQuery();
        }
        aReader.Close();
    }
    else
    {
        // Rows are hidden, not deleted; the update matches nothing when the row is absent.
        sql="update pa_field set show=0 where [field]='price' and thetable='"+s_table+"'";
        myCommand = new OleDbCommand(sql,myconn);
        myCommand.ExecuteNonQuery();
        sql="update pa_field set show=0 where [field]='email' and thetable='"+s_table+"'";
        myCommand = new OleDbCommand(sql,myconn);
        myCommand.ExecuteNonQuery();
    }
    }
    /// <summary>
    /// Moves the physical table from the Old_Table name to the Add_Table name and repoints the
    /// records that refer to it. With DbType '0' it rebuilds the table and copies the rows;
    /// otherwise it calls sp_rename, SQL Server's rename procedure.
    /// </summary>
    void Rename_Table()
    {
    string old_table=Old_Table.Text.Trim().ToLower();
    string new_table=Add_Table.Text.Trim().ToLower();
    if(new_table==old_table)
    return;
    string sql;
    OleDbCommand myCommand;
    // A missing DbType setting makes ToString throw.
    string dbtype=ConfigurationManager.AppSettings["DbType"].ToString();
    if(dbtype=="0")
    {
    // Same base columns in the same order as in Data_Add and Data_Copy.
    sql="create table "+new_table+" (id int identity(1,1) primary key,[site_id] int default 0,[site_dir] varchar(50),[static_dir] varchar(50),static_file varchar(50),[lanmu_id] int default 0,[sublanmu_id] int default 0,[detail_model_id] int default 0,[sort_id] int default 0,[html] int default 0,[title] nvarchar(250),[titlepic] varchar(250),[zdy_title] nvarchar(250),[zdy_keywords] nvarchar(250),[zdy_description] nvarchar(250),[zdy_url] nvarchar(250),[price] float default 0,[member_price] nvarchar(250),[reserves] int default 0,[clicks] int default 0,[downloads] int default 0,[comments] int default 0,[checked] int default 0,[iscg] int default 0,[istg] int default 0,[vote_id] int default 0,[istop] int default 0,[isgood] int default 0,[isnew] int default 0,[ishot] int default 0,[iszt] int default 0,[source_id] int default 0,[has_titlepic] int default 0,[comment_open] int default 0,[comment_check] int default 1,[comment_anonymous] int default 1,[tags] nvarchar(250),zt_ids varchar(250),related_ids varchar(250),[permissions] varchar(250),[point] int default 0,sendpoint int default 0,[username] varchar(50),[email] varchar(50),[content] ntext,[reply_state] int default 0,[code] varchar(50),[ip] varchar(50),[actdate] datetime,[thedate] datetime)";
    myCommand = new OleDbCommand(sql,myconn);
    myCommand.ExecuteNonQuery();
    // Custom columns are added in the order the reader returns them.
    sql="select [field],[value_type] from pa_field where thetable='"+old_table+"' and sys_field=0";
    myCommand = new OleDbCommand(sql,myconn);
    OleDbDataReader dr=myCommand.ExecuteReader();
    while(dr.Read())
    {
        Add_Field(new_table,dr["field"].ToString(),dr["value_type"].ToString());
    }
    dr.Close();
    // SELECT * maps columns by position, so this relies on the new table having the old one's
    // columns in the same order.
    sql="insert into "+new_table+" select * from "+old_table;
    myCommand = new OleDbCommand(sql,myconn);
    myCommand.ExecuteNonQuery();
    // Dropped only after the copy; if an earlier statement throws, execution stops before this and
    // the old table remains.
    sql="drop table "+old_table;
    myCommand = new OleDbCommand(sql,myconn);
    myCommand.ExecuteNonQuery();
    }
    else
    {
    sql="exec sp_rename '"+old_table+"', '"+new_table+"'";
    myCommand = new OleDbCommand(sql,myconn);
    myCommand.ExecuteNonQuery();
    }
    // Tables whose thetable column is repointed from the old name to the new one.
    string[] table="pa_sublanmu,pa_orderlist,pa_nav,pa_module,pa_slide,pa_reply,pa_comments,pa_field,pa_model,pa_sort,pa_file,pa_mood,pa_sign,pa_exchange,pa_issue,pa_favourites,pa_replydata,pa_signdata,pa_issuedata,pa_pushdata,pa_alldata,pa_member_tgset".Split(',');
    for(int i=0;i<table.Length;i++)
    {
        if(table[i]!="")
        {
        sql="update "+table[i]+" set thetable='"+new_table+"' where thetable='"+old_table+"'";
        myCommand = new OleDbCommand(sql,myconn);
        myCommand.ExecuteNonQuery();
        }
    }
    // pa_collection stores the name in c_table rather than thetable.
    sql="update pa_collection set c_table='"+new_table+"' where c_table='"+old_table+"'";
    myCommand = new OleDbCommand(sql,myconn);
    myCommand.ExecuteNonQuery();
    sql="update pa_member_tgset set thetable='"+new_table+"' where thetable='"+old_table+"'";
    myCommand = new OleDbCommand(sql,myconn);
    myCommand.ExecuteNonQuery();
    // Directories named after the old table, at the site root and under /e/zdymodel and
    // /e/zdyform, are deleted, not renamed.
    string path=Server.MapPath("/"+old_table);
    if(System.IO.Directory.Exists(path))
    {
        try
        {
            // Recursive delete first; if it throws, the non-recursive retry succeeds only on an
            // empty directory and otherwise throws out of the method.
            System.IO.Directory.Delete(path,true);
        }
        catch
        {
            System.IO.Directory.Delete(path);
        }
    }
    path=Server.MapPath("/e/zdymodel/"+old_table);
    if(System.IO.Directory.Exists(path))
    {
        try
        {
        System.IO.Directory.Delete(path,true);
        }
        catch
        {
        System.IO.Directory.Delete(path);
        }
    }
    path=Server.MapPath("/e/zdyform/"+old_table);
    if(System.IO.Directory.Exists(path))
    {
        try
        {
        System.IO.Directory.Delete(path,true);
        }
        catch
        {
        System.IO.Directory.Delete(path);
        }
    }
    }

    //增加自定义字段
    void Add_Field(string s_table,string field,string value_type)
    {
    string field_type;
    // Maps a pa_field value_type to a column type: 'float' gives 'float default 0', 'datetime' and
    // 'ntext' pass through, and anything else, 'nvarchar' included, becomes nvarchar(250).
    switch(value_type)
    {
        case "int":
        field_type="int default 0";
        break;
        case "float":
        field_type="float default 0";
        break;
        case "datetime":
        field_type="datetime";
        break;
        case "ntext":
        field_type="ntext";
        break;
        default:
        field_type="nvarchar(250)";
        break;
    }
    // For table news, field author and value_type nvarchar this builds 'alter table news add
    // author nvarchar(250) null'.
    string sql="alter table "+s_table+" add "+field+" "+field_type+" null";
    OleDbCommand myCommand = new OleDbCommand(sql,myconn);
    myCommand.ExecuteNonQuery();
    }

    //判断是否含有非法字符串
    string CheckStr(string sContent)
    {
    // Doubles each single quote so the value can sit inside a quoted SQL literal: O'Neil becomes
    // O''Neil. Null or empty gives an empty string.
    string returnvalue; 
    if (string.IsNullOrEmpty(sContent))
        returnvalue=""; 
    else 
    {
        sContent=sContent.Replace("'","''");
        sContent=sContent.Replace("\"","\"");
        returnvalue=sContent;
    }
    return returnvalue;
    }

    
    //判断是否只含有数字
    bool IsNum(string sContent)
    {
    // True only for a non-empty string made wholly of ASCII digits: '007' passes, while '', '-1',
    // '1.5' and ' 3' fail. Length is not limited.
    string returnvalue="0123456789"; 
    bool returnflag;
    if (string.IsNullOrEmpty(sContent))
    {
        returnflag=false;return returnflag;
    }
    for (int i = 0;i<sContent.Length;i++)
    {
        if(returnvalue.IndexOf(sContent[i])== -1)
        {
        returnflag=false;return returnflag;
        }
    }
    returnflag=true;
    return returnflag;
    }

    //验证数据表名称
    bool Check_TableName(string sid)
    {
    // A valid name is non-empty, uses only letters, digits and underscore in any case (see
    // Check_Chars) and does not start with a digit: 'news_2' passes, '2news' and 'my-news' fail.
    bool returnvalue; 
    bool checkflag=false;
    if (string.IsNullOrEmpty(sid))
        returnvalue=false; 
    else 
    {
        if(Check_Chars(sid)==false)
        returnvalue=false;
        else
        {
        // Tests the first character only; later digits are allowed.
        string q = sid.Substring(0, 1);checkflag=IsNum(q);
        if(checkflag==true)
            returnvalue=false; 
        else
            returnvalue=true;
        }
    }
    return returnvalue;
    }

    bool Check_Chars(string sContent)
    {
    if (string.IsNullOrEmpty(sContent))
        return false;
    // Lowercases before comparing, so 'News' passes even though the allowed set has no uppercase
    // letters.
    string returnvalue="0123456789abcdefghijklmnopqrstuvwxyz_"; 
    string str_in=sContent.ToLower();
    bool returnflag=true;
    for (int i = 0;i<str_in.Length;i++)
    {
        if(returnvalue.IndexOf(str_in[i])== -1)
        {
        returnflag=false;break;
        }
    }
    return returnflag;
    }
    }
}
