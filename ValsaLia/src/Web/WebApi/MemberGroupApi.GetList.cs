/*
 * Returns every member group row as JSON from MemberGroupBLL.GetList, with no query parameters
 * read.
 */
using ValsaLia.BLL;
using ValsaLia.Common;
using ValsaLia.Utils;
using ValsaLia.Utils.ORM;
using System.Collections.Generic;
using System.Web;
using ValsaLia.Utils;

namespace ValsaLia.Web.WebApi
{
    public partial class MemberGroupApi
    {

        /// <summary>
        /// 获取会员组(pa_member_group)的所有数据列表，输出所有字段属性
        /// </summary>
        /// <param name="requestBase"></param>
        /// <returns></returns>
        [WebApi("MemberGroup.GetList", "get", true, "获取会员组(pa_member_group)的所有数据列表，输出所有字段属性")]
        public static string GetList(HttpRequestBase requestBase)
        {
            MemberGroupBLL memberGroupBLL = new MemberGroupBLL(DbHelper.DbContext());
            // The rows are typed dynamic, so the serialized fields follow whatever members each
            // row carries rather than a fixed model.
            IEnumerable<dynamic> result = memberGroupBLL.GetList();
            var json = JsonHelper.JsonParse(result);
            return json;
        }
    }
}
