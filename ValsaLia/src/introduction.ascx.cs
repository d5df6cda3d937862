/*
 * Fills the public strings a user control renders: the location text, the section name, the
 * section content, and a location label whose language comes from the query string or app
 * settings. Page_Load opens one connection that the helper methods share and closes it after them.
 * Get_Lanmu3Id must run before Get_Lanmu, because it sets _Id, which picks the lanmu3 row.
 */
using System;
using System.Configuration;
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
public class introduction : System.Web.UI.UserControl
{
    public string Lanmu_site;
    public string Lanmu_3;
    public string Introduct_content;
    public string Site_Tag;
    
    OleDbConnection conn;
    int _Id;

    public void Page_Load(Object sender, EventArgs e)
    {
        Conn c = new Conn();
        string constr = c.Constr();
        conn = new OleDbConnection(constr);
        conn.Open();

        Get_Lanmu3Id();
        GetTags();
        Get_Lanmu();

        conn.Close();
    }

    public void Get_Lanmu()
    {
        int id = _Id;
        string strSelect = "select * from lanmu3 where id=" + id;

        OleDbCommand cmd = new OleDbCommand(strSelect, conn);
        OleDbDataReader dr = cmd.ExecuteReader();

        if (dr.Read())
        {
            // When both columns hold the same name, only one is shown; otherwise they are joined,
            // so lanmu2 "A" and lanmu3 "B" give "A &gt B".
            if (dr["lanmu3"].ToString() == dr["lanmu2"].ToString())
            {
                Lanmu_site = dr["lanmu3"].ToString();
            }
            else
            {
                Lanmu_site = dr["lanmu2"].ToString() + " &gt " + dr["lanmu3"].ToString();
            }
            Lanmu_3 = dr["lanmu3"].ToString();
            // Also sets Session["title"] to the section name followed by Session["wzname"], which
            // must already be set.
            Session["title"] = Lanmu_3 + Session["wzname"].ToString();
            Introduct_content = dr["content"].ToString();
        }
    }
    public void GetTags()
    {
        string Language;
        // A language query parameter overrides the Language app setting; only "en" yields the
        // English label.
        if (Request.QueryString["language"] == null)
        {
            Language = System.Configuration.ConfigurationManager.AppSettings["Language"].ToString();
        }
        else
        {
            Language = Request.QueryString["language"];
        }
        switch (Language)
        {
            case "en":
                Site_Tag = "Home";
                break;
            default:
                Site_Tag = "当前位置：首页";
                break;
        }
    }
    /// <summary>
    /// 进行获取页面地址参数的函数,以获取对应的栏目参数
    /// </summary>
    private void Get_Lanmu3Id()
    {
        if (IsNum(Request.QueryString["lanmuid"]))
        {
            _Id = int.Parse(Request.QueryString["lanmuid"]);
        }
        else
        {
            // A missing or non-numeric lanmuid becomes 0, and Get_Lanmu still queries with that
            // value.
            _Id = 0;
        }
    }
    public string ubb(string str)
    {
        // Turns CRLF line breaks into <br> and every space into &nbsp; so plain text keeps its
        // layout in HTML.
        str = str.Replace("\r\n", "<br>");
        str = str.Replace(" ", "&nbsp;");
        return str;
    }

    //数字判断函数
    public bool IsNum(string str)
    {
        string s = "0123456789";
        if (str == "" || str == null)
        {
            return false;
        }
        for (int i = 0; i < str.Length; i++)
        {
            if (s.IndexOf(str[i]) == -1)
            {
                return false;
            }
        }
        return true;
    }

}
}
