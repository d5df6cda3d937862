using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Data;
using System.Data.OleDb;
using System.Text;
using System.IO;
using System.Text.RegularExpressions;
using System.Configuration;

namespace ValsaLia
{
    public partial class nav_list : System.Web.UI.Page
    {
        protected System.Web.UI.WebControls.Repeater Navlist;
        protected System.Web.UI.WebControls.Label LblErr;
        protected System.Web.UI.WebControls.Label LanmuId;
        protected System.Web.UI.WebControls.TextBox AddXuhao;
        protected System.Web.UI.WebControls.TextBox Add_Name;
        protected System.Web.UI.WebControls.DropDownList Add_Type;
        protected System.Web.UI.WebControls.DropDownList Add_Layout;
        OleDbConnection Conn;
        int SiteId;
        int adminuserid;
        string html;
        string BaseUrl;
        string language;
        string username;
        string LogInfo;
        private string porttype;
        string domain;
        string dbprefix;
        protected int NavCounts;
        protected int IsZt;
        Conn Myconn;

        protected void Page_Load(object src, EventArgs e)
        {
            ////////////权限验证////////////
            Master_Valicate Valicate = new Master_Valicate();
            Valicate.Master_Check();
            username = Valicate._UserName;
            porttype = Valicate._LC;
            domain = Valicate._Domain;
            SiteId = int.Parse(Request.Cookies["SiteId"].Value);
            if (Request.QueryString["iszt"] == "1")
                IsZt = 1;
            else
                IsZt = 0;
            if (ConfigurationManager.AppSettings["DbType"].ToString() == "1")
                dbprefix = "N";
            //实例化Conn
            Myconn = new Conn();
            Conn = Myconn.OleDbConn();
            ////////////数据处理//////////
            string act;
            if (Page.IsPostBack)
            {
                act = Request.Form["act"];
                //删除导航
                if (act == "del")
                {
                    this.Data_Delete();
                }
                else if (act == "pdelete")
                    this.delpatch();
                else if (act == "update")
                    this.Data_Update();
            }
            else
            {
                Conn.Open();
                //导航显示
                this.Data_Bind();
                //类型下拉框
                this.Add_TypeBind(Add_Type);
                Conn.Close();
            }
        }


        ////////////数据处理///////////////////
        void Data_Bind()
        {
            int lanmuid;//导航上级栏目
            string Mysql;
            DataSet navlist;
            if (IsNumber(Request.QueryString["lanmuid"]))
            {
                LanmuId.Text = Request.QueryString["lanmuid"];
                lanmuid = int.Parse(Request.QueryString["lanmuid"]);
                Mysql = "select [id],[name],[thetable],[show],[layout],[xuhao] from pa_nav where lanmu_id=" + lanmuid + " order by xuhao";
                navlist = new DataSet();
                OleDbDataAdapter mydata = new OleDbDataAdapter(Mysql, Conn);
                mydata.Fill(navlist, "tb");
                Navlist.DataSource = navlist.Tables["tb"].DefaultView;
                Navlist.DataBind();
            }
            else
            {
                Response.Write("<script type='text/javascript'>alert('无效lanmuid');history.back()</script>");
                Response.End();
                return;
            }
            NavCounts = navlist.Tables["tb"].Rows.Count;
            this.AddXuhao.Text = (NavCounts + 1).ToString();
        }

        /////////////////类型下拉框绑定/////////////
        void Add_TypeBind(DropDownList Dropvalue)
        {
            string Mysql = "select thetable,table_name from pa_table where inlanmu=1 and site_ids like '%," + SiteId + ",%'  order by xuhao";
            OleDbCommand cmma = new OleDbCommand(Mysql, Conn);
            OleDbDataReader myreader = cmma.ExecuteReader();
            while (myreader.Read())
            {
                Dropvalue.Items.Add(new ListItem(myreader["table_name"].ToString(), myreader["thetable"].ToString()));
            }
            myreader.Close();
        }

