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
        Unlimited = 100,
        // Other names the code uses for the same sources
        admin = Admin, Publisher = Admin, Manage = Admin, ManageList = Admin, Mvc = Admin, E_ADMINISTRATOR = Admin, Super = Admin,
        adminpage = Admin, Custom = Admin, After = Admin,
        member = Member, MEMBER = Member, User = Member, FrontUser = Member, BackEnd = Member, PlatformWeb = Member,
        AjaxInformation = Member, PC = Member, ResetPassword = Member, _Form_ = Member,
        Anonymous = Guest, Anonymity = Guest, AnonymousPublish = Guest, Visitor = Guest, E = Guest, None = Guest, none = Guest,
        normal = Guest, info = Guest, WebApi = Guest,
        All = Unlimited, ColumnInfoPopup = Unlimited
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
        CustomExpandTable = 5,
        // Other names the code uses for the same kinds
        SystemTable = EntityTable, Normal = EntityTable, TempTable = EntityTable, Content = EntityTable, TextTable = EntityTable,
        Administrator = EntityTable, SubRelativeTable = EntityTable, list = EntityTable, 普通表 = EntityTable,
        InfoTable = CustomInfoTable, Information = CustomInfoTable, Article = CustomInfoTable, Info = CustomInfoTable, info = CustomInfoTable,
        InfoData = CustomInfoTable, InfoKind = CustomInfoTable, INFO_TABLE = CustomInfoTable, DataTable = CustomInfoTable, Data = CustomInfoTable,
        ContentTable = CustomInfoTable, Channle = CustomInfoTable, CustomApp = CustomInfoTable,
        信息表 = CustomInfoTable, 自定义表单 = CustomInfoTable, 表单软件 = CustomInfoTable, 部件 = CustomInfoTable,
        SubTable = CustomSubTable, Subtable = CustomSubTable, Sub = CustomSubTable, sub = CustomSubTable, List = CustomSubTable, Html = CustomSubTable,
        子表 = CustomSubTable, 子数据管理 = CustomSubTable,
        CategoryTable = CustomCategoryTable, Category = CustomCategoryTable, category = CustomCategoryTable, CateAppend = CustomCategoryTable, TreeData = CustomCategoryTable,
        AttachmentTable = CustomAttachmentTable, Attachment = CustomAttachmentTable,
        Expand = CustomExpandTable, Custom = CustomExpandTable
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
        memberGroup = 2,
        // Other names the code uses for the same kinds
        AdminRole = role, Admin = role, AdminMenu = role, OnlyAdmin = role, 后台权限 = role, 后台菜单 = role,
        MemberGroup = memberGroup, Member = memberGroup, MemberGroupMenuPermission = memberGroup, OnlyMember = memberGroup,
        UserMenu = memberGroup, 会员组 = memberGroup, 前台权限 = memberGroup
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
        memberGroup = 3,
        // Other names the code uses for the same kinds: an administrator's own permission (with the
        // department as fallback), a department's (with the member group as fallback), a member group's
        Administrator = administrator, AdministratorUser = administrator, User = administrator, Admin = administrator,
        perColumn = administrator, Class = administrator, Query = administrator, List = administrator, Manage = administrator,
        Enter = administrator,
        Department = department, DepartMent = department, perVisitContent = department, Table = department, Examine = department,
        MemberGroup = memberGroup, MemberGroupInfoPermission = memberGroup, 会员中心 = memberGroup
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
        ModifyPassword = 2,
        FindAccount = Confirm, 验证身份 = Confirm,
        ModifyPasswords = ModifyPassword, 修改密码 = ModifyPassword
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
        QiniuOSS = 10,
        /// <summary>
        /// S3协议
        /// </summary>
        S3Protocol = 3,
        /// <summary>
        /// 不使用远程附件（本地）
        /// </summary>
        NoRemote = None,
        Local = None
    }
}
