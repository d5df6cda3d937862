/*
 * Renders one information record as an article detail view. Page_Load resolves the language and
 * opens one OleDb connection, shared through the conn field. It then runs Get_Lanmu3Id, GetTags,
 * Get_Lanmu, Get_info and Add_click in that order before closing the connection. Get_info fills
 * the public string fields and placeholder visibility that the markup reads, and writes the page
 * title, keywords and description into Session. An id that is not a number, or that matches no
 * record, gets a history.back script and ends the response.
 */
using System;
using System.Data;
using System.Configuration;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Data.OleDb;

namespace ValsaLia
{
    public class articleinfo : System.Web.UI.UserControl
    {
        /// <summary>
        /// Breadcrumb and record values below are plain strings filled by Get_Lanmu and Get_info
        /// for the markup to render; they stay null when no matching row is found.
        /// </summary>
        public string Lanmu_3;
        public string Lanmu_site;
        public string Upload;
        public string Information_Introduct;
        public string Information_DownLoad;
        public string Information_FileSize;
        public string Information_content;
        public string Information_title;
        public string Information_date;
        public string Information_click;
        public string File_Ext;
        public string File_Icon;
        public string Prev_Title;
        public string Next_Title;

        /// <summary>
        /// Tags_1 to Tags_13 are UI labels chosen by GetTags: English for language "en", Chinese
        /// for any other value; Tags_8 holds an image path rather than text.
        /// </summary>
        public string Tags_1;
        public string Tags_2;
        public string Tags_3;
        public string Tags_4;
        public string Tags_5;
        public string Tags_6;
        public string Tags_7;
        public string Tags_8;
        public string Tags_9;
        public string Tags_10;
        public string Tags_11;
        public string Tags_12;
        public string Tags_13;

        /// <summary>
        /// Toggled in Get_info: Show_style1 and Show_style2 are exclusive by show_style, the
        /// download pair appears only when the download value contains a dot, and Show_detail
        /// appears only when content is non-empty.
        /// </summary>
        public PlaceHolder Show_style1; 
        public PlaceHolder Show_style2; 
        public PlaceHolder Show_download1;
        public PlaceHolder Show_download2; 
        public PlaceHolder Show_detail; 

        private OleDbConnection conn;      //连接ACCESS数据库
        private string P_Language;
        /// <summary>
        /// Third-level column id from the lanmuid query value, 0 when that value is missing or not
        /// all digits.
        /// </summary>
        private int _Id;

