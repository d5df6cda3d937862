/*
 * Manages rows of the administrator table "pa_administrator". Every read goes through a cached
 * query of the whole table and is then filtered in memory by Id or Uid. Writes go through
 * DbDataBasicMethod on the DataBaseContext passed to the constructor. Site permissions and
 * member-group permissions are stored as comma-separated id strings and parsed back into int
 * lists. Delete and Add run their per-user writes inside one transaction, within a using block
 * over that shared context.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using ValsaLia.Utils.ORM;
using ValsaLia.Common;
using ValsaLia.Utils;
using System.Collections.Specialized;

namespace ValsaLia.BLL
{
    /// <summary>
    /// 管理员资料表业务层
    /// </summary>
    public class AdministratorBLL
    {
        /// <summary>
        /// Table name, used both for SQL statements and as the cache key for DbCacheHelper and
        /// CacheQuery.
        /// </summary>
        private string _Table;
        /// <summary>
        /// 数据库上下文
        /// </summary>
        private DataBaseContext _DbContext;
        /// <summary>
        /// 初始化业务处理类
        /// </summary>
        /// <param name="dbContext">数据库上下文</param>
        public AdministratorBLL(DataBaseContext dbContext)
        {
            _Table = "pa_administrator";
            _DbContext = dbContext;
        }

        #region ...From Template
        #region ...管理员资料表缓存文件func1文件

        /// <summary>
        /// 清空缓存事件
        /// </summary>
        public void RemoveCache()
        {
            // Drops the cached rows stored under the table name, so the next GetList reloads them
            // from the database.
            DbCacheHelper.Remove(_Table);
        }
        /// <summary>
        /// 调用缓存获取管理员资料表的单条数据
        /// </summary>
        /// <param name="id">管理员资料表的自动编号</param>
        public object GetData(int id)
        {
            // Scans the cached rows and returns the first whose Id matches as a dynamic object, or
            // null when none does.
            return GetList().Where(c => c.Id == id).FirstOrDefault();
        }

        /// <summary>
        /// 调用缓存获取单条后台用户信息
        /// </summary>
        /// <param name="uid">前台注册用户的id</param>
        public object GetDataByUid(int uid)
        {
            return GetList().Where(c => c.Uid == uid).FirstOrDefault();
        }

        /// <summary>
        /// 调用缓存获取管理员资料表的模型数据
        /// </summary>
        public IEnumerable<dynamic> GetList()
        {
            // Every lookup in this class builds on this cached list, so admin data stays stale
            // until RemoveCache runs.
            return QueryToDynamic.CacheQuery(_DbContext, _Table, null);
        }


        /// <summary>
        /// 获取当前用户的可管理站点
        /// </summary>
        /// <param name="currentUser">管理员相关信息</param>
        public List<int> GetAdminSiteIds(CurrentUser currentUser)
        {
            var ids = new List<int>();
            //如果是超级管理员则列出来所有可用站点的id
            if (currentUser.IsSuperAdmin)
            {
                // Super admins get the id of every site that SiteBLL lists, whatever is stored in
                // their own AdminSiteIds.
                ids = new List<int>(
                    new SiteBLL(_DbContext).GetList().Select(c => (int)c.Id)
                    );
                return ids;
            }

            //获取当前用户的管理站点
            dynamic data = GetDataByUid(currentUser.Uid);
            // A uid with no administrator row gets an empty list, which means no manageable sites.
            if (data == null)
            {
                return ids;
            }
            string adminSiteIds = data.AdminSiteIds;
            if (string.IsNullOrEmpty(adminSiteIds))
            {
                return ids;
            }

            //将站点列表id分离出来，并返回
            string[] arrAdminSiteIds = adminSiteIds.Split(',');
            // Add stores site ids wrapped in commas, so ",3,5," splits into "", "3", "5" and ""
            // before each piece is converted.
            foreach (string id in arrAdminSiteIds)
            {
                ids.Add(StringHelper.Format<int>(id));
            }
            //剔除0值
            ids.RemoveAll(c => c == 0);
            return ids;
        }

        /// <summary>
        /// 获取后台管理员可管理会员组
        /// </summary>
        /// <param name="currentUser">当前用户信息</param>
        public List<int> GetAdminMemberGroupIds(CurrentUser currentUser)
        {
            //定义会员组ID列表集合
            List<int> ids = new List<int>();
            dynamic data = GetDataByUid(currentUser.Uid);
            // Add stores the member-group ids exactly as they were submitted, with no surrounding
            // commas.
            string memberGroupIds = data.AdminMemberGroupIds;
            //如果会员组ID列表为空则直接返回空集合
            if (string.IsNullOrEmpty(memberGroupIds))
            {
                return ids;
            }
            //循环加入到ID列表
            foreach (string id in memberGroupIds.Split(','))
            {
                // Empty pieces are skipped, so "2,,7" yields [2, 7]; unlike the site list, zeros
                // are not removed here.
                if (!string.IsNullOrEmpty(id))
                {
                    ids.Add(StringHelper.Format<int>(id));
                }
            }
            return ids;
        }


        #endregion
        /// <summary>
        /// 调用缓存获取下拉选项
        /// </summary>
        public IEnumerable<OptionsItem> GetOptions()
        {
            // Builds one option per cached administrator, with the row Id as the value and the
            // Username as the label.
            return GetList().Select(c => new OptionsItem { value = c.Id, label = c.Username });
        }

        /// <summary>
        /// 调用缓存获取下拉选项
        /// </summary>
        public IEnumerable<OptionsItem> GetSelectedOptions(string ids)
        {
            ids = StringHelper.Unique<int>(ids);
            var listitem = new List<OptionsItem>();
            //如果id字符串为空则返回空list集合
            if (string.IsNullOrEmpty(ids))
            {
                return listitem;
            }
            // Each row's Id is compared as a string with the split pieces, so "4,9" selects admins
            // 4 and 9. The result follows the order of the cached list, not the input order.
            var query = GetList().Where(c => ids.Split(',').Contains((string)c.Id.ToString()));
            //循环加入到新添加中的列表集合中
            foreach (var item in query)
            {
                listitem.Add(new OptionsItem { label = item.Username, value = item.Id });
            }
            return listitem;
        }
        #endregion

        #region ...Insert Update Delete
        /// <summary>
        /// 删除管理员信息
        /// </summary>
        /// <param name="ids">id数据</param>
        public TipsInfo Delete(string ids)
        {

            var tips = new TipsInfo();

            //去除重复id和空值id
            ids = StringHelper.Unique<int>(ids);
            if (string.IsNullOrEmpty(ids))
            {
                return tips;
            }

            // These ids are administrator row Ids, but the deletion itself works by each matching
            // row's Uid.
            string[] arrIds = ids.Split(',');

            var query = GetList().Where(c => arrIds.Contains((string)c.Id.ToString()));
            int uid = 0;
            // The using block disposes the context shared with this instance when it ends, so this
            // instance should not rely on that context afterwards.
            using (_DbContext)
            {
                // All DeleteByUid calls use the same context, so every related delete is committed
                // together here.
                _DbContext.TransactionBegin();
                foreach (dynamic item in query)
                {
                    uid = (int)item.Uid;
                    //删除管理员数据
                    DeleteByUid(uid);
                }
                _DbContext.TransactionCommit();
            }
            // The same empty TipsInfo is returned whether or not anything was deleted.
            return tips;
        }

        /// <summary>
        /// 删除管理员信息
        /// </summary>
        /// <param name="uid">管理员表对应的用户id</param>
        public void DeleteByUid(int uid)
        {
            // A uid of zero or below is ignored. Otherwise the admin row is removed along with the
            // user's login record, quick menus and information permissions, all on the shared
            // context.
            if (uid > 0)
            {
                //删除管理员表数据
                DbDataBasicMethod.Delete(_DbContext, _Table, "uid=" + uid);
                //根据用户id删除后台登录账号数据表中对应的数据
                var bllLogin = new LoginingUserBLL(_DbContext);
                bllLogin.Delete(uid);
                //删除快捷菜单表中对应用户的快捷菜单
                var bllQuickMenu = new QuickMenuBLL(_DbContext);
                bllQuickMenu.DeleteByUid(uid);
                //删除某个后台用户的管理信息权限
                var bllInformationSet = new PermissionInformationSetBLL(InformationPermissionType.User, _DbContext);
                bllInformationSet.DeleteByTargetId(uid, _DbContext);
            }
        }


        #endregion
        /// <summary>
        /// 根据用户ID获取可管理默认站点，未判断权限
        /// </summary>
        /// <param name="uid">用户ID</param>
        public int GetDefaultSiteId(int uid)
        {
            int siteId = 0;
            // Reads from the cache and does not check whether the user may still manage the stored
            // site.
            var data = GetList().Where(c => c.Uid == uid).FirstOrDefault();
            if (data != null)
            {
                int defaultSiteId = data.DefaultSiteId;
                if (defaultSiteId != 0)
                {
                    siteId = defaultSiteId;
                }
            }
            // Returns 0 when the user has no administrator row or no default site.
            return siteId;
        }

        /// <summary>
        /// 设置当前用户的默认站点
        /// </summary>
        /// <param name="user">当前登录用户的身份信息</param>
        /// <param name="siteId">站点的id</param>
        public void SetDefaultSiteId(CurrentUser user, int siteId)
        {
            // Binds the parameter "uid" that the where clause refers to as @uid.
            _DbContext.SetDbParamter("uid", user.Uid);
            DbDataBasicMethod.Update(_DbContext, _Table, "DefaultSiteId", siteId, "uid=@uid");
            //清空文件缓存
            RemoveCache();
        }
        /// <summary>
        /// 设置后台用户的默认站点
        /// </summary>
        /// <param name="id">后台用户id</param>
        /// <param name="siteIds">站点列表</param>
        public void SetDefaultId(int id, string siteIds)
        {
            // The id here is the administrator row Id, not the member uid.
            dynamic data = GetData(id);
            if (data == null)
            {
                return;
            }
            // Super admins keep their current default site.
            if (data.IsSuperAdmin == 1)
            {
                return;
            }
            int siteId = 0;
            siteIds = StringHelper.Unique<int>(siteIds);
            if (!string.IsNullOrEmpty(siteIds))
            {
                // The first entry of the normalized site list becomes the default; an empty list
                // stores 0.
                siteId = StringHelper.Format<int>(siteIds.Split(',')[0]);
            }
            // The update targets the row by its Uid, which is read from the cached data.
            _DbContext.SetDbParamter("uid", (int)data.Uid);
            DbDataBasicMethod.Update(_DbContext, _Table, "DefaultSiteId", siteId, "uid=@uid");
        }

        /// <summary>
        /// 判断是否存在后台用户
        /// </summary>
        /// <param name="uid">前台用户的uid</param>
        public bool IsExists(int uid)
        {
            dynamic data = GetDataByUid(uid);
            return data != null;
        }
        /// <summary>
        /// 设置初始管理者
        /// appService服务端的初始化会使用
        /// </summary>
        /// <param name="usernName">用户名称</param>
        /// <param name="updateAdminer">是否更新后台用户的身份（默认为否）</param>
        public void AddSuperAdmin(string usernName, bool updateAdminer = false)
        {
            var bll = new MemberBLL(_DbContext);
            // Looks up the member by username; the member's Id becomes the administrator uid.
            dynamic data = bll.GetData(usernName);
            //如果对应用户名的信息不存在则直接退出
            if (data == null)
            {
                return;
            }
            int uid = data.Id;
            if (updateAdminer)
            {
                // With updateAdminer set, any existing administrator row for the uid is deleted
                // first, so the insert below replaces it.
                _DbContext.SetDbParamter("@uid", uid);
                DbDataBasicMethod.Delete(_DbContext, _Table, "uid=@uid");
            }
            var dbitem = new DbKeyValueList();
            dbitem.Add("uid", uid);
            dbitem.Add("username", data.Username);
            dbitem.Add("remark", "初始管理员");
            dbitem.Add("isSuperAdmin", 1);
            // Initial administrators default to site 1 and are flagged as super admins, so
            // GetAdminSiteIds returns every site for them.
            dbitem.Add("defaultSiteId", 1);
            //所有者账户默认无需分配角色权限
            dbitem.Add("roleIds", "");
            dbitem.Add("adminSiteIds", "");
            dbitem.Add("adminMemberGroupIds", "");
            //插入到数据库
            DbDataBasicMethod.Insert(_DbContext, _Table, dbitem, true);
        }
        /// <summary>
        /// 将会员用户批量添加为管理员
        /// </summary>
        /// <param name="form">会员用户批量添加为管理员提交表单</param>
        /// <exception cref="NullReferenceException">缺少必须的数据参数</exception>
        public TipsInfo Add(NameValueCollection form)
        {
            string uids = form["uids"];
            string isSuperAdmin = form["isSuperAdmin"];
            string roleIds = form["roleIds"];
            if (roleIds == null)
            {
                roleIds = "";
            }
            // The site ids are normalized and wrapped in commas, so "3,5" is stored as ",3,5,";
            // the role and member-group lists are stored as given, with null turned into "".
            string adminSiteIds = StringHelper.Unique<int>(form["adminSiteIds"]);
            if (!string.IsNullOrEmpty(adminSiteIds))
            {
                adminSiteIds = "," + adminSiteIds + ",";
            }
            string adminMemberGroupIds = form["adminMemberGroupIds"];
            if (adminMemberGroupIds == null)
            {
                adminMemberGroupIds = "";
            }
            string[] arrUid = uids.Split(',');
            var bllMember = new MemberBLL(_DbContext);
            using (_DbContext)
            {
                _DbContext.TransactionBegin();
                //获取数据
                foreach (string id in arrUid)
                {
                    // Each uid is converted separately; 0 stands for the system account and is
                    // skipped.
                    int uid = StringHelper.Format<int>(id);//0表示系统账号，无法添加为后台用户
                    if(uid == 0)
                        continue;
                    string username = null;
                    // A negative uid leaves username null, so it is skipped by the check below.
                    if (uid > 0)
                        username = bllMember.GetUserName(uid);
                    //如果用户名没有找到则跳过
                    if (username == null)
                        continue;
                    //如果该会员已经是管理员则跳过
                    if (IsExists(uid))
                        continue;

                    //将用户追加到管理员集合中
                    var dbitem = new DbKeyValueList();
                    dbitem.Add("uid", uid);
                    dbitem.Add("username", username);
                    dbitem.Add("remark", form["remark"]);
                    dbitem.Add("roleIds", roleIds);
                    // The isSuperAdmin value is stored as the raw form string.
                    dbitem.Add("isSuperAdmin", isSuperAdmin);
                    dbitem.Add("adminSiteIds", adminSiteIds);
                    dbitem.Add("adminMemberGroupIds", adminMemberGroupIds);
                    //默认站点
                    dbitem.Add("defaultSiteId", 0);
                    //插入到数据库
                    DbDataBasicMethod.Insert(_DbContext, _Table, dbitem, true);
                }
                _DbContext.TransactionCommit();
            }
            // A fresh TipsInfo is returned, however many members were added or skipped.
            return new TipsInfo();
        }
    }
}
