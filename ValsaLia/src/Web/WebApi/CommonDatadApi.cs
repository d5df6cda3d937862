/*
 * Serves generic read requests for any named table and builds the query context those reads share.
 * GetDetail and GetList pass the query string to InitMvcControllerContext. It fills in defaults
 * and paging, resolves the caller from a token, classifies the table and sets a SQL condition. The
 * context then goes to a business-layer class, and Json serializes the result. The popup and
 * selected-option endpoints skip that context and query a freshly created database context
 * directly.
 */
namespace ValsaLia.Web.WebApi
{
    using ValsaLia.BLL;
    using ValsaLia.Common;
    using ValsaLia.Utils;
    using ValsaLia.Utils.ORM;
    using System;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Web;

    public class CommonDatadApi
    {
        [WebApiAttribute("CommonData.GetDetail", "get", true, "根据table和参数Id获取表中的数据")]
        public static string GetDetail(HttpRequestBase requestBase)
        {
            // A missing or non-numeric id formats to a value that fails the positive check below,
            // so the endpoint returns null rather than querying.
            int id = StringHelper.Format<int>(requestBase.QueryString["id"]);
            if (id <= 0) return null;
            if (!StringHelper.IsStr(requestBase.QueryString["table"])) return null;
            DetailBLL bll = new DetailBLL();
            var mvc = InitMvcControllerContext(requestBase, requestBase.QueryString);
            // The context's database connection stays open through serialization and is disposed
            // when the using block ends.
            using (mvc.DbContext)
            {
                dynamic data = bll.Detail(mvc);
                return Json(data);
            }
        }

        [WebApiAttribute("CommonData.GetList", "get", true, "根据table参数和自定义参数获取表中的数据列表,如需分页，请传递参数：pageInfo，值为pageInfo对象的序列化字符串")]
        public static string GetList(HttpRequestBase requestBase)
        {
            if (!StringHelper.IsStr(requestBase.QueryString["table"])) return null;
            ListBLL listbll = new ListBLL();
            // List requests made through this endpoint leave admin-list related data switched off.
            listbll.SetAdminListRelativeData = false;
            var mvc = InitMvcControllerContext(requestBase, requestBase.QueryString);
            using (mvc.DbContext)
            {
                // PageInfo is set only when the caller sent a pageInfo value, so only paged
                // requests get the wrapped { pageInfo, data } shape from Json.
                if (mvc.PageInfo != null)
                {
                    var data = listbll.List(mvc);
                    return Json(data, mvc.PageInfo);
                }
                else
                {
                    return Json(listbll.List(mvc));
                }

            }
        }

        [WebApiAttribute("CommonData.GetPopupOptions", "get", true, "获取弹出选择器的选择数据源，必传参数：SourceTable(数据源表),LabelField(lable字段),IsTree（是否树形数据)，可传参数：Label(搜索lable关键词),OrderBy(排序),SqlCondition(自定义条件),其他Request的请求键值,如currentPage,PageSize....")]
        public static string GetPopupOptions(HttpRequestBase requestBase)
        {
            NameValueCollection parsForm = requestBase.QueryString;
            string table = StringHelper.Format<string>(parsForm["SourceTable"], "");
            string labelField = StringHelper.Format<string>(parsForm["LabelField"], "");
            string orderBy = StringHelper.Format<string>(parsForm["OrderBy"], "");
            string sqlCondition = StringHelper.Format<string>(parsForm["SqlCondition"], "");
            bool isTreeList = StringHelper.Format<bool>(parsForm["IsTree"]);
            // SourceTable and LabelField are both required, while OrderBy, SqlCondition and IsTree
            // fall back to empty or default values.
            if (string.IsNullOrEmpty(table) || string.IsNullOrEmpty(labelField))
            {
                return null;
            }
            PopupDataListBLL bll = new PopupDataListBLL(DbHelper.DbContext());
            bll.IsTreeList = isTreeList;
            // The whole query string is forwarded, so keys such as currentPage or Label reach the
            // list builder, with "id" fixed as the value field.
            var data = bll.PopupDataList(parsForm, table, "id", labelField, orderBy, true, sqlCondition);
            return JsonHelper.JsonParse(data);
        }

