/*
 * Returns a member group's name for the id query parameter, wrapped before serialization. It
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
    public partial class MemberGroupApi
    {
        /// <summary>
        /// 根据id参数获取用户组名称
        /// </summary>
        /// <param name="requestBase"></param>
        /// <returns></returns>
        [WebApi("MemberGroup.GetName", "get", true, "根据id参数获取用户组名称")]
        public static string GetName(HttpRequestBase requestBase)
        {
            var http = requestBase.QueryString;
            int id = StringHelper.Format<int>(http["id"], "");
            if (id <= 0)
            {
                return "";
            }
            MemberGroupBLL groupBLL = new MemberGroupBLL(DbHelper.DbContext());
            var name = groupBLL.GetName(id);
            // Both a null and an empty name take this early return.
            if (string.IsNullOrEmpty(name))
            {
                return "";
            }
            // The name is wrapped in an ah<string> instance, and that object is what gets
            // serialized.
            ah<string> jsonObj = new ah<string>(name);
            string result = JsonHelper.JsonParse(jsonObj);
            return result;
        }
    }
}
