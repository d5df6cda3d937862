/*
 * Adds or edits one step of a workflow, stored as a row in pa_work_node, through a single shared
 * OleDb connection that Page_Load opens and closes. When workid is all digits, a form post with
 * tijiao set to "yes" goes to SaveNode. Otherwise the page calls LoadNode (only when nodeid is
 * numeric) and then LoadBackOptions. That order matters because LoadBackOptions pre-selects the
 * option whose id equals the Rework_Node that LoadNode read. SaveNode writes the row, reassigns
 * pending issues if the operator changed, logs the action, answers the parent window with script
 * and ends the response.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Data.OleDb;

namespace ValsaLia
{
    public class work_node_add : System.Web.UI.Page
    {
        /// <summary>
        /// These fields hold the node's values as strings. Can_Edit, Can_Delete and Send_Notice
        /// hold "1" or "0" when saved.
        /// </summary>
        protected string NodeName, Work_User, Can_Edit, Can_Delete, Description, Process_Name, Rework_Name, Rework_Node, Recheck_Mode, Pass_Name, Back_Options, Send_Notice;
        private OleDbConnection conn;
        private string UserName;
        private int SiteId;
        protected void Page_Load(object src, EventArgs e)
        {
            Master_Valicate mv = new Master_Valicate();
            mv.Master_Check();
            UserName = mv._UserName;
            // The SiteId cookie must hold an integer. It is stamped onto every saved row.
            SiteId = int.Parse(Request.Cookies["SiteId"].Value);
            Conn MyConn = new Conn();
            conn = MyConn.OleDbConn();
            // LoadNode, LoadBackOptions and SaveNode all assume this connection is already open.
            conn.Open();
            // If workid is missing or not all digits, nothing is loaded or saved and the
            // connection is just closed.
            if (this.IsNumeric(Request.QueryString["workid"]) == true)
            {
                if (Request.Form["tijiao"] == "yes")
                {
                    this.SaveNode();
                }
                else
                {
                    // For a new node the fields stay null, so no back option is pre-selected.
                    if (this.IsNumeric(Request.QueryString["nodeid"]) == true)
                    {
                        this.LoadNode();
                    }
                    this.LoadBackOptions();
                }
            }
            conn.Close();
        }

        private void LoadNode()
        {
            string strSql = "select * from pa_work_node where id=" + int.Parse(Request.QueryString["nodeid"]);
            OleDbCommand odcGet = new OleDbCommand(strSql, conn);
            OleDbDataReader odrGet = odcGet.ExecuteReader();
            // If no row has that id, every field stays null.
            if (odrGet.Read())
            {
                NodeName = odrGet["name"].ToString();
                Can_Delete = odrGet["can_delete"].ToString();
                Description = odrGet["description"].ToString();
                Process_Name = odrGet["process_name"].ToString();
                Pass_Name = odrGet["pass_name"].ToString();
                Rework_Name = odrGet["rework_name"].ToString();
                Rework_Node = odrGet["rework_node"].ToString();
                Send_Notice = odrGet["send_notice"].ToString();
                Work_User = odrGet["work_username"].ToString();
                Can_Edit = odrGet["can_edit"].ToString();
                Recheck_Mode = odrGet["recheck_mode"].ToString();
            }
            odrGet.Close();
        }

        private void LoadBackOptions()
        {
            Back_Options = "";
            int TId = int.Parse(Request.QueryString["workid"]);
            string Sql;
            // When editing, only steps of the same workflow with a smaller id are offered as
            // rework targets, newest first. For example, nodeid 7 lists ids 6, 5 and so on. A new
            // node lists every step of the workflow.
            if (this.IsNumeric(Request.QueryString["nodeid"]) == true)
            {
                Sql = "select id,[name] from pa_work_node where id<" + int.Parse(Request.QueryString["nodeid"]) + " and work_id=" + TId + " order by id desc";
            }
            else
            {
                Sql = "select id,[name] from pa_work_node where work_id=" + TId + " order by id desc";
            }
            OleDbCommand odcSort = new OleDbCommand(Sql, conn);
            OleDbDataReader odrSort = odcSort.ExecuteReader();
            while (odrSort.Read())
            {
                // The ids are compared as strings, so a Rework_Node of "5" selects the option for
                // id 5.
                if (Rework_Node == odrSort["id"].ToString())
                {
                    Back_Options += "<option value='" + odrSort["id"].ToString() + "' selected>" + HttpUtility.HtmlEncode(odrSort["name"].ToString()) + "</option>";
                }
                else
                {
                    Back_Options += "<option value='" + odrSort["id"].ToString() + "'>" + HttpUtility.HtmlEncode(odrSort["name"].ToString()) + "</option>";
                }
            }
            odrSort.Close();
        }

        private void SaveNode()
        {
            // Any value other than "1", including an absent checkbox, is stored as "0".
            if (Request.Form["send_notice"] == "1")
            {
                Send_Notice = "1";
            }
            else
            {
                Send_Notice = "0";
            }
            NodeName = Request.Form["node_name"];
            Description = Request.Form["node_description"];
            Process_Name = Request.Form["process_name"];
            Pass_Name = Request.Form["pass_name"];
            Work_User = Request.Form["work_username"];
            Rework_Name = Request.Form["rework_name"];
            Rework_Node = Request.Form["rework_node"];
            Recheck_Mode = Request.Form["recheck_mode"];
            // On an empty name or operator, an alert script reloads the page, and Response.End
            // stops the request before anything is written.
            if (NodeName == "")
            {
                Response.Write("<script type='text/javascript'>alert('请填写步骤名称!');location.href=location.href;</script>");
                Response.End();
            }
            if (Work_User == "")
            {
                Response.Write("<script type='text/javascript'>alert('请填写操作用户!');location.href=location.href;</script>");
                Response.End();
            }
            if (Request.Form["can_edit"] == "1")
            {
                Can_Edit = "1";
            }
            else
            {
                Can_Edit = "0";
            }
            if (Request.Form["can_delete"] == "1")
            {
                Can_Delete = "1";
            }
            else
            {
                Can_Delete = "0";
            }
            int WorkId = int.Parse(Request.QueryString["workid"]);
            int ProcessId = 0;
            string selectSql;
            // A nodeid of "0" is treated like a missing one, so a new node is inserted.
            if (this.IsNumeric(Request.QueryString["nodeid"]) && Request.QueryString["nodeid"] != "0")
            {
                ProcessId = int.Parse(Request.QueryString["nodeid"]);
                selectSql = "select * from pa_work_node where work_id=" + WorkId + " and id=" + ProcessId;
            }
            else
            {
                // For a new node, the whole workflow is selected only so the adapter gets the
                // table schema and the command builder can derive the INSERT.
                selectSql = "select * from pa_work_node where work_id=" + WorkId + "";
            }
            DataSet Ds = new DataSet();
            OleDbDataAdapter odaCmd = new OleDbDataAdapter(selectSql, conn);
            OleDbCommandBuilder odcb = new OleDbCommandBuilder(odaCmd);
            odaCmd.Fill(Ds, "tb");
            DataRow drMyRow;
            if (this.IsNumeric(Request.QueryString["nodeid"]) && Request.QueryString["nodeid"] != "0")
            {
                // The node must belong to this workid, or the filled table has no row to edit.
                drMyRow = Ds.Tables["tb"].Rows[0];
            }
            else
            {
                drMyRow = Ds.Tables["tb"].NewRow();
            }
            drMyRow["site_id"] = SiteId;
            drMyRow["work_id"] = WorkId;
            drMyRow["name"] = NodeName;
            drMyRow["work_username"] = Work_User;
            drMyRow["send_notice"] = int.Parse(Send_Notice);
            drMyRow["can_edit"] = int.Parse(Can_Edit);
            drMyRow["can_delete"] = int.Parse(Can_Delete);
            drMyRow["description"] = Description;
            drMyRow["process_name"] = Process_Name;
            drMyRow["pass_name"] = Pass_Name;
            drMyRow["rework_name"] = Rework_Name;
            // The rework_node and recheck_mode form fields must parse as integers, or int.Parse
            // throws before anything is saved.
            drMyRow["rework_node"] = int.Parse(Rework_Node);
            drMyRow["recheck_mode"] = int.Parse(Recheck_Mode);
            // A new row has to be added to the table so that Update inserts it. An edited row is
            // already in the table, so Update changes it in place.
            if (ProcessId == 0)
            {
                Ds.Tables["tb"].Rows.Add(drMyRow);
            }
            odaCmd.Update(Ds, "tb");
            string OldWorkUser = Request.Form["Old_Work_User"];

            // The assigned operator counts as changed only when the two names differ ignoring
            // case, so "Admin" to "admin" triggers no update. The issue rows still unchecked
            // (detail_checked=0) for this workflow and step then move to the new operator.
            if (ProcessId > 0 && OldWorkUser.ToLower() != Work_User.ToLower())
            {
                string strSql = "update pa_issuedata set work_username=? where detail_checked=0 and work_id=" + WorkId + " and work_node=" + ProcessId + "";
                OleDbCommand Update = new OleDbCommand(strSql, conn);
                // OleDb binds "?" placeholders by position, so the parameter name is only a label.
                Update.Parameters.AddWithValue("@work_username", Work_User);
                Update.ExecuteNonQuery();
            }
            // The connection is closed here because Response.End below ends the request, so the
            // Close in Page_Load is not reached on a save.
            conn.Close();
            Log log = new Log();
            if (this.IsNumeric(Request.QueryString["nodeid"]) && Request.QueryString["nodeid"] != "0")
            {
                // The workname query value and the node name are written into the log text.
                log.Save(int.Parse(Request.Cookies["SiteId"].Value), 1, "edit", 1, UserName, "修改工作流步骤(" + Request.QueryString["workname"] + " &gt; " + NodeName + ")");
                // The parent frame's worknode_postover is told whether the step was edited or
                // added.
                Response.Write("<script type='text/javascript'>parent.worknode_postover('edit');</script>");
            }
            else
            {
                log.Save(int.Parse(Request.Cookies["SiteId"].Value), 1, "add", 1, UserName, "增加工作流步骤(" + Request.QueryString["workname"] + " &gt; " + NodeName + ")");
                Response.Write("<script type='text/javascript'>parent.worknode_postover('add');</script>");
            }
            Response.End();
        }

        /// <summary>
        /// Returns true only for a non-empty string made wholly of the digits 0 through 9. For
        /// example, "12" gives true, while "-1", "1.5" and "" give false. ToLower leaves digits
        /// unchanged.
        /// </summary>
        private bool IsNumeric(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return false;
            }
            string digits = "0123456789";
            string lower = value.ToLower();
            for (int k = 0; k < lower.Length; k++)
            {
                if (digits.IndexOf(lower[k]) == -1)
                {
                    return false;
                }
            }
            return true;
        }
    }
}
