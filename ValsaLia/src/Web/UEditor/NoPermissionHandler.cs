using System.Web;

namespace UEditor
{
    /// <summary>
    /// 权限不足：以 ErrorMsg 作为 state 返回
    /// </summary>
    public class NoPermissionHandler : Handler
    {
        public NoPermissionHandler(HttpContext context) : base(context) { }

        public override void Process()
        {
            WriteState(string.IsNullOrEmpty(ErrorMsg) ? "对不起，权限不足！" : ErrorMsg);
        }
    }
}
