/*
 * Razor helper extensions that record, look up and list attachment rows belonging to records of
 * other tables. Every method opens its own context through DbHelper.DbContext() and keeps no state
 * between calls. A parent table name is first mapped to its attachment table by
 * AttachmentTableBLL; AttachmentDataBLL then inserts or reads rows in that table, and the list
 * method builds its SQL from a JSON parameter object. Bad or unresolvable input gives 0, null or
 * an empty list rather than an exception.
 */
using ValsaLia.BLL;
using ValsaLia.Common;
using ValsaLia.Utils;
using ValsaLia.Utils.ORM;
using System;
using System.Collections.Generic;
using System.Linq;

namespace System.Web.Mvc.Html
{
    public static class HtmlHelperAttachmentDataMethod
    {

        /// <summary>
        /// 得到附件数据表
        /// </summary>
        /// <param name="htmlHelper"></param>
        /// <param name="parentTable">附件所属大表</param>
        /// <returns></returns>
        public static string AttachmentTable(this HtmlHelper htmlHelper, string parentTable)
        {
            var context = DbHelper.DbContext();
            var bll = new AttachmentTableBLL(context);
            // Returns whatever the lookup yields; the methods below treat a null or empty result
            // as "no attachment table for this parent table" and stop.
            return bll.GetNameByParentTable(parentTable);
        }
        /// <summary>
        /// 添加一条记录，返回新附件的ID，在添加附件后调用添加附件记录
        /// </summary>
        /// <param name="parentTable">附件所属大表，例如：_content_1</param>
        /// <param name="parentField">附件所属大表记录字段，可自定义</param>
        /// <param name="parentId">附件所属大表记录ID</param>
        /// <param name="fileName">附件服务器文件名</param>
        /// <param name="filePath">访问URL地址，相对路径</param>
        /// <param name="size">文件大小默认为0</param>
        /// <param name="currentUser">当前授权用户</param>
        /// <returns></returns>
        public static int AddAttachmentData(this HtmlHelper htmlHelper, string parentTable, string parentField, int parentId, string fileName, string filePath, decimal size = 0, CurrentUser currentUser = null)
        {
            // Returns 0 instead of a new id, so callers can tell that nothing was inserted.
            if (string.IsNullOrEmpty(parentTable) || string.IsNullOrEmpty(parentField) || parentId<=0)
            {
                return 0;
            }
            var context = DbHelper.DbContext();
            var bll = new AttachmentTableBLL(context);
            // Maps the parent table (for example "_content_1") to the name of the table that holds
            // its attachments.
            string attachmentTableName = bll.GetNameByParentTable(parentTable);
            if (string.IsNullOrEmpty(attachmentTableName))
            {
                return 0;
            }
            AttachmentDataBLL dataBll = new AttachmentDataBLL(attachmentTableName, context);
            //取消原来的字段
            if (parentId > 0)
            {
                // Before the insert, every existing row for the same parentId and parentField is
                // set to state -1. AttachmentDataList filters on state=1 by default, so only the
                // row added next stays listed for that field. Single quotes in parentField are
                // doubled because the value goes into a quoted SQL literal.
                context.Execute(string.Format("update [{0}] set [state]=-1 where [parentId]={1} and [parentField]='{2}'", attachmentTableName, parentId, parentField.Replace("'", "''")));
            }
            // The new row is inserted in the same context; the returned int is the new attachment
            // id.
            return dataBll.Add(fileName, filePath, "", parentField, parentId, size, currentUser: currentUser);
        }

        /// <summary>
        /// 添加一条记录，返回新附件的ID，在添加附件后调用添加附件记录
        /// </summary>
        /// <param name="parentTable">附件所属大表，例如：_content_1</param>
        /// <param name="parentField">附件所属大表记录字段，可自定义</param>
        /// <param name="parentId">附件所属大表记录ID</param>
        /// <param name="fileName">附件服务器文件名</param>
        /// <param name="filePath">访问URL地址，相对路径</param>
        /// <param name="size">文件大小默认为0</param>
        /// <param name="xuhao"></param>
        /// <param name="currentUser">当前授权用户</param>
        /// <returns></returns>
        public static int AddAttachmentData(this HtmlHelper htmlHelper, string parentTable, string parentField, int parentId, string fileName, string filePath, decimal size = 0, int xuhao=0, CurrentUser currentUser = null)
        {
            // Unlike the overload above, this one does not set earlier rows to state -1, so
            // several attachments can stay active for one parent field; xuhao is the column
            // AttachmentDataList sorts on by default.
            if (string.IsNullOrEmpty(parentTable) || string.IsNullOrEmpty(parentField) || parentId <= 0)
            {
                return 0;
            }
            var context = DbHelper.DbContext();
            var bll = new AttachmentTableBLL(context);
            string attachmentTableName = bll.GetNameByParentTable(parentTable);
            if (string.IsNullOrEmpty(attachmentTableName))
            {
                return 0;
            }
            AttachmentDataBLL dataBll = new AttachmentDataBLL(attachmentTableName, context);
            // xuhao goes in as the seventh positional argument of Add, after size.
            return dataBll.Add(fileName, filePath, "", parentField, parentId, size, xuhao, currentUser: currentUser);
        }

