/*
 * Shows one order to a logged-in operator and saves changes to it. Page_Load reads the order id
 * from the query string on every request; only the first request fills the header labels from
 * pa_orders, the totals and the line repeater from pa_orderlist. On postback, Confirm_Order and
 * Update_Info write the operator's edits back and reload the page. Confirm_Order also moves stock
 * counts in each line's product table when the send state changes. All helpers share the single
 * connection CnNews and expect their caller to have opened it, and Get_DetailUrl builds each
 * line's detail link from per-site settings stored in DirPath.
 */
using System;
using System.Data;
using System.Data.OleDb;

using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using ValsaLia;


namespace ValsaLia
{
    public class order_info: System.Web.UI.Page
    {
        /// <summary>
        /// ProdTongji shows the goods total from Statistics, and LblTongji shows that total plus
        /// shipping.
        /// </summary>
        protected System.Web.UI.WebControls.Label LblTongji, ProdTongji, Lblorderid, LbName, LbTel, LbProvince, LbCity, LbEmail, LbPostcode, LbAddress, Lbqq, LbFax, Thedate, LbBizhu;
        protected System.Web.UI.WebControls.Repeater DL_1;
        protected System.Web.UI.WebControls.Button Submit;
        protected System.Web.UI.WebControls.DropDownList PayState, SendState;
        protected System.Web.UI.WebControls.TextBox SendExpense, Tb_SendWay, ChargeName, LbBizhu1;
        /// <summary>
        /// These are plain fields and are not kept in view state, so they hold values only on the
        /// request that ran Order_info and Statistics.
        /// </summary>
        protected string UserName, AllPoint, Anonymous;
        //定义变量
        private System.Data.OleDb.OleDbConnection CnNews;  //连接
        /// <summary>
        /// DirPath and HtmlType are rewritten by InitializingUrl for each repeater item and then
        /// read by GetRootUrl. sOrderId and sUserName are set again in Page_Load on every request,
        /// postbacks included, so the click handlers can use them.
        /// </summary>
        private string DirPath, HtmlType, sOrderId,  sUserName;

        protected void Page_Load(object sender, System.EventArgs e)
        {
            // The check runs first on every request, before any database work, and it supplies the
            // operator name used for the operator column and the log.
            Master_Valicate dl = new Master_Valicate(); dl.Master_Check();
            sOrderId = Request.QueryString["orderid"];
            sUserName = dl._UserName;

            Conn ConnectionString = new Conn();
            // The connection is created here but left closed; each path opens and closes it around
            // its own calls to the helpers.
            CnNews = ConnectionString.OleDbConn();
            if (!Page.IsPostBack)
            {  //判断Web页是否第一次被请求

                // Only an all-digit orderid gets past this point; a missing id or one like "12a"
                // leaves the labels and repeater empty and never opens the connection.
                if (!IsDigital(sOrderId))
                {
                    return;
                }
                CnNews.Open();//连接数据库
                // Statistics must run before Order_info, because Order_info parses
                // ProdTongji.Text; in the other order that text would be empty and double.Parse
                // would throw.
                Statistics();
                Order_info();
                // Data binding happens while the connection is still open, which matters because
                // Get_DetailUrl uses CnNews without opening it.
                ShowNews();
                // The id passed IsDigital above, so only digits reach this HTML.
                Lblorderid.Text = "<a href='/e/order/orderview.aspx?orderid=" + Request.QueryString["orderid"] + "' target='_blank'>"+Request.QueryString["orderid"]+"</a>" ;
                CnNews.Close();
            }
          
        }

        protected void ShowNews() //绑定列表显示数据
        {
            // Each row gets its own line totals, for example num 3 and member_price 12.5 give
            // tongji 37.5. Unlike Statistics, rows with state -1 are included.
            string sqlnewsdata = "select *,(num*member_price) as tongji,(num*sendpoint) as point_tongji from pa_orderlist where order_id='" + sOrderId + "'";
           
            OleDbCommand cmdnews = new OleDbCommand(sqlnewsdata, CnNews);
            System.Data.DataSet ds = new System.Data.DataSet();  //定义SQL数据集变量
            System.Data.OleDb.OleDbDataAdapter da = new System.Data.OleDb.OleDbDataAdapter(sqlnewsdata, CnNews);  //定义SQL数据适配器变量
            da.Fill(ds, "orderlist");
            DL_1.DataSource = ds.Tables["orderlist"].DefaultView;
            DL_1.DataBind();
        }
 

