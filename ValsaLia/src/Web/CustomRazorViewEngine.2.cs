/*
 * Resolves Razor views and partial views from plugin, site-template or root directories chosen by
 * route values. It does this by rewriting the base engine's location format arrays on every
 * lookup. FindView and FindPartialView share one lock. Inside it they fill the {rootViewDirectory}
 * and {classifyViewDirectory} placeholders from route data and ViewBag and store the results in
 * the inherited format properties. They then add an "area" data token so the base lookup cache is
 * keyed per plugin or site, and hand off to RazorViewEngine. The constructor hooks Razor code
 * generation so compiled views outside /Areas/ reference the plugin assemblies, which are
 * collected once into a static list.
 */
using ValsaLia.BLL;
using ValsaLia.Web;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Web.Mvc;
using System.Web.WebPages.Razor;
using System.Web.WebPages.Razor.Configuration;
using System.Web;
using ValsaLia.Common;
using System.Web.Routing;
using ValsaLia.Utils;

namespace ValsaLia.Web
{
    public class CustomRazorViewEngine : RazorViewEngine
    {
        /// <summary>
        /// 视图编译时需要引用的插件程序集
        /// </summary>
        private static List<Assembly> _TemplateReferenceList = null;

        /// <summary>
        /// 自定义视图的路径，由于视图中可以使用局部视图（分部视图）
        /// </summary>
        /// <remarks>
        /// 对插件的写法为：
        /// ~/AppPlugins/Display/ProductDisplay/Views/Default/Index.cshtml      Views中 0 为局部视图（分部视图/区域）
        /// ~/AppPlugins/Display/ProductDisplay/Views/Shared/Index.cshtml       Views中 1 为 Shared共享视图
        /// ~/AppPlugins/Display/ProductDisplay/Views/Model/Product.cshtml      Views中 1 为 Shared共享视图
        /// ~/Views/Shared/Index.cshtml   
        /// </remarks>
        private string[] _ViewLocationFormats = {
             
                "~/{rootViewDirectory}/Views/{classifyViewDirectory}/{1}/{0}.cshtml",
                "~/{rootViewDirectory}/Views/Shared/{0}.cshtml",
                "~/Views/Shared/{0}.cshtml",
        };

        /// <summary>
        /// Used by FindView when the route carries siteTemplateDirectory. Unlike the plugin pattern
        /// it has no {1} controller folder, so the view name sits directly under the classify
        /// directory.
        /// </summary>
        private string[] _SiteViewLocationFormats = {
                "~/{rootViewDirectory}/Views/{classifyViewDirectory}/{0}.cshtml",
                "~/Views/Shared/{0}.cshtml",
        };

        /// <summary>
        /// Partial lookups for site templates also search the template's Shared and Model folders
        /// before falling back to the global Shared folder.
        /// </summary>
        private string[] _SitePartialViewLocationFormats = {
                "~/{rootViewDirectory}/Views/{classifyViewDirectory}/{0}.cshtml",
                "~/{rootViewDirectory}/Views/Shared/{0}.cshtml",
                "~/{rootViewDirectory}/Views/Model/{0}.cshtml",
                "~/Views/Shared/{0}.cshtml",
        };

        /// <summary>
        /// The Find methods assign the engine's format properties, which are shared by every
        /// request using this instance. Holding this lock from the assignment through the base
        /// lookup keeps one request from searching with another request's paths.
        /// </summary>
        private readonly object _FindViewLock = new object();



        /// <summary>
        /// 引擎的设置，对应VW与cs文件的路径
        /// </summary>
        public CustomRazorViewEngine()
        {
            // RazorBuildProvider.CodeGenerationStarted is a static event, so each engine instance
            // constructed adds one more handler.
            TemplateReference();

        }


        public override ViewEngineResult FindPartialView(ControllerContext controllerContext, string partialViewName, bool useCache)
        {
            lock (_FindViewLock)
            {
            // Restricting extensions to cshtml keeps the base engine from probing vbhtml files.
            FileExtensions = new string[] { "cshtml"};
            // The siteTemplateDirectory route value selects the site partial list; otherwise the
            // plugin/default list with the {1} controller folder is used.
            if (controllerContext.RouteData.Values.ContainsKey("siteTemplateDirectory"))
            {
                this.PartialViewLocationFormats = UpdatePartialLocationFormats(controllerContext, _SitePartialViewLocationFormats); //优先级别
            }
            else
            {
                this.PartialViewLocationFormats = UpdatePartialLocationFormats(controllerContext, _ViewLocationFormats); //优先级别
            }
            // setCacheArea adds an "area" data token. When that token is non-empty the base engine
            // searches the area formats, so they are given the same paths.
            this.AreaPartialViewLocationFormats = this.PartialViewLocationFormats;

            setCacheArea(controllerContext, partialViewName, true);

            // The base engine fills {0} with the view name, {1} with the controller and {2} with
            // the area, and probes the paths in array order.
            return base.FindPartialView(controllerContext, partialViewName, useCache);
            }
        }