        /////////////////数据增加/////////////
        protected void Data_Add(object src, EventArgs e)
        {
            LblErr.Text = "";
            string Name = ProcessStr(Add_Name.Text.Trim());
            string Types = ProcessStr(Add_Type.SelectedItem.Value);
            int layout = int.Parse(Add_Layout.SelectedValue);
            int lanmuid = int.Parse(LanmuId.Text);
            int xuhao;
            if (Name == "")
            {
                LblErr.Text = "<font color=#ff0000>错误:</font>请填写导航栏名称";
                return;
            }
            else if (IsNumber(AddXuhao.Text))
            {
                xuhao = int.Parse(AddXuhao.Text);
            }
            else
            {
                xuhao = 0;
            }
            int NavRange;
            if (IsZt == 1)
            {
                NavRange = lanmuid;
            }
            else
            {
                NavRange = 0;
            }
            string Mysql = "insert into pa_nav(data_siteid,lanmu_id,name,thetable,layout,xuhao,show,clean_container,show_num,nav_share,height,zt_id)" +
                " values(" + SiteId + "," + lanmuid + "," + dbprefix + "'" + Name + "','" + Types + "'," + layout + "," + xuhao + ",1,0,5,'','',"+NavRange+")";
            Conn.Open();
            OleDbCommand cmd = new OleDbCommand(Mysql, Conn);
            cmd.ExecuteNonQuery();
            if (!J1hZII0O2M())
            {
                Mysql = "update pa_field set show=0";
                cmd = new OleDbCommand(Mysql, Conn);
                cmd.ExecuteNonQuery();
            }
            adminuserid = 1;
            LogInfo = "";
            Conn.Close();
            Log Savelog = new Log();
            Savelog.Save(int.Parse(Request.Cookies["SiteId"].Value), 1, "add", adminuserid, username, "增加导航：" + Name + "(所属栏目：" + Request.QueryString["lanmuname"] + ")" + LogInfo);
            Add_Name.Text = "";
            LblErr.Text = "<font color=green>导航“" + Name + "”增加成功!</font>";
            Conn.Open();
            //导航显示
            Data_Bind();
            Conn.Close();
        }

        ///////数据修改/////////
        protected void Data_Update()
        {
            OleDbCommand cmd;
            OleDbDataReader datareader;
            string type, Name;
            int tempid, tempxuhao, tempshow, templayout;
            string ids = "," + Request.Form["ids"] + ",";
            Conn.Open();
            for (int i = 0; i < Navlist.Items.Count; i++)
            {
                TextBox tempname = (TextBox)Navlist.Items[i].FindControl("tb_name");
                tempid = int.Parse(((Label)Navlist.Items[i].FindControl("Id")).Text);
                if (ids.IndexOf("," + tempid + ",") < 0)
                {
                    continue;
                }
                Name = ProcessStr(tempname.Text.Trim());
                type = ProcessStr(((DropDownList)Navlist.Items[i].FindControl("DL_Type")).SelectedItem.Value);
                tempshow = int.Parse(((DropDownList)Navlist.Items[i].FindControl("DL_Show")).SelectedItem.Value);
                templayout = int.Parse(((DropDownList)Navlist.Items[i].FindControl("DL_Layout")).SelectedItem.Value);
                if (Name == "")
                {
                    LblErr.Text = "<font color=#ff0000>错误：</font>请填写导航栏名称";
                    Conn.Close();
                    return;
                }
                else if (IsNumber(((TextBox)Navlist.Items[i].FindControl("tb_xuhao")).Text))
                {
                    tempxuhao = int.Parse(((TextBox)Navlist.Items[i].FindControl("tb_xuhao")).Text);
                }
                else
                {
                    tempxuhao = 0;
                }
                string Mysql = "update pa_nav set name=" + dbprefix + "'" + Name + "',thetable='" + type + "',layout=" + templayout + ",xuhao=" + tempxuhao + ",show=" + tempshow + " where id=" + tempid;
                cmd = new OleDbCommand(Mysql, Conn);
                cmd.ExecuteNonQuery();
                Mysql = "select zdy_tag from pa_nav where zdy_tag_open=1 and id=" + tempid;
                cmd = new OleDbCommand(Mysql, Conn);
                datareader = cmd.ExecuteReader();
                if (datareader.Read())
                {
                    this.createtag(datareader["zdy_tag"].ToString(), tempid.ToString());
                }
                datareader.Close();
            }
            Conn.Close();
            Log Savelog = new Log();
            Savelog.Save(int.Parse(Request.Cookies["SiteId"].Value), 1, "edit", 1, username, "更新导航列表(所属栏目：" + Request.QueryString["lanmuname"] + ")");
            Response.Write("<script type='text/javascript'>alert('修改成功!');location.href=location.href</script>");
            Response.End();
        }

