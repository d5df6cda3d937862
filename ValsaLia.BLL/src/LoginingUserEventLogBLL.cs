/*
 * Tracks, per user id, whether a user must fill in profile information. It does this with a
 * fillInformation flag in pa_logining_user_event_log, read and written through the DataBaseContext
 * given to the constructor.
 */
using ValsaLia.Common;
using ValsaLia.Utils;
using ValsaLia.Utils.ORM;

/*
 * 在线用户事件日志表[pa_logining_user_event_log]部分业务类
 */
namespace ValsaLia.BLL
{
    public class LoginingUserEventLogBLL
    {
        private DataBaseContext _DbContext;
        private string _Table;

        public LoginingUserEventLogBLL(DataBaseContext dbContext)
        {
            _Table = "pa_logining_user_event_log";
            _DbContext = dbContext;
        }
        /// <summary>
        /// 是否必须填写资料
        /// </summary>
        public bool CheckMustFillInformation(int uid)
        {
            _DbContext.SetDbParamter("@uid", uid);
            // True when a row for uid has fillInformation equal to 1.
            return DbDataBasicMethod.IsExists(_DbContext, _Table, "fillInformation", 1, "uid=@uid");
        }
        /// <summary>
        /// 添加必须填写资料事件
        /// </summary>
        public void AddMustFillInformationEvent(int uid)
        {
            DbKeyValueList data = new DbKeyValueList();
            // Upsert: a uid with no row gets a new row with the flag set, and an existing row only
            // has fillInformation updated, so this method never adds a second row for a uid.
            if (!DbDataBasicMethod.IsExists(_DbContext, _Table, "uid", uid))
            {
                data.Add("uid", uid);
                data.Add("fillInformation", 1);
                DbDataBasicMethod.Insert(_DbContext, _Table, data);
            }
            else
            {
                data.Add("fillInformation", 1);
                _DbContext.SetDbParamter("@uid", uid);
                DbDataBasicMethod.Update(_DbContext, _Table, data, "uid=@uid");
            }
            
        }
        public void DeleteByUid(int uid)
        {
            _DbContext.SetDbParamter("@uid", uid);
            // Deleting the user's rows also clears the requirement that CheckMustFillInformation
            // reports.
            DbDataBasicMethod.Delete(_DbContext, _Table, "uid=@uid");
        }
        
    }
}