        public override ViewEngineResult FindView(ControllerContext controllerContext, string viewName, string masterName, bool useCache)
        {
            lock (_FindViewLock)
            {
            FileExtensions = new string[] { "cshtml" };

            if (controllerContext.RouteData.Values.ContainsKey("siteTemplateDirectory"))
            {
                //意味着从模板中调转，需要从模板中查找
                this.ViewLocationFormats = UpdateLocationFormats(controllerContext, _SiteViewLocationFormats); //优先级别
            }
            else
            {
                this.ViewLocationFormats = UpdateLocationFormats(controllerContext, _ViewLocationFormats); //优先级别
            }

            this.MasterLocationFormats = this.ViewLocationFormats;
            this.AreaViewLocationFormats = this.ViewLocationFormats;
            this.AreaMasterLocationFormats = this.ViewLocationFormats;

            // Must run before the base call so the area token is already in place when the base
            // engine builds its cache key.
            setCacheArea(controllerContext, viewName);

            return base.FindView(controllerContext, viewName, masterName, useCache);
            }
        }

        /// <summary>
        /// 设置缓存相关的区域，和内容项无关，只要缓存的路径不同区分即可
        /// </summary>
        /// <param name="controllerContext"></param>
        /// <param name="viewName"></param>
        /// <param name="isPartial"></param>
        private void setCacheArea(ControllerContext controllerContext, string viewName, bool isPartial = false)
        {
            //area 有一个特殊的用法，如果该路由中是 E
            string strArea = "";

            // For area "E" the site id is prefixed so each site caches separately, e.g. SiteId 7
            // gives "7:E". When SiteId is not above zero the area stays "E".
            if (controllerContext.RouteData.Values.ContainsKey("area"))
            {
                strArea = controllerContext.RouteData.GetRequiredString("area");
                if (strArea.Equals("E", StringComparison.OrdinalIgnoreCase))
                {
                    int siteId = StringHelper.Format<int>(controllerContext.Controller.ViewBag.SiteId);
                    if (siteId > 0)
                    {
                        strArea = siteId.ToString() + ":E";
                    }
                    //获取到当前站点的id
                }

            }
            else if (controllerContext.RouteData.Values.ContainsKey("pluginName"))
            {
                // The plugin name becomes the area, so identically named views in different
                // plugins get separate cache entries.
                strArea = controllerContext.RouteData.GetRequiredString("pluginName");
            }
            else if (controllerContext.RouteData.Values.ContainsKey("siteTemplateDirectory"))
            {
                // When a partial is rendered from a view, controllerContext is a ViewContext whose
                // ViewBag holds the rendering view's ViewFilePath. Plain controller contexts fall
                // back to the controller's ViewBag.
                if (isPartial)
                {
                    ViewContext viewContext = controllerContext as ViewContext;
                    // Example: siteId 3 and ViewFilePath "t/index" give the area "3:t/index".
                    strArea = controllerContext.RouteData.Values["siteId"].ToString()+":" + (viewContext != null ? viewContext.ViewBag.ViewFilePath : controllerContext.Controller.ViewBag.ViewFilePath);
                }
                else
                {
                    strArea = controllerContext.RouteData.Values["siteId"].ToString() + ":" + controllerContext.Controller.ViewBag.ViewFilePath;
                }

                
                //这里需要用到视图层的路径，ViewBag.ViewFilePath

            }

            // The token is only added when absent, so once set, later lookups that share this
            // RouteData keep the first value.
            if(!controllerContext.RouteData.DataTokens.ContainsKey("area") )
            controllerContext.RouteData.DataTokens.Add("area", strArea);
        }