        protected void Statistics()
        {
            // Lines with state -1 are left out of the sums. With no matching lines, the aggregate
            // still returns one row with null sums, so Read succeeds and Tj reads as empty.
            string sqlc = "select sum(num*member_price) as Tj,sum(num*sendpoint) as PTj from pa_orderlist where order_id='" + sOrderId + "' and state<>-1 ";
          
            OleDbCommand drd = new OleDbCommand(sqlc, CnNews);
            System.Data.OleDb.OleDbDataReader drc = drd.ExecuteReader();
            if (drc.Read())
            {
                // AllPoint is an empty string when no lines are counted.
                AllPoint = drc["PTj"].ToString();
                if (drc["Tj"].ToString() == "")
                {
                    ProdTongji.Text = "0";
                }
                else
                {
                    ProdTongji.Text = drc["Tj"].ToString();
                }
            }
            drc.Close();
        }

        protected void Order_info()//绑定订单
        {
            string sqlorder = "select * from pa_orders where order_id='" + sOrderId + "'";
            OleDbCommand cmdpro = new OleDbCommand(sqlorder, CnNews);
            System.Data.OleDb.OleDbDataReader dr = cmdpro.ExecuteReader();
            if (dr.Read())
            {
                //付款状态
                PayState.SelectedIndex = PayState.Items.IndexOf(PayState.Items.FindByValue(dr["paystate"].ToString()));
                //发货状态           
                SendState.SelectedIndex = SendState.Items.IndexOf(SendState.Items.FindByValue(dr["sendstate"].ToString()));
                //如果操作员为空，则赋值
                if (dr["operator"].ToString() == "")
                {
                    // This box is for display only; Confirm_Order writes sUserName, not this text,
                    // to the operator column.
                    ChargeName.Text = sUserName;
                }
                else
                {
                    ChargeName.Text = dr["operator"].ToString();
                }
                Thedate.Text = Convert.ToDateTime( dr["thedate"]).ToString("yyyy年MM月dd日");//下单时间
                UserName = dr["username"].ToString();//登录名参数
                Anonymous = dr["anonymous"].ToString();//是否匿名参数
                LbName.Text = HttpUtility.HtmlEncode(dr["name"].ToString());//用户姓名或匿名绑定
                LbTel.Text = HttpUtility.HtmlEncode(dr["tel"].ToString());
                //省份
                LbProvince.Text = HttpUtility.HtmlEncode(dr["province"].ToString());
                //城市
                LbCity.Text = HttpUtility.HtmlEncode(dr["city"].ToString());
                LbEmail.Text = HttpUtility.HtmlEncode(dr["email"].ToString());//用户邮箱 
                LbPostcode.Text = HttpUtility.HtmlEncode(dr["postcode"].ToString());
                //地址
                LbAddress.Text = HttpUtility.HtmlEncode(dr["address"].ToString());
                Lbqq.Text = HttpUtility.HtmlEncode(dr["qq"].ToString());
                LbFax.Text = HttpUtility.HtmlEncode(dr["fax"].ToString());
                LbBizhu.Text = HttpUtility.HtmlEncode(dr["beizhu"].ToString());
                //用户备注
                LbBizhu1.Text = dr["replay"].ToString();
                //订单运费
                SendExpense.Text = dr["send_spending"].ToString();//绑定运费
                Tb_SendWay.Text = dr["sendway"].ToString();//绑定配送方式
                // For example, send_spending 10 and a goods total of 37.5 give 47.5.
                double nTongji = double.Parse(dr["send_spending"].ToString()) + double.Parse(ProdTongji.Text);
                LblTongji.Text = nTongji.ToString();
            }
            dr.Close();
        }

