/*
 * Declares three marker attributes with no data that can go once on a class or method and are
 * inherited. Code that reads them keys on their presence alone: one skips the menu permission
 * check, and the other two ask for back-office or member login.
 */
using System;

namespace ValsaLia.Utils
{
    /// <summary>
    /// 标记此属性以跳过菜单权限检验
    /// </summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
    public class NotCheckMenuItemPermissionsAttribute : Attribute
    {
        public NotCheckMenuItemPermissionsAttribute() { }
    }

    /// <summary>
    /// 需要后台登录和菜单权限（UserPermissionFilter 检查）
    /// </summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
    public class AdminPermissionAttribute : Attribute
    {
    }

    /// <summary>
    /// 需要会员登录和菜单权限（UserPermissionFilter 检查）
    /// </summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
    public class MemberPermissionAttribute : Attribute
    {
    }
}
