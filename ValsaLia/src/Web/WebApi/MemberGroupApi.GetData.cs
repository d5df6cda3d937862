/*
 * Looks up one member group by the id query parameter and returns it as JSON. It returns an empty
 * string when the id is not positive or no group matches.
 */
using ValsaLia.BLL;
using ValsaLia.Common;
using ValsaLia.Utils;
using System.Web;

namespace ValsaLia.Web.WebApi
{
    public partial class MemberGroupApi
    {
        /// <summary>
        /// 根据id获取会员组(pa_member_group)内容数据
        /// </summary>
        /// <param name="requestBase"></param>
        /// <returns></returns>
        [WebApi("MemberGroup.GetData", "get", true, "根据id获取会员组(pa_member_group)内容数据")]
        public static string GetData(HttpRequestBase requestBase)
        {
            var http = requestBase.QueryString;
            int id = StringHelper.Format<int>(http["id"], "");
            // Invalid ids return before MemberGroupBLL is constructed.
            if (id <= 0)
            {
                return "";
            }
            MemberGroupBLL groupBLL = new MemberGroupBLL(DbHelper.DbContext());
            var data = groupBLL.GetData(id);
            // An empty string, rather than serialized null, signals that no group matched.
            if (data == null)
            {
                return "";
            }
            var result = JsonHelper.JsonParse(data);
            return result;
        }
    }
}
