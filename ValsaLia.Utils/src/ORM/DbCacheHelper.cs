/*
 * Wraps the process-wide MemoryCache.Default, so entries are shared by all callers. Items are
 * added with an absolute expiry and read back by key. The two public Remove methods drop entries
 * whose keys end in "_dynamic_cache" or "_model_cache", so entries stored under those key forms
 * can be cleared by table or model type.
 */
using System;
using System.Runtime.Caching;

namespace ValsaLia.Utils.ORM
{
    /// <summary>
    /// 缓存处理
    /// </summary>
    public class DbCacheHelper
    {

        /// <summary>
        /// 缓存对象
        /// </summary>
        private static ObjectCache DefaultCache
        {
            get
            {
                return MemoryCache.Default;
            }
        }

        internal static T Get<T>(string key)
        {
            if (DefaultCache.Contains(key))
            {
                return (T)DefaultCache[key];
            }
            // A missing key gives default(T), so callers cannot tell a miss from a stored default
            // value.
            return default(T);
        }

        internal static void Add(string key, object data, double cacheMinutes)
        {
            // A cacheMinutes of 0 or null data means nothing is stored.
            if (cacheMinutes == 0) return;
            if (data == null) return;
            // An existing key is never overwritten, so its first value stays until it expires or
            // is removed.
            if (!Contains(key))
            {
                // For example, 5 sets expiry five minutes after the current local time.
                var cachePolicy = new CacheItemPolicy { AbsoluteExpiration = DateTime.Now.AddMinutes(cacheMinutes) };
                DefaultCache.Add(new CacheItem(key, data), cachePolicy);
            }
        }
        internal static bool Contains(string key)
        {
            return DefaultCache.Contains(key);
        }

        /// <summary>
        /// 移除动态缓存
        /// </summary>
        /// <param name="table"></param>
        public static void Remove(string table)
        {
            // For table "user" the key is "user_dynamic_cache".
            string cacheName = table + "_dynamic_cache";
            if (Contains(cacheName))
            {
                DefaultCache.Remove(cacheName);
            }
        }

        /// <summary>
        /// 移除模型缓存
        /// </summary>
        public static void Remove<T>() where T : class, new()
        {
            // The key is the table name given by AttributeHelper plus "_model_cache".
            string cacheName = AttributeHelper.GetTableName(typeof(T)) + "_model_cache";
            if (Contains(cacheName))
            {
                DefaultCache.Remove(cacheName);
            }
        }
    }
}
