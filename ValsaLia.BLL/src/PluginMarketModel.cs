/*
 * Plain data holder for one application listed in the plugin market.
 */
namespace ValsaLia.BLL
{
    /// <summary>
    /// 插件市场应用信息类
    /// </summary>
    public class PluginMarketModel
    {
        public int Id { get; set; }
        public string Title { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string Thumbnail { get; set; }
        public string Price { get; set; }
        public string Url { get; set; }
        /// <summary>
        /// Installed flag held as a byte rather than a bool.
        /// </summary>
        public byte IsInstalled { get; set; }
    }
}
