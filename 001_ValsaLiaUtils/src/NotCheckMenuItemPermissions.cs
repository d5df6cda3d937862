using System;

namespace ValsaLia.Utils
{
    /// <summary>
    /// 标记此属性以跳过菜单权限检验
    /// </summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
    public class NotCheckMenuItemPermissions : Attribute
    {
        public NotCheckMenuItemPermissions() { }
    }
}