        /// <summary>
        /// 取得附件内容
        /// </summary>
        /// <param name="htmlHelper"></param>
        /// <param name="objParams">json参数配置</param>
        /// <param name="sqlCondition">分支查询条件</param>
        /// <param name="sqlParamters">分支参数</param>
        /// <param name="pageInfo">分页配置</param>
        /// <returns></returns>
        public static IEnumerable<object> AttachmentDataList(this HtmlHelper htmlHelper, object objParams, string sqlCondition = null,
            object sqlParamters = null, PageInfo pageInfo = null)
        {
            // Each condition added to conditonList uses an @name placeholder whose value goes into
            // dbParamter under the same name, so the two are built step by step together.
            DbKeyValueList dbParamter = new DbKeyValueList();
            // objParams is turned into JSON and back so that an anonymous object or a dictionary
            // both become a string-keyed dictionary of options.
            string json = JsonHelper.JsonParse(objParams);
            IDictionary<string, object> paramsDictionary = JsonHelper.DeserializeObject<IDictionary<string, object>>(json);
            //表名
            string table = null;
            var context = DbHelper.DbContext();
            List<string> conditonList = new List<string>();
            // The table can be chosen in two ways: an explicit "Table", which must pass
            // IsExists(table, true) or the result is empty, or "ParentTable" plus "ParentField",
            // which resolves the table and also filters on parentField. When "Table" is given, the
            // parent keys are ignored.
            if (paramsDictionary.ContainsKey("Table") && paramsDictionary["Table"] != null)
            {
                table = paramsDictionary["Table"].ToString();
                var bll = new AttachmentTableBLL(context);
                if (!bll.IsExists(table, true))
                {
                    return new List<object>();
                }
            }
            else if (paramsDictionary.ContainsKey("ParentTable") && paramsDictionary.ContainsKey("ParentField"))
            {
                var parentTable = paramsDictionary["ParentTable"].ToString();
                table = new AttachmentTableBLL(context).GetNameByParentTable(parentTable);
                var parentField = paramsDictionary["ParentField"].ToString();
                dbParamter.Add("parentField", parentField);
                conditonList.Add("parentField=@parentField");
            }
            // Reached with no usable table when neither option was given or the parent table did
            // not resolve; an empty list is returned and no query runs.
            if (!StringHelper.IsStr(table))
            {
                return new List<object>();
            }
            // OrderBy and Fields replace the default SQL fragments exactly as given.
            string orderBy = "xuhao asc";
            if (paramsDictionary.ContainsKey("OrderBy") && paramsDictionary["OrderBy"] != null)
            {
                orderBy = paramsDictionary["OrderBy"].ToString();
            }
            //显示字段
            string fields = "*";
            if (paramsDictionary.ContainsKey("Fields") && paramsDictionary["Fields"] != null)
            {
                fields = paramsDictionary["Fields"].ToString();
            }
            //父编号
            if (paramsDictionary.ContainsKey("ParentId") && paramsDictionary["ParentId"] != null
                && StringHelper.IsInt(paramsDictionary["ParentId"].ToString()))
            {
                var parentId = int.Parse(paramsDictionary["ParentId"].ToString());
                dbParamter.Add("parentId", parentId);
                conditonList.Add("parentId=@parentId");
            }
            //用户编号
            if (paramsDictionary.ContainsKey("Uid") && paramsDictionary["Uid"] != null
                && StringHelper.IsInt(paramsDictionary["Uid"].ToString()))
            {
                var uid = StringHelper.Format<int>(paramsDictionary["Uid"].ToString());
                dbParamter.Add("Uid", uid);
                conditonList.Add("Uid=@Uid");
            }
            //用户名
            if (paramsDictionary.ContainsKey("Username") && paramsDictionary["Username"] != null
                && StringHelper.IsUserName(paramsDictionary["Username"].ToString()))
            {
                var username = StringHelper.Format<string>(paramsDictionary["Username"].ToString());
                dbParamter.Add("username", username);
                conditonList.Add("username=@userName");
            }
            //状态判断
            if (paramsDictionary.ContainsKey("State") && paramsDictionary["State"] != null)
            {
                if (StringHelper.IsInt(paramsDictionary["State"].ToString()))
                {
                    dbParamter.Add("State", StringHelper.Format<int>(paramsDictionary["State"].ToString()));
                    conditonList.Add("state=@State");
                }
            }
            else
            {
                dbParamter.Add("State", 1);
                conditonList.Add("state=@State");
            }
            //显示条数
            int showNumber = 20;
            if (paramsDictionary.ContainsKey("ShowNumber") && paramsDictionary["ShowNumber"] != null
                && StringHelper.IsInt(paramsDictionary["ShowNumber"].ToString()))
            {
                showNumber = int.Parse(paramsDictionary["ShowNumber"].ToString());
            }