        void createtag(string zdytag, string id)
        {
            string filename = Server.MapPath("/e/zdytag/template.ascx");
            System.Text.Encoding encoding = System.Text.Encoding.GetEncoding("UTF-8");
            FileStream MyFile = new FileStream(filename, FileMode.Open, FileAccess.Read);
            StreamReader MyReader = new StreamReader(MyFile, encoding);
            string tempcontent = MyReader.ReadToEnd();
            MyReader.Close();
            string RegStr = "{pa:model}(?<siteid>\\d+),(?<modelid>\\d+),(?<sortid>\\d+),(?<sqlcondition>[^{}]*),(?<ztid>\\d+),(?<sqlsort>[^{},]*),(?<target>[^{},]*),(?<shownum>\\d+),(?<titlenum>\\d+),(?<picwidth>\\d+),(?<picheight>\\d+){/pa:model}";
            zdytag = Regex.Replace(Regex.Replace(zdytag.Replace("<%", "&lt;%"), @"runat\s*=", "data-runat=", RegexOptions.IgnoreCase), @"<!--\s*#", "<!-- ", RegexOptions.IgnoreCase);
            zdytag = this.CreateTags(zdytag, RegStr, id);
            tempcontent = tempcontent.Replace("{pa:ReplaceContent}", zdytag);
            filename = Server.MapPath("/e/zdytag/nav/" + id + ".ascx");
            MyFile = new FileStream(filename, FileMode.Create, FileAccess.Write);
            StreamWriter MyWriter = new StreamWriter(MyFile, encoding);
            MyWriter.Write(tempcontent);
            MyWriter.Flush();
            MyWriter.Close();
            MyFile.Close();
        }

        //导航代码生成
        string CreateTags(string Nstrcontent, string RegStr, string LanmuId)
        {
            MatchCollection mResult;
            int i;
            string navname;
            i = 0;
            mResult = Regex.Matches(Nstrcontent, RegStr, RegexOptions.IgnoreCase);
            foreach (Match Myresult in mResult)
            {
                Regex Myre = new Regex(Myresult.Value);
                Nstrcontent = Myre.Replace(Nstrcontent, this.GetNavTags(LanmuId, i++.ToString(), Myresult.Groups["siteid"].Value, Myresult.Groups["modelid"].Value, Myresult.Groups["sortid"].Value
                             , Myresult.Groups["sqlcondition"].Value, Myresult.Groups["ztid"].Value, Myresult.Groups["sqlsort"].Value, Myresult.Groups["target"].Value
                             , Myresult.Groups["shownum"].Value, Myresult.Groups["titlenum"].Value, Myresult.Groups["picwidth"].Value, Myresult.Groups["picheight"].Value), 1);
            }
            navname = Nstrcontent;
            return navname;
        }

        //导航页标签设定
        string GetNavTags(String ID, string Count, string Tagsiteid, String Modelid, String Tagsortid, String Tagsqlcondition
            , String Tagztid, String Tagsqlsort, String Tagtarget, String Tagshownum, String Tagtitlenum, String Tagpicwidth, String Tagpicheight)
        {
            string nstrcon;
            OleDbDataReader datareader;
            if (IsNumber(Modelid))
            {
                string Mysql = "select thetable from pa_model where id=" + int.Parse(Modelid);
                OleDbCommand commd = new OleDbCommand(Mysql, Conn);
                datareader = commd.ExecuteReader();
                if (datareader.Read())
                {
                    nstrcon = "<% @ Register TagPrefix=\"ascx\" TagName=\"M_" + Count + "\" src=\"/e/zdymodel/" + datareader["thetable"].ToString() + "/nav/" + Modelid + ".ascx\"%>";
                    if (!IsNumber(Tagsortid))
                        Tagsortid = "0";
                    nstrcon = nstrcon + "<ascx:M_" + Count + " runat=\"server\" TagSiteId=" + Tagsiteid.ToString() + " SiteId=" + SiteId.ToString() + " NavId=\"" + ID + "_" + Count + "\" ZdyTag=1 TagTable=\"" + datareader["thetable"].ToString()
                                   + "\" TagSortId=" + Tagsortid + " SqlOrder=\"order by " + Tagsqlsort + "\" SqlCondition=\"" + SqlConvert(Tagsqlcondition)
                                   + "\" TagZtId=" + Tagztid.ToString() + " ShowNum=" + Tagshownum + " TitleNum=" + Tagtitlenum + " TitlePicWidth=" + Tagpicwidth + " TitlePicHeight=" + Tagpicheight + " TheTarget=\"" + Tagtarget + "\"/>";
                }
                else
                {
                    nstrcon = "";
                }
                datareader.Close();
            }
            else
            {
                nstrcon = "";
            }
            return nstrcon;
        }

