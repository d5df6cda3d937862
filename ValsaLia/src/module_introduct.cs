/*
 * Loads one module's settings from the pa_module table and fills protected string fields that the
 * control's markup renders. Page_Load opens one connection, and GetModule and the nested
 * GetStyleType both use it, so they must run between Open and Close. GetModule either loads a
 * per-module user control into P_Zdy or keeps the stored content, picks a layout suffix, and
 * starts the inline width and height styles. GetStyleType appends the fragments from the pa_style
 * row and turns each non-empty fragment into a ready-made style attribute.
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
    public class module_introduct : System.Web.UI.UserControl
    {
        protected PlaceHolder P_Zdy; ///<summary>控件P_Zdy。</summary>
        /// <summary>
        /// These are protected so the markup can read them; after GetStyleType each style field
        /// holds either "" or a whole attribute such as style="width:200px;".
        /// </summary>
        protected string Module_Title, Module_Content, Layout, More_Url, Module_Header, Module_ClassName, Module_box_style, Module_box_inner, Module_titlebox_style,
            Module_title_style, Module_more_style, Module_content_style, Module_StartHtml, Module_EndHtml;
        protected int Module_Id, Show_Stylem, CleanContainer;
        private string more_width, module_heigth, sql;
        private int SiteIdm;
        private OleDbConnection myConnectioin;
        private OleDbCommand myCommand;
        /// <summary>
        /// Write-only setters: the host must assign them before Page_Load runs, otherwise Module_Id
        /// stays 0 and the query asks for id 0.
        /// </summary>
        public int SiteId { set { SiteIdm = value; } }
        public int ModuleId { set { Module_Id = value; } }

        protected void Page_Load(object sender, EventArgs e)
        {
            Conn my = new Conn();
            myConnectioin = my.OleDbConn();
            // The connection stays open across GetModule and GetStyleType, which both build
            // commands on myConnectioin.
            myConnectioin.Open();
            GetModule();
            myConnectioin.Close();
        }
        //取表中对应模块的内容
        private void GetModule()
        {
            OleDbDataReader dr;
            System.Web.UI.UserControl p;
            sql = "select name,content,tourl,clean_container,zdy_header,zdy_style,layout,width,height,iswrap,starthtml,endhtml,zdy_tag_open from pa_module where id=" + Module_Id;
            myCommand = new OleDbCommand(sql, myConnectioin);
            dr = myCommand.ExecuteReader();
            // With no matching row, nothing is assigned and GetStyleType is never called, so every
            // field stays null.
            if (dr.Read())
            {
                Module_Title = dr["name"].ToString();//标签在网站后台的标题
                // Any value other than "0" loads ~/e/zdytag/module/{id}.ascx, casts it to patag to
                // pass the site id, and leaves Module_Content null.
                if (dr["zdy_tag_open"].ToString() != "0")
                {
                    //用户定义模块
                    p = (System.Web.UI.UserControl)this.Page.LoadControl("~/e/zdytag/module/" + Module_Id.ToString() + ".ascx");
                    ((patag)p).SiteId = SiteIdm;
                    P_Zdy.Controls.Add(p);
                }
                else
                {
                    Module_Content = dr["content"].ToString();
                }
                // "1" and "2" choose a left or right suffix and take the width column; "0" clears
                // both; any other value sets Layout to "-1" with no width.
                switch (dr["layout"].ToString())
                {
                    case "0":
                        Layout = "";
                        more_width = "";
                        break;
                    case "1":
                        Layout = "_layout_left";
                        more_width = dr["width"].ToString();
                        break;
                    case "2":
                        Layout = "_layout_right";
                        more_width = dr["width"].ToString();
                        break;
                    default:
                        Layout = "-1";
                        more_width = "";
                        break;
                }
                // Reset first so the width and height go at the front, and the style row's own
                // text is appended after them in GetStyleType.
                Module_box_style="" ;
                Module_content_style="" ;
                More_Url = dr["tourl"].ToString();
                // int.Parse throws if clean_container is empty or not an integer.
                CleanContainer = int.Parse(dr["clean_container"].ToString());
                Module_Header = dr["zdy_header"].ToString();//样式头部
                string zdy_style = dr["zdy_style"].ToString();
                module_heigth = dr["height"].ToString();
                if (more_width != "") Module_box_style += "width:" + more_width + ";";
                if (module_heigth != "")
                {
                    Module_content_style += "height:" + module_heigth + ";";
                }
                Module_StartHtml = dr["starthtml"].ToString();
                Module_EndHtml = dr["endhtml"].ToString();
                // When iswrap is "1", a clearing div is placed in front of the stored start HTML.
                if (dr["iswrap"].ToString() == "1") Module_StartHtml = "<div class=\"clear\"></div>\r\n" + Module_StartHtml;
                GetStyleType(zdy_style);
            }
            dr.Close();
        }
        //取样式内容
        private void GetStyleType(string Style_id)
        {
            System.Data.OleDb.OleDbDataReader dr;
            // An empty id or "0" means there is no style row, but the wrapping below still runs on
            // the width and height set earlier.
            if (Style_id != "" && Style_id != "0")
            {
                sql = "select classname,module_box_style,module_box_inner,module_titlebox_style,module_title_style,module_more_style,module_content_style from pa_style where id=?";
                OleDbCommand myC = new OleDbCommand(sql, myConnectioin);
                // OleDb binds ? placeholders by position, so the "@id" name is not used for
                // matching.
                myC.Parameters.AddWithValue("@id", Style_id);
                dr = myC.ExecuteReader();
                if (dr.Read())
                {
                    Module_ClassName = dr["classname"].ToString();
                    Module_box_style += dr["module_box_style"].ToString();
                    Module_box_inner = dr["module_box_inner"].ToString();
                    Module_titlebox_style = dr["module_titlebox_style"].ToString();
                    Module_title_style = dr["module_title_style"].ToString();
                    Module_more_style = dr["module_more_style"].ToString();
                    Module_content_style += dr["module_content_style"].ToString();
                }
                dr.Close();
            }
            // A non-empty class name gets a leading space so it can follow another class; e.g. box
            // style "width:200px;" becomes style="width:200px;" with a trailing space.
            Module_ClassName = string.IsNullOrEmpty(Module_ClassName) ? "" : " " + Module_ClassName;
            Module_box_style = string.IsNullOrEmpty(Module_box_style) ? "" : "style=\"" + Module_box_style + "\" ";
            Module_box_inner = string.IsNullOrEmpty(Module_box_inner) ? "" : "style=\"" + Module_box_inner + "\" ";
            Module_titlebox_style = string.IsNullOrEmpty(Module_titlebox_style) ? "" : "style=\"" + Module_titlebox_style + "\" ";
            Module_title_style = string.IsNullOrEmpty(Module_title_style) ? "" : "style=\"" + Module_title_style + "\" ";
            Module_more_style = string.IsNullOrEmpty(Module_more_style) ? "" : "style=\"" + Module_more_style + "\" ";
            Module_content_style = string.IsNullOrEmpty(Module_content_style) ? "" : "style=\"" + Module_content_style + "\" ";
        }
    }
}
