using System.Web;

namespace UEditor
{
    /// <summary>
    /// action=config：返回编辑器配置
    /// </summary>
    public class ConfigHandler : Handler
    {
        private UeditorConfig _Config;

        public ConfigHandler(HttpContext context, UeditorConfig config) : base(context)
        {
            _Config = config;
        }

        public override void Process()
        {
            WriteJson(_Config.Items);
        }
    }
}
