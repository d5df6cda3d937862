/*
 * Serves web API calls that read, list, update, add, edit, recycle and pick rows of information
 * tables. Each handler is a static method that takes the raw request and returns a string: JSON in
 * most cases, a URL from GetInfoUrl, or an empty string or null when input is rejected. Handlers
 * first work out the target table name, usually preferring a numeric tableId and falling back to a
 * name. They then pass the work to BLL classes through either a DataBaseContext from DbHelper or
 * an MvcControllerContext. InitListCondition turns request filters into a parameterized SQL
 * condition stored on an MvcControllerContext.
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
    /// <summary>
    /// PA系统信息表接口
    /// </summary>
    public class InfoDataApi
    {
        /// <summary>
        /// 获取信息表的指定ID数据(JSON格式)
        /// </summary>
        [WebApi("InfoData.GetData", "get", true, "通过table(或tableId,或ColumnId)和Id参数获取信息表的匹配行数据")]
        public static string GetData(HttpRequestBase requestBase)
        {
            // Only the query string is read, so values sent in a posted form body are not seen
            // here.
            NameValueCollection reqForm = requestBase.QueryString;
            DataBaseContext baseContext = DbHelper.DbContext();
            int tableId = StringHelper.Format<int>(reqForm["tableId"]);
            int columnId = StringHelper.Format<int>(reqForm["columnId"]);
            string table = StringHelper.Format<string>(reqForm["table"]);
            int id = StringHelper.Format<int>(reqForm["id"]);
            // Each numeric parameter is compared against zero, so a value that does not format to
            // a positive number counts as absent; without an id an empty string is returned rather
            // than JSON.
            if (id <= 0)
            {
                return "";
            }

            // The table source has a fixed precedence: tableId, then table, then columnId. For
            // example, tableId=5&table=news uses table 5 and ignores the name.
            InfoDataBLL DataBll = null;
            if (tableId > 0)
            {
                DataBll = new InfoDataBLL(tableId, baseContext);
            }
            else if (!string.IsNullOrEmpty(table))
            {
                DataBll = new InfoDataBLL(table, baseContext);
            }
            else if (columnId > 0)
            {
                // For the columnId path, the column's information table name is looked up first
                // and then used exactly like the table parameter.
                table = new ColumnBLL(baseContext).GetInfoTable(columnId);
                DataBll = new InfoDataBLL(table, baseContext);
            }
            else
            {
                return "";
            }

            // The row comes back as a dynamic object and is serialized as returned.
            dynamic modelData = DataBll.GetData(id);
            return JsonHelper.JsonParse(modelData);
        }

        /// <summary>
        /// 获取信息表的数据列表(JSON格式)
        /// </summary>
        [WebApi("InfoData.GetList", "get", true, "通过table(或tableId)获取信息表的整表数据,分页需要传递pageinfo参数，值为pageinfo对象的序列化字符串，如果需要创建url，可传递参数：createUrl=1")]
        public static string GetList(HttpRequestBase requestBase)
        {
            // Here the name is taken raw, and tableId is consulted only when the name is empty,
            // which is the reverse of the precedence in GetData.
            string table = requestBase.QueryString["table"];
            int tableId = StringHelper.Format<int>(requestBase.QueryString["tableId"]);
            if (string.IsNullOrEmpty(table) && tableId > 0)
            {
                table = new InfoTableBLL(DbHelper.DbContext()).GetTableName(tableId);
            }
            if (StringHelper.IsStr(table) == false)
            {
                return null;
            }
            ListBLL BLL = new ListBLL();
            string createUrl = requestBase.QueryString["createUrl"];
            // The context built from the request and table supplies the TableType, PageInfo and
            // DbContext that are used below.
            var mvcContext = CommonDatadApi.InitMvcControllerContext(requestBase, requestBase.QueryString, table);
            // Only custom-app tables are listed; any other table type gets null.
            if (mvcContext.TableType != TableTypeEnum.CustomApp)
            {
                return null;
            }

            var list = BLL.List(mvcContext);
            // URLs are added only when createUrl is exactly "1".
            if (createUrl == "1")
            {
                // The table row is read once, outside the loop, so every item shares the same
                // siteId and urlSymbol.
                var tableObj = new InfoTableBLL(mvcContext.DbContext).GetData(table);
                int siteId = tableObj.SiteId;
                string urlSymbol = tableObj.UrlSymbol;

                foreach (var item in list)
                {
                    // Each list item is treated as a string-keyed dictionary; Add throws if an
                    // item already has a "_Url" key.
                    IDictionary<string, dynamic> attr = (IDictionary<string, object>)item;
                    // Each item must carry an "Id" value that converts to int.
                    int id = attr["Id"];
                    attr.Add("_Url", WebUrlBuildBLL.GetInfoUrl(mvcContext.DbContext, table, urlSymbol, siteId, id));
                }
            }

            using (mvcContext.DbContext)
            {
                // Without PageInfo only the list is serialized; with it, the paging data is
                // included alongside the list.
                if (mvcContext.PageInfo == null)
                {
                    return CommonDatadApi.Json(list);
                }
                else
                {
                    return CommonDatadApi.Json(list, mvcContext.PageInfo);
                }
            }
        }

        /// <summary>
        /// 更新信息表的字段值(JSON格式)
        /// </summary>
        [WebApi("InfoData.UpdateField", "post", true, "通过table(或tableId),id(或ids),fieldName,fieldValue参数更新信息表的字段值")]
        public static string UpdateField(HttpRequestBase requestBase)
        {
            // On success this TipsInfo is returned without any changes made to it.
            TipsInfo tipsInfo = new TipsInfo();
            // This handler reads the posted form rather than the query string.
            NameValueCollection reqForm = requestBase.Form;
            DataBaseContext baseContext = DbHelper.DbContext();
            int tableId = StringHelper.Format<int>(reqForm["tableId"]);
            string table = StringHelper.Format<string>(reqForm["table"]);
            string fieldName = StringHelper.Format<string>(reqForm["fieldName"]);
            string fieldValue = StringHelper.Format<string>(reqForm["fieldValue"]);

            int id = StringHelper.Format<int>(reqForm["id"]);
            // The ids string is later split on commas and each part is parsed with int.Parse, so
            // the Unique output must be a comma-separated list of integers. The HashSet drops
            // repeats, so ids="4,4,7" yields {4,7}.
            string ids = StringHelper.Unique<int>(StringHelper.Format<string>(reqForm["ids"]));
            if (id <= 0 && string.IsNullOrEmpty(ids))
            {
                tipsInfo.State = 0;
                tipsInfo.Msg = "id或ids参数必须定义一个!";
                return JsonHelper.JsonParse(tipsInfo);
            }
            HashSet<int> idSet = new HashSet<int>();
            // When both id and ids are given, id wins and ids is ignored.
            if (id > 0)
            {
                idSet.Add(id);
            }
            else if (!string.IsNullOrEmpty(ids))
            {
                idSet = new HashSet<int>(ids.Split(',').Select(c => int.Parse(c)));
            }
            if (string.IsNullOrEmpty(fieldName) || StringHelper.IsStr(fieldName) == false)
            {
                tipsInfo.State = 0;
                tipsInfo.Msg = "fieldName参数错误!";
                return JsonHelper.JsonParse(tipsInfo);
            }
            InfoTableBLL infoTableBLL = new InfoTableBLL(baseContext);
            // A tableId is mapped to its name directly, while a table name is first checked with
            // IsExists; with neither present, an error is returned.
            if (tableId > 0)
            {
                table = infoTableBLL.GetTableName(tableId);
            }
            else if (!string.IsNullOrEmpty(table))
            {
                if (!infoTableBLL.IsExists(table))
                {
                    tipsInfo.State = 0;
                    tipsInfo.Msg = "tableId或table参数错误，未查到对应的信息表!";
                    return JsonHelper.JsonParse(tipsInfo);
                }
            }
            else
            {
                tipsInfo.State = 0;
                tipsInfo.Msg = "tableId或table参数未定义!";
                return JsonHelper.JsonParse(tipsInfo);
            }
            // Each id gets its own begin/update/commit cycle, so updates for earlier ids stay
            // committed even if a later id throws.
            foreach (var item in idSet)
            {
                baseContext.TransactionBegin();

                DbKeyValueList useValue = new DbKeyValueList();
                useValue.Add(fieldName, fieldValue);
                // The item comes from a HashSet<int>, so the id part of the WHERE text is always a
                // number, for example "id=7".
                DbDataBasicMethod.Update(baseContext, table, useValue, "id=" + item);


                baseContext.TransactionCommit();
            }
            return JsonHelper.JsonParse(tipsInfo);
        }

        /// <summary>
        /// 获取信息Url地址(JSON格式)
        /// </summary>
        [WebApi("InfoData.GetUrl", "get", true, "通过table(或tableId)参数和Id参数获取信息Url地址")]
        public static string GetInfoUrl(HttpRequestBase requestBase)
        {
            NameValueCollection reqForm = requestBase.QueryString;
            DataBaseContext baseContext = DbHelper.DbContext();
            int tableId = StringHelper.Format<int>(reqForm["tableId"]);
            string table = StringHelper.Format<string>(reqForm["table"]);
            InfoTableBLL tableBLL = new InfoTableBLL(baseContext);
            dynamic row = null;
            // The tableId path loads the table row and takes its Name; the name path loads the row
            // by name. If neither is given, row stays null and an empty string is returned.
            if (tableId > 0)
            {
                row = tableBLL.GetData(tableId);
                table = row.Name;
            }
            else if (!string.IsNullOrEmpty(table))
            {
                row = tableBLL.GetData(table);
            }
            if (row == null)
            {
                return "";
            }
            // The id is checked only after the table row has been found.
            int id = StringHelper.Format<int>(reqForm["id"]);
            if (id <= 0)
            {
                return "";
            }
            // The table row's SiteId and UrlSymbol, together with the record id, are what
            // WebUrlBuildBLL uses to build the URL.
            int siteId = row.SiteId;
            string urlSymbol = row.UrlSymbol;
            return WebUrlBuildBLL.GetInfoUrl(baseContext, table, urlSymbol, siteId, id);
        }

        /// <summary>
        /// 自定义信息添加(JSON格式)
        /// </summary>
        [WebApi("InfoData.Add", "post", true, "自定义信息添加数据，必传参数：Table(或tableId)，其他参数参考对应信息表字段")]
        public static string InfoDataAdd(HttpRequestBase requestBase)
        {
            // This context's DbContext serves both the table lookup and AddBLL, and the using
            // block below disposes it.
            MvcControllerContext mvcContext = new MvcControllerContext();
            // Unvalidated.Form bypasses ASP.NET request validation, so field values containing
            // markup reach AddBLL as sent.
            var form = new System.Web.Mvc.FormCollection(requestBase.Unvalidated.Form);
            int tableId = StringHelper.Format<int>(form["tableId"]);
            string table = null;
            if (tableId > 0)
            {
                table = new InfoTableBLL(mvcContext.DbContext).GetTableName(tableId);
            }
            // The table parameter is used when tableId is missing or does not resolve to a
            // non-empty name.
            if (string.IsNullOrEmpty(table))
            {
                table = form["table"];
            }
            mvcContext.IncludeCustomField = true;
            mvcContext.IncludeAttachments = true;
            mvcContext.TableType = TableTypeEnum.CustomApp;
            mvcContext.Table = table;
            mvcContext.Data = form;
            // The current user is resolved by MemberBLL from values in the posted form.
            mvcContext.CurrentUser = new MemberBLL(mvcContext.DbContext).GetUser(form);
            CommonDatadApi.SetFromEnum(mvcContext, requestBase);
            AddBLL BLL = new AddBLL();

            using (mvcContext.DbContext)
            {
                mvcContext.DbContext.TransactionBegin();
                TipsInfo tipsInfo = BLL.Add(mvcContext);
                // A commit is issued only when Add reports State 1; otherwise the context is
                // disposed without a commit.
                if (tipsInfo.State == 1)
                {
                    mvcContext.DbContext.TransactionCommit();
                }
                return JsonHelper.JsonParse(tipsInfo);
            }
        }

        /// <summary>
        /// 自定义信息修改(JSON格式)
        /// </summary>
        [WebApi("InfoData.Edit", "post", true, "自定义信息修改记录，必传参数：Table(或tableId),Id，其他参数参考对应信息表字段")]
        public static string InfoDataEdit(HttpRequestBase requestBase)
        {
            MvcControllerContext mvcContext = new MvcControllerContext();
            // This method mirrors InfoDataAdd in reading the unvalidated form and in how it
            // resolves the table.
            var form = new System.Web.Mvc.FormCollection(requestBase.Unvalidated.Form);
            int tableId = StringHelper.Format<int>(form["tableId"]);
            string table = null;
            if (tableId > 0)
            {
                table = new InfoTableBLL(mvcContext.DbContext).GetTableName(tableId);
            }
            if (string.IsNullOrEmpty(table))
            {
                table = form["table"];
            }
            mvcContext.IncludeCustomField = true;
            mvcContext.IncludeAttachments = true;
            mvcContext.TableType = TableTypeEnum.CustomApp;
            mvcContext.Table = table;
            mvcContext.Data = form;
            mvcContext.CurrentUser = new MemberBLL(mvcContext.DbContext).GetUser(form);
            CommonDatadApi.SetFromEnum(mvcContext, requestBase);
            EditBLL BLL = new EditBLL();
            using (mvcContext.DbContext)
            {
                mvcContext.DbContext.TransactionBegin();
                TipsInfo tipsInfo = BLL.Edit(mvcContext);
                // Unlike InfoDataAdd, the commit runs whatever State Edit returns.
                mvcContext.DbContext.TransactionCommit();
                return JsonHelper.JsonParse(tipsInfo);
            }
        }
        /// <summary>
        /// 自定义信息删除(JSON格式)
        /// </summary>
        [WebApi("InfoData.Delete", "post", true, "自定义信息删除（仅放入回收站）记录，必传参数：Table(或tableId),Id(多个id用半角逗号隔开)")]
        public static string InfoDataDelete(HttpRequestBase requestBase)
        {
            // Here the validated Form is used, unlike Add and Edit.
            var form = new System.Web.Mvc.FormCollection(requestBase.Form);
            // This context is used only for the tableId lookup; the recycle calls run on the
            // MvcControllerContext's own DbContext.
            DataBaseContext baseContext = DbHelper.DbContext();
            int tableId = StringHelper.Format<int>(form["tableId"]);
            string table = null;
            if (tableId > 0)
            {
                var tableBll = new InfoTableBLL(baseContext);
                table = tableBll.GetTableName(tableId);
            }
            if (string.IsNullOrEmpty(table))
            {
                table = form["table"];
            }
            // The id may be a comma-separated list, for example "3,8".
            string id = StringHelper.Unique<int>(form["id"]);
            TipsInfo tipsInfo = new TipsInfo();
            if (StringHelper.IsStr(table) == false)
            {
                tipsInfo.State = 0;
                tipsInfo.Msg = "Table参数错误";
                // Validation errors are serialized with CommonDatadApi.Json, while the success
                // path below uses JsonHelper.
                return CommonDatadApi.Json(tipsInfo);
            }
            if (string.IsNullOrEmpty(id))
            {
                tipsInfo.State = 0;
                tipsInfo.Msg = "id参数错误";
                return CommonDatadApi.Json(tipsInfo);
            }
            var idArray = id.Split(',');
            MvcControllerContext mvcContext = new MvcControllerContext();
            mvcContext.IncludeCustomField = true;
            mvcContext.IncludeAttachments = true;
            mvcContext.Table = table;
            mvcContext.TableType = TableTypeEnum.CustomApp;
            DeleteBLL BLL = new DeleteBLL();
            using (mvcContext.DbContext)
            {
                mvcContext.DbContext.TransactionBegin();
                // Each id is placed in turn into Data["id"] before Recycle is called, all inside
                // one transaction; the returned TipsInfo is the one from the last id.
                for (var i = 0; i < idArray.Length; i++)
                {
                    mvcContext.Data["id"] = idArray[i];
                    tipsInfo = BLL.Recycle(mvcContext, -3);
                }
                mvcContext.DbContext.TransactionCommit();
            }
            return JsonHelper.JsonParse(tipsInfo);
        }

        /// <summary>
        /// 获取信息分页选项数据集(JSON格式)
        /// </summary>
        [WebApi("InfoData.GetPopupOptions", "get", true, "获取信息分页选项数据集，支持按栏目搜索，需传递Table(或tableId)参数，支持按label搜索")]
        public static string GetPopupOptions(HttpRequestBase requestBase)
        {
            // The query string is wrapped in a FormCollection so that it can be indexed the same
            // way as in the other handlers.
            var form = new System.Web.Mvc.FormCollection(requestBase.QueryString);
            DataBaseContext baseContext = DbHelper.DbContext();
            int tableId = StringHelper.Format<int>(form["tableId"]);
            string table = null;
            if (tableId > 0)
            {
                var tableBll = new InfoTableBLL(baseContext);
                table = tableBll.GetTableName(tableId);
            }
            if (string.IsNullOrEmpty(table))
            {
                table = form["table"];
            }
            if (string.IsNullOrEmpty(table))
            {
                return null;
            }
            string orderBy = form["orderBy"];
            string valueField = form["valueField"];
            string labelField = form["labelField"];
            // Defaults fill in any missing fields: a request carrying only table=news returns
            // id/title pairs ordered by "thedate desc".
            if (string.IsNullOrEmpty(labelField))
            {
                labelField = "title";
            }
            if (string.IsNullOrEmpty(valueField))
            {
                valueField = "id";
            }
            if (string.IsNullOrEmpty(orderBy))
            {
                orderBy = "thedate desc";
            }
            var popupDataListBLL = new PopupDataListBLL(baseContext);
            // The full query string is passed along so that PopupDataListBLL can read any further
            // search parameters itself.
            var res = popupDataListBLL.PopupDataList(requestBase.QueryString, table, valueField, labelField, orderBy, true);
            return JsonHelper.JsonParse(res);
        }

        internal static void InitListCondition(ValsaLia.Common.MvcControllerContext mvcContext)
        {
            NameValueCollection reqForm = mvcContext.Data;

            // When state is missing or does not pass IsShort, it stays 1, so a state filter is
            // always present.
            short state = 1;
            if (StringHelper.IsShort(reqForm["state"]))
            {
                state = StringHelper.Format<short>(reqForm["state"]);
            }
            string SqlCondition = "[state]=@state";
            mvcContext.DbContext.AddDbParamter("state", state);
            // The isSubColumnData=0 filter is dropped only when ShowSubColumnData is a byte equal
            // to 1; a value of 0, a missing value or a non-byte value keeps it.
            if (StringHelper.IsByte(reqForm["ShowSubColumnData"]))
            {
                byte ShowSubColumnData = StringHelper.Format<byte>(reqForm["ShowSubColumnData"]);
                if (ShowSubColumnData != 1)
                {
                    mvcContext.DbContext.AddDbParamter("isSubColumnData", 0);
                    SqlCondition += " and isSubColumnData=@isSubColumnData";
                }
            }
            else
            {
                mvcContext.DbContext.AddDbParamter("isSubColumnData", 0);
                SqlCondition += " and isSubColumnData=@isSubColumnData";
            }
            // Each optional flag filter is added only when its value passes IsByte; otherwise that
            // filter is left out entirely.
            if (StringHelper.IsByte(reqForm["isGood"]))
            {
                byte isGood = StringHelper.Format<byte>(reqForm["isGood"]);
                mvcContext.DbContext.AddDbParamter("isGood", isGood);
                SqlCondition += " and isGood=@isGood";
            }
            if (StringHelper.IsByte(reqForm["isHot"]))
            {
                byte isHot = StringHelper.Format<byte>(reqForm["isHot"]);
                mvcContext.DbContext.AddDbParamter("isHot", isHot);
                SqlCondition += " and isHot=@isHot";
            }
            if (StringHelper.IsByte(reqForm["isTop"]))
            {
                byte isTop = StringHelper.Format<byte>(reqForm["isTop"]);
                mvcContext.DbContext.AddDbParamter("isTop", isTop);
                SqlCondition += " and isTop=@isTop";
            }
            if (StringHelper.IsByte(reqForm["hasThumbnail"]))
            {
                byte hasThumbnail = StringHelper.Format<byte>(reqForm["hasThumbnail"]);
                mvcContext.DbContext.AddDbParamter("hasThumbnail", hasThumbnail);
                SqlCondition += " and hasThumbnail=@hasThumbnail";
            }

            //uid
            if (StringHelper.IsInt(reqForm["uid"]))
            {
                int uid = StringHelper.Format<int>(reqForm["uid"]);
                mvcContext.DbContext.AddDbParamter("uid", uid);
                SqlCondition += " and uid=@uid";
            }
            //username
            if (StringHelper.IsUserName(reqForm["username"]))
            {
                string username = reqForm["username"];
                mvcContext.DbContext.AddDbParamter("userName", username);
                SqlCondition += " and userName=@userName";
            }
            //replyState
            if (StringHelper.IsByte(reqForm["replyState"]))
            {
                byte replyState = StringHelper.Format<byte>(reqForm["replyState"]);
                mvcContext.DbContext.AddDbParamter("replyState", replyState);
                SqlCondition += " and replyState=@replyState";
            }
            //isOnline
            if (StringHelper.IsByte(reqForm["isOnline"]))
            {
                byte isOnline = StringHelper.Format<byte>(reqForm["isOnline"]);
                mvcContext.DbContext.AddDbParamter("isOnline", isOnline);
                SqlCondition += " and isOnline=@isOnline";
            }
            //isExpire
            if (StringHelper.IsByte(reqForm["isExpire"]))
            {
                byte isExpire = StringHelper.Format<byte>(reqForm["isExpire"]);
                mvcContext.DbContext.AddDbParamter("isExpire", isExpire);
                SqlCondition += " and isExpire=@isExpire";
            }

            // When both are present, columnIds overrides columnId.
            string columnId = "";
            //columnId
            if (StringHelper.IsInt(reqForm["columnId"]))
            {
                columnId = reqForm["columnId"];
            }
            if (!string.IsNullOrEmpty(reqForm["columnIds"]))
            {
                columnId = reqForm["columnIds"];
            }
            columnId = StringHelper.Unique<int>(columnId);
            // The normalized ids are passed to GetIdAndChildrenIds together with "pa_column", and
            // the returned string decides the column filter; an empty result adds no column
            // filter.
            string right_columnId = CommonDataHelper.GetIdAndChildrenIds(columnId, "pa_column");
            if (!string.IsNullOrEmpty(right_columnId))
            {
                // A single integer is bound as a parameter for equality; any other result is
                // inlined into an IN list, so "3,8,9" becomes "columnId in(3,8,9)".
                if (StringHelper.IsInt(right_columnId))
                {
                    mvcContext.DbContext.AddDbParamter("columnId", int.Parse(right_columnId));
                    SqlCondition += " and columnId=@columnId";
                }
                else
                {
                    SqlCondition += " and columnId in(" + right_columnId + ")";
                }
            }
            // The condition is stored only at the end, and the parameters it refers to have
            // already been added to DbContext above.
            mvcContext.SqlCondition = SqlCondition;
        }
    }
}