        public void Page_Load(Object sender, EventArgs e)
        {
            // The query string language overrides the configured default; P_Language is later
            // escaped into the prev/next links.
            if (Request.QueryString["language"] == null)
            {
                P_Language = System.Configuration.ConfigurationManager.AppSettings["Language"].ToString();
            }
            else
            {
                P_Language = Request.QueryString["language"];
            }
            Conn c = new Conn();
            string contr = c.Constr();
            conn = new OleDbConnection(contr);
            // Response.End inside Get_info aborts the thread with an exception, so the finally is
            // what closes the connection on that path too.
            try
            {
                conn.Open();

                // Get_Lanmu3Id must run first because Get_Lanmu reads _Id, and so does GetUrl when
                // Get_info builds the prev/next links.
                Get_Lanmu3Id();
                GetTags();
                Get_Lanmu();
                Get_info();
                // Add_click is reached only if Get_info did not end the response, so counts rise
                // only for records that were found.
                Add_click();
            }
            finally
            {
                conn.Close();
            }
        }
        //取得信息内容
        public void Get_info()
        {
            // IsNum rejects null, empty and anything with a non-digit, such as "-1" or "12a"; a
            // digit string too long for int passes here and makes int.Parse throw.
            if (!IsNum(Request.QueryString["infoid"]))
            {
                Response.Write("<script>history.back()</script>");
                Response.End();
            }
            else
            {
                int ID = int.Parse(Request.QueryString["infoid"]);
                string sqlStr = "select * from information where id=" + ID;
                OleDbCommand command = new OleDbCommand(sqlStr, conn);
                OleDbDataReader reader = command.ExecuteReader();
                // Only the first row is used; id is expected to identify one record.
                if (reader.Read())
                {
                    string List_Order = reader["list_order"].ToString();

                    if (reader["infor2id"].ToString() == "0")
                    {
                        Lanmu_3 = reader["infor2"].ToString();//infoName取得栏目名称
                    }
                    else
                    {
                        Lanmu_3 = reader["infor2"].ToString();
                    }

                    //显示图片
                    string Show_x = reader["show_style"].ToString();
                    // show_style "1" shows the image layout (Show_style2); every other value,
                    // including empty, shows Show_style1.
                    if (Show_x == "1")//显示图片
                    {
                        Show_style2.Visible = true;
                        Show_style1.Visible = false;
                    }
                    else
                    {
                        Show_style1.Visible = true;
                        Show_style2.Visible = false;
                    }

                    Information_title = reader["title"].ToString();
                    Information_DownLoad = reader["download"].ToString();
                    // Example: "soft.zip" splits into {"soft","zip"}, so File_Ext and the icon
                    // name are both "zip"; a value with no dot leaves both download placeholders
                    // at their markup defaults.
                    string[] Arr = Information_DownLoad.Split('.');
                    if (Arr.Length >= 2)
                    {
                        File_Ext = Arr[1].ToLower();
                        File_Icon = Get_Icon(File_Ext);
                        Show_download1.Visible = true;
                        Show_download2.Visible = true;
                    }
                    Information_FileSize = reader["filesize"].ToString();
                    // Expects Session["wzname"] to be set before this control loads; if it is
                    // null, ToString throws here.
                    Session["title"] = Information_title + Session["wzname"].ToString();
                    Session["keywords"] = Information_title;
                    Session["description"] = Information_title;
                    Upload = reader["upload"].ToString();
                    // Records without an uploaded image fall back to a placeholder image path.
                    if (Upload == "")
                    {
                        Upload = "/images/noimage.gif";
                    }
                    Information_Introduct = reader["introduction"].ToString();
                    Information_content = reader["Content"].ToString();
                    if (Information_content != "")
                    {
                        Show_detail.Visible = true;
                    }
                    // The date is normalised to yyyy-MM-dd because Get_Title embeds this exact
                    // string as a date literal in its queries.
                    Information_date = Convert.ToDateTime(reader["thedate"].ToString()).ToString("yyyy-MM-dd");
                    Information_click = reader["click"].ToString();

                    //信息排序的方式，按正序还是反序排
                    Prev_Title = Get_Title(List_Order, int.Parse(reader["infor1id"].ToString()), int.Parse(reader["infor2id"].ToString()), ID, Information_date, "prev");
                    // Both neighbours are looked up within the same first-level column, and also
                    // within the same second-level column when infor2id is non-zero; list_order
                    // decides which direction counts as previous.
                    Next_Title = Get_Title(List_Order, int.Parse(reader["infor1id"].ToString()), int.Parse(reader["infor2id"].ToString()), ID, Information_date, "next");
                }
                else
                {
                    Response.Write("<script>history.back()</script>");
                    Response.End();
                }
            }
        }
        //取得栏目
        public void Get_Lanmu()
        {            
            // With _Id 0 (no valid lanmuid) this normally finds no row and Lanmu_site stays null.
            string sqlStr = "select top 1 * from lanmu3 where id=" + _Id + " order by id";
            OleDbCommand MyOleDbCommand = new OleDbCommand(sqlStr, conn);
            OleDbDataReader MyOleDbDataReader = MyOleDbCommand.ExecuteReader();           
            if (MyOleDbDataReader.Read())
            {
                // When the second- and third-level names are equal, the breadcrumb shows one name;
                // otherwise "News" and "Local" give "News &gt Local".
                if (MyOleDbDataReader["lanmu3"].ToString() == MyOleDbDataReader["lanmu2"].ToString())
                {
                    Lanmu_site = MyOleDbDataReader["lanmu3"].ToString();
                }
                else
                {
                    Lanmu_site = MyOleDbDataReader["lanmu2"].ToString() + " &gt " + MyOleDbDataReader["lanmu3"].ToString();
                }
            }
        }
        //获得下载图标
        public string Get_Icon(string ext)
        {
            // Maps a lower-cased extension to an icon name; only the six listed extensions have
            // their own icon, and everything else uses "save".
            switch (ext)
            {
                case "rar":
                    return "rar";
                case "zip":
                    return "zip";
                case "exe":
                    return "exe";
                case "doc":
                    return "doc";
                case "xls":
                    return "xls";
                case "pdf":
                    return "pdf";
                default:
                    return "save";
            }
        }

