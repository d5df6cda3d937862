/*
 * Admin page for the article settings of one lanmu3 column, chosen by the id query value; saving
 * also needs lanmu1id. Page_Load sets P_Language from the Language cookie or "cn" and runs the
 * access check. On first load it fills the category list Dl_infor1 before Data_Bind, because
 * Data_Bind picks saved values from items that are already bound. Infor2_Bind refills the
 * subcategories whenever the category changes, and the Visible flag it sets tells Data_Update
 * whether a subcategory was offered. Data_Update writes lanmu3 and then copies column, style and
 * order values onto the matching information rows.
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
  public class lanmu_3_article : System.Web.UI.Page
  {
    //*****************以下为控件声明部分*************************
    public DropDownList Dl_infor1,Dl_infor2,Article_show_style,Article_list_order,Article_info_style,Article_date_show,Dl_target;
    public Label LbTishi1;
    public TextBox Tb_width,Tb_height,Article_title_num,Article_show_num,Article_columns;
    /// <summary>
    /// Language code from the Language cookie, or "cn"; it filters which infor1 categories are
    /// listed.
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
        // This must come before Data_Bind, which selects the saved category among these items.
        Article_Type_Bind();//下拉列表绑定

        Data_Bind();//绑定新闻信息值

        // Set only on first load, so cv1 compares with GreaterThan.
        cv1.Operator = ValidationCompareOperator.GreaterThan;
      }
    }
	
    //********************下拉列表绑定************************
    public void Article_Type_Bind()
    {
      String queryString = "select * from infor1 where planguage=? order by xuhao";
      OleDbConnection myConnection = new OleDbConnection(new Conn().Constr());
      OleDbDataAdapter myCommand = new OleDbDataAdapter(queryString, myConnection);
      // OleDb binds parameters by position, so the single "?" in the query receives this value.
      myCommand.SelectCommand.Parameters.AddWithValue("?", P_Language ?? "");
      DataSet myDataSet = new DataSet();
      // Fill opens and closes the unopened connection by itself.
      myCommand.Fill(myDataSet, "infor1");
      Dl_infor1.DataSource = myDataSet.Tables["infor1"].DefaultView;
      Dl_infor1.DataBind();
      // The placeholder value "0" means no category; Infor2_Bind treats any value not above zero
      // as no selection.
      ListItem myItem = new ListItem("----请选择文章类别----", "0");
      Dl_infor1.Items.Insert(0, myItem);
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
        // If the saved id is not in the list, FindByValue returns null and IndexOf gives -1, which
        // clears the selection; every list below follows this pattern.
        Dl_infor1.SelectedIndex = Dl_infor1.Items.IndexOf(Dl_infor1.Items.FindByValue(myReader["infor1id"].ToString()));
        // Infor2_Bind reads the category chosen on the line above, and the subcategory can only be
        // selected after this refill.
        Infor2_Bind();
        Dl_infor2.SelectedIndex = Dl_infor2.Items.IndexOf(Dl_infor2.Items.FindByValue(myReader["infor2id"].ToString()));
        Dl_target.SelectedIndex = Dl_target.Items.IndexOf(Dl_target.Items.FindByValue(myReader["target"].ToString()));
        Article_show_style.SelectedIndex = Article_show_style.Items.IndexOf(Article_show_style.Items.FindByValue(myReader["article_show_style"].ToString()));
        Article_list_order.SelectedIndex = Article_list_order.Items.IndexOf(Article_list_order.Items.FindByValue(myReader["list_order"].ToString()));
        Article_info_style.SelectedIndex = Article_info_style.Items.IndexOf(Article_info_style.Items.FindByValue(myReader["article_info_style"].ToString()));
        Tb_width.Text = myReader["width"].ToString();
        Tb_height.Text = myReader["height"].ToString();
        Article_title_num.Text = myReader["article_title_num"].ToString();
        Article_show_num.Text = myReader["article_show_num"].ToString();
        Article_columns.Text = myReader["article_columns"].ToString();
        Article_date_show.SelectedIndex = Article_date_show.Items.IndexOf(Article_date_show.Items.FindByValue(myReader["article_date_show"].ToString()));
      }
      myConnection.Close();
    }
    //*******************修改****************************
    public void Data_Update(Object src, EventArgs e)
    {
      int lanmu1id=int.Parse(Request.QueryString["lanmu1id"]);
      int infor1id = int.Parse(Dl_infor1.SelectedItem.Value);
      int infor2id=0;
      // A hidden subcategory list means the category has no subcategories or none was chosen, so
      // infor2id stays 0.
      if (Dl_infor2.Visible == true)
      {
        infor2id = int.Parse(Dl_infor2.SelectedItem.Value);
      }
      
      int target=int.Parse(Dl_target.SelectedItem.Value);
      // Each int.Parse throws on an empty or non-numeric box, which stops the save before any
      // database write.
      int article_title_num=int.Parse(Article_title_num.Text);
      int article_show_num=int.Parse(Article_show_num.Text);
      int article_columns = int.Parse(Article_columns.Text);
      int width=int.Parse(Tb_width.Text);
      int height=int.Parse(Tb_height.Text);
      int article_date_show = int.Parse(Article_date_show.SelectedItem.Value);
      int article_show_style=int.Parse(Article_show_style.SelectedItem.Value);
      int list_order = int.Parse(Article_list_order.SelectedItem.Value);
      int article_info_style = int.Parse(Article_info_style.SelectedItem.Value);
      

      int id=int.Parse(Request.QueryString["id"]);

      String updateCmd = "update lanmu3 set infor1id=" + infor1id + ",infor2id=" + infor2id + ",target="+target+",article_show_style="+article_show_style+",article_info_style="+article_info_style+",article_title_num="+article_title_num+",article_show_num="+article_show_num+",article_columns="+article_columns+",article_date_show="+article_date_show+",width=" + width + ",height=" + height+",list_order="+list_order+" where id=" + id;
      OleDbConnection myConnection = new OleDbConnection(new Conn().Constr());
      myConnection.Open();
      OleDbCommand myCommand = new OleDbCommand(updateCmd, myConnection);
      myCommand.ExecuteNonQuery();

      // With a subcategory, information rows are matched by infor2id; otherwise they are matched
      // by infor1id. For example, category 5 with subcategory 12 updates only rows whose infor2id
      // is 12, while category 5 alone updates every row whose infor1id is 5.
      if (infor2id != 0)
      {
        updateCmd = "update information set lanmu1id=" + lanmu1id + ",lanmu3id="+id+",show_style=" + article_info_style + ",list_order=" + list_order + " where infor2id=" + infor2id + "";
      }
      else
      {
        updateCmd = "update information set lanmu1id=" + lanmu1id + ",lanmu3id=" + id + ",show_style=" + article_info_style + ",list_order=" + list_order +" where infor1id=" + infor1id + "";
      }
      // The second command runs on the same open connection; the two updates are not in one
      // transaction.
      myCommand = new OleDbCommand(updateCmd, myConnection);
      myCommand.ExecuteNonQuery();

      myConnection.Close();
      Response.Write("<script language=javascript>alert('提交成功');location.href=location.href</script>");
      Response.End();
    }
    //********************子类一********************************
    public void Infor2_Bind()
    {
      // Clearing first stops old subcategories from staying when the new category has none.
      Dl_infor2.Items.Clear();
      int infor1id = int.Parse(Dl_infor1.SelectedItem.Value);
      if (infor1id > 0)
      {
        OleDbConnection myConnection = new OleDbConnection(new Conn().Constr());//文章大类表
        DataSet myDataSet = new DataSet();
        String queryString = "select * from infor2 where infor1id=" + infor1id + " order by xuhao,id";//文章大类表
       
        OleDbDataAdapter myCommand = new OleDbDataAdapter(queryString, myConnection);
        myCommand.Fill(myDataSet, "infor2");//绑定小类
        // The hint label and the list are shown only when subcategories exist; Data_Update relies
        // on Dl_infor2.Visible.
        if (myDataSet.Tables["infor2"].Rows.Count > 0)
        {
          Dl_infor2.DataSource = myDataSet.Tables["infor2"].DefaultView;
          Dl_infor2.DataBind();
          Dl_infor2.Items.Insert(0, new ListItem("--请选择文章小类--", "0"));
          LbTishi1.Visible = true;
          Dl_infor2.Visible = true;
        }
        else
        {
          LbTishi1.Visible = false;
          Dl_infor2.Visible = false;
        }
      }
      else
      {
        LbTishi1.Visible = false;
        Dl_infor2.Visible = false;
      }
    }
    //***********************修改下拉框**********************
    public void Infor1_Change(Object Src, EventArgs e)
    {
      // Postback handler for the category list: it rebuilds the subcategories for the new choice.
      Infor2_Bind();
    }
    //*************************以下为常用函数********************/
    //判断字符串是否为数字型
    public bool IsNum(string str)
    {
      // Returns true only for a non-empty string of ASCII digits, such as "30".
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
