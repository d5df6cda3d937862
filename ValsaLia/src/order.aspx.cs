/*
 * Runs a shopping cart whose lines live in the orderlist table, keyed by an order id kept in a
 * one-hour "order" cookie. On first load it checks membership, purges old rows with validate=0
 * using Access or SQL Server date syntax chosen by the DbType setting, issues the cookie if
 * absent, adds the product named by the prodid query value, then totals and binds the cart.
 * Postback handlers delete a line, change a quantity, empty the cart or move on to order1.aspx,
 * each writing a script redirect and ending the response. Query methods open and close the shared
 * conn field themselves, except Add_orderlist, which runs on the connection Get_Prod left open and
 * closes it.
 */
using System;
using System.Collections;
using System.Data;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Data.OleDb;
using ValsaLia;

namespace ValsaLia
{
	public class order : System.Web.UI.Page
	{
        public System.Web.UI.WebControls.Label Lanmu_Head;
        public System.Web.UI.WebControls.Label LblTongji;
        public System.Web.UI.WebControls.Panel Panel1;
        public System.Web.UI.WebControls.Panel Panel2;
        public System.Web.UI.WebControls.DataList DL_1;
        public System.Web.UI.WebControls.Button ClearCar;
        /// <summary>
        /// Static, so one counter is shared by every request in the application; it is appended to
        /// a yyyyMMddHHmmss stamp so two carts created in the same second still get different order
        /// ids.
        /// </summary>
        public static int OrderId_hz = 1;
        string P_Language;
        private OleDbConnection conn;
        public void Page_Load(Object sender, EventArgs e)
        {
            // The language comes from the query string when present, otherwise from the Language
            // app setting; it is carried into every redirect URL below.
            if (Request.QueryString["language"] == null)
            {
                P_Language = System.Configuration.ConfigurationManager.AppSettings["Language"].ToString();
            }
            else
            {
                P_Language = Request.QueryString["language"];
            }
            Conn myconn = new Conn();
            string constr = myconn.Constr();
            conn = new OleDbConnection(constr);

            //-----验证会员身份--------
            Valicate va = new Valicate();
            va.Member_Check(P_Language);

            string type= System.Configuration.ConfigurationManager.AppSettings["DbType"].ToString();


            if (!Page.IsPostBack)
            {
                // A DbType of "0" selects the Access delete; any other value selects the SQL
                // Server one.
                if (type == "0")
                    Access_Delte();
                else
                    Mssql_Delte();

                // Incremented on every first load, even when the visitor already has a cookie and
                // no new id is built.
                OrderId_hz++;
                if (Request.Cookies["order"] == null)
                {
                    System.Web.HttpBrowserCapabilities brObject = Request.Browser;

                    // All cart queries key on the cookie value, so without cookie support the page
                    // alerts and stops here.
                    if (brObject.Cookies == false)//如果不支持cookie
                    {
                        Response.Write("<script>alert('对不起，此功能需要浏览器开启Cookie功能')</script>");
                        Response.End();
                    }
                    else
                    {
                        System.Web.HttpCookie myCookieOrder = new HttpCookie("order");
                        System.DateTime NowTime = DateTime.Now;
                        System.TimeSpan Time1 = new System.TimeSpan(0, 1, 0, 0); //一小时
                        // The cookie expires one hour from now; the row purge above works
                        // separately, on a two-day limit.
                        myCookieOrder.Expires = NowTime.Add(Time1); 
                        myCookieOrder.Value = System.DateTime.Now.ToString("yyyyMMddHHmmss") + OrderId_hz.ToString();
                        Response.AppendCookie(myCookieOrder);
                        //如果确认浏览器支持激活cookie功能，则写入cookie
                        
                    }
                }
                // IsNum passes only non-empty all-digit strings, so int.Parse in Get_Prod sees
                // digits only; a digit string beyond the int range still makes it throw.
                if (IsNum(Request.QueryString["prodid"]))
                {
                    Get_Prod();
                }
                Data_Bind();
            }
        }

        public void Data_Bind()
        {
            // Runs before CreateTable so that, for an empty cart, CreateTable can overwrite the
            // total label with "0".
            Get_Total();
            DL_1.DataSource=CreateTable();
            DL_1.DataBind();
        }
        private System.Collections.ICollection CreateTable()
        {
            
            // Panel1 is hidden by default and shown only when the cart turns out to be empty.
            Panel1.Visible = false;
            ClearCar.Attributes.Add("onclick", "return confirm('确定清除所有订购产品吗？')");
            string myorderid = Request.Cookies["order"].Value;
            // Only lines with validate=0 belong to the open cart.
            string strquery = "select * from orderlist where orderid=? and validate=0";
            conn.Open();
            OleDbCommand pagecmd = new OleDbCommand(strquery, conn);
            pagecmd.Parameters.AddWithValue("@orderid", myorderid);
            DataSet pageds = new DataSet();

                OleDbDataAdapter pageda = new OleDbDataAdapter(pagecmd);

                pageda.Fill(pageds, "orderlist");
                conn.Close();

            if (pageds.Tables["orderlist"].Rows.Count == 0)
            {
                
                    Panel1.Visible = true;
                    Panel2.Visible = false;
                    LblTongji.Text = "0";
            }
            // The DataView of the filled table is what the DataList binds to.
            return pageds.Tables["orderlist"].DefaultView;

        }