        [WebApiAttribute("CommonData.GetSelectedOptions", "get", true, "根据ids转换成options选项数据，必传参数：Ids(Id组合),SourceTable(数据源表),LabelField(lable字段),IsTree（是否树形数据)，可传参数：OrderBy(排序)")]
        public static string GetSelectedOptions(HttpRequestBase requestBase)
        {
            List<object> result = new List<object>();
            NameValueCollection parsForm = requestBase.QueryString;
            string table = StringHelper.Format<string>(parsForm["SourceTable"], "");
            string labelField = StringHelper.Format<string>(parsForm["LabelField"], "");
            string orderBy = StringHelper.Format<string>(parsForm["OrderBy"], "");
            bool isTreeList = StringHelper.Format<bool>(parsForm["IsTree"]);
            string ids = StringHelper.Format<string>(parsForm["ids"]);
            // The raw ids string is normalized by StringHelper.Unique<int> before any checks, and
            // the empty test below applies to that result.
            ids = StringHelper.Unique<int>(ids);
            DataBaseContext db = DbHelper.DbContext();
            if (string.IsNullOrEmpty(table))
            {
                return null;
            }
            if (string.IsNullOrEmpty(labelField))
            {
                return null;
            }
            if (string.IsNullOrEmpty(ids))
            {
                return null;
            }
            if (!string.IsNullOrEmpty(ids))
            {
                string sqlCondition;
                // A comma anywhere after the first character selects an IN list, for example "3,8"
                // becomes "[id] in (3,8)", and a single id such as "3" becomes "[id]=3".
                if (ids.IndexOf(",") > 0)
                {
                    sqlCondition = "[id] in (" + ids + ")";
                }
                else
                {
                    sqlCondition = "[id]=" + ids;
                }
                // Tree sources return options whose labels come from GetFullPathOptions, while
                // flat sources use GetOptions.
                if (isTreeList)
                {
                    result.AddRange(CommonDataHelper.GetFullPathOptions(new CurrentUser(), table, labelField, sqlCondition, orderBy));
                }
                else
                {
                    result.AddRange(CommonDataHelper.GetOptions(new CurrentUser(), table, labelField, sqlCondition, orderBy));
                }
            }
            return JsonHelper.JsonParse(result);
        }

        /// <summary>
        /// An explicit table argument wins over the form's "table" key.
        /// </summary>
        internal static MvcControllerContext InitMvcControllerContext(HttpRequestBase requestBase, NameValueCollection form, string table = null)
        {
            MvcControllerContext mvcContext = new MvcControllerContext();
            DataBaseContext db = mvcContext.DbContext;
            if (string.IsNullOrEmpty(table))
            {
                table = form["table"];
            }
            string orderBy = StringHelper.Format<string>(form["orderBy"]);
            // Without orderBy the list is sorted by "id desc", and without fields every column
            // ("*") is selected.
            if (string.IsNullOrEmpty(orderBy))
            {
                orderBy = "id desc";
            }
            string fields = StringHelper.Format<string>(form["fields"]);
            if (string.IsNullOrEmpty(fields))
            {
                fields = "*";
            }
            mvcContext.Fields = fields;
            PageInfo pageInfo = null;
            int showNumber = 20;
            // ShowNumber is assigned only when the key is present. A negative value resets to 20,
            // but 0 or an unparsable value that formats to 0 is kept as 0.
            if (!string.IsNullOrEmpty(form["showNumber"]))
            {
                showNumber = StringHelper.Format<int>(form["showNumber"]);
                if (showNumber < 0)
                {
                    showNumber = 20;
                }
                mvcContext.ShowNumber = showNumber;
            }
            string pageInfoStr = StringHelper.Format<string>(form["pageInfo"]);
            if (!string.IsNullOrEmpty(pageInfoStr))
            {
                pageInfo = JsonHelper.DeserializeObject<PageInfo>(pageInfoStr);
            }
            // Invalid page numbers are clamped, so PageSize 0 becomes 20 and CurrentPage -2
            // becomes 1.
            if (pageInfo != null)
            {
                if (pageInfo.PageSize <= 0)
                {
                    pageInfo.PageSize = 20;
                }
                if (pageInfo.CurrentPage <= 0)
                {
                    pageInfo.CurrentPage = 1;
                }
                mvcContext.PageInfo = pageInfo;
            }
            else
            {
                mvcContext.PageInfo = null;
            }
            mvcContext.ListOrder = orderBy;
            mvcContext.Table = table;
            mvcContext.IncludeAttachments = true;
            mvcContext.IncludeCustomField = true;
            mvcContext.Data = form;
            MvcControllerContext mcc = mvcContext;
            // The caller's identity must be set before the table-specific initializers below run,
            // because they receive this same context.
            SetFromEnum(mcc, requestBase);
            //init sqlCondtiton
            InfoTableBLL itbll = new InfoTableBLL(db);
            SubTableBLL stbll = new SubTableBLL(db);
            CategoryTableBLL ctbll = new CategoryTableBLL(db);
            AttachmentTableBLL atbll = new AttachmentTableBLL(db);
            // The table is checked against each registry in a fixed order, and the first match
            // decides TableType. A table found in none of them is treated as SubRelativeTable, and
            // only pa_member gets extra member filters.
            if (itbll.IsExists(table))
            {
                mcc.TableType = TableTypeEnum.InfoTable;
                InfoDataApi.InitListCondition(mcc);
            }
            else if (stbll.IsExists(table))
            {
                mcc.TableType = TableTypeEnum.SubTable;
                SubDataApi.InitListCondition(mcc);
            }
            else if (ctbll.IsExists(table))
            {
                mcc.TableType = TableTypeEnum.CategoryTable;
            }
            else if (atbll.IsExists(table))
            {
                mcc.TableType = TableTypeEnum.AttachmentTable;
            }
            else
            {
                mcc.TableType = TableTypeEnum.SubRelativeTable;
                if (table == "pa_member")
                {
                    MemberDataApi.InitListCondition(mcc);
                }
            }
            // This runs last. When the request carries a valid ids list, it replaces any
            // SqlCondition set by the table-specific initializers above.
            CreateDefaultListCondition(mcc);
            return mvcContext;
        }

