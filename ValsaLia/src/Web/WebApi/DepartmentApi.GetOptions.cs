/*
 * Returns the department options in tree form as JSON, built entirely by DepartmentBLL.GetOptions
 * with no query parameters read.
 */
using ValsaLia.BLL;
using ValsaLia.Common;
using ValsaLia.Utils;
using System.Web;
using ValsaLia.Utils;

namespace ValsaLia.Web.WebApi
{
    public partial class DepartmentApi
    {
        /// <summary>
        /// 获取部门表(pa_department)树形选项数据，只输出label和value属性
        /// </summary>
        /// <param name="requestBase"></param>
        /// <returns></returns>
        [WebApi("Department.GetOptions", "get", true, "获取部门表(pa_department)树形选项数据，只输出label和value属性")]
        public static string GetOptions(HttpRequestBase requestBase)
        {
            DepartmentBLL deptBLL = new DepartmentBLL(DbHelper.DbContext());
            var data = deptBLL.GetOptions();
            // Whatever shape GetOptions produces is serialized unchanged; this method adds nothing
            // to it.
            var result = JsonHelper.JsonParse(data);
            return result;
        }
    }
}
