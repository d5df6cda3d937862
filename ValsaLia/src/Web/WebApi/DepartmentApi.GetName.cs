/*
 * Returns one department's name for the id query parameter, wrapped before serialization. It
 * returns an empty string when the id is not positive or the name is null or empty.
 */
using ValsaLia.BLL;
using ValsaLia.Common;
using ValsaLia.Utils;
using System.Web;
using System.Web;
using ValsaLia.Utils;

namespace ValsaLia.Web.WebApi
{
    public partial class DepartmentApi
    {
        /// <summary>
        /// 根据id参数获取部门名称
        /// </summary>
        /// <param name="requestBase"></param>
        /// <returns></returns>
        [WebApi("Department.GetName", "get", true, "根据id参数获取部门名称")]
        public static string GetName(HttpRequestBase requestBase)
        {
            var http = requestBase.QueryString;
            int id = StringHelper.Format<int>(http["id"], "");
            if (id <= 0)
            {
                return "";
            }
            DepartmentBLL deptBLL = new DepartmentBLL(DbHelper.DbContext());
            var name = deptBLL.GetName(id);
            if (string.IsNullOrEmpty(name))
            {
                return "";
            }
            // The name is placed in an ah<string> instance, and that object, not the bare string,
            // is what JsonParse serializes.
            ah<string> jsonObj = new ah<string>(name);
            string result = JsonHelper.JsonParse(jsonObj);
            return result;
        }
    }
}
