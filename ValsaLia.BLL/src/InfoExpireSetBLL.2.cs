/*
 * Keeps an expiry schedule for rows of one information table and flags those rows as expired,
 * either at once or later from a scheduled task. Set writes the row's isExpire flag and upserts a
 * schedule row in pa_wait_expire_data keyed by table name and row id. Get reads the stored date
 * back, and the Delete overloads remove schedule rows. The static auto task AutoExpire scans due,
 * unhandled schedule rows of every table and flags each target row expired.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ValsaLia.Utils.ORM;
using ValsaLia.Utils;
using ValsaLia.Common;

namespace ValsaLia.BLL
{
    /// <summary>
    /// 信息到期设置
    /// </summary>
    public class InfoExpireSetBLL
    {
        string _InfoTable;
        string _Table;
        DataBaseContext _DbContext;

        /// <summary>
        /// 初始化
        /// </summary>
        /// <param name="infoTable">表名称</param>
        /// <param name="dbContext">数据库操作对象</param>
        public InfoExpireSetBLL(string infoTable,DataBaseContext dbContext)
        {
            this._InfoTable =infoTable;
            // Every instance writes to the same schedule table, so schedule rows are told apart
            // only by the tableName column plus detailId.
            this._Table = "pa_wait_expire_data";
            this._DbContext = dbContext;
        }

        public void Set(string expireDate, int detailId)
        {
            int hasOperated = 0;
            // Any value IsDateTime rejects, such as an empty string, clears the schedule and marks
            // the row not expired, leaving nothing for AutoExpire to act on.
            if (!expireDate.IsDateTime())
            {
                Delete(detailId);

                SetInfo(0, detailId);
                return;
            }

            // A future date leaves the row unexpired and the schedule pending; a date at or before
            // now, e.g. yesterday, expires the row at once and stores hasOperated 1 so AutoExpire
            // skips it.
            if (DateTime.Parse(expireDate) > DateTime.Now)
            {
                SetInfo(0, detailId);
            }
            else
            {
                SetInfo(1, detailId);
                hasOperated = 1;
            }

            _DbContext.SetDbParamter(new { tableName = _InfoTable, detailId = detailId });
            // A missing schedule row makes GetField yield null, which becomes id 0 and takes the
            // insert branch; otherwise the existing row is overwritten, so each table and row pair
            // keeps one schedule.
            int id = (int)(DbDataBasicMethod.GetField(this._DbContext, _Table,"id", "[tableName] =@tableName and detailId =@detailId",null) ?? 0);

            DbKeyValueList dList = new DbKeyValueList();
            dList.Add("thedate", expireDate);
            dList.Add("hasOperated", hasOperated);
            
            if (id > 0)
            {
                DbDataBasicMethod.Update(this._DbContext, _Table,dList,"id=" + id.ToString());
            }
            else
            {
                // The key columns are written only on insert, since the update branch matches by
                // id.
                dList.Add("tableName", _InfoTable, 50);
                dList.Add("detailId", detailId);
                DbDataBasicMethod.Insert(this._DbContext, _Table, dList, true);
            }
        }

        public void SetInfo(int expireState, int infoId)
        {
            // Sets isExpire on the row of the information table whose id is infoId.
            DbDataBasicMethod.Update(this._DbContext, this._InfoTable, "isExpire", expireState, "id=" + infoId.ToString());
        }

        public void Delete(int detailId)
        {
            _DbContext.SetDbParamter(new { tableName = _InfoTable, detailId = detailId });
            DbDataBasicMethod.Delete(this._DbContext, this._Table,"[tableName]=@tableName  and detailId=@detailId");
        }

        /// <summary>
        /// 删除指定表的自动设置条件
        /// </summary>
        public void Delete()
        {
            _DbContext.SetDbParamter(new { tableName = _InfoTable });
            DbDataBasicMethod.Delete(this._DbContext, this._Table,"[tableName]=@tableName");
        }

        public string Get(int infoId)
        {
            _DbContext.SetDbParamter(new { tableName = _InfoTable, detailId = infoId });
            var thedate = DbDataBasicMethod.GetField(this._DbContext, this._Table, "thedate", "[tableName]=@tableName and detailId=@detailId",null);
            if (thedate != null)
            {
                return ((DateTime)thedate).ToString("yyyy-MM-dd HH:mm:ss");
            }
            // Returns an empty string, not null, when no schedule exists.
            return "";
        }

        /// <summary>
        /// 信息自动到期
        /// </summary>
        [AutoTaskAttribute]
        public static string AutoExpire()
        {
            DataBaseContext dbContext = DbHelper.DbContext();
            string _Table = "pa_wait_expire_data";
            // The parameters must be set on the context before the query that reads them.
            dbContext.SetDbParamter(new { thedate = DateTime.Now, has_operated = 0 });
            List<object> WaitForExpireList = QueryToDynamic.Query(dbContext, _Table, "id,tableName,detailId", " thedate<@thedate and hasOperated=@has_operated").ToList();
            string taskResult = null;
            foreach (dynamic list in WaitForExpireList)
            {
                List<string> doUpdate = new List<string>();
                int id = list.Id;
                int detailId = list.DetailId;
                string tableName = list.TableName;

                // The first statement flags the target row expired and the second marks the
                // schedule row handled; both run in one transaction, so a failure rolls back both
                // and leaves the row due for the next run.
                doUpdate.Add("update [" + tableName + "] set isExpire=1 where id=" + detailId.ToString());
                doUpdate.Add("update " + _Table + " set hasOperated=1 where id=" + id.ToString());

                try
                {
                    dbContext.TransactionBegin();
                    DbDataBasicMethod.Execute(dbContext, doUpdate);
                    dbContext.TransactionCommit();
                    taskResult = "执行信息自动到期任务(/E/preview/info?table=" + tableName + "&id=" + detailId.ToString() + ")";
                }
                catch (Exception ex)
                {
                    dbContext.TransactionRollback();
                    taskResult = "信息的自动到期执行出错，错误：" + ex.Message;
                }
            }
            // Only the message for the last processed row is returned, or null when no rows were
            // due.
            return taskResult;
        }
    }
}
