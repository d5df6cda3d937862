/*
 * Renders one navigation block whose settings come from the pa_nav row matching Nav_Id, filling
 * protected strings for the markup to output. Page_Load opens the shared connection and calls
 * DataInit, which reads that row and then calls SetStyle on the same open connection to read an
 * optional pa_style row. When zdy_tag_open is not "0", a per-id control is added to P_Zdy in place
 * of Nav_Content. NavId and SiteId must be set before Page_Load, because DataInit reads them.
 */
using System;
using System.Data.OleDb;
using System.Web.UI.WebControls;

namespace ValsaLia
{
	public class nav_introduct : System.Web.UI.UserControl
	{ 
		/// <summary>
		/// Shared by DataInit and SetStyle; it is open only for the duration of Page_Load.
		/// </summary>
		OleDbConnection conn;
		OleDbCommand OleCmd;
		protected PlaceHolder P_Zdy;
		protected string Nav_title;
		protected string Nav_Content;
		protected string More_Url;
		protected string Nav_Header;
		protected string Nav_ClassName;
		protected string Nav_box_style;
		protected string Nav_titlebox_style;
		protected string Nav_title_style;
		protected string Nav_more_style;
		protected string Nav_content_style;
		protected int Nav_Id;
		protected int CleanContainer;
        private string sql;
	    private int siteid;
	    public int SiteId { set { siteid = value; } }
		public int NavId { set{ Nav_Id=value;} }
		protected void Page_Load(object sender, EventArgs e){
            conn = new ValsaLia.Conn().OleDbConn();
           
            conn.Open();
            DataInit();
            conn.Close();
		}

	    private void DataInit() {
            sql="select name,clean_container,zdy_header,tourl,content,zdy_style,height,zdy_tag_open from pa_nav where id="+Nav_Id;
			OleCmd = new OleDbCommand(sql, conn);
			OleDbDataReader OleDR = OleCmd.ExecuteReader();
	        if (OleDR.Read()) {
				Nav_title=OleDR["name"].ToString();
                // int.Parse throws if clean_container is empty or not numeric.
                CleanContainer = int.Parse(OleDR["clean_container"].ToString());
				Nav_Header=OleDR["zdy_header"].ToString();
				More_Url=OleDR["tourl"].ToString();	
				
				//自定义内容	
	            if (OleDR["zdy_tag_open"].ToString() == "0") {//不开型自定义标签
	                Nav_Content = OleDR["content"].ToString();
	            } else {
                    // The path comes from the nav id, so id 7 loads ~/e/zdytag/nav/7.ascx; it is
                    // cast to patag so it can receive the site id.
                    System.Web.UI.UserControl myUs=(System.Web.UI.UserControl)Page.LoadControl("~/e/zdytag/nav/"+Nav_Id+".ascx");
                    ((patag)(object)myUs).SiteId=siteid;
					P_Zdy.Controls.Add(myUs);
				}
				// Reset here so the height and the style row's content style build up together;
				// height "200px" gives "height:200px;".
				Nav_content_style="";
				string h=OleDR["height"].ToString();
				if(h!="")		   {
					Nav_content_style+="height:"+h+";";
				}
				
				string zdy_style=OleDR["zdy_style"].ToString();
	            SetStyle(zdy_style);
			}
			OleDR.Close();
		}

        private void SetStyle(string style) {

            // "0" or empty means no custom style, so the style fields stay null and become empty
            // strings below.
            if (style != "0" && style != "") {
                //自定义
                sql =
                    "select classname,nav_box_style,nav_titlebox_style,nav_title_style,nav_more_style,nav_content_style from pa_style where id=?";
                OleCmd = new OleDbCommand(sql, conn);
                OleCmd.Parameters.AddWithValue("?", int.Parse(style));
                OleDbDataReader myrs = OleCmd.ExecuteReader();
                if (myrs.Read()) {
                    Nav_ClassName = myrs["classname"].ToString();
                    Nav_box_style = myrs["nav_box_style"].ToString();
                    Nav_titlebox_style = myrs["nav_titlebox_style"].ToString();
                    Nav_title_style = myrs["nav_title_style"].ToString();
                    Nav_more_style = myrs["nav_more_style"].ToString();
                    // Appended rather than assigned, so any height prefix set in DataInit is kept.
                    Nav_content_style += myrs["nav_content_style"].ToString();
                }
                myrs.Close();
            }

            // Turns raw values into ready attribute fragments: the class name gets a leading space
            // to follow an existing class, and "color:red" becomes style="color:red" plus a space;
            // null or empty gives "".
            Nav_ClassName = string.IsNullOrEmpty(Nav_ClassName) ? "" : " " + Nav_ClassName;
            Nav_box_style = string.IsNullOrEmpty(Nav_box_style) ? "" : "style=\"" + Nav_box_style + "\" ";
            Nav_titlebox_style = string.IsNullOrEmpty(Nav_titlebox_style) ? "" : "style=\"" + Nav_titlebox_style + "\" ";
            Nav_title_style = string.IsNullOrEmpty(Nav_title_style) ? "" : "style=\"" + Nav_title_style + "\" ";
            Nav_more_style = string.IsNullOrEmpty(Nav_more_style) ? "" : "style=\"" + Nav_more_style + "\" ";
            Nav_content_style = string.IsNullOrEmpty(Nav_content_style) ? "" : "style=\"" + Nav_content_style + "\" ";
        }
	}
}
