  /*
   * Admin page that sets the visitor value and two prompt texts of one lanmu3 column, chosen by
   * the id query value. On first load, Data_Bind lists the member_type rows in repeater P1. On the
   * same open connection, Get_Visiter then reads the column's visitor value and prompts into
   * public fields. Data_Update reads the posted Visiter_all, Visiter, Tishi_1 and Tishi_2 form
   * fields directly and saves them through a command builder.
   */
  namespace ValsaLia
  {
    using System;
    using System.Data;
    using System.Web;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using System.Data.OleDb;

    public class lanmu_3_visiter_set : System.Web.UI.Page
    {
      //*****************以下为控件声明部分*************************
      public Repeater P1;
      /// <summary>
      /// Holds the column's stored visitor value, or "0" when the row is missing; it is set only on
      /// first load.
      /// </summary>
      public String Visitor;
      public String Tishi_1;
      public String Tishi_2;
      /// <summary>
      /// Data_Bind and Get_Visiter share this connection, and Get_Visiter reads on it while it is
      /// still open; Data_Update replaces it.
      /// </summary>
      private OleDbConnection conn;
      //************以上为控件声明部分*************************

      //**************以下初始加载内容部分********************
      public void Page_Load(Object src, EventArgs e)
      {
        // The access check runs on every request; the connection string is loaded on the server
        // wherever a connection is opened.
        Valicate valicate = new Valicate();
        valicate.Master_Check();
        if (!IsPostBack)
        {
          Data_Bind();
        }
      }
      //***************以上初始加载内容部分*****************
      //************************数据绑定函数***********************
      public void Data_Bind()
      {
        String queryString = "select  * from member_type order by xuhao,id";
        conn = new OleDbConnection(new Conn().Constr());
        conn.Open();
        DataSet myDataSet = new DataSet();
        OleDbDataAdapter myCommand = new OleDbDataAdapter(queryString, conn);
        myCommand.Fill(myDataSet, "table1");
        P1.DataSource = myDataSet.Tables["table1"].DefaultView;
        P1.DataBind();
        // This must run before Close, since Get_Visiter executes its reader on this connection.
        Visitor = Get_Visiter(conn);
        conn.Close();
      }
      public String Get_Visiter(OleDbConnection conn)
      {
        String v_str;
        int id=0;
        // IsNum guards this parse; a missing or non-digit id ends the response with a message
        // instead of throwing.
        if (IsNum(Request.QueryString["id"]))
        {
          id = int.Parse(Request.QueryString["id"]);
        }
        else 
        {
          Response.Write("ID值无效");
          Response.End();
        }
        String queryString = "select  * from lanmu3 where id=" + id;
        OleDbCommand myCommand = new OleDbCommand(queryString, conn);
        OleDbDataReader myReader = myCommand.ExecuteReader();
        if (myReader.Read())
        {
          v_str = myReader["visitor"].ToString();
          Tishi_1 = myReader["tishi_1"].ToString();
          Tishi_2 = myReader["tishi_2"].ToString();
        }
        else
        {
          // With no matching row, visitor becomes "0" and the two prompt fields stay null.
          v_str = "0";
        }
        return v_str;
      }
      //***********************修改函数**************************//
      public void Data_Update(Object src, EventArgs e)
      {
        string visitor;
        // A posted Visiter_all field overrides any single choice and stores "0"; a form with
        // neither field also stores "0".
        if (Request.Form["Visiter_all"] != null)
        {
          visitor = "0";
        }
        else
        {
          if (Request.Form["Visiter"] != null)
          {
            // When several inputs share the name Visiter, Request.Form joins their values with
            // commas, so the stored text can be a list such as "2,5".
            visitor = Request.Form["Visiter"];
          }
          else
          {
            visitor = "0";
          }
        }
        string tishi_1 = Request.Form["Tishi_1"];
        string tishi_2 = Request.Form["Tishi_2"];

        int id = int.Parse(Request.QueryString["id"]);
        String selectCommand = "select top 1 * from  lanmu3 where id=" + id;
        conn = new OleDbConnection(new Conn().Constr());
        conn.Open();
        DataSet myDataSet = new DataSet();
        OleDbDataAdapter myCommand = new OleDbDataAdapter(selectCommand, conn);
        // The builder creates the UPDATE that Update uses below from this select, which must
        // include the table's key.
        OleDbCommandBuilder myCommandBuilder = new OleDbCommandBuilder(myCommand);
        myCommand.Fill(myDataSet, "table1");
        DataRow myRow = myDataSet.Tables["table1"].Rows[0];
        myRow["visitor"] = visitor;
        myRow["tishi_1"] = tishi_1;
        myRow["tishi_2"] = tishi_2;
        myCommand.Update(myDataSet, "table1");
        conn.Close();
        Response.Write("<script>alert('提交成功');location.href=location.href</script>");
        Response.End();
      }
      //*************************以下为常用函数********************/
      //判断字符串是否为数字型
      public bool IsNum(string str)
      {
        // Returns true only for non-empty ASCII digit strings; Get_Visiter uses it to check the id
        // before parsing.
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
