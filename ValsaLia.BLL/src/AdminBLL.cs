/*
 * Manages the admin records in the pa_admin table, each linking a member uid to a role, a
 * comma-wrapped list of site ids and a list of member group ids. Each instance gets its own
 * database context in the constructor, and most reads go through CacheQuery. DeleteUid clears that
 * cache after deleting rows, and it also removes the admin's permissions and updates the
 * online-user records. Super-admin status comes from the admin's role via RoleBLL, and it
 * overrides the stored lists: GetSiteIds returns "0", GetMemberGroupIds returns "", and
 * HasPermissions grants every existing and missing site.
 */
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Data;
using System.Web;

using ValsaLia.Utils.ORM;
using ValsaLia.Utils;
using ValsaLia.Common;

namespace ValsaLia.BLL
{
    public class AdminBLL
    {
        /// <summary>
        /// Table that every query in this class targets unless another table name is written
        /// inline.
        /// </summary>
        string _Table;
        DataBaseContext _DbContext;

        public AdminBLL()
        {
            _Table = "pa_admin";
            _DbContext = DbHelper.DbContext();
        }

        /// <summary>
        /// 检测用户合法性
        /// </summary>
        /// <param name="context"></param>
        /// <param name="tipsInfo"></param>
        public void CheckUserName(MvcControllerContext context, TipsInfo tipsInfo)
        {
            var form = context.Data;

            string username = form["username"];
            _DbContext.SetDbParamter(new { username = username });

            MemberBLL memberBLL = new MemberBLL();
            var member = memberBLL.GetData(username);
            // Every failure branch sets State to 0 and a message; on success tipsInfo is left
            // untouched.
            if (member == null)
            {
                tipsInfo.State = 0;
                tipsInfo.Msg = "用户名不存在，请重新填写!";
            }
            else if (IsExists(member.Id))
            {
                tipsInfo.State = 0;
                tipsInfo.Msg = "当前用户已经是管理员!";
            }
            else
            {
                // Writes the resolved member id back into the caller's form, so later steps
                // reading form["uid"] see it.
                form["uid"] = member.Id.ToString();

                int roleId = StringHelper.Format<int>(form["roleId"]);
                RoleBLL roleBLL = new RoleBLL();
                var role = roleBLL.GetData(roleId);
                if (role == null)
                {
                    tipsInfo.State = 0;
                    tipsInfo.Msg = "角色不存在!";
                }
            }
        }
        /// <summary>
        /// 删除指定Id的记录
        /// </summary>
        /// <param name="id"></param>
        public TipsInfo Delete(int id)
        {
            TipsInfo tipsInfo = new TipsInfo();
            // The uid is read from the row with this id, but DeleteUid then removes every row with
            // that uid. A missing row or a uid of 0 takes the failure branch.
            int uid = StringHelper.Format<int>(_DbContext.GetField(_Table, "uid", "id=" + id));
            if (uid > 0)
            {
                DeleteUid(uid);
            }
            else
            {
                tipsInfo.State = 0;
                tipsInfo.Msg = "删除失败，记录不存在！";
            }
            return tipsInfo;
        }
        public void DeleteUid(int uid)
        {
            if (uid > 0)
            {
                _DbContext.Delete(_Table, "uid=" + uid);
                // Clears the cached table right after the delete so cached lookups such as
                // IsExists and GetData stop returning the removed admin.
                _DbContext.RemoveCache(_Table);

                //同时删除权限
                AdminInfoPermissionsBLL adminInfoPermissionsBLL = new AdminInfoPermissionsBLL(null);
                adminInfoPermissionsBLL.DeleteByUid(uid);

                //同时删除在线管理员
                LoginingUserBLL loginingUserBLL = new LoginingUserBLL();
                loginingUserBLL.UpdateData(uid);
            }
        }
        public void DeleteByRoleId(int roleId)
        {
            // ToList reads every matching uid before the loop starts deleting rows.
            var uids = _DbContext.Query(_Table, "uid", "roleId=" + roleId).ToList();
            foreach (dynamic admin in uids)
            {
                // Goes through DeleteUid so each admin's permissions and online-user records are
                // handled too.
                this.DeleteUid(admin.Uid);
            }
        }
        public int GetDefaultSiteId(int uid)
        {
            // Stays 0 when the uid has no admin record.
            int defaultSiteId = 0;
            var admin = _DbContext.CacheQuery(_Table, c => c.Uid == uid).FirstOrDefault();
            if (admin != null)
            {
                defaultSiteId = admin.DefaultSiteId;
            }
            return defaultSiteId;
        }
        public string GetSiteIds(int uid, bool cache = false)
        {
            string siteIds = null;
            bool isSuperAdmin = false;
            dynamic admin;
            // With cache true the row comes from the cached table; otherwise only roleId and
            // siteIds are read straight from the database.
            if (cache)
            {
                admin = _DbContext.CacheQuery(_Table, c => c.Uid == uid).FirstOrDefault();
            }
            else
            {
                admin = _DbContext.QueryFirst(_Table, "roleId,siteIds", "uid=" + uid);
            }
            if (admin != null)
            {
                RoleBLL roleBLL = new RoleBLL();
                isSuperAdmin = roleBLL.IsSuperAdmin(admin.RoleId);
                siteIds = admin.SiteIds;
            }
            // A super admin gets "0" whatever is stored. Others get the stored string, e.g.
            // ",2,5,", or null when no admin row exists.
            if (isSuperAdmin)
            {
                return "0";
            }
            else
            {
                return siteIds;
            }
        }
        public string GetMemberGroupIds(int uid)
        {
            string memberGroupIds = null;
            bool isSuperAdmin = false;
            var admin = _DbContext.CacheQuery(_Table, c => c.Uid == uid).FirstOrDefault();
            if (admin != null)
            {
                RoleBLL roleBLL = new RoleBLL();
                isSuperAdmin = roleBLL.IsSuperAdmin(admin.RoleId);
                memberGroupIds = admin.MemberGroupIds;
            }
            // A super admin gets "" whatever is stored. Others get the stored value, or null when
            // no admin row exists.
            if (isSuperAdmin)
            {
                return "";
            }
            else
            {
                return memberGroupIds;
            }
        }
        public object GetData(int uid)
        {
            return _DbContext.CacheQuery(_Table, c => c.Uid == uid).FirstOrDefault();
        }
        public bool IsExists(int uid)
        {
            dynamic data = GetData(uid);
            return data != null;
        }
        public bool IsSuperAdmin(int uid)
        {
            var admin = _DbContext.CacheQuery(_Table, c => c.Uid == uid).FirstOrDefault();
            // With no admin record, role id 0 is passed on, so the result depends on how RoleBLL
            // treats role 0.
            int roleId = 0;
            if (admin != null)
            {
                roleId = admin.RoleId;
            }
            RoleBLL roleBLL = new RoleBLL();
            return roleBLL.IsSuperAdmin(roleId);
        }
        public bool HasPermissions(int uid, int siteId)
        {
            // Checked before the site lookup, so a super admin passes even for a site id that does
            // not exist.
            if (IsSuperAdmin(uid))
            {
                return true;
            }
            else
            {
                if (_DbContext.GetField("pa_site", "id", "id=" + siteId) == null)
                {
                    //站点不存在权限检查还有意义吗？
                    return false;
                }
                else
                {
                    object siteIdsValue = _DbContext.GetField(_Table, "siteIds", "uid=" + uid);
                    // No siteIds value for this uid means no access.
                    if (siteIdsValue == null)
                    {
                        return false;
                    }
                    string siteIds = siteIdsValue.ToString();
                    // An empty list grants all sites; Add stores "" when no sites were chosen.
                    if (string.IsNullOrEmpty(siteIds))
                    {
                        return true;
                    }
                    else
                    {
                        // Compares whole items, so ",2,15," splits to "", "2", "15", "" and site
                        // 15 matches but site 5 does not.
                        string[] sites = siteIds.Split(',');
                        if (sites.Contains(siteId.ToString()))
                        {
                            return true;
                        }
                        else
                        {
                            return false;
                        }
                    }
                }
            } 
        }

