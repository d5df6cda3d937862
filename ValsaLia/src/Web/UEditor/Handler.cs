using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using ValsaLia.Utils;

namespace UEditor
{
    /// <summary>
    /// UEditor 服务端动作基类：每个 action 一个子类，Process 把结果以 JSON（或 JSONP）写入响应
    /// </summary>
    public abstract class Handler
    {
        protected Handler(HttpContext context)
        {
            Context = context;
            Request = context.Request;
            Response = context.Response;
        }

        public HttpContext Context { get; private set; }

        public HttpRequest Request { get; private set; }

        public HttpResponse Response { get; private set; }

        /// <summary>
        /// 错误信息（NoPermissionHandler 以它作为返回的 state）
        /// </summary>
        public string ErrorMsg { get; set; }

        /// <summary>
        /// 处理请求并写出响应
        /// </summary>
        public abstract void Process();

        /// <summary>
        /// 输出 JSON；请求带合法的 callback 参数时输出 JSONP
        /// </summary>
        protected void WriteJson(object data)
        {
            string json = JsonHelper.JsonParse(data);
            string callback = Request["callback"];
            Response.ContentEncoding = Encoding.UTF8;
            if (!string.IsNullOrEmpty(callback) && Regex.IsMatch(callback, @"^[A-Za-z_$][\w$.]*$"))
            {
                Response.ContentType = "application/javascript";
                Response.Write(string.Format("{0}({1});", callback, json));
            }
            else
            {
                Response.ContentType = "text/plain";
                Response.Write(json);
            }
        }

        /// <summary>
        /// 只输出一个 state（错误提示）
        /// </summary>
        protected void WriteState(string state)
        {
            WriteJson(new { state = state });
        }
    }
}
