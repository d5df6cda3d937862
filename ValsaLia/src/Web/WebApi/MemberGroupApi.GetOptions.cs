/*
 * Returns the member group option set as JSON, produced by MemberGroupBLL.GetOptions without
 * reading any query parameters.
 */
using ValsaLia.BLL;
using ValsaLia.Common;
using ValsaLia.Utils;
using System.Web;
using ValsaLia.Utils;

namespace ValsaLia.Web.WebApi
{
    public partial class MemberGroupApi
    {

        /// <summary>
        /// 获取会员组(pa_member_group)所有数据选项集，只输出label和value属性
        /// </summary>
        /// <param name="requestBase"></param>
        /// <returns></returns>
        [WebApi("MemberGroup.GetOptions", "get", true, "获取会员组(pa_member_group)所有数据选项集，只输出label和value属性")]
        public static string GetOptions(HttpRequestBase requestBase)
        {
            MemberGroupBLL memberGroupBLL = new MemberGroupBLL(DbHelper.DbContext());
            var items = memberGroupBLL.GetOptions();
            // The options are serialized exactly as the BLL shapes them; nothing is filtered or
            // reordered here.
            var result = JsonHelper.JsonParse(items);
            return result;
        }
    }
}
