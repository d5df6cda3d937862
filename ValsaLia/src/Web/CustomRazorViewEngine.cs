/*
 * Picks where Razor views and partial views are searched for on each request, and tags the route
 * with an "area" data token so the base engine caches lookups separately per site, plugin or root
 * directory. The search paths come from fixed path templates whose placeholders are filled from
 * route values and the ViewBag. FindView and FindPartialView rewrite the engine's shared
 * location-format properties under one lock. They then call setCacheArea and the base lookup in
 * that order, so the base engine searches the paths just built. The constructor also hooks Razor
 * compilation so that views outside "/Areas/" are built with a reference to every plugin assembly,
 * collected once into a static list.
 */
using ValsaLia.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Web;
using System.Web.Mvc;
using System.Web.UI;
using System.Web.WebPages.Razor;

namespace ValsaLia.Web
{
    public class CustomRazorViewEngine : RazorViewEngine
    {
        /// <summary>
        /// {rootViewDirectory} and {classifyViewDirectory} are filled by this class, while {0}
        /// (view name) and {1} (controller name) are left for the base engine. This list serves
        /// both views and partials when the route has no siteTemplateDirectory.
        /// </summary>
        private string[] _ViewLocationFormats = new[] { 
                                                  "~/{rootViewDirectory}/Views/{classifyViewDirectory}/{1}/{0}.cshtml",
                                                  "~/{rootViewDirectory}/Views/Shared/{0}.cshtml",
                                                  "~/Views/Shared/{0}.cshtml"
                                                }; 
        /// <summary>
        /// Site-template view paths have no controller-name segment, so a template's views sit
        /// directly under its classify directory.
        /// </summary>
        private string[] _SiteViewLocationFormats = new[] { 
                                                  "~/{rootViewDirectory}/Views/{classifyViewDirectory}/{0}.cshtml",
                                                  "~/Views/Shared/{0}.cshtml"
                                                }; 
        /// <summary>
        /// For site templates, the template's Shared and Model folders are searched before the
        /// application-wide Shared folder; array order is search order.
        /// </summary>
        private string[] _SitePartialViewLocationFormats = new[] { 
                                                            "~/{rootViewDirectory}/Views/{classifyViewDirectory}/{0}.cshtml", 
                                                            "~/{rootViewDirectory}/Views/Shared/{0}.cshtml", 
                                                            "~/{rootViewDirectory}/Views/Model/{0}.cshtml",
                                                            "~/Views/Shared/{0}.cshtml"
                                                          }; 
        /// <summary>
        /// The location-format properties belong to this single engine instance and are reassigned
        /// on every call. Each rewrite-and-search therefore runs whole under this lock; otherwise
        /// one request could search paths built for another.
        /// </summary>
        private readonly object _LocationFormatsLock = new object();

        public CustomRazorViewEngine()
        {
            // Runs on every construction, so each instance adds one more handler to the static
            // CodeGenerationStarted event.
            TemplateReference();
        }

        public override ViewEngineResult FindPartialView(ControllerContext controllerContext, string partialViewName, bool useCache)
        {
            lock (_LocationFormatsLock)
            {
                FileExtensions = new[] { "cshtml" };

                // The mere presence of siteTemplateDirectory picks the site-template list; its
                // value is used later as the root directory.
                if (controllerContext.RouteData.Values.ContainsKey("siteTemplateDirectory"))
                {
                    PartialViewLocationFormats = UpdatePartialLocationFormats(controllerContext, _SitePartialViewLocationFormats);
                }
                else
                {
                    PartialViewLocationFormats = UpdatePartialLocationFormats(controllerContext, _ViewLocationFormats);
                }
                // Area formats get the same list because, once setCacheArea writes a non-empty
                // area token, the base engine searches the area formats instead of the plain ones.
                AreaPartialViewLocationFormats = PartialViewLocationFormats;
                //放入缓存区域
                setCacheArea(controllerContext, partialViewName, true);

                return base.FindPartialView(controllerContext, partialViewName, useCache);
            }
        }

