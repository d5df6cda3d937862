/*
 * Fills banner fields and shows or hides three placeholders, depending on the TheType value the
 * hosting page sets before Page_Load. "smallbanner" shows only Holder3 with the column's small
 * banner. "banner" starts from Holder1 and Holder2, then lets Get_Lanmu_Banner choose between the
 * site banner and the column banner. Any other value shows only the site-wide banner in Holder1.
 * Get_Banner reads the site settings row for the current language, Get_Lanmu_Banner the lanmu1 row
 * for the current menu, and both use the connection opened in Page_Load.
 */
using System;
using System.Configuration;
using System.Data.OleDb;

namespace ValsaLia
{
    public class banner : System.Web.UI.UserControl
    {
        public System.Web.UI.WebControls.Image Wz_Logo;
        public string Banner_Image_Url;
        public string Banner_Image_Width;
        public string Banner_Image_Height;
        public string Banner_Swf;

        public string Lanmu_Banner;
        public string Lanmu_Small_Banner;
        private string P_Language;

        private OleDbConnection conn;
        private string _Type;
        /// <summary>
        /// Write-only; it must be set before Page_Load runs, otherwise _Type is null and the
        /// default branch is taken.
        /// </summary>
        public string TheType { set { _Type = value; } }

        public System.Web.UI.WebControls.PlaceHolder Holder1;
        public System.Web.UI.WebControls.PlaceHolder Holder2;
        public System.Web.UI.WebControls.PlaceHolder Holder3;

        public void Page_Load(Object sender, EventArgs e)
        {
            Conn c = new Conn();
            string contr = c.Constr();
            conn = new OleDbConnection(contr);
            // The query string language wins over the configured default, and P_Language filters
            // both queries by planguage.
            if (Request.QueryString["language"] == null)
            {
                P_Language = System.Configuration.ConfigurationManager.AppSettings["Language"].ToString();
            }
            else
            {
                P_Language = Request.QueryString["language"];
            }
            conn.Open();
            switch (_Type)
            {
                case "smallbanner":
                    Holder1.Visible = false;
                    Holder2.Visible = false;
                    Holder3.Visible = true;
                    Get_Lanmu_Banner();
                    break;
                case "banner":
                    // Both holders are turned on here; when a column row is found,
                    // Get_Lanmu_Banner leaves only one of them visible.
                    Holder1.Visible = true;
                    Holder2.Visible = true;
                    Holder3.Visible = false;
                    Get_Banner();
                    Get_Lanmu_Banner();
                    break;
                default:
                    Holder1.Visible = true;
                    Holder2.Visible = false;
                    Holder3.Visible = false;
                    Get_Banner();
                    break;
            }

            conn.Close();
        }
        //取得Banner相关参数
        public void Get_Banner()
        {
            ////显示banner底图////////
            string sqlStr = "select top 1 * from  webset where planguage=? order by id";
            OleDbCommand command = new OleDbCommand(sqlStr, conn);
            // OleDb binds ? placeholders by position, so the parameter name is only a label.
            command.Parameters.AddWithValue("@planguage", P_Language);
            OleDbDataReader reader = command.ExecuteReader();
            if (reader.Read())
            {
                Banner_Image_Width = reader["banner_image_width"].ToString();
                Banner_Image_Height = reader["banner_image_height"].ToString();
                Banner_Image_Url = reader["banner_image"].ToString();

                // Banner_Swf stays null when no flash file is set, so the markup can fall back to
                // the image fields.
                if (reader["banner_swf"].ToString() != "")
                {
                    string sb;
                    // The width and height come from banner_swf_width and banner_swf_height and
                    // are repeated on both the object and the embed element.
                    sb = "<object classid='clsid:D27CDB6E-AE6D-11cf-96B8-444553540000' codebase='http://download.macromedia.com/pub/shockwave/cabs/flash/swflash.cab#version=7,0,19,0' width='" + reader["banner_swf_width"].ToString() + "' height='" + reader["banner_swf_height"].ToString() + "'>";
                    sb = sb + "<param name='movie' value='" + reader["banner_swf"].ToString() + "'>";
                    sb = sb + "<param name='quality' value='high'>";
                    sb = sb + "<param name='wmode' value='transparent'/>";
                    sb = sb + "<embed src='" + reader["banner_swf"].ToString() + "' quality='high' wmode='transparent' pluginspage='http://www.macromedia.com/go/getflashplayer' type='application/x-shockwave-flash'  width='" + reader["banner_swf_width"].ToString() + "' height='" + reader["banner_swf_height"].ToString() + "'></embed></object>";

                    Banner_Swf = sb;
                }
            }
        }
        //按栏目调用
        public void Get_Lanmu_Banner()
        {
            string sqlStr;
            // A numeric menuid selects that column; otherwise the column marked thetype 'index' is
            // used, so pages without a menu show the home column's banners.
            if (IsNum(Request.QueryString["menuid"]))
            {
                int Id = int.Parse(Request.QueryString["menuid"]);
                sqlStr = "select * from lanmu1  where planguage=? and id=" + Id;
            }
            else
            {
                sqlStr = "select * from lanmu1  where planguage=? and thetype='index'";
            }
            OleDbCommand command = new OleDbCommand(sqlStr, conn);
            command.Parameters.AddWithValue("@planguage", P_Language);
            OleDbDataReader reader = command.ExecuteReader();
            if (reader.Read())
            {
                Lanmu_Banner = reader["banner"].ToString();
                Lanmu_Small_Banner = reader["smallbanner"].ToString();
                // In "banner" mode an empty column banner keeps the site banner in Holder1, and a
                // non-empty one swaps in Holder2; with no row found, both stay visible as set in
                // Page_Load.
                if (_Type == "banner")
                {
                    if (Lanmu_Banner == "")
                    {
                        Holder2.Visible = false;
                        Holder1.Visible = true;
                    }
                    else
                    {
                        Holder1.Visible = false;
                        Holder2.Visible = true;
                    }
                }
                else
                {
                    // In the small-banner mode an empty smallbanner hides Holder3, so nothing is
                    // shown.
                    if (Lanmu_Small_Banner == "")
                    {
                        Holder3.Visible = false;
                    }
                }

            }
        }
        //数值类型判断
        public bool IsNum(string str)
        {
            string strNum = "0123456789";
            if ((str == "") || (str == null))
            {
                return false;
            }
            for (int i = 0; i < str.Length; i++)
            {
                if (strNum.IndexOf(str[i]) == -1)
                {
                    return false;
                }
            }
            return true;
        }
    }
}
