/*
 * Static web API handlers that read query-string parameters from an HttpRequestBase and return
 * JSON for generic data tables, or null when required parameters are missing. GetDetail and
 * GetList first build an MvcControllerContext through InitMvcControllerContext. That method fills
 * in fields, ordering, paging and the caller's origin (via SetFromEnum), then classifies the table
 * by probing the Info, Sub, Category and Attachment BLLs in that order. Last,
 * CreateDefaultListCondition replaces the SQL condition when an all-integer ids parameter is
 * present. The handlers dispose the context's DbContext after the BLL call, and Json wraps paged
 * results together with their PageInfo. GetPopupOptions and GetSelectedOptions skip the context
 * and query through their own BLL or helper calls.
 */
using System;
using System.Collections.Generic;

using System.Collections.Specialized;
using System.Linq;
using System.Web;
 
 
using ValsaLia.BLL;
using ValsaLia.Common;
using ValsaLia.Utils;
using ValsaLia.Utils.ORM;

namespace ValsaLia.Web.WebApi
{
    public class CommonDatadApi
    {

        #region 类通用接口控制器
        [WebApiAttribute("CommonData.GetDetail", "get", true, "根据table和参数Id获取表中的数据")]
        public static string GetDetail(HttpRequestBase requestBase)
        {
            // Both a positive id and a non-empty table are required; without either the handler
            // returns null and never touches the database.
            int id = StringHelper.Format<int>(requestBase.QueryString["id"], "");
            if (id <= 0)
            {
                return null;
            }
            string table = requestBase.QueryString["table"];
            if (!StringHelper.IsStr(table))
            {
                return null;
            }

            var detailBll = new DetailBLL();
            // The same query collection carries table and id, so Detail receives them only through
            // the context built here.
            var mvcControllerContext = InitMvcControllerContext(requestBase, requestBase.QueryString);
           
            // Json runs inside the using block, so serialization finishes before the context's
            // DbContext is disposed.
            using (mvcControllerContext.DbContext)
            {
                var detail = detailBll.Detail(mvcControllerContext);
                return Json(detail);
            }
        }

        [WebApiAttribute("CommonData.GetList", "get", true, "根据table参数和自定义参数获取表中的数据列表,如需分页，请传递参数：pageInfo，值为pageInfo对象的序列化字符串")]
        public static string GetList(HttpRequestBase requestBase)
        {
            string table = requestBase.QueryString["table"];
            if (!StringHelper.IsStr(table))
            {
                return null;
            }
            ListBLL listBll = new ListBLL();
            listBll.SetAdminListRelativeData = false;
            var mvcControllerContext = InitMvcControllerContext(requestBase,requestBase.QueryString);

            using (mvcControllerContext.DbContext)
            {
                // PageInfo is non-null only when the request sent a pageInfo JSON string; then the
                // output becomes an object holding pageInfo and data instead of the bare list.
                if (mvcControllerContext.PageInfo == null)
                {
                    return Json(listBll.List(mvcControllerContext));
                }
                else
                {
                    return Json(listBll.List(mvcControllerContext), mvcControllerContext.PageInfo);
                }
            }
        }

        [WebApiAttribute("CommonData.GetPopupOptions", "get", true, "获取弹出选择器的选择数据源，必传参数：SourceTable(数据源表),LabelField(lable字段),IsTree（是否树形数据)，可传参数：Label(搜索lable关键词),OrderBy(排序),SqlCondition(自定义条件),其他Request的请求键值,如currentPage,PageSize....")]
        public static string GetPopupOptions(HttpRequestBase requestBase)
        {
            var form = requestBase.QueryString;
            string table = StringHelper.Format<string>(form["SourceTable"], "");
            string labelField = StringHelper.Format<string>(form["LabelField"], "");
            string orderBy = StringHelper.Format<string>(form["OrderBy"], "");
            string sqlCondtition = StringHelper.Format<string>(form["SqlCondition"], "");
            bool isTree = StringHelper.Format<bool>(form["IsTree"], "");
            if (string.IsNullOrEmpty(table) || string.IsNullOrEmpty(labelField))
            {
                return null;
            }
            // No MvcControllerContext is built here; the raw query collection is passed to
            // PopupDataList, so any other keys in it reach that call.
            PopupDataListBLL bll = new PopupDataListBLL(DbHelper.DbContext());
            bll.IsTreeList = isTree;
            // The key field is fixed to "id" and the label comes from LabelField.
            var dataSource = bll.PopupDataList(form, table, "id", labelField, orderBy, true, sqlCondtition);
            var Json = JsonHelper.JsonParse(dataSource);
            return Json;
        }

