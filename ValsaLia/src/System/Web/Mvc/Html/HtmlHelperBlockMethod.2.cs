/*
 * Razor helpers for content blocks: two methods read block sets and block data through
 * BlockContentBLL, and the *BlockControl methods emit data-attribute strings that mark an element
 * as editable from the front end. Each *BlockControl method asks the private IsPageEdit first. It
 * emits markup only when the request carries a non-empty "http-no-cache" value and
 * ViewBag.CurrentUser is an administrator; otherwise it returns null, which Razor renders as
 * nothing. The string starts with a space so it can sit inside an element's opening tag.
 * data-pa-block-control="true" marks the element, and data-block-set-type selects the kind of
 * editor.
 */
using ValsaLia.BLL;
using ValsaLia.Common;
using ValsaLia.Utils;
using ValsaLia.Utils.ORM;
using System;
using System.Collections.Generic;
using System.Linq;

namespace System.Web.Mvc.Html
{
	/// <summary>
	/// 模块部分
	/// </summary>
    public static class HtmlHelperBlockMethod
    {

		/// <summary>
		/// 替换块集合
		/// </summary>
		/// <param name="htmlHelper"></param>
		/// <param name="blockId">块编号</param>
		/// <returns></returns>
		public static dynamic BlockSet(this HtmlHelper htmlHelper, int blockId)
		{
			// Each call opens its own context; the block set comes back as a dynamic object.
			var bll = new BlockContentBLL(DbHelper.DbContext());
			return bll.GetBlockSet(blockId);
		}

		/// <summary>
		/// 得到块数据集合
		/// </summary>
		/// <param name="htmlHelper"></param>
		/// <param name="blockId">块编号</param>
		/// <returns></returns>
		public static IEnumerable<dynamic> BlockDataList(this HtmlHelper htmlHelper, int blockId)
		{
			var bll = new BlockContentBLL(DbHelper.DbContext());
			return bll.GetBlockDataList(blockId);
		}

		/// <summary>
		/// 得到块数据集合
		/// </summary>
		/// <param name="htmlHelper"></param>
		/// <param name="blockId">块编号</param>
		/// <param name="predicate"></param>
		/// <param name="showNumber"></param>
		/// <returns></returns>
		public static IEnumerable<dynamic> BlockDataList(this HtmlHelper htmlHelper, int blockId, Func<dynamic, bool> predicate, int? showNumber = null)
		{
			var bll = new BlockContentBLL(DbHelper.DbContext());
			// The predicate is applied by GetBlockDataList; Take runs afterwards, so showNumber
			// caps the matches. For example, 3 gives at most the first three matching items, and
			// null means no cap.
			var data = bll.GetBlockDataList(blockId, predicate);
			if (showNumber != null)
			{
				data = data.Take(showNumber.Value);
			}
			return data;
		}

		/// <summary>
		/// 生块控件，管理用户输出页面前端修改的代码
		/// </summary>
		/// <param name="htmlHelper"></param>
		/// <param name="title">区块名称</param>
		/// <param name="url">管理区块的地址</param>
		/// <param name="winWidth">窗口宽度</param>
		/// <param name="winHeight">窗口高度</param>
		/// <param name="controlStyle">显示样式:red红色，green绿色</param>
		/// <returns></returns>
		public static IHtmlString BlockControl(this HtmlHelper htmlHelper, string title, string url, string winWidth = "90%",
			string winHeight = "90%", string controlStyle = "blue")
		{
			if (htmlHelper.IsPageEdit())
			{
				// Example output for title "News", url "/admin/block" and the defaults: '
				// data-pa-block-control="true" data-block-control-title="News"
				// data-block-control-url="/admin/block" data-block-control-width="90%" ...'.
				// Values are inserted as given and returned through Raw, so they are not
				// HTML-encoded.
				string html = $" data-pa-block-control=\"true\" data-block-control-title=\"{title}\" data-block-control-url=\"{url}\" data-block-control-width=\"{winWidth}\"  data-block-control-height=\"{winHeight}\" data-block-control-style=\"{controlStyle}\"";
				return htmlHelper.Raw(html);
			}
			return null;
		}

		/// <summary>
		/// 生块控件，管理用户输出页面前端修改的代码
		/// </summary>
		/// <param name="htmlHelper"></param>
		/// <param name="blockId">区块编号</param>
		/// <param name="winWidth">窗口宽度</param>
		/// <param name="winHeight">窗口高度</param>
		/// <param name="controlStyle">显示样式:red红色，green绿色</param>
		/// <returns></returns>
		public static IHtmlString BlockControl(this HtmlHelper htmlHelper, int blockId, string winWidth = "90%",
			string winHeight = "90%", string controlStyle = "blue")
		{
			if (htmlHelper.IsPageEdit())
			{
				// Identifies the block by its id through data-block-block-id instead of a title
				// and management url.
				string html = $" data-pa-block-control=\"true\" data-block-block-id=\"{blockId}\" data-block-control-width=\"{winWidth}\"  data-block-control-height=\"{winHeight}\" data-block-control-style=\"{controlStyle}\"";
				return htmlHelper.Raw(html);
			}
			return null;
		}

