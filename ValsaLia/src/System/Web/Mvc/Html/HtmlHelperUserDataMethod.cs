/*
 * Looks up a member, a department or a member group by id through the BLL classes, each built on a
 * context from DbHelper.DbContext(). Only members are cached, so repeat calls for the same uid
 * return the record first stored.
 */
using ValsaLia.BLL;
using ValsaLia.Common;
using ValsaLia.Utils;

namespace System.Web.Mvc.Html
{
    public static class HtmlHelperUserDataMethod
    {
        public static object GetUser(this HtmlHelper htmlHelper, int uid)
        {
            // The cache key is built from the uid; for example, uid 42 gives "pa_member:42".
            string key = string.Format("pa_member:{0}", uid);
            if (CacheHelper.Contains(key))
            {
                return CacheHelper.Get<object>(key);
            }
            MemberBLL memberBLL = new MemberBLL(DbHelper.DbContext());
            // "*" asks for every column of the member.
            dynamic userInfo = memberBLL.GetData(uid, "*");
            CacheHelper.Add(key, userInfo);
            return userInfo;
        }


        /// <summary>
        /// Departments and member groups are not cached, so each call runs a new lookup.
        /// </summary>
        public static object GetDepartment(this HtmlHelper htmlHelper, int departmentId)
        {
            DepartmentBLL departmentBLL = new DepartmentBLL(DbHelper.DbContext());
            dynamic departmentInfo = departmentBLL.GetData(departmentId);
            return departmentInfo;
        }

        public static object GetMemberGroup(this HtmlHelper htmlHelper, int memberGroupId)
        {
            MemberGroupBLL memberGroupBLL = new MemberGroupBLL(DbHelper.DbContext());
            dynamic memberGroupInfo = memberGroupBLL.GetData(memberGroupId);
            return memberGroupInfo;
        }
    }
}
