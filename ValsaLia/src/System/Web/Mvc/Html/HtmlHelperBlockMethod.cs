/*
 * Gives Razor views two kinds of helpers. The first kind reads block data by passing a block id to
 * BlockContentBLL. The second kind is editor helpers, which return a run of data- attributes to be
 * written inside an element's opening tag. Every editor helper calls IsPageEdit first and returns
 * null when it is false, so during ordinary viewing the element gets no attributes. Each attribute
 * string sets data-pa-block-control="true". Most also set data-block-set-type to pick the editor
 * kind (columnContent, infoAdmin, infoEdit, columnAdmin or siteSet), while the two BlockControl
 * overloads give a url or a block id instead.
 */
using ValsaLia.BLL;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using ValsaLia.Common;
using ValsaLia.Utils;
using ValsaLia.Utils.ORM;

namespace System.Web.Mvc.Html
{
    /// <summary>
    /// 模块扩展
    /// </summary>
    public static class HtmlHelperBlockMethod
    {
        /// <summary>
        /// 获取单个内容块集合数据对象<para>返回键名如：Start_100_1000_PublishDate</para><para>可以使用ToCoustom()转为字段对象数组类型，键名为Key,值为Value</para>
        /// </summary>
        /// <param name="htmlHelper">HtmlHelper</param>
        /// <param name="blockId">内容块集合Id</param>
        /// <returns>返回object类型，如果不存在则为null</returns>
        public static dynamic BlockSet(this System.Web.Mvc.HtmlHelper htmlHelper, int blockId)
        {
            // Opens a new context on every call and caches nothing, so each call goes back to
            // BlockContentBLL.
            BlockContentBLL blockContentBLL = new BlockContentBLL(DbHelper.DbContext());
            return blockContentBLL.GetBlockSet(blockId);
        }
        /// <summary>
        /// 按内容块集合Id获取数据列表
        /// <para>返回键名如：Start_100_1000_PublishDate</para><para>可以使用ToCoustom()转为字段对象数组类型，键名为Key,值为Value</para>
        /// </summary>
        /// <param name="htmlHelper">HtmlHelper</param>
        /// <param name="blockId">内容块集合Id</param>
        /// <returns></returns>
        public static IEnumerable<dynamic> BlockDataList(this System.Web.Mvc.HtmlHelper htmlHelper, int blockId)
        {
            // Without a predicate, the whole list from GetBlockDataList is returned uncut.
            BlockContentBLL blockContentBLL = new BlockContentBLL(DbHelper.DbContext());
            return blockContentBLL.GetBlockDataList(blockId);
        }
        /// <summary>
        /// 获取存储型数据列表
        /// <para>返回键名如：Start_100_1000_PublishDate</para><para>可以使用ToCoustom()转为字段对象数组类型，键名为Key,值为Value</para>
        /// </summary>
        /// <param name="htmlHelper">HtmlHelper</param>
        /// <param name="blockId">内容块集合Id</param>
        /// <param name="predicate">查询条件</param>
        /// <param name="showNumber">取前showNumber条数据</param>
        /// <returns></returns>
        public static IEnumerable<dynamic> BlockDataList(this System.Web.Mvc.HtmlHelper htmlHelper, int blockId, Func<dynamic, bool> predicate, int? showNumber = null)
        {
            BlockContentBLL blockContentBLL = new BlockContentBLL(DbHelper.DbContext());
            // predicate is passed through to GetBlockDataList, and showNumber is applied
            // afterwards with Take. Take is lazy and yields nothing for 0 or a negative number,
            // while null leaves the list uncut.
            IEnumerable<dynamic> list = blockContentBLL.GetBlockDataList(blockId, predicate);
            if (showNumber != null)
            {
                list = list.Take((int)showNumber);
            }
            return list;
        }
        /// <summary>
        /// 块的编辑器（若为登录状态才有信息出来，文章详情页面Html控件用法：@Html.BlockControl("站点设置","/valsalia/sys/siteset/index",null,null,"green")）
        /// <para>title="站点设置" 控件弹窗的标题</para>
        /// <para>url="/valsalia/sys/siteset/index" 控件弹窗链接，可以传参如源码生成器弹窗like 如"/valsalia/sys/insert/insert?tableName=t_News&columnId=12&solutionPath=ValsaLia&id=0"</para>
        /// <para>winWidth="90%" 弹窗宽度，1000或"90%"，可省略，默认90%</para>
        /// <para>winHeight="80%" 弹窗高度，480或"80%"，可省略，默认90%</para>
        /// <para>controlStyle="blue" 控件显示是主题样式:blue/gray/green/orange/random/red/yellow，可省略，默认为blue</para>
        /// </summary>
        /// <param name="htmlHelper"></param>
        /// <param name="title">控件弹窗的标题</param>
        /// <param name="url">控件弹窗链接</param>
        /// <param name="winWidth">弹窗宽度，1000或"90%"</param>
        /// <param name="winHeight">弹窗高度，480或"80%"</param>
        /// <param name="controlStyle">控件显示是主题样式:blue/gray/green/orange/random/red/yellow，默认为blue</param>
        /// <returns></returns>
        public static IHtmlString BlockControl(this HtmlHelper htmlHelper, string title, string url, string winWidth = "90%", string winHeight = "90%", string controlStyle = "blue")
        {
            // Returns null when the page is not in edit mode. Razor writes nothing for a null
            // value, so the same markup can hold the call in both modes.
            if (IsPageEdit(htmlHelper))
            {
                // The text starts with a space so it can be written right after a tag name or
                // another attribute. Title, url, sizes and style are inserted exactly as given.
                string linkStr = " data-pa-block-control=\"true\" data-block-control-title=\"" + title + "\" data-block-control-url=\"" + url + "\" data-block-control-width=\"" + winWidth + "\"  data-block-control-height=\"" + winHeight + "\" data-block-control-style=\"" + controlStyle + "\"";
                // Raw stops Razor from HTML-encoding the string, so the attribute quotes reach the
                // page as real quotes.
                return htmlHelper.Raw(linkStr);
            }
            return null;
        }
        /// <summary>
        /// 内容块编辑器，是BlockControl的重载
        /// <para>打开块进行编辑，如有则编辑，否则新建，url的id写0;源码生成器弹窗</para>
        /// <para>如内容块没有设置url，则无法显示</para>
        /// </summary>
        /// <param name="htmlHelper"></param>
        /// <param name="blockId">块Id</param>
        /// <param name="winWidth">弹窗宽度，1000或"90%"</param>
        /// <param name="winHeight">弹窗高度，480或"80%"</param>
        /// <param name="controlStyle">控件显示是主题样式:blue/gray/green/orange/random/red/yellow，默认为blue</param>
        /// <returns></returns>
        public static IHtmlString BlockControl(this HtmlHelper htmlHelper, int blockId, string winWidth = "90%", string winHeight = "90%", string controlStyle = "blue")
        {
            if (IsPageEdit(htmlHelper))
            {
                // Identifies the block by data-block-block-id instead of a title and url. Like the
                // url overload, it writes no data-block-set-type.
                string linkStr = string.Format(" data-pa-block-control=\"true\" data-block-block-id=\"{0}\" data-block-control-width=\"{1}\"  data-block-control-height=\"{2}\" data-block-control-style=\"{3}\"", blockId, winWidth, winHeight, controlStyle);
                return htmlHelper.Raw(linkStr);
            }
            return null;
        }
        /// <summary>
        /// 获得栏目内容编辑器
        /// <para>打开栏目进行编辑，如有则编辑，否则新建，url的id写0;源码生成器弹窗</para>
        /// </summary>
        /// <param name="htmlHelper"></param>
        /// <param name="columnId">栏目Id</param>
        /// <param name="winWidth">弹窗宽度，1000或"90%"</param>
        /// <param name="winHeight">弹窗高度，480或"80%"</param>
        /// <param name="controlStyle">控件显示是主题样式:blue/gray/green/orange/random/red/yellow，默认为blue</param>
        /// <returns></returns>
        public static IHtmlString ColumnContentBlockControl(this HtmlHelper htmlHelper, int columnId, string winWidth = "90%", string winHeight = "90%", string controlStyle = "blue")
        {
            if (IsPageEdit(htmlHelper))
            {
                // The columnContent editor carries the column id under data-block-column-id.
                string linkStr = string.Format(" data-pa-block-control=\"true\" data-block-set-type=\"columnContent\" data-block-column-id=\"{0}\" data-block-control-width=\"{1}\"  data-block-control-height=\"{2}\" data-block-control-style=\"{3}\"", columnId, winWidth, winHeight, controlStyle);
                return htmlHelper.Raw(linkStr);
            }
            return null;
        }
        /// <summary>
        /// 信息列表编辑器-按栏目Id
        /// <para>无权限时无法显示（须管理信息权限或信息编辑权限）</para>
        /// </summary>
        /// <param name="htmlHelper"></param>
        /// <param name="columnId">栏目Id</param>
        /// <param name="winWidth">弹窗宽度，1000或"90%"</param>
        /// <param name="winHeight">弹窗高度，480或"80%"</param>
        /// <param name="controlStyle">控件显示是主题样式:blue/gray/green/orange/random/red/yellow，默认为blue</param>
        /// <returns></returns>
        public static IHtmlString InfoAdminBlockControl(this HtmlHelper htmlHelper, int columnId, string winWidth = "90%", string winHeight = "90%", string controlStyle = "blue")
        {
            if (IsPageEdit(htmlHelper))
            {
                // The column lookup runs only inside the edit branch, so ordinary page views make
                // no database call here.
                ColumnBLL columnBLL = new ColumnBLL(DbHelper.DbContext());
                string infoTable = columnBLL.GetInfoTable(columnId);
                // Carries both the column id and the table from GetInfoTable. For example, column
                // 12 whose info table is t_News gives data-block-column-id="12"
                // data-block-info-table="t_News".
                string linkStr = string.Format(" data-pa-block-control=\"true\" data-block-set-type=\"infoAdmin\" data-block-column-id=\"{0}\" data-block-info-table=\"{1}\"  data-block-control-width=\"{2}\"  data-block-control-height=\"{3}\" data-block-control-style=\"{4}\"", columnId, infoTable, winWidth, winHeight, controlStyle);
                return htmlHelper.Raw(linkStr);
            }
            return null;
        }
        /// <summary>
        /// 信息列表编辑器-按信息表名称
        /// <para>无权限时无法显示（须管理信息权限或信息编辑权限）</para>
        /// </summary>
        /// <param name="htmlHelper"></param>
        /// <param name="infoTable">信息表名称</param>
        /// <param name="winWidth">弹窗宽度，1000或"90%"</param>
        /// <param name="winHeight">弹窗高度，480或"80%"</param>
        /// <param name="controlStyle">控件显示是主题样式:blue/gray/green/orange/random/red/yellow，默认为blue</param>
        /// <returns></returns>
        public static IHtmlString InfoAdminBlockControl(this HtmlHelper htmlHelper, string infoTable, string winWidth = "90%", string winHeight = "90%", string controlStyle = "blue")
        {
            if (IsPageEdit(htmlHelper))
            {
                // Uses the same set type as the column overload but writes no
                // data-block-column-id, because only the table name is known here.
                string linkStr = " data-pa-block-control=\"true\" data-block-set-type=\"infoAdmin\"  data-block-info-table=\"" + infoTable + "\"  data-block-control-width=\"" + winWidth + "\"  data-block-control-height=\"" + winHeight + "\" data-block-control-style=\"" + controlStyle + "\"";
                return htmlHelper.Raw(linkStr);
            }
            return null;
        }
        /// <summary>
        /// 信息编辑器-按栏目Id
        /// <para>无权限时无法显示（须管理信息权限或信息编辑权限）</para>
        /// </summary>
        /// <param name="htmlHelper"></param>
        /// <param name="columnId">栏目Id</param>
        /// <param name="infoId">信息Id</param>
        /// <param name="winWidth">弹窗宽度，1000或"90%"</param>
        /// <param name="winHeight">弹窗高度，480或"80%"</param>
        /// <param name="controlStyle">控件显示是主题样式:blue/gray/green/orange/random/red/yellow，默认为blue</param>
        /// <returns></returns>
        public static IHtmlString InfoEditBlockControl(this HtmlHelper htmlHelper, int columnId, int infoId, string winWidth = "90%", string winHeight = "90%", string controlStyle = "blue")
        {
            if (IsPageEdit(htmlHelper))
            {
                // Resolves the info table from the column, but only the table and infoId are
                // written; the column id itself does not appear in the attributes.
                ColumnBLL columnBLL = new ColumnBLL(DbHelper.DbContext());
                string infoTable = columnBLL.GetInfoTable(columnId);
                string linkStr = string.Format(" data-pa-block-control=\"true\" data-block-set-type=\"infoEdit\"  data-block-info-table=\"{0}\" data-block-info-id=\"{1}\"  data-block-control-width=\"{2}\"  data-block-control-height=\"{3}\" data-block-control-style=\"{4}\"", infoTable, infoId, winWidth, winHeight, controlStyle);
                return htmlHelper.Raw(linkStr);
            }
            return null;
        }
        /// <summary>
        /// 信息编辑器-按信息表名称
        /// <para>无权限时无法显示（须管理信息权限或信息编辑权限）</para>
        /// </summary>
        /// <param name="htmlHelper"></param>
        /// <param name="infoTable">信息表名称</param>
        /// <param name="infoId">信息Id</param>
        /// <param name="winWidth">弹窗宽度，1000或"90%"</param>
        /// <param name="winHeight">弹窗高度，480或"80%"</param>
        /// <param name="controlStyle">控件显示是主题样式:blue/gray/green/orange/random/red/yellow，默认为blue</param>
        /// <returns></returns>
        public static IHtmlString InfoEditBlockControl(this HtmlHelper htmlHelper, string infoTable, int infoId, string winWidth = "90%", string winHeight = "90%", string controlStyle = "blue")
        {
            if (IsPageEdit(htmlHelper))
            {
                // Writes the same attributes as the column-id overload, using the table name as
                // given.
                string linkStr = string.Format(" data-pa-block-control=\"true\" data-block-set-type=\"infoEdit\" data-block-info-table=\"{0}\" data-block-info-id=\"{1}\"  data-block-control-width=\"{2}\"  data-block-control-height=\"{3}\" data-block-control-style=\"{4}\"", infoTable, infoId, winWidth, winHeight, controlStyle);
                return htmlHelper.Raw(linkStr);
            }
            return null;
        }
        /// <summary>
        /// 栏目管理编辑器 (栏目管理器)
        /// <para>无权限时无法显示（须栏目管理权限）</para>
        /// </summary>
        /// <param name="htmlHelper"></param>
        /// <param name="unfoldId">展开到节点Id，默认为0</param>
        /// <param name="winWidth">弹窗宽度，1000或"90%"</param>
        /// <param name="winHeight">弹窗高度，480或"80%"</param>
        /// <param name="controlStyle">控件显示是主题样式:blue/gray/green/orange/random/red/yellow，默认为blue</param>
        /// <returns></returns>
        public static IHtmlString ColumnAdminBlockControl(this HtmlHelper htmlHelper, int unfoldId = 0, string winWidth = "90%", string winHeight = "90%", string controlStyle = "blue")
        {
            if (IsPageEdit(htmlHelper))
            {
                // unfoldId is written under data-block-column-id; the default 0 is written as "0".
                string linkStr = string.Format(" data-pa-block-control=\"true\" data-block-set-type=\"columnAdmin\" data-block-column-id=\"{0}\"  data-block-control-width=\"{1}\"  data-block-control-height=\"{2}\" data-block-control-style=\"{3}\"", unfoldId, winWidth, winHeight, controlStyle);
                return htmlHelper.Raw(linkStr);
            }
            return null;
        }
        /// <summary>
        /// 站点设置编辑器
        /// <para>无权限时无法显示（须网站管理员权限）</para>
        /// </summary>
        /// <param name="htmlHelper"></param>
        /// <param name="winWidth">弹窗宽度，1000或"90%"</param>
        /// <param name="winHeight">弹窗高度，480或"80%"</param>
        /// <param name="controlStyle">控件显示是主题样式:blue/gray/green/orange/random/red/yellow，默认为blue</param>
        /// <returns></returns>
        public static IHtmlString SiteSetBlockControl(this HtmlHelper htmlHelper, string winWidth = "90%", string winHeight = "90%", string controlStyle = "blue")
        {
            if (IsPageEdit(htmlHelper))
            {
                // The site settings editor takes no id, so only the set type and the window
                // settings are written.
                string linkStr = " data-pa-block-control=\"true\" data-block-set-type=\"siteSet\"  data-block-control-width=\"" + winWidth + "\"  data-block-control-height=\"" + winHeight + "\" data-block-control-style=\"" + controlStyle + "\"";
                return htmlHelper.Raw(linkStr);
            }
            return null;
        }

        #region 私有
        /// <summary>
        /// 页面是否为编辑模式
        /// </summary>
        /// <param name="htmlHelper"></param>
        /// <returns></returns>
        private static bool IsPageEdit(this System.Web.Mvc.HtmlHelper htmlHelper)
        {
            // HttpRequest's indexer looks the key up across the query string, form, cookies and
            // server variables. A non-empty http-no-cache value from any of these passes this
            // first check.
            var request = htmlHelper.ViewContext.HttpContext.Request;
            if (string.IsNullOrEmpty(request["http-no-cache"]))
            {
                return false;
            }
            // CurrentUser is read from the controller's ViewBag. If nothing has put it there, the
            // page is never in edit mode.
            CurrentUser currentUser = htmlHelper.ViewContext.Controller.ViewBag.CurrentUser;
            if (currentUser == null)
            {
                return false;
            }
            //管理员
            if (currentUser.IsAdministrator)
            {
                // Administrators are the only users this check lets through; every other signed-in
                // user gets false, so no editor attributes are written for them.
                return true;
            }

            return false;
        }
        #endregion
    }
}
