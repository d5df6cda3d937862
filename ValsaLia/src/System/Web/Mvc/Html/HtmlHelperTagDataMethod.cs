/*
 * Razor helper extensions that read tag rows from the pa_tag table. TagList turns its options (a
 * dictionary, a JSON string, or any other object serialized to JSON) into a dictionary and
 * resolves a table id from either TableId or a Table name. It then passes the row count, fields,
 * combined condition, parameters and order to HtmlHelperGetDataMethod.GetDataList. InfoTagList
 * delegates to TagBLL, and the TagData overloads fetch one row by id, optionally limited to one
 * table.
 */
using ValsaLia.BLL;
using ValsaLia.Common;
using ValsaLia.Utils;
using ValsaLia.Utils.ORM;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;

namespace System.Web.Mvc.Html
{
    //标签
    public static class HtmlHelperTagDataMethod
    {
        //获取标签列表
        public static IEnumerable<dynamic> TagList(this HtmlHelper htmlHelper, dynamic objParams, string sqlCondition = null, dynamic sqlParamters = null, PageInfo pageInfo = null)
        {
            IDictionary<string, object> pJson = null;
            // Dictionary<string, object> options are used as they are, while any other type is
            // converted to JSON and parsed back into a dictionary.
            if (objParams.GetType() == typeof(IDictionary<string, object>) || objParams.GetType() == typeof(Dictionary<string, object>))
            {
                pJson = (IDictionary<string, object>)objParams;
            }
            else
            {
                string json = null;
                if (objParams.GetType() == typeof(string))
                {
                    json = objParams.ToString();
                }
                else
                {
                    json = JsonHelper.JsonParse(objParams);
                }
                pJson = JsonHelper.DeserializeObject<IDictionary<string, object>>(json);
            }

            DbKeyValueList dbParamters = new DbKeyValueList();
            int tableId = 0;
            if (pJson.ContainsKey("TableId") && pJson["TableId"] != null && pJson["TableId"].ToString().IsInt())
            {
                tableId = int.Parse(pJson["TableId"].ToString());
            }
            //获取表名
            var db = DbHelper.DbContext();
            // A Table name wins over TableId, because its lookup result replaces tableId.
            if (pJson.ContainsKey("Table") && pJson["Table"] != null)
            {
                string tableName = pJson["Table"].ToString();
                InfoTableBLL infotablebll = new InfoTableBLL(db);
                tableId = infotablebll.GetTableId(tableName);
            }

            var sqlConditionList = new List<string>();
            // When tableId is not positive, no table filter is added.
            if (tableId > 0)
            {
                dbParamters.Add("tableId", tableId);
                sqlConditionList.Add("tableId=@tableId");
            }

            // The defaults are 20 rows, highest id first, and all columns.
            int showNumber = 20;
            if (pJson.ContainsKey("ShowNumber") && pJson["ShowNumber"] != null && pJson["ShowNumber"].ToString().IsInt())
            {
                showNumber = int.Parse(pJson["ShowNumber"].ToString());
            }

            string orderBy = "id desc";
            if (pJson.ContainsKey("OrderBy") && pJson["OrderBy"] != null)
            {
                orderBy = pJson["OrderBy"].ToString();
            }

            string fields = "*";
            if (pJson.ContainsKey("Fields") && pJson["Fields"] != null)
            {
                fields = pJson["Fields"].ToString();
            }

            // For example, tableId 3 with caller condition "name like @n" gives "tableId=@tableId
            // and name like @n". With no caller condition it gives just "tableId=@tableId", and
            // with neither it is empty.
            string condition = String.Join(" and ", sqlConditionList);
            if (String.IsNullOrEmpty(sqlCondition))
            {
                sqlCondition = condition;
            }
            else if (!String.IsNullOrEmpty(condition))
            {
                sqlCondition = condition + " and " + sqlCondition;
            }

            // dbParamters holds @tableId, while sqlParamters holds the caller's own parameters.
            return HtmlHelperGetDataMethod.GetDataList(db, pageInfo, showNumber, "pa_tag", fields, sqlCondition, dbParamters, sqlParamters, orderBy);
        }

        public static IEnumerable<dynamic> InfoTagList(this HtmlHelper htmlHelper, string table, int infoId)
        {
            var db = DbHelper.DbContext();
            TagBLL tagbll = new TagBLL(table, db);
            return tagbll.GetTagsList(infoId);
        }

        public static dynamic TagData(this HtmlHelper htmlHelper, int tagId)
        {
            // A non-positive id returns null before any database work.
            if (tagId <= 0)
            {
                return null;
            }
            var db = DbHelper.DbContext();
            db.SetDbParamter("id", tagId);
            return QueryToDynamic.QueryFirst(db, "pa_tag", "*", "id=@id");
        }

        public static dynamic TagData(this HtmlHelper htmlHelper, string table, int tagId)
        {
            if (tagId <= 0 && String.IsNullOrEmpty(table))
            {
                return null;
            }
            var db = DbHelper.DbContext();
            InfoTableBLL infotablebll = new InfoTableBLL(db);
            int tableId = infotablebll.GetTableId(table);
            db.SetDbParamter("id", tagId);
            db.AddDbParamter("tableId", tableId);
            // Both id and tableId must match, so a tag id that belongs to another table is not
            // returned.
            return QueryToDynamic.QueryFirst(db, "pa_tag", "*", "id=@id and tableId=@tableId");
        }
    }
}
