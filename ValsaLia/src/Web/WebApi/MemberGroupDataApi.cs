/*
 * Serves member groups as JSON: GetList loads all groups, narrows them by optional canReg and
 * isDefault flags and sorts by Rank, while GetDetail returns one group by id.
 */
using ValsaLia.BLL;
using ValsaLia.Utils;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Web;

namespace ValsaLia.Web.WebApi
{
    public class MemberGroupDataApi
    {
        #region 会员组数据
        /// <summary>
        /// 获取会员组数据列表
        /// </summary> 
        // Not registered: the name MemberGroup.GetList is answered by MemberGroupApi.GetList, once.
        public static string GetList(HttpRequestBase requestBase)
        {
            NameValueCollection query = requestBase.QueryString;
            int canReg = StringHelper.Format<int>(query["canReg"], "");
            int isDefault = StringHelper.Format<int>(query["isDefault"], "");

            IEnumerable<dynamic> list = new MemberGroupBLL().GetList();

            // Each flag filters only when its raw query value passes the byte check; otherwise all
            // groups pass for that flag.
            if (StringHelper.IsByte(query["canReg"]))
            {
                list = list.Where(c => c.CanReg == canReg);
            }
            if (StringHelper.IsByte(query["isDefault"]))
            {
                list = list.Where(c => c.IsDefault == isDefault);
            }

            // Sorting comes after filtering, so only the matching groups are ordered, ascending by
            // Rank; like the Where calls it runs when JsonParse enumerates.
            list = list.OrderBy(c => c.Rank);

            return JsonHelper.JsonParse(list);
        }
        #endregion

        [WebApi("MemberGroup.GetDetail", "根据Id获取会员组数据")]
        public static string GetDetail(HttpRequestBase requestBase)
        {
            NameValueCollection query = requestBase.QueryString;
            int id = StringHelper.Format<int>(query["id"], "");
            // Zero or negative ids return an empty string instead of calling GetData.
            if (id <= 0)
                return "";

            var item = new MemberGroupBLL().GetData(id);

            return JsonHelper.JsonParse(item);
        }
    }
}
