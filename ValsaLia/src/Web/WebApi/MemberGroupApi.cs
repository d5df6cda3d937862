/*
 * Exposes member group data over four GET endpoints built on one pattern: read an optional id from
 * the query string, build a MemberGroupBLL on DbHelper.DbContext(), and return the BLL result
 * serialized by JsonHelper. GetName and GetData share their id rules: a value of zero or less, or
 * an empty result, gives an empty string instead of JSON. GetOptions and GetList take no
 * parameters and pass the BLL results straight to serialization.
 */
using ValsaLia.BLL;
using ValsaLia.Utils;
using ValsaLia.Common;


namespace ValsaLia.Web.WebApi
{
    /// <summary>
    /// Declared without partial, so this block is the complete class.
    /// </summary>
    public class MemberGroupApi
    {
        /// <summary>
        /// 根据id参数获取用户组名称
        /// </summary>
        [WebApi("MemberGroup.GetName", "get", true, "根据id参数获取用户组名称")]
        public static string GetName(System.Web.HttpRequestBase requestBase)
        {
            int id = requestBase.QueryString["id"].Format<int>();
            if (id <= 0) return "";
            var bll = new MemberGroupBLL(DbHelper.DbContext());
            var name = bll.GetName(id);
            // An empty or null name counts as not found; otherwise the name is wrapped in an
            // object with a single name property before serialization.
            if(!string.IsNullOrEmpty(name))
                return JsonHelper.JsonParse(new { name = name });
            return "";
        }
        /// <summary>
        /// 根据id获取会员组(pa_member_group)内容数据
        /// </summary>
        [WebApi("MemberGroup.GetData", "get", true, "根据id获取会员组(pa_member_group)内容数据")]
        public static string GetData(System.Web.HttpRequestBase requestBase)
        {
            int id = requestBase.QueryString["id"].Format<int>();
            if (id <= 0) return "";
            var bll = new MemberGroupBLL(DbHelper.DbContext());
            var info = bll.GetData(id);
            // A null result gives an empty string, the same as an invalid id.
            if (info == null)
                return "";
            
            return JsonHelper.JsonParse(info);
        }
        /// <summary>
        /// 获取会员组(pa_member_group)所有数据选项集，只输出label和value属性
        /// </summary>
        [WebApi("MemberGroup.GetOptions", "get", true, "获取会员组(pa_member_group)所有数据选项集，只输出label和value属性")]
        public static string GetOptions(System.Web.HttpRequestBase requestBase)
        {
            var bll = new MemberGroupBLL(DbHelper.DbContext());
            // The options list is serialized as returned, with no filtering here.
            var list = bll.GetOptions();
            return JsonHelper.JsonParse(list);
        }
        /// <summary>
        /// 获取会员组(pa_member_group)的所有数据列表，输出所有字段属性
        /// </summary>
        [WebApi("MemberGroup.GetList", "get", true, "获取会员组(pa_member_group)的所有数据列表，输出所有字段属性")]
        public static string GetList(System.Web.HttpRequestBase requestBase)
        {
            var bll = new MemberGroupBLL(DbHelper.DbContext());
            var list = bll.GetList();
            return JsonHelper.JsonParse(list);
        }
    }
}