        public override ViewEngineResult FindView(ControllerContext controllerContext, string viewName, string masterName, bool useCache)
        {
            lock (_LocationFormatsLock)
            {
                FileExtensions = new[] { "cshtml" };

                if (controllerContext.RouteData.Values.ContainsKey("siteTemplateDirectory"))
                {
                    ViewLocationFormats = UpdateLocationFormats(controllerContext, _SiteViewLocationFormats);
                }
                else
                {
                    ViewLocationFormats = UpdateLocationFormats(controllerContext, _ViewLocationFormats);
                }
                // Master, area and area-master lookups all reuse the view list, so a layout named
                // by masterName is searched in the same folders.
                MasterLocationFormats = ViewLocationFormats;
                AreaViewLocationFormats = ViewLocationFormats;
                AreaMasterLocationFormats = ViewLocationFormats;

                // Must run before base.FindView so the area token it adds is part of this lookup's
                // cache key.
                setCacheArea(controllerContext, viewName, false);
                
                return base.FindView(controllerContext, viewName, masterName, useCache);
            }
        }
        /// <summary>
        /// 设置试图输出输出缓存Area
        /// </summary>
        /// <param name="controllerContext"></param>
        /// <param name="viewName"></param>
        /// <param name="isPartial"></param>
        private void setCacheArea(ControllerContext controllerContext, string viewName, bool isPartial = false)
        {
            // Stays empty if none of the route keys below is present; an empty area is still
            // written as the token.
            string strArea = "";
            if (controllerContext.RouteData.Values.ContainsKey("area"))
            {
                strArea = controllerContext.RouteData.GetRequiredString("area");
                //模板统一门户
                if (strArea.Equals("E", StringComparison.OrdinalIgnoreCase))
                {
                    // Area "E" (in any case) is split per site: with ViewBag.SiteId converting to
                    // 12, the area becomes "12:E". A value that does not convert to above zero
                    // leaves the area as read from the route.
                    int siteCacheId = StringHelper.Format<int>(controllerContext.Controller.ViewBag.SiteId);
                    if (siteCacheId > 0)
                    {
                        strArea = siteCacheId.ToString() + ":E";
                    }
                }
            }
            //system下菜单插件子目录控制器
            else if (controllerContext.RouteData.Values.ContainsKey("pluginName"))
            {
                strArea = controllerContext.RouteData.GetRequiredString("pluginName");
            }
            //模板标签生成
            else if (controllerContext.RouteData.Values.ContainsKey("siteTemplateDirectory"))
            {
                // A partial rendered from a view carries the view's ViewBag, whose ViewFilePath
                // can differ from the controller's. Full views and non-view calls use the
                // controller's ViewBag. Both branches need a siteId route value.
                if (isPartial && controllerContext is ViewContext)
                {
                    ViewContext viewContext = (ViewContext)controllerContext;
                    strArea = controllerContext.RouteData.Values["siteId"].ToString() + ":" + viewContext.ViewBag.ViewFilePath;
                }
                else
                {
                    strArea = controllerContext.RouteData.Values["siteId"].ToString() + ":" + controllerContext.Controller.ViewBag.ViewFilePath;
                }
            }
            //Admin/Member/E 路由的视图根目录（同名控制器的视图分开缓存）
            else if (controllerContext.RouteData.Values.ContainsKey("rootViewDirectory"))
            {
                strArea = controllerContext.RouteData.GetRequiredString("rootViewDirectory");
            }

            // Only the first call for a given RouteData sets the token; later lookups on it keep
            // that area even if their own value would differ.
            if (!controllerContext.RouteData.DataTokens.ContainsKey("area"))
            {
                controllerContext.RouteData.DataTokens.Add("area", strArea);
            }
        }


