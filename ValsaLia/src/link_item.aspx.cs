/*
 * Lets a signed-in user list, edit, add and delete the items under one entry of pa_link for the
 * current site, then regenerates a script file for that entry. Page_Load checks login, reads the
 * site id from the SiteId cookie and the link id, type, target and name from the query string, and
 * ends the response unless the user is admin or owns that link. Each handler then opens the shared
 * connection, writes to pa_link_item, closes it, calls Build_File to rebuild /e/d/link_{id}.js
 * from link.aspx, saves a log entry and reloads the page through a script.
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

namespace ValsaLia
{
    public class link_item : System.Web.UI.Page
    {
        /// <summary>
        /// Repeats one template row per item; the handlers find Tb_name, Tb_image, Tb_url,
        /// Tb_xuhao, Lb_id and Delete inside each row by id.
        /// </summary>
        protected System.Web.UI.WebControls.DataList DL_1;
        protected System.Web.UI.WebControls.Label LblErr;
        protected System.Web.UI.WebControls.TextBox Add_name;
        protected System.Web.UI.WebControls.TextBox Add_image;
        protected System.Web.UI.WebControls.TextBox Add_url;
        protected System.Web.UI.WebControls.TextBox Add_xuhao;
        protected System.Web.UI.WebControls.DropDownList Add_link;
        //*******
        OleDbConnection mycon;
        string myUserName;
        string myname, target;
        string thetype;
        int siteid;
        int myid2;

        protected void Page_Load(object src, EventArgs e)
        {
            //是否登录验证
            Master_Valicate uc = new Master_Valicate();
            uc.Master_Check();
            myUserName = uc._UserName;
            siteid = int.Parse(Request.Cookies["SiteId"].Value);
            //id
            myid2 = int.Parse(Request.QueryString["id"]);
            thetype = Request.QueryString["thetype"];
            target = Request.QueryString["target"];
            // Encoded here so it can be placed in the query string given to Build_File; the log
            // entries use the raw query value instead.
            myname = Server.UrlEncode(Request.QueryString["name"]);

            //连接数据库
            Conn _com = new Conn();
            mycon = _com.OleDbConn();
            // 非admin只能管理自己的链接的内容项（与链接列表页相同）
            if (myUserName != "admin" && !IsOwnLink())
            {
                Response.End();
            }
            if ((!Page.IsPostBack))
            {
                // Lists items only when id is all digits; otherwise the response ends with nothing
                // shown.
                if (uf8(Request.QueryString["id"]))
                {
                    //打开数据库
                    mycon.Open();
                    //显示目录
                    showitem();
                    //关闭数据库
                    mycon.Close();
                }
                else
                {
                    Response.End();
                }
            }
            else
            {
                // Clears an earlier error so only a message set during this postback is shown.
                LblErr.Text = "";
            }
        }

        private bool IsOwnLink()
        {
            // OleDb binds each ? by position, so the parameters must be added in the order id,
            // site_id, username. The method returns true when at least one row matches.
            OleDbCommand cmd = new OleDbCommand("select count(id) from pa_link where id=? and site_id=? and username=?", mycon);
            cmd.Parameters.AddWithValue("@id", myid2);
            cmd.Parameters.AddWithValue("@site_id", siteid);
            cmd.Parameters.AddWithValue("@username", myUserName ?? "");
            mycon.Open();
            int count = Convert.ToInt32(cmd.ExecuteScalar());
            mycon.Close();
            return count > 0;
        }

        private void showitem()
        {
            OleDbDataAdapter dc1 = null;
            DataSet ds1 = null;
            string strsql1 = "";
            ds1 = new DataSet();
            // siteid and myid2 are ints, so concatenating them puts only digits into the SQL text.
            strsql1 = "select * from pa_link_item where site_id=" + siteid + " and link_id=" + myid2 + "";
            strsql1 = strsql1 + " order by xuhao";
            dc1 = new OleDbDataAdapter(strsql1, mycon);
            dc1.Fill(ds1, "tb");
            DL_1.DataSource = ds1.Tables["tb"].DefaultView;
            DL_1.DataBind();

            // Prefills the next sequence number; for example, three existing items give 4.
            Add_xuhao.Text = (ds1.Tables["tb"].Rows.Count + 1).ToString();
        }

        /// <summary>
        /// Returns true only when every character is an ASCII digit; "12" gives true, while "-1",
        /// "1.5", null and "" give false. Range is not checked, so a very long digit string passes
        /// here and int.Parse then throws an OverflowException.
        /// </summary>
        private bool uf8(string input)
        {
            if (string.IsNullOrEmpty(input))
            {
                return false;
            }
            string str = "0123456789";
            for (int i = 0; i < input.Length; i++)
            {
                if (str.IndexOf(input[i]) != -1) continue;
                else return false;
            }
            return true;
        }
        protected void Data_Update(object src, System.EventArgs e)
        {
            string name, url, image, xuhao;
            int act, xuhaoNum;
            OleDbCommand dc = null;
            mycon.Open();
            // Saves the rows one at a time. At the first row with an empty name or url it shows
            // the error and returns, which leaves earlier rows saved and skips the rebuild and the
            // log.
            for (int i = 0; i < DL_1.Items.Count; i++)
            {
                //标题
                name = uf1(((TextBox)DL_1.Items[i].FindControl("Tb_name")).Text.Trim());

                //图片
                image = uf1(((TextBox)DL_1.Items[i].FindControl("Tb_image")).Text.Trim());

                //链接
                url = uf1(((TextBox)DL_1.Items[i].FindControl("Tb_url")).Text.Trim());

                //序号
                xuhao = ((TextBox)DL_1.Items[i].FindControl("Tb_xuhao")).Text.Trim();
                act = int.Parse(((Label)DL_1.Items[i].FindControl("Lb_id")).Text);
                // A sequence number that is not all digits is saved as 0.
                if (uf8(xuhao))
                {
                    xuhaoNum = int.Parse(xuhao);
                }
                else
                {
                    xuhaoNum = 0;
                }

                if (name != "" && url != "")
                {
                    // The placeholders take title, image and url in that order, matching the
                    // parameters added below.
                    string strupdate = "update pa_link_item set [title]=?,[image]=?,[url]=?,xuhao=" + xuhaoNum + " where id=" + act + "";
                    dc = new OleDbCommand(strupdate, mycon);
                    dc.Parameters.AddWithValue("@title", name);
                    dc.Parameters.AddWithValue("@image", image);
                    dc.Parameters.AddWithValue("@url", url);
                    dc.ExecuteNonQuery();
                }
                else
                {
                    LblErr.Text = "<font color=#ff0000>错误：</font>链接名称和链接地址必须填写。";
                    mycon.Close();
                    return;
                }
            }

            mycon.Close();

            // Runs only after every row is saved, so the generated script reflects the new data.
            Build_Html _dep2 = new Build_Html();
            _dep2.Build_File("/e/aspx/link.aspx?id=" + myid2.ToString() + "&thetype=" + thetype + "&target=" + target + "&name=" + myname + "", "/e/d/link_" + myid2.ToString() + ".js");

            Log _mylog = new Log();
            _mylog.Save(int.Parse(Request.Cookies["SiteId"].Value), 1, "edit", 1, myUserName, "更新链接内容列表(所属链接：" + Request.QueryString["name"] + ")");

            // Reassigning location.href reloads the page with a fresh GET, which rebinds the list.
            // Response.End stops the rest of the page lifecycle.
            Response.Write("<script type='text/javascript'>alert('提交成功!');location.href=location.href</script>");
            Response.End();
        }
        protected void Data_Add(object sender, System.EventArgs e)
        {
            string name, url, image;
            int xuhao;
            //标题
            name = uf1(Add_name.Text.Trim());
            //链接
            url = uf1(Add_url.Text.Trim());

            //图片
            image = uf1(Add_image.Text.Trim());

            // A missing name or url stops the method before the connection is opened, so nothing
            // is written, rebuilt or logged.
            if (name == "" || url == "")
            {
                LblErr.Text = "<font color=#ff0000>错误：</font>链接名称和链街地址为必填项";
                return;
            }
            //序号
            if (uf8(Add_xuhao.Text.Trim()))
            {
                xuhao = int.Parse(Add_xuhao.Text.Trim());
            }
            else
            {
                xuhao = 0;
            }

            //写入数据库
            string strupdate = @"Insert into pa_link_item(site_id,link_id,[title],[image],[url],xuhao) values(" + siteid + "," + myid2 + ",?,?,?," + xuhao + ")";
            mycon.Open();
            OleDbCommand dc = new OleDbCommand(strupdate, mycon);
            dc.Parameters.AddWithValue("@title", name);
            dc.Parameters.AddWithValue("@image", image);
            dc.Parameters.AddWithValue("@url", url);
            dc.ExecuteNonQuery();
            mycon.Close();
            Build_Html _dep2 = new Build_Html();
            _dep2.Build_File("/e/aspx/link.aspx?id=" + myid2.ToString() + "&thetype=" + thetype + "&target=" + target + "&name=" + myname + "", "/e/d/link_" + myid2.ToString() + ".js");

            Log _mylog = new Log();
            _mylog.Save(int.Parse(Request.Cookies["SiteId"].Value), 1, "add", 1, myUserName, "增加链接内容项：" + name + "(所属链接：" + Request.QueryString["name"] + ")");

            Response.Write("<script type='text/javascript'>location.href=location.href</script>");
            Response.End();
        }
        protected void Data_Delete(object sender, DataListCommandEventArgs e)
        {
            int myid;
            // The item id is read from the Lb_id label in the row whose Delete button was clicked.
            myid = int.Parse(((System.Web.UI.WebControls.Label)e.Item.FindControl("Lb_id")).Text);
            //打开数据库
            string strupdate = "delete from pa_link_item where id=" + myid + "";

            OleDbCommand olecom = new OleDbCommand(strupdate, mycon);
            // Opens through the command's Connection, which is the shared mycon.
            olecom.Connection.Open();
            olecom.ExecuteNonQuery();
            olecom.Connection.Close();
            Build_Html _dep2 = new Build_Html();
            _dep2.Build_File("/e/aspx/link.aspx?id=" + myid2.ToString() + "&thetype=" + thetype + "&target=" + target + "&name=" + myname + "", "/e/d/link_" + myid2.ToString() + ".js");
            Log _mylog = new Log();
            _mylog.Save(int.Parse(Request.Cookies["SiteId"].Value), 1, "delete", 1, myUserName, "删除链接内容项(所属链接：" + Request.QueryString["name"] + ")");

            Response.Write("<script type='text/javascript'>location.href=location.href</script>");
            Response.End();
        }
        protected void Data_Bound(object sender, System.Web.UI.WebControls.DataListItemEventArgs e)
        {
            // Header, footer and separator rows are skipped, so the handler only looks for Delete
            // in data rows.
            if ((e.Item.ItemType == ListItemType.Item || e.Item.ItemType == ListItemType.AlternatingItem))
            {
                LinkButton Button1 = (LinkButton)(e.Item.FindControl("Delete"));
                // When confirm returns false the postback is cancelled, so Data_Delete runs only
                // after the user agrees.
                Button1.Attributes.Add("onclick", "return confirm('确定删除吗?');");
            }
        }
        //自定义函数
        //文字化处理
        private string uf1(string f1)
        {
            string fstr;
            // Null or empty input becomes "", so the callers' checks against "" cover both cases.
            if ((!string.IsNullOrEmpty(f1)))
            {
                f1 = f1.Replace("\"", "\"");
                fstr = f1;
            }
            else
            {
                fstr = "";
            }
            return fstr;
        }
    }
}
