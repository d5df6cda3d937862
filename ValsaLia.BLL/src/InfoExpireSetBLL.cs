/*
 * Stores expiry dates for the rows of one info table in a shared pending-expiry table, and sets
 * each info row's isExpire flag once its date has passed. Set saves or replaces the date for a
 * detail id. If that date is already past, Set marks the info row expired at once and records
 * hasOperated so the scheduled pass skips it. The static AutoExpire task finds pending rows from
 * every info table whose date has passed. For each one it sets isExpire=1 and hasOperated=1 in a
 * single transaction. The instance methods share one DataBaseContext and set its parameters just
 * before each query.
 */
using ValsaLia.Common;
using ValsaLia.DAL;
using ValsaLia.Utils;
using ValsaLia.Utils.ORM;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using Microsoft.SqlServer.Server;
using System.Xml.Serialization;

namespace ValsaLia.BLL
{
    public class InfoExpireSetBLL
    {
        string _InfoTable;
        string _Table;
        DataBaseContext _DbContext;
        public InfoExpireSetBLL(string infoTable, DataBaseContext dbContext)
        {
            _InfoTable = infoTable;
            _Table = "pa_wait_expire_data";
            _DbContext = dbContext;
        }

        public void Set(string expireDate,int detailId)
        {
            int hasOperated = 0;
            // An unparsable or empty date removes any pending row and clears the flag, so the info
            // row no longer expires.
            if (!StringHelper.IsDateTime(expireDate))
            {
                Delete(detailId);
                SetInfo(0, detailId);
                return;
            }
            // A future date leaves the row unexpired and pending (hasOperated 0). A past or
            // current date expires it now.
            if (DateTime.Parse(expireDate) > DateTime.Now)
            {
                SetInfo(0,detailId);
            }
            else
            {
                SetInfo(1,detailId);
                hasOperated = 1;
            }

            _DbContext.SetDbParamter(new { tableName=_InfoTable,detailId=detailId});
            // A null result means no pending row exists yet, so id becomes 0 and the insert branch
            // runs.
            int id = (int)(DbDataBasicMethod.GetField(
                _DbContext,
                _Table,
                "id",
                "[tableName] =@tableName and detailId =@detailId"
                )??0);

            var kvp = new DbKeyValueList();
            kvp.Add("thedate", expireDate);
            kvp.Add("hasOperated", hasOperated);
            if (id > 0)
            {
                DbDataBasicMethod.Update(_DbContext,_Table, kvp, "id=" + id);
            }
            else
            {
                // tableName and detailId are added only on insert, because an existing row already
                // holds them.
                kvp.Add("tableName", _InfoTable, 50);
                kvp.Add("detailId", detailId);   
                DbDataBasicMethod.Insert(_DbContext, _Table, kvp, true);
            }
        }

        public void SetInfo(int expireState, int infoId)
        {
            DbDataBasicMethod.Update(_DbContext, _InfoTable, "isExpire", expireState, "id=" + infoId);
        }

        public  void Delete(int detailId)
        {
            _DbContext.SetDbParamter(new { tableName=_InfoTable, detailId=detailId});
            DbDataBasicMethod.Delete(_DbContext,_Table, "[tableName]=@tableName  and detailId=@detailId");
        }
        public  void Delete()
        {
            _DbContext.SetDbParamter(new { tableName=_InfoTable });
            DbDataBasicMethod.Delete(_DbContext,_Table, "[tableName]=@tableName");
        }

        public string Get(int infoId)
        {
            _DbContext.SetDbParamter(new { tableName=_InfoTable, detailId=infoId });
            var o = DbDataBasicMethod.GetField(
                _DbContext,
                _Table,
                "thedate",
                "[tableName]=@tableName and detailId=@detailId"
                );
            // The cast assumes thedate is stored as a DateTime. With no pending row, an empty
            // string is returned.
            if (o != null)
            {
                return ((DateTime)o).ToString("yyyy-MM-dd HH:mm:ss");
            }
            else
            {
                return "";
            }
        }
        #region 信息自动到期任务
        [ValsaLia.Utils.AutoTask]
        public static string AutoExpire()
        {
            string msg= null;

            DataBaseContext dbContext = DbHelper.DbContext();
            var table = "pa_wait_expire_data";
            // Only past dates not yet handled are selected. Rows written by Set with a past date
            // already have hasOperated=1.
            var where_sql = " thedate<@thedate and hasOperated=@has_operated";
            dbContext.SetDbParamter(new { thedate=DateTime.Now, has_operated=0});
            var list = QueryToDynamic.Query(dbContext, table, "id,tableName,detailId", where_sql).ToList();

            foreach (var o in list)
            {
                List<string> sql_list = new List<string>();

                int expire_log_id = ((int)o.Id);
                int info_id = ((int)o.DetailId);
                string info_table=((string)o.TableName);

                // Closing brackets in the table name are doubled so the name stays inside the
                // bracketed identifier.
                sql_list.Add("update [" + (info_table ?? "").Replace("]", "]]") + "] set isExpire=1 where id="+info_id);
                sql_list.Add("update "+table+" set hasOperated=1 where id=" + expire_log_id);

                // Each row gets its own transaction, so a failure rolls back only that row's two
                // updates and the loop continues.
                try
                {
                    dbContext.TransactionBegin();
                    DbDataBasicMethod.Execute(dbContext, sql_list);
                    dbContext.TransactionCommit();
                    msg = "执行信息自动到期任务(/E/preview/info?table="+info_table+"&id="+info_id+")";
                }
                catch (Exception ex)
                {
                    dbContext.TransactionRollback();
                    msg = "信息的自动到期执行出错，错误：" + ex.Message;
                }
            }
            // Only the last row's message is returned. The result is null when no rows matched.
            return msg;

        }
        #endregion
    }
}