        /// <summary>
        /// The old sendstate is read before the update so that the direction of the change can
        /// decide the stock movement.
        /// </summary>
        protected void Confirm_Order(object src, System.EventArgs e)//更新订单状态
        {
                CnNews.Open();
                int oldstate = 0;//订单的原始状态
                string sqlstate = "select sendstate from pa_orders where order_id=?";
                OleDbCommand cmdstate = new OleDbCommand(sqlstate, CnNews);
                cmdstate.Parameters.AddWithValue("@order_id", sOrderId ?? "");
                System.Data.OleDb.OleDbDataReader dr = cmdstate.ExecuteReader();
                if (dr.Read())
                {
                    // If the order row is missing, oldstate stays 0.
                    oldstate = int.Parse(dr["sendstate"].ToString());
                }

                dr.Close();
                int newState = int.Parse(SendState.SelectedItem.Value);//根据订单状态的不同进行相应的修改
                // OleDb binds ? placeholders by position, not by name, so the AddWithValue calls
                // must follow the placeholder order: operator first, then order_id.
                string sql = "update pa_orders set sendstate=" + newState + ",operator=? where order_id=?";
                OleDbCommand cmd=new OleDbCommand(sql,CnNews);
                cmd.Parameters.AddWithValue("@operator", sUserName ?? "");
                cmd.Parameters.AddWithValue("@order_id", sOrderId ?? "");
                cmd.ExecuteNonQuery();
                // Old 2 to new 1 adds the quantities back; any rise that ends at 2, such as 1 to 2
                // or 0 to 2, subtracts them; every other change, such as 2 to 2, leaves stock as
                // it is.
                if (newState <= oldstate)
                {//这里是指由高向低的改变
                    if (oldstate == 2 && newState == 1)
                    {
                        //由发货到确认订单操作，相当于入库，把库存重新加回上去
                        ChangeReserves("+");
                    }

                }
                else
                {
                    if (newState == 2)
                    {//由低向高改变，而且现在是发货操作
                        //由确认订单-》发货的操作，进行库存减少
                        ChangeReserves("-");
                    }

                }
                CnNews.Close();
                string orderdo = "订单状态确认";
                switch (newState)
                {
                    case 1:
                        orderdo = "订单状态修改：确认订单";
                        break;
                    case 2:
                        orderdo = "订单状态修改：发货并减去库存";
                        break;
                }

                Log mylog = new Log();
                // A SiteId cookie holding an integer must be present, or int.Parse fails.
                mylog.Save(int.Parse(Request.Cookies["SiteId"].Value), 1, "edit", 1, sUserName, orderdo + "(订单号：" + sOrderId + ")");
                // The script reloads the page with a fresh request, so Page_Load binds current
                // data again. Response.End stops the normal page output after the script.
                Response.Write("<script type='text/javascript'>alert('状态修改成功!');location.href=location.href</script>");
                Response.End();
        }

