/*
 * Manages the registry of category tables stored in pa_category_table. Add and ModifyName take
 * request data and the database context from an MVC controller context and pass the name to
 * TableDAL with the CateAppend type. The other methods use the context given to the constructor:
 * they look up registry rows by id, or by name through a cached query that ignores case. Delete
 * removes the table and then its registry row.
 */
using System;
using System.Collections.Specialized;
using ValsaLia.Utils;
using ValsaLia.Utils.ORM;
using ValsaLia.DAL;
using ValsaLia.Common;
using System.Linq;
namespace ValsaLia.BLL
{
    public class CategoryTableBLL
    {
        /// <summary>
        /// Registry table read by GetTable, GetData and IsExists, and used by Delete; it is set
        /// once in the constructor.
        /// </summary>
        private string _Table;
        private DataBaseContext _DbContext;
        public CategoryTableBLL(DataBaseContext dbContext)
        {
            this._DbContext = dbContext;
            this._Table = "pa_category_table";
        }

        public void Add(MvcControllerContext context)
        {
            DataBaseContext dbContext = context.DbContext;
            NameValueCollection requestData = context.Data;
            string name = StringHelper.Format(requestData["name"], "");
            string remark = StringHelper.Format(requestData["remark"], "");
            // An invalid name throws before any database call, rather than setting a failure tip.
            if (!StringHelper.IsStr(name))
            {
                throw new Exception("无效的name参数！");
            }
            TableDAL dal = new TableDAL();
            // Only a false result changes TipsInfo; on success it keeps whatever the caller set.
            if (!dal.Add(dbContext, name, remark, TableTypeEnum.CateAppend))
            {
                context.TipsInfo.State = (int)AppConst.DataState.Fail;
                context.TipsInfo.Msg = "添加失败！";
            }
        }

        public TipsInfo ModifyName(MvcControllerContext context)
        {
            NameValueCollection requestData = context.Data;
            string oldName = StringHelper.Format(requestData["oldName"], "");
            string newName = StringHelper.Format(requestData["newName"], "");
            if (!StringHelper.IsStr(oldName))
            {
                throw new Exception("无效的oldName参数！");
            }
            if (!StringHelper.IsStr(newName))
            {
                throw new Exception("无效的newName参数！");
            }
            TableDAL dal = new TableDAL();
            // Replaces the context's TipsInfo with the DAL result and returns that same object.
            context.TipsInfo = dal.ModidyName(context.DbContext, oldName, newName, TableTypeEnum.CateAppend, false);
            return context.TipsInfo;
        }
        /// <summary>
        /// 通过表分类编号获取相关表名
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public string GetTable(int id)
        {
            // Reads the name column of the matching row; the filter is built from the int, so id 7
            // gives "id=7".
            return (string)DbDataBasicMethod.GetField(_DbContext, _Table, "name", "id=" + id, null);
        }

        public dynamic GetData(string name)
        {
            // Matching ignores case, so "Foo" finds a row named "foo"; yields null when nothing
            // matches.
            return QueryToDynamic.CacheQuery(_DbContext, _Table, c => ((string)c.Name).Equals(name ,StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
        }

        public bool IsExists(string tableName)
        {
            // A name that fails IsStr short-circuits to false before the cached query runs.
            return StringHelper.IsStr(tableName)&&QueryToDynamic.CacheQuery(_DbContext, _Table, c => ((string)c.Name).Equals(tableName,StringComparison.OrdinalIgnoreCase)).Count() > 0;
        }

        public TipsInfo Delete(int id)
        {
            string tablename = this.GetTable(id);
            TipsInfo tips = new TipsInfo();
            // An unknown id returns a failure tip without calling TableDAL.
            if( string.IsNullOrEmpty(tablename)){
                tips.State=(int)AppConst.DataState.Fail;
                tips.Msg="无效的id";
                return tips;
            }
            tips = new TableDAL().Delete(this._DbContext, tablename, TableTypeEnum.CateAppend);
            // The registry row is removed only after TableDAL reports success, so a failed delete
            // keeps the record.
            if (tips.State == (int)AppConst.DataState.Success)
            {
                DbDataBasicMethod.Delete(_DbContext, _Table, id);
            }
            return tips;
        }

    }
}
