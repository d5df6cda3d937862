/*
 * Serves read endpoints over the member table (pa_member), looked up by id, user name or an ids
 * list, and builds member-specific list filters. GetData and GetCurrentUser share the same
 * id-or-username resolution and return an empty string when the input is invalid or nothing
 * matches. InitListCondition is called from the generic context builder when the table is
 * pa_member. It writes a state, member-group and department condition into the shared context, and
 * that condition may later be replaced by the generic ids filter.
 */
namespace ValsaLia.Web.WebApi
{
    using ValsaLia.BLL;
    using ValsaLia.Common;
    using ValsaLia.Utils;
    using ValsaLia.Utils.ORM;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Web;

    public class MemberDataApi
    {
        [WebApiAttribute("Member.GetData", "get", true, "根据id或username获取会员表(pa_member)匹配行数据，判断用户是否存在也可用此方法。")]
        public static string GetData(HttpRequestBase requestBase)
        {
            NameValueCollection parsForm = requestBase.QueryString;
            int id = StringHelper.Format<int>(parsForm["id"]);
            // The uid key is consulted only when id formats to exactly 0, so a negative id skips
            // the fallback and then needs a valid userName.
            if (id == 0)
            {
                id = StringHelper.Format<int>(parsForm["uid"]);
            }
            string userName = parsForm["userName"];
            // The request is rejected when there is neither a positive id nor a userName that
            // passes StringHelper.IsUserName. An empty string is returned here, not null.
            if (id <= 0 && !StringHelper.IsUserName(userName))
            {
                return "";
            }
            DataBaseContext dbContext = DbHelper.DbContext();
            MemberBLL bLL = new MemberBLL(dbContext);
            dynamic data;
            // A positive id takes priority, so userName is ignored whenever an id is given.
            if (id > 0)
            {
                data = bLL.GetData(id);
            }
            else
            {
                data = bLL.GetData(userName);
            }
            if (data == null)
            {
                return "";
            }
            return JsonHelper.JsonParse(data);
        }

        [WebApiAttribute("Member.GetUser", "get", true, "根据id或username参数获取和CurrentUser对象")]
        public static string GetCurrentUser(HttpRequestBase requestBase)
        {
            NameValueCollection parsForm = requestBase.QueryString;
            int id = StringHelper.Format<int>(parsForm["id"]);
            // Same id, uid and userName resolution as GetData, but this returns the CurrentUser
            // object from MemberBLL instead of the raw row.
            if (id == 0)
            {
                id = StringHelper.Format<int>(parsForm["uid"]);
            }
            string userName = parsForm["userName"];
            if (id <= 0 && !StringHelper.IsUserName(userName))
            {
                return "";
            }
            DataBaseContext dbContext = DbHelper.DbContext();
            MemberBLL bLL = new MemberBLL(dbContext);
            CurrentUser u;
            if (id > 0)
            {
                u = bLL.GetUser(id);
            }
            else
            {
                u = bLL.GetUser(userName);
            }
            if (u == null)
            {
                return "";
            }
            return JsonHelper.JsonParse(u);
        }

        [WebApiAttribute("Member.GetSelectedOptions", "get", true, "根据ids参数,获取会员(pa_member)选项数据")]
        public static string GetSelectedOptions(HttpRequestBase requestBase)
        {
            string ids = requestBase.QueryString["ids"];
            DataBaseContext dbContext = DbHelper.DbContext();
            MemberBLL bLL = new MemberBLL(dbContext);
            // The raw ids string is passed through unchanged, so any parsing or filtering happens
            // inside MemberBLL.
            IEnumerable<OptionsItem> options = bLL.GetSelectedOptions(ids);
            return JsonHelper.JsonParse(options);
        }

        [WebApiAttribute("Member.GetPopupOptions", "get", true, "获取会员表(pa_member)分页选项集，支持按用户组搜索、部门搜索和label搜索")]
        public static string GetPopupOptions(HttpRequestBase requestBase)
        {
            NameValueCollection parsForm = requestBase.QueryString;
            DataBaseContext dbContext = DbHelper.DbContext();
            PopupDataListBLL bll = new PopupDataListBLL(dbContext);
            // The table, value field and label field are fixed, and search and paging keys come
            // from the forwarded query string.
            return JsonHelper.JsonParse(bll.PopupDataList(parsForm, "pa_member", "id", "username"));
        }

        internal static void InitListCondition(MvcControllerContext mvcContext)
        {
            NameValueCollection parsForm = mvcContext.Data;
            // State defaults to 1 and is replaced only when the request's state value passes the
            // short check. It is always bound as the @state parameter.
            short state = 1;
            if (StringHelper.IsShort(parsForm["state"]))
            {
                state = StringHelper.Format<short>(parsForm["state"]);
            }
            string sqlCondition = "state=@state";
            mvcContext.DbContext.AddDbParamter("state", state);
            string memberGroupId = parsForm["memberGroupId"];//传短参自动转换对应sql条件
            string memberGroupIds = parsForm["memberGroupIds"];
            // The plural memberGroupIds key takes precedence, and the singular memberGroupId is
            // used only when the plural is empty.
            if (string.IsNullOrEmpty(memberGroupIds))
            {
                memberGroupIds = memberGroupId;
            }
            memberGroupIds = StringHelper.Unique<int>(memberGroupIds);
            if (!string.IsNullOrEmpty(memberGroupIds))
            {
                // A single group id, such as "4", is bound as @memberGroupId. Several, such as
                // "4,7", are appended as "memberGroupId in(4,7)".
                if (StringHelper.IsInt(memberGroupIds))
                {
                    mvcContext.DbContext.AddDbParamter("memberGroupId", int.Parse(memberGroupIds));
                    sqlCondition += " and memberGroupId=@memberGroupId";
                }
                else
                {
                    sqlCondition = sqlCondition + " and memberGroupId in(" + memberGroupIds + ")";
                }

            }
            string departmentId = parsForm["departmentId"];
            string departmentIds = parsForm["departmentIds"];
            if (string.IsNullOrEmpty(departmentIds))
            {
                departmentIds = departmentId;
            }
            departmentIds = StringHelper.Unique<int>(departmentIds);
            if (!string.IsNullOrEmpty(departmentIds))
            {
                // Department ids are expanded through pa_department to include their child ids, so
                // filtering by a parent also matches members of its sub-departments.
                departmentIds = CommonDataHelper.GetIdAndChildrenIds(departmentIds, "pa_department");
                if (!string.IsNullOrEmpty(departmentIds))
                {
                    if (StringHelper.IsInt(departmentIds))
                    {
                        mvcContext.DbContext.AddDbParamter("departmentId", int.Parse(departmentIds));
                        sqlCondition += " and departmentId=@departmentId";
                    }
                    else
                    {
                        sqlCondition = sqlCondition + " and departmentId in(" + departmentIds + ")";
                    }
                }
            }
            // This condition is stored on the context. CreateDefaultListCondition in
            // CommonDatadApi runs afterwards and overwrites it when the request has a valid ids
            // list.
            mvcContext.SqlCondition = sqlCondition;
        }
    }
}
