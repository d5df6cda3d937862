/*
 * Loads one job row, chosen by the numeric id in the query string, into the edit form on the first
 * request. When Data_Update handles the postback, it writes the edited form back to that row.
 * Page_Load reads the Language cookie into P_Language and sets constr before either path runs, so
 * both methods depend on it. When P_Language is "en", the xingzhi and xingbie columns hold English
 * values; these are mapped to the Chinese item values of the two drop-down lists on load and
 * mapped back on save. For any other language the values pass through unchanged.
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
	public class hr_2_1 : System.Web.UI.Page
	{
		public TextBox TBzhiwei;
		public TextBox TBbumen;
		public TextBox TBqita;
		public TextBox TBdidian;
		public TextBox TBnum;
		public TextBox TByaoqiu;
		public TextBox TBstart;
        public TextBox TBover;
		public TextBox TBxuhao;
		public DropDownList DLxingzhi;
		public DropDownList DLxingbie;
		public Label lbl;
        string P_Language;
		string constr;
		
		OleDbConnection conn;
		public void Page_Load(Object src,EventArgs e)
		{
            // A missing Language cookie is treated as "cn", which skips both translation blocks.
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
			// Binding only on the first request keeps the user's edits; rebinding on the postback
			// would overwrite the boxes before Data_Update reads them.
			if (! Page.IsPostBack)
			{
				Data_Bind();
			}
		}
		public void Data_Bind()
		{
			//取得供修改用的数据
			int id;
			// Anything other than a non-empty string of ASCII digits, including a missing id,
			// sends the browser back and ends the response before any query runs.
			if (IsNum(Request.QueryString["id"]))
			{
				id=int.Parse(Request.QueryString["id"]);
			}
			else
			{
				Response.Write("<script>history.back()</script>");
				Response.End();
				return;
			}
			
			string strSelect="select * from job where id="+id;
			conn=new OleDbConnection(constr);
			conn.Open();

			OleDbCommand cmd=new OleDbCommand(strSelect,conn);
			OleDbDataReader dr=cmd.ExecuteReader();
			if (dr.Read())
			{
                string xingzhi = dr["xingzhi"].ToString();
                string xingbie = dr["xingbie"].ToString();
                // Example: a stored xingbie of "Male" becomes "男性" so it matches a list value. Any
                // other xingbie falls to "不限", while an unmatched xingzhi is kept as stored.
                if (P_Language == "en")
                {
                    switch (xingzhi)
                    {
                        case "Full-time": xingzhi = "全职"; break;
                        case "Part-time": xingzhi = "兼职"; break;
                    }
                    switch (xingbie)
                    {
                        case "Male": xingbie = "男性"; break;
                        case "femal": xingbie = "女性"; break;
                        default: xingbie = "不限"; break;

                    }
                }
				TBzhiwei.Text=dr["zhiwei"].ToString();
				TBbumen.Text=dr["bumen"].ToString();
				// FindByValue returns null when no item has that value, IndexOf then yields -1,
				// and the list's selection is cleared.
				DLxingzhi.SelectedIndex=DLxingzhi.Items.IndexOf(DLxingzhi.Items.FindByValue(xingzhi));
				DLxingbie.SelectedIndex=DLxingbie.Items.IndexOf(DLxingbie.Items.FindByValue(xingbie));
				TBqita.Text=dr["beizhu"].ToString();
				TBdidian.Text=dr["address"].ToString();
				TBnum.Text=dr["renshu"].ToString();
				TByaoqiu.Text=dr["yaoqiu"].ToString();
				// The date is round-tripped through a string and reformatted to yyyy-MM-dd, which
				// drops any time part so Data_Update can parse the box back into a date.
				TBstart.Text=Convert.ToDateTime(dr["startdate"].ToString()).ToString("yyyy-MM-dd");
                TBover.Text = Convert.ToDateTime(dr["overdate"].ToString()).ToString("yyyy-MM-dd");
				TBxuhao.Text=dr["xuhao"].ToString();
			}
			conn.Close();
		}

		public void Data_Update(Object sender,EventArgs e)
		{
			//根据参数id,修改招聘信息
			int id=int.Parse(Request.QueryString["id"]);

			string zhiwei=TBzhiwei.Text.Trim();
			string bumen=TBbumen.Text.Trim();
			string xingzhi=DLxingzhi.SelectedItem.Value;
            string xingbie = DLxingbie.SelectedItem.Value;
			string beizhu=TBqita.Text;
			string didian=TBdidian.Text.Trim();
			string renshu=TBnum.Text.Trim();
			// A count that is not all digits, such as an empty box, is saved as 1; likewise xuhao
			// below falls back to 0.
			if(!IsNum(renshu))
			{
                renshu = "1";
			}
			string yaoqiu=TByaoqiu.Text;
			DateTime startdate=Convert.ToDateTime(TBstart.Text.Trim());
            DateTime overdate = Convert.ToDateTime(TBover.Text.Trim());
			int xuhao;
			if(! IsNum(TBxuhao.Text))
			{
				xuhao=0;
			}
			else
			{
				xuhao=int.Parse(TBxuhao.Text.Trim());
			}

			DataSet ds=new DataSet();
			string strSelect="select * from job where id="+id;
			
			conn=new OleDbConnection(constr);
			conn.Open();

			// The command builder derives the UPDATE statement from this single-table SELECT, and
			// da.Update runs it for the modified row. The id must match a row, because Rows[0] is
			// read directly.
			OleDbDataAdapter da=new OleDbDataAdapter(strSelect,conn);
			OleDbCommandBuilder builder=new OleDbCommandBuilder(da);

			da.Fill(ds,"job");

			DataRow row;
			row=ds.Tables["job"].Rows[0];

            // This reverses the mapping in Data_Bind, except that an unmatched xingbie is saved as
            // "All" here rather than as "不限".
            if (P_Language=="en")
            {
                switch (xingzhi)
                {
                    case "全职": xingzhi = "Full-time"; break;
                    case "兼职": xingzhi = "Part-time"; break;
                }
                switch (xingbie)
                {
                    case "男性": xingbie = "Male"; break;
                    case "女性": xingbie = "femal"; break;
                    default: xingbie = "All"; break;
                }
            }
			
			row["zhiwei"]=zhiwei;
			row["bumen"]=bumen;
			row["xingzhi"]=xingzhi;
			row["xingbie"]=xingbie;
			row["beizhu"]=beizhu;
			row["address"]=didian;
			row["renshu"]=renshu;
			row["yaoqiu"]=yaoqiu;
			row["startdate"]=startdate;
			row["overdate"]=overdate;
            row["xuhao"] = xuhao;
                        
			da.Update(ds,"job");
			conn.Close();

			// Response.End stops the page after the alert script, and the script then sends the
			// browser to hr_1.aspx.
			Response.Write("<script language=javascript>alert('提交成功!');</script>");
			Response.Write("<script language=javascript>location.href='hr_1.aspx'</script>");
			Response.End();
		}
		
		//数字判断函数
		public bool IsNum(string str)
		{
			// Returns true only for a non-empty string made solely of the digits 0-9: "007"
			// passes, while "-5", "1.0" and " 3" fail. ToLower has no effect on this test.
			string s="0123456789";
			if (str == null)
			{
				return false;
			}
			string str1=str.ToLower();
			if (str1 == "") 
			{
				return false;
			}

			for (int i = 0; i <str1.Length; i++) 
			{
				if (s.IndexOf(str1[i])==-1) 
				{
					return false;
				}
			}
			return true;
		}
	}
}
