namespace ValsaLia.Common
{
    /// <summary>
    /// 日志类型定义
    /// </summary>
    public enum LogTypeEnum
    {
        /// <summary>
        /// 系统操作日志
        /// </summary>
        ApplicationLog = 0,
        /// <summary>
        /// 错误日志
        /// </summary>
        ErrorLog = 1,
        /// <summary>
        /// 自动任务日志
        /// </summary>
        AutotaskLog = 2,
        /// <summary>
        /// 监控日志
        /// </summary>
        AdminerLog = 3,
        /// <summary>
        /// 会员日志
        /// </summary>
        MemberLog = 4,
        /// <summary>
        /// 管理员登录日志
        /// </summary>
        AdminLoginLog = 5,
        /// <summary>
        /// 会员登录日志
        /// </summary>
        MemberLoginLog = 6,
        /// <summary>
        /// 远程API日志
        /// </summary>
        ApiLog = 10,

        /// <summary>
        /// 升级日志
        /// </summary>
        UpgradeLog = 11,

        /// <summary>
        /// 其他类型日志
        /// </summary>
        ElseLog = 100
    }
}
