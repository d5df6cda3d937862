/*
 * Shows the line items of one order, named by the detailid query value, in a Repeater and totals
 * them with the order's shipping fee. On the first load, Data_Bind fills the list and Get_Total
 * fills the labels. Data_Delete and Data_Update each change one orderlist row and then call the
 * same two methods, so the list and totals are rebuilt after the change. Get_Total reopens the
 * connection object that Data_Bind creates, so Data_Bind has to run first. The other public
 * methods are helpers for the markup: row state checks, link building and item-state text.
 */
using System;
using System.Data;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Data.OleDb;
using System.Configuration;

namespace ValsaLia
{
	public class order_lst : System.Web.UI.UserControl
	{
		public System.Web.UI.WebControls.Repeater P1;
		public System.Web.UI.WebControls.Label Lb_send;
		public System.Web.UI.WebControls.Label Lb_Tj;
		public System.Web.UI.WebControls.Label Lb_Empty;
		OleDbConnection conn;
		string constr;
		/// <summary>
		/// Reset to 1 on every load, postbacks included.
		/// </summary>
		public int i;
		public void Page_Load(object sender, System.EventArgs e)
		{
			Conn conn = new Conn();
			constr = conn.Constr();
			i = 1;
			// 在此处放置用户代码以初始化页面
			if(!Page.IsPostBack)
			{
				// Runs only on the first request; the delete and update handlers rebind after
				// making their own changes.
				Data_Bind();    //数据绑定函数
				Get_Total();
			}
		}
        
		//数据绑定函数
		public void  Data_Bind()
		{
			string detailid = Request.QueryString["detailid"] ?? "";
			// Newest rows come first, and id breaks ties between rows with the same date.
			string sql = "select * from orderlist where orderid=? order by thedate desc,id desc";
			DataSet myds = new DataSet();
			conn = new OleDbConnection(constr);
			conn.Open();
			OleDbDataAdapter myda = new OleDbDataAdapter(sql,conn);
			// OleDb matches parameters by position, so the name given here only labels the single
			// ? placeholder.
			myda.SelectCommand.Parameters.AddWithValue("@orderid",detailid);
			myda.Fill(myds,"orderlist");
			P1.DataSource = myds.Tables["orderlist"].DefaultView;
			P1.DataBind();
			conn.Close();
		}
		//统计金额
		public void Get_Total()
		{
			// Both stay 0 when their query finds nothing, so the total falls back to whichever
			// part was found.
			int Tj = 0;
			int send = 0;
			string detailid = Request.QueryString["detailid"] ?? "";
			// Rows with state -1 are left out of the sum.
			string sql = "select sum(tongji) as Tj from orderlist where orderid=? and state<>-1";
			// Reopens the connection that Data_Bind created and closed, which is why Data_Bind has
			// to run before this.
			conn.Open();
			OleDbCommand cmd = new OleDbCommand(sql,conn);
			cmd.Parameters.AddWithValue("@orderid",detailid);
			OleDbDataReader myr = cmd.ExecuteReader();
			if(myr.Read())
			{
				// SUM over no matching rows yields NULL, which reads as an empty string; in that
				// case the empty-order label is shown and Tj stays 0.
				if(myr["Tj"].ToString()!="")
				{
					Lb_Empty.Visible = false;
					Tj =  int.Parse(myr["Tj"].ToString());
				}
				else
				{
					Lb_Empty.Visible = true;
				}
			}
			sql = "select * from orders where orderid=?";
			cmd = new OleDbCommand(sql,conn);
			cmd.Parameters.AddWithValue("@orderid",detailid);
			myr = cmd.ExecuteReader();
			if(myr.Read())
			{
				send = int.Parse(myr["sendexpense"].ToString());
			}
			Lb_send.Text = send.ToString();
			// Example: items summing to 120 with a sendexpense of 10 show 10 as shipping and 130
			// as the total.
			Lb_Tj.Text = (Tj+send).ToString();
			conn.Close();
		}

