/*
 * Fetches one column's value for a set of numeric ids from a table and returns one dynamic object
 * per id holding "Id" and that column. The context overload reads "ids", "field" and the table
 * from the request, runs the CRUD parameter checks, then passes them to the string overload. The
 * string overload has no database of its own and uses the context stored by the context overload.
 */
using ValsaLia.Common;
using ValsaLia.Utils;
using ValsaLia.Utils.ORM;
using System.Collections.Generic;
using System.Linq;

namespace ValsaLia.BLL
{
    /// <summary>
    /// ids多id的显示
    /// 文章列表文章类型：id=1,2,3,4,5,6
    /// upload/get?callback=jQuery110202017878729151722_1630490319436&model=Article&field=Types.Id%2cTypes.CateName&joinon=Types.Id%3dArticle.Types&ids=1%2c2%2c3%2c4%2c5%2c6&_=1630490319763
    /// 
    /// 文章列表发布者：uid=10003
    /// upload/get?callback=jQuery110202017878729151722_1630490319434&model=Users&field=Username&ids=10003&_=1630490319765
    /// 文章列表编辑者：updateuid=10003   
    /// </summary>
    public class GetFieldByIdsBLL
    {
        /// <summary>
        /// Set only by Get(MvcControllerContext), so the three-string overload works only after
        /// that overload has run.
        /// </summary>
        private DataBaseContext _DbContext;
        public GetFieldByIdsBLL()
        {      

        }

        public IEnumerable<dynamic> Get(MvcControllerContext context)
        {
           
            _DbContext = context.DbContext;
            string ids = context.Data["ids"];
            if (string.IsNullOrEmpty(ids))
            {
                // A missing or empty "ids" returns null instead of an empty list, and none of the
                // parameter checks run.
                return null;
            }
            var checker = new CheckCrudParamsBLL(context);
            checker.CheckTableParams();
            checker.CheckIds("ids");
            checker.CheckField();
            var table = context.Table;
            var field = context.Data["field"];
            return Get(table, field, ids);
        }

        public IEnumerable<dynamic> Get(string table, string field, string ids)
        {
            ids = StringHelper.Unique<int>(ids, "");
            // If StringHelper.Unique leaves nothing, null is returned and no query runs.
            if (string.IsNullOrEmpty(ids))
            {
                return null;
            }          
            if (new string[] { "Id", "Title", "Name", "Remark", "Username", "Uid" }.Where(c => c.Equals(field, System.StringComparison.OrdinalIgnoreCase)).Count() < 0)
            {
                return null;
            }         
            string where = "";
            List<dynamic> rt = new List<dynamic>();
            // A single id such as "10003" gives where "id=10003". The output Id is that input
            // string, and a null column value becomes "".
            if (StringHelper.IsInt(ids))
            {
                where = "id=" + ids;
                dynamic item = new System.Dynamic.ExpandoObject();
                IDictionary<string, object> d = item;
                d.Add("Id", ids);
               
                string fieldValue = (string)DbDataBasicMethod.GetField(_DbContext, table, field, where) ?? "";
                d.Add(field, fieldValue);
                rt.Add(item);
                return rt;
            }

            where = "id in(" + ids + ")";
            // Several ids such as "1,2,3" are read in one "id in(1,2,3)" query that selects id
            // plus the field.
            var idFieldValues = ValsaLia.Utils.ORM.QueryToDynamic.Query(_DbContext, table, "id," + field, where);

            foreach(var row in idFieldValues)
            {
                 
                dynamic item = new System.Dynamic.ExpandoObject();
                IDictionary<string, object> d = item;
                // Id is stored as a string, so both paths return it as text.
                d.Add("Id", row.Id.ToString());
                // The row is cast to a dictionary because the column name is only known at
                // runtime.
                d.Add(field, ((IDictionary<string, object>)row)[field]);
                rt.Add(item);
            }
            return rt;
        }
    }
}