        //修改库存
        private void ChangeReserves(string operate)
        {
            string thetable;
            int reserves;
            int detailid;
            string sql;
            // On postback the repeater is not bound again, so these items and labels come back
            // from view state. The quantities are the ones shown when the page loaded, not ones
            // read again from the database.
            for (int i = 0; i < DL_1.Items.Count; i++)
            {
                thetable = ((Label)DL_1.Items[i].FindControl("Lb_thetable")).Text;
                reserves = int.Parse(((Label)DL_1.Items[i].FindControl("Lbnumber")).Text);
                detailid = int.Parse(((Label)DL_1.Items[i].FindControl("Lb_detailid")).Text);
                //由原始的库存加
                sql = "update " + thetable + " set reserves=reserves" + operate + reserves;
                // For example, operate "-" with 3 items and detail id 7 gives "update T set
                // reserves=reserves-3 where id=7", where T is the line's table.
                sql = sql + " where id=" + detailid + "";
                OleDbCommand cmd = new OleDbCommand(sql, CnNews);
                cmd.ExecuteNonQuery();
            }
        }
        //更新订单信息
        protected void Update_Info(object src, System.EventArgs e)
        {
            int paystate = int.Parse(PayState.SelectedItem.Value);
            string replay = LbBizhu1.Text;
            /*更新订单信息开始*/
            double sendspeding = 0;
            // Whole numbers and decimals such as "12.5" are accepted here, while an empty box saves
            // a shipping cost of 0.
            if (IsDigital(SendExpense.Text.Trim()) || IsNumeric(SendExpense.Text.Trim()))
            {
                sendspeding = double.Parse(SendExpense.Text.Trim());//运费用户没有输入则为空
            }
            
            string sendway = Tb_SendWay.Text.Trim();
            // paystate and the shipping cost go into the text as numbers; sendway, replay and
            // order_id are positional parameters, bound in that order below.
            string sql = "update pa_orders set paystate=" + paystate + "";

            sql = sql + ",send_spending=" + sendspeding + ",sendway=?,replay=?";

            //更新订单信息
            sql = sql + " where order_id=?";
            CnNews.Open();
            OleDbCommand cmd = new OleDbCommand(sql, CnNews);
            cmd.Parameters.AddWithValue("@sendway", sendway);
            cmd.Parameters.AddWithValue("@replay", replay ?? "");
            cmd.Parameters.AddWithValue("@order_id", sOrderId ?? "");
            cmd.ExecuteNonQuery();
            //更新订单paystate 
            UpdatePrice(paystate); 
            CnNews.Close();
            Log mylog = new Log();
            mylog.Save(int.Parse(Request.Cookies["SiteId"].Value), 1, "edit", 1, sUserName,  "更新订单信息(订单号：" + sOrderId + ")"); Response.Write("<script type='text/javascript'>alert('修改成功!');location.href=location.href</script>");
            Response.End();
        }

        //更新订单的金额
        private void UpdatePrice(int paystate)
        {
            string mheet;
            double membermoney;
            int id;
            string state;
            string hsql;
            int i;
            string num;
            for (i = 0; i < DL_1.Items.Count; i++)
            {
                state = ((DropDownList)DL_1.Items[i].FindControl("PdState")).SelectedItem.Value;//订单状态                
                id = int.Parse(((Label)DL_1.Items[i].FindControl("Lb_id")).Text);//订单清单主键
                mheet = ((TextBox)DL_1.Items[i].FindControl("MPrice")).Text;
                num = ((Label)DL_1.Items[i].FindControl("Lbnumber")).Text;//原始数值
                // The edited price text becomes the new member_price: "8.50" stores 8.5, and text
                // that fails both checks, such as "abc", stores 0.
                if (IsDigital(mheet) || IsNumeric(mheet))
                {
                    membermoney = double.Parse(mheet);
                }
                else
                {
                    membermoney = 0;
                }
                hsql = "update pa_orderlist set member_price=" + membermoney + ",[state]=" + state + ",paystate=" + paystate + " where id=" + id + "";

                OleDbCommand cmd = new OleDbCommand(hsql, CnNews);
                cmd.ExecuteNonQuery();

            }
           
        }

        //绑定查看文本的链接
        protected void Data_Bound(Object sender, RepeaterItemEventArgs e)
        {
            // Header, footer and separator items don't contain these controls, so only data rows
            // are handled.
            if (e.Item.ItemType == ListItemType.Item || e.Item.ItemType == ListItemType.AlternatingItem)
            {
                DropDownList pdstate = (DropDownList)e.Item.FindControl("PdState");
                string stat = ((Label)e.Item.FindControl("Lb_state")).Text;
                // Selecting the stored state means UpdatePrice posts it back unchanged unless the
                // operator edits it.
                pdstate.SelectedIndex = pdstate.Items.IndexOf(pdstate.Items.FindByValue(stat));

            }

        }
        /****************下面是利用了Repeater的Data Binding的获取详细内容地址方法*************开始***/
        //取得信息内容的URL      
        protected string Get_DetailUrl(string thetable, string Id)
        {
            // The result is "" when thetable has no entry in pa_table or when that table has no
            // row with this Id. Only table names found in pa_table reach the second query.
            string url = "";
            int ifget = 0; //主要是判断注册数据是否有相应的数据
            string nsql = "select id from pa_table where thetable='" + thetable + "'";
            OleDbCommand cmdn = new OleDbCommand(nsql, CnNews);
            OleDbDataReader drn = cmdn.ExecuteReader();
            if (drn.Read())
            {
                ifget = 1;
            }
            drn.Close();
            if (ifget == 1)
            {
                string sql = "select top 1 id,site_id,lanmu_id,sublanmu_id from " + thetable + " where id=" + Id + "";
                cmdn = new OleDbCommand(sql, CnNews);
                drn = cmdn.ExecuteReader();
                if (drn.Read())
                {
                    //初始化url
                    InitializingUrl(int.Parse(drn["site_id"].ToString()));
                    url = GetRootUrl(drn["lanmu_id"].ToString(), drn["sublanmu_id"].ToString(), drn["id"].ToString());
                }
                drn.Close();
            }
            return url;
        }


