/*
 * Returns the whole department table as JSON from DepartmentBLL.GetList, taking no query
 * parameters.
 */
using ValsaLia.BLL;
using ValsaLia.Common;
using ValsaLia.Utils;
using ValsaLia.Utils.ORM;
using System.Web;
using ValsaLia.Utils;

namespace ValsaLia.Web.WebApi
{
    public partial class DepartmentApi
    {
        /// <summary>
        /// 获取部门表(pa_department)整表数据
        /// </summary>
        /// <param name="requestBase"></param>
        /// <returns></returns>
        [WebApi("Department.GetList", "get", true, "获取部门表(pa_department)整表数据")]
        public static string GetList(HttpRequestBase requestBase)
        {
            DepartmentBLL deptBLL = new DepartmentBLL(DbHelper.DbContext());
            // No filtering or paging happens here; the result is serialized exactly as the BLL
            // returns it.
            var data = deptBLL.GetList();
            var result = JsonHelper.JsonParse(data);
            return result;
        }
    }
}
