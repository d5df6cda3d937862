/*
 * Admin page for the product settings of one lanmu3 column, chosen by the id query value; saving
 * also needs lanmu1id. Page_Load sets P_Language from the Language cookie or "cn" and runs the
 * access check. On first load it binds the product categories before Data_Bind, which selects
 * saved values among those items and calls Prod2_Bind for the subcategories. Prod2_Bind runs again
 * on each category change, and the visibility it gives Dl_Prod2 decides whether Data_Update stores
 * a subcategory. Data_Update writes lanmu3 and then copies column, style and order values onto the
 * matching product rows.
 */
namespace ValsaLia
{
  using System;
  using System.Data;
  using System.Web;
  using System.Web.UI;
  using System.Web.UI.WebControls;
  using System.Web.UI.HtmlControls;
  using System.Data.OleDb;
  public class lanmu_3_product : System.Web.UI.Page
  {
    //*****************以下为控件声明部分*************************
    public DropDownList Dl_Prod1, Dl_Prod2, Dl_show_style, Dl_list_order,Product_info_style, Dl_order, Dl_target;
    public Label LbTishi1;
    public TextBox Tb_width, Tb_height, Tb_name_num, Tb_show_num, Tb_columns;
    /// <summary>
    /// Language code from the cookie, or "cn"; it limits which prod1 categories are listed.
    /// </summary>
    private String P_Language;
    public CompareValidator cv1;
    //**********************下拉列表**************************
    public void Page_Load(Object src, EventArgs e)
    {
      if (System.Web.HttpContext.Current.Request.Cookies["Language"] != null)
      {
        P_Language = System.Web.HttpContext.Current.Request.Cookies["Language"].Value;
      }
      else
      {
        P_Language = "cn";
      }
      Valicate valicate = new Valicate();
      valicate.Master_Check();
      if (!IsPostBack)
      {
        // This must come before Data_Bind, which picks the saved category from these items.
        Prod1_Bind();//下拉列表绑定

        Data_Bind();
        cv1.Operator = ValidationCompareOperator.GreaterThan;
      }
    }
    //********************下拉列表绑定************************
    public void Prod1_Bind()
    {
      String queryString = "select * from prod1  where planguage=? order by xuhao";
      OleDbConnection myConnection = new OleDbConnection(new Conn().Constr());
      OleDbDataAdapter myCommand = new OleDbDataAdapter(queryString, myConnection);
      // OleDb binds by position, so the one "?" in the query takes this value.
      myCommand.SelectCommand.Parameters.AddWithValue("?", P_Language ?? "");
      DataSet myDataSet = new DataSet();
      // Fill opens and closes the connection by itself.
      myCommand.Fill(myDataSet, "prod1");
      Dl_Prod1.DataSource = myDataSet.Tables["prod1"].DefaultView;
      Dl_Prod1.DataBind();
      // The placeholder value "0" means no category; Prod2_Bind hides the subcategory list for it.
      ListItem myItem = new ListItem("----请选择产品类别----", "0");
      Dl_Prod1.Items.Insert(0, myItem);
    }
    //********************数值绑定函数************************
    public void Data_Bind()
    {
      int id = int.Parse(Request.QueryString["id"]);
      String queryString = "select * from lanmu3 where id=" + id;
      OleDbConnection myConnection = new OleDbConnection(new Conn().Constr());
      myConnection.Open();
      OleDbCommand myCommand = new OleDbCommand(queryString, myConnection);
      OleDbDataReader myReader = myCommand.ExecuteReader();
      if (myReader.Read())
      {
        // A saved id missing from the list gives null from FindByValue and -1 from IndexOf,
        // leaving nothing selected; each list below works the same way.
        Dl_Prod1.SelectedIndex = Dl_Prod1.Items.IndexOf(Dl_Prod1.Items.FindByValue(myReader["prod1id"].ToString()));
        // This needs the category selected on the line above, and the subcategory can be selected
        // only after this refill.
        Prod2_Bind();
        Dl_Prod2.SelectedIndex = Dl_Prod2.Items.IndexOf(Dl_Prod2.Items.FindByValue(myReader["prod2id"].ToString()));
        Dl_target.SelectedIndex = Dl_target.Items.IndexOf(Dl_target.Items.FindByValue(myReader["target"].ToString()));
        Dl_show_style.SelectedIndex = Dl_show_style.Items.IndexOf(Dl_show_style.Items.FindByValue(myReader["prod_show_style"].ToString()));
        Dl_list_order.SelectedIndex = Dl_list_order.Items.IndexOf(Dl_list_order.Items.FindByValue(myReader["list_order"].ToString()));
        Tb_width.Text = myReader["width"].ToString();
        Tb_height.Text = myReader["height"].ToString();
        Tb_name_num.Text = myReader["prod_name_num"].ToString();
        Tb_show_num.Text = myReader["prod_show_num"].ToString();
        Tb_show_num.Text = myReader["prod_show_num"].ToString();
        Tb_columns.Text = myReader["prod_columns"].ToString();
        Dl_order.SelectedIndex = Dl_order.Items.IndexOf(Dl_order.Items.FindByValue(myReader["prod_order"].ToString()));
        Product_info_style.SelectedIndex = Product_info_style.Items.IndexOf(Product_info_style.Items.FindByValue(myReader["product_info_style"].ToString()));
      }
      myConnection.Close();
    }
    //*******************修改****************************
    public void Data_Update(Object src, EventArgs e)
    {
      int lanmu1id = int.Parse(Request.QueryString["lanmu1id"]);
      int prod1id = int.Parse(Dl_Prod1.SelectedItem.Value);
      int prod2id = 0;
      // Hidden means the category has no subcategories or none was chosen, so prod2id stays 0.
      if (Dl_Prod2.Visible == true)
      {
        prod2id = int.Parse(Dl_Prod2.SelectedItem.Value);
      }
      int target = int.Parse(Dl_target.SelectedItem.Value);
      // Each int.Parse throws on empty or non-numeric input, which stops the save before any
      // database write.
      int prod_show_num = int.Parse(Tb_show_num.Text);
      int prod_show_style = int.Parse(Dl_show_style.SelectedItem.Value);
      int list_order = int.Parse(Dl_list_order.SelectedItem.Value);
      int prod_name_num = int.Parse(Tb_name_num.Text);
      int prod_columns = int.Parse(Tb_columns.Text);
      int width = int.Parse(Tb_width.Text);
      int height = int.Parse(Tb_height.Text);
      int prod_order = int.Parse(Dl_order.SelectedItem.Value);
      int product_info_style = int.Parse(Product_info_style.SelectedItem.Value);//信息展示
      
      int id = int.Parse(Request.QueryString["id"]);

      String updateCmd = "update lanmu3 set prod1id=" + prod1id + ",prod2id=" + prod2id + ",target=" + target + ",prod_show_style=" + prod_show_style + ",product_info_style=" + product_info_style + ",prod_name_num=" + prod_name_num + ",prod_show_num=" + prod_show_num + ",prod_columns=" + prod_columns + ",prod_order="+prod_order+",width=" + width + ",height=" + height +",list_order="+list_order+ " where id=" + id;
      OleDbConnection myConnection = new OleDbConnection(new Conn().Constr());
      myConnection.Open();
      OleDbCommand myCommand = new OleDbCommand(updateCmd, myConnection);
      myCommand.ExecuteNonQuery();
      //同时修改product表里面此类产品的显示样式
      if (prod2id != 0)
      {
        // With a subcategory chosen, only its products are updated; for example, prod2id 7 touches
        // only rows whose prod2id is 7.
        updateCmd = "update product set lanmu1id=" + lanmu1id + ",lanmu3id=" + id + ",show_style=" + product_info_style + ",prod_order=" + prod_order + " where prod2id=" + prod2id;
      }
      else
      {
        // With no subcategory, every product whose prod1id matches is updated, across all its
        // subcategories.
        updateCmd = "update  product set lanmu1id=" + lanmu1id + ",lanmu3id=" + id + ",show_style=" + product_info_style + ",prod_order=" + prod_order + " where prod1id=" + prod1id + "";
      }
      // This reuses the open connection; the two updates are not wrapped in a transaction.
      myCommand = new OleDbCommand(updateCmd, myConnection);
      myCommand.ExecuteNonQuery();

      myConnection.Close();
      Response.Write("<script language=javascript>alert('提交成功');location.href=location.href</script>");
      Response.End();
    }
    //********************子类一********************************
    public void Prod2_Bind()
    {
      // Cleared first so that a category without subcategories leaves no stale items.
      Dl_Prod2.Items.Clear();
      int prod1id = int.Parse(Dl_Prod1.SelectedItem.Value);
      if (prod1id > 0)
      {
        OleDbConnection myConnection = new OleDbConnection(new Conn().Constr());
        DataSet myDataSet = new DataSet();
        String queryString = "select * from prod2 where prod1id=" + prod1id+ " order by xuhao,id";
        
        OleDbDataAdapter myCommand = new OleDbDataAdapter(queryString, myConnection);
        myCommand.Fill(myDataSet, "prod2");//绑定小类
        // The hint and the list are shown only when rows exist; Data_Update reads Dl_Prod2.Visible
        // to decide.
        if (myDataSet.Tables["prod2"].Rows.Count > 0)
        {
          Dl_Prod2.DataSource = myDataSet.Tables["prod2"].DefaultView;
          Dl_Prod2.DataBind();
          Dl_Prod2.Items.Insert(0, new ListItem("--请选择产品小类--", "0"));
          LbTishi1.Visible = true;
          Dl_Prod2.Visible = true;
        }
        else
        {
          LbTishi1.Visible = false;
          Dl_Prod2.Visible = false;
        }
      }
      else
      {
        LbTishi1.Visible = false;
        Dl_Prod2.Visible = false;
      }
    }
    //***********************修改下拉框**********************
    public void Prod1_Change(Object Src, EventArgs e)
    {
      // Category change postback: rebuilds the subcategory list for the new selection.
      Prod2_Bind();
    }
    //*************************以下为常用函数********************/
    //判断字符串是否为数字型
    public bool IsNum(string str)
    {
      // Accepts only non-empty ASCII digit strings; for example, "10" gives true and "1 0" gives
      // false.
      if (str == "" || str == null) return false;
      else
      {
        string digit = "0123456789";
        string lower = str.ToLower();
        for (int i = 0; i < lower.Length; i++)
        {
          if (digit.IndexOf(lower[i]) == -1) return false;
        }
      }
      return true;
    }
    //******************以上为常用函数*******************************
  }
}
