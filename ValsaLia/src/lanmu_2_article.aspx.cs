/*
 * Edits the article display settings stored in one lanmu2 row, chosen by the lanmu2id query
 * parameter. On the first request Page_Load fills the category list and the section list from
 * infor1 and lanmu1, filtered by the Language cookie. Data_Bind then selects the row's saved
 * values and loads the subcategory list for the saved category. Data_Update parses every control
 * into an integer, writes them all back in one UPDATE, and reloads the page. Infor2_Bind is shared
 * by the initial load and the category change handler, and decides whether the subcategory list is
 * shown.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Data.OleDb;
using ValsaLia;

namespace ValsaLia
{
	public class lanmu_2_article : System.Web.UI.Page
	{
		public DropDownList Dl_infor1;
		public DropDownList Dl_infor2;
		public DropDownList Article_show_style;
		public DropDownList Article_show_type;
		public DropDownList Article_date_show;
        public DropDownList Dl_Menuid;
        public DropDownList DL_target;
        public DropDownList Dl_Marquee;

		public Label LbTishi1;

		public TextBox  Article_title_num;
		public TextBox  Article_show_num;

        public TextBox Box_height;
        public TextBox Tb_width;
        public TextBox Tb_height;

        string P_Language;
		string constr;
        public CompareValidator cv1;
        public CompareValidator cv2;
        public CompareValidator cv3;
		public void Page_Load(Object src,EventArgs e)
		{
            if (System.Web.HttpContext.Current.Request.Cookies["Language"] != null)
            {
                P_Language = System.Web.HttpContext.Current.Request.Cookies["Language"].Value;
            }
            else
            {
                P_Language = "cn";
            }
			//验证权限
			Valicate v1=new Valicate();
			v1.Master_Check();

			Conn c=new Conn();
			constr=c.Constr();
            // The lists must be filled before Data_Bind, since it can only select values that
            // already exist as items. cv1 and cv2 are switched to GreaterThan here, and cv3 is
            // left unchanged.
            if (!Page.IsPostBack)
			{
				Article_Type_Bind();
				Article_Menuid_Bind();
				
				Data_Bind();
                cv1.Operator = ValidationCompareOperator.GreaterThan;
                cv2.Operator = ValidationCompareOperator.GreaterThan;
			}
		}

		public void Article_Type_Bind()
		{
            // OleDb binds ? placeholders by position, so the parameter name is not matched against
            // the query.
            string strSelect = "select * from infor1 where planguage=? order by xuhao";
			OleDbConnection conn=new OleDbConnection(constr);
			OleDbDataAdapter da=new OleDbDataAdapter(strSelect,conn);
            da.SelectCommand.Parameters.AddWithValue("@planguage", P_Language);
			
			DataSet ds=new DataSet();
			da.Fill(ds,"infor1");
			
			Dl_infor1.DataSource=ds.Tables["infor1"].DefaultView;
			Dl_infor1.DataBind();
			// The placeholder with value 0 is inserted after DataBind so that binding does not
			// remove it, which keeps it first.
			ListItem item0 = new ListItem("----请选择文章类别----","0");
			Dl_infor1.Items.Insert(0,item0);
		}

		public void Article_Menuid_Bind()
		{
            // Only sections of type normal in the current language are offered.
            string strSelect = "select * from lanmu1  where planguage=? and thetype='normal' order by xuhao";
			OleDbConnection conn=new OleDbConnection(constr);
			OleDbDataAdapter da=new OleDbDataAdapter(strSelect,conn);
            da.SelectCommand.Parameters.AddWithValue("@planguage", P_Language);
			
			DataSet ds=new DataSet();
			da.Fill(ds,"lanmu1");
			Dl_Menuid.DataSource=ds.Tables["lanmu1"].DefaultView;
			Dl_Menuid.DataBind();
			ListItem item0 = new ListItem("----请选择对应的栏目----","0");
			Dl_Menuid.Items.Insert(0,item0);
		}

		public void Data_Bind()
		{
            int id = int.Parse(Request.QueryString["lanmu2id"]);
			string strSelect="select * from lanmu2 where id="+id;
			OleDbConnection conn=new OleDbConnection(constr);
			conn.Open();
			
			OleDbCommand cmd=new OleDbCommand(strSelect,conn);
			OleDbDataReader dr=cmd.ExecuteReader();
			
			if (dr.Read())
			{		Dl_Menuid.SelectedIndex=Dl_Menuid.Items.IndexOf(Dl_Menuid.Items.FindByValue(dr["article_menuid"].ToString()));	
					Dl_infor1.SelectedIndex=Dl_infor1.Items.IndexOf(Dl_infor1.Items.FindByValue(dr["infor1id"].ToString()));	
					Infor2_Bind();
					Dl_infor2.SelectedIndex=Dl_infor2.Items.IndexOf(Dl_infor2.Items.FindByValue(dr["infor2id"].ToString()));

					Article_show_style.SelectedIndex=Article_show_style.Items.IndexOf(Article_show_style.Items.FindByValue(dr["article_show_style"].ToString()));
                    Tb_width.Text = dr["width"].ToString();
                    Tb_height.Text = dr["height"].ToString();
                    Box_height.Text = dr["nav_height"].ToString();

					Article_show_type.SelectedIndex=Article_show_type.Items.IndexOf(Article_show_type.Items.FindByValue(dr["article_show_type"].ToString()));

					Article_title_num.Text = dr["article_title_num"].ToString();
					Article_show_num.Text=dr["article_show_num"].ToString();
                                       
					DL_target.SelectedIndex=DL_target.Items.IndexOf(DL_target.Items.FindByValue(dr["target"].ToString()));
                    Dl_Marquee.SelectedIndex = Dl_Marquee.Items.IndexOf(Dl_Marquee.Items.FindByValue(dr["ismarquee"].ToString()));
			}
			conn.Close();
		}
		public void Data_Update(Object src,EventArgs e)
		{
			int infor1id=int.Parse(Dl_infor1.SelectedItem.Value);
            int infor2id = 0;
            // A hidden subcategory list means no category is chosen or it has no subcategories, so
            // 0 is stored. Visible survives postbacks in view state, so this reflects the last
            // Infor2_Bind.
            if (Dl_infor2.Visible)
            {
                infor2id = int.Parse(Dl_infor2.SelectedItem.Value);
            }

			int article_menuid=int.Parse(Dl_Menuid.SelectedItem.Value);
			int article_show_style=int.Parse(Article_show_style.SelectedItem.Value);
            int article_show_type = int.Parse(Article_show_type.SelectedItem.Value);
			// These boxes are parsed directly, so each must hold an integer for the update to run.
			int article_title_num=int.Parse(Article_title_num.Text);
			int article_show_num=int.Parse(Article_show_num.Text);

			int id=int.Parse(Request.QueryString["lanmu2id"]);
			int target=int.Parse(DL_target.SelectedItem.Value);
            int ismarquee = int.Parse(Dl_Marquee.SelectedItem.Value);
            int nav_height = int.Parse(Box_height.Text);
            int width = int.Parse(Tb_width.Text);
            int height = int.Parse(Tb_height.Text);
			// Writes all twelve settings in one statement, keyed by the same lanmu2id that
			// Data_Bind read.
			string strupdate="update lanmu2 set article_menuid="+article_menuid+",infor1id="+infor1id+",infor2id="+infor2id+",article_show_style="+article_show_style+",article_show_type="+article_show_type+",article_title_num="+article_title_num+",article_show_num="+article_show_num+",ismarquee="+ismarquee+",nav_height="+nav_height +",width=" + width + ",height=" + height + ",target=" + target + " where id=" + id;
			OleDbConnection conn=new OleDbConnection(constr);
			conn.Open();
			OleDbCommand cmd=new OleDbCommand(strupdate,conn);
			cmd.ExecuteNonQuery();
			conn.Close();
			
			// Reloading through location.href issues a GET, so Page_Load rebinds the lists and
			// shows the saved values.
			Response.Write("<script language=javascript>alert('提交成功');location.href=location.href</script>");
			Response.End();
		}

		public void Infor2_Bind()
		{
			// Clearing first means a category change never leaves the previous category's
			// subcategories in the list.
			Dl_infor2.Items.Clear();
			int id1=int.Parse(Dl_infor1.SelectedItem.Value);
			// A category value of 0 is the placeholder, so no subcategories are queried and the
			// list is hidden.
			if (id1>0)
			{
				OleDbConnection conn=new OleDbConnection(constr);
				DataSet ds=new DataSet();
                string strSelect = "select * from infor2 where infor1id=" + id1 + " order by xuhao,id";
                OleDbDataAdapter da = new OleDbDataAdapter(strSelect, conn);
				da.Fill(ds,"infor2");
				// Example: a category with three infor2 rows shows four items, the placeholder 0
				// followed by the three rows ordered by xuhao then id. A category with no rows
				// hides both the label and the list.
				if (ds.Tables["infor2"].Rows.Count>0)
				{
					Dl_infor2.DataSource=ds.Tables["infor2"].DefaultView;
					Dl_infor2.DataBind();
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

		public void Infor1_Change(Object Src,EventArgs e)
		{
			// Rebinding resets the subcategory choice to the placeholder whenever the category
			// changes.
			Infor2_Bind();
		}

        //数字判断函数
        public bool IsNum(string str)
        {
            // True only for non-empty strings of the digits 0-9; null and empty both return false
            // before the loop.
            if (str == "" || str == null)
            {
                return false;
            }
            else
            {
                string s = "0123456789";
                string str1 = str.ToLower();
                for (int i = 0; i < str1.Length; i++)
                {
                    if (s.IndexOf(str1[i]) == -1)
                    {
                        return false;
                    }
                }
                return true;
            }
        }
	}
}