        [WebApiAttribute("CommonData.GetSelectedOptions", "get", true, "根据ids转换成options选项数据，必传参数：Ids(Id组合),SourceTable(数据源表),LabelField(lable字段),IsTree（是否树形数据)，可传参数：OrderBy(排序)")]
        public static string GetSelectedOptions(HttpRequestBase requestBase)
        {
            List<object> data = new List<object>();

            var form = requestBase.QueryString;
            string table = StringHelper.Format<string>(form["SourceTable"], "");
            string labelField = StringHelper.Format<string>(form["LabelField"], "");
            string orderBy = StringHelper.Format<string>(form["OrderBy"], "");
            bool isTree = StringHelper.Format<bool>(form["IsTree"], "");
            string ids = StringHelper.Format<string>(form["ids"], "");
            // The ids are normalized with StringHelper.Unique<int>, and the result is the string
            // that gets embedded in the condition below.
            ids = StringHelper.Unique<int>(ids, "", true);

            DataBaseContext db = DbHelper.DbContext();
            if (string.IsNullOrEmpty(table) ||string.IsNullOrEmpty(labelField) || string.IsNullOrEmpty(ids))
            {
                return null;
            }
            if (!string.IsNullOrEmpty(ids))
            {
                string sqlCondition;
                // A comma after the first character means a list: "3,7" gives "[id] in (3,7)",
                // while "5" has IndexOf -1 and gives "[id]=5".
                if (ids.IndexOf(",") > 0)
                {
                    sqlCondition = "[id] in (" + ids + ")";
                }
                else
                {
                    sqlCondition = "[id]=" + ids + ""; 
                }
                // IsTree picks between full-path options and plain options; both calls get a new
                // CurrentUser instance.
                if (isTree)
                {
                    data.AddRange(CommonDataHelper.GetFullPathOptions(new CurrentUser(), table, labelField, sqlCondition, orderBy));
                }
                else
                {
                    data.AddRange(CommonDataHelper.GetOptions(new CurrentUser(), table, labelField, sqlCondition, orderBy));
                }

            }

            // With no matching rows the list stays empty, so the response is an empty JSON array,
            // not null.
            string Json = JsonHelper.JsonParse(data);
            return Json;
        }
        #endregion

      
        //公有静态工具方法-----------------------------
        internal static MvcControllerContext InitMvcControllerContext(HttpRequestBase requestBase, NameValueCollection form, string table = null)
        {
            // The table argument wins over form["table"]. db comes from the new context and is
            // shared by every BLL created here; the caller owns the context and disposes its
            // DbContext.
            var mvcContext = new MvcControllerContext();
            var db = mvcContext.DbContext;
            if (string.IsNullOrEmpty(table))
            {
                table = form["table"];
            }
            string from = form["From"];
            if (string.IsNullOrEmpty(from))
            {
                from = "Admin";
            }
            // Defaults are "id desc" for ordering and "*" for fields when the request leaves them
            // empty.
            string orderBy = StringHelper.Format<string>(form["orderBy"], "");
            if (string.IsNullOrEmpty(orderBy))
            {
                orderBy = "id desc";
            }
            string fields = StringHelper.Format<string>(form["fields"], "");
            if (string.IsNullOrEmpty(fields))
            {
                fields = "*";
            }
            mvcContext.Fields = fields;

            PageInfo pageInfo = null;
            int showNumber = 20;
            // ShowNumber is set only when showNumber is sent; a negative value falls back to 20,
            // so "-5" gives 20 while "0" stays 0.
            if (!String.IsNullOrEmpty(form["showNumber"]))
            {
                showNumber = StringHelper.Format<int>(form["showNumber"], "");
                if (showNumber < 0)
                {
                    showNumber = 20;
                }
                mvcContext.ShowNumber = showNumber;
            }
            var json = StringHelper.Format<string>(form["pageInfo"], "");

            // pageInfo arrives as a serialized PageInfo; a PageSize or CurrentPage of zero or less
            // is corrected, so {"PageSize":0,"CurrentPage":0} becomes 20 and 1.
            if (!string.IsNullOrEmpty(json))
            {
                pageInfo = json.DeserializeObject<PageInfo>();
            }

            if (pageInfo != null)//如果使用分页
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
            // Data must be set before SetFromEnum, the InitListCondition calls and
            // CreateDefaultListCondition, since they read the form from mvcContext.Data.
            mvcContext.Data = form;
            // The caller's user and From are resolved before table classification, so they are
            // already set when the condition builders below run.
            SetFromEnum(mvcContext,requestBase);
            InfoTableBLL infoTableBLL = new InfoTableBLL(db);

            // Checks run in order Info, Sub, Category, Attachment and stop at the first match.
            // Only Info, Sub and the pa_member normal table get a condition builder here; Category
            // and Attachment tables get none.
            if (infoTableBLL.IsExists(table))
            {
                mvcContext.TableType = TableTypeEnum.Info;
                InfoDataApi.InitListCondition(mvcContext);
            }
            else
            {
                SubTableBLL subTableBLL = new SubTableBLL(db);
                if (subTableBLL.IsExists(table))
                {
                    mvcContext.TableType = TableTypeEnum.Sub;
                    SubDataApi.InitListCondition(mvcContext);
                }
                else
                {
                    CategoryTableBLL categoryTableBLL = new CategoryTableBLL(db);
                    if (categoryTableBLL.IsExists(table))
                    {
                        mvcContext.TableType = TableTypeEnum.Category;
                    }
                    else
                    {
                        AttachmentTableBLL attachmentTableBLL = new AttachmentTableBLL(db);
                        if (attachmentTableBLL.IsExists(table))
                        {
                            mvcContext.TableType = TableTypeEnum.Attachment;//附件集合
                        }
                        else
                        {
                            mvcContext.TableType = TableTypeEnum.Normal;//通用数据表
                            if (table == "pa_member")//会员表独有的条件处理
                            {
                                MemberDataApi.InitListCondition(mvcContext);
                            }
                        }
                    }
                }
            }

            // Runs last, so a valid ids parameter replaces any condition a table-specific builder
            // set above.
            CreateDefaultListCondition(mvcContext);
            return mvcContext;
        }


