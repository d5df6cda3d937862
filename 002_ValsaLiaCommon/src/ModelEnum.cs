namespace ValsaLia.Common
{
    /// <summary>
    /// 来源枚举
    /// </summary>
    public enum FromEnum
    {
        /// <summary>
        /// Values are spaced apart (0, 1, 10, 100), so code must use the named members, not assume
        /// consecutive numbers.
        /// </summary>
        Admin = 0,
        Member = 1,
        Guest = 10,
        Unlimited = 100
    }
    /// <summary>
    /// 数据表类型
    /// </summary>
    public enum TableTypeEnum
    {
        /// <summary>
        /// 系统顶层表
        /// </summary>
        EntityTable = 0,
        /// <summary>
        /// 自定义信息表
        /// </summary>
        CustomInfoTable = 1,
        /// <summary>
        /// 自定义辅表
        /// </summary>
        CustomSubTable = 2,
        /// <summary>
        /// Category table kind; the values run in order from 0 to 5.
        /// </summary>
        CustomCategoryTable = 3,
        /// <summary>
        /// 自定义图集本
        /// </summary>
        CustomAttachmentTable = 4,
        /// <summary>
        /// 自定义扩展功能表
        /// </summary>
        CustomExpandTable = 5
    }
    /// <summary>
    /// 菜单权限类型
    /// </summary>
    public enum MenuPermissionType
    {
        /// <summary>
        /// 角色
        /// </summary>
        role = 1,
        /// <summary>
        /// 会员组权限
        /// </summary>
        memberGroup = 2
    }
    /// <summary>
    /// 信息权限类型
    /// </summary>
    public enum InformationPermissionType
    {
        /// <summary>
        /// Numbering starts at 1, so a default of 0 matches no member.
        /// </summary>
        administrator = 1,
        department = 2,
        memberGroup = 3
    }
    /// <summary>
    /// 密码找回操作
    /// </summary>
    public enum FindPasswordActEnum
    {
        /// <summary>
        /// Steps of password recovery, starting at 1.
        /// </summary>
        Confirm = 1,
        ModifyPassword = 2
    }
    /// <summary>
    /// 远程附件类型
    /// </summary>
    public enum RemoteAttachmentTypeEnum
    {/// <summary>
     /// 本地
     /// </summary>
        None = 0,
        /// <summary>
        /// FTP
        /// </summary>
        Ftp = 1,
        /// <summary>
        /// 阿里云OSS
        /// </summary>
        AliyunOSS = 2,
        /// <summary>
        /// 七牛OSS
        /// </summary>
        QiniuOSS = 10
    }
}
