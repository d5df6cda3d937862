/*
 * Wraps the session of the current HttpContext to read typed values and to store or drop entries
 * by name.
 */
using System.Collections.Generic;
using System.Web;

namespace ValsaLia.Utils
{
    /// <summary>
    /// Session辅助类。
    /// </summary>
    public class SessionHelper
    {
        public static T Get<T>(string sessionName)
        {
            object o = HttpContext.Current.Session[sessionName];
            // A missing entry and one of another type both return default(T), such as null for
            // string or 0 for int. Callers cannot tell these cases apart from a stored default.
            if (o != null && o is T)
            {
                return (T)o;
            }
            return default(T);
        }

        /// <summary>
        /// /添加数据项到Session。
        /// </summary>
        /// <param name="sessionName">Session名称。</param>
        /// <param name="val">数据值。</param>
        public static void Add(string sessionName,object val)
        {
            // Removing first makes Add replace any existing entry with the same name.
            Remove(sessionName);
            System.Web.HttpContext.Current.Session.Add(sessionName,val);
        }

        /// <summary>
        /// 从Session删除指定数据项。
        /// </summary>
        /// <param name="sessionName">Session名称。</param>
        public static void Remove(string sessionName)
        {
            System.Web.HttpContext.Current.Session.Remove(sessionName);
        }
    }
}
