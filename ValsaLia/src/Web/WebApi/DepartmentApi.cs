/*
 * Provides GET endpoints for department data: a name lookup, a single row, a tree of options and
 * the full table. Each builds a DepartmentBLL on DbHelper.DbContext() and returns the result as a
 * JSON string from JsonHelper. The two id-based endpoints return an empty string both when the id
 * is zero or less, checked before any query, and when nothing is found.
 */
using ValsaLia.BLL;
using ValsaLia.Utils;
using ValsaLia.Common;
using System.Web;

namespace ValsaLia.Web.WebApi
{
    public partial class DepartmentApi
    {
        /// <summary>
        ///根据id参数获取部门名称,若不存在，则输出空值
        /// </summary>
        [WebApi("Department.GetName", "get", true, "根据id参数获取部门名称")]
        public static string GetName(System.Web.HttpRequestBase requestBase)
        {
            int id = requestBase.QueryString["id"].Format<int>();
            if (id <= 0) return "";
            var bll = new DepartmentBLL(DbHelper.DbContext());
            string name = bll.GetName(id);
            // A null or empty name counts as not found; a found name is wrapped in an object with
            // one name property, e.g. id 5 with name Sales serializes an object whose name is
            // Sales.
            if(!string.IsNullOrEmpty(name))
                return JsonHelper.JsonParse(new { name = name });
            return "";
        }
        /// <summary>
        /// 根据id参数获取部门表(pa_department)匹配行数据，返失败输出空
        /// </summary>
        [WebApi("Department.GetData", "get", true, "根据id参数获取部门表(pa_department)匹配行数据")]
        public static string GetData(System.Web.HttpRequestBase requestBase)
        {
            int id = requestBase.QueryString["id"].Format<int>();
            if (id <= 0) return "";
            var bll = new DepartmentBLL(DbHelper.DbContext());
            var model = bll.GetData(id);
            // A missing row gives an empty string, not a JSON null.
            if (model == null)
                return "";

            return JsonHelper.JsonParse(model);
        }
        /// <summary>
        /// 获取部门表(pa_department)树形选项数据，只输出label和value属性
        /// </summary>
        [WebApi("Department.GetOptions", "get", true, "获取部门表(pa_department)树形选项数据，只输出label和value属性")]
        public static string GetOptions(System.Web.HttpRequestBase requestBase)
        {
            var bll = new DepartmentBLL(DbHelper.DbContext());
            // No parameters are read, so every call asks GetOptions for the same option set.
            var options = bll.GetOptions();
            return JsonHelper.JsonParse(options);
        }
        /// <summary>
        /// 获取部门表(pa_department)整表数据
        /// </summary>
        [WebApi("Department.GetList", "get", true, "获取部门表(pa_department)整表数据")]
        public static string GetList(System.Web.HttpRequestBase requestBase)
        {
            var bll = new DepartmentBLL(DbHelper.DbContext());
            // No paging or filter is applied; the list from GetList goes straight to JsonParse.
            var list = bll.GetList();
            return JsonHelper.JsonParse(list);
        }
    }
}