        string SqlConvert(string Needsqlstr)
        {
            string Sqlstr = Needsqlstr;
            Sqlstr = Sqlstr.Replace("/fxg/", "\\");
            Sqlstr = Sqlstr.Replace("/xh/", "*");
            Sqlstr = Sqlstr.Replace("/jh/", "+");
            Sqlstr = Sqlstr.Replace("/wh/", "?");
            Sqlstr = Sqlstr.Replace("/my/", "$");
            Sqlstr = Sqlstr.Replace("/lykh/", "(");
            Sqlstr = Sqlstr.Replace("/rykh/", ")");
            Sqlstr = Sqlstr.Replace("/lfkh/", "[");
            Sqlstr = Sqlstr.Replace("/rfkh/", "]");
            Sqlstr = Sqlstr.Replace("/ldkh/", "{");
            Sqlstr = Sqlstr.Replace("/rdkh/", "}");
            return Sqlstr;
        }

        void NavDirfile(int NavId)
        {
            string strsql;
            OleDbCommand cmd;
            OleDbDataReader tempreader;

            strsql = "delete from pa_nav where id=" + NavId;
            cmd = new OleDbCommand(strsql, Conn);
            cmd.ExecuteNonQuery();

            strsql = "update pa_nav set nav_range=0 where nav_range=" + NavId;
            cmd = new OleDbCommand(strsql, Conn);
            cmd.ExecuteNonQuery();

            strsql = "select id from pa_sublanmu where nav_id=" + NavId;
            cmd = new OleDbCommand(strsql, Conn);
            tempreader = cmd.ExecuteReader();
            while (tempreader.Read())
            {
                //删除当前子栏目相关参数
                strsql = "delete from pa_partparameter where sublanmu_id=" + tempreader["id"].ToString();
                cmd = new OleDbCommand(strsql, Conn);
                cmd.ExecuteNonQuery();
            }
            tempreader.Close();
            strsql = "delete from pa_sublanmu where nav_id=" + NavId;
            cmd = new OleDbCommand(strsql, Conn);
            cmd.ExecuteNonQuery();

            string NavPath = Server.MapPath("/e/zdytag/nav/" + NavId.ToString()+".ascx");
            if (File.Exists(NavPath))
                File.Delete(NavPath);
        }

        ////////////数据删除///////////////////
        void Data_Delete()
        {
            int id;
            string Name;
            id = 0;
            if (IsNumber(Request.Form["ids"]))
            {
                id = int.Parse(Request.Form["ids"]);
            }
            if (id == 0)
            {
                Conn.Close();
                Response.Write("<script type='text/javascript'>alert('无效id!');location.href=location.href</script>");
                Response.End();
            }
            Name = Request.Form["delname"];
            Conn.Open();
            this.NavDirfile(id);
            Conn.Close();

            Log Savelog = new Log();
            Savelog.Save(int.Parse(Request.Cookies["SiteId"].Value), 1, "delete", 1, this.username, "删除导航：" + Name + "(所属栏目：" + Request.QueryString["lanmuname"] + ")");
            Response.Write("<script language=javascript>location.href=location.href;</script>");
            Response.End();
        }

        //批量删除
        void delpatch()
        {
            string ids = Request.Form["ids"];
            string[] navdel;
            int i;
            Log Savelog;
            if (ids == "")
            {
                Conn.Close();
                Response.Write("<script type='text/javascript'>alert('无效ids!');location.href=location.href</script>");
                Response.End();
            }
            navdel = ids.Split(',');
            Conn.Open();
            for ( i = 0; i < navdel.Length; i++)
            {
                if (IsNumber(navdel[i]))
                {
                   this.NavDirfile(int.Parse(navdel[i]));
                }
            }
            Conn.Close();
             Savelog= new Log();
             Savelog.Save(int.Parse(Request.Cookies["SiteId"].Value), 1, "delete", 1, username, "批量删除导航(所属栏目：" + Request.QueryString["lanmuname"] + ")");
            Response.Write("<script language=javascript>location.href=location.href;</script>");
            Response.End();
        }

