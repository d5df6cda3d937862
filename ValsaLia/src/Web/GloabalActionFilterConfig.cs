/*
 * Runs as an assembly-level action filter that hands each MVC filter stage to public static
 * methods marked with GlobalActionFilterAttribute. InitGlobalFilterMethod must run before any
 * request reaches the four hooks, because it creates the static lists they read. It scans
 * assemblies loaded from bin folders and reads each marked method's four criteria arrays through
 * reflection. It then sorts the method into one list by the type of its single parameter. At each
 * stage, ExecuteMethod gathers details of the current request and invokes every listed method
 * whose non-empty criteria all match.
 */
using ValsaLia.Utils;
using System;
using System.Linq;
using System.Reflection;
using System.Web.Mvc;

namespace ValsaLia.Web
{
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = false, Inherited = false)]
    public class GloabalActionFilterConfig : ActionFilterAttribute
    {
        /// <summary>
        /// Holds one marked method and its criteria; after formatArray none of the four arrays is
        /// null.
        /// </summary>
        class MethodDescriptor { public MethodInfo ExecuteMethod { get; set; } public String[] WatcherActions { get; set; } public String[] Areas { get; set; } public String[] RouteValues { get; set; } public String[] RequestTypes { get; set; } }

        /// <summary>
        /// There is one list per filter stage. All four are created together and filled once,
        /// inside the null check in InitGlobalFilterMethod.
        /// </summary>
        static System.Collections.Generic.List<MethodDescriptor> _ActionExecutingMethodList;
        static System.Collections.Generic.List<MethodDescriptor> _ActionExecutedMethodList;
        static System.Collections.Generic.List<MethodDescriptor> _ResultExecutingMethodList;
        static System.Collections.Generic.List<MethodDescriptor> _ResultExecutedMethodList;

        /// <summary>
        /// 方法执行前
        /// </summary>
        public override void OnActionExecuting(ActionExecutingContext filterContext)
        {
            ExecuteMethod(filterContext, _ActionExecutingMethodList);
        }

        public override void OnActionExecuted(ActionExecutedContext filterContext)
        {
            ExecuteMethod(filterContext, _ActionExecutedMethodList);
        }

        public override void OnResultExecuting(ResultExecutingContext filterContext)
        {
            ExecuteMethod(filterContext, _ResultExecutingMethodList);
        }

        public override void OnResultExecuted(ResultExecutedContext filterContext)
        {
            ExecuteMethod(filterContext, _ResultExecutedMethodList);
        }

        void ExecuteMethod<T>(T filterContext, System.Collections.Generic.List<MethodDescriptor> methodDescriptorList) where T : ControllerContext
        {
            // The controller and action route values must be present, or ToString on the missing
            // entry throws.
            var controllerName = filterContext.RouteData.Values["controller"].ToString();
            var actionName = filterContext.RouteData.Values["action"].ToString();
            String areaName = null;
            // When the route has no Area token, areaName stays null, so a descriptor with a
            // non-empty Areas list never matches that request.
            if (filterContext.RouteData.DataTokens.ContainsKey("Area"))
                areaName = filterContext.RouteData.DataTokens["area"].ToString();
            // The namespace comes from the controller instance's actual type, not from the route.
            var controllerNamespace = filterContext.Controller.GetType().Namespace;
            // This is the HTTP method, such as "GET" or "POST"; RequestTypes entries are compared
            // with it ignoring case.
            String requestType = filterContext.RequestContext.HttpContext.Request.RequestType;
            // Example: namespace ValsaLia.Web.Controllers, controller "Home", action "Index" gives
            // "ValsaLia.Web.Controllers.HomeController.Index", which is what WatcherActions
            // entries must match, ignoring case.
            var methodFullName = controllerNamespace + "." + controllerName + "Controller" + "." + actionName;
            foreach (var item in methodDescriptorList)
            {
                var watcherActions = item.WatcherActions;
                var areas = item.Areas;
                var routeValues = item.RouteValues;
                var requestTypes = item.RequestTypes;
                // An empty criterion is skipped, and every non-empty criterion must match before
                // the method runs; within RouteValues, one matching value is enough.
                if (requestTypes.Count() > 0)
                {
                    if (!requestTypes.Contains(requestType, StringComparer.OrdinalIgnoreCase))
                        continue;
                }
                if (watcherActions.Count() > 0)
                {
                    if (!watcherActions.Contains(methodFullName, StringComparer.OrdinalIgnoreCase))
                        continue;
                }
                if (areas.Count() > 0)
                {
                    if (!areas.Contains(areaName, StringComparer.OrdinalIgnoreCase))
                        continue;
                }

                if (routeValues.Count() > 0)
                {
                    bool IsMatch = false;
                    foreach (var routevalue in routeValues)
                    {
                        // ContainsValue searches the values of every route key, not a named key.
                        // For example, RouteValues {"Edit"} matches when the action is Edit, or
                        // when any other value equals "Edit". The comparison uses object equality,
                        // so it is case-sensitive.
                        if (filterContext.RouteData.Values.ContainsValue(routevalue))
                        {
                            IsMatch = true;
                            break;
                        }
                    }
                    if (!IsMatch) continue;
                }

                object[] objs = new object[] { filterContext };
                // The static method is invoked with a null target. The context passed is the
                // stage's own context type, the same type that decided which list the method was
                // placed in.
                item.ExecuteMethod.Invoke(null, objs);
            }
        }
        /// <summary>
        /// 调用该类注册全局Filter
        /// </summary>
        public static void InitGlobalFilterMethod()
        {
            // Only the first call does any work; later calls find the lists already created and
            // return at once.
            if (_ActionExecutingMethodList == null)
            {
                _ActionExecutingMethodList = new System.Collections.Generic.List<MethodDescriptor>();
                _ActionExecutedMethodList = new System.Collections.Generic.List<MethodDescriptor>();
                _ResultExecutingMethodList = new System.Collections.Generic.List<MethodDescriptor>();
                _ResultExecutedMethodList = new System.Collections.Generic.List<MethodDescriptor>();

                Type[] list = GetTypes();
                for (int i = 0; i < list.Count(); i++)
                {
                    Type type = list[i];
                    var methods = type.GetMethods();
                    foreach (var method in methods)
                    {
                        // The attribute is looked for without inheritance here, while GetTypes
                        // looks for it with inheritance when choosing classes.
                        if (method.IsDefined(typeof(GlobalActionFilterAttribute), false))
                        {
                            if (method.IsStatic)
                            {
                                var attribute = (GlobalActionFilterAttribute)Attribute.GetCustomAttribute(method, typeof(GlobalActionFilterAttribute), false);
                                var attributeType = attribute.GetType();
                                MethodDescriptor md = new MethodDescriptor();
                                md.ExecuteMethod = method;
                                // Each criteria property is read by name through reflection, and
                                // formatArray turns a null value into an empty array.
                                md.WatcherActions = formatArray(attributeType.GetProperty("WatcherActions").GetValue(attribute, null));
                                md.Areas = formatArray(attributeType.GetProperty("Areas").GetValue(attribute, null));
                                md.RouteValues = formatArray(attributeType.GetProperty("RouteValues").GetValue(attribute, null));
                                md.RequestTypes = formatArray(attributeType.GetProperty("RequestTypes").GetValue(attribute, null));

                                ParameterInfo[] parameters = method.GetParameters();
                                // Methods that do not take exactly one parameter of one of the
                                // four context types are skipped without notice.
                                if (parameters.Length == 1)
                                {
                                    var parameterType = parameters[0].ParameterType;
                                    if (parameterType.Equals(typeof(ActionExecutingContext)))
                                        _ActionExecutingMethodList.Add(md);
                                    else if (parameterType.Equals(typeof(ActionExecutedContext)))
                                        _ActionExecutedMethodList.Add(md);
                                    else if (parameterType.Equals(typeof(ResultExecutingContext)))
                                        _ResultExecutingMethodList.Add(md);
                                    else if (parameterType.Equals(typeof(ResultExecutedContext)))
                                        _ResultExecutedMethodList.Add(md);
                                }
                            }
                        }
                    }
                }
            }
        }

        static String[] formatArray(object arrayData)
        {
            // Mapping null to an empty array makes a criterion that was not set match every
            // request.
            if (arrayData == null) return new String[0];
            else
                return (String[])arrayData;
        }
        static Type[] GetTypes()
        {
            System.Collections.Generic.List<Type> typeList = new System.Collections.Generic.List<Type>();
            // Only non-dynamic assemblies already loaded at call time are searched, and only those
            // whose code base contains "/bin/" after its first character.
            var assemblies = AppDomain.CurrentDomain.GetAssemblies().Where(c => !c.IsDynamic).Where(c => c.CodeBase.IndexOf("/bin/", StringComparison.OrdinalIgnoreCase) > 0).ToArray();
            Func<Type, bool> findClass = (t) =>
             {
                 // A type qualifies if any of its public static methods carries the attribute.
                 return t.GetMethods(BindingFlags.Public | BindingFlags.Static).Where(m => m.IsDefined(typeof(GlobalActionFilterAttribute), true)).Count() > 0;
             };

            foreach (Assembly assembly in assemblies)
            {
                Type[] types = null;
                try
                {
                    types = assembly.GetExportedTypes();
                }
                catch
                {
                    // If an assembly's exported types cannot be read, that whole assembly is
                    // skipped.
                    continue;
                }
                types = types.Where(findClass).ToArray();

                if (types.Count() > 0)
                    typeList.AddRange(types);
            }
            return typeList.ToArray();
        }
    }
}