		/// <summary>
		/// 生块控件，管理用户输出页面前端修改的代码
		/// </summary>
		/// <param name="htmlHelper"></param>
		/// <param name="columnId">栏目编号</param>
		/// <param name="winWidth">窗口宽度</param>
		/// <param name="winHeight">窗口高度</param>
		/// <param name="controlStyle">显示样式:red红色，green绿色</param>
		/// <returns></returns>
		public static IHtmlString ColumnContentBlockControl(this HtmlHelper htmlHelper, int columnId, string winWidth = "90%",
			string winHeight = "90%", string controlStyle = "blue")
		{
			if (htmlHelper.IsPageEdit())
			{
				// The columnContent set type carries only the column id.
				string html = $" data-pa-block-control=\"true\" data-block-set-type=\"columnContent\" data-block-column-id=\"{columnId}\" data-block-control-width=\"{winWidth}\"  data-block-control-height=\"{winHeight}\" data-block-control-style=\"{controlStyle}\"";
				return htmlHelper.Raw(html);
			}
			return null;
		}

		/// <summary>
		/// 生块控件，管理用户输出页面前端修改的代码
		/// </summary>
		/// <param name="htmlHelper"></param>
		/// <param name="columnId">栏目编号</param>
		/// <param name="winWidth">窗口宽度</param>
		/// <param name="winHeight">窗口高度</param>
		/// <param name="controlStyle">显示样式:red红色，green绿色</param>
		/// <returns></returns>
		public static IHtmlString InfoAdminBlockControl(this HtmlHelper htmlHelper, int columnId, string winWidth = "90%",
			string winHeight = "90%", string controlStyle = "blue")
		{
			if (htmlHelper.IsPageEdit())
			{
				// The column's info table is looked up only in edit mode, so normal page views
				// make no database call here.
				var bll = new ColumnBLL(DbHelper.DbContext());
				string infoTable = bll.GetInfoTable(columnId);
				string html = $" data-pa-block-control=\"true\" data-block-set-type=\"infoAdmin\" data-block-column-id=\"{columnId}\" data-block-info-table=\"{infoTable}\"  data-block-control-width=\"{winWidth}\"  data-block-control-height=\"{winHeight}\" data-block-control-style=\"{controlStyle}\"";
				return htmlHelper.Raw(html);
			}
			return null;
		}

		/// <summary>
		/// 生块控件，管理用户输出页面前端修改的代码
		/// </summary>
		/// <param name="htmlHelper"></param>
		/// <param name="infoTable">数据表</param>
		/// <param name="winWidth">窗口宽度</param>
		/// <param name="winHeight">窗口高度</param>
		/// <param name="controlStyle">显示样式:red红色，green绿色</param>
		/// <returns></returns>
		public static IHtmlString InfoAdminBlockControl(this HtmlHelper htmlHelper, string infoTable, string winWidth = "90%",
			string winHeight = "90%", string controlStyle = "blue")
		{
			if (htmlHelper.IsPageEdit())
			{
				// Same infoAdmin markup as the column-id overload, but the caller supplies the
				// table name, so no lookup is made and no column id is emitted.
				string html = $" data-pa-block-control=\"true\" data-block-set-type=\"infoAdmin\"  data-block-info-table=\"{infoTable}\"  data-block-control-width=\"{winWidth}\"  data-block-control-height=\"{winHeight}\" data-block-control-style=\"{controlStyle}\"";
				return htmlHelper.Raw(html);
			}
			return null;
		}

		/// <summary>
		/// 生块控件，管理用户输出页面前端修改的代码
		/// </summary>
		/// <param name="htmlHelper"></param>
		/// <param name="columnId">栏目编号</param>
		/// <param name="infoId">信息编号</param>
		/// <param name="winWidth">窗口宽度</param>
		/// <param name="winHeight">窗口高度</param>
		/// <param name="controlStyle">显示样式:red红色，green绿色</param>
		/// <returns></returns>
		public static IHtmlString InfoEditBlockControl(this HtmlHelper htmlHelper, int columnId, int infoId, string winWidth = "90%",
			string winHeight = "90%", string controlStyle = "blue")
		{
			if (htmlHelper.IsPageEdit())
			{
				var bll = new ColumnBLL(DbHelper.DbContext());
				string infoTable = bll.GetInfoTable(columnId);
				// infoEdit targets one record: the table found from the column plus the record id.
				string html = $" data-pa-block-control=\"true\" data-block-set-type=\"infoEdit\"  data-block-info-table=\"{infoTable}\" data-block-info-id=\"{infoId}\"  data-block-control-width=\"{winWidth}\"  data-block-control-height=\"{winHeight}\" data-block-control-style=\"{controlStyle}\"";
				return htmlHelper.Raw(html);
			}
			return null;
		}

