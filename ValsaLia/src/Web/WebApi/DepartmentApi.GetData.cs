/*
 * Looks up one department row by the id query parameter and returns it as JSON. It returns an
 * empty string for a non-positive id or a missing row.
 */
using ValsaLia.BLL;
using ValsaLia.Common;
using ValsaLia.Utils;
using ValsaLia.Utils.ORM;
using System.Web;
using System.Web;
using ValsaLia.Utils;

namespace ValsaLia.Web.WebApi
{
    public partial class DepartmentApi
    {
        /// <summary>
        /// 根据id参数获取部门表(pa_department)匹配行数据
        /// </summary>
        /// <param name="requestBase"></param>
        /// <returns></returns>
        [WebApi("Department.GetData", "get", true, "根据id参数获取部门表(pa_department)匹配行数据")]
        public static string GetData(HttpRequestBase requestBase)
        {
            var http = requestBase.QueryString;
            int id = StringHelper.Format<int>(http["id"], "");
            // The check runs before DepartmentBLL is constructed, so invalid ids never reach it.
            if (id <= 0)
            {
                return "";
            }
            DepartmentBLL deptBLL = new DepartmentBLL(DbHelper.DbContext());
            var data = deptBLL.GetData(id);
            // An empty string, not null, signals that no department matched.
            if (data == null)
            {
                return "";
            }
            var result = JsonHelper.JsonParse(data);
            return result;
        }
    }
}