		//状态
		public bool Get_State(string Str)
		{
			// Only the exact string "1" gives true; null, empty or any other value gives false.
			if(Str=="1")
			{
				return true;
			}
			else
			{
				return false;
			}
		}
		//绑定事件
		public void P1_Bound(Object src, RepeaterItemEventArgs e)
		{
			// Header, footer and separator rows lack these controls, so only data rows are
			// handled.
			if (e.Item.ItemType == ListItemType.Item || e.Item.ItemType == ListItemType.AlternatingItem)
			{
				LinkButton Delete = (LinkButton) e.Item.FindControl("Delete");
				LinkButton Edit = (LinkButton) e.Item.FindControl("Edit");
				Label Lb_Paystate = (Label) e.Item.FindControl("Lb_Paystate");
				string cs = Lb_Paystate.Text;
				// A pay state of "1" locks the row against deleting and editing; other rows get a
				// browser confirm before the delete postback.
				if(cs=="1")
				{
					Delete.Enabled =  false;
					Edit.Enabled = false;
				}
				else
				{
					Delete.Attributes.Add("onclick","return confirm('确定删除吗？');");
				}
			}
		}
		//删除
		public void Data_Delete(Object sender, CommandEventArgs e)
		{
			//读取实际记录id
			int shopid =int.Parse(e.CommandName);//将参数转为数值类型	
			// The delete button's CommandName carries the orderlist record id, parsed just above.
			conn = new OleDbConnection(constr);
			conn.Open();
			//删除记录
			string sql = "delete from orderlist where id="+shopid;
			OleDbCommand cmd = new OleDbCommand(sql,conn);
			cmd.ExecuteNonQuery();
			conn.Close();
			// Rebinding and retotalling make the list and sums drop the removed row.
			Data_Bind();
			Get_Total();
		}
        
		//更新
		public void Data_Update(Object sender, CommandEventArgs e)
		{
			// Here CommandName holds the 1-based row position, not the record id: "3" selects
			// P1.Items[2]. The record id comes from the row's Lb_Id label.
			int ItemIndex = int.Parse(e.CommandName)-1;
			TextBox Tb_Num = (TextBox) P1.Items[ItemIndex].FindControl("Tb_Num");
			Label Lb_Price = (Label) P1.Items[ItemIndex].FindControl("Lb_Price");
			Label Lb_Id = (Label) P1.Items[ItemIndex].FindControl("Lb_Id");
			// Quantity falls back to 1 when the box is empty or holds anything but digits, such as
			// "2a" or "-1".
			int Tb_Num_v = 1;
			//如果数量为非数字字符则为1
			if(IsNum(Tb_Num.Text))
			{
				Tb_Num_v = int.Parse(Tb_Num.Text);
			}
			int Lb_Price_v = int.Parse(Lb_Price.Text);
			// Line total stored in tongji: quantity 3 at price 25 gives 75, which Get_Total later
			// sums.
			int Tongji = Tb_Num_v * Lb_Price_v;
			int id = int.Parse(Lb_Id.Text);//将参数转为数值类型-实际记录id
			conn = new OleDbConnection(constr);
			conn.Open();
			string sql = "Update orderlist set pdnumber="+Tb_Num_v+",tongji="+Tongji+" where id="+id;
			OleDbCommand cmd = new OleDbCommand(sql,conn);
			cmd.ExecuteNonQuery();
			conn.Close();
			Response.Write("<script>alert('修改成功！');</script>");
			Data_Bind();
			Get_Total();
		}
        
		//Url
		public string Get_Url(string Type,string orderid)
		{
			// With UrlRewrite "1", type "view" and order 42, the link is /member/view/42.html; any
			// other setting gives the index.aspx query form.
			string UrlRewrite = ConfigurationManager.AppSettings["UrlRewrite"].ToString();
			
			switch(UrlRewrite)
			{
				case "1":
					return "/member/"+Type+"/"+orderid+".html";
				default:
					return "/member/index.aspx?type="+Type+"&orderid="+orderid;
			}
		}
		//产品状态
		public string Get_PdState(string State)
		{
			// "0" maps to unconfirmed text, "1" to normal, and anything else, including null, to
			// red out-of-stock HTML.
			switch(State)
			{
				case "0":
					return "未确定";
				case "1":
					return "正常";
				default:
					return "<span style='color:#ff0000'>缺货</span>";
			}
		}
		//是否数字
		public bool IsNum(string str)
		{
			// Only ASCII digits pass, so signs, spaces and decimal points fail.
			string mynumber ="1234567890"; //正常/0
			if(str==""||str==null)//判断空/null
			{
				return false;
			}
			//检索未数字
			for(int i=0;i<str.Length;i++)
			{
				if(mynumber.IndexOf(str[i])==-1)
				{
					return false;
				}
			}
			return true;
		}
	}
}
