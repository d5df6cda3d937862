/*
 * Loads one row of the template table, chosen by the id query-string value, into a picture-module
 * settings form and writes the edited values back to that row. Page_Load sets the language from
 * the Language cookie and the connection string on every request. On the first request only, it
 * fills the article, menu and product lists and then calls Data_Bind, which selects the stored
 * values in those lists and rebuilds the second-level lists from the first-level choice.
 * Infor2_Bind and Prod2_Bind show a second-level list only when the chosen parent has children,
 * and Data_Update reads a second-level value only while that list is visible. The picture type
 * decides which of the placeholders p1 and p2 is shown.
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
	public partial class lanmu_template_pic : System.Web.UI.Page 
	{
    //公共变量
    public System.Web.UI.WebControls.DropDownList Dl_infor1;	
    /// <summary>
    /// Filled by Infor2_Bind from infor2 rows of the selected Dl_infor1 category; when hidden,
    /// Data_Update stores 0 for infor2id.
    /// </summary>
    public System.Web.UI.WebControls.DropDownList Dl_infor2;
    public System.Web.UI.WebControls.DropDownList Dl_prod1; 
    /// <summary>
    /// Filled by Prod2_Bind from prod2 rows of the selected Dl_prod1 category; when hidden,
    /// Data_Update stores 0 for prod2id.
    /// </summary>
    public System.Web.UI.WebControls.DropDownList Dl_prod2;
	public System.Web.UI.WebControls.DropDownList Dl_pic_style;
    public System.Web.UI.WebControls.DropDownList Dl_pic_type;
    public System.Web.UI.WebControls.DropDownList Dl_show_type;
    public System.Web.UI.WebControls.DropDownList Dl_Menuid;
    public System.Web.UI.WebControls.DropDownList Dl_target;
	
    /// <summary>
    /// LbTishi1 is shown and hidden together with Dl_infor2, and LbTishi2 together with Dl_prod2.
    /// </summary>
    public System.Web.UI.WebControls.Label LbTishi1;
    public System.Web.UI.WebControls.Label LbTishi2;
    
	public System.Web.UI.WebControls.TextBox Tb_width;
    public System.Web.UI.WebControls.TextBox Tb_height;
    /// <summary>
    /// These text boxes are read with int.Parse in Data_Update, so each must hold an integer when
    /// the form is submitted.
    /// </summary>
    public System.Web.UI.WebControls.TextBox Pic_title_num;
    public System.Web.UI.WebControls.TextBox Pic_columns;
    public System.Web.UI.WebControls.TextBox Show_num;
    /// <summary>
    /// Read only when Layout_2 or Layout_3 is checked; with Layout_1, Data_Update stores 100
    /// whatever this box holds.
    /// </summary>
    public System.Web.UI.WebControls.TextBox Template_Width;
	
    /// <summary>
    /// Exactly one of p1 and p2 is made visible: p2 when the picture type is "0", p1 otherwise.
    /// </summary>
    public System.Web.UI.WebControls.PlaceHolder p1;
    public System.Web.UI.WebControls.PlaceHolder p2;

	/// <summary>
	/// The three layout buttons map to stored layout values 0, 1 and 2 in that order.
	/// </summary>
	public System.Web.UI.WebControls.RadioButton Layout_1;
    public System.Web.UI.WebControls.RadioButton Layout_2;
    public System.Web.UI.WebControls.RadioButton Layout_3;
	
    /// <summary>
    /// Set from the Language cookie, or "cn" when there is none; used as the planguage filter of
    /// the three first-level list queries.
    /// </summary>
    string P_Language;				    
    /// <summary>
    /// Assigned in Page_Load on every request; each binding and update method opens its connection
    /// from it, so none may run before Page_Load.
    /// </summary>
    string constr;

    public System.Web.UI.WebControls.CompareValidator cv1;

    //加载默认函数	
    public void Page_Load(object src, System.EventArgs e)
    {
        if (HttpContext.Current.Request.Cookies["Language"] != null)
        {
            P_Language = HttpContext.Current.Request.Cookies["Language"].Value;
        }
        else
        {
            P_Language = "cn";
        }
        //检查用户登录
        Valicate va1 = new Valicate();
        va1.Master_Check();
        //以下是对连接数据数据库操作				
        Conn xl1 = new Conn();
        constr = xl1.Constr();
        // Order matters: the three list fills must come before Data_Bind, because Data_Bind
        // selects stored ids in those lists and calls Infor2_Bind and Prod2_Bind, which read the
        // Dl_infor1 and Dl_prod1 selections.
        if (!Page.IsPostBack)
        {
            //绑定文章类别			
            Article_Type_Bind();
			//绑定栏目Id
            Article_Menuid_Bind();
            //绑定产品类别
            Prod_Type_Bind();
            //绑定数据
            Data_Bind();

            //验证用
            cv1.Operator = ValidationCompareOperator.GreaterThan;
        }							    
    }		
    
    //绑定文章类别
    public void Article_Type_Bind()
    {
        //连接数据库，读取所有类别绑定到控件显示出来																																
        string ConnStr = "select * from infor1  where planguage=? order by xuhao";
        OleDbConnection Myconn = new OleDbConnection(constr);
        OleDbDataAdapter MyCommand = new OleDbDataAdapter(ConnStr, Myconn);
        // OleDb binds parameters by position to the ? marks, so the @planguage name is only a
        // label; a null language is sent as an empty string.
        MyCommand.SelectCommand.Parameters.AddWithValue("@planguage", P_Language ?? "");
        DataSet MyDataSet = new DataSet();
        MyCommand.Fill(MyDataSet, "infor1");
        Dl_infor1.DataSource = MyDataSet.Tables["infor1"].DefaultView;
        Dl_infor1.DataBind();
        // The prompt item is inserted after DataBind so the binding does not remove it; its value
        // "0" is what Infor2_Bind treats as no category.
        ListItem item1 = new ListItem("----请选择文章类别----", "0");
        Dl_infor1.Items.Insert(0, item1);
    }
    
    //绑定产品类别
    public void Prod_Type_Bind()
    {		
        //连接数据库，读取所有类别绑定到控件显示出来																																	
        string ConnStr = "select * from prod1 where planguage=? order by xuhao";
        OleDbConnection Myconn = new OleDbConnection(constr);
        OleDbDataAdapter MyCommand = new OleDbDataAdapter(ConnStr, Myconn);
        MyCommand.SelectCommand.Parameters.AddWithValue("@planguage", P_Language ?? "");
        DataSet MyDataSet = new DataSet();
        MyCommand.Fill(MyDataSet, "prod1");
        Dl_prod1.DataSource = MyDataSet.Tables["prod1"].DefaultView;
        Dl_prod1.DataBind();
        ListItem item1 = new ListItem("----请选择产品类别----", "0");
        Dl_prod1.Items.Insert(0, item1);
    }		        
	
    //绑定栏目Id ,范围是类型属于normal的栏目
    public void Article_Menuid_Bind()
    {
    // Only menu rows whose thetype is 'normal' are offered, sorted by xuhao.
    string ConnStr = "select * from lanmu1  where planguage=?  and thetype='normal' order by xuhao";
    OleDbConnection Myconn = new OleDbConnection(constr);
    OleDbDataAdapter MyCommand = new OleDbDataAdapter(ConnStr,Myconn);
    MyCommand.SelectCommand.Parameters.AddWithValue("@planguage", P_Language ?? "");
    DataSet MyDataSet=new DataSet();
    MyCommand.Fill(MyDataSet,"lanmu1");
    Dl_Menuid.DataSource=MyDataSet.Tables["lanmu1"].DefaultView;
    Dl_Menuid.DataBind();
    ListItem item1=new ListItem("----请选择对应的栏目----","0");
    Dl_Menuid.Items.Insert(0,item1);
   }	
	
    //绑定数据
    public void Data_Bind()
    {
            // int.Parse throws when id is missing or not an integer, so the page needs a numeric
            // id.
            int ID=int.Parse(Request.QueryString["id"]);
            //以下是对连接数据数据库操作
            string MyConnStr="select * from template where id="+ID;
            OleDbConnection Myconn = new OleDbConnection(constr); 			
            Myconn.Open();    
            OleDbCommand myCommand = new OleDbCommand(MyConnStr,Myconn); 
            OleDbDataReader myReader = myCommand.ExecuteReader();			    
		
            // When no row matches, every control keeps its initial state.
            if(myReader.Read())
                {								
                // If the stored value is not in the list, FindByValue returns null, IndexOf gives
                // -1, and the selection is cleared.
                Dl_Menuid.SelectedIndex = Dl_Menuid.Items.IndexOf(Dl_Menuid.Items.FindByValue(myReader["menuid"].ToString()));
                Dl_target.SelectedIndex = Dl_target.Items.IndexOf(Dl_target.Items.FindByValue(myReader["target"].ToString()));
    		    Dl_infor1.SelectedIndex = Dl_infor1.Items.IndexOf(Dl_infor1.Items.FindByValue(myReader["infor1id"].ToString()));
                // Called between selecting infor1id and infor2id so that the child list is built
                // for the stored category before its stored child is selected.
                Infor2_Bind();			
                Dl_infor2.SelectedIndex = Dl_infor2.Items.IndexOf(Dl_infor2.Items.FindByValue(myReader["infor2id"].ToString()));
                Dl_prod1.SelectedIndex = Dl_prod1.Items.IndexOf(Dl_prod1.Items.FindByValue(myReader["prod1id"].ToString()));
                Prod2_Bind();
                Dl_prod2.SelectedIndex = Dl_prod2.Items.IndexOf(Dl_prod2.Items.FindByValue(myReader["prod2id"].ToString()));			
                Dl_pic_style.SelectedIndex = Dl_pic_style.Items.IndexOf(Dl_pic_style.Items.FindByValue(myReader["show_style"].ToString()));
                Tb_width.Text=myReader["width"].ToString();
                Tb_height.Text=myReader["height"].ToString();
                Dl_pic_type.SelectedIndex = Dl_pic_type.Items.IndexOf(Dl_pic_type.Items.FindByValue(myReader["pic_type"].ToString()));
                // Same rule as Pic_Type_Change: "0" shows p2, any other value shows p1.
                if (myReader["pic_type"].ToString()=="0")
                {
                p1.Visible=false;
                p2.Visible=true;	
                }
                else
                {
                p2.Visible=false;
                p1.Visible=true;	
                }

                // Reverse of the Data_Update mapping: "2" checks Layout_3, "1" checks Layout_2,
                // and anything else, including an empty value, checks Layout_1.
                switch (myReader["layout"].ToString())
                {
                case "2":
                    Layout_3.Checked = true;
                    break;
                case "1":
                    Layout_2.Checked = true;
                    break;
                default:
                    Layout_1.Checked = true;
                    break;
                }	


                Dl_show_type.SelectedIndex = Dl_show_type.Items.IndexOf(Dl_show_type.Items.FindByValue(myReader["show_type"].ToString()));
                Pic_title_num.Text=myReader["title_num"].ToString();
                Pic_columns.Text=myReader["pic_columns"].ToString();
                Show_num.Text=myReader["show_num"].ToString();
                Template_Width.Text=myReader["template_width"].ToString();         
                }
                Myconn.Close();					
    }
    
    /// <summary>
    /// Parses every field, rebuilds the whole template row with one UPDATE, then reloads the page.
    /// </summary>
    public void Data_Update(Object src, EventArgs E)
    {        
        //检查表单
        int ID=int.Parse(Request.QueryString["id"]);
        // Each int.Parse throws on empty or non-numeric input, so the update runs only when every
        // list value and text box holds an integer.
        int Infor1id = int.Parse(Dl_infor1.SelectedItem.Value);
        int Infor2id = 0;
        // A hidden child list stands for no child category, stored as 0.
        if (Dl_infor2.Visible)
        {
            Infor2id = int.Parse(Dl_infor2.SelectedItem.Value);
        }
        int Prod1id = int.Parse(Dl_prod1.SelectedItem.Value);
        int Prod2id = 0;
        if (Dl_prod2.Visible)
        {
            Prod2id = int.Parse(Dl_prod2.SelectedItem.Value);
        } 		
        int Menuid = int.Parse(Dl_Menuid.SelectedItem.Value); 
		int	Target=int.Parse(Dl_target.SelectedItem.Value);

        int Show_Style = int.Parse(Dl_pic_style.SelectedItem.Value);
        int pic_width = int.Parse(Tb_width.Text);
        int pic_height = int.Parse(Tb_height.Text);

    
        int Pic_Type=int.Parse(Dl_pic_type.SelectedItem.Value);
        int Show_Type=int.Parse(Dl_show_type.SelectedItem.Value);

        int Pic_Title_Num=int.Parse(Pic_title_num.Text);
        int Column=int.Parse(Pic_columns.Text);
        int Show_Num=int.Parse(Show_num.Text);
      
        // Example: with Layout_1 checked and 800 in Template_Width, layout 0 and template_width
        // 100 are stored; with Layout_2 checked, layout 1 and 800.
        int Page_Width = 100;
        int Layout = 0;
        if (Layout_3.Checked)
        {
            Layout = 2;
            Page_Width = int.Parse(Template_Width.Text);
        }
        if (Layout_2.Checked)
        {
            Layout = 1;
            Page_Width = int.Parse(Template_Width.Text);
        } 

        //以下是对连接数据数据库操作
        string MyConnStr;
		// Every concatenated value is one of the integers parsed above, so the statement contains
		// only numeric literals.
		MyConnStr="update template " +  
		" set menuid="+Menuid+",target="+Target+",show_style="+Show_Style+",infor1id="+Infor1id+",infor2id="+Infor2id+
		",prod1id="+Prod1id+",prod2id="+Prod2id+
		",pic_type="+Pic_Type+
		",show_type="+Show_Type+
		",title_num="+Pic_Title_Num+",pic_columns="+Column+",show_num="+Show_Num+
		",width="+pic_width+",height="+pic_height+
        ",layout=" + Layout + ",template_width=" + Page_Width + " where id=" + ID;
        OleDbConnection Myconn = new OleDbConnection(constr); 	
        Myconn.Open();
        OleDbCommand myCommand = new OleDbCommand(MyConnStr, Myconn);
        myCommand.ExecuteNonQuery();
        Myconn.Close();        
        // Shows an alert, then reloads the same address so the page runs its first-request path
        // again and displays the saved values; Response.End stops further page processing.
        Response.Write("<script language=javascript>alert('提交成功');location.href=location.href</script>");
        Response.End();
    }
    
    //绑定文章小类别
    public void Infor2_Bind()
    {
        // Cleared first so that items from a previous category never remain when the new one has
        // no children.
        Dl_infor2.Items.Clear();
        int Infor1_Id;
        Infor1_Id= int.Parse(Dl_infor1.SelectedItem.Value);
        // 0 is the value of the prompt item, so nothing is queried until a real category is
        // chosen.
        if (Infor1_Id>0) 
        {                															
        //连接数据库，读取所有类别绑定到控件显示出来
        OleDbConnection Myconn = new OleDbConnection(constr);
        DataSet MyDataSet=new DataSet();    
        string ConnStr = "select * from infor2 where infor1id=" + Infor1_Id + " order by xuhao,id";
        OleDbDataAdapter MyCommand = new OleDbDataAdapter(ConnStr,Myconn);
        MyCommand.Fill(MyDataSet,"infor2");
        // An empty result hides the list and its label, which also makes Data_Update store 0.
        if (MyDataSet.Tables["infor2"].Rows.Count>0)
        {				 
            Dl_infor2.DataSource=MyDataSet.Tables["infor2"].DefaultView;
            Dl_infor2.DataBind();
            // The prompt is inserted at index 0 after binding, so a freshly shown list starts on
            // "0".
            Dl_infor2.Items.Insert(0,new ListItem("--请选择文章小类--","0"));  
            LbTishi1.Visible=true;					  
            Dl_infor2.Visible=true;		
        }
        else
        {
        LbTishi1.Visible=false;
        Dl_infor2.Visible=false;	
        }	
    }
    else
    {
    LbTishi1.Visible=false;
    Dl_infor2.Visible=false;	
    }
    }			
    
    //绑定产品小类别
    public void Prod2_Bind()
    {
        // Mirrors Infor2_Bind for products: clears, queries prod2 by the selected prod1 id and
        // shows the list only when rows exist.
        Dl_prod2.Items.Clear();
        int Prod1_Id;
        Prod1_Id = int.Parse(Dl_prod1.SelectedItem.Value);
        if (Prod1_Id>0)
        { 
        //连接数据库，读取所有类别绑定到控件显示出来	
        OleDbConnection Myconn = new OleDbConnection(constr);							
        DataSet MyDataSet=new DataSet();
        string ConnStr = "select * from prod2 where prod1id=" + Prod1_Id + " order by xuhao,id";
        OleDbDataAdapter MyCommand = new OleDbDataAdapter(ConnStr,Myconn);
        MyCommand.Fill(MyDataSet,"prod2");
        if (MyDataSet.Tables["prod2"].Rows.Count>0)
        {
            Dl_prod2.DataSource=MyDataSet.Tables["prod2"].DefaultView;
            Dl_prod2.DataBind();
            Dl_prod2.Items.Insert(0,new ListItem("--请选择产品小类--","0"));
            LbTishi2.Visible=true;						  
            Dl_prod2.Visible=true;
        } 
        else
        {
        LbTishi2.Visible=false;
        Dl_prod2.Visible=false;
        }	
    }
    else
    {
    LbTishi2.Visible=false;
    Dl_prod2.Visible=false;
    }
    }
    /// <summary>
    /// Change handlers for the first-level lists rebuild the matching child list from the new
    /// selection.
    /// </summary>
    public void Infor1_Change(Object Src, EventArgs E)
    {        
        Infor2_Bind();	
    }
    public void Prod1_Change(Object Src, EventArgs E)
    {        
        Prod2_Bind();	
    }
    /// <summary>
    /// Switches placeholders as soon as the picture type changes, using the same "0" rule as
    /// Data_Bind.
    /// </summary>
    public void Pic_Type_Change(Object Src, EventArgs E)
    {
        string PicType=Dl_pic_type.SelectedItem.Value; 
        if (PicType=="0")
        {
        p2.Visible=true;
        p1.Visible=false;		
        }
        else
        {
        p1.Visible=true;
        p2.Visible=false;		
        } 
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
