namespace ValsaLia.Web
{
    /// <summary>
    /// 插件入口：插件程序集中实现此接口的类在加载时实例化
    /// </summary>
    public interface IPlugin
    {
        /// <summary>
        /// 插件名（/AppPlugins 下的目录名）
        /// </summary>
        string Name { get; }

        /// <summary>
        /// 安装或启用时调用
        /// </summary>
        void Initialize();

        /// <summary>
        /// 卸载时调用
        /// </summary>
        void Unload();
    }
}