        /// <summary>
        /// 新增超级管理员
        /// </summary>
        /// <param name="usernName"></param>
        /// <param name="deleteSameUserNameRole"></param>
        public void AddSuperAdmin(string usernName, bool deleteSameUserNameRole = false)
        {
            MemberBLL memberBLL = new MemberBLL();
            var member = memberBLL.GetData(usernName);
            // When the username has no member record, nothing is written.
            if (member != null)
            {
                RoleBLL roleBLL = new RoleBLL();
                int roleId = roleBLL.SuperAdminRoleId();

                int uid = member.Id;
                if (deleteSameUserNameRole)
                {
                    // Removes any existing admin rows for this uid first, so the new super-admin
                    // row does not sit beside an older one.
                    _DbContext.SetDbParamter("@uid", uid);
                    _DbContext.Delete("pa_admin", "uid=@uid");
                }

                DbKeyValueList kvdata = new DbKeyValueList();
                kvdata.Add("uid", uid);
                kvdata.Add("username", member.Username);
                kvdata.Add("remark", "初始管理员");
                kvdata.Add("roleId", roleId);
                // The new super admin's default site is fixed at 1.
                kvdata.Add("defaultSiteId", 1);
                _DbContext.Insert(_Table, kvdata, true);
            }
        }

        public TipsInfo Add(NameValueCollection form)
        {
            string uids = form["uids"];
            int defaultSiteId = StringHelper.Format<int>(form["defaultSiteId"]);

            //此处不能赋null值
            string siteIds = form["siteIds"];
            string memberGroupIds = form["memberGroupIds"];
            // A missing value becomes "", so the column is never written as null.
            if (string.IsNullOrEmpty(memberGroupIds))
            {
                memberGroupIds = "";
            }
            //如果没选择siteids，赋值空，不是选择全部站点
            if (!string.IsNullOrEmpty(siteIds))
            {
                // Wraps the list in commas, e.g. "2,5" becomes ",2,5,", and stores it back into
                // the form as well.
                siteIds = "," + siteIds + ",";
                form["siteIds"] = siteIds;
            }
            else
            {
                // Empty here means all sites in HasPermissions, not none.
                siteIds = "";
            }

            string roleId = form["roleId"];

            string[] uidArray = uids.Split(',');
            MemberBLL memberBLL = new MemberBLL();
            foreach (string uidStr in uidArray)
            {
                // Entries that format to 0 are skipped. Negative ids also add nothing, because
                // their username stays null.
                int uid = StringHelper.Format<int>(uidStr);
                if (uid != 0)
                {
                    string username = null;
                    if (uid > 0)
                    {
                        username = memberBLL.GetUserName(uid);
                    }
                    // Members with no username and uids that are already admins are skipped
                    // without any message.
                    if (username != null && !IsExists(uid))
                    {
                        DbKeyValueList kvdata = new DbKeyValueList();
                        kvdata.Add("uid", uid);
                        kvdata.Add("username", username);
                        kvdata.Add("remark", form["remark"]);
                        kvdata.Add("roleId", roleId);
                        kvdata.Add("siteIds", siteIds);
                        kvdata.Add("MemberGroupIds", memberGroupIds);
                        kvdata.Add("defaultSiteId", defaultSiteId);
                        _DbContext.Insert(_Table, kvdata, true);
                    }
                }
            }

            // The result is always a new TipsInfo, whether or not any row was inserted.
            return new TipsInfo();
        }
    }
}
