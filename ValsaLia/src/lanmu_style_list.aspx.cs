/*
 * An admin page that lists, adds, edits and deletes rows of pa_style for the site named by the
 * SiteId cookie. It keeps nav styles and module styles apart by the "type" query value. Page_Load
 * checks the admin login and builds the connection. On first load it binds the Repeater through
 * List_Bind, and each bound row triggers Data_Bound, which fills that row's dropdown through
 * Get_Used. On postback it opens the connection and dispatches on the form field "act" to delete,
 * pdelete or update. Those handlers, like the Data_Add button handler, write a log entry and end
 * the response with a script that reloads the page.
 */
using System;
using System.Data;
using System.Configuration;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Data.OleDb;
using ValsaLia;
namespace ValsaLia
{
public class lanmu_style_list : System.Web.UI.Page
{
    protected Repeater DL_1;
    protected Label LblErr;
    protected TextBox Add_Name;
    protected TextBox Add_xuhao;
    private OleDbConnection conn;
    protected string Thetype;
    protected string TypeName;
    protected string IsUnicode;
    protected int ListCount;
    string username;
    int siteid;
    //加载
    protected void Page_Load(object sender, EventArgs e)
    {
        //判断是否登录是否是管理员
        Master_Valicate validate = new Master_Valicate();
        validate.Master_Check();
        username = validate._UserName;
        Conn cls_conn = new Conn();
        conn = cls_conn.OleDbConn();
        // The SiteId cookie must exist and hold an integer, or this throws before anything is
        // shown.
        siteid = int.Parse(Request.Cookies["SiteId"].Value);
        //判断类型参数
        Thetype = Request.QueryString["type"];
        if (string.IsNullOrEmpty(Thetype))
            Thetype = "nav";//默认找导航
        // Any value other than "nav", not just "module", is treated as a module type here and in
        // the table choices of Get_Used and delete_style.
        if (Thetype != "nav")
            TypeName = "模块";
        else
            TypeName = "导航";
        //判断数据库类型
        if (System.Configuration.ConfigurationManager.AppSettings["DbType"].ToString() == "1")
            IsUnicode = "N";
        //判断是否提交
        if (this.IsPostBack == true)
        {
            LblErr.Text = "";
            // The handlers run commands that need an open connection, and each ends the response
            // itself, so the Close after the switch is reached only when "act" matches none of the
            // cases.
            conn.Open();
            switch (Request.Form["act"])
            {
                case "del": delete(); break;
                case "pdelete": pdelete(); break;
                case "update": update(); break;
            }
            conn.Close();
        }
        else    //绑定样式列表
        {
            List_Bind();
        }
    }
    //绑定样式列表
    private void List_Bind()
    {
        // OleDb binds the ? by position, so the "@thetype" name is not used for matching.
        string SqlStr = "select  * from pa_style where site_id=" + siteid + " and thetype=? order by xuhao";
        OleDbDataAdapter adapter = new OleDbDataAdapter(SqlStr, conn);
        adapter.SelectCommand.Parameters.AddWithValue("@thetype", Thetype);
        DataSet dataset = new DataSet();
        adapter.Fill(dataset, "style");
        // On first load the connection was never opened; Fill opens and closes a closed connection
        // itself, and the Get_Used calls made during DataBind below rely on that too.
        conn.Close();
        DL_1.DataSource = dataset.Tables["style"].DefaultView;
        DL_1.DataBind();
        //增加时自动获取排序号
        ListCount = dataset.Tables["style"].Rows.Count;
        // With 3 existing styles the add form defaults to order number 4.
        Add_xuhao.Text = Convert.ToString(ListCount + 1);
    }    
    //获取已使用列表
    protected void Get_Used(DropDownList Dl, int Id)
    {
        DataSet myDataSet = new DataSet();
        string SqlStr;

        if (Thetype == "nav")
            SqlStr = "select name from pa_nav where zdy_style=" + Id + " order by lanmu_id,id";
        else
            SqlStr = "select name from pa_module where zdy_style=" + Id + " order by lanmu_id,id";
        OleDbDataAdapter adapter = new OleDbDataAdapter(SqlStr, conn);
        adapter.Fill(myDataSet, "nav");

        // Either way the first item has value "0"; the "====应用列表====" header goes above the bound
        // names only when some nav or module rows use this style.
        if (myDataSet.Tables["nav"].Rows.Count > 0)
        {
            Dl.DataSource = myDataSet.Tables["nav"].DefaultView;
            Dl.DataBind();
            Dl.Items.Insert(0, new ListItem("====应用列表====", "0"));
        }
        else
            Dl.Items.Insert(0, new ListItem("====未被应用====", "0"));
    }
    //更新样式排序
    private void update()
    {
        string sName, sId;
        string ids;
        int sXuhao;        
        // Wrapping in commas makes the later IndexOf match whole ids only: "3,12" becomes
        // ",3,12,", which contains ",12," but not ",2,".
        ids = "," + Request.Form["ids"] + ",";
        //更新样式
        for (int i = 0; i < DL_1.Items.Count; i++) 
        {
            // On postback the rows come from the Repeater's restored state, since List_Bind is not
            // called then.
            sId = ((Label)DL_1.Items[i].FindControl("Lb_id")).Text;
            int SId = int.Parse(sId);
            //如果用户选择要改变某一行就改变数据库信息,否则就跳过.
            if (ids.IndexOf("," + SId + ",") >= 0)
            {
                //获取该行名称
                sName = ((TextBox)DL_1.Items[i].FindControl("Tb_name")).Text.Trim();
                string xxxx = ((TextBox)DL_1.Items[i].FindControl("Tb_xuhao")).Text.Trim();
                // Text that is not all digits, such as "" or "-1", is saved as 0; IsInt has no
                // length limit, so a digit string beyond int range makes int.Parse throw.
                if (IsInt(xxxx))
                    sXuhao = int.Parse(xxxx);
                else
                    sXuhao = 0;
                string strComm = "update pa_style set name=?,xuhao=" + sXuhao + " where id=" + SId;
                OleDbCommand cmd = new OleDbCommand(strComm, conn);
                cmd.Parameters.AddWithValue("@name", sName);
                cmd.ExecuteNonQuery();
            }            
        }
        conn.Close();
        Log log = new Log();
        log.Save(int.Parse(Request.Cookies["SiteId"].Value), 1, "edit", 1, username, "更新" + TypeName + "样式列表");
        Response.Write("<script type='text/javascript'>alert('提交成功!');location.href=location.href</script>");
        Response.End();
    }
    //增加数据
    protected void Data_Add(object sender, EventArgs e)
    {
        string Name;
        int xuhao;
        // A blank name only sets the red message and returns, so nothing is inserted or logged.
        if (Add_Name.Text.Trim() != "")
            Name = Add_Name.Text.Trim();
        else
        {
            LblErr.Text = "<font color=#ff0000>错误：</font>请填写名称";
            return;
        }
        if (IsInt(Add_xuhao.Text.Trim()))
            xuhao = int.Parse(Add_xuhao.Text.Trim());
        else
            xuhao = 0;
        // The two ? placeholders take name and then Thetype, in the order the parameters are
        // added.
        string strCommand = "Insert into pa_style(site_id,name,thetype,xuhao) values(" + siteid + ",?,?," + xuhao + ")";
        conn.Open();
        OleDbCommand myCommand = new OleDbCommand(strCommand, conn);
        myCommand.Parameters.AddWithValue("@name", Name);
        myCommand.Parameters.AddWithValue("@thetype", Thetype);
        myCommand.ExecuteNonQuery();
        conn.Close();
        Log log = new Log();
        log.Save(int.Parse(Request.Cookies["SiteId"].Value), 1, "add", 1, username, "增加" + TypeName + "样式(" + Name + ")");
        Response.Write("<script type='text/javascript'>alert('增加成功!');location.href=location.href</script>");
        Response.End();
    }
    //删除样式
    private void delete_style(int id)
    {
        string strCommand;
        // Rows using the style are reset to 0 before the style is deleted, so none is left
        // pointing at a removed id.
        if (Thetype == "nav")
            strCommand = "update pa_nav set zdy_style=0 where zdy_style=" + id;
        else
            strCommand = "update pa_module set zdy_style=0 where zdy_style=" + id;

        OleDbCommand myCommand = new OleDbCommand(strCommand, conn);
        myCommand.ExecuteNonQuery();

        strCommand = "delete from pa_style where id=" + id;
        myCommand = new OleDbCommand(strCommand, conn);
        myCommand.ExecuteNonQuery();
    }
    //删除
    private void delete()
    {
        int id;
        string name;
        // "ids" must be a single all-digit id; a list like "3,4" fails IsInt and falls to the
        // invalid-id branch.
        if (IsInt(Request.Form["ids"]))
            id = int.Parse(Request.Form["ids"]);
        else
            id = 0;
        if (id == 0)
        {
            conn.Close();
            Response.Write("<script type='text/javascript'>alert('无效id!');location.href=location.href</script>");
            // Ending the response here keeps delete_style from running with id 0.
            Response.End();
        }
        // The posted name only feeds the log text.
        name = Request.Form["delname"];
        delete_style(id);
        conn.Close();
        Log log = new Log();
        log.Save(int.Parse(Request.Cookies["SiteId"].Value), 1, "delete", 1, username, "删除" + TypeName + "样式(" + name + ")");
        Response.Write("<script language=javascript>location.href=location.href;</script>");
        Response.End();
    }
    //批量删除
    private void pdelete()
    {
        string id = Request.Form["ids"];
        // Only an empty string is caught here; pieces that are not pure digits, such as the blank
        // one in "3,,5", are skipped by IsInt below.
        if (id == "")
        {
            conn.Close();
            Response.Write("<script type='text/javascript'>alert('无效ids!');location.href=location.href</script>");
            Response.End();
        }
        string[] ids = id.Split(',');
        for (int i = 0; i < ids.Length; i++)
        {
            if (IsInt(ids[i]))
                delete_style(int.Parse(ids[i]));
        }
        conn.Close();
        Log log = new Log();
        log.Save(int.Parse(Request.Cookies["SiteId"].Value), 1, "delete", 1, username, "批量删除" + TypeName + "样式");
        Response.Write("<script language=javascript>location.href=location.href;</script>");
        Response.End();
    }    
    //替换函数
    private string Replace(string strValue)
    {
        // Null and empty both give ""; single quotes are doubled, so O'Neil becomes O''Neil.
        if (strValue == "" || strValue == null)
            strValue = "";
        else
        {
            strValue = strValue.Replace("'", "''");
            strValue = strValue.Replace("\"", "\"");
        }
        return strValue;
    }
    //验证是否为数字 
    private bool IsInt(string threeValue)
    {
        // Only ASCII digits count: signs, spaces and decimal points fail, while "007" passes.
        string charStr = "0123456789";
        int i;
        if (string.IsNullOrEmpty(threeValue))
            return false;
        for (i = 0; i < threeValue.Length; i++)
        {
            if (charStr.IndexOf(threeValue[i]) == -1)
                return false;
        }
        return true;
    }
    //数据绑定触发
    protected void Data_Bound(object sender, RepeaterItemEventArgs e)
    {
        //控件声明
        DropDownList Ddl;

        int Lid;
        // Only data rows are handled; header, footer and separator items are skipped.
        if (e.Item.ItemType == ListItemType.Item || e.Item.ItemType == ListItemType.AlternatingItem)
        {
            //获取下拉列表控件
            Ddl = (DropDownList)e.Item.FindControl("Used_Nav");
            //获取Lb_id
            Label OLa_id = (Label)e.Item.FindControl("Lb_id");
            // The row's Lb_id text must be an integer, or binding throws here.
            Lid = int.Parse(OLa_id.Text);
            Get_Used(Ddl, Lid);
        }
    }
}
}