        public void Get_Total()
        {
            //显示合计金额
            string myorderid = Request.Cookies["order"].Value;
            // A SUM without GROUP BY always returns one row, so Read succeeds even for an empty
            // cart and Tj is DBNull, giving an empty label; the else branch is not reached in that
            // case.
            string strquery = "select sum(tongji) as Tj from orderlist where orderid=? and validate=0";
            conn.Open();
            OleDbCommand pagecmd = new OleDbCommand(strquery, conn);
            pagecmd.Parameters.AddWithValue("@orderid", myorderid);
            OleDbDataReader pagedr = pagecmd.ExecuteReader();
            if (pagedr.Read())
            {
                LblTongji.Text = pagedr["Tj"].ToString();
               
            }
            else
            {
                LblTongji.Text = "无记录";
            }
            conn.Close();
        }

        public void Get_Prod()
        {
            int prodid = int.Parse(Request.QueryString["prodid"]);


            // prodid has already been parsed to an int, so only a number is placed into the query
            // text.
            string strquery = "select * from product where id=" + prodid;
            conn.Open();
            OleDbCommand pagecmd = new OleDbCommand(strquery, conn);
            OleDbDataReader pagedr = pagecmd.ExecuteReader();
            if (pagedr.Read())
            {
                int pid = int.Parse(pagedr["id"].ToString());
                string pdname = pagedr["name"].ToString();
                string pdxinghao = pagedr["xinghao"].ToString();
                // Price is parsed as an int, so a stored price that is not a whole number makes
                // this throw.
                int price = int.Parse(pagedr["price"].ToString());
                int number = 1;
                // The connection is left open for Add_orderlist, which closes it; the else branch
                // closes it when no product matches.
                Add_orderlist(pid, pdname, pdxinghao, number, price);

            }
            else
            {
                conn.Close();
            }

        }

        public void Add_orderlist(int PdId, string Pdname, string Pdxinghao, int Number, int Price)
        {
            string myorderid = Request.Cookies["order"].Value;

            // Looks for an open line of the same product in this cart; a match is rejected with an
            // alert, and quantities are changed through Update_Number instead.
            string strquery = "select * from orderlist where orderid=? and pdid=" + PdId +" and validate=0";
            OleDbCommand pagecmd = new OleDbCommand(strquery, conn);
            pagecmd.Parameters.AddWithValue("@orderid", myorderid);
            OleDbDataReader pagedr = pagecmd.ExecuteReader();
            if (pagedr.Read())
            {
                Response.Write("<script>alert('该型号已经存在购物车中，如需购买多个，请在购物车中直接修改订购数量')</script>");
            }
            else
            {
                // A new line starts with quantity Number (1 from Get_Prod) and tongji equal to
                // Price, i.e. Price × 1, with state '0'. OleDb binds ? placeholders by position,
                // so the three AddWithValue calls must stay in the order orderid, pdname,
                // pdxinghao.
                strquery = "insert into orderlist(orderid,pdid,pdname,pdxinghao,pdnumber,price,tongji,state) values(?," + PdId + ",?,?," + Number + "," + Price + "," + Price + ",'0')";
                pagecmd = new OleDbCommand(strquery, conn);
                pagecmd.Parameters.AddWithValue("@orderid", myorderid);
                pagecmd.Parameters.AddWithValue("@pdname", Pdname);
                pagecmd.Parameters.AddWithValue("@pdxinghao", Pdxinghao);
                pagecmd.ExecuteNonQuery();
            
            }
            conn.Close();

            
        }
        public void dtl_Bind(object src, DataListItemEventArgs e)
        {
            // Only item rows carry the Delete and Edit buttons; header and footer rows are
            // skipped.
            if (e.Item.ItemType == ListItemType.Item || e.Item.ItemType == ListItemType.AlternatingItem)
            {
                LinkButton DeleteButton = (LinkButton)e.Item.FindControl("Delete");
                LinkButton EditButton = (LinkButton)e.Item.FindControl("Edit");
                DeleteButton.Attributes.Add("onclick", "return confirm('确定删除吗？')");
                EditButton.Attributes.Add("onclick", "return confirm('确定修改订购数量吗？')");
            }
        }