        /// <summary>
        /// Sets SqlCondition from the ids key only when every comma-separated piece is an integer.
        /// Otherwise it returns early and leaves the existing condition untouched.
        /// </summary>
        private static void CreateDefaultListCondition(MvcControllerContext mvcContext)
        {
            string sqlCondition = "";
            string ids = mvcContext.Data["ids"];
            if (string.IsNullOrWhiteSpace(ids)) return;
            foreach (var id in ids.Split(','))
            {
                if (!StringHelper.IsInt(id)) return;
            }
            // A single id, such as "5", is bound as the @id parameter. A list such as "5,9" is
            // inlined as "[id] in(5,9)" after passing the integer check above.
            if (StringHelper.IsInt(ids))
            {
                mvcContext.DbContext.AddDbParamter("id", ids);
                sqlCondition += "[id]=@id";
            }
            else
            {
                sqlCondition += "[id] in(" + ids + ")";
            }
            mvcContext.SqlCondition = sqlCondition;
        }

        /// <summary>
        /// Without pageInfo this returns the plain serialized data. With pageInfo it serializes a
        /// wrapper object with pageInfo and data properties instead.
        /// </summary>
        public static string Json(object data, PageInfo pageInfo = null)
        {
            string json = JsonHelper.JsonParse(data);
            if (pageInfo == null)
            {
                return json;
            }
            else
            {
                return JsonHelper.JsonParse(new
                {
                    pageInfo = pageInfo,
                    data = data
                });
            }
        }

        //自动获取客户端发起请求身份
        public static void SetFromEnum(MvcControllerContext mvcContext, HttpRequestBase requestBase)
        {
            // The token is looked up first in the UserToken cookie, then the header of that name,
            // then the request indexer. Each later source is tried only when the earlier one gave
            // an empty value.
            string usertoken = requestBase.Cookies.Get("UserToken")?.Value;
            if (string.IsNullOrEmpty(usertoken))
            {
                usertoken = requestBase.Headers["UserToken"];
            }
            if (string.IsNullOrEmpty(usertoken))
            {
                usertoken = requestBase["UserToken"];
            }
            LoginingUserBLL loginingUserBLL = new LoginingUserBLL(mvcContext.DbContext);
            var user = loginingUserBLL.GetUserByToken(usertoken);
            // Administrators map to Manage, and any other resolved user maps to Member.
            // CurrentUser is assigned only when a user is found, and unresolved callers get
            // WebApi.
            if (user != null)
            {
                mvcContext.CurrentUser = user;
                if (user.IsAdministrator)
                {
                    mvcContext.From = FromEnum.Manage;
                    return;
                }
                else
                {
                    mvcContext.From = FromEnum.Member;
                    return;
                }
            }
            mvcContext.From = FromEnum.WebApi;
        }
    }
}
