using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using ValsaLia.Utils.ORM;

namespace ValsaLia.Utils
{
    /// <summary>
    /// 字符串转换与校验
    /// </summary>
    public static class StringHelper
    {
        #region 类型转换
        /// <summary>
        /// 转为 T；值为空或无法转换时转换 defaultValue，再不行返回 default(T)（string 为 ""）
        /// </summary>
        public static T Format<T>(this object value, string defaultValue = "")
        {
            var result = Format(value, typeof(T), defaultValue);
            if (result == null) return typeof(T) == typeof(string) ? (T)(object)"" : default(T);
            return (T)result;
        }

        /// <summary>
        /// 转为字符串，空时为 defaultValue
        /// </summary>
        public static string Format(object value, string defaultValue)
        {
            return Format<string>(value, defaultValue);
        }

        /// <summary>
        /// 转为指定类型；值为空或无法转换时转换 defaultValue，再不行返回该类型的默认值（日期为当前时间）
        /// </summary>
        public static object Format(object value, Type type, string defaultValue = "")
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            object result;
            if (TryConvert(value, type, out result)) return result;
            if (TryConvert(defaultValue, type, out result)) return result;
            // An empty date is the current time, as a datetime column's getdate() default gives:
            // DateTime.MinValue is outside SQL Server's datetime range.
            if (type == typeof(DateTime)) return DateTime.Now;
            return type.IsValueType ? Activator.CreateInstance(type) : null;
        }

        private static bool TryConvert(object value, Type type, out object result)
        {
            result = null;
            if (value == null || value == DBNull.Value) return false;
            if (type.IsInstanceOfType(value) && type != typeof(string))
            {
                result = value;
                return true;
            }
            if (type == typeof(string))
            {
                result = value is DateTime ? ((DateTime)value).ToString("yyyy-MM-dd HH:mm:ss") : Convert.ToString(value, CultureInfo.InvariantCulture);
                return true;
            }
            var str = Convert.ToString(value, CultureInfo.InvariantCulture).Trim();
            if (str.Length == 0) return false;
            try
            {
                if (type == typeof(bool))
                {
                    if (str == "1" || str.Equals("on", StringComparison.OrdinalIgnoreCase)) result = true;
                    else if (str == "0") result = false;
                    else result = bool.Parse(str);
                }
                else if (type.IsEnum)
                {
                    result = Enum.Parse(type, str, true);
                }
                else if (type == typeof(DateTime))
                {
                    DateTime dt;
                    if (!DateTime.TryParse(str, CultureInfo.InvariantCulture, DateTimeStyles.None, out dt) && !DateTime.TryParse(str, out dt)) return false;
                    result = dt;
                }
                else if (type == typeof(Guid))
                {
                    result = Guid.Parse(str);
                }
                else
                {
                    result = Convert.ChangeType(str, type, CultureInfo.InvariantCulture);
                }
                return true;
            }
            catch (Exception ex) when (ex is FormatException || ex is OverflowException || ex is InvalidCastException || ex is ArgumentException)
            {
                return false;
            }
        }

        /// <summary>
        /// 值类型名（String、Int32、Byte…）转为类型
        /// </summary>
        public static Type TransformValueType(string valueType)
        {
            if (string.IsNullOrEmpty(valueType)) return typeof(string);
            switch (valueType.ToLower())
            {
                case "int": return typeof(int);
                case "short": return typeof(short);
                case "long": return typeof(long);
                case "float": return typeof(float);
                case "bool": return typeof(bool);
            }
            return Type.GetType("System." + valueType, false, true) ?? typeof(string);
        }
        #endregion

        #region 校验
        public static bool IsStr(this string str) { return BasicHelper.IsStr(str); }
        public static bool IsInt(this string str) { int v; return int.TryParse(str, out v); }
        public static bool IsShort(this string str) { short v; return short.TryParse(str, out v); }
        public static bool IsByte(this string str) { byte v; return byte.TryParse(str, out v); }
        public static bool IsLong(this string str) { long v; return long.TryParse(str, out v); }
        public static bool IsDouble(this string str) { double v; return double.TryParse(str, NumberStyles.Float, CultureInfo.InvariantCulture, out v); }
        public static bool IsFloat(this string str) { float v; return float.TryParse(str, NumberStyles.Float, CultureInfo.InvariantCulture, out v); }
        public static bool IsNum(this string str) { return !string.IsNullOrEmpty(str) && Regex.IsMatch(str, @"^-?\d+$"); }
        public static bool IsDateTime(this string str) { DateTime v; return !string.IsNullOrEmpty(str) && DateTime.TryParse(str, out v); }
        public static bool IsDate(this string str) { return IsDateTime(str); }
        public static bool IsEmail(this string str) { return !string.IsNullOrEmpty(str) && Regex.IsMatch(str, @"^[\w.+-]+@[\w-]+(\.[\w-]+)+$"); }
        public static bool IsMobile(this string str) { return !string.IsNullOrEmpty(str) && Regex.IsMatch(str, @"^1[3-9]\d{9}$"); }
        public static bool IsUrl(this string str) { return !string.IsNullOrEmpty(str) && Regex.IsMatch(str, @"^https?://[^\s]+$", RegexOptions.IgnoreCase); }
        public static bool IsVersion(this string str) { return !string.IsNullOrEmpty(str) && Regex.IsMatch(str, @"^\d+(\.\d+){1,3}$"); }
        /// <summary>
        /// 用户名：字母、数字、下划线、汉字
        /// </summary>
        public static bool IsUserName(this string str) { return !string.IsNullOrEmpty(str) && Regex.IsMatch(str, @"^[A-Za-z0-9_\u4e00-\u9fa5]+$"); }
        public static bool IsIp(this string str)
        {
            IPAddress ip;
            return !string.IsNullOrEmpty(str) && str.Split('.').Length == 4 && IPAddress.TryParse(str, out ip);
        }
        public static bool IsBase64(this string str)
        {
            return !string.IsNullOrEmpty(str) && str.Length % 4 == 0 && Regex.IsMatch(str, @"^[A-Za-z0-9+/]*={0,2}$");
        }
        #endregion

