/*
 * Runs every public static method marked with AutoTaskAttribute on a fixed timer and logs what
 * those methods return. Initialize starts the timer once, using the configured interval. Each tick
 * calls Run, which pauses the timer, builds the method list on first use through GetAutoTaskMethod
 * and GetTypes, invokes each method in turn, and then restarts the timer. The method list is
 * static and built only once, so assemblies loaded after the first tick are never scanned.
 */
using ValsaLia.Common;
using ValsaLia.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Timers;

namespace ValsaLia.Web
{
    /// <summary>
    /// 运行自动执行任务
    /// </summary>
    public class AutoTaskTimer
    {
        /// <summary>
        /// Shared across all calls. It stays null when the interval is zero or negative, so a later
        /// Initialize call reads the configuration again.
        /// </summary>
        private static Timer _Timer;
        /// <summary>
        /// 启动自动任务
        /// </summary>
        public static void Initialize()
        {
            if (_Timer == null)
            {
                int interval = SystemConfig.Get().AutoTaskInterval;
                if (interval > 0)
                {
                    // The configured interval is in seconds, so a value of 60 gives a timer of
                    // 60000 ms.
                    _Timer = new Timer(1000 * interval);
                    _Timer.Elapsed += new ElapsedEventHandler(Run);
                    _Timer.Start();
                }
            }
        }

        private static void Run(object sender, ElapsedEventArgs e)
        {
            // Stopping first keeps ticks from overlapping while the tasks run, and the finally
            // block restarts the timer even if something throws.
            _Timer.Stop();
            try
            {
                GetAutoTaskMethod();
                foreach (var method in _MethodList)
                {
                    object result = null;
                    try
                    {
                        // Methods are called with no arguments and no instance. A void method
                        // yields null and is not logged, while a method that needs parameters
                        // fails here and is logged as an error.
                        result = method.Invoke(null, null);
                    }
                    catch (Exception ex)
                    {
                        // A failure becomes text of the form "MethodName:message", so it is logged
                        // the same way as a normal result.
                        result = method.Name + ":" + ex.Message;
                    }
                    if (result != null) //方法有返回值视为需要记录日志
                    {
                        LogHelper.SaveLog(WebLogTypeEnum.Task, (string)result);
                    }
                }
            }
            finally
            {
                _Timer.Start();
            }
        }

        private static List<MethodInfo> _MethodList;
        private static void GetAutoTaskMethod()
        {
            if (_MethodList != null)
            {
                return;
            }
            _MethodList = new List<MethodInfo>();
            var types = GetTypes();
            for (var i = 0; i < types.Count(); i++)
            {
                var type = types[i];
                var methods = type.GetMethods();
                foreach (var method in methods)
                {
                    // GetMethods returns public members only, and the IsStatic check narrows them
                    // to the static ones GetTypes filtered for. The attribute must be declared
                    // directly on the method, not inherited.
                    if (method.IsDefined(typeof(AutoTaskAttribute), false) && method.IsStatic)
                    {
                        _MethodList.Add(method);
                    }
                }
            }
        }

        private static Type[] GetTypes()
        {
            List<Type> typeList = new List<Type>();
            // Only non-dynamic assemblies whose CodeBase contains "/bin/" after its first
            // character are searched.
            Assembly[] asmList = AppDomain.CurrentDomain.GetAssemblies().Where(c => !c.IsDynamic && c.CodeBase.IndexOf("/bin/", StringComparison.OrdinalIgnoreCase) > 0).ToArray();
            Func<Type, bool> filter = (t) => t.GetMethods(BindingFlags.Static | BindingFlags.Public).Where(m => m.IsDefined(typeof(AutoTaskAttribute), false)).Count() > 0;
            foreach (var asm in asmList)
            {
                Type[] typesInAsm = null;
                try
                {
                    typesInAsm = asm.GetExportedTypes();
                }
                catch
                {
                    //有些Assembly不允许获取ExportedTypes                
                    continue;
                }
                typesInAsm = typesInAsm.Where(filter).ToArray();
                if (typesInAsm.Count() > 0)
                {
                    typeList.AddRange(typesInAsm);
                }
            }
            return typeList.ToArray();
        }

    }
}
