using System;

namespace ValsaLia.Utils
{
    /// <summary>
    /// 全局动作过滤器特性 由于过滤器加载优先级问题 为避免注册时需要区分顺序，所以统一写特性标记,尽量别重复
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
    public class GlobalActionFilterAttribute : Attribute
    {
        /// <summary>
        /// 监视方法
        /// </summary>
        public virtual string[] WatcherActions { get; set; }

        /// <summary>
        /// 请求方式类型
        /// </summary>
        public virtual string[] RequestTypes { get; set; }

        /// <summary>
        /// 路由参数
        /// </summary>
        public virtual string[] RouteValues { get; set; }

        /// <summary>
        /// 区域
        /// </summary>
        public virtual string[] Areas { get; set; }

        /// <summary>
        /// 全局动作过滤器
        /// </summary>
        /// <param name="watcherActions">监视方法</param>
        /// <param name="requestTypes">请求方式类型</param>
        /// <param name="routeValues">路由方法</param>
        /// <param name="areas">区域 null：所有区域 string.Empty：默认区域 其他：指定区域</param>
        public GlobalActionFilterAttribute(string[] watcherActions = null, string[] requestTypes = null, string[] routeValues = null, string[] areas = null)
        {
            // Null arrays are stored as given. Per the areas note, null means all areas and an
            // empty string means the default area.
            this.WatcherActions = watcherActions;
            this.RequestTypes = requestTypes;
            this.RouteValues = routeValues;
            this.Areas = areas;
        }
    }
}
