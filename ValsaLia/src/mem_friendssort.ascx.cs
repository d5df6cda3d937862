/*
 * Lists, adds, edits and deletes the friend categories in pa_friends_sort that belong to the user
 * set through _UserName, one page at a time. On the first request it reads the member type's m_set
 * value, reads the page size from the XML file chosen by the "s" query value, and counts the rows
 * to build the page list. It then binds the current page. Page size, current page and page count
 * live in ViewState, so the paging handlers depend on that first load having run. The add, update
 * and delete handlers write a reload script and end the response, so the list is rebuilt by a
 * fresh first load.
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
using System.Xml;

namespace ValsaLia
{
	public class mem_friendssort : System.Web.UI.UserControl
	{
        private OleDbConnection valsalia3_connection;
        private OleDbCommand command;
        protected Repeater P1;
        protected DropDownList Dp_page;
        protected TextBox AddSort;
        protected Literal Lblrecordcount;
        protected Literal Lblcurrentpage;
        protected Literal LblpageCount;
        protected Label Lberror;
        protected LinkButton First;
        protected LinkButton Prev;
        protected LinkButton Next;
        protected LinkButton Last;
        protected int Items;
        private int MemberTypeID;
        private int PageSize;
        private string Pid;
        private string ValsaliaUserName;
        private string Sort;
        private string sql;
        private string File;
        /// <summary>
        /// The host sets these before Page_Load runs; a null user name is sent as an empty string,
        /// so every query then matches only rows whose owner is empty.
        /// </summary>
        public string _UserName { set { this.ValsaliaUserName = value; } }
        public int _MemberTypeId { set { this.MemberTypeID = value; } }

        protected void Page_Load(object sender, EventArgs e)
        {
            this.Items = 0;
            this.Pid = Request.QueryString["s"];
            // The site configuration file is picked by the "s" query value, e.g. s=3 gives
            // /e/incs/site_3.xml.
            File = "/e/incs/site_" + this.Pid + ".xml";
            Conn conn = new Conn();
            this.valsalia3_connection = conn.OleDbConn();
            // Only the first request loads data; on postback the repeater and dropdown come back
            // from view state and each handler opens the connection itself.
            if (!Page.IsPostBack)
            {
                this.ViewState["CurrentPage"] = 0;
                valsalia3_connection.Open();
                // Order matters: pageK must store the page size before readdate and Closed parse
                // it, and readdate must store PageCount before Closed reads it.
                sys_PageSize(MemberTypeID);
                pageK();
                readdate();
                Closed();
                valsalia3_connection.Close();
            }
            // The error text is cleared on every load; Data_Add runs after Page_Load, so a message
            // it sets still shows.
            this.Lberror.Text = "";
        }

        /// <summary>
        /// Binds one page of rows to P1 and sets the paging buttons. Example: page size 10 and
        /// current page 2 give start 20, so Fill skips 20 rows and keeps up to 10, ordered by xuhao
        /// then newest id.
        /// </summary>
        private void Closed() {
            int Cpage;
            PageSize = int.Parse(this.ViewState["PageSzie"].ToString());
            int start = (int)this.ViewState["CurrentPage"] * PageSize;
            sql = "select * from pa_friends_sort where owner=? order by xuhao,id desc";
            command = new OleDbCommand(sql, valsalia3_connection);
            command.Parameters.AddWithValue("?", this.ValsaliaUserName ?? "");
            DataSet pcTest = new DataSet();
            OleDbDataAdapter pcAdapter = new OleDbDataAdapter(command);
            pcAdapter.Fill(pcTest, start, PageSize, "table1");
            this.P1.DataSource = pcTest.Tables["table1"].DefaultView;
            this.P1.DataBind();
            Cpage = (int)this.ViewState["CurrentPage"];
            int Pagecount = (int)this.ViewState["PageCount"];
            First.Enabled = true;
            this.Prev.Enabled = true;
            this.Next.Enabled = true;
            this.Last.Enabled = true;
            // With zero pages or a single page, both checks hold, so all four buttons end up
            // disabled.
            if (Cpage >= Pagecount - 1)
            {
                this.Next.Enabled = false;
                this.Last.Enabled = false;
            }
            if (Cpage <= 0)
            {
                this.First.Enabled = false;
                this.Prev.Enabled = false;
            }
            this.Lblcurrentpage.Text = (Cpage + 1).ToString();
        }
        #region
        /// <summary>
        /// Counts the owner's rows and rounds up to a page count, e.g. 23 rows at size 10 give 3
        /// pages. Zero rows give 0 pages and an empty dropdown.
        /// </summary>
        private void readdate()
        {
            int i;
            int Pagecount;
            OleDbDataReader dr;
            PageSize = int.Parse(this.ViewState["PageSzie"].ToString());
            sql = "select count(id) as co from pa_friends_sort where owner=?";
            command = new OleDbCommand(sql, valsalia3_connection);
            command.Parameters.AddWithValue("?", this.ValsaliaUserName ?? "");
            dr = command.ExecuteReader();
            if (dr.Read())
            {
                i = int.Parse(dr["co"].ToString());
            }
            else
                i = 0;
            dr.Close();
            if (i % PageSize == 0)
                Pagecount = i / PageSize;
            else
                Pagecount = i / PageSize + 1;
            Dp_page.Items.Clear();
            // Dropdown values are 1-based page numbers; Page_select and Page_change convert them
            // to and from the 0-based CurrentPage.
            for (int p = 1; p <= Pagecount; p++)
            {
                Dp_page.Items.Add(p.ToString());
            }
            this.ViewState["PageCount"] = Pagecount;
            this.ViewState["RecordCount"] = i;
            Lblrecordcount.Text = i.ToString();
            LblpageCount.Text = Pagecount.ToString();
        }

        #endregion
        #region
        /// <summary>
        /// Inserts a category with xuhao set to the shown record count plus one, e.g. 5 rows give
        /// 6, so the new row sorts after rows numbered 1 to 5.
        /// </summary>
        protected void Data_Add(object src, EventArgs e)
        {
            string FriendSort;
            int i;
            FriendSort = this.AddSort.Text.Trim();
            i = int.Parse(Lblrecordcount.Text) + 1;
            // An empty name only sets the error label; nothing is written to the database.
            if (FriendSort == "")
            {
                this.Lberror.Text = "请输入分类名称";
                return;
            }
            valsalia3_connection.Open();
            sql = "insert into pa_friends_sort(owner,sort_name,xuhao) values(?,?," + i + ")";
            command = new OleDbCommand(sql, valsalia3_connection);
            command.Parameters.AddWithValue("?", this.ValsaliaUserName ?? "");
            command.Parameters.AddWithValue("?", FriendSort);
            command.ExecuteNonQuery();
            this.valsalia3_connection.Close();
            this.Lberror.Text = "";
            // Reloading the page with a GET makes IsPostBack false, so Page_Load recounts and
            // rebinds the list.
            Response.Write("<script type='text/javascript'>location.href=location.href</script>");
            Response.End();
        }
        #endregion
        #region
        /// <summary>
        /// CommandName here is the repeater item index, not the database id. The row id is read
        /// from the item's lb_id label, and the new name and order come from that item's text
        /// boxes.
        /// </summary>
        protected void Data_Update(object sender, CommandEventArgs e)
        {
            int id;
            Label lb_id;
            TextBox tb_fsort, tb_xuhao;
            int xuhao;
            string sort_name;
            bool RecordStatus;
            id = int.Parse(e.CommandName);
            lb_id = (Label)P1.Items[id].FindControl("lb_id");
            tb_fsort = (TextBox)P1.Items[id].FindControl("tb_sort");
            tb_xuhao = (TextBox)P1.Items[id].FindControl("tb_xuhao");
            xuhao = 0;
            int SortID = int.Parse(lb_id.Text);
            sort_name = tb_fsort.Text.Trim();
            // RecordStatus is true when the order text is not an integer; xuhao then stays 0, e.g.
            // "abc" stores 0.
            RecordStatus = !IsNum(tb_xuhao.Text.Trim());
            if (!RecordStatus)
            {
                xuhao = int.Parse(tb_xuhao.Text.Trim());
            }
            this.valsalia3_connection.Open();
            // The parameters are positional, so sort_name must be added before owner to match the
            // order of the two placeholders.
            sql = "update pa_friends_sort set sort_name=?,xuhao=" + xuhao + " where id=" + SortID + " and owner=?";
            command = new OleDbCommand(sql, valsalia3_connection);
            command.Parameters.AddWithValue("?", sort_name);
            command.Parameters.AddWithValue("?", this.ValsaliaUserName ?? "");
            command.ExecuteNonQuery();
            valsalia3_connection.Close();
            this.Response.Write("<script language=javascript>alert('更新成功!');location.href=location.href</script>");
            this.Response.End();
        }
        #endregion
        #region
        /// <summary>
        /// Unlike Data_Update, CommandName here carries the database id itself. The owner condition
        /// limits the delete to the current user's rows.
        /// </summary>
        protected void Data_Delete(object src, CommandEventArgs e)
        {
            int intID;
            intID = int.Parse(e.CommandName);
            sql = "delete from pa_friends_sort where id=" + intID + " and owner=?";
            this.valsalia3_connection.Open();
            command = new OleDbCommand(sql, valsalia3_connection);
            command.Parameters.AddWithValue("?", this.ValsaliaUserName ?? "");
            command.ExecuteNonQuery();
            this.valsalia3_connection.Close();
            this.Response.Write("<script>location.href=location.href</script>");
            this.Response.End();
        }
        #endregion
        #region
        /// <summary>
        /// Example: Pid "3" and Type "x" give "index.aspx?s=3&amp;type=x"; the values are inserted
        /// without URL encoding.
        /// </summary>
        protected string Get_Url(string Type)
        {
            string url;
            url = "index.aspx?s=" + Pid + "&type=" + Type;
            return url;
        }
        #endregion
        #region
        /// <summary>
        /// Same as the one-argument form, with "&amp;detailid=" and the id appended.
        /// </summary>
        protected string Get_Url(string Type, string DetailId)
        {
            string[] url;
            url = new string[6];
            url[0] = "index.aspx?s=";
            url[1] = Pid;
            url[2] = "&type=";
            url[3] = Type;
            url[4] = "&detailid=";
            url[5] = DetailId;
            return string.Concat(url);
        }
        #endregion
        #region
        /// <summary>
        /// Moves the 0-based page index without clamping it. The index stays in range because
        /// Closed disables First/Prev on the first page and Next/Last on the last.
        /// </summary>
        protected void Page_change(object src, CommandEventArgs e)
        {
            int PcIndex;
            int PcPagecount;
            PcIndex = (int)this.ViewState["CurrentPage"];
            PcPagecount = (int)this.ViewState["PageCount"];
            string EnmuCommandName;
            EnmuCommandName = e.CommandName;
            switch (EnmuCommandName)
            {
                case "Next":
                    PcIndex += 1;
                    break;
                case "Last":
                    PcIndex = PcPagecount - 1;
                    break;
                case "First":
                    PcIndex = 0;
                    break;
                case "Prev":
                    PcIndex -= 1;
                    break;
                default:
                    break;
            }
            // Keeps the dropdown in step with the new page by finding the item whose value is the
            // 1-based page number.
            Dp_page.SelectedIndex = Dp_page.Items.IndexOf(Dp_page.Items.FindByValue((PcIndex + 1).ToString()));
            this.ViewState["CurrentPage"] = PcIndex;
            valsalia3_connection.Open();
            Closed();
            valsalia3_connection.Close();
        }
        #endregion
        #region
        /// <summary>
        /// Converts the chosen 1-based page number to the 0-based index that Closed uses.
        /// </summary>
        protected void Page_select(object src, EventArgs e)
        {
            int PcIndex;
            PcIndex = int.Parse(Dp_page.SelectedItem.Value) - 1;
            this.ViewState["CurrentPage"] = PcIndex;
            valsalia3_connection.Open();
            Closed();
            this.valsalia3_connection.Close();
        }
        #endregion
        #region
        /// <summary>
        /// Stores the m_set value of the given member type in Sort, or an empty string when no row
        /// matches. Needs the connection to be open already.
        /// </summary>
        private void sys_PageSize(int TypeID)
        {
            OleDbDataReader dr;
            sql = "select top 1 m_set from pa_member_type where id=" + TypeID + " order by id";
            OleDbCommand typeCommand = new OleDbCommand(sql, valsalia3_connection);
            dr = typeCommand.ExecuteReader();
            if (dr.Read())
            {
                this.Sort = dr["m_set"].ToString();
            }
            else {
                this.Sort = "";
            }
            dr.Close();
        }
        #endregion

        #region


        /// <summary>
        /// Reads the PageSize text from the site XML into ViewState key "PageSzie", which Closed
        /// and readdate parse as an int. A missing node leaves xmlelem null and throws.
        /// </summary>
        private void pageK()
        {
            XmlDocument xmldoc;
            XmlNode xmlnode;
            XmlElement xmlelem = null;
            xmldoc = new XmlDocument();
            // With no resolver, external DTDs and entities referenced by the file are not fetched.
            xmldoc.XmlResolver = null;
            xmldoc.Load(Server.MapPath(File));
            xmlnode = xmldoc.SelectSingleNode("ValsaLiaConfig/Member/PageSize");
            xmlelem = (XmlElement)xmlnode;
            this.ViewState["PageSzie"] = xmlelem.InnerText;
        }
        #endregion
        #region
        /// <summary>
        /// Adds a confirm prompt to the Delete button of each data row and counts those rows in
        /// Items; header and footer items are skipped.
        /// </summary>
        protected void P1_Bound(object src, RepeaterItemEventArgs e)
        {
            LinkButton Lb_Delete;
            if (e.Item.ItemType == ListItemType.Item || e.Item.ItemType == ListItemType.AlternatingItem)
            {
                Lb_Delete = (LinkButton)(e.Item.FindControl("Delete"));
                Lb_Delete.Attributes.Add("onclick", "return confirm('确定删除吗?');");
                this.Items += 1;
            }
        }
        #endregion
        #region
        /// <summary>
        /// Returns true only for non-empty text that int.TryParse accepts: "12" is true, while
        /// "1.5" and "" are false.
        /// </summary>
        private bool IsNum(string stringtoCheck)
        {
            bool returni;
            int IntValue;
            if (string.IsNullOrEmpty(stringtoCheck))
            {
                returni = false;
            }
            else
            {
                if (!(int.TryParse(stringtoCheck,out IntValue)))
                {
                    returni = false;
                }
                else
                {
                    returni = true;
                }
            }
            return returni;
        }
        #endregion
    }
}
