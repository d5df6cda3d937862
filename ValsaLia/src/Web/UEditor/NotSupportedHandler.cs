using System.Web;

namespace UEditor
{
    /// <summary>
    /// 缺少或不支持的 action
    /// </summary>
    public class NotSupportedHandler : Handler
    {
        public NotSupportedHandler(HttpContext context) : base(context) { }

        public override void Process()
        {
            WriteState("action 参数为空或者 action 不被支持。");
        }
    }
}