            // Conditions built from objParams come first and the caller's sqlCondition is appended
            // with "and". A null or empty sqlCondition is simply replaced.
            string conditons = string.Join(" and ", conditonList);
            if (string.IsNullOrEmpty(sqlCondition))
            {
                sqlCondition = conditons;
            }
            else if(!string.IsNullOrEmpty(conditons))
            {
                // Example: built conditions "parentId=@parentId and state=@State" with caller
                // condition "xuhao>0" give "parentId=@parentId and state=@State and xuhao>0". If
                // no conditions were built, the caller's condition is used alone.
                sqlCondition = conditons + " and " + sqlCondition;
            }

            // Parameters from objParams (dbParamter) and the caller's sqlParamters are both
            // passed, so a caller's sqlCondition can use its own @names.
            var data = HtmlHelperGetDataMethod.GetDataList(context, pageInfo, showNumber, table, fields, sqlCondition, dbParamter,
                sqlParamters, orderBy);
            // Each row is read as a string-keyed dictionary and changed in place, so the returned
            // collection holds the adjusted values.
            foreach (IDictionary<string, object> item in data)
            {
                //特殊处理文件
                string domain = item.ContainsKey("Domain") ? item["Domain"] as string : null;
                // When a row has a Domain, it is put in front of Path and of a non-empty Thumbnail
                // by plain concatenation with no separator added. Rows without a Domain keep their
                // relative paths.
                if (!string.IsNullOrEmpty(domain))
                {
                    if (item.ContainsKey("Path"))
                    {
                        string url = item["Path"] as string;
                        item["Path"] = domain + url;
                    }
                    string thumbnail = item.ContainsKey("Thumbnail") ? item["Thumbnail"] as string : null;
                    if (!string.IsNullOrEmpty(thumbnail))
                    {
                        item["Thumbnail"] = domain + thumbnail;
                    }
                }
            }
            return data;
        }

        /// <summary>
        /// 取得数据信息
        /// </summary>
        /// <param name="htmlHelper"></param>
        /// <param name="parentTable">附件所属大表，例如：site_content</param>
        /// <param name="parentField">附件所属大表记录字段，可自定义</param>
        /// <param name="parentId">附件所属大表记录ID</param>
        /// <param name="fields">附件字段</param>
        /// <param name="orderBy">排序方式</param>
        /// <returns></returns>
        public static object AttachmentData(this HtmlHelper htmlHelper, string parentTable,
            string parentField, int parentId, string fields = "*", string orderBy = null)
        {
            if (string.IsNullOrEmpty(parentTable) || string.IsNullOrEmpty(parentField) || parentId <= 0)
            {
                // Null signals invalid arguments or, below, an unresolvable parent table; callers
                // must check for it.
                return null;
            }
            var context = DbHelper.DbContext();
            var bll = new AttachmentTableBLL(context);
            string attachmentTableName = bll.GetNameByParentTable(parentTable);
            if (string.IsNullOrEmpty(attachmentTableName))
            {
                return null;
            }
            AttachmentDataBLL dataBll = new AttachmentDataBLL(attachmentTableName, context);
            // Returns the first matching row for this parent field and record; a null orderBy is
            // passed straight to the BLL.
            return dataBll.GetFirstData(parentField, parentId, fields, orderBy);
        }

        /// <summary>
        /// 得到附件数据
        /// </summary>
        /// <param name="htmlHelper"></param>
        /// <param name="table">附件表名称</param>
        /// <param name="id">附件编号</param>
        /// <returns></returns>
        public static object AttachmentData(this HtmlHelper htmlHelper, string table, int id)
        {
            if (string.IsNullOrEmpty(table) || id <= 0)
            {
                return null;
            }
            var context = DbHelper.DbContext();
            var bll = new AttachmentTableBLL(context);
            // The table name must be a registered attachment table; otherwise null is returned
            // without querying.
            if (!bll.IsExists(table, true))
            {
                return null;
            }
            // The id is set as a parameter on the context before QueryFirst, which refers to it as
            // @id, so this call must come first.
            context.SetDbParamter("id", id);
            return QueryToDynamic.QueryFirst(context, table, "*", "id=@id");
        }

    }
    
}
