/*
 * Defines and edits the fields of a table named by the "table" query string, backing a form whose
 * markup reads the protected string fields. Without a posted "post" value, Page_Load reads the
 * field prefix from a per-site XML file, loads a pa_field row when act=edit and builds option tags
 * for the relation-table list. When "post" is "add" or "edit", SaveField checks the posted values;
 * on add it also rejects duplicates and runs ALTER TABLE to create the column. It then writes the
 * pa_field row through a data adapter, logs the change and answers with a script that calls
 * parent.postover.
 */
using System;
namespace ValsaLia
{
    public class field_add : System.Web.UI.Page
    {
        protected System.Web.UI.WebControls.Label LblErr;
        /// <summary>
        /// Shared connection built in Page_Load. LoadField and LoadTableList expect it already
        /// open, while SaveField opens and closes it itself.
        /// </summary>
        private System.Data.OleDb.OleDbConnection conn;
        /// <summary>
        /// Holds the table name from the query string. It is stored in pa_field.thetable and, on
        /// add, is the target of the ALTER TABLE.
        /// </summary>
        protected string TheTable;
        protected string FieldPrefix;
        protected string Field;
        protected string Field_name;
        protected string Field_type;
        protected string Field_value;
        protected string Field_defaultvalue;
        protected string Field_item;
        /// <summary>
        /// Starts null and is built with +=, which treats null as empty, so it holds only the
        /// option tags appended by LoadTableList.
        /// </summary>
        protected string TableList;
        protected string Field_relation_table;
        /// <summary>
        /// The save path stores this through int.Parse, so the posted value must be an integer
        /// string.
        /// </summary>
        protected string Filed_multiple_choice;
        protected string Field_style;
        protected string Field_fckstyle;
        protected string Field_ext;
        protected string Field_maxupload;
        protected string Field_maxnum;
        protected string Field_tip;
        protected string Field_mustitem;
        protected string Field_additem;
        protected string Field_edititem;
        protected string Field_tgitem;
        protected string Field_memberitem;
        protected string Field_masteritem;
        protected string Field_searchitem;
        protected string Field_searchmustitem;
        protected string Field_collectionitem;
        protected string Field_sortitem;
        protected string Field_onlyitem;
        protected string Field_masterlistitem;
        protected string Field_memberlistitem;
        protected string Field_listitem_words;
        protected string Field_Attribute;
        protected string Field_SubmitJs;
        protected string Xuhao;
        protected string Member_Form_Add;
        protected string Master_Form_Add;
        protected string Member_Form_Edit;
        protected string Master_Form_Edit;
        private int siteId;
        private string userName;
        private string lc;
        private string domain;
        protected void Page_Load(object src, EventArgs e)
        {
            // Master_Check runs before anything else; the _UserName it leaves is the name
            // SaveField writes to the log.
            Master_Valicate validate = new Master_Valicate();
            validate.Master_Check();
            userName = validate._UserName;
            lc = validate._LC;
            domain = validate._Domain;
            // The SiteId cookie must be present and numeric: a missing cookie throws
            // NullReferenceException and a non-numeric value throws FormatException.
            siteId = int.Parse(Request.Cookies["SiteId"].Value);
            // With no table the browser is sent back, and Response.End stops the request, so
            // nothing below runs with an empty table name.
            if ((Request.QueryString["table"] == null))
            {
                TheTable = "";
                Response.Write("<script>history.back()</script>");
                Response.End();
            }
            else
            {
                TheTable = Request.QueryString["table"];
            }
            Conn myConn = new Conn();
            conn = myConn.OleDbConn();
            // Only "add" and "edit" lead to a save, which ends the response. Any other value falls
            // through to rendering the form.
            string post = Request.Form["post"];
            if ((post != null))
            {
                switch (post)
                {
                    case "add":
                        SaveField(0);
                        return;
                    case "edit":
                        // The edit id is parsed straight from the query string, so a missing or
                        // non-numeric id throws here.
                        SaveField(int.Parse(Request.QueryString["id"]));
                        return;
                }
            }
            // These defaults suit a new field. LoadField overwrites all three when an existing
            // field is edited.
            LoadFieldPrefix();
            Field_onlyitem = "0";
            Field_masteritem = "1";
            Field_memberitem = "1";
            // Opened here because LoadField and LoadTableList both run their readers on conn
            // without opening it.
            conn.Open();
            if (Request.QueryString["act"] == "edit")
            {
                if (!IsNumeric(Request.QueryString["id"]))
                {
                    Response.Write("<script>history.back()</script>");
                    Response.End();
                }
                LoadField();
            }
            // On add, Field_relation_table is still null, so no option is marked selected; on
            // edit, the stored relation table is preselected.
            LoadTableList(Field_relation_table);
            conn.Close();
        }
        private void LoadField()
        {
            // Page_Load has already checked the id with IsNumeric, but an all-digit value such as
            // "99999999999" still overflows int.Parse.
            int id = int.Parse(Request.QueryString["id"]);
            string sql = "select * from pa_field  where id=" + id;
            System.Data.OleDb.OleDbCommand cmd = new System.Data.OleDb.OleDbCommand(sql, conn);
            System.Data.OleDb.OleDbDataReader reader = cmd.ExecuteReader();
            if (reader.Read())
            {
                // Text values are HtmlEncoded for output into the form, while flags, the relation
                // table, fck_style and listitem_words are copied as stored.
                Field = Server.HtmlEncode(reader["field"].ToString());
                Field_name = Server.HtmlEncode(reader["field_name"].ToString());
                Field_type = Server.HtmlEncode(reader["field_type"].ToString());
                Field_value = Server.HtmlEncode(reader["value_type"].ToString());
                Field_defaultvalue = Server.HtmlEncode(reader["defaultvalue"].ToString());
                Field_item = Server.HtmlEncode(reader["items"].ToString());
                Field_relation_table = reader["relation_table"].ToString();
                Filed_multiple_choice = reader["multiple_choice"].ToString();
                Field_style = Server.HtmlEncode(reader["style"].ToString());
                Field_fckstyle = reader["fck_style"].ToString();
                Field_ext = Server.HtmlEncode(reader["file_ext"].ToString());
                Field_maxupload = Server.HtmlEncode(reader["maxfilesize"].ToString());
                Field_maxnum = reader["max_num"].ToString();
                Field_tip = Server.HtmlEncode(reader["field_tip"].ToString());
                Field_mustitem = reader["mustitem"].ToString();
                Field_additem = reader["additem"].ToString();
                Field_edititem = reader["edititem"].ToString();
                Field_tgitem = reader["tgitem"].ToString();
                Field_onlyitem = reader["onlyitem"].ToString();
                Field_searchitem = reader["searchitem"].ToString();
                Field_searchmustitem = reader["searchmustitem"].ToString();
                Field_collectionitem = reader["collectionitem"].ToString();
                Field_sortitem = Server.HtmlEncode(reader["sortitem"].ToString());
                Field_memberitem = reader["memberitem"].ToString();
                Field_masteritem = reader["masteritem"].ToString();
                Field_masterlistitem = reader["masterlistitem"].ToString();
                Field_memberlistitem = reader["memberlistitem"].ToString();
                Field_listitem_words = reader["listitem_words"].ToString();
                Field_Attribute = Server.HtmlEncode(reader["field_attribute"].ToString());
                Field_SubmitJs = Server.HtmlEncode(reader["submit_js"].ToString());
                Xuhao = Server.HtmlEncode(reader["xuhao"].ToString());
                Member_Form_Add = Server.HtmlEncode(reader["member_form_add"].ToString());
                Member_Form_Edit = Server.HtmlEncode(reader["member_form_edit"].ToString());
                Master_Form_Add = Server.HtmlEncode(reader["master_form_add"].ToString());
                Master_Form_Edit = Server.HtmlEncode(reader["master_form_edit"].ToString());
            }
            else
            {
                // When no row has this id, a message is written and Response.End stops the page,
                // so the form never renders with empty values.
                Response.Write("字段不存在！");
                Response.End();
            }
            reader.Close();
        }
        private void LoadTableList(string selected)
        {
            // site_ids holds a comma-wrapped id list. For siteId 3 the pattern '%,3,%' matches
            // ",1,3,7," but not ",13,". Rows come out ordered by xuhao.
            string sql = "select thetable,table_name from pa_table where site_ids like '%," + siteId + ",%'  order by xuhao";
            System.Data.OleDb.OleDbCommand cmd = new System.Data.OleDb.OleDbCommand(sql, conn);
            System.Data.OleDb.OleDbDataReader reader = cmd.ExecuteReader();
            while (reader.Read())
            {
                // An option is marked selected only when its thetable equals the selected value
                // exactly, case included.
                TableList += "<option value='" + reader["thetable"].ToString() + "' " + ((selected == reader["thetable"].ToString()) ? "selected" : "") + ">" + reader["table_name"].ToString() + "</option>";
            }
            reader.Close();
        }
        /// <summary>
        /// An id of 0 means add and a positive id means edit. The method always finishes with
        /// Response.End, so Page_Load's return after it never leads to rendering.
        /// </summary>
        private void SaveField(int id)
        {
            string fieldName = Request.Form["f_name"];
            string field = Request.Form["f_field"];
            string fieldType = Request.Form["f_type"];
            string valueType = Request.Form["f_value"];
            if (id > 0)
            {
                // When editing, the value type is read from "field_value" instead of "f_value".
                valueType = Request.Form["field_value"];
            }
            string defaultValue = Request.Form["f_dfvalue"];
            string style = Request.Form["f_style"];
            string fckStyle = Request.Form["f_fckstyle"];
            // Trim is called on the posted value, so the form must always send f_item. The same
            // holds for f_ext, f_attribute, f_submit_js and the four form-template fields.
            string items = Request.Form["f_item"].Trim();
            Field_relation_table = Request.Form["f_RelationTable"];
            Filed_multiple_choice = Request.Form["f_Multiple_Choice"];
            string fileExt = Request.Form["f_ext"].Trim();
            // Defaults to 1024 unless f_maxsize is all digits: "2048" gives 2048, while "2k" or an
            // empty value keeps 1024.
            int maxSize = 1024;
            if (IsNumeric(Request.Form["f_maxsize"]))
            {
                maxSize = int.Parse(Request.Form["f_maxsize"]);
            }
            int maxNum = 0;
            if (IsNumeric(Request.Form["f_maxnum"]))
            {
                maxNum = int.Parse(Request.Form["f_maxnum"]);
            }
            Field_tip = Request.Form["f_tip"];
            // These flags are parsed without a check, so each must be posted as an integer or the
            // save throws.
            int addItem = int.Parse(Request.Form["f_additem"]);
            int editItem = int.Parse(Request.Form["f_edititem"]);
            int mustItem = int.Parse(Request.Form["f_mustitem"]);
            int masterItem = 0;
            int memberItem = 0;
            // Any all-digit value turns this on, so even a posted "0" gives 1. Only an absent or
            // non-digit value leaves 0. The same rule applies to memberItem and to both list flags
            // below.
            if (IsNumeric(Request.Form["f_masteritem"]))
            {
                masterItem = 1;
            }
            if (IsNumeric(Request.Form["f_memberitem"]))
            {
                memberItem = 1;
            }
            int masterListItem = 0;
            int memberListItem = 0;
            int listItemWords = 50;
            if (IsNumeric(Request.Form["f_masterlistitem"]))
            {
                masterListItem = 1;
            }
            if (IsNumeric(Request.Form["f_memberlistitem"]))
            {
                memberListItem = 1;
            }
            // The word count defaults to 50 unless an all-digit value is posted.
            if (IsNumeric(Request.Form["f_listitem_words"]))
            {
                listItemWords = int.Parse(Request.Form["f_listitem_words"]);
            }
            int tgItem = int.Parse(Request.Form["f_tgitem"]);
            int onlyItem = int.Parse(Request.Form["f_onlyitem"]);
            int searchItem = 0;
            if (IsNumeric(Request.Form["f_searchitem"]))
            {
                searchItem = int.Parse(Request.Form["f_searchitem"]);
            }
            // A search flag of 1 becomes 2 for value types other than nvarchar and ntext, for
            // example int. The check uses the value type as posted, before the add branch below
            // may rewrite it.
            if (valueType != "nvarchar" && valueType != "ntext" && searchItem == 1)
            {
                searchItem = 2;
            }
            int searchMustItem = 0;
            if (IsNumeric(Request.Form["f_searchmustitem"]))
            {
                searchMustItem = int.Parse(Request.Form["f_searchmustitem"]);
            }
            int collectionItem = int.Parse(Request.Form["f_collectionitem"]);
            int sortItem = int.Parse(Request.Form["f_sortitem"]);
            string attribute = Request.Form["f_attribute"].Trim();
            Field_SubmitJs = Request.Form["f_submit_js"].Trim();
            int xuhao = 1;
            if (IsNumeric(Request.Form["f_xuhao"]))
            {
                xuhao = int.Parse(Request.Form["f_xuhao"]);
            }
            // Only an empty name is caught here. An absent f_name gives null and passes this
            // check.
            if (fieldName == "")
            {
                Response.Write("<script type='text/javascript'>parent.postover('对不起，请填写字段名称!');</script>");
                Response.End();
                return;
            }
            // Both names are spliced into SQL text below, so they are limited to ASCII letters,
            // digits and underscore.
            if (!IsValidFieldName(field) || !IsValidFieldName(TheTable))
            {
                Response.Write("<script type='text/javascript'>parent.postover('对不起，请正确填写字段!');</script>");
                Response.End();
                return;
            }
            conn.Open();
            if (id == 0)
            {
                // A field name must be unique within its table. An existing row stops the add
                // before any column is created.
                string sql = "select id from pa_field  where field='" + field + "' and thetable='" + TheTable + "'";
                System.Data.OleDb.OleDbCommand cmd = new System.Data.OleDb.OleDbCommand(sql, conn);
                System.Data.OleDb.OleDbDataReader reader = cmd.ExecuteReader();
                if (reader.Read())
                {
                    // The connection is closed here because Response.End skips the Close at the
                    // end of the method.
                    conn.Close();
                    Response.Write("<script type='text/javascript'>parent.postover('字段" + field + "已经存在,请重新设置一个新字段');</script>");
                    Response.End();
                    return;
                }
                // nvarchar(250) is the default. textarea and editor become ntext and force the
                // value type to ntext. images and files get nvarchar(50) and keep their value
                // type. text, select and radio map int, float or datetime to that column type;
                // other types get the value type "nvarchar".
                string columnType = "nvarchar(250)";
                switch (fieldType)
                {
                    case "textarea":
                    case "editor":
                        columnType = "ntext";
                        valueType = "ntext";
                        break;
                    case "images":
                    case "files":
                        columnType = "nvarchar(50)";
                        break;
                    default:
                        if (fieldType == "text" || fieldType == "select" || fieldType == "radio")
                        {
                            switch (valueType)
                            {
                                case "int":
                                    columnType = "int";
                                    break;
                                case "float":
                                    columnType = "float";
                                    break;
                                case "datetime":
                                    columnType = "datetime";
                                    break;
                            }
                        }
                        else
                        {
                            valueType = "nvarchar";
                        }
                        break;
                }
                // For example, table "pa_news", field "price" and value type "int" give "alter
                // table pa_news add price int null". This runs only on add, so editing never
                // changes the physical column.
                sql = "alter table " + TheTable + " add " + field + " " + columnType + " null";
                cmd = new System.Data.OleDb.OleDbCommand(sql, conn);
                cmd.ExecuteNonQuery();
            }
            string selectSql;
            if (id > 0)
            {
                // Editing selects the single row. Adding loads pa_field so the adapter has its
                // schema, and the command builder derives the insert or update command from this
                // select.
                selectSql = "select * from pa_field where id=" + id;
            }
            else
            {
                selectSql = "select * from pa_field";
            }
            System.Data.DataSet ds = new System.Data.DataSet();
            System.Data.OleDb.OleDbDataAdapter adapter = new System.Data.OleDb.OleDbDataAdapter(selectSql, conn);
            System.Data.OleDb.OleDbCommandBuilder builder = new System.Data.OleDb.OleDbCommandBuilder(adapter);
            adapter.Fill(ds, "tb");
            System.Data.DataRow row;
            if (id > 0)
            {
                // An edit id with no matching row leaves the table empty, and Rows[0] throws.
                row = ds.Tables["tb"].Rows[0];
            }
            else
            {
                row = ds.Tables["tb"].NewRow();
            }
            row["thetable"] = TheTable;
            row["field"] = field;
            row["field_name"] = fieldName;
            row["field_type"] = fieldType;
            row["value_type"] = valueType;
            row["defaultvalue"] = defaultValue;
            row["items"] = items;
            row["relation_table"] = Field_relation_table;
            // A missing or non-numeric f_Multiple_Choice throws here, after the column has already
            // been added on the add path.
            row["multiple_choice"] = int.Parse(Filed_multiple_choice);
            row["style"] = style;
            row["fck_style"] = fckStyle;
            row["file_ext"] = fileExt;
            row["maxfilesize"] = maxSize;
            row["max_num"] = maxNum;
            row["field_tip"] = Field_tip;
            row["mustitem"] = mustItem;
            row["additem"] = addItem;
            row["edititem"] = editItem;
            row["tgitem"] = tgItem;
            row["searchitem"] = searchItem;
            row["searchmustitem"] = searchMustItem;
            row["onlyitem"] = onlyItem;
            row["collectionitem"] = collectionItem;
            row["sortitem"] = sortItem;
            row["masteritem"] = masterItem;
            row["memberitem"] = memberItem;
            row["masterlistitem"] = masterListItem;
            row["memberlistitem"] = memberListItem;
            row["listitem_words"] = listItemWords;
            row["field_attribute"] = attribute;
            row["submit_js"] = Field_SubmitJs;
            row["xuhao"] = xuhao;
            row["member_form_add"] = Request.Form["member_form_add"].Trim();
            row["member_form_edit"] = Request.Form["member_form_edit"].Trim();
            row["master_form_add"] = Request.Form["master_form_add"].Trim();
            row["master_form_edit"] = Request.Form["master_form_edit"].Trim();
            // Only new rows get sys_field 0 and show 1. Edits leave both columns as they were.
            if (id == 0)
            {
                row["sys_field"] = 0;
                row["show"] = 1;
                ds.Tables["tb"].Rows.Add(row);
            }
            // Update sends the generated INSERT for an added row or UPDATE for the changed one.
            adapter.Update(ds, "tb");
            conn.Close();
            Log log = new Log();
            if (id == 0)
            {
                // The site id is parsed from the cookie again, and the log text uses the raw
                // query-string table name. The written script then passes "add" or "edit" to the
                // parent's postover.
                log.Save(int.Parse(Request.Cookies["SiteId"].Value), 1, "add", 1, userName, "增加字段：" + field + "(所属表:" + Request.QueryString["table"] + ")");
                Response.Write("<script type='text/javascript'>parent.postover('add');</script>");
            }
            else
            {
                log.Save(int.Parse(Request.Cookies["SiteId"].Value), 1, "edit", 1, userName, "修改字段：" + field + "(所属表:" + Request.QueryString["table"] + ")");
                Response.Write("<script type='text/javascript'>parent.postover('edit');</script>");
            }
            Response.End();
        }
        private void LoadFieldPrefix()
        {
            // Each site has its own settings file. It is created by copying site.xml the first
            // time it is missing.
            string siteFile = "/e/incs/site_" + siteId.ToString() + ".xml";
            string defaultFile = "/e/incs/site.xml";
            if (!System.IO.File.Exists(Server.MapPath(siteFile)))
            {
                System.IO.File.Copy(Server.MapPath(defaultFile), Server.MapPath(siteFile));
            }
            System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
            // With no resolver set, the loader fetches no external DTDs or entities while reading
            // the file.
            doc.XmlResolver = null;
            doc.Load(Server.MapPath(siteFile));
            System.Xml.XmlNodeList nodes = doc.SelectSingleNode("ValsaLiaConfig/Master").ChildNodes;
            foreach (System.Xml.XmlNode node in nodes)
            {
                // Every child of Master is cast to XmlElement, so a comment or text node there
                // throws InvalidCastException.
                System.Xml.XmlElement element = (System.Xml.XmlElement)node;
                string name = element.Name;
                if (name != null)
                {
                    switch (name)
                    {
                        case "FieldPrefix":
                            // If FieldPrefix appears more than once, the last one wins.
                            FieldPrefix = element.InnerText;
                            break;
                    }
                }
            }
            if ((FieldPrefix == null))
            {
                // Falls back to "pa_" when the file has no FieldPrefix element.
                FieldPrefix = "pa_";
            }
        }
        /// <summary>
        /// Returns false for null or empty input. Otherwise every character, after lowercasing,
        /// must be an ASCII letter, digit or underscore: "Title_2" passes and "title-2" fails.
        /// </summary>
        private bool IsValidFieldName(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return false;
            }
            string allowed = "0123456789abcdefghijklmnopqrstuvwxyz_";
            string lower = value.ToLower();
            for (int index = 0; index < lower.Length; index++)
            {
                if (allowed.IndexOf(lower[index]) == -1)
                {
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Accepts only ASCII digits, so "-5", "1.5" and "+3" are false. Length is not bounded, so
        /// a very long digit string still passes and overflows the int.Parse calls that follow it.
        /// </summary>
        private bool IsNumeric(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return false;
            }
            string digits = "0123456789";
            string lower = value.ToLower();
            for (int index = 0; index < lower.Length; index++)
            {
                if (digits.IndexOf(lower[index]) == -1)
                {
                    return false;
                }
            }
            return true;
        }
    }
}
