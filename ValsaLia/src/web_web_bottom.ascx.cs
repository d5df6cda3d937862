/*
 * A user control that builds the page footer. On load it opens one OleDb connection, held in the
 * conn field and shared by both helpers. It first reads the site-wide footer text and an optional
 * script flag from pa_webset, then may replace that text with a section-specific value from
 * pa_partparameter. The setters must be assigned before Page_Load. ttj must run before
 * Getzdybottom, because ttj resets text and appends the closing tags to BCstring.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Data.OleDb;    
namespace ValsaLia
{
    public class web_bottom : System.Web.UI.UserControl
    {
         
        private OleDbConnection conn;
        private OleDbCommand cmd;
        private OleDbDataReader dr;
        private string text;
        private string s;
        private string BCstring;
        private int Siteid;
        private int Lanmuid;
        private int Sublanmuid;
        private int Ismember;
        private int Issearch;

        public int SiteId
        {
             set{ Siteid=value; }
        }
        public int LanmuId
        {
            set { Lanmuid= value; }
        }
        public int SubLanmuId
        {
            set { Sublanmuid = value; }
        }
        public int IsMember
        {
            set { Ismember = value; }
        }
        public int IsSearch
        {
            set { Issearch = value; }
        }
        public string BC
        {
            set { BCstring = value; }
        }
        protected void Page_Load(object sender, EventArgs e)
        {
            // The connection stays open across both helpers, which reuse the conn and cmd fields,
            // and it is closed only after both have read their rows.
            conn = new Conn().OleDbConn();
            conn.Open();
            ttj();
            Getzdybottom(false);
            conn.Close();
            System.Web.UI.WebControls.Literal t = new System.Web.UI.WebControls.Literal();
            // BCstring is whatever BC was set to, plus the closing div, body and html tags that
            // ttj adds only when a pa_webset row exists.
            t.Text = "<div class=\"bottom_box\">" + text + "</div>" + BCstring;
            this.Controls.Add(t);
        }
        private void ttj()
        {
            text = "";
            string sqli = "select iptongji,wzbottom from pa_webset where site_id=" + Siteid;
            cmd = new OleDbCommand(sqli, conn);
            OleDbDataReader idr = cmd.ExecuteReader();
            if (idr.Read())
            {
                // When the flag is not "1", s stays null, and concatenating null adds nothing to
                // BCstring.
                if (idr["iptongji"].ToString() == "1")
                {
                    s = "<script type=\"text/javascript\">TongJi(" + Siteid + ")</script>";
                }
                text = idr["wzbottom"].ToString();
                BCstring = BCstring + "</div></body>" + s + "</html>";
            }
            idr.Close();
        }
        private void Getzdybottom(bool isfj)
        {
            string wheresql = "";
            if (isfj)
            {
                wheresql = "select zdy_bottom from pa_partparameter where site_id=" + Siteid + " and lanmu_id=" + Lanmuid + " and sublanmu_id=0";
            }
            else
            {
                // Precedence is LanmuId above 0 first, then IsMember, then IsSearch. If none
                // applies, wheresql stays empty and the site-wide text is kept.
                if (Lanmuid > 0)
                {
                    if (Sublanmuid == 0)
                    {
                        wheresql = "select zdy_bottom from pa_partparameter where site_id=" + Siteid + " and lanmu_id=" + Lanmuid + " and sublanmu_id=0";
                    }
                    else
                    {
                        // The recursive call loads the section row (sublanmu_id=0) before the
                        // subsection row. For example, with LanmuId=3 and SubLanmuId=5, a section
                        // value "A" and an empty subsection value leave text as "A".
                        Getzdybottom(true);
                        wheresql = "select zdy_bottom from pa_partparameter where site_id=" + Siteid + " and lanmu_id=" + Lanmuid + " and sublanmu_id=" + Sublanmuid;
                    }
                }
                else if (Ismember == 1)
                {
                    wheresql = "select zdy_bottom from pa_partparameter where site_id=" + Siteid + " and ismember=1";
                }
                else if (Issearch == 1)
                {
                    wheresql = "select zdy_bottom from pa_partparameter where site_id=" + Siteid + " and issearch=1";
                }
            }
            if (wheresql != "")
            {
                cmd = new OleDbCommand(wheresql, conn);
                dr = cmd.ExecuteReader();
                if (dr.Read())
                {
                    // An empty value never overwrites text, so the earlier site or section footer
                    // remains as the fallback.
                    if (dr["zdy_bottom"].ToString() != "")
                    {
                        text = dr["zdy_bottom"].ToString();
                    }
                    
                }
                dr.Close();
            }

        }
    }
}
