/*
 * Shows the current member's orders from pa_orders one page at a time in the Repeater P1, with
 * First/Prev/Next/Last links and a page drop-down. On the first request, Page_Load opens the
 * connection, loads the page size from a per-site XML file into view state, counts the rows, binds
 * one page and builds the pager. The paging and delete handlers reopen the same connection and
 * repeat that binding and pager-building themselves. View state carries "CurrentPage",
 * "PageCount", "RecordCount" and "PageSzie" between requests. Every query filters by the value
 * given through _UserName, or by an empty string when none was set.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using ValsaLia;

namespace ValsaLia
{
    public class mem_odidx : System.Web.UI.UserControl
    {
        /// <summary>
        /// Created anew in each Page_Load; each entry point opens and closes it, and the private
        /// query helpers expect it to be open already.
        /// </summary>
        private System.Data.OleDb.OleDbConnection MyConn;
        private System.Data.OleDb.OleDbCommand MyCommand;
        protected System.Web.UI.WebControls.Repeater P1;

        protected System.Web.UI.WebControls.DropDownList Dp_page;


        protected System.Web.UI.WebControls.Literal Lblrecordcount;

        protected System.Web.UI.WebControls.Literal Lblcurrentpage;

        protected System.Web.UI.WebControls.Literal LblpageCount;

        protected System.Web.UI.WebControls.Panel Page_panel;

        protected System.Web.UI.WebControls.LinkButton First;

        protected System.Web.UI.WebControls.LinkButton Prev;

        protected System.Web.UI.WebControls.LinkButton Next;

        protected System.Web.UI.WebControls.LinkButton Last;

        protected int i;
        /// <summary>
        /// Reloaded from view state by CountPages and bindgridview before each use, so it is never
        /// carried over from an earlier request.
        /// </summary>
        private int pagesize;
        private int sNum;
        private string RSql;
        private string xmlpath;
        private string username;
        /// <summary>
        /// Write-only; the host sets it so that counting, listing and deleting are limited to this
        /// member's orders.
        /// </summary>
        public string _UserName
        {
            set
            {
                username = value;
            }
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            Conn conn = new Conn();
            MyConn = conn.OleDbConn();
            // int.Parse throws if "s" is missing or not numeric; for s=3 the settings file is
            // /e/incs/site_3.xml, and the same number is reused in Get_Url.
            sNum = int.Parse(Request.QueryString["s"]);
            xmlpath = "/e/incs/site_" + sNum + ".xml";
            this.i = 1;
            // Postbacks bind nothing here; Page_change, Page_select and Data_Delete rebind using
            // the view state saved on the first load.
            if (!base.Page.IsPostBack)
            {
                // Page indexes are zero-based throughout; the labels add 1.
                this.ViewState["CurrentPage"] = 0;
                MyConn.Open();
                // This must run before CountPages and bindgridview, because it is what stores
                // "PageSzie" in ViewState.
                LoadPageSize();
                CountPages();
                bindgridview();
                Pindex();
                MyConn.Close();
            }
        }

        //分页导航
        private void Pindex()
        {
            int CurrentPage = (int)this.ViewState["CurrentPage"];
            int pageCount = (int)this.ViewState["PageCount"];

            First.Enabled = true;
            Prev.Enabled = true;
            Next.Enabled = true;
            Last.Enabled = true;

            // With no orders, pageCount is 0, so page 0 meets both tests and all four links are
            // disabled.
            if (CurrentPage >= pageCount - 1)
            {
                Next.Enabled = false;
                Last.Enabled = false;
            }

            if (CurrentPage <= 0)
            {
                First.Enabled = false;
                Prev.Enabled = false;
            }
            Lblcurrentpage.Text = (CurrentPage + 1).ToString();

            Dp_page.Items.Clear();
            // For indexes 0–99 the drop-down lists pages from the first one; past that it lists a
            // window of 50 pages on either side, headed by "1" and "..." entries.
            int pagerange = 100;

            int start, end;
            if (CurrentPage < pagerange)
            {
                start = 0;
                end = pagerange;
            }
            else
            {
                int len = 50;
                start = CurrentPage - len;
                end = CurrentPage + len;

                Dp_page.Items.Add(new ListItem("1", "0"));
                // The leading "..." jumps to the page just before the window.
                Dp_page.Items.Add(new ListItem("...", (start - 1).ToString()));
            }

            // Clips the window. For example, with 30 pages and page 5 current, the entries run
            // from 1 to 30.
            if (end > pageCount)
            {
                end = pageCount;
            }

            int i;
            for (i = start; i < end; ++i)
            {
                Dp_page.Items.Add(new ListItem((i + 1).ToString(), i.ToString()));
            }

            // Trailing "..." appears only when at least one page lies between the window and the
            // last page, and it jumps to the first page after the window. For example, with 300
            // pages and index 150 current: start 100, end 200, giving "1", "...", labels 101–200,
            // "..." (index 200) and "300".
            if (pageCount > pagerange && end < pageCount - 1)
            {
                Dp_page.Items.Add(new ListItem("...", end.ToString()));
            }
            // The last page is offered whenever the window stops before it.
            if (end < pageCount)
            {
                Dp_page.Items.Add(new ListItem(pageCount.ToString(), (pageCount - 1).ToString()));
            }

            // When no item has the current index (as with zero pages), IndexOf gets null and
            // returns -1, which leaves nothing selected.
            Dp_page.SelectedIndex = Dp_page.Items.IndexOf(
                Dp_page.Items.FindByValue(CurrentPage.ToString()));
        }

        //绑定数据
        private void bindgridview()
        {
            this.pagesize = int.Parse(this.ViewState["PageSzie"].ToString());
            int currentPage = int.Parse(this.ViewState["CurrentPage"].ToString());
            // Row offset of the page; for example, index 2 with size 20 starts at row 40.
            int StartId = currentPage * pagesize;

            string commandText = "select * from pa_orders where username=? order by id desc";
            DataSet ds = new DataSet();

            System.Data.OleDb.OleDbDataAdapter MyAdapter = new System.Data.OleDb.OleDbDataAdapter(commandText, MyConn);
            MyAdapter.SelectCommand.Parameters.AddWithValue("?", username ?? "");
            // This Fill overload reads the query result from its first row, discards the first
            // StartId rows and keeps up to pagesize rows. Because of the descending id order, the
            // newest orders come first.
            MyAdapter.Fill(ds, StartId, pagesize, "orders");

            P1.DataSource = ds.Tables["orders"].DefaultView;
            P1.DataBind();
        }

        //获取分页参数，并将查询到的记录，按每页所显示数量进行拆分
        private void CountPages()
        {
            // The size is stored as text; a non-numeric value makes int.Parse throw, and "0" makes
            // the division below throw.
            this.pagesize = Int32.Parse(this.ViewState["PageSzie"].ToString());
            int pageCount;
            int recordCount;

            RSql = "select count(id) as co from pa_orders where username=?";
            MyCommand = new System.Data.OleDb.OleDbCommand(RSql, MyConn);
            MyCommand.Parameters.AddWithValue("?", username ?? "");
            System.Data.OleDb.OleDbDataReader MyDataReader = MyCommand.ExecuteReader();
            if (MyDataReader.Read())
            {
                recordCount = int.Parse(MyDataReader["co"].ToString());
            }
            else
            {
                recordCount = 0;
            }
            MyDataReader.Close();

            // Rounds up: 45 records at 20 per page gives 2 remainder 5, so 3 pages; 40 records
            // gives exactly 2.
            if ((recordCount % pagesize) == 0)
            {
                pageCount = recordCount / pagesize;
            }
            else
            {
                pageCount = (recordCount / pagesize) + 1;
            }
            // Stored before the clamp below, so an empty list keeps PageCount 0 for Pindex and
            // Page_change while the label shows 1.
            this.ViewState["PageCount"] = pageCount;
            this.ViewState["RecordCount"] = recordCount;
            Lblrecordcount.Text = recordCount.ToString();

            if (pageCount == 0)
            {
                pageCount = 1;
            }

            LblpageCount.Text = pageCount.ToString();

        }

        //获取订单金额
        private string GetGoodsTotal(string OrderID)
        {
            string allstr = "";
            double amount = 0;
            // Lines with a negative state are left out of the goods sum.
            RSql = "select sum(num*member_price) as Tj,sum(sendpoint*num) as Tj_Point from pa_orderlist where order_id=? and state>=0";
            MyCommand = new System.Data.OleDb.OleDbCommand(RSql, MyConn);
            MyCommand.Parameters.AddWithValue("?", OrderID ?? "");
            System.Data.OleDb.OleDbDataReader MyDataReader = MyCommand.ExecuteReader();
            if (MyDataReader.Read())
            {
                // SUM over no rows yields DBNull, whose ToString is empty, so the total falls back
                // to 0.
                if (MyDataReader["Tj"].ToString() != "")
                {
                    amount = double.Parse(MyDataReader["Tj"].ToString());
                }
                else
                {
                    amount = 0;
                }
            }
            MyDataReader.Close();
            // Two decimals in the current culture, for example 12.5 becomes "12.50"; P1_Bound
            // parses this text back.
            allstr = amount.ToString("f2");

            return allstr;
        }

        //获取订单配送金额
        private string GetDeliveryFee(string OrderID)
        {
            string allstr = "";
            double amount = 0;
            RSql = "select send_spending from pa_orders where order_id=?";
            MyCommand = new System.Data.OleDb.OleDbCommand(RSql, MyConn);
            MyCommand.Parameters.AddWithValue("?", OrderID ?? "");
            System.Data.OleDb.OleDbDataReader MyDataReader = MyCommand.ExecuteReader();
            if (MyDataReader.Read())
            {
                // If no order matches, the fee stays at 0.
                amount = double.Parse(MyDataReader["send_spending"].ToString());
            }
            MyDataReader.Close();
            allstr = amount.ToString("f2");

            return allstr;
        }

        //绑定数据库
        protected void P1_Bound(object src, RepeaterItemEventArgs e)
        {
            LinkButton btnDelete;
            Label Lb_Paystate;
            Label Lb_orderid;
            Label goodsTotalLabel;
            Label grandTotalLabel, Lb_SendEx;

            // Header, footer and separator items have none of these labels.
            if (e.Item.ItemType == ListItemType.Item || e.Item.ItemType == ListItemType.AlternatingItem)
            {

                Lb_Paystate = (Label)e.Item.FindControl("Lb_Paystate");
                Lb_orderid = (Label)e.Item.FindControl("Lb_orderid");
                btnDelete = (LinkButton)e.Item.FindControl("Delete");
                // A pay state of "1" marks a paid order; this only changes the browser-side click,
                // and Data_Delete repeats the check on the server.
                if (Lb_Paystate.Text == "1")
                {
                    btnDelete.Attributes.Add("onclick", "alert('对不起，付费订单不能删除！');return false;");
                }
                else
                {
                    btnDelete.Attributes.Add("onclick", "return confirm('确定删除吗？');");
                }

                // The goods total is written to the control "Lb_Amount" and the grand total to
                // "Lb_TotalAmount".
                grandTotalLabel = (Label)e.Item.FindControl("Lb_TotalAmount");
                goodsTotalLabel = (Label)e.Item.FindControl("Lb_Amount");
                Lb_SendEx = (Label)e.Item.FindControl("Lb_SendEx");
                // Runs two queries for each row while bindgridview still holds the connection
                // open.
                goodsTotalLabel.Text = GetGoodsTotal(Lb_orderid.Text);
                Lb_SendEx.Text = GetDeliveryFee(Lb_orderid.Text);

                // Adds the already-rounded texts, for example "12.50" + "8.00" gives "20.50".
                grandTotalLabel.Text = (double.Parse(goodsTotalLabel.Text) + double.Parse(Lb_SendEx.Text)).ToString("f2");
            }
        }

        //删除
        protected void Data_Delete(object sender, CommandEventArgs e)
        {
            // The order id travels in the button's CommandName.
            string str_id = e.CommandName;

            // A paid order (pay state "1") is never deleted, whatever the browser sends.
            Label Lb_Paystate = (Label)((Control)sender).NamingContainer.FindControl("Lb_Paystate");
            // If the row has no Lb_Paystate label, this guard is skipped.
            if (Lb_Paystate != null && Lb_Paystate.Text == "1")
            {
                return;
            }

            MyConn.Open();


            // Matching on username as well means only an order that belongs to this member can be
            // removed.
            RSql = "delete from pa_orders where order_id=? and username=?";
            MyCommand = new System.Data.OleDb.OleDbCommand(RSql, MyConn);
            MyCommand.Parameters.AddWithValue("?", str_id ?? "");
            MyCommand.Parameters.AddWithValue("?", username ?? "");
            int deleted = MyCommand.ExecuteNonQuery();

            // Order lines are deleted only when an order row was actually removed, so an id from
            // another member leaves its lines alone.
            if (deleted > 0)
            {
                RSql = "delete from pa_orderlist where order_id=?";
                MyCommand = new System.Data.OleDb.OleDbCommand(RSql, MyConn);
                MyCommand.Parameters.AddWithValue("?", str_id ?? "");
                MyCommand.ExecuteNonQuery();
            }

            MyConn.Close();
            MyConn.Open();
            // Recounts so that the pager reflects the smaller total; CurrentPage keeps its old
            // value.
            CountPages();
            bindgridview();
            Pindex();
            MyConn.Close();
        }

        //订单详情
        protected string Get_Url(string Type, string orderid)
        {
            string url;
            string[] names;
            names = new string[6];
            names[0] = "index.aspx?s=";
            names[1] = sNum + "";
            names[2] = "&type=";
            names[3] = Type;
            names[4] = "&detailid=";
            names[5] = orderid;
            url = string.Concat(names);

            return url;
        }

        //翻页
        protected void Page_change(object src, CommandEventArgs e)
        {
            int CurrentPage = (int)ViewState["CurrentPage"];
            int PageCount = (int)ViewState["PageCount"];
            string strpage = e.CommandName;
            // No bounds check is done here; the range depends on Pindex having disabled links that
            // would leave it. Unknown commands keep the page.
            switch (strpage)
            {
                case "First":
                    CurrentPage = 0;
                    break;
                case "Prev":
                    CurrentPage--;
                    break;
                case "Next":
                    CurrentPage++;
                    break;
                case "Last":
                    CurrentPage = PageCount - 1;
                    break;
                default:
                    break;
            }
            // PageCount is not recounted when paging; the stored value is reused.
            ViewState["CurrentPage"] = CurrentPage;
            MyConn.Open();

            bindgridview();
            Pindex();
            MyConn.Close();
        }

        protected void Page_select(object src, EventArgs e)
        {
            // Item values are zero-based indexes; an ellipsis item jumps to the page just outside
            // the window.
            int currentpage = int.Parse(Dp_page.SelectedItem.Value);
            ViewState["CurrentPage"] = currentpage;
            MyConn.Open();
            bindgridview();
            Pindex();
            MyConn.Close();
        }

        //读取每页显示数量
        private void LoadPageSize()
        {
            System.Xml.XmlDocument xmldoc = new System.Xml.XmlDocument();
            // With no resolver, external resources referenced by the file are not fetched.
            xmldoc.XmlResolver = null;
            xmldoc.Load(Server.MapPath(xmlpath));
            // The page size comes from ValsaLiaConfig/Member/PageSize and is stored as text. Later
            // readers parse it with int.Parse.
            System.Xml.XmlNode xn = xmldoc.SelectSingleNode("ValsaLiaConfig/Member/PageSize");
            // If the node is missing, xe is null and the next line throws NullReferenceException.
            System.Xml.XmlElement xe = (System.Xml.XmlElement)xn;
            ViewState["PageSzie"] = xe.InnerText;
        }
    }
}