        public void Data_Delete(object src, CommandEventArgs e)
        {
            // The row id of the line arrives in CommandName.
            int DeleteId = int.Parse(e.CommandName);
            string strquery = "delete  from orderlist where id="+ DeleteId;
            conn.Open();
            OleDbCommand pagecmd = new OleDbCommand(strquery, conn);
            pagecmd.ExecuteNonQuery();
            conn.Close();
            // The redirect reloads the page so the list and total are rebuilt; the language is
            // URL-encoded and then escaped for the quoted script string.
            Response.Write("<script>location.href='order.aspx?language=" + HttpUtility.JavaScriptStringEncode(HttpUtility.UrlEncode(P_Language)) + "'</script>");
            Response.End();
        }

        public void Update_Number(object src, DataListCommandEventArgs e)
        {
            // Row id and unit price come from labels in the clicked item, and the quantity from
            // its text box.
            Label lblDtlCurrentId = (Label)e.Item.FindControl("CurrentId");
            Label lblDtlPrice = (Label)e.Item.FindControl("Price");
            TextBox lblDtlPdNumber = (TextBox)e.Item.FindControl("TbPdnumber");
            int CurrentId = int.Parse(lblDtlCurrentId.Text);
            int Price = int.Parse(lblDtlPrice.Text);
            int Pdnumber = 1;
            // IsNum accepts "0", so a quantity of zero is stored with a tongji of 0.
            if (IsNum(lblDtlPdNumber.Text))
            {
                Pdnumber = int.Parse(lblDtlPdNumber.Text);
            }
            else
            {
                Response.Write("<script>alert('请输入有效的订购数')</script>");
                Response.Write("<script>history.back()</script>");
                // Ending the response stops the update from running with the default quantity.
                Response.End();
            }
            // Line total = unit price × quantity, e.g. price 25 and quantity 3 give 75.
            int Tongji = Price * Pdnumber;
            string strquery = "update  orderlist set pdnumber=" + Pdnumber + ",tongji=" +Tongji+ "  where id=" + CurrentId;
            conn.Open();
            OleDbCommand pagecmd = new OleDbCommand(strquery, conn);
            pagecmd.ExecuteNonQuery();
            conn.Close();
            Response.Write("<script>location.href='order.aspx?language=" + HttpUtility.JavaScriptStringEncode(HttpUtility.UrlEncode(P_Language)) + "'</script>");
            Response.End();

        }

        public void Clear_Car(object src, EventArgs e)
        {
            string myorderid = Request.Cookies["order"].Value;
            // Removes every line of this order id, whatever its validate value.
            string strquery = "delete from orderlist where orderid=?";
            conn.Open();
            OleDbCommand pagecmd = new OleDbCommand(strquery, conn);
            pagecmd.Parameters.AddWithValue("@orderid", myorderid);
            pagecmd.ExecuteNonQuery();
            conn.Close();
            Response.Write("<script>location.href='order.aspx?language=" + HttpUtility.JavaScriptStringEncode(HttpUtility.UrlEncode(P_Language)) + "'</script>");
            Response.End();
        }

        public void Show_Info(object src, EventArgs e)
        {
            // Moves to order1.aspx, keeping the language.
            Response.Write("<script>location.href='order1.aspx?language=" + HttpUtility.JavaScriptStringEncode(HttpUtility.UrlEncode(P_Language)) + "'</script>");
            Response.End();
        }

        //删除所有超两天还没购物的清单
        public void Access_Delte()
        {
            System.DateTime NowTime = DateTime.Now;
            // Access DateDiff with 'd' counts day boundaries from thedate to now, so lines more
            // than two days old are removed.
            string strquery = "delete from orderlist where validate=0 and  datediff('d',thedate,Now())>2";
            conn.Open();
            OleDbCommand pagecmd = new OleDbCommand(strquery, conn);
            pagecmd.ExecuteNonQuery();
            conn.Close();
        }
        public void Mssql_Delte()
        {
            System.DateTime NowTime = DateTime.Now;
            // Same purge in SQL Server syntax, using DATEDIFF(day) against GETDATE().
            string strquery = "delete from orderlist where  validate=0 and   datediff(day,thedate,getdate())>2";
            conn.Open();
            OleDbCommand pagecmd = new OleDbCommand(strquery, conn);
            pagecmd.ExecuteNonQuery();
            conn.Close();
        }
        /// <summary>
        /// True only for a non-empty string made entirely of the digits 0–9: "007" passes, while
        /// "", "-1" and "12a" fail.
        /// </summary>
        public bool IsNum(string str)
        {
            string matchstr = "1234567890";
            if (str == "" || str == null)
            {
                return false;
            }
            else
            {
                for (int i = 0; i < str.Length; i++)
                {
                    if (matchstr.IndexOf(str[i]) == -1)
                    {
                        return false;
                    }
                }
                return true;
            }
        }
    }
}
