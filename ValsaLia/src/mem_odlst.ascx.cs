/*
 * Shows one order's line items for a member, totals them with shipping, and lets the member change
 * quantities, delete lines or pay from their account balance. On the first request Page_Load opens
 * the OleDb connection, resolves the site's base URL, binds the repeater, fills the total labels
 * and reads the balance, then closes the connection. The delete and update handlers reopen the
 * connection, write one row, and reload the page through script followed by Response.End. Paying
 * reads the totals back from Lb_All and Lb_Point, so those labels must still carry the values
 * Get_Sub_Total wrote on the first request. Every query reuses the shared sql field.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

namespace ValsaLia
{
    public class mem_odlst : System.Web.UI.UserControl
    {
        /// <summary>
        /// Created anew on every load; each handler opens it before querying and closes it
        /// afterwards.
        /// </summary>
        OleDbConnection sqlConn;
        protected System.Web.UI.WebControls.Repeater P1;
        protected System.Web.UI.WebControls.Label Lb_send;
        protected System.Web.UI.WebControls.Label Lb_sendway;
        protected System.Web.UI.WebControls.Label Lb_All;

        protected System.Web.UI.WebControls.Label Lb_Empty;
        protected System.Web.UI.WebControls.Label Lb_Point;
        protected System.Web.UI.WebControls.Label Lb_Tj;
        //当前登录用户帐户余额
        protected string Fnc_Ky;
        /// <summary>
        /// Goods total plus shipping, formatted as a string by Get_Sub_Total; Lb_All shows the same
        /// value.
        /// </summary>
        protected string Total_Amount;
        protected string PayState;
        protected string SendState;
        //标记行号	
        protected int ItemIndex;

        private string _userName;

        /// <summary>
        /// Write-only; the host must set it before Page_Load, because the balance lookup and the
        /// payment both key on this name.
        /// </summary>
        public string _UserName
        {
            set { _userName = value; }
        }

        private string SiteParentUrl;
        private string siteHtml;
        private string DetailId;
        /// <summary>
        /// Shared by every query method; each method overwrites it before building its command.
        /// </summary>
        private string sql;
        private int _Site_ID;

        protected void Page_Load(object sender, System.EventArgs e)
        {
            Conn conn = new Conn();
            sqlConn = conn.OleDbConn();
            ItemIndex = 0;

            DetailId = Request.QueryString["detailid"];
            // int.Parse throws when "s" is missing or is not an integer.
            _Site_ID = int.Parse(Request.QueryString["s"]);

            // Runs on every request, postbacks included; any non-digit order id sends the browser
            // back, and Response.End stops the rest of the page.
            if (IsNumeric(DetailId) == false)
            {
                Response.Write("<script>history.back()</script>");
                Response.End();
            }

            //初始化页面
            if (!this.Page.IsPostBack)
            {
                sqlConn.Open();
                // Runs before binding so that SiteParentUrl is already set for any Get_DetailUrl
                // call made while the repeater binds.
                GetSiteParentUrl(_Site_ID);
                Db_DataBind();
                // May delete an empty order and end the response, in which case the balance below
                // is never read.
                Get_Sub_Total();
                Fnc_Ky = Get_Member_Ky(_userName).ToString();
                sqlConn.Close();
            }
        }
        //绑定数据
        void Db_DataBind()
        {
            // Adds per-row products for the template, e.g. sendpoint 5 and num 3 give
            // count_sendpoint 15; rows are listed newest id first.
            sql = "select *,(sendpoint*num) as count_sendpoint,(member_price*num) as tj from pa_orderlist where order_id='" + DetailId + "' order by id desc";

            OleDbDataAdapter objCommand = new OleDbDataAdapter(sql, sqlConn);
            DataSet objDataSet = new DataSet();
            objCommand.Fill(objDataSet, "orderlist");
            P1.DataSource = objDataSet.Tables["orderlist"].DefaultView;
            P1.DataBind();
        }
        //订单总额
        void Get_Sub_Total()
        {
            // Sums only lines with state >= 0. With lines of 2 × 10 and 1 × 5, Tj is 25; with no
            // matching lines SUM yields null, which reads back as an empty string.
            bool isEmpty = false;
            double Tj_Price;
            int send_spending;

            Tj_Price = double.Parse("0");
            send_spending = 0;

            //订单商品价格
            sql = "select sum(num*member_price) as Tj,sum(sendpoint*num) as Tj_Point "
                + " from pa_orderlist where order_id='" + DetailId + "' and state>=0";
            OleDbCommand objCommand = new OleDbCommand(sql, sqlConn);
            OleDbDataReader objRead = objCommand.ExecuteReader();

            if (objRead.Read() == true)
            {
                // An empty Tj means no counted lines, which takes the else branch and marks the
                // order as empty.
                if (objRead["Tj"].ToString() != "")
                {
                    Lb_Empty.Visible = false;
                    Tj_Price = double.Parse(objRead["Tj"].ToString());
                    Lb_Point.Text = objRead["Tj_Point"].ToString();
                }
                else
                {
                    Lb_Point.Text = "0";
                    //订单中没有商品
                    Lb_Empty.Visible = true;
                    isEmpty = true;
                }
            }
            objRead.Close();

            // An order with no counted lines loses its header row, and the member is redirected to
            // the order list.
            if (isEmpty == true)
            {
                sql = "delete from pa_orders where order_id='" + DetailId + "'";
                OleDbCommand cmd = new OleDbCommand(sql, sqlConn);
                cmd.ExecuteNonQuery();
                sqlConn.Close();
                Response.Write("<script type='text/javascript'>location.href='" + Get_Url("mem_odidx") + "'</script>");
                Response.End();
            }

            // If no header row exists, shipping stays 0 and PayState and SendState stay null.
            sql = "select sendway,send_spending,paystate,sendstate from pa_orders where order_id='" + DetailId + "'";

            objCommand = new OleDbCommand(sql, sqlConn);
            objRead = objCommand.ExecuteReader();
            if (objRead.Read() == true)
            {
                // int.Parse throws if send_spending holds a value that is not a whole number.
                send_spending = int.Parse(objRead["send_spending"].ToString());

                Lb_sendway.Text = objRead["sendway"].ToString();

                PayState = objRead["paystate"].ToString();

                SendState = objRead["sendstate"].ToString();
            }
            objRead.Close();

            Lb_send.Text = send_spending.ToString();
            Lb_Tj.Text = Tj_Price.ToString();
            // E.g. goods 25 plus shipping 8 gives 33, which is also what Pay_Order later charges.
            Total_Amount = (Tj_Price + send_spending).ToString();
            Lb_All.Text = Total_Amount;
        }
        //获取可用字段
        protected string Get_Field(string Table, string Field, string DetailId)
        {
            // Returns the value of Field for row DetailId, but only when both names pass
            // IsSafeName, the id passes IsNumber and Table is listed in pa_table.
            string fieldvalue = "";

            int checkIsSys = 1;
            if (IsSafeName(Table) && IsSafeName(Field) && IsNumber(DetailId))
            {
                sql = "select id from pa_table where thetable='" + Table + "'";

                OleDbCommand m = new OleDbCommand(sql, sqlConn);
                OleDbDataReader objRead;
                objRead = m.ExecuteReader();
                if (objRead.Read() == false)
                {
                    checkIsSys = 0;
                }
                objRead.Close();

                if (checkIsSys == 1)
                {
                    sql = string.Concat(new string[] { "select ", Field, " from ", Table, " where id=", DetailId });
                    m = new OleDbCommand(sql, sqlConn);
                    objRead = m.ExecuteReader();
                    if (objRead.Read() != false)
                    {
                        fieldvalue = objRead[Field].ToString();
                        objRead.Close();
                        // A found row returns here directly, so an empty title_pic from an
                        // existing row is returned empty; the placeholder image below applies only
                        // when no row was read.
                        return fieldvalue;
                    }
                    objRead.Close();
                }
            }

            if (Field == "title_pic" && fieldvalue == "")
            {
                fieldvalue = "/e/images/noimage.gif";
            }

            return fieldvalue;
        }
        //判断订单是否已确定
        bool Check_MyTrue(string Selfset)
        {
            bool Bl;
            if (Selfset == "1")
            {
                Bl = true;
            }
            else
            {
                Bl = false;
            }

            return Bl;
        }
        /// <summary>
        /// Runs for each repeater item; header, footer and separator items are skipped. The item
        /// template must contain Delete, Edit and Lb_Paystate controls, or the casts and .Text
        /// reads fail.
        /// </summary>
        protected void P1_Bound(object src, System.Web.UI.WebControls.RepeaterItemEventArgs e)
        {

            LinkButton myDelete;
            LinkButton myEdit;

            if (e.Item.ItemType == ListItemType.Item || e.Item.ItemType == ListItemType.AlternatingItem)
            {
                //修改删除按钮权限处理
                myDelete = (LinkButton)e.Item.FindControl("Delete");
                myEdit = (LinkButton)e.Item.FindControl("Edit");
                Label myPay = (Label)e.Item.FindControl("Lb_Paystate");
                string myPayStr = myPay.Text;
                // Lines whose pay state is "1" get both buttons disabled; all others get a browser
                // confirm before the delete posts back.
                if (myPayStr != "1")
                {
                    myDelete.Attributes.Add("onclick", "return confirm('确定删除吗?');");

                }
                else
                {
                    myDelete.Enabled = false;
                    myEdit.Enabled = false;
                }
                //处理简单的行号计算
                ItemIndex = ItemIndex + 1;
            }
        }
        //数据处理
        protected void Data_Delete(object sender, System.Web.UI.WebControls.CommandEventArgs e)
        {
            // CommandName carries the database id of the order line; int.Parse throws if it does
            // not hold an integer.
            int id = int.Parse(e.CommandName);
            sqlConn.Open();
            sql = "delete from pa_orderlist where id=" + id;
            OleDbCommand cmd = new OleDbCommand(sql, sqlConn);
            cmd.ExecuteNonQuery();
            sqlConn.Close();
            // Reassigning location.href reloads the page, so the list and totals are rebuilt from
            // the changed data.
            Response.Write("<script type='text/javascript'>location.href=location.href</script>");
            Response.End();
        }
        protected void Data_Update(object sender, System.Web.UI.WebControls.CommandEventArgs e)
        {
            int num = 1; //订购数量
            // Here CommandName is the repeater item index, not a database id; the row id comes
            // from the Lb_Id label inside that item.
            int id = int.Parse(e.CommandName);
            Label Lb_Id = (Label)P1.Items[id].FindControl("Lb_Id");
            Label Lb_Price = (Label)P1.Items[id].FindControl("Lb_MPrice");
            TextBox Tb_Num = (TextBox)P1.Items[id].FindControl("Tb_Num");
            // IsNumber accepts any int, including zero and negatives; text that does not parse
            // leaves the quantity at 1.
            if (IsNumber(Tb_Num.Text) != false)
            {
                num = int.Parse(Tb_Num.Text);
            }

            double price = double.Parse(Lb_Price.Text);
            int sub_Id = int.Parse(Lb_Id.Text);

            sqlConn.Open();

            sql = "update pa_orderlist set num=" + num + " where id=" + sub_Id;

            OleDbCommand cmd = new OleDbCommand(sql, sqlConn);
            cmd.ExecuteNonQuery();

            sqlConn.Close();

            Response.Write("<script type='text/javascript'>location.href=location.href</script>");
            Response.End();
        }
        //判断订单是否删除
        protected string Get_PdState(string State)
        {

            string iState;
            string rState;

            iState = State;
            if (iState != null)
            {
                if (iState == "0")
                {
                    rState = "待确定";
                }
                else if (iState == "1")
                {
                    rState = "正常";
                }
                else
                {
                    rState = "<span style='color:#ff0000'>缺货</span>";
                }
            }
            else
            {
                rState = "<span style='color:#ff0000'>缺货</span>";
            }

            return rState;
        }
        //开通订单
        protected void Pay_Order(object sender, System.EventArgs e)
        {
            double Total_Amounts;
            // Reads the total from the label filled on the first request, so the amount charged is
            // the one the member saw.
            Total_Amounts = double.Parse(Lb_All.Text);
            sqlConn.Open();
            //更新帐户
            Update_Member_Ky(Total_Amounts, _userName);
            //更新订单表paystate
            UpdateOrderForm(_userName, DetailId);
            // Normally not reached, because UpdateOrderForm closes the connection and ends the
            // response itself.
            sqlConn.Close();
        }

        //获取帐户余额
        double Get_Member_Ky(string UserName)
        {
            // Returns 0 when no member row matches; a null name is sent as an empty string.
            double Member_Ky;
            sql = "select fnc_ky from pa_member where username=?";

            OleDbCommand objCommand = new OleDbCommand(sql, sqlConn);
            objCommand.Parameters.AddWithValue("@username", UserName ?? "");
            OleDbDataReader objRead;
            objRead = objCommand.ExecuteReader();
            if (objRead.Read() != false)
            {
                Member_Ky = double.Parse(objRead["fnc_ky"].ToString());
            }
            else
            {
                Member_Ky = 0;
            }
            objRead.Close();

            return Member_Ky;

        }

        //更新余额
        void Update_Member_Ky(double Price, string p_Name)
        {
            // E.g. a balance of 30 against a price of 33 is refused with an alert and a reload;
            // with a balance of 40 the charge goes ahead and the balance drops to 7.
            double Ky;
            double KRs; //扣融赠积分数量

            Ky = Get_Member_Ky(p_Name);

            //拒绝开通 余额不足
            if (Price > Ky)
            {
                Response.Write("<script type='text/javascript'>alert('扣款失败,帐户可用金额不足!');location.href=location.href</script>");
                Response.End();
                return;
            }

            // The price is added to fnc_xf, and its negation is added to fnc_ky, so the available
            // balance drops by the price.
            sql = "update pa_member set fnc_xf=fnc_xf+" + Price + ",fnc_ky=fnc_ky+" + Price * -1
                 + " where username=?";

            OleDbCommand objCommand = new OleDbCommand(sql, sqlConn);
            objCommand.Parameters.AddWithValue("@username", p_Name ?? "");
            objCommand.ExecuteNonQuery();

            // Records the charge in pa_fnc_list as type 1 with act 'k'; the single ? placeholder
            // is bound by position to the username.
            sql = "insert into pa_fnc_list(site_id,thetype,username,act,amount,detail,beizhu) values("
                 + _Site_ID + ",1,?,'k'," + Price
                 + ",'开通订单','订单号：" + DetailId + "')";

            objCommand = new OleDbCommand(sql, sqlConn);
            objCommand.Parameters.AddWithValue("@username", p_Name ?? "");
            objCommand.ExecuteNonQuery();

            // The points total comes from Lb_Point, which Get_Sub_Total set to the summed
            // sendpoint × num.
            KRs = double.Parse(Lb_Point.Text);

            // Only a positive points total adds to point_ky and point_fk and writes a type 2, act
            // 'f' ledger row.
            if (KRs > 0)
            {
                sql = "update pa_member set point_ky=point_ky+" + KRs
                      + ",point_fk=point_fk+" + KRs
                      + " where username=?";

                objCommand = new OleDbCommand(sql, sqlConn);
                objCommand.Parameters.AddWithValue("@username", p_Name ?? "");
                objCommand.ExecuteNonQuery();

                sql = "insert into pa_fnc_list(site_id,thetype,username,act,amount,detail,beizhu) values("
                     + _Site_ID + ",2,?,'f'," + KRs
                     + ",'开通订单赠送积分','订单号：" + DetailId + "')";

                objCommand = new OleDbCommand(sql, sqlConn);
                objCommand.Parameters.AddWithValue("@username", p_Name ?? "");
                objCommand.ExecuteNonQuery();
            }
        }

        //更新订单状态
        void UpdateOrderForm(string p_Name, string o_Id)
        {
            //更新订单
            sql = "update pa_orders set paystate=1 where username=? and order_id='" + o_Id + "'";

            OleDbCommand ordersCommand = new OleDbCommand(sql, sqlConn);
            ordersCommand.Parameters.AddWithValue("@username", p_Name ?? "");
            ordersCommand.ExecuteNonQuery();

            sql = "update pa_orderlist set paystate=1,state=1 where order_id='" + o_Id + "'";

            OleDbCommand listCommand = new OleDbCommand(sql, sqlConn);
            listCommand.ExecuteNonQuery();

            // Closes the connection here because Response.End below stops the caller before its
            // own Close.
            sqlConn.Close();

            Response.Write("<script type='text/javascript'>alert('支付成功!');location.href='" + Get_Url("mem_odidx") + "'</script>");
            Response.End();
        }

        //修改链接地址
        protected string Get_Url(string Type)
        {
            string _GoUrl;

            // E.g. site 3 and type "mem_odidx" give "index.aspx?s=3&type=mem_odidx", a path
            // relative to the current page.
            _GoUrl = string.Concat(new object[] { "index.aspx?s=", _Site_ID, "&type=", Type });

            return _GoUrl;
        }

        //发表留言时获取详细页url
        protected string Get_DetailUrl(string thetable, string Id)
        {
            // Returns an empty string when the table is not listed in pa_table, when Id is not an
            // int, or when no row has that id.
            string _detailurl = "";
            int recordCount = 0;

            sql = "select id from pa_table where thetable=?";

            OleDbCommand m = new OleDbCommand(sql, sqlConn);
            m.Parameters.AddWithValue("@thetable", thetable ?? "");
            OleDbDataReader objRead;
            objRead = m.ExecuteReader();
            if (objRead.Read() != false)
            {
                recordCount = 1;
            }
            objRead.Close();

            if (recordCount == 1 && IsNumber(Id))
            {
                sql = "select top 1 id,site_id,lanmu_id,sublanmu_id from " + thetable + " where id=" + Id;

                m = new OleDbCommand(sql, sqlConn);
                objRead = m.ExecuteReader();
                if (objRead.Read() != false)
                {
                    _detailurl = Get_Detail_Done(SiteParentUrl, objRead["lanmu_id"].ToString(), objRead["sublanmu_id"].ToString(), objRead["id"].ToString());
                }
                objRead.Close();
            }

            return _detailurl;

        }

        //重组链接
        string Get_Detail_Done(string SiteParentUrl, string _lanmuid, string _sublanmuid, string _id)
        {
            string _ReUrl;
            string[] Url;

            // E.g. base "/shop/", lanmu 2, sublanmu 5 and id 10 give
            // "/shop/index.aspx?lanmuid=2&sublanmuid=5&id=10".
            Url = new string[] { SiteParentUrl, "index.aspx?lanmuid=", _lanmuid, "&sublanmuid=", _sublanmuid, "&id=", _id };
            _ReUrl = string.Concat(Url);

            return _ReUrl;
        }

        //获取父级url
        void GetSiteParentUrl(int s)
        {
            OleDbDataReader objRead;
            string sitedir;
            string parseurl;

            SiteParentUrl = "/";

            sql = "select [directory],[domain],[html] from pa_site where id=" + s;

            OleDbCommand m = new OleDbCommand(sql, sqlConn);
            objRead = m.ExecuteReader();
            if (objRead.Read() != false)
            {
                sitedir = objRead["directory"].ToString();
                parseurl = objRead["domain"].ToString();
                siteHtml = objRead["html"].ToString();

                if (parseurl != "")
                {
                    SiteParentUrl = "http://" + parseurl.Replace("http://", "") + "/";
                }

                if (sitedir != "")
                {
                    if (parseurl == "")
                    {
                        SiteParentUrl = "/" + sitedir + "/";
                    }
                    else
                    {
                        SiteParentUrl = SiteParentUrl + sitedir + "/";
                    }
                }
            }
            else
            {
                // An unknown site id alerts, closes the window and ends the response.
                siteHtml = "0";
                SiteParentUrl = "";
                Response.Write("<script type='text/javascript'>alert('无效的siteid!');window.close();</script>");
                Response.End();
            }
            objRead.Close();
        }

        /// <summary>
        /// True only for a non-empty string made entirely of letters a to z in either case, digits
        /// and underscore.
        /// </summary>
        bool IsSafeName(String UserName)
        {
            String MyChars;
            String UN;
            int i;
            bool Bl;
            if (string.IsNullOrEmpty(UserName))
            {
                Bl = false;
                return Bl;
            }
            //定义所有可以使用的字母
            MyChars = "abcdefghijklmnopqrstuvwxyz0123456789_";
            UN = UserName.ToLower();
            for (i = 0; i < UN.Length; i++)
            {
                if (MyChars.IndexOf(UN[i]) == -1)
                {
                    Bl = false;
                    return Bl;
                }
            }

            Bl = true;
            return Bl;
        }

        //判断字符串是否为数字
        private bool IsNumber(string MyString)
        {
            bool flag;
            if (string.IsNullOrEmpty(MyString))
            {
                flag = false;
                return flag;
            }
            int result;
            if (int.TryParse(MyString, out result))
            {
                flag = true;
            }
            else
            {
                flag = false;
            }
            return flag;
        }

        //是否为正整个数
        private bool IsNumeric(String sString)
        {
            bool ISNum;
            bool numCharBl;
            String NumChar;
            int Len;
            int i;
            if (string.IsNullOrEmpty(sString))
            {
                ISNum = false;
                return ISNum;
            }
            NumChar = "1234567890";
            Len = sString.Length;
            for (i = 0; i < Len; i++)
            {
                numCharBl = NumChar.IndexOf(sString[i]) != -1 ? true : false;
                if (numCharBl == false)
                {
                    ISNum = false;
                    return ISNum;
                }

            }
            ISNum = true;
            return ISNum;
        }
    }
}
