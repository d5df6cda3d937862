/*
 * Edits the title display flag, link URL, header text and style of one template row, chosen by the
 * id query-string value. Page_Load sets the connection string, and on the first request Data_Bind
 * reads the row into the form and then fills D_Style on the same open connection so the stored
 * style can be selected. Data_Update writes the form values back through a DataSet and an
 * OleDbCommandBuilder, then alerts and reloads the page.
 */
using System;
using System.Data;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Data.OleDb; //OleDb数据库专用 
using System.Configuration; //调用数据库链接配置文件
namespace ValsaLia
{
	public partial class lanmu_template_style : System.Web.UI.Page 
	{       
    public System.Web.UI.WebControls.RadioButton RB_Show;
    public System.Web.UI.WebControls.RadioButton RB_Hide; 

    public System.Web.UI.WebControls.TextBox Url;
    public System.Web.UI.WebControls.TextBox Content;
    public System.Web.UI.WebControls.DropDownList D_Style;
    
    /// <summary>
    /// Shared between Data_Bind and D_Style_Bind: D_Style_Bind queries through it, so Data_Bind
    /// must open it before the call and close it after.
    /// </summary>
    OleDbConnection Myconn;
    string constr;
    
    //加载默认函数	
    public void Page_Load(object src, System.EventArgs e)
    {        
        //检查用户登录
        Valicate va1 = new Valicate();
        va1.Master_Check();
        //以下是对连接数据数据库操作				
        Conn xl1 = new Conn();
        constr = xl1.Constr();
        if (!Page.IsPostBack)
        {
            Data_Bind();
        }							    
    }
    //绑定数据
    public void Data_Bind()
    {
        int ID=int.Parse(Request.QueryString["id"]);     
        //以下是对连接数据数据库操作
        string MyConnStr="select * from template where Id=" + ID;
        Myconn = new OleDbConnection(constr);
        Myconn.Open();    
        OleDbCommand myCommand = new OleDbCommand(MyConnStr,Myconn); 
        OleDbDataReader myReader = myCommand.ExecuteReader();			    
		
		// When no row matches, D_Style is never bound and stays empty.
		if(myReader.Read())
		{           
            string Title_Show= myReader["title_show"].ToString();           
            // A title_show of "1" checks RB_Show; every other value, including an empty one,
            // checks RB_Hide.
            if (Title_Show=="1")
            {
            RB_Show.Checked = true;
            RB_Hide.Checked = false;
            }
            else
            {
             RB_Hide.Checked =true;
             RB_Show.Checked =false;   
            }
            Url.Text=myReader["url"].ToString();
            Content.Text=myReader["template_header"].ToString();
            string Style_Id = myReader["template_style"].ToString();
            // The reader is closed before D_Style_Bind runs another query on the same connection.
            myReader.Close();
            D_Style_Bind(Style_Id);
  		}
  		Myconn.Close();			
    }
    public void Data_Update(Object src, EventArgs E)
    {
    
        //检查表单
        int ID=int.Parse(Request.QueryString["id"]);
        int Title_Show=1;
        // Stored as 0 when RB_Hide is checked and as 1 otherwise.
        if (RB_Hide.Checked)
        {
        Title_Show=0;
        }
        string Web_url=Url.Text.Trim();
        string Template_header=Content.Text;

            //以下是对连接数据数据库操作
            string MyConnStr;
            MyConnStr="select * from template  where id=" + ID;
            Myconn = new OleDbConnection(constr); 
            Myconn.Open();
            //实现将表单信息写入数据库
            DataSet MyDataSet=new DataSet();
            OleDbDataAdapter MyCommand= new OleDbDataAdapter(MyConnStr,Myconn); 
            // The builder derives the UPDATE from the select, which needs the template table to
            // expose a primary key or unique column.
            OleDbCommandBuilder MyBuild=new OleDbCommandBuilder(MyCommand);
            MyCommand.Fill(MyDataSet,"table1");
            // When the id matches no row, nothing is written, but the success alert is still
            // shown.
            if (MyDataSet.Tables["table1"].Rows.Count>0){           
 		    DataRow MyRow = MyDataSet.Tables["table1"].Rows[0];
		    MyRow["title_show"]=Title_Show;
		    MyRow["url"]=Web_url;
		    MyRow["template_style"]=D_Style.SelectedItem.Value; 
		    MyRow["template_header"]=Template_header;

		    MyCommand.Update(MyDataSet,"table1");
		    }
		    Myconn.Close();
        Response.Write("<script language=javascript>alert('提交成功');location.href=location.href</script>");
        Response.End();
    }
    
    private void D_Style_Bind(string Id)
    {
    string ConnStr="select * from style where thetype='template' order by xuhao";
	DataSet MyDataSet=new DataSet();
    OleDbDataAdapter MyCommand=new OleDbDataAdapter(ConnStr,Myconn);
    MyCommand.Fill(MyDataSet,"table1");
    D_Style.DataSource=MyDataSet.Tables["table1"].DefaultView;
    D_Style.DataBind();
    // Inserted after binding so that it survives DataBind; a stored template_style of "0" selects
    // this default entry.
    D_Style.Items.Insert(0,new ListItem("默认风格","0"));
    // If the stored id is not among the items, IndexOf returns -1 and nothing is selected.
    D_Style.SelectedIndex = D_Style.Items.IndexOf(D_Style.Items.FindByValue(Id));
    }
    //判断是否是数字
    public bool IsNum(string str)
    {
        if (str == "" || str == null) {
          return false;
        }
        string t = "0123456789";
        string s = str.ToLower();
        for(int i = 0; i < s.Length; i++) {
          if (t.IndexOf(s[i]) == -1) {
            return false; //不为特定字符返回false
          }
        }
        return true;
    }   
	}
}
