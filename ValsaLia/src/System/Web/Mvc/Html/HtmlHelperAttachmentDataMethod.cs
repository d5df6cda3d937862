/*
 * Reads and writes attachment rows that belong to a parent record, for use from Razor views. Each
 * method opens its own context through DbHelper.DbContext() and keeps no state between calls. The
 * first step is either to turn a parent table name into an attachment table name with
 * AttachmentTableBLL, or to check a given attachment table name with IsExists. When that step
 * finds nothing, the method returns 0, null or an empty list. Writes then go through
 * AttachmentDataBLL.Add, and reads go through AttachmentDataBLL,
 * HtmlHelperGetDataMethod.GetDataList or QueryToDynamic.
 */
using ValsaLia.BLL;
using ValsaLia.Common;
using ValsaLia.Utils;
using ValsaLia.Utils.ORM;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;

namespace System.Web.Mvc.Html
{
    /// <summary>
    /// 附件数据扩展
    /// </summary>
    public static class HtmlHelperAttachmentDataMethod
    {
        /// <summary>
        /// 获取父表(附件表)
        /// </summary>
        /// <param name="htmlHelper"></param>
        /// <param name="parentTable"></param>
        /// <returns></returns>
        public static string AttachmentTable(this HtmlHelper htmlHelper, string parentTable)
        {
            // Returns whatever GetNameByParentTable yields. The other methods treat a null or
            // empty result as meaning the parent table has no attachment table.
            AttachmentTableBLL attachmentTableBLL = new AttachmentTableBLL(DbHelper.DbContext());
            return attachmentTableBLL.GetNameByParentTable(parentTable);
        }
        /// <summary>
        /// 添加附件数据
        /// </summary>
        /// <param name="htmlHelper"></param>
        /// <param name="parentTable">父表</param>
        /// <param name="parentField">父表字段</param>
        /// <param name="parentId">父表数据Id</param>
        /// <param name="fileName">文件名</param>
        /// <param name="filePath">文件路径</param>
        /// <param name="size">文件大小，Kb</param>
        /// <param name="currentUser">操作用户</param>
        /// <returns>1成功</returns>
        public static int AddAttachmentData(this HtmlHelper htmlHelper, string parentTable, string parentField, int parentId, string fileName, string filePath, decimal size = 0, CurrentUser currentUser = null)
        {
            // A missing parent table or field, or a parentId of 0 or less, returns 0 before any
            // database work is done.
            if (string.IsNullOrEmpty(parentTable) || string.IsNullOrEmpty(parentField) || parentId <= 0)
            {
                return 0;
            }
            // One context is shared by both BLL objects and the update below, so the lookup, the
            // state update and the insert all run through the same context.
            DataBaseContext context = DbHelper.DbContext();
            AttachmentTableBLL attachmentTableBLL = new AttachmentTableBLL(context);
            string table = attachmentTableBLL.GetNameByParentTable(parentTable);
            if (string.IsNullOrEmpty(table))
            {
                return 0;
            }
            AttachmentDataBLL attachmentDataBLL = new AttachmentDataBLL(table, context);
            // Rows already attached to this parentId and parentField are set to state -1, the
            // deleted state in AttachmentDataList's state list, before the new row is added. This
            // overload therefore leaves one live attachment per parent field. Quotes in
            // parentField are doubled so they fit inside the SQL string literal.
            if (parentId > 0)
            {
                //先删除存在的数据
                context.Execute(string.Format("update [{0}] set [state]=-1 where [parentId]={1} and [parentField]='{2}'", table, parentId, parentField.Replace("'", "''")));
            }
            // Passes 0 as the order value and returns Add's result unchanged.
            return attachmentDataBLL.Add(fileName, filePath, "", parentField, parentId, size, 0, currentUser);
        }
        /// <summary>
        /// 添加附件数据
        /// </summary>
        /// <param name="htmlHelper"></param>
        /// <param name="parentTable">父表</param>
        /// <param name="parentField">父表字段</param>
        /// <param name="parentId">父表数据Id</param>
        /// <param name="fileName">文件名</param>
        /// <param name="filePath">文件路径</param>
        /// <param name="size">文件大小，Kb</param>
        /// <param name="xuhao">序号，越多越前</param>
        /// <param name="currentUser">操作用户</param>
        /// <returns>1成功</returns>
        public static int AddAttachmentData(this HtmlHelper htmlHelper, string parentTable, string parentField, int parentId, string fileName, string filePath, decimal size = 0, int xuhao = 0, CurrentUser currentUser = null)
        {
            // Same guard as the first overload, but earlier rows are not set to state -1. Repeated
            // calls therefore add rows side by side, each with its own xuhao.
            if (string.IsNullOrEmpty(parentTable) || string.IsNullOrEmpty(parentField) || parentId <= 0)
            {
                return 0;
            }
            DataBaseContext context = DbHelper.DbContext();
            AttachmentTableBLL attachmentTableBLL = new AttachmentTableBLL(context);
            string table = attachmentTableBLL.GetNameByParentTable(parentTable);
            if (string.IsNullOrEmpty(table))
            {
                return 0;
            }
            AttachmentDataBLL attachmentDataBLL = new AttachmentDataBLL(table, context);
            // AttachmentDataList sorts by xuhao asc unless OrderBy is given, so xuhao decides the
            // position in that list.
            int result = attachmentDataBLL.Add(fileName, filePath, "", parentField, parentId, size, xuhao, currentUser);
            return result;
        }
        /// <summary>
        /// 获取附件列表
        /// </summary>
        /// <param name="htmlHelper">HtmlHelper</param>
        /// <param name="objParams">JSON参数<para>Table(string):附件表名，如果指定则忽略ParentTable, ParentField</para><para>ParentTable(string):父表</para><para>ParentField(string):父表字段</para><para>OrderBy(string):排序</para><para>Fields(string):取哪些列</para><para>ParentId(int):数据Id</para><para>Uid(int):用户Id</para><para>Username(string):用户名</para><para>State(int):状态，默认为1，状态（-1删除，0未审核，1正常）</para><para>ShowNumber(int):限制数量</para></param>
        /// <param name="sqlCondition">Where条件参数</param>
        /// <param name="sqlParamters">Where条件参数值匿名对象</param>
        /// <param name="pageInfo">分页对象</param>
        /// <returns>数据列表</returns>
        public static IEnumerable<object> AttachmentDataList(this HtmlHelper htmlHelper, object objParams, string sqlCondition = null, object sqlParamters = null, PageInfo pageInfo = null)
        {
            // Values collected here are bound to the @ names that whereList builds, and both are
            // handed to GetDataList together.
            DbKeyValueList param = new DbKeyValueList();
            // 获取参数
            IDictionary<string, object> dic = JsonHelper.DeserializeObject<IDictionary<string, object>>(JsonHelper.JsonParse(objParams));
            string table = null;

            DataBaseContext context = DbHelper.DbContext();

            List<string> whereList = new List<string>();
            //如果附件表名有指定
            if (dic.ContainsKey("Table") && dic["Table"] != null)
            {
                // An explicit Table takes priority: ParentTable and ParentField are then ignored
                // and no parentField filter is added. The name must pass IsExists, and an unknown
                // table gives an empty list.
                table = dic["Table"].ToString();
                var attachmentTableBLL = new AttachmentTableBLL(context);
                if (!attachmentTableBLL.IsExists(table, true))
                {
                    return new List<object>();
                }
            }
            //同时为父表、父字段赋值
            else if (dic.ContainsKey("ParentTable") && dic.ContainsKey("ParentField"))
            {
                // Both keys must be present. The resolved name can still be null or empty, and the
                // IsStr check below turns that into an empty list. Only this branch filters by
                // parentField.
                var parentTable = dic["ParentTable"].ToString();
                table = new AttachmentTableBLL(context).GetNameByParentTable(parentTable);
                var parentfield = dic["ParentField"].ToString();
                param.Add("parentField", parentfield);
                whereList.Add("parentField=@parentField");
            }
            // Table is still null here when neither Table nor the ParentTable and ParentField pair
            // was given.
            if (!StringHelper.IsStr(table))
            {
                return new List<object>();
            }
            // By default rows are ordered by xuhao ascending and all columns are read. OrderBy and
            // Fields replace these defaults as given.
            string orderby = "xuhao asc";
            if (dic.ContainsKey("OrderBy") && dic["OrderBy"] != null) { orderby = dic["OrderBy"].ToString(); }
            string fields = "*";
            if (dic.ContainsKey("Fields") && dic["Fields"] != null) { fields = dic["Fields"].ToString(); }

            //数据ID
            if (dic.ContainsKey("ParentId") && dic["ParentId"] != null && StringHelper.IsInt(dic["ParentId"].ToString()))
            {
                // ParentId, Uid and Username each add a filter only when the value passes its
                // StringHelper check. A failing value such as ParentId "abc" is dropped silently,
                // and the list is not narrowed by it.
                int parentId = int.Parse(dic["ParentId"].ToString());
                param.Add("parentId", parentId);
                whereList.Add("parentId=@parentId");
            }
            //用户ID
            if (dic.ContainsKey("Uid") && dic["Uid"] != null && StringHelper.IsInt(dic["Uid"].ToString()))
            {
                int uid = StringHelper.Format<int>(dic["Uid"].ToString(), "");
                param.Add("Uid", uid);
                whereList.Add("Uid=@Uid");
            }
            //用户名
            if (dic.ContainsKey("Username") && dic["Username"] != null && StringHelper.IsUserName(dic["Username"].ToString()))
            {
                string userName = StringHelper.Format<string>(dic["Username"].ToString(), "");
                param.Add("username", userName);
                whereList.Add("username=@userName");
            }
            //状态
            if (dic.ContainsKey("State") && dic["State"] != null)
            {
                // A State that is present but not an integer adds no state filter, so rows in
                // every state are returned. Only a missing or null State defaults to state=1. For
                // example, {State:-1} lists deleted rows, while {State:"x"} lists all rows.
                if (StringHelper.IsInt(dic["State"].ToString()))
                {
                    param.Add("State", StringHelper.Format<int>(dic["State"].ToString(), ""));
                    whereList.Add("state=@State");
                }
            }
            else
            {
                param.Add("State", 1);
                whereList.Add("state=@State");
            }
            // ShowNumber defaults to 20 and is passed to GetDataList together with pageInfo.
            int showNumber = 20;
            if (dic.ContainsKey("ShowNumber") && dic["ShowNumber"] != null && StringHelper.IsInt(dic["ShowNumber"].ToString()))
            {
                showNumber = int.Parse(dic["ShowNumber"].ToString());
            }
            //条件
            string condition = string.Join(" and ", whereList);
            // Generated filters come first, and the caller's sqlCondition is joined after them
            // with "and". For example, ParentId 5 with sqlCondition "size>10" and no State gives
            // "parentId=@parentId and state=@State and size>10". With no generated filters, the
            // caller's condition is used alone.
            if (string.IsNullOrEmpty(sqlCondition)) { sqlCondition = condition; }
            else
            {
                if (!string.IsNullOrEmpty(condition))
                {
                    sqlCondition = condition + " and " + sqlCondition;
                }
            }
            // Both param and the caller's sqlParamters are passed, so sqlCondition can use its own
            // @ names alongside the generated ones.
            dynamic dyn = HtmlHelperGetDataMethod.GetDataList(context, pageInfo, showNumber, table, fields, sqlCondition, param, sqlParamters, orderby);
            // Rows that have a Domain value get it prefixed to Path and to a non-empty Thumbnail.
            // Domain "D" with Path "/up/a.jpg" becomes "D/up/a.jpg". The returned rows are
            // modified in place, and Domain, Path and Thumbnail are only read when the row has
            // them.
            foreach (IDictionary<string, dynamic> d in dyn)
            {
                string domain = d.ContainsKey("Domain") ? d["Domain"] : null;
                if (!string.IsNullOrEmpty(domain))
                {
                    if (d.ContainsKey("Path"))
                    {
                        string path = d["Path"];
                        d["Path"] = domain + path;
                    }
                    string thumbnail = d.ContainsKey("Thumbnail") ? d["Thumbnail"] : null;
                    if (!string.IsNullOrEmpty(thumbnail))
                    {
                        d["Thumbnail"] = domain + thumbnail;
                    }
                }
            }

            return dyn;
        }
        /// <summary>
        /// 按附件表名，父ID获取一条附件数据
        /// <para>如果有多条，只读一条最靠前的附件数据</para>
        /// </summary>
        /// <param name="htmlHelper"></param>
        /// <param name="parentTable">父表，如果找到附件表才有数据</param>
        /// <param name="parentField">父表字段</param>
        /// <param name="parentId">父表数据Id</param>
        /// <param name="fields">查询字段，多个用逗号隔开</param>
        /// <param name="orderBy">排序，如id desc</param>
        /// <returns>附件数据 object</returns>
        public static object AttachmentData(this HtmlHelper htmlHelper, string parentTable, string parentField, int parentId, string fields = "*", string orderBy = null)
        {
            // Returns null for a missing parent table or field, a parentId of 0 or less, or a
            // parent table with no attachment table.
            if (string.IsNullOrEmpty(parentTable) || string.IsNullOrEmpty(parentField) || parentId <= 0)
            {
                return null;
            }
            DataBaseContext context = DbHelper.DbContext();
            AttachmentTableBLL attachmentTableBLL = new AttachmentTableBLL(context);
            string table = attachmentTableBLL.GetNameByParentTable(parentTable);
            if (string.IsNullOrEmpty(table))
            {
                return null;
            }
            AttachmentDataBLL attachmentDataBLL = new AttachmentDataBLL(table, context);
            // fields and orderBy are passed straight to GetFirstData.
            return attachmentDataBLL.GetFirstData(parentField, parentId, fields, orderBy);
        }
        /// <summary>
        /// 按附件表名，附件数据Id获取附件数据
        /// </summary>
        /// <param name="htmlHelper"></param>
        /// <param name="table">附件表名</param>
        /// <param name="id">附件数据Id</param>
        /// <returns></returns>
        public static object AttachmentData(this HtmlHelper htmlHelper, string table, int id)
        {
            // Here table is the attachment table name itself, not a parent table. It must pass
            // IsExists before it is used in the query.
            if (string.IsNullOrEmpty(table) || id <= 0)
            {
                return null;
            }
            DataBaseContext context = DbHelper.DbContext();
            AttachmentTableBLL attachmentTableBLL = new AttachmentTableBLL(context);
            if (!attachmentTableBLL.IsExists(table, true))
            {
                return null;
            }
            // id is bound as @id on this context, so it has to be set before QueryFirst runs
            // against the same context. No Domain prefix is applied here, unlike in
            // AttachmentDataList.
            context.SetDbParamter("id", id);
            return QueryToDynamic.QueryFirst(context, table, "*", "id=@id");
        }
    }
}
