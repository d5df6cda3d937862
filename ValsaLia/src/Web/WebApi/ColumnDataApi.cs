/*
 * Static handlers that read query-string values from an HttpRequestBase, fetch column data through
 * the BLL classes and return it serialized as a JSON string. GetList loads every column and
 * narrows the sequence by whichever optional filters were supplied, then sorts it. GetDetail and
 * GetContentDetail each look up a single record by id and are exposed under the names given in
 * their WebApi attributes.
 */
using ValsaLia.BLL;
using ValsaLia.Common;
using ValsaLia.Utils;
using System.Linq;
using System.Security.Claims;
using System.Web;
using System.Web.Mvc;

namespace ValsaLia.Web.WebApi
{
    /// <summary>
    /// 栏目数据WebApi
    /// </summary>
    public class ColumnDataApi
    {
        /// <summary>
        /// 基于KnockoutJS的select栏目的p_clickValue属性的列表绑定
        /// </summary>
        /// <param name="requestBase">HttpRequestBase对象</param>
        /// <returns>栏目表数据列表</returns>
        // Not registered: the name Column.GetList is answered by ColumnApi.GetList, once.
        public static string GetList(HttpRequestBase requestBase)
        {
            var q = requestBase.QueryString;
            var siteId = StringHelper.Format<int>(q["siteId"]); //站点ID
            var parentId = StringHelper.Format<int>(q["parentId"]); //父级栏目ID
            var level = StringHelper.Format<int>(q["level"]); //栏目层级
            var show = StringHelper.Format<int>(q["show"]); //是否显示
            var tableId = StringHelper.Format<int>(q["tableId"]); //数据表ID
            // A tableId that is not an integer becomes -1, which turns off the table filter below;
            // a missing tableId does not fall back to the table name.
            if (!StringHelper.IsInt(q["tableId"])) tableId = -1;
            var table = StringHelper.Format<string>(q["table"]); //数据表表名
            // The table name is resolved only while tableId is still 0, so an explicit non-zero
            // tableId wins over the name.
            if (!string.IsNullOrEmpty(table) && tableId == 0)
            {
                var bll = new InfoTableBLL();
                tableId = bll.GetTableId(table);
            }
            var columnType = StringHelper.Format<int>(q["columnType"]); //栏目类型
            var l = new ColumnBLL().GetList();
            // A siteId of 0 or one that does not parse leaves columns from every site.
            if (siteId > 0)
                l = l.Where(c => c.SiteId == siteId);
            // This tests the raw value rather than parentId > 0, so parentId=0 can still select
            // top-level columns.
            if (StringHelper.IsInt(q["parentId"]))
            {
                l = l.Where(c => c.ParentId == parentId);
            }
            // Checking the raw text lets show=0 filter too, instead of being treated as absent.
            if (StringHelper.IsByte(q["show"]))
            {
                l = l.Where(c => c.Show == show);
            }
            if (tableId > -1)
            {
                l = l.Where(c => c.TableId == tableId);
            }
            if (StringHelper.IsByte(q["columnType"]))
            {
                l = l.Where(c => c.ColumnType == columnType);
            }
            // Only a positive level filters.
            if (level > 0)
            {
                l = l.Where(c => c.Level == level);
            }
            // Sorting comes after every filter, by the Xuhao field.
            l = l.OrderBy(c => c.Xuhao);
            return JsonHelper.JsonParse(l);
        }

        /// <summary>
        /// 栏目表数据列表
        /// </summary>
        /// <param name="requestBase">HttpRequestBase对象</param>
        /// <returns>栏目数据</returns>
        [WebApi("Column.GetDetail", "根据id获取栏目表数据")]
        public static string GetDetail(HttpRequestBase requestBase)
        {
            var id = StringHelper.Format<int>(requestBase.QueryString["id"]); //栏目ID
            // A missing, non-numeric or non-positive id returns an empty string rather than JSON.
            if (id <= 0) return "";
            dynamic model = new ColumnBLL().GetData(id);

            return JsonHelper.JsonParse(model);
        }

        /// <summary>
        /// 栏目内容表数据列表
        /// </summary>
        /// <param name="requestBase">HttpRequestBase对象</param>
        /// <returns>栏目数据</returns>
        [WebApi("Column.GetContentDetail", "根据id获取栏目内容表数据")]
        public static string GetContentDetail(HttpRequestBase requestBase)
        {
            var id = StringHelper.Format<int>(requestBase.QueryString["id"]); //栏目ID
            // Same id rule as GetDetail: anything not positive yields an empty string.
            if (id <= 0) return "";
            dynamic contentModel = new ColumnContentSetBLL(DbHelper.DbContext()).Get(id, true);

            return JsonHelper.JsonParse(contentModel);
        }
    }
}
