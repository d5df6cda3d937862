/*
 * Admin page that charts visit records from the ip table: one bar per month for the chosen year
 * and one bar per day for the chosen month. The chosen year and month live in ViewState so
 * postback handlers can rebuild both charts. On first load, query-string values can preselect them
 * and can delete one month's or one day's records before charting. Month_Bound and Day_Bound each
 * open their own connection and write into labels located by generated ids.
 */
namespace ValsaLia
{
	using System;
	using System.Web;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls; 
	using System.Data.OleDb;
    public class tongji : System.Web.UI.Page 
	{
		public Label TheMonth;
		public DropDownList TheYear;
		public string PYear;
		public string PMonth;
		string constr;
		public void Page_Load(Object src,EventArgs e)
		{
			// The access check runs before any data is read or deleted.
			Valicate Valicate = new Valicate();
			Valicate.Master_Check();
			Conn Conn_str=new Conn();
			constr=Conn_str.Constr();
			if(!Page.IsPostBack)
			{
				int DateYear=System.DateTime.Now.Year;
				// Lists the current year and the nine years before it, with the newest first.
				for(int i=0;i<10;i++)
				{
					TheYear.Items.Add((DateYear-i).ToString());
				}
				if(Request.QueryString["year"]==null)
				{
					ViewState["CurrentYear"]=DateYear;
				}
				else
				{
					ViewState["CurrentYear"]=Request.QueryString["year"];
					TheYear.SelectedIndex=TheYear.Items.IndexOf(TheYear.Items.FindByText(Request.QueryString["year"]));
				}
				PYear=ViewState["CurrentYear"].ToString();
				if(Request.QueryString["month"]==null)
				{
					ViewState["CurrentMonth"]=System.DateTime.Now.Month;
				}
				else
				{
					ViewState["CurrentMonth"]=Request.QueryString["month"];
				}
				PMonth=ViewState["CurrentMonth"].ToString();
				// Both delete paths parse year and month as integers before building the SQL, and
				// throw FormatException on non-numeric input. They run before the binding calls so
				// the charts show the counts after deletion.
				if(Request.QueryString["act"]=="delmonth")
				{
					int delyear =int.Parse(PYear);
					int delmonth =int.Parse(PMonth);
					ViewState["del_sql"]="delete From ip where year([thedate])="+delyear+" and month([thedate])="+delmonth;
					Data_Delete();
				}
				if(Request.QueryString["act"]=="delday")
				{
					int delyear =int.Parse(PYear);
					int delmonth =int.Parse(PMonth);
					int delday =int.Parse(Request.QueryString["day"]);
					ViewState["del_sql"]="delete From ip where year([thedate])="+delyear+" and month([thedate])="+delmonth+" and day([thedate])="+delday;
					Data_Delete();
				}
				Month_Bound();
				Day_Bound();
			}
		}
		/// <summary>
		/// Runs twelve count queries, one per month of the selected year. The bar height is the
		/// count divided by 100 with integer division, so 250 visits give 2 pixels and anything
		/// under 100 gives 0. The selected month is drawn in red and the others in green.
		/// </summary>
		public void Month_Bound()
		{
			OleDbConnection conn=new OleDbConnection(constr);
			conn.Open();
			int tYear=int.Parse(this.ViewState["CurrentYear"].ToString());
			int tMonth=int.Parse(this.ViewState["CurrentMonth"].ToString());
			for(int i=1;i<=12;i++)
			{
				string mySql="select count(*) as co from ip where month([thedate])="+i+" and year([thedate])="+tYear;
				OleDbCommand myCommand=new OleDbCommand(mySql,conn);
				OleDbDataReader dr=myCommand.ExecuteReader();
				string tco;
				if(dr.Read())
				{
					tco=dr["co"].ToString();
				}
				else
				{
					tco="0";
				}
				dr.Close();
				string Height=(int.Parse(tco)/100).ToString();
				// Assumes labels Month1..Month12, Month_tj_1..12 and Image1..12 exist on the page;
				// a missing one makes the .Text assignments throw.
				Label Label1=(Label)this.Page.FindControl("Month"+i.ToString());
				Label Label2=(Label)this.Page.FindControl("Month_tj_"+i.ToString());
				Label Label3=(Label)this.Page.FindControl("Image"+i.ToString());
				if(i==tMonth)
				{
					Label1.Text="<font color=#ff0000>"+i.ToString()+"月</font>";
					Label2.Text="<font color=#ff0000>"+tco+"</font>";
					Label3.Text="<table border=0  align=center cellpadding=0 cellspacing=0><tr><td width=20 bgcolor=#ff0000 height="+Height+"></td></tr></table>";
				}
				else
				{
					Label1.Text=i.ToString()+"月";
					Label2.Text=tco;
					Label3.Text="<table border=0  align=center cellpadding=0 cellspacing=0><tr><td width=20 bgcolor=#00cc00 height="+Height+"></td></tr></table>";
				}
			}
			conn.Close();
		}
		public void Day_Bound()
		{
			OleDbConnection conn=new OleDbConnection(constr);
			conn.Open();
			int tYear=int.Parse(this.ViewState["CurrentYear"].ToString());
			int tMonth=int.Parse(this.ViewState["CurrentMonth"].ToString());
			int tDay=System.DateTime.Now.Day;
			// Always loops 31 days; days past the month's end simply count 0 because no rows
			// match. The bar width is count/4, so 37 visits give 9 pixels.
			for(int i=1;i<=31;i++)
			{
				string mySql="select count(*) as co from ip where year([thedate])="+tYear+" and month([thedate])="+tMonth+" and day([thedate])="+i;
				OleDbCommand myCommand=new OleDbCommand(mySql,conn);
				OleDbDataReader dr=myCommand.ExecuteReader();
				string tco;
				if(dr.Read())
				{
					tco=dr["co"].ToString();
				}
				else
				{
					tco="0";
				}
				dr.Close();
				string Width=(int.Parse(tco)/4).ToString();
				Label Label1=(Label)this.Page.FindControl("Day_"+i.ToString());
				Label Label2=(Label)this.Page.FindControl("Day_Image"+i.ToString());
				Label Label3=(Label)this.Page.FindControl("Day_Count"+i.ToString());	
				// The highlight follows today's day of month even when another month is shown.
				if(i==tDay)
				{
					Label1.Text="<font color=#ff0000>"+i.ToString()+"号</font>";
					Label2.Text="<table border=0  align=left cellpadding=0 cellspacing=0><tr><td height=10 bgcolor=#Ff0000 width="+Width+"></td></tr></table>";
					Label3.Text="<font color=#ff0000>"+tco+"</font>";
				}
				else
				{
					Label1.Text=i.ToString();
					Label2.Text="<table border=0 align=left cellpadding=0 cellspacing=0><tr><td height=10 bgcolor=#00cc00 width="+Width+"></td></tr></table>";
					Label3.Text=tco;
				}
			}
			TheMonth.Text=tYear.ToString()+"年"+tMonth.ToString();
			conn.Close();
		}
		public void Change_Year(Object src,EventArgs e) 
		{
			// Changing the year resets the month to the current month before both charts are
			// rebuilt.
			this.ViewState["CurrentYear"]=int.Parse(TheYear.SelectedItem.Text);
			this.ViewState["CurrentMonth"]=System.DateTime.Now.Month;
			PYear=this.ViewState["CurrentYear"].ToString();
			PMonth=this.ViewState["CurrentMonth"].ToString();
			Month_Bound();
			Day_Bound();
		}
		public void Change_Month(Object src, CommandEventArgs e)
		{
			this.ViewState["CurrentYear"]=int.Parse(TheYear.SelectedItem.Text);
			// The month number comes from the clicked control's CommandName and must parse as an
			// integer.
			this.ViewState["CurrentMonth"]=int.Parse(e.CommandName);
			PYear=this.ViewState["CurrentYear"].ToString();
			PMonth=this.ViewState["CurrentMonth"].ToString();
			TheMonth.Text=this.ViewState["CurrentYear"].ToString()+"年"+e.CommandName;
			Month_Bound();
			Day_Bound();
		}
		public void ShowIp(Object src, CommandEventArgs e)
		{
			string year=this.ViewState["CurrentYear"].ToString();
			string month=this.ViewState["CurrentMonth"].ToString();
			string day=e.CommandName;
			// Navigates with a client-side script to the IP list for the selected day, and
			// Response.End stops any further page output.
			Response.Write("<script language=javascript>location.href='iplist.aspx?year="+year+"&month="+month+"&day="+day+"';</script>");
			Response.End();
		}
		/// <summary>
		/// Executes whatever statement is stored in ViewState["del_sql"], so a caller must set that
		/// key first.
		/// </summary>
		public void Data_Delete()
		{
			OleDbConnection conn=new OleDbConnection(constr);
			conn.Open();
			string sql=(string)ViewState["del_sql"];
			OleDbCommand cmd=new OleDbCommand(sql,conn);
			cmd.ExecuteNonQuery();
			conn.Close();
		}
		/// <summary>
		/// ToLower has no effect on digits here, and a null argument throws before the empty check
		/// is reached.
		/// </summary>
		public bool IsNum(String str)
		{
			string ss="0123456789";
			string tstr=str.ToLower();
			if(tstr=="")
			{
				return false;
			}
			for(int i=0;i<tstr.Length;i++)
			{
				if(ss.IndexOf(tstr[i])==-1)return false;
			}
			return true;
		}
	}
}
