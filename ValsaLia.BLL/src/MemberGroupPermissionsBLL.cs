/*
 * Reads and deletes a member group's permission rows, using one table name and database context
 * set in the constructor. Each getter takes the first cached row that matches the group id and
 * returns one of its id strings, or an empty string if there is none.
 */
using System.Linq;
using ValsaLia.Utils.ORM;

namespace ValsaLia.BLL
{
    /// <summary>
    /// 会员组权限
    /// </summary>
    public class MemberGroupPermissionsBLL
    {
        private string _Table;
        private DataBaseContext _DbContext;
        public MemberGroupPermissionsBLL()
        {
            _Table = "pa_member_group_permissions";
            _DbContext = Common.DbHelper.DbContext();
        }
        public void DeleteByMemberGroupId(int memberGroupId)
        {
            _DbContext.SetDbParamter("@memberGroupId", memberGroupId, -1);
            DbDataBasicMethod.Delete(_DbContext, _Table, "memberGroupId=@memberGroupId");
            // Runs after the delete so the getters' cached queries do not return the removed rows.
            DbDataBasicMethod.RemoveCache(_DbContext, _Table);
        }
        public string GetMenuIds(int memberGroupId)
        {
            // If several rows share a group id, only the first is read.
            var re = QueryToDynamic.CacheQuery(_DbContext, _Table, c=> c.MemberGroupId== memberGroupId).FirstOrDefault();
            if (re == null)
            {
                return "";
            }
            return re.MenuIds;
        }
        public string GetMenuItemIds(int memberGroupId)
        {
            var re = QueryToDynamic.CacheQuery(_DbContext, _Table, c => c.MemberGroupId == memberGroupId).FirstOrDefault();
            if (re == null)
            {
                return "";
            }
            return re.MenuItemIds;
        }
    }
}
