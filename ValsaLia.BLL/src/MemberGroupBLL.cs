/*
 * Loads member groups from the pa_member_group table through a cached query and answers lookups on
 * them. Groups are ordered by Rank, and the same context is shared with AdministratorBLL for
 * per-user filtering.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using ValsaLia.Utils;
using ValsaLia.Common;
using ValsaLia.Utils.ORM;
using ValsaLia.DAL;

namespace ValsaLia.BLL
{
    #region 会员组
    public class MemberGroupBLL
    {
        private DataBaseContext _DbContext;
        private string _Table;
        public MemberGroupBLL(DataBaseContext dbContext = null)
        {
            _Table = "pa_member_group";
            // Uses the caller's context when given, else a new one from DbHelper.
            _DbContext = dbContext ?? DbHelper.DbContext();
        }
        public IEnumerable<dynamic> GetList()
        {
            // A null filter fetches every row, so callers of GetList filter in memory.
            return QueryToDynamic.CacheQuery(_DbContext, _Table, null).OrderBy(c => c.Rank);
        }
        public IEnumerable<dynamic> GetOptions()
        {
            return GetList().Select(c => new { Id = c.Id, Name = c.Name });
        }
        public IEnumerable<dynamic> GetCanAdminList(CurrentUser user)
        {
            IEnumerable<dynamic> list = GetList();
            //超级管理员返回所有栏目
            if (user.IsSuperAdmin)
            {
                return list;
            }
            AdministratorBLL bll = new AdministratorBLL(_DbContext);
            List<int> idsList = bll.GetAdminMemberGroupIds(user);
            // An administrator with no assigned group ids sees no groups.
            if (idsList.Count() == 0)
            {
                return new List<dynamic>();
            }
            // An assigned id of 0 grants every group: ids [0] return the full list, while [2,5]
            // return only groups 2 and 5.
            if (idsList.Contains(0))
            {
                return list;
            }
            list = list.Where(c => idsList.Contains(c.Id));
            return list;
        }
        public dynamic GetData(int id)
        {
            // Ids of zero or below return null without querying.
            if (id <= 0)
            {
                return null;
            }
            return GetList().Where(c => c.Id == id).FirstOrDefault();
        }
        public bool IsExists(int id)
        {
            var item = QueryToDynamic.CacheQuery(_DbContext, _Table, c => c.Id == id).FirstOrDefault();
            return item != null;
        }
        public string GetName(int id)
        {
            var item = QueryToDynamic.CacheQuery(_DbContext, _Table, c => c.Id == id).FirstOrDefault();
            if (item != null)
            {
                return item.Name;
            }
            return null;
        }
        public bool CanReg(int memberGroupId)
        {
            // A group allows registration only when its CanReg column equals 1.
            var item = QueryToDynamic.CacheQuery(_DbContext, _Table, c => c.Id == memberGroupId && c.CanReg == 1).FirstOrDefault();
            return item != null;
        }
    }
    #endregion
}