        private string[] UpdateLocationFormats(ControllerContext controllerContext, string[] array)
        {
            // Works on a copy so the placeholder templates in the fields survive for later
            // requests.
            string[] formats = new string[array.Length];
            array.CopyTo(formats, 0);
            string classifyViewDirectory = (string)controllerContext.Controller.ViewBag.ClassifyViewDirectory;
            string rootViewDirectory = "";

            // A missing ViewBag value becomes "", and the "//" collapse below then removes the
            // empty path segment it leaves.
            if (string.IsNullOrEmpty(classifyViewDirectory))
            {
                classifyViewDirectory = "";
            }

            // Priority is pluginName, then siteTemplateDirectory, then rootViewDirectory. With
            // none of them, the root stays empty and the paths resolve under the site root. A
            // classifyViewDirectory route value overrides the ViewBag value only for plugins.
            if (controllerContext.RouteData.Values.ContainsKey("pluginName"))
            {
                if (controllerContext.RouteData.Values.ContainsKey("classifyViewDirectory"))
                {
                    classifyViewDirectory = controllerContext.RouteData.GetRequiredString("classifyViewDirectory");
                }
                string pluginName = controllerContext.RouteData.GetRequiredString("pluginName");
                rootViewDirectory = "/AppPlugins/" + pluginName;
            }
            else if (controllerContext.RouteData.Values.ContainsKey("siteTemplateDirectory"))
            {
                string siteTemplateDirectory = controllerContext.RouteData.GetRequiredString("siteTemplateDirectory");
                rootViewDirectory = siteTemplateDirectory;
            }
            else if (controllerContext.RouteData.Values.ContainsKey("rootViewDirectory"))
            {
                rootViewDirectory = controllerContext.RouteData.GetRequiredString("rootViewDirectory");
            }

            for (int i = 0; i < formats.Count(); i++)
            {
                // Example: plugin "ProductDisplay" with empty classify turns
                // "~/{rootViewDirectory}/Views/{classifyViewDirectory}/{1}/{0}.cshtml" into
                // "~//AppPlugins/ProductDisplay/Views//{1}/{0}.cshtml". Collapsing "//" then
                // yields "~/AppPlugins/ProductDisplay/Views/{1}/{0}.cshtml".
                formats[i] = formats[i].Replace("{classifyViewDirectory}", classifyViewDirectory).Replace("{rootViewDirectory}", rootViewDirectory).Replace("//","/");
            }
            return formats;
        }

        private string[] UpdatePartialLocationFormats(ControllerContext controllerContext, string[] array)
        {
            string[] formats = new string[array.Length];
            array.CopyTo(formats, 0);

            // Same object as controllerContext; the route checks below read it through this
            // variable.
            ControllerContext viewContext = controllerContext;  //用于获取视图体动态模板路径
            // Reading the ViewBag from the ViewContext lets a ClassifyViewDirectory set inside the
            // rendering view steer its partial lookups.
            string classifyViewDirectory = (string)(controllerContext is ViewContext ? ((ViewContext)controllerContext).ViewBag.ClassifyViewDirectory : controllerContext.Controller.ViewBag.ClassifyViewDirectory);
            string rootViewDirectory = "";

            if (string.IsNullOrEmpty(classifyViewDirectory))
            {
                classifyViewDirectory = "";
            }

            if (viewContext.RouteData.Values.ContainsKey("pluginName"))
            {
                if (viewContext.RouteData.Values.ContainsKey("classifyViewDirectory"))
                {
                    classifyViewDirectory = viewContext.RouteData.GetRequiredString("classifyViewDirectory");
                }
                string pluginName = viewContext.RouteData.GetRequiredString("pluginName");
                rootViewDirectory = "/AppPlugins/" + pluginName;
            }
            else if (viewContext.RouteData.Values.ContainsKey("siteTemplateDirectory"))
            {
                string siteTemplateDirectory = viewContext.RouteData.GetRequiredString("siteTemplateDirectory");
                rootViewDirectory = siteTemplateDirectory;
            }
            else if (viewContext.RouteData.Values.ContainsKey("rootViewDirectory"))
            {
                rootViewDirectory = viewContext.RouteData.GetRequiredString("rootViewDirectory");
            }

            // Same placeholder substitution and "//" collapse as UpdateLocationFormats.
            for (int i = 0; i < formats.Count(); i++)
            {
                formats[i] = formats[i].Replace("{classifyViewDirectory}", classifyViewDirectory).Replace("{rootViewDirectory}", rootViewDirectory).Replace("//", "/");
            }
            return formats;
        }


        /// <summary>
        /// 为视图添加需要引用的Dll文件，由于视图运行时会生成一个程序集，默认情况下网站的DLL是被引用的
        /// </summary>
        private void TemplateReference()
        {
            RazorBuildProvider.CodeGenerationStarted += (sender, e) =>
            {
                RazorBuildProvider provider = (RazorBuildProvider)sender;

                // Views under /Areas/ are compiled without the plugin assembly references.
                if (provider.VirtualPath.StartsWith("/Areas/"))
                {
                    return;
                }

                // Adds each plugin assembly to the generated view assembly so view code can use
                // plugin types.
                foreach (Assembly templateReference in GetTemplateReference())
                {
                    provider.AssemblyBuilder.AddAssemblyReference(templateReference);
                }
                return;
            };
        }

        #region 获取透视

        public IEnumerable<Assembly> GetTemplateReference()
        {
            // The list is built on the first call from PluginManager.GetPlugins and shared by all
            // instances. Later calls return that same list without querying plugins again.
            if (_TemplateReferenceList == null)
            {
                _TemplateReferenceList = new List<Assembly>();
                var plugins = PluginManager.GetPlugins();
                foreach (var plugin in plugins)
                {
                    _TemplateReferenceList.Add(plugin.Assembly);
                }
            
                return _TemplateReferenceList;
            }
            else
            { return _TemplateReferenceList; }
        }

        #endregion
    }
}