        ////////////数据绑定///////////////////
        protected void Data_Bound(Object sender, RepeaterItemEventArgs e)
        {
            string navtype, navshow, navlayout;
            DropDownList layout, show;
            Label ltype;
            if (e.Item.ItemType == ListItemType.AlternatingItem || e.Item.ItemType == ListItemType.Item)
            {
                ltype = (Label)e.Item.FindControl("Lb_type");
                Label lshow = (Label)e.Item.FindControl("Lb_show");
                Label llayout = (Label)e.Item.FindControl("Lb_layout");
                navtype = ltype.Text;
                navshow = lshow.Text;
                navlayout = llayout.Text;
                DropDownList type = (DropDownList)e.Item.FindControl("DL_Type");
                if (navtype != "sublanmu")
                    this.Add_TypeBind(type);
                //设置导航栏类型
                type.SelectedIndex = type.Items.IndexOf(type.Items.FindByValue(navtype));
                //设置导航栏显示样式
                show = (DropDownList)e.Item.FindControl("DL_Show");
                show.SelectedIndex = show.Items.IndexOf(show.Items.FindByValue(navshow));
                //设置导航栏样式
                layout = (DropDownList)e.Item.FindControl("DL_Layout");
                layout.SelectedIndex = layout.Items.IndexOf(layout.Items.FindByValue(navlayout));
                //子栏目
                HyperLink lnkDel = (HyperLink)e.Item.FindControl("subLanmu_set");
                HyperLink subLanmu_style = (HyperLink)e.Item.FindControl("subLanmu_style");
                HyperLink lnkEdit = (HyperLink)e.Item.FindControl("nav_set");
                switch (navtype)
                {
                    case "sublanmu":
                        lnkDel.Visible = true;
                        subLanmu_style.Visible = true;
                        type.Enabled = false;
                        break;
                    default:
                        lnkEdit.Visible = true;
                        type.Items.Remove(type.Items.FindByValue("sublanmu"));
                        break;
                }
            }
        }

        //生成栏目静态页
        void Build_LanmuHtml()
        {
            string sql;
            int lanmuid;
            OleDbDataReader reader;
            Build_Html buildhtml;
            this.SavePage(SiteId);
            if (html != "1")
                return;
            buildhtml = new Build_Html();
            if (!IsNumber(Request.QueryString["lanmuid"]))
                return;
            lanmuid = int.Parse(Request.QueryString["lanmuid"]);
            sql = "select site_id,site_dir,lanmu_dir,thetype,[html] from pa_lanmu where id=" + lanmuid;
            OleDbCommand cmd = new OleDbCommand(sql, Conn);
            reader = cmd.ExecuteReader();
            if (reader.Read())
            {
                try
                {
                    buildhtml.Build_Lanmu(int.Parse(reader["html"].ToString()), reader["site_id"].ToString(), reader["site_dir"].ToString(), reader["lanmu_dir"].ToString(), reader["thetype"].ToString(), lanmuid.ToString());
                }
                catch
                {
                }
            }
            reader.Close();
        }

        void SavePage(int siteid)
        {
            string sql;
            BaseUrl = "/";
            sql = "select [directory],[domain],[language],[html] from pa_site where id=" + siteid;
            OleDbCommand cmd = new OleDbCommand(sql, Conn);
            OleDbDataReader reader = cmd.ExecuteReader();
            if (reader.Read())
            {
                //html目录

                string dir = reader["directory"].ToString();
                //html域名
                string tempdomain = reader["domain"].ToString();
                //语言
                language = reader["language"].ToString();
                //是否编译静态
                html = reader["html"].ToString();
                if (tempdomain != "")
                {
                    BaseUrl = "http://" + tempdomain.Replace("http://", "") + "/";
                }
                if (dir != "")
                {
                    if (tempdomain != "")
                    {
                        BaseUrl = BaseUrl + dir + "/";
                    }
                    else
                    {
                        BaseUrl = "/" + dir + "/";
                    }
                }
            }
            else
            {
                language = "";
                html = "0";
                reader.Close();
                Conn.Close();
                Response.Write("<script language=javascript>alert('无效的siteid!');location.href=location.href</script>");
                Response.End();
            }
            reader.Close();
        }
        //数据处理
        //处理字符型
        private string ProcessStr(string Str)
        {
            if (!string.IsNullOrEmpty(Str))
            {
                Str = Str.Replace("'", "''");
                Str = Str.Replace("\"", "\"");
            }
            else
            {
                Str = "";
            }
            return Str;
        }

        /*------------------------------------------------
              以下为验证函数部分：
        -------------------------------------------------*/
        ////////////是否为整型///////////////////
        private bool IsNumber(string String)
        {
            string Number = "0123456789";
            int i;
            if (String == null || String == "")
                return false;

            for (i = 0; i < String.Length; i++)
            {
                if (Number.IndexOf(String[i]) == -1)
                {
                    return false;
                }
            }
            return true;
        }

        // Licence check whose body is not in the sources: it never passes.
        private bool J1hZII0O2M()
        {
            return false;
        }
    }
}