        //根据上面而获取URL
        private string GetRootUrl(string lanmuid, string sublanmuid, string id)
        {
            // For example, DirPath "/shop/", lanmu 3, sublanmu 5 and id 9 give
            // "/shop/index.aspx?lanmuid=3&sublanmuid=5&id=9".
            return DirPath + "index.aspx?lanmuid=" + lanmuid + "&sublanmuid=" + sublanmuid + "&id=" + id + "";
        }

        private void InitializingUrl(int siteid)
        {
          //'取得域名
            this.DirPath = "/";
            string sql = "select [directory],[domain],[html] from pa_site where id=" +siteid;
            OleDbCommand cmd = new OleDbCommand(sql, CnNews);
            System.Data.OleDb.OleDbDataReader dr = cmd.ExecuteReader();
            if (dr.Read())
            {
                string sitedir = dr["directory"].ToString();
                string domain = dr["domain"].ToString();
                this.HtmlType = dr["html"].ToString();
                if (domain != "")
                {
                  this.DirPath = "http://" + domain.Replace("http://", "") + "/";
                }
                if (sitedir != "")
                {

                    if (domain == "")
                    {
                    this.DirPath = "/" + sitedir + "/";
                    }
                    else
                    {
                    this.DirPath = this.DirPath + sitedir + "/";
                    }
                   
                }
            }
            else
            {
                HtmlType = "0";
                this.DirPath = "";
                // An unknown site id ends the whole response at this point, with an alert and a
                // step back in the browser history.
                Response.Write("<script type='text/javascript'>alert('无效的siteid!');history.back();</script>");
                Response.End();
            }
            dr.Close();

        }

        //过滤SQL中的单引号
        private string ChkSql(string str)
        {
            if (string.IsNullOrEmpty(str))
            {
                return "";
            }
            // Each single quote is doubled, so "O'Neil" becomes "O''Neil".
            str = str.Replace("'", "''");
            str = str.Replace("\"", "\"");
            return str;
        }

        //判断是否为数字（可带一个小数点）
        private bool IsNumeric(string str)
        {
            if (string.IsNullOrEmpty(str))
            {
                return false;
            }
            string chars = "0123456789.";
            // Dots are counted by the drop in length when they are removed: for "1.2.3", 5 minus 3
            // gives 2, so the value is rejected. "12.5" is accepted, while signs and spaces are
            // not.
            if (str.Length - str.Replace(".", string.Empty).Length > 1)
            {
                return false;
            }
            for (int i = 0; i < str.Length; i++)
            {
                if (chars.IndexOf(str[i]) == -1)
                {
                    return false;
                }
            }
            return true;
        }

        //判断是否全部为数字
        private bool IsDigital(string str)
        {
            if (string.IsNullOrEmpty(str))
            {
                return false;
            }
            // Only the characters 0 to 9 pass, so "-5", "+5" and " 5" all return false.
            string chars = "0123456789";
            string lower = str.ToLower();
            for (int i = 0; i < lower.Length; i++)
            {
                if (chars.IndexOf(lower[i]) == -1)
                {
                    return false;
                }
            }
            return true;
        }
        
  
    }
}
