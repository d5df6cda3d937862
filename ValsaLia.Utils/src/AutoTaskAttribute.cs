using System;

namespace ValsaLia.Utils
{
    /// <summary>
    /// 标记由定时任务（AutoTaskTimer）按 SystemConfig.AutoTaskInterval 周期调用的公共静态方法
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false, Inherited = false)]
    public class AutoTaskAttribute : Attribute
    {
    }
}
