/*
 * Answers web requests for department data as JSON. One method filters the department list by
 * parent and level, ordered by Xuhao; the other returns a single department by id. Both read the
 * query string and serialize with JsonHelper.
 */
using ValsaLia.BLL;
using ValsaLia.Utils;
using System.Linq;
using System.Web;

namespace ValsaLia.Web.WebApi
{
    public class DepartmentDataApi
    {
        // Not registered: the name Department.GetList is answered by DepartmentApi.GetList, once.
        public static string GetList(HttpRequestBase requestBase)
        {
            var Query = requestBase.QueryString;
            int parentId = Query["parentId"].Format<int>();
            int level = Query["level"].Format<int>();
            var result = new DepartmentBLL().GetList();
            // Unlike the level check below, this tests the raw query string rather than whether
            // the parsed value is positive.
            if (StringHelper.IsInt(Query["parentId"]))
            {
                result = result.Where(c => c.ParentId == parentId);
            }
            // A level of zero or below leaves the list unfiltered by level.
            if (level > 0)
            {
                result = result.Where(c => c.Level == level);
            }
            result = result.OrderBy(c => c.Xuhao);
            return JsonHelper.JsonParse(result);
        }

        [WebApi("Department.GetDetail", "根据Id获取部门数据")]
        public static string GetDetail(HttpRequestBase requestBase)
        {
            int id = requestBase.QueryString["id"].Format<int>();
            // A non-positive id returns an empty string, not JSON, and the data layer is never
            // queried.
            if (id <= 0)
            {
                return "";
            }
            var result = new DepartmentBLL().GetData(id);
            return JsonHelper.JsonParse(result);
        }
    }
}