        //增加点击
        public void Add_click()
        {
            // Parsing again cannot fail here, because Get_info ends the response when infoid is
            // not all digits or matches no row.
            int ID = int.Parse(Request.QueryString["infoid"]);
            // The update increments the stored value itself, so no read of the count is needed;
            // Information_click was read before this, so the page shows the count without the
            // current visit.
            string sqlStr = "update  information set click=click+1 where id=" + ID;//更新
            OleDbCommand Mycommand = new OleDbCommand(sqlStr, conn);
            Mycommand.ExecuteNonQuery();
        }
        //头部标注
        public void GetTags()
        {
            string _language;
            // Resolves the language the same way Page_Load does instead of reading P_Language.
            if (Request.QueryString["language"] == null)
            {
                _language = System.Configuration.ConfigurationManager.AppSettings["Language"].ToString();
            }
            else
            {
                _language = Request.QueryString["language"];
            }
            switch (_language)
            {
                case "en":
                    Tags_1 = "Home";
                    Tags_2 = "Date:";
                    Tags_3 = "Clicks:";
                    Tags_4 = "Font Size:";
                    Tags_5 = "Big";
                    Tags_6 = "Normal";
                    Tags_7 = "Small";
                    Tags_8 = "/images/public/en_zoom.gif";
                    Tags_9 = "File Size:";
                    Tags_10 = "Download:";
                    Tags_11 = "Details";
                    Tags_12 = "Previous:";
                    Tags_13 = "Next:";
                    break;
                default:
                    Tags_1 = "当前位置：首页";
                    Tags_2 = "发布日期：";
                    Tags_3 = "浏览量：";
                    Tags_4 = "字体：";
                    Tags_5 = "大";
                    Tags_6 = "中";
                    Tags_7 = "小";
                    Tags_8 = "/images/public/zoom.gif";
                    Tags_9 = "文件大小：";
                    Tags_10 = "文件下载：";
                    Tags_11 = "详细介绍";
                    Tags_12 = "上一篇：";
                    Tags_13 = "下一篇：";
                    break;
            }
        }
        /// <summary>
        /// Returns a link to the neighbouring record, or "没有了" when there is none. For list_order
        /// "0", "prev" takes the closest row dated on or after C_Date with a larger id, in
        /// ascending order; "next" takes the closest row dated on or before it with a smaller id,
        /// in descending order. Any other list_order swaps the two. C_Date must be a yyyy-MM-dd
        /// string.
        /// </summary>
        public string Get_Title(string List_Order, int Infor1Id, int Infor2Id, int InforId, string C_Date, string Type)
        {
            string MyDbType = System.Configuration.ConfigurationManager.AppSettings["DbType"].ToString();//得到DB类型
            string InfoSql, WhereStr, PrevStr, NextStr;
            string InfoDate = C_Date;
            string TmpSqlStr;
            // infor2id 0 means the record has no second-level column, so only the first-level
            // column limits the neighbours.
            if (Infor2Id != 0)
            {
                WhereStr = "infor1id=" + Infor1Id + " and infor2id=" + Infor2Id;
            }
            else
            {
                WhereStr = "infor1id=" + Infor1Id;
            }
            if (List_Order == "0")
            {
                //向后一篇查询
                PrevStr = " where " + WhereStr + " and datediff('d',thedate,#" + InfoDate + "#)<=0 and id>" + InforId + " order by thedate,id";
                //向前一篇查询
                NextStr = " where " + WhereStr + " and datediff('d',thedate,#" + InfoDate + "#)>=0 and id<" + InforId + " order by thedate desc,id desc";
            }
            else
            {
                //向后一篇查询
                PrevStr = " where " + WhereStr + " and datediff('d',thedate,#" + InfoDate + "#)>=0 and id<" + InforId + " order by thedate desc,id desc";
                //向前一篇查询
                NextStr = " where " + WhereStr + " and datediff('d',thedate,#" + InfoDate + "#)<=0 and id>" + InforId + " order by thedate,id";
            }
            if (Type == "prev")
            {
                InfoSql = PrevStr;
            }
            else
            {
                InfoSql = NextStr;
            }
            // DbType "1" rewrites the Access syntax for SQL Server: #yyyy-MM-dd# becomes
            // 'yyyy-MM-dd' and datediff('d',...) becomes datediff(day,...).
            if (MyDbType == "1")
            {
                InfoSql = InfoSql.Replace("#", "'").Replace("'d'", "day");

            }
            TmpSqlStr = "select top 1 id,title from information " + InfoSql;

            OleDbCommand MyOleDbCommand = new OleDbCommand(TmpSqlStr, conn);
            OleDbDataReader MyOleDbDataReader = MyOleDbCommand.ExecuteReader();
            if (MyOleDbDataReader.Read())
            {
                return "<a href='" + GetUrl(MyOleDbDataReader["id"].ToString()) + "'>" + MyOleDbDataReader["title"].ToString() + "</a>";
            }
            else
            {
                return "没有了";
            }

        }
        public string GetUrl(string Id)
        {
            // menuid is carried over from the current request so neighbour links stay in the same
            // menu; null becomes an empty segment.
            string MenuId = Request.QueryString["menuid"];
            string LanmuId = _Id.ToString();
            string MyUrlRewrite = System.Configuration.ConfigurationManager.AppSettings["UrlRewrite"].ToString();//得到转向类型
            // UrlRewrite "1" gives the rewritten form: language "en", menuid "3", _Id 7 and Id
            // "42" give "/en/articleinfo/detail_3_7_42.html". Any other value links to index.aspx
            // with the same values as query parameters.
            switch (MyUrlRewrite)
            {
                case "1"://伪静态方式
                    return "/" + Uri.EscapeDataString(P_Language ?? "") + "/articleinfo/detail_" + Uri.EscapeDataString(MenuId ?? "") + "_" + LanmuId + "_" + Id + ".html";
                default:
                    return "/index.aspx?menuid=" + Uri.EscapeDataString(MenuId ?? "") + "&type=articleinfo&lanmuid=" + LanmuId + "&infoid=" + Id + "&language=" + Uri.EscapeDataString(P_Language ?? "");
            }
        }

        private void Get_Lanmu3Id()//获取三级栏目ID
        {
            if (IsNum(Request.QueryString["lanmuid"]))
            {
                _Id = int.Parse(Request.QueryString["lanmuid"]);
            }
            else
            {
                _Id = 0;
            }
        }
        /// <summary>
        /// Accepts only non-empty strings made of ASCII digits 0-9, so signs, spaces and decimal
        /// points all return false.
        /// </summary>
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
