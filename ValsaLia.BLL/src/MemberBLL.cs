using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using ValsaLia.Common;
using ValsaLia.Utils;
using ValsaLia.Utils.ORM;

namespace ValsaLia.BLL
{
    /// <summary>
    /// 会员（pa_member）
    /// </summary>
    public class MemberBLL
    {
        private DataBaseContext _DbContext;
        private string _Table;
        public MemberBLL(DataBaseContext dbContext = null)
        {
            _Table = "pa_member";
            _DbContext = dbContext ?? DbHelper.DbContext();
        }

        /// <summary>
        /// 按用户名取会员数据
        /// </summary>
        public dynamic GetData(string username)
        {
            _DbContext.AddDbParamter("username", username);
            return QueryToDynamic.QueryFirst(_DbContext, _Table, "*", "username=@username");
        }

        /// <summary>
        /// 按 id 取会员数据的指定字段
        /// </summary>
        public dynamic GetData(int uid, string fields = "*")
        {
            _DbContext.AddDbParamter("uid", uid);
            return QueryToDynamic.QueryFirst(_DbContext, _Table, fields, "id=@uid");
        }

        public int GetUid(string username)
        {
            return GetData(username)?.Id ?? 0;
        }

        public string GetUserName(int uid)
        {
            return GetData(uid, "username")?.Username;
        }

        public string GetAvatar(int uid)
        {
            return GetData(uid, "avatar")?.Avatar;
        }

        public bool IsExists(string username)
        {
            return DbDataBasicMethod.IsExists(_DbContext, _Table, "username", username);
        }

        /// <summary>
        /// 会员 id 与密码（明文，按 MD5 比较）是否匹配
        /// </summary>
        public bool IsExists(int uid, string password)
        {
            _DbContext.AddDbParamter("password", EncryptHelper.MD5(password ?? ""));
            return DbDataBasicMethod.IsExists(_DbContext, _Table, "id", uid, "password=@password");
        }

        /// <summary>
        /// 登录用户信息：会员数据，加上管理员身份（pa_administrator）
        /// </summary>
        public CurrentUser GetUser(int uid)
        {
            dynamic member = GetData(uid);
            if (member == null)
            {
                return null;
            }
            var user = new CurrentUser
            {
                Uid = member.Id,
                UserName = member.Username,
                NickName = member.NickName,
                Avatar = member.Avatar,
                MemberGroupId = member.MemberGroupId,
                DepartmentId = member.DepartmentId,
                Email = member.Email,
                Mobile = member.Mobile,
                RoleIds = ""
            };
            dynamic administrator = new AdministratorBLL(_DbContext).GetDataByUid(uid);
            if (administrator != null)
            {
                user.IsAdministrator = true;
                user.IsSuperAdmin = administrator.IsSuperAdmin == 1;
                user.RoleIds = administrator.RoleIds ?? "";
            }
            return user;
        }

        public CurrentUser GetUser(string username)
        {
            int uid = GetUid(username);
            return uid > 0 ? GetUser(uid) : null;
        }

        /// <summary>
        /// ids（以“,”隔开）对应会员的选项：值为 id，文字为用户名
        /// </summary>
        public IEnumerable<OptionsItem> GetSelectedOptions(string ids)
        {
            ids = StringHelper.Unique<int>(ids);
            if (string.IsNullOrEmpty(ids))
            {
                return new List<OptionsItem>();
            }
            return QueryToDynamic.Query(_DbContext, _Table, "[id],[username]", "id in(" + ids + ")")
                .Select(c => new OptionsItem { value = c.Id, label = c.Username }).ToList();
        }

        /// <summary>
        /// 表单中 uid 对应的会员，没有时为游客
        /// </summary>
        public CurrentUser GetUser(NameValueCollection form)
        {
            int uid = StringHelper.Format<int>(form["uid"]);
            return (uid > 0 ? GetUser(uid) : null) ?? new CurrentUser();
        }

        /// <summary>
        /// 修改密码（明文，保存 MD5）
        /// </summary>
        public void ModifyPassword(string password, int uid)
        {
            _DbContext.AddDbParamter("uid", uid);
            DbDataBasicMethod.Update(_DbContext, _Table, "password", EncryptHelper.MD5(password), "id=@uid");
        }

        /// <summary>
        /// 绑定邮箱（已验证）
        /// </summary>
        public void BindEmail(string email, int uid)
        {
            Bind("email", email, uid);
            new LoginingUserBLL(_DbContext).UpdateEmail(email, uid);
        }

        /// <summary>
        /// 绑定手机（已验证）
        /// </summary>
        public void BindMobile(string mobile, int uid)
        {
            Bind("mobile", mobile, uid);
            new LoginingUserBLL(_DbContext).UpdateMobile(mobile, uid);
        }

        // Saves the field's value and marks it verified ({field}State = 1).
        private void Bind(string field, string value, int uid)
        {
            var data = new DbKeyValueList();
            data.Add(field, value);
            data.Add(field + "State", 1);
            _DbContext.AddDbParamter("uid", uid);
            DbDataBasicMethod.Update(_DbContext, _Table, data, "id=@uid");
        }

        /// <summary>
        /// 把一个会员组的会员移到另一个会员组
        /// </summary>
        public void UpdateMemberGroupId(int memberGroupId, int newMemberGroupId)
        {
            _DbContext.AddDbParamter("oldMemberGroupId", memberGroupId);
            DbDataBasicMethod.Update(_DbContext, _Table, "memberGroupId", newMemberGroupId, "memberGroupId=@oldMemberGroupId");
        }
    }
}
