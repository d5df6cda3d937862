/*
 * Runs before each action of a marked class or method. Unless the InstallEnabled app setting is
 * empty or exactly "true", it returns the NoEnabled view instead.
 */
using System.Web.Mvc;
using System.Configuration;

namespace ValsaLia.Web.Install.Controllers.Filter
{
    /// <summary>
    /// 安装模块过滤器
    /// </summary>
    [System.AttributeUsage(System.AttributeTargets.Class | System.AttributeTargets.Method, Inherited = true)]
    public class InstallAttribute : ActionFilterAttribute
    {
        public override void OnActionExecuting(ActionExecutingContext filterContext)
        {
            string installEnabled = ConfigurationManager.AppSettings["InstallEnabled"].Trim();
            if (installEnabled == "" || installEnabled == "true")
            {
            }
            else
            {
                // Setting Result here means the action never runs. The comparison above is
                // case-sensitive, so "True" also blocks.
                filterContext.Result = new ViewResult { ViewName = "NoEnabled" };
            }
        }
    }
}
