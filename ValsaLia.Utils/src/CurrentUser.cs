using System;

namespace ValsaLia.Utils
{
    /// <summary>
    /// 当前登录用户
    /// </summary>
    [Serializable]
    public class CurrentUser
    {
        /// <summary>
        /// 用户Id
        /// </summary>
        public int Uid { get; set; }
        /// <summary>
        /// 定义当前用户名称
        /// </summary>
        public string UserName { get; set; } = "";

        /// <summary>
        /// 定义当前昵称
        /// </summary>
        public string NickName { get; set; } = "";
        /// <summary>
        /// 定义会员头像
        /// </summary>
        public string Avatar { get; set; } = "";

        /// <summary>
        /// 定义会员组织机构ID
        /// </summary>
        public int MemberGroupId { get; set; }

        /// <summary>
        /// 定义员工部门ID
        /// </summary>
        public int DepartmentId { get; set; }
        /// <summary>
        /// 部门名称
        /// </summary>
        public string DepartmentName { get; set; }

        /// <summary>
        /// 是否超级管理员(默认不是)
        /// </summary>
        public bool IsSuperAdmin { get; set; }

        /// <summary>
        /// 是否管理员(默认不是)
        /// </summary>
        public bool IsAdministrator { get; set; }
        /// <summary>
        /// 定义角色ID(多个用,分隔)
        /// </summary>
        public string RoleIds { get; set; }
        /// <summary>
        /// 邮箱
        /// </summary>
        public string Email { get; set; }
        /// <summary>
        /// 手机号
        /// </summary>
        public string Mobile { get; set; }
        /// <summary>
        /// userToken
        /// </summary>
        public string UserToken { get; set; }
    }
}