		/// <summary>
		/// 生块控件，管理用户输出页面前端修改的代码
		/// </summary>
		/// <param name="htmlHelper"></param>
		/// <param name="infoTable">数据表</param>
		/// <param name="infoId">信息编号</param>
		/// <param name="winWidth">窗口宽度</param>
		/// <param name="winHeight">窗口高度</param>
		/// <param name="controlStyle">显示样式:red红色，green绿色</param>
		/// <returns></returns>
		public static IHtmlString InfoEditBlockControl(this HtmlHelper htmlHelper, string infoTable, int infoId, string winWidth = "90%",
			string winHeight = "90%", string controlStyle = "blue")
		{
			if (htmlHelper.IsPageEdit())
			{
				// Same infoEdit markup as above, without the ColumnBLL lookup.
				string html = $" data-pa-block-control=\"true\" data-block-set-type=\"infoEdit\" data-block-info-table=\"{infoTable}\" data-block-info-id=\"{infoId}\"  data-block-control-width=\"{winWidth}\"  data-block-control-height=\"{winHeight}\" data-block-control-style=\"{controlStyle}\"";
				return htmlHelper.Raw(html);
			}
			return null;
		}

		/// <summary>
		/// 生块控件，管理用户输出页面前端修改的代码
		/// </summary>
		/// <param name="htmlHelper"></param>
		/// <param name="unfoldId">展开修改栏目编号:为0时管理全部栏目</param>
		/// <param name="winWidth">窗口宽度</param>
		/// <param name="winHeight">窗口高度</param>
		/// <param name="controlStyle">显示样式:red红色，green绿色</param>
		/// <returns></returns>
		public static IHtmlString ColumnAdminBlockControl(this HtmlHelper htmlHelper, int unfoldId = 0, string winWidth = "90%",
			string winHeight = "90%", string controlStyle = "blue")
		{
			if (htmlHelper.IsPageEdit())
			{
				// The unfoldId value is emitted as data-block-column-id; 0, the default, is the
				// value the parameter doc gives for managing all columns.
				string html = $" data-pa-block-control=\"true\" data-block-set-type=\"columnAdmin\" data-block-column-id=\"{unfoldId}\"  data-block-control-width=\"{winWidth}\"  data-block-control-height=\"{winHeight}\" data-block-control-style=\"{controlStyle}\"";
				return htmlHelper.Raw(html);
			}
			return null;
		}

		/// <summary>
		/// 站点设置主页控制
		/// </summary>
		/// <param name="htmlHelper"></param>
		/// <param name="winWidth"></param>
		/// <param name="winHeight"></param>
		/// <param name="controlStyle"></param>
		/// <returns></returns>
		public static IHtmlString SiteSetBlockControl(this HtmlHelper htmlHelper, string winWidth = "90%",
			string winHeight = "90%", string controlStyle = "blue")
		{
			if (htmlHelper.IsPageEdit())
			{
				// The siteSet type needs no id; only size and style are emitted.
				string html = $" data-pa-block-control=\"true\" data-block-set-type=\"siteSet\"  data-block-control-width=\"{winWidth}\"  data-block-control-height=\"{winHeight}\" data-block-control-style=\"{controlStyle}\"";
				return htmlHelper.Raw(html);
			}
			return null;
		}

		/// <summary>
		/// 控制前端页面显示
		/// </summary>
		/// <param name="htmlHelper"></param>
		/// <returns></returns>
		private static bool IsPageEdit(this HtmlHelper htmlHelper)
		{
			// The HttpRequest indexer looks the key up across query string, form, cookies and
			// server variables; any non-empty value passes this first check.
			if (string.IsNullOrEmpty(htmlHelper.ViewContext.HttpContext.Request["http-no-cache"]))
			{
				return false;
			}
			// The user comes from ViewBag.CurrentUser, so it depends on what the controller put
			// there; if it is missing, edit mode is off.
			CurrentUser user = htmlHelper.ViewContext.Controller.ViewBag.CurrentUser;
			if (user == null)
			{
				return false;
			}
			// Only administrators get edit markup; any other signed-in user gets false.
			if (user.IsAdministrator)
			{
				return true;
			}
			return false;
		}
	}
}