        #region 编码
        public static string Base64Encode(this string str)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(str ?? ""));
        }
        public static string Base64Decode(this string str)
        {
            if (!IsBase64(str)) return str;
            return Encoding.UTF8.GetString(Convert.FromBase64String(str));
        }
        #endregion

        #region 列表
        /// <summary>
        /// 逗号分隔的值去重，只保留能转为 T 的值（数字默认去掉 0）；为空时返回 defaultValue
        /// </summary>
        public static string Unique<T>(this string values, string defaultValue = "", bool canZero = false)
        {
            if (string.IsNullOrEmpty(values)) return defaultValue;
            var list = new List<string>();
            foreach (var item in values.Split(','))
            {
                var v = item.Trim();
                object o;
                if (v.Length == 0 || !TryConvert(v, typeof(T), out o)) continue;
                if (!canZero && typeof(T) != typeof(string) && Convert.ToDecimal(o) == 0) continue;
                v = Convert.ToString(o, CultureInfo.InvariantCulture);
                if (!list.Contains(v)) list.Add(v);
            }
            return list.Count == 0 ? defaultValue : string.Join(",", list);
        }

        public static string Unique(this string values)
        {
            return Unique<string>(values);
        }

        /// <summary>
        /// 转为 SQL in 列表：数字 1,2；字符串和日期 'a','b'（单引号转义）
        /// </summary>
        public static string SqlFormat<T>(string[] values)
        {
            var list = new List<string>();
            foreach (var item in values)
            {
                object o;
                if (!TryConvert(item, typeof(T), out o)) continue;
                if (typeof(T) == typeof(string) || typeof(T) == typeof(DateTime))
                    list.Add("'" + SqlFormat(o is DateTime ? ((DateTime)o).ToString("yyyy-MM-dd HH:mm:ss") : o.ToString()) + "'");
                else
                    list.Add(Convert.ToString(o, CultureInfo.InvariantCulture));
            }
            return string.Join(",", list);
        }

        /// <summary>
        /// SQL 字符串值转义（单引号）
        /// </summary>
        public static string SqlFormat(string value)
        {
            return (value ?? "").Replace("'", "''");
        }
        #endregion

        #region 其他
        public static string FirstCharUpper(this string str) { return BasicHelper.FirstCharUpper(str); }

        public static string NewGuid(string format = "D") { return Guid.NewGuid().ToString(format); }

        /// <summary>
        /// 连接路径或网址，中间只保留一个 /
        /// </summary>
        public static string Combine(string path1, string path2)
        {
            if (string.IsNullOrEmpty(path1)) return path2;
            if (string.IsNullOrEmpty(path2)) return path1;
            return path1.TrimEnd('/', '\\') + "/" + path2.TrimStart('/', '\\');
        }

        /// <summary>
        /// 取网址的主机部分（host[:port]）；withProtocol 为 true 时带协议（默认 http://）
        /// </summary>
        public static string DomainFormat(this string url, bool withProtocol = false)
        {
            if (string.IsNullOrWhiteSpace(url)) return "";
            url = url.Trim();
            var protocol = "http";
            var index = url.IndexOf("://", StringComparison.Ordinal);
            if (index >= 0)
            {
                protocol = url.Substring(0, index).ToLower();
                url = url.Substring(index + 3);
            }
            var host = url.Split('/', '?', '#')[0];
            return withProtocol ? protocol + "://" + host : host;
        }

        public static string GetClientIP()
        {
            var request = HttpContext.Current?.Request;
            if (request == null) return "";
            var forwarded = request.ServerVariables["HTTP_X_FORWARDED_FOR"];
            if (!string.IsNullOrEmpty(forwarded)) return forwarded.Split(',')[0].Trim();
            return request.UserHostAddress ?? "";
        }

        public static string GetServerIP()
        {
            return HttpContext.Current?.Request.ServerVariables["LOCAL_ADDR"] ?? "";
        }

        /// <summary>
        /// 当前会话 ID
        /// </summary>
        public static string SessionId(HttpContextBase httpContext = null)
        {
            if (httpContext != null) return httpContext.Session?.SessionID ?? "";
            return HttpContext.Current?.Session?.SessionID ?? "";
        }
        #endregion
    }
}
