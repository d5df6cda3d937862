/*
 * Keeps an online schedule for rows of one information table, setting their isOnline flag either
 * at once or later from a scheduled task. Set writes the flag and upserts a schedule row in
 * pa_wait_online_data keyed by table name and row id. Get reads the stored date back, and the
 * Delete overloads remove schedule rows. The static auto task AutoOnline scans due, unhandled
 * schedule rows of all tables, copies each stored date into the target row's thedate column and
 * puts it online.
 */
using System;
using System.Web;
using System.Collections.Generic;
using System.Linq;
using ValsaLia.Utils.ORM;
using ValsaLia.Utils;
using ValsaLia.Common;

namespace ValsaLia.BLL
{
    /// <summary>
    /// 信息上线设置
    /// </summary>
    public class InfoOnlineSetBLL
    {
        protected DataBaseContext _DbContext;
        string _InfoTable;
        string _Table;

        /// <summary>
        /// 初始化
        /// </summary>
        /// <param name="infoTable">表名称</param>
        /// <param name="dbContext">数据库操作对象</param>
        public InfoOnlineSetBLL(string infoTable, DataBaseContext dbContext)
        {
            this._InfoTable = infoTable;
            this._Table = "pa_wait_online_data";
            this._DbContext = dbContext;
        }

        /// <summary>
        /// 设置信息的上线时间，如果信息没有上线清空上线设置。
        /// </summary>
        /// <param name="onlineDate"></param>
        /// <param name="detailId"></param>
        public void Set(string onlineDate, int detailId)
        {
            int hasOperated = 0;
            // A value IsDateTime rejects removes the schedule and puts the row online straight
            // away, so a blank date means no delay.
            if (!onlineDate.IsDateTime())
            {
                Delete(detailId);

                SetInfo(1, detailId);
                return;
            }

            // Example: a date tomorrow keeps the row offline (isOnline 0) with hasOperated 0 for
            // AutoOnline to pick up; a past date puts it online now and stores hasOperated 1 so
            // the task skips it.
            if (DateTime.Parse(onlineDate) > DateTime.Now)//表面没有到上线时间
            {
                SetInfo(0, detailId);
            }
            else
            {
                SetInfo(1, detailId);
                hasOperated = 1;
            }

            _DbContext.SetDbParamter(new { tableName = this._InfoTable, detailId = detailId });
            // A missing schedule row makes GetField yield null, which becomes id 0 and takes the
            // insert branch; an existing row is overwritten, so each table and row pair keeps one
            // schedule.
            int id = (int)(DbDataBasicMethod.GetField(this._DbContext, this._Table, "id", "[tableName] =@tableName and detailId=@detailId", null) ?? 0);

            DbKeyValueList dList = new DbKeyValueList();
            dList.Add("thedate", onlineDate);
            dList.Add("hasOperated", hasOperated);

            if (id > 0)
            {
                DbDataBasicMethod.Update(this._DbContext, this._Table, dList, "id=" + id.ToString());
            }
            else
            {
                // The key columns are written only on insert, since the update branch matches by
                // id.
                dList.Add("tableName", this._InfoTable, 50);
                dList.Add("detailId", detailId);
                DbDataBasicMethod.Insert(this._DbContext, this._Table, dList, true);
            }
        }

        /// <summary>
        /// 设置信息的上线状态
        /// </summary>
        /// <param name="onlineState">1上线，0：未上线</param>
        /// <param name="infoId"></param>
        public void SetInfo(int onlineState, int infoId)
        {
            // Updates only the row of the information table whose id is infoId.
            DbDataBasicMethod.Update(this._DbContext, this._InfoTable, "isOnline", onlineState, "id=" + infoId.ToString());
        }

        /// <summary>
        /// 删除上线设置
        /// </summary>
        /// <param name="detailId"></param>
        public void Delete(int detailId)
        {
            _DbContext.SetDbParamter(new { tableName = this._InfoTable, detailId = detailId });
            DbDataBasicMethod.Delete(this._DbContext, this._Table, "[tableName]=@tableName  and detailId=@detailId");
        }

        /// <summary>
        /// 删除指定表的自动设置条件
        /// </summary>
        public void Delete()
        {
            _DbContext.SetDbParamter(new { tableName = this._InfoTable });
            // Removes the schedules of every row of this instance's table at once.
            DbDataBasicMethod.Delete(this._DbContext, this._Table, "[tableName]=@tableName");
        }

        public string Get(int infoId)
        {
            _DbContext.SetDbParamter(new { tableName = this._InfoTable, detailId = infoId });
            var thedate = DbDataBasicMethod.GetField(this._DbContext, this._Table, "thedate", "[tableName]=@tableName and detailId=@detailId",null);
            if (thedate != null)
            {
                return ((DateTime)thedate).ToString("yyyy-MM-dd HH:mm:ss");
            }
            // Returns an empty string, not null, when no schedule exists.
            return "";
        }

        /// <summary>
        /// 信息自动上线
        /// </summary>
        [AutoTaskAttribute]
        public static string AutoOnline()
        {
            DataBaseContext dbContext = DbHelper.DbContext();
            string _Table = "pa_wait_online_data";
            // The parameters must be set on the context before the query; the current time and
            // hasOperated 0 select the due, unhandled rows of every table.
            dbContext.SetDbParamter(new { thedate = DateTime.Now, hasOperated = 0 });
            List<dynamic> WaitForOnlineList = QueryToDynamic.Query(dbContext, _Table, "id,tableName,detailId,thedate", "thedate<@thedate and hasOperated=@hasOperated").ToList();

            string taskResult = null;
            foreach (dynamic item in WaitForOnlineList)
            {
                List<string> doUpdate = new List<string>();
                int id = item.Id;
                int detailId = item.DetailId;
                string tableName = item.TableName;
                // The date read from the schedule row is also written into the target row, so it
                // carries its scheduled online time.
                var thedate = item.Thedate;

                doUpdate.Add("update [" + tableName + "] set [thedate]='" + thedate + "',[isOnline]=1 where [id]=" + detailId);
                doUpdate.Add("update " + _Table + " set hasOperated=1 where id=" + id.ToString());

                // An exception on one row is caught and recorded, so the loop goes on with later
                // rows.
                try
                {
                    DbDataBasicMethod.Execute(dbContext, doUpdate);
                    taskResult = "执行信息自动上线任务(/E/preview/info?table=" + tableName + "&id=" + detailId.ToString() + ")";
                }
                catch (Exception ex)
                {
                    taskResult = "信息的自动上线执行出错,错误：" + ex.Message;
                }
            }
            // Only the message for the last processed row is returned, or null when no rows were
            // due.
            return taskResult;
        }
    }
}
