/*
 * Manages a tree of categories in pa_sort for one site and one target table. The table is named by
 * the "table" query value. With no "act" form field, Page_Load walks the tree depth-first and
 * builds an option list and editable table rows for the markup. Otherwise it runs one posted
 * action: rename and reorder, move nodes, switch the final flag, or delete one or many. The tree
 * is kept in three columns: parent_id, a comma-wrapped ancestor path in parent_ids, and
 * sort_level. All helpers share the single Conn opened in Page_Load, and each action closes it,
 * writes a log entry and ends the response with a reload script.
 */
using System;
using System.Data.OleDb;
using System.Collections.Generic;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Text.RegularExpressions;

namespace ValsaLia
{
	public partial class sort_list : System.Web.UI.Page
	{
		/// <summary>
		/// Sort_List collects option elements and Str_Sort_List collects table rows; Sort_List_Get
		/// appends to both in tree order.
		/// </summary>
		protected string Str_Sort_List, Sort_List;
		/// <summary>
		/// flstr, span, aspx, cansortUrl, br and br1 are scratch values that Sort_List_Get
		/// overwrites for every row it renders.
		/// </summary>
		private string LC, UserName, cansortUrl, flstr, aspx, domai;
		private string span, br, br1;
		protected string The_table, TableType;
		int site_id, sortlevel;
		/// <summary>
		/// Both start empty in Page_Load and are extended with a leading comma per non-final node,
		/// e.g. ",3,8".
		/// </summary>
		protected string RootIds, ChirldIds;
		OleDbConnection Conn;
		protected void Page_Load(object src, EventArgs e)
		{
			Master_Valicate Valicate = new Master_Valicate();
			Valicate.Master_Check();
			UserName = Valicate._UserName;
			LC = Valicate._LC;
			domai = Valicate._Domain;
			// The site id comes from the SiteId cookie; a missing or non-numeric cookie makes
			// int.Parse throw before any query runs.
			site_id = int.Parse(Request.Cookies["SiteId"].Value);
			// The pattern admits only word characters, and also the empty string, so an empty
			// table value passes this check.
			if (Request.QueryString["table"] == null || !Regex.IsMatch(Request.QueryString["table"], @"^\w*$"))
			{
				The_table = "";
				Response.Write("<script language=javascript>alert('无效的table!');history.back()</script>");
				Response.End();
			}
			else
			{
				The_table = Sql_Encode(Request.QueryString["table"]);
			}

			Conn = new Conn().OleDbConn();
			Conn.Open();
			RootIds = "";
			ChirldIds = "";
			// A plain request only renders; a postback with act set runs exactly one action, and
			// an unknown act renders nothing.
			if (Request.Form["act"] == null)
			{
				Sort_List_Get(0);
				check_table();
			}
			else
			{
				switch (Request.Form["act"])
				{
					case "update":
						Sort_List_Update();
						break;
					case "transfer":
						Transfer_sort();
						break;
					case "final":
						Final_sort();
						break;
					case "del":
						Sort_List_Delete();
						break;
					case "pdelete":
						Sort_List_Pdelete();
						break;
				}
			}
			// Reached only by render paths and by an update with no ids; the actions that finish
			// with Response.End close Conn themselves, because Response.End stops the page before
			// this line.
			Conn.Close();
		}
		#region 获取分类列表
		/// <summary>
		/// Lists the children of Parent_id ordered by xuhao then id, and recurses into each
		/// non-final child while its own reader is still open. Children therefore follow their
		/// parent directly. Start with 0 to get the roots.
		/// </summary>
		private void Sort_List_Get(int Parent_id)
		{
			string cmdtext;
			cmdtext = "select id,parent_id,sort_level,sort_name,final_sort,xuhao from pa_sort where  parent_id=" + Parent_id + " and site_id=" + site_id;
			cmdtext += "  and thetable='" + The_table + "' order by xuhao,id";
			OleDbCommand com = new OleDbCommand(cmdtext, Conn);
			OleDbDataReader odr = com.ExecuteReader();
			while (odr.Read())
			{
				flstr = "";
				span = "";
				sortlevel = int.Parse(odr["sort_level"].ToString());
				// Indents by three spaces per level below the root, so a level-3 row gets six
				// &nbsp; and then "|-".
				for (int i = 0; i < sortlevel - 1; i++)
				{
					flstr = flstr + "&nbsp;&nbsp;&nbsp;";
					span = span + "&nbsp;&nbsp;&nbsp;";

				}
				if (sortlevel == 1)
				{
					br = " class='rootnode' ";
				}
				else
				{
					flstr = flstr + "|-";
					br = " class='childnode' ";
				}
				if (odr["final_sort"].ToString() == "0")
				{
					// A non-final node is a folder whose span passes all descendants and the
					// direct children to ShowObjs. It then recurses, so its subtree is rendered
					// under it.
					cansortUrl = Get_Chirld_Ids(odr["id"].ToString());
					RootIds = RootIds + "," + odr["id"].ToString();
					ChirldIds = ChirldIds + "," + cansortUrl;
					aspx = "onclick=\"ShowObjs('" + cansortUrl + "','" + Get_Next_Ids(odr["id"].ToString()) + "','" + odr["id"] + "')\"";
					if (sortlevel == 1)
					{
						br1 = " rootnode";
					}
					else
					{
						br1 = " childnode";
					}
					Sort_List += "<option " + br + " value='" + odr["id"] + "'>" + flstr + Server.HtmlEncode(odr["sort_name"].ToString()) + "</option>\r\n";
					Str_Sort_List += "<tr  class='listitem'  id='tr_" + odr["id"] + "'><td class='tdstyle" + br1 + "'> <input type='checkbox' value='" + odr["id"] + "' id='CK' Name='CK'>" + odr["id"] + "</td><td class='tdstyle" + br1 + "'>" + span + "<span id='span_" + odr["id"] + "' class='folder_1' " + aspx + ">&nbsp;</span><input type=textbox value=\"" + Sort_Name_Encode(odr["sort_name"].ToString()) + "\" size=30 maxlength='50' name='Sort_Name$" + odr["id"] + "' onblur=\"if(this.value=='')execCommand('undo')\"></td><td align=center class='tdstyle" + br1 + "'><input type=textbox value=" + odr["xuhao"] + " size=3 name='xuhao$" + odr["id"] + "'><input type=hidden value=" + odr["id"] + " name=id onkeyup=\"if(isNaN(value))execCommand('undo')\"></td>";
					Str_Sort_List += "<td class='tdstyle" + br1 + "'>";
					if (The_table != "pa_zt")
					{
						Str_Sort_List += " <a href='#' onclick=\"return Sort_Set('" + odr["id"].ToString() + "')\">类别设置</a> ";
					}
					Str_Sort_List += "<a href=\"javascript:List('" + odr["id"].ToString() + "')\">信息</a> ";
					Str_Sort_List += "<a href=\"javascript:Del('" + odr["id"] + "')\">删除</a><input type='hidden' value='0' id='isfinal_" + odr["id"] + "'></td></tr>";
					Sort_List_Get(int.Parse(odr["id"].ToString()));
				}
				else
				{
					// Final nodes become disabled options and file spans, and they are not
					// recursed into, so rows below a final node are never listed.
					aspx = "";
					br1 = "";
					Sort_List += "<option value='' disabled>" + flstr + Server.HtmlEncode(odr["sort_name"].ToString()) + "</option>\r\n";
					Str_Sort_List += "<tr  class='listitem' id='tr_" + odr["id"] + "'><td class='tdstyle" + br1 + "'> <input type='checkbox' value='" + odr["id"] + "' id='CK' Name='CK'>" + odr["id"] + "</td><td class='tdstyle" + br1 + "'>" + span + "<span id='span_" + odr["id"] + "' class='file'>&nbsp;</span><input type=textbox value=\"" + Sort_Name_Encode(odr["sort_name"].ToString()) + "\" size=30 maxlength='50' name='Sort_Name$" + odr["id"] + "' onblur=\"if(this.value=='')execCommand('undo')\"></td><td align=center class='tdstyle" + br1 + "'><input type=textbox value=" + odr["xuhao"] + " size=3 name='xuhao$" + odr["id"] + "'><input type=hidden value=" + odr["id"] + " name=id onkeyup=\"if(isNaN(value))execCommand('undo')\"></td>";
					Str_Sort_List += "<td class='tdstyle" + br1 + "'>";
					if (The_table != "pa_zt")
					{
						Str_Sort_List += " <a href='#' onclick=\"return Sort_Set('" + odr["id"].ToString() + "')\">类别设置</a> ";
					}
					Str_Sort_List += "<a href=\"javascript:List('" + odr["id"].ToString() + "')\">信息</a> ";
					Str_Sort_List += "<a href=\"javascript:Del('" + odr["id"] + "')\">删除</a><input type='hidden' value='1' id='isfinal_" + odr["id"] + "'></td></tr>";
				}
			}
			odr.Close();
		}
		#endregion
		#region 获取下级Id列表
		/// <summary>
		/// Returns every descendant, because parent_ids contains ",Sort_Id," for the whole subtree.
		/// The result has a trailing comma, e.g. "5,9,". For pa_zt the site filter is dropped.
		/// </summary>
		private string Get_Chirld_Ids(string Sort_Id)
		{
			string ChirldIds = "";
			string cmdtest = "select id from pa_sort where site_id=" + site_id + " and thetable='" + The_table + "' and [parent_ids] like '%," + Sort_Id + ",%'";
			OleDbDataReader dataReader;
			if (The_table == "pa_zt")
			{ cmdtest = "select id from pa_sort where thetable='" + The_table + "' and [parent_ids] like '%," + Sort_Id + ",%'"; }
			OleDbCommand com = new OleDbCommand(cmdtest, Conn);
			dataReader = com.ExecuteReader();
			while (dataReader.Read())
			{
				ChirldIds += dataReader["id"].ToString() + ",";
			}
			dataReader.Close();
			return ChirldIds;
		}
		#endregion
		#region 点击小框时显示
		/// <summary>
		/// Same output shape as Get_Chirld_Ids but limited to rows whose parent_id is Sort_Id, i.e.
		/// one level down.
		/// </summary>
		private string Get_Next_Ids(string Sort_Id)
		{
			string ChirldIds = "";
			string cmdtest = "select id from pa_sort where [parent_id]=" + Sort_Id + " and site_id=" + site_id + "  and thetable='" + The_table + "'";
			if (The_table == "pa_zt")
			{
				cmdtest = "select id from pa_sort where [parent_id]=" + Sort_Id + " and thetable='" + The_table + "'";
			}
			OleDbCommand com = new OleDbCommand(cmdtest, Conn);
			OleDbDataReader odr = com.ExecuteReader();
			while (odr.Read())
			{
				ChirldIds += odr["id"] + ",";
			}
			odr.Close();
			return ChirldIds;
		}
		#endregion
		#region check表
		/// <summary>
		/// TableType stays null when the table is pa_zt or has no pa_table row.
		/// </summary>
		private void check_table()
		{
			OleDbCommand com;
			OleDbDataReader odr;
			
			if (The_table != "pa_zt")
			{
				string strthe="select thetype from pa_table where thetable='" + The_table + "'";
				com = new OleDbCommand(strthe, Conn);
				odr = com.ExecuteReader();
				if (odr.Read())
				{
					TableType = odr["thetype"].ToString();
				}
				odr.Close();
			}			
		}
		#endregion
		#region 更新分类列表
		/// <summary>
		/// ids is a comma list. Each id needs matching Sort_Name$id and xuhao$id fields, and a
		/// non-numeric xuhao or id makes int.Parse throw partway through the loop. Commas are
		/// stripped from names.
		/// </summary>
		private void Sort_List_Update()
		{
			string[] id;
			string cmdtext;
			if (Request.Form["ids"] != null)
			{
				id = Request.Form["ids"].Split(',');
				for (int t = 0; t < id.Length; t++)
				{
					cmdtext = "update pa_sort set sort_name='" + Sql_Encode(Request.Form["Sort_Name$" + id[t]].Replace(",", "")) + "',xuhao=" + int.Parse(Request.Form["xuhao$" + id[t]]) + " where id=" + int.Parse(id[t]);
					OleDbCommand com = new OleDbCommand(cmdtext, Conn);
					com.ExecuteNonQuery();
				}
				Conn.Close();
				Log mylog = new Log();
				mylog.Save(int.Parse(Request.Cookies["SiteId"].Value), 1, "edit", 1, UserName, "更新分类列表(所属表：" + Request.QueryString["table"] + ")");
				Response.Write("<script type='text/javascript'>alert('更新成功!');location.href=location.href</script>");
				Response.End();
			}
		}
		#endregion
		#region 同步分类列表到栏目
		/// <summary>
		/// Removes a category with its whole subtree and detaches whatever pointed at it. The id
		/// list must be gathered before the delete, since the descendants' rows are deleted too.
		/// </summary>
		private void Tb_Sort_List(int Sort_Id)
		{
			string sortids = Get_Sort_Ids(Sort_Id);
			string cmdtext;
			OleDbCommand com;
			// IsNumeric is true only when the list has no comma, i.e. the node has no descendants;
			// then "id=" is used, otherwise "in (...)".
			if (IsNumeric(sortids) == true)
			{
				cmdtext = "delete from pa_sort where site_id=" + site_id + " and thetable='" + The_table + "' and id=" + sortids;
			}
			else
			{
				cmdtext = "delete from pa_sort where site_id=" + site_id + " and thetable='" + The_table + "' and id in (" + sortids + ")";
			}
			com = new OleDbCommand(cmdtext, Conn);
			com.ExecuteNonQuery();
			if (IsNumeric(sortids) == true)
			{
				// Content rows in the target table that used any removed category are set back to
				// sort_id 0 rather than deleted.
				cmdtext = "update " + The_table + " set sort_id=0 where site_id=" + site_id + " and sort_id=" + sortids;
			}
			else
			{
				cmdtext = "update " + The_table + " set sort_id=0 where site_id=" + site_id + " and sort_id in (" + sortids + ")";
			}
			com = new OleDbCommand(cmdtext, Conn);
			com.ExecuteNonQuery();
			if (IsNumeric(sortids) == true)
			{
				// Sub-column links of this table that were bound to a removed category are unbound
				// by clearing both sort_id and is_sortsublanmu.
				cmdtext = "update pa_sublanmu set sort_id=0,is_sortsublanmu=0 where site_id=" + site_id + " and thetable='" + The_table + "' and is_sortsublanmu=1 and model_id>=1 and sort_id=" + sortids;
			}
			else
			{
				cmdtext = "update pa_sublanmu set sort_id=0,is_sortsublanmu=0 where site_id=" + site_id + " and thetable='" + The_table + "' and is_sortsublanmu=1 and model_id>=1 and sort_id in (" + sortids + ")";
			}
			com = new OleDbCommand(cmdtext, Conn);
			com.ExecuteNonQuery();
		}
		#endregion
		#region 删除分类列表
		private void Sort_List_Delete()
		{
			int delid = 0;
			// A delid that is not all digits falls back to 0, and 0 is what gets passed on to
			// Tb_Sort_List.
			if (IsNumeric(Request.Form["delid"]) == true)
			{
				delid = int.Parse(Request.Form["delid"]);
			}
			// The name is read from the posted form, not the database, and is used only for the
			// log text.
			string name = Request.Form["Sort_Name$" + delid];

			Tb_Sort_List(delid);

			Conn.Close();
			Log mylog = new Log();
			mylog.Save(int.Parse(Request.Cookies["SiteId"].Value), 1, "delete", 1, UserName, "删除分类：" + name + "(所属表：" + Request.QueryString["table"] + ")");
			Response.Write("<script type='text/javascript'>location.href=location.href</script>");
			Response.End();
		}
		private void Sort_List_Pdelete()
		{
			string[] id;
			if (Request.Form["ids"] != "")
			{
				id = Request.Form["ids"].Split(',');
				for (int t = 0; t < id.Length; t++)
				{

					// Non-numeric entries, including empty ones from a trailing comma, are skipped
					// silently.
					if (IsNumeric(id[t]) == true)
					{
						Tb_Sort_List(int.Parse(id[t]));
					}
				}

				Conn.Close();

				Log mylog = new Log();
				mylog.Save(int.Parse(Request.Cookies["SiteId"].Value), 1, "delete", 1, UserName, "批量删除分类(所属表：" + Request.QueryString["table"] + ")");
				Response.Write("<script type='text/javascript'>location.href=location.href</script>");
				Response.End();
			}
			else
			{
				Response.Write("<script type='text/javascript'>alert('请选择要操作的类别!');location.href=location.href</script>");
				Response.End();
			}

		}
		#endregion
		#region 转换最终栏目属性
		/// <summary>
		/// t_final "1" marks childless nodes final, t_final "0" makes nodes non-final again, and
		/// any other value changes nothing but is still logged.
		/// </summary>
		private void Final_sort()
		{
			if (Request.Form["t_final"] == "" || Request.Form["ids"] == "") { Response.Write("<script type='text/javascript'>alert('操作类别或目录属性未选择!');location.href=location.href</script>"); Response.End(); }
			string t_final = Request.Form["t_final"];
			string cmdtext;
			OleDbCommand com;
			string cmdtable;
			OleDbDataReader odr;
			int i;
			string[] ids;
			string is_final = Request.Form["ids"];
			ids = is_final.Split(',');
			if (t_final == "1")
			{
				for (i = 0; i < ids.Length; i++)
				{
					cmdtext = "select id from pa_sort where parent_id=" + int.Parse(ids[i]);
					com = new OleDbCommand(cmdtext, Conn);
					odr = com.ExecuteReader();
					// A node with any child row, in any table, is left unchanged, so only leaves
					// can become final.
					if (odr.Read() == false)
					{
						cmdtext = "update pa_sort set final_sort=1 where id=" + int.Parse(ids[i]) + " and final_sort=0";
						com = new OleDbCommand(cmdtext, Conn);
						com.ExecuteNonQuery();
					}
					odr.Close();
				}
			}
			else if (t_final == "0")
			{
				for (i = 0; i < ids.Length; i++)
				{
					cmdtable = "";
					cmdtext = "select thetable from pa_sort where id=" + int.Parse(ids[i]);
					com = new OleDbCommand(cmdtext, Conn);
					odr = com.ExecuteReader();
					if (odr.Read() != false)
					{
						cmdtable = odr["thetable"].ToString();
					}
					odr.Close();
					// Ids with no pa_sort row give an empty cmdtable and are skipped. For the
					// rest, content rows using the category are reset to 0 before the flag is
					// cleared.
					if (cmdtable != "")
					{
						cmdtext = "update " + cmdtable + " set sort_id=0 where sort_id=" + int.Parse(ids[i]);
						com = new OleDbCommand(cmdtext, Conn);
						com.ExecuteNonQuery();
						cmdtext = "update pa_sort set final_sort=0 where id=" + int.Parse(ids[i]) + " and final_sort=1";
						com = new OleDbCommand(cmdtext, Conn);
						com.ExecuteNonQuery();
					}
				}
			}
			Conn.Close();
			Log mylog = new Log();
			mylog.Save(int.Parse(Request.Cookies["SiteId"].Value), 1, "edit", 1, UserName, "分类最终属性转换(所属表：" + Request.QueryString["table"] + ")");
			Response.Write("<script type='text/javascript'>alert('转换成功!');location.href=location.href</script>");
			Response.End();
		}
		#endregion
		#region 转移节点
		private void Transfer_sort()
		{
			if (Request.Form["tosortid"] == "" || Request.Form["ids"] == "") { Response.Write("<script type='text/javascript'>alert('操作类别或目录类别未选择!');location.href=location.href</script>"); Response.End(); }
			string[] id;
			string cmdtext, cmdtextinsert;
			OleDbCommand com;
			OleDbDataReader odr;

			int to_id;
			string to_ids;
			int to_sortlevel;

			// tosortid must be numeric, or int.Parse throws. An id that has no row is treated as
			// the root.
			to_id = int.Parse(Request.Form["tosortid"]);
			id = Request.Form["ids"].Split(',');
			int i;

			cmdtext = "select  [parent_ids],[sort_level] from pa_sort where id=" + to_id;
			com = new OleDbCommand(cmdtext, Conn);
			odr = com.ExecuteReader();
			if (odr.Read())
			{
				// Example: target 4 with parent_ids ",1," and level 2 gives ",1,,4,", which the
				// Replace below turns into ",1,4,", and level 3.
				to_ids = odr["parent_ids"].ToString() + "," + to_id + ",";
				to_sortlevel = int.Parse(odr["sort_level"].ToString()) + 1;
			}
			else
			{
				// With no target row, moved nodes become roots: the path is "0" and the level is
				// 1.
				to_ids = "0";
				to_sortlevel = 1;
			}
			odr.Close();
			to_ids = to_ids.Replace(",,", ",");
			for (i = 0; i < id.Length; i++)
			{
				// Descendants are rewritten first because Move_Chirld_Sorts reads the node's old
				// sort_level, which the following update overwrites.
				Move_Chirld_Sorts(int.Parse(id[i]), to_ids, to_sortlevel);
				cmdtextinsert = "update pa_sort set [parent_id]=" + to_id + ",[parent_ids]='" + to_ids + "',[sort_level]='" + to_sortlevel + "' where id=" + int.Parse(id[i]);
				com = new OleDbCommand(cmdtextinsert, Conn);
				com.ExecuteNonQuery();
			}
			Conn.Close();
			Log mylog = new Log();
			mylog.Save(int.Parse(Request.Cookies["SiteId"].Value), 1, "edit", 1, UserName, "分类转移(所属表：" + Request.QueryString["table"] + ")");
			Response.Write("<script type='text/javascript'>alert('转移成功!');location.href=location.href</script>");
			Response.End();
		}
		/// <summary>
		/// Re-bases every descendant of sortid under the new path. Example: old level 2, descendant
		/// ",1,7,9," at level 4, new path ",3,", new level 2. The suffix ",7,9," gives ",3,7,9,"
		/// and the level becomes 4-2+2=4.
		/// </summary>
		private void Move_Chirld_Sorts(int sortid, string to_ids, int to_sortlevel)
		{
			// OleDb binds "?" markers by position, so the AddWithValue calls must follow the
			// marker order; the names are not matched.
			OleDbCommand com = new OleDbCommand("select [sort_level] from pa_sort where id=?", Conn);
			com.Parameters.AddWithValue("@id", sortid);
			object lv = com.ExecuteScalar();
			// An id with no row or a null level leaves its descendants untouched.
			if (lv == null || lv == DBNull.Value) return;
			int old_level = int.Parse(lv.ToString());
			string mark = "," + sortid + ",";
			// Updates are collected first, so the reader is closed before any update is sent on
			// the same connection.
			List<object[]> updates = new List<object[]>();
			com = new OleDbCommand("select id,[parent_ids],[sort_level] from pa_sort where [parent_ids] like ?", Conn);
			com.Parameters.AddWithValue("@parent_ids", "%" + mark + "%");
			OleDbDataReader odr = com.ExecuteReader();
			while (odr.Read())
			{
				string p = odr["parent_ids"].ToString();
				string new_ids = (to_ids + p.Substring(p.IndexOf(mark))).Replace(",,", ",");
				int new_level = int.Parse(odr["sort_level"].ToString()) - old_level + to_sortlevel;
				updates.Add(new object[] { new_ids, new_level.ToString(), odr["id"] });
			}
			odr.Close();
			foreach (object[] u in updates)
			{
				com = new OleDbCommand("update pa_sort set [parent_ids]=?,[sort_level]=? where id=?", Conn);
				com.Parameters.AddWithValue("@parent_ids", u[0]);
				com.Parameters.AddWithValue("@sort_level", u[1]);
				com.Parameters.AddWithValue("@id", u[2]);
				com.ExecuteNonQuery();
			}
		}
		#endregion
		#region 获取树形ID字符串
		/// <summary>
		/// Returns the id itself followed by its descendants, e.g. 7 with descendants 12 and 15
		/// gives "7,12,15".
		/// </summary>
		private string Get_Sort_Ids(int sortid)
		{
			string sortIDs = "";
			string cmdtext;
			cmdtext = "select id from pa_sort where site_id=" + site_id + " and thetable='" + The_table + "' and parent_ids like '%," + sortid + ",%'";
			OleDbCommand com = new OleDbCommand(cmdtext, Conn);
			OleDbDataReader odr = com.ExecuteReader();
			sortIDs = sortid.ToString();
			while (odr.Read())
			{
				sortIDs += "," + odr["id"].ToString();
			}
			odr.Close();
			return sortIDs;
		}
		#endregion
		#region 将字符串过滤，使其安全
		/// <summary>
		/// Doubles single quotes for use inside '...' literals; null or empty gives "".
		/// </summary>
		private string Sql_Encode(string str)
		{

			if(!string.IsNullOrEmpty(str))
			{
				str = str.Replace("'", "''");
				str = str.Replace("\"", "\"");
			return str;
			}
			else
			{
				str="";
			}
			return str;
		}
		#endregion
		#region 将字符串过滤，在客户查看时使其可以显示回编辑模式
		/// <summary>
		/// Escapes &amp; before the double quote so the &amp;quot; produced next is not escaped
		/// again. The result is placed inside value="..." attributes.
		/// </summary>
		private string Sort_Name_Encode(string str)
		{

			if (!string.IsNullOrEmpty(str))
			{
				str = str.Replace("&", "&amp;");
				str = str.Replace("\"", "&quot;");
				return str;
			}
			else
			{
				str = "";
			}
			return str;
		}
		#endregion
		#region 判断是否为数字
		/// <summary>
		/// True only for a non-empty string of ASCII digits: no sign, space or decimal point. "007"
		/// passes, and a very long digit string passes here yet still overflows int.Parse.
		/// </summary>
		private bool IsNumeric(string tt)
		{
			bool t = false;
			if (!string.IsNullOrEmpty(tt))
			{
				string s = "0123456789";
				for(int i=0;i<tt.Length;i++)
				{
					if(s.IndexOf(tt[i])==-1)
					{
						return false;
					}
				}
				t = true;
			}
			else
			{
				t = false;
			}
			return t;
		} 
		#endregion
	}
}
