/*
 * Configures the MVC application at start-up and adds a few per-request hooks. It replaces the
 * view engines with a custom Razor engine and adds a "Mobile" display mode, then branches on the
 * stored site state. A site that is not installed gets only the installation routes and filter. An
 * installed site must have a working database connection and its required tables, or start-up
 * throws; after that, plugins, the controller factory, filters, routes, the timer, API method info
 * and global filter settings are set up in sequence. Output caching can be split by device,
 * version headers are stripped from responses, and both start and end of the process are logged.
 */
using ValsaLia.Utils;
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;
using System.Web.WebPages;
using ValsaLia.BLL;
using ValsaLia.Common;
using Newtonsoft.Json;

namespace ValsaLia.Web
{
    public class MvcApplication : System.Web.HttpApplication
    {
        protected void Application_Start()
        {
            //删除默认的WebForm引擎
            ViewEngines.Engines.Clear();
            //使用Razor视图引擎
            ViewEngines.Engines.Add(new CustomRazorViewEngine());
            // Inserting at index 0 puts the mobile mode ahead of the default one, so a browser
            // that reports itself as mobile, including an overridden browser, gets the views with
            // the ".Mobile" suffix first.
            DisplayModeProvider.Instance.Modes.Insert(0, new DefaultDisplayMode("Mobile")
            {
                ContextCondition = (context => context.GetOverriddenBrowser().IsMobileDevice)
            });

            WebSiteState siteState = WebSiteState.GetWebSiteState();
            if (!siteState.HasInstalled)
            {
                // Only the installation routes and filter are registered in this branch, so none
                // of the normal routes, plugins or timers exist in this process.
                InitializationConfig.RegisterRoutes(RouteTable.Routes);
                GlobalFilters.Filters.Add(new InitializationFilterConfig());
            }
            else
            {
                //如果数据库连接连接失败
                if (!siteState.ConnnectionEnabled)
                {
                    // An exception thrown from Application_Start stops start-up, so the site
                    // serves no requests until the connection works.
                    throw new Exception("对不起，数据库连接失败，程序已经终止启动!");
                }
                //如果数据库缺少表
                if (!siteState.HasTable)
                {
                    throw new Exception("对不起，数据库中缺失必要的数据表!");
                }
                //初始化插件
                PluginManager.Initialize();
                //注册控制器
                ControllerBuilder.Current.SetControllerFactory(new CustomControllerFactory());
                //注册全局Filter
                FilterConfig.RegisterGlobalFilters(GlobalFilters.Filters);
                //注册路由
                RouteConfig.RegisterRoutes(RouteTable.Routes);
                //开启定时器
                AutoTaskTimer.Initialize();
                //初始化ApiMethod信息
                ApiAdminBLL.InitApiMethod();
                //初始化GlobalFilter信息，从数据库获取所有属性设置后注入
                GloabalActionFilterConfig.InitGlobalFilterMethod();
                // This is logged only on the installed path, after every start-up step has
                // succeeded.
                LogHelper.SaveLog(WebLogTypeEnum.Web, "触发Application_Start方法，进程重新启动");
            }
        }

        /// <summary>
        /// Gives the output cache its key when VaryByCustom is "Device", so a page has at most two
        /// cached copies, "pc" and "mobile". This reads Request.Browser directly rather than the
        /// overridden browser used by the display mode.
        /// </summary>
        public override string GetVaryByCustomString(HttpContext context, string custom)
        {
            if (string.Equals(custom, "Device", StringComparison.OrdinalIgnoreCase))
            {
                if (!context.Request.Browser.IsMobileDevice)
                {
                    return "pc";
                }
                else
                {
                    return "mobile";
                }
            }
            else
            {
                // Any other custom string falls back to the base behaviour.
                return base.GetVaryByCustomString(context, custom);
            }

        }
        /// <summary>
        /// 隐藏IIS版本
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void Application_PreSendRequestHeaders(object sender, EventArgs e)
        {
            // The sender is the application raising the event, and it is checked for null before
            // any header is touched.
            HttpApplication app = sender as HttpApplication;
            if (app != null && app.Context != null)
            {
                app.Context.Response.Headers.Remove("Server");
                app.Context.Response.Headers.Remove("X-AspNet-Version");
                app.Context.Response.Headers.Remove("X-AspNetMvc-Version");
            }
        }

        protected void Application_End()
        {
            LogHelper.SaveLog(WebLogTypeEnum.Web, "触发Application_End方法，进程终止");
        }
    }
}
