/*
 * Typed read, replace and remove helpers for entries in the current request's session state.
 */
using System.Web;

namespace ValsaLia.Utils {
    public class SessionHelper {
        public static T Get<T>(string sessionName) {
            var val = HttpContext.Current.Session[sessionName];
            // A missing key or a value of another type yields default(T), such as null for string
            // or 0 for int.
            if (val != null && val is T) {
                return (T)val;
            }
            return default(T);
        }

        public static void Add(string sessionName, object val) {
            // Clears any earlier value under the name before storing the new one.
            Remove(sessionName);
            HttpContext.Current.Session.Add(sessionName, val);
        }

        public static void Remove(string sessionName) {
            HttpContext.Current.Session.Remove(sessionName);
        }
    }
}