        /// <summary>
        /// 根据控制器新的视图文件地址，模板区分网站
        /// </summary>
        /// <param name="controllerContext"></param>
        /// <param name="array"></param>
        /// <returns></returns>
        private string[] UpdateLocationFormats(ControllerContext controllerContext, string[] array)
        {
            // Works on a copy so the template fields keep their placeholders for later requests.
            string[] newLocations = new string[array.Length];
            array.CopyTo(newLocations, 0);

            string classifyViewDirectory = controllerContext.Controller.ViewBag.ClassifyViewDirectory;
            string rootDirectory = "";

            // A null directory becomes empty, which collapses that path segment (see the trace
            // below).
            if (string.IsNullOrEmpty(classifyViewDirectory))
            {
                classifyViewDirectory = "";
            }

            //插件控制器，路径使用插件plugin文件夹
            if (controllerContext.RouteData.Values.ContainsKey("pluginName"))
            {
                //可以强制分类目录到插件的其他目录
                if (controllerContext.RouteData.Values.ContainsKey("classifyViewDirectory"))
                {
                    // A plugin route may override the ViewBag's classify directory with a route
                    // value. The root is chosen by precedence: pluginName, then
                    // siteTemplateDirectory, then rootViewDirectory.
                    classifyViewDirectory = controllerContext.RouteData.GetRequiredString("classifyViewDirectory");
                }
                string pluginName = controllerContext.RouteData.GetRequiredString("pluginName");
                rootDirectory = "/AppPlugins/" + pluginName;
            }
            else if (controllerContext.RouteData.Values.ContainsKey("siteTemplateDirectory"))
            {
                rootDirectory = controllerContext.RouteData.GetRequiredString("siteTemplateDirectory");
            }
            else if (controllerContext.RouteData.Values.ContainsKey("rootViewDirectory"))
            {
                rootDirectory = controllerContext.RouteData.GetRequiredString("rootViewDirectory");
            }

            for (int i = 0; i < newLocations.Count(); i++)
            {
                // Example: pluginName "Blog" with an empty classify directory turns
                // "~/{rootViewDirectory}/Views/{classifyViewDirectory}/{1}/{0}.cshtml" into
                // "~//AppPlugins/Blog/Views//{1}/{0}.cshtml". The "//" replace then yields
                // "~/AppPlugins/Blog/Views/{1}/{0}.cshtml". With no matching route key the root is
                // empty, and "~//Views/..." likewise becomes "~/Views/...".
                newLocations[i] = newLocations[i].Replace("{classifyViewDirectory}", classifyViewDirectory).Replace("{rootViewDirectory}", rootDirectory).Replace("//", "/");
            }

            return newLocations;

        }
        /// <summary>
        /// 根据控制器新的视图文件地址，模板区分网站
        /// </summary>
        /// <param name="controllerContext"></param>
        /// <param name="array"></param>
        /// <returns></returns>
        private string[] UpdatePartialLocationFormats(ControllerContext controllerContext, string[] array)
        {
            string[] newLocations = new string[array.Length];
            array.CopyTo(newLocations, 0);

            ViewContext viewContext = controllerContext as ViewContext;
            if (viewContext == null)
            {
                // A partial lookup that does not come from a rendering view falls back to the
                // controller-based rules.
                return UpdateLocationFormats(controllerContext, array);
            }
            // Same steps as UpdateLocationFormats, except the classify directory comes from the
            // view's ViewBag, so a view can set it for the partials it renders.
            string classifyViewDirectory = viewContext.ViewBag.ClassifyViewDirectory;
            string rootDirectory = "";

            if (string.IsNullOrEmpty(classifyViewDirectory))
            {
                classifyViewDirectory = "";
            }

            //插件控制器，路径使用插件plugin文件夹
            if (viewContext.RouteData.Values.ContainsKey("pluginName"))
            {
                //可以强制分类目录到插件的其他目录
                if (viewContext.RouteData.Values.ContainsKey("classifyViewDirectory"))
                {
                    classifyViewDirectory = viewContext.RouteData.GetRequiredString("classifyViewDirectory");
                }
                string pluginName = viewContext.RouteData.GetRequiredString("pluginName");
                rootDirectory = "/AppPlugins/" + pluginName;
            }
            else if (viewContext.RouteData.Values.ContainsKey("siteTemplateDirectory"))
            {
                rootDirectory = viewContext.RouteData.GetRequiredString("siteTemplateDirectory");
            }
            else if (viewContext.RouteData.Values.ContainsKey("rootViewDirectory"))
            {
                rootDirectory = viewContext.RouteData.GetRequiredString("rootViewDirectory");
            }

            for (int i = 0; i < newLocations.Count(); i++)
            {
                newLocations[i] = newLocations[i].Replace("{classifyViewDirectory}", classifyViewDirectory).Replace("{rootViewDirectory}", rootDirectory).Replace("//", "/");
            }

            return newLocations;

        }

        #region 将所有插件都引用添加到编译程序集中
        /// <summary>
        /// 将Assembly添加到Razor引擎可见范围（如果不添加，会无法使用强类型模型而报错）,由于会调用 GetPlugins方法,无法在静态构造方法中调用
        /// </summary>
        private void TemplateReference()
        {
            // Razor raises this event before generating code for each view it compiles. The
            // handler adds the plugin assemblies so views can name plugin types, for example as
            // strongly typed models.
            RazorBuildProvider.CodeGenerationStarted += new EventHandler(
                (sender, e) =>
                {
                    RazorBuildProvider provider = (RazorBuildProvider)sender;
                    // Views whose virtual path starts with "/Areas/" compile without the plugin
                    // references.
                    if (provider.VirtualPath.StartsWith("/Areas/"))
                    {
                        return;
                    }

                    foreach (Assembly assembly in GetTemplateReference())
                    {
                        provider.AssemblyBuilder.AddAssemblyReference(assembly);
                    }
                }
                );
        }
        /// <summary>
        /// Shared by all instances and filled on first use; after that PluginManager.GetPlugins is
        /// not called again, so plugins that appear later are not added.
        /// </summary>
        private static List<Assembly> _TemplateReferenceList = null;
        /// <summary>
        /// 获取模板的Assembly
        /// </summary>
        /// <returns></returns>
        public IEnumerable<Assembly> GetTemplateReference()
        {
            if (_TemplateReferenceList == null)
            {
                List<Assembly> templateReferenceList = new List<Assembly>();

                IEnumerable<PluginDescriptor> plugins = PluginManager.GetPlugins();
                foreach (var item in plugins)
                {
                    templateReferenceList.Add(item.Assembly);
                }
                // Published only once filled, so a view compiling on another thread never sees a half-filled list.
                _TemplateReferenceList = templateReferenceList;
                return _TemplateReferenceList;
            }
            else
            {
                return _TemplateReferenceList;
            }
        }
        #endregion
    }
}
