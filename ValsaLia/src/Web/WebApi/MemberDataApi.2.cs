/*
 * Web API handlers for the pa_member table. GetData and GetCurrentUser look a member up by id, or
 * uid when id is 0, or else by userName, and return JSON or an empty string. The two option
 * handlers return selected or paged pa_member options. InitListCondition builds the member list
 * condition when CommonDatadApi.InitMvcControllerContext sees table "pa_member".
 */
using System;

using System.Web;
 
using ValsaLia.BLL;
using ValsaLia.Common;
using ValsaLia.Utils;
using ValsaLia.Utils.ORM;

namespace ValsaLia.Web.WebApi
{
    public class MemberDataApi
    {
        [WebApiAttribute("Member.GetData", "get", true, "根据id或username获取会员表(pa_member)匹配行数据，判断用户是否存在也可用此方法。")]
        public static string GetData(HttpRequestBase requestBase)
        {
            var form = requestBase.QueryString;
            int id = StringHelper.Format<int>(form["id"], "");
            // uid is tried only when id is exactly 0, so id absent with uid=12 gives 12, while a
            // negative id is kept and a valid userName is then required.
            if (id == 0)
            {
                id = StringHelper.Format<int>(form["uid"], "");
            }
            string userName = form["userName"];
            // Either a positive id or a name passing IsUserName is needed; when both are present
            // the id is used.
            if (id <= 0 && !userName.IsUserName())
            {
                return "";
            }
            MemberBLL bll = new MemberBLL(DbHelper.DbContext());
            dynamic data;
            if (id > 0)
            {
                data = bll.GetData(id);
            }
            else
            {
                data = bll.GetData(userName);
            }
            // A missing member yields an empty string, not "null".
            if (data == null)
            {
                return "";
            }
            string Json = JsonHelper.JsonParse(data);
            return Json;
        }

        [WebApiAttribute("Member.GetUser", "get", true, "根据id或username参数获取和CurrentUser对象")]
        public static string GetCurrentUser(HttpRequestBase requestBase)
        {
            var form = requestBase.QueryString;
            int id = StringHelper.Format<int>(form["id"], "");
            if (id == 0)
            {
                id = StringHelper.Format<int>(form["uid"], "");
            }
            string userName = form["userName"];
            if (id <= 0 && !userName.IsUserName())
            {
                return "";
            }
            // Same lookup rules as GetData, but returns the CurrentUser object built by MemberBLL.
            MemberBLL bll = new MemberBLL(DbHelper.DbContext());
            CurrentUser user;
            if (id > 0)
            {
                user = bll.GetUser(id);
            }
            else
            {
                user = bll.GetUser(userName);
            }
            if (user == null)
            {
                return "";
            }
            string Json = JsonHelper.JsonParse(user);
            return Json;
        }

        [WebApiAttribute("Member.GetSelectedOptions", "get", true, "根据ids参数,获取会员(pa_member)选项数据")]
        public static string GetSelectedOptions(HttpRequestBase requestBase)
        {
            string ids = requestBase.QueryString["ids"];
            DataBaseContext db = DbHelper.DbContext();
            MemberBLL bll = new MemberBLL(DbHelper.DbContext());
            // ids goes to GetSelectedOptions exactly as received from the query string.
            var list = bll.GetSelectedOptions(ids);
            string Json = JsonHelper.JsonParse(list);
            return Json;
        }

        [WebApiAttribute("Member.GetPopupOptions", "get", true, "获取会员表(pa_member)分页选项集，支持按用户组搜索、部门搜索和label搜索")]
        public static string GetPopupOptions(HttpRequestBase requestBase)
        {
            DataBaseContext db = DbHelper.DbContext();
            PopupDataListBLL bll = new PopupDataListBLL(db);
            // Table, key, label field and ordering are fixed; the whole query collection is passed
            // so any other request keys reach PopupDataList.
            var dataSource = bll.PopupDataList(requestBase.QueryString, "pa_member", "id", "username", "id desc", true);
            var Json = JsonHelper.JsonParse(dataSource);
            return Json;
        }

        internal static void InitListCondition(MvcControllerContext mvcContext)
        {
            var form = mvcContext.Data;
            // state defaults to 1 and is replaced only by a value that parses as short: "0" gives
            // 0, "abc" keeps 1.
            short state = 1;//默认为审核通过
            if (StringHelper.IsShort(form["state"]))
            {
                state = StringHelper.Format<short>(form["state"], "");
            }

            // The condition always starts with the state parameter, so every later part is
            // appended with " and ".
            string sqlCondition = "state=@state";
            mvcContext.DbContext.AddDbParamter("state", state);

            string memberGroupId = form["memberGroupId"];
            string memberGroupIds = form["memberGroupIds"];
            // memberGroupIds takes precedence over memberGroupId. A single id is bound as a
            // parameter ("4" gives memberGroupId=@memberGroupId), and a list is inlined ("4,9"
            // gives memberGroupId in(4,9)).
            if (String.IsNullOrEmpty(memberGroupIds))
            {
                memberGroupIds = memberGroupId;
            }
            memberGroupIds = StringHelper.Unique<int>(memberGroupIds, "", true);
            if (!String.IsNullOrEmpty(memberGroupIds))
            {
                if (StringHelper.IsInt(memberGroupIds))
                {
                    mvcContext.DbContext.AddDbParamter("memberGroupId", memberGroupIds);
                    sqlCondition += " and memberGroupId=@memberGroupId";
                }
                else
                {
                    sqlCondition += " and memberGroupId in(" + memberGroupIds + ")";
                }
            }


            //常规目录搜索
            string departmentId = form["departmentId"];
            string departmentIds = form["departmentIds"];
            if (String.IsNullOrEmpty(departmentIds))
            {
                departmentIds = departmentId;
            }
            departmentIds = StringHelper.Unique<int>(departmentIds, "", true);

            if (!String.IsNullOrEmpty(departmentIds))
            {
                // The department ids are expanded with their child departments from pa_department,
                // so the result may hold more ids than were passed before the single-or-list
                // choice below.
                departmentIds = CommonDataHelper.GetIdAndChildrenIds(departmentIds, "pa_department");
                if (!String.IsNullOrEmpty(departmentIds))
                {
                    if (StringHelper.IsInt(departmentIds))//如果是int
                    {
                        // Here the single department id is bound as an int, unlike the group id,
                        // which is bound as its string.
                        mvcContext.DbContext.AddDbParamter("departmentId", int.Parse(departmentIds));
                        sqlCondition += " and departmentId=@departmentId";
                    }
                    else //如果不是int 需要分割
                    {
                        sqlCondition += " and departmentId in(" + departmentIds + ")";
                    }
                }
            }
            
          


            // This replaces any earlier condition; CreateDefaultListCondition may still replace it
            // afterwards when ids is passed.
            mvcContext.SqlCondition = sqlCondition;
        }

    }
}