        /// <summary>
        /// 当传递了id或ids时，默认查询为主键字段
        /// </summary>
        /// <param name="mvcContext"></param>
        static void CreateDefaultListCondition(MvcControllerContext mvcContext)
        {
            string table = mvcContext.Table;
            string sqlCondition = "";
            NameValueCollection form = mvcContext.Data;
            string ids = form["ids"];
            // Without ids nothing changes, and SqlCondition keeps whatever the table-specific
            // builder produced.
            if (string.IsNullOrWhiteSpace(ids))//如果没有传ids参数，则忽略操作
            {
                return;//非常关键的return语句
            }

            // One non-integer element aborts without touching SqlCondition: "3,x" returns early,
            // while "3,7" passes.
            string[] array = ids.Split(',');//源数据数组
            foreach (string e in array)
            {
                if (!StringHelper.IsInt(e))
                {
                    return;//非常关键的return语句
                }
            }


            // A single id is bound as the @id parameter; several ids are inlined, so "3,7" becomes
            // "[id] in(3,7)".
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
            return;
        }


        /// <summary>
        /// With no pageInfo this returns the serialized data as is; otherwise it returns an object
        /// with members named pageInfo and data.
        /// </summary>
        public static string Json(object data, PageInfo pageInfo = null)
        {
            string jsonData = JsonHelper.JsonParse(data);
            if (pageInfo == null)
            {
                return jsonData;
            }
            else
            {
                var ps = new
                {
                    pageInfo,
                    data
                };
                string Json = JsonHelper.JsonParse(ps);
                return Json;
            }
        }
        /// <summary>
        /// The token is looked up first in the UserToken cookie, then the UserToken header, then
        /// the request indexer. A resolved administrator gets FromEnum.Admin and any other user
        /// gets FromEnum.User. With no matching user, From is None and CurrentUser stays unset.
        /// </summary>
        public static void SetFromEnum(MvcControllerContext mvcContext, HttpRequestBase requestBase)
        {
            NameValueCollection form = mvcContext.Data;
            //后台或后台管理
            //判断是否后台
            string token = requestBase.Cookies.Get("UserToken")?.Value;
            if (string.IsNullOrEmpty(token))
            {
                token = requestBase.Headers["UserToken"];
            }
            if (string.IsNullOrEmpty(token))
            {
                token = requestBase["UserToken"];
            }
          
            var user = new LoginingUserBLL(mvcContext.DbContext).GetUserByToken(token);
            if (user != null)
            {
                mvcContext.CurrentUser = user;
                if (user.IsAdministrator)
                {
                    mvcContext.From = FromEnum.Admin;
                }
                else
                {
                    mvcContext.From = FromEnum.User;
                }
            }
            else
            {
                mvcContext.From = FromEnum.None;
            }
        }
       


    }
}
