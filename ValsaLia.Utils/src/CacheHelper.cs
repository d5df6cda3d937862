/*
 * Wraps the process-wide MemoryCache.Default in static helpers for reading, adding, updating,
 * removing and listing entries. Add never overwrites a key that is already present, and Update
 * only changes a key that already exists, so callers pick one by whether the entry should be
 * there. Timed entries get an absolute expiry, which falls back first to
 * SystemConfig.TableCacheMinutes and then to 20 minutes. File-bound entries stay until their
 * watched file changes. Remove(table, id) builds its keys in the lower-cased "table:id" form.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Web;
using webCache = System.Runtime.Caching.ObjectCache;

namespace ValsaLia.Utils
{ 
    public class CacheHelper
    {

        /// <summary>
        /// Every member reads and writes this one default cache, so entries are shared by all
        /// callers in the application domain.
        /// </summary>
        private static webCache DefaultCache
        {
            get { return System.Runtime.Caching.MemoryCache.Default; }
        }

        #region 获取指定缓存
        /// <summary>
        /// 获取指定缓存
        /// </summary>
        /// <param name="key">名称</param>
        public static T Get<T>(string key)
        {
            if (DefaultCache.Contains(key))
            {
                // The cast throws InvalidCastException when the stored object is not a T. A
                // missing key returns default(T) instead, e.g. 0 for int or null for a class.
                return (T)DefaultCache[key];
            }
            else
                return default(T);
        }
        /// <summary>
        /// 获取指定缓存
        /// </summary>
        /// <param name="key">名称</param>
        public static object Get(string key)
        {
            if (DefaultCache.Contains(key))
            {
                return DefaultCache[key];
            }
            else
            {
                return null;
            }
        }
        #endregion

		/// <summary>
        /// 缓存对象添加（文件依赖）。
        /// </summary>
        /// <param name="key">缓存对象名称</param>
        /// <param name="data">缓存对象数据</param>
        /// <param name="cacheDependencyFile">缓存关联文件路径（缓存依赖文件修改，则重新加载缓存）</param>
        public static void Add(string key, object data, string cacheDependencyFile)
        {
            if (data == null)
            {
                return;
            }
            // An existing entry is kept as it is, and data for a key already present is dropped
            // without notice.
            if (!Contains(key))
            {
                System.Runtime.Caching.CacheItemPolicy policy = new System.Runtime.Caching.CacheItemPolicy();//创建依赖策略。
                // NotRemovable keeps memory-pressure trimming from evicting the entry, so it
                // leaves the cache only through an explicit removal such as the file-change
                // callback below.
                policy.Priority = System.Runtime.Caching.CacheItemPriority.NotRemovable;//重要性为：绝不删除。
                // The path is mapped before it is watched, so callers may pass an
                // application-relative path.
                cacheDependencyFile = IOHelper.MapPath(cacheDependencyFile);
                System.Runtime.Caching.HostFileChangeMonitor hFileChangeMonitor = new System.Runtime.Caching.HostFileChangeMonitor(new List<string> { cacheDependencyFile });
                // The monitor is not attached to the policy; the entry is dropped only by this
                // callback, which removes the key once the watched file changes.
                hFileChangeMonitor.NotifyOnChanged(delegate (object o) { Remove(key); });
                DefaultCache.Add(new System.Runtime.Caching.CacheItem(key, data), policy);//添加缓存以及该缓存的依赖策略。
            }
        }
		
		/// <summary>
        /// 加载表缓存
        /// </summary>
        /// <param name="key">键值</param>
        /// <param name="data">数据</param>
        /// <param name="cacheMinutes">默认20分钟</param>
        public static void Add(string key, object data, double cacheMinutes = 0)
        {
            if (data == null)
            {
                return;
            }
            // The lifetime is chosen in order: a positive argument is used as given, otherwise the
            // configured TableCacheMinutes, otherwise 20. For example, Add(k, d) with
            // TableCacheMinutes at 0 expires 20 minutes from now.
            if (cacheMinutes <= 0)
            {
                // SystemConfig.Get() returns the model already loaded by ConfigModelBase, so this
                // reads the configured value without opening the file.
                cacheMinutes = SystemConfig.Get().TableCacheMinutes;
                 if (cacheMinutes <= 0)
                {
                    cacheMinutes = 20;
                }
            }
            if (!Contains(key))
            {
                var policy = new System.Runtime.Caching.CacheItemPolicy() { AbsoluteExpiration = DateTime.Now.AddMinutes(cacheMinutes) };
                DefaultCache.Add(new System.Runtime.Caching.CacheItem(key, data), policy);
            }
        }
		/// <summary>
        /// 更新表缓存
        /// </summary>
        /// <param name="key">键值</param>
        /// <param name="data">数据</param>
        /// <param name="cacheMinutes">CacheMinutes</param>
        public static void Update(string key, object data, double cacheMinutes)
        {
            if (data == null)
            {
                return;
            }
            if (cacheMinutes <= 0)
            {
                cacheMinutes = SystemConfig.Get().TableCacheMinutes;
                if (cacheMinutes <= 0)
                {
                    cacheMinutes = 20;
                }
            }
            // Unlike Add, this acts only when the key exists, and Set replaces both the value and
            // the expiry. For a missing key nothing is stored.
            if (Contains(key))
            {
                var policy = new System.Runtime.Caching.CacheItemPolicy() { AbsoluteExpiration = DateTime.Now.AddMinutes(cacheMinutes) };
                DefaultCache.Set(new System.Runtime.Caching.CacheItem(key, data), policy);
            }
        }
		
		/// <summary>
        /// 加载开发人员测试用 缓存
        /// </summary>
        /// <param name="key">名称</param>
        /// <param name="CacheMinutes">缓存时间 分钟</param>
        public static void Update(string key, double CacheMinutes)
        {
            if (Contains(key))
            {
                // Re-stores the current value under a new absolute expiry. CacheMinutes is used as
                // given, without the configured or 20-minute fallback.
                object data = Get(key);
                var policy = new System.Runtime.Caching.CacheItemPolicy() { AbsoluteExpiration = DateTime.Now.AddMinutes(CacheMinutes) };
                DefaultCache.Set(new System.Runtime.Caching.CacheItem(key, data), policy);
            }
        }
        /// <summary>
        /// 是否包含指定缓存
        /// </summary>
        /// <param name="key">缓存对象名称</param>
        public static bool Contains(string key)
        {
            return DefaultCache.Contains(key);
        }

        /// <summary>
        /// 缓存记录数
        /// </summary>
        public static int Count
        {
            // GetCount returns a long, and the cast narrows it to int.
            get { return (int)DefaultCache.GetCount(); }
        }
        /// <summary>
        /// 移除指定缓存
        /// </summary>
        /// <param name="table">表名</param>
        /// <param name="id">ID</param>
        public static void Remove(string table, int id)
        {
            // The table name is lower-cased before joining, so ("User", 5) and ("user", 5) both
            // target the key "user:5".
            string key = table.ToLower() + ":" + id;
            if (Contains(key))
            {
                DefaultCache.Remove(key);
            }
        }
        /// <summary>
        /// 移除指定缓存
        /// </summary>
        /// <param name="key">缓存名称</param>
        public static void Remove(string key)
        {
            if (Contains(key))
            {
                DefaultCache.Remove(key);
            }
        }
        /// <summary>
        /// 移除所有缓存
        /// </summary>
        public static void RemoveAll(string regionName = null)
        {
            foreach (var key in DefaultCache)
            {
                Remove(key.Key);
            }
        }

        /// <summary>
        /// 缓存列表
        /// </summary>
        public static IEnumerable<Hashtable> ListCache()
        {
            var dicData = new List<Hashtable>();
            var dc = System.Runtime.Caching.MemoryCache.Default;
            // Id is a running index in enumeration order starting at 0, not a value stored with
            // the entry.
            int i = 0;
            foreach (var d in dc)
            {
                Hashtable dic = new Hashtable();
                dic.Add("Id", i);
                dic.Add("Name",d.Key);
                // Each value is flattened with ToString(), so objects that do not override it show
                // only their type name.
                dic.Add("Value",d.Value.ToString());
                dicData.Add(dic);
                i++;
            }
            return dicData;
        }

        /// <summary>
        /// 内存缓存的内存限制（以字节为单位）。
        /// </summary>
        public static long MemoryCacheLimit()
        {
            // CacheMemoryLimit is the byte limit that the default cache is configured with or that
            // the library computes for it.
            return System.Runtime.Caching.MemoryCache.Default.CacheMemoryLimit;
        }
        /// <summary>
        /// 内存缓存的物理内存限制以 Byte 为单位。
        /// 如果计算机的内存是 16 GB(17179869184)，公共语言运行时通过监视内存使用的方式，
        /// 大约为 8 GB 之后将尝试回收内存。 返回值指示近似的内存限制，在这之前运行时空收集器可能不会尝试回收内存。
        /// </summary>
        public static long EffectivePrivateBytesLimit()
        {
            return System.Runtime.Caching.MemoryCache.Default.PhysicalMemoryLimit;
        }
    }
}
