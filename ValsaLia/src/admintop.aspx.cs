/*
 * Drives the top bar of the admin area. On first load it shows the admin name and the Version
 * setting when a Master cookie exists, and it labels the language switch from the Language cookie.
 * lbt_Click expires the Master cookie and sends the whole window to login.aspx. Change_Language
 * flips the Language cookie between cn and en and reloads the page.
 */
using System;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Data.OleDb;
using System.Configuration;

namespace ValsaLia
{
    public class admin_top : System.Web.UI.Page
    {
        public Label LblCopyRight;
        public Label AdminName;
        public Label WebVersion;
        public Label lbt1;
        public string P_Language;
        public void Page_Load(Object src, EventArgs e)
        {
            if (!this.Page.IsPostBack)
            {
                if (Request.Cookies["Master"] != null)
                {
                    AdminName.Text = Request.Cookies["Master"].Values["UserName"].ToString();
                    WebVersion.Text = ConfigurationManager.AppSettings["Version"].ToString();
                }
                // Without a Language cookie lbt1 keeps its markup text; any value other than cn
                // shows English.
                if (Request.Cookies["Language"] != null)
                {
                    P_Language = System.Web.HttpContext.Current.Request.Cookies["Language"].Value;
                    if (P_Language == "cn")
                    {
                        lbt1.Text = "中文";
                    }
                    else
                    {
                        lbt1.Text = "English";
                    }
                }
            }
        }

        public void lbt_Click(Object src, EventArgs e)
        {
            System.Web.HttpCookie cookie1 = new System.Web.HttpCookie("Master");
            // An expiry one day in the past makes the browser drop the cookie, and top.location
            // replaces the outermost window rather than this frame.
            cookie1.Expires = DateTime.Now.AddDays(-1.0);
            Response.AppendCookie(cookie1);
            Response.Write("<script language=javascript>top.location.href='login.aspx'</script>");
            Response.End();
        }

        public void Change_Language(Object src, EventArgs e)
        {
            // A missing cookie yields null, which falls into the else branch, so cn becomes en and
            // anything else, including null, becomes cn.
            String L = System.Web.HttpContext.Current.Request.Cookies["Language"] != null ? System.Web.HttpContext.Current.Request.Cookies["Language"].Value : null;
            if (L == "cn")
            {
                L = "en";
            }
            else
            {
                L = "cn";
            }
            // No Expires is set, so this is a session cookie that lasts until the browser closes.
            System.Web.HttpCookie mycookie = new System.Web.HttpCookie("Language");
            mycookie.Value = L;
            Response.AppendCookie(mycookie);
            // Reloading the same URL makes the next request carry the new cookie.
            Response.Write("<script>location.href=location.href;</script>");
            Response.End();
        }
    }
}
