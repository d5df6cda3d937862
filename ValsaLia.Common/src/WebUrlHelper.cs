/*
 * Builds page addresses for sites, columns and articles from records read through
 * QueryToDynamic.CacheQuery. GetColumnUrl and GetInfoUrl both get their site part from
 * GetSiteUrlPrefix, which returns either a relative form or a form that includes the domain. Site
 * prefixes and relative column addresses are cached in static dictionaries that share one lock,
 * and they never expire on their own. Only the Remove methods drop an entry, after which the next
 * call rebuilds it from the database.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using ValsaLia.Utils;
using ValsaLia.Utils.ORM;

namespace ValsaLia.Common
{
    /// <summary>
    /// 网站Web页面地址(URL)帮助类
    /// <para>包含了用来获取：站点地址前缀、栏目页地址、文章页地址的函数</para> 
    /// </summary>
    public class WebUrlHelper
    {
        #region 用来设置站点URL前缀的静态函数
        /// <summary>
        /// 站点URL前缀，站点ID为KEY、站点URL前缀为值（不含域名HTTP://www.XXXX.com）
        /// </summary>
        private static Dictionary<int, string> _SiteUrlPrefixNoDomainDictionary = new Dictionary<int, string>();
        /// <summary>
        /// 缓存字典的访问锁
        /// </summary>
        private static readonly object _CacheLock = new object();
        /// <summary>
        /// 站点URL前缀，站点ID为KEY、站点URL前缀为值（含域名HTTP://www.XXXX.com）
        /// </summary>
        private static Dictionary<int, string> _SiteUrlPrefixHasDomainDictionary = new Dictionary<int, string>();
        /// <summary>
        /// 移除站点URL前缀中指定站点ID的值
        /// </summary>
        /// <param name="siteId"></param>
        public static void RemoveSiteUrlPrefixDicKey(int siteId)
        {
            // Both prefix caches are filled per site independently, so the site is removed from
            // whichever of them holds it.
            lock (_CacheLock)
            {
                if (_SiteUrlPrefixHasDomainDictionary.ContainsKey(siteId) || _SiteUrlPrefixNoDomainDictionary.ContainsKey(siteId))
                {
                    _SiteUrlPrefixNoDomainDictionary.Remove(siteId);
                    _SiteUrlPrefixHasDomainDictionary.Remove(siteId);
                }
            }
        }
        #endregion

        #region 用来设置文章URL的静态函数
        /// <summary>
        /// 栏目URL缓存（不含域名http://XXX.com）
        /// </summary>
        private static Dictionary<int, string> _ColumnUrlDictionary = new Dictionary<int, string>();
        /// <summary>
        /// 移除栏目URL缓存（不含域名http://XXX.com）的值
        /// </summary>
        /// <param name="columnId"></param>
        public static void RemoveColumnUrlDicKey(int columnId)
        {
            lock (_CacheLock)
            {
                // Only relative column addresses are cached, so this is the only column entry to
                // drop.
                if (_ColumnUrlDictionary.ContainsKey(columnId))
                {
                    _ColumnUrlDictionary.Remove(columnId);
                }
            }
        }
        #endregion
        /// <summary>
        /// 在Web中获取站点的相对路径前缀(/站点目录/)或绝对路径前缀(http://XXX.com/站点目录/)
        /// </summary>
        /// <param name="siteId"></param>
        /// <param name="includeDomain"></param> 
        /// <returns>返回的路径前缀中含有2个“/”开头以及结尾</returns>
        public static string GetSiteUrlPrefix(int siteId, bool includeDomain = false)
        {
            Dictionary<int, string> sDic;
            // Each form of the prefix has its own cache, so the relative and domain prefixes of
            // one site never overwrite each other.
            if (includeDomain)
            {
                sDic = _SiteUrlPrefixHasDomainDictionary;
            }
            else
            {
                sDic = _SiteUrlPrefixNoDomainDictionary;
            }

            lock (_CacheLock)
            {
                // Only the lookup is locked. The database read below runs outside the lock, so two
                // threads can both miss and both build the same prefix.
                if (sDic.ContainsKey(siteId))
                {
                    return sDic[siteId];
                }
            }
            var site = QueryToDynamic.CacheQuery(DbHelper.DbContext(), "pa_site", (item) => item.Id == siteId).FirstOrDefault();
            if (site == null)
            {
                // An unknown site gives an empty string and is not cached, so each later call
                // queries again.
                return "";
            }
            string domain = site.Domain;
            string dir = site.Directory;
            var urlPrefix = "";
            // For example, a site without its own domain and with Directory "news" gives "/news/",
            // or the configured system domain followed by "/news/". A site with its own domain
            // sits at the root and gives "/" or its domain followed by "/".
            if (string.IsNullOrWhiteSpace(domain))
            {
                if (includeDomain)
                {
                    urlPrefix = SystemConfig.Get().Domain + "/" + dir + "/";
                }
                else
                {
                    urlPrefix = "/" + dir + "/";
                }
            }
            else
            {
                if (includeDomain)
                {
                    urlPrefix = domain + "/";
                }
                else
                {
                    urlPrefix = "/";
                }
            }

            try
            {
                //加入缓存（效能优化的时候加入）
                lock (_CacheLock)
                {
                    // Add throws if another thread cached this site first. The catch ignores that,
                    // and the freshly built value is still returned.
                    sDic.Add(siteId, urlPrefix);
                }
            }
            catch
            {
                //不做任何处理
            }
            return urlPrefix;
        }


        /// <summary>
        /// 输出栏目页地址
        /// </summary>
        /// <param name="columnId"></param>
        /// <param name="includeDomain">是否含域名http://www.XXX.com</param>
        /// <returns></returns>
        public static string GetColumnUrl(int columnId, bool includeDomain = false)
        {
            //从缓存中取出
            lock (_CacheLock)
            {
                // Only the relative form is served from the cache, so addresses that include the
                // domain are rebuilt on every call.
                if (!includeDomain && _ColumnUrlDictionary.ContainsKey(columnId))
                {
                    return _ColumnUrlDictionary[columnId];
                }
            }

            dynamic col = QueryToDynamic.CacheQuery(DbHelper.DbContext(), "pa_column", (item) => item.Id == columnId).FirstOrDefault();
            if (col == null)
            {
                return "";
            }

            //自定义URL
            string url = col.ZdyUrl;
            // A non-empty ZdyUrl is returned as it is, with no site prefix and no trailing slash
            // added.
            if (string.IsNullOrEmpty(url))
            {
                int colSiteId = col.SiteId;
                var prefix = GetSiteUrlPrefix(colSiteId, includeDomain);
                string colUrl = col.Path;
                // For example, Path "about" under prefix "/news/" gives "/news/about/". An empty
                // Path leaves the address equal to the site prefix.
                if (!colUrl.EndsWith("/") && colUrl != "")
                {
                    colUrl = colUrl + "/";
                }
                url = prefix + colUrl;
            }

            try
            {
                //加入缓存（效能优化的时候加入）
                if (!includeDomain)
                {
                    lock (_CacheLock)
                    {
                        // As with site prefixes, a concurrent duplicate Add throws and is ignored
                        // by the catch.
                        _ColumnUrlDictionary.Add(columnId, url);
                    }
                }
            }
            catch
            {
                //不做任何处理
            }
            return url;
        }

        /// <summary>
        /// 输出文章页地址（在网站页面Cshtml中将使用Html.RawUrl显示地址、否则将会自动转义成字符串“http:\/\/www.XXX.com/路径/文件名.cshtml”）
        /// </summary>
        /// <param name="table"></param>
        /// <param name="siteId"></param>
        /// <param name="infoId"></param>
        /// <param name="includeDomain">是否含域名http://www.XXX.com</param>
        /// <returns></returns>
        public static string GetInfoUrl(string table, int siteId, int infoId, bool includeDomain = false)
        {
            // Each top-level call starts an empty visited set, and table names in it compare
            // without regard to case.
            return GetInfoUrl(table, siteId, infoId, includeDomain, new HashSet<string>(StringComparer.OrdinalIgnoreCase));
        }

        private static string GetInfoUrl(string table, int siteId, int infoId, bool includeDomain, HashSet<string> visited)
        {


            var context = DbHelper.DbContext();
            context.SetDbParamter("@id", infoId);

            // Ids of zero or below give null here, while the site and column methods give an empty
            // string.
            if (siteId <= 0 || infoId <= 0)
            {
                return null;
            }
            // The key has the form "table:id", for example "news:5". Reaching the same pair again
            // ends the chain with null.
            if (!visited.Add(table + ":" + infoId))
            {
                return null;
            }

            string queryKey = table + "_url_set";
            // The address record is read from the table named after the article table plus
            // "_url_set", for example "news_url_set", and matched on DetailId.
            var urlSet = QueryToDynamic.CacheQuery(context, queryKey, c => c.DetailId == infoId).FirstOrDefault();
            string filePath = null;
            string fullFilePath = null;
            if (urlSet != null)
            {
                filePath = urlSet.ZdyPath;
                fullFilePath = urlSet.ZdyUrl;
            }

            if (string.IsNullOrEmpty(filePath))
            {
                // Without ZdyPath the file name is the article id, so 42 becomes "42".
                filePath = infoId + "";
            }
            if (!string.IsNullOrEmpty(fullFilePath))
            {
                // The pattern must match the whole string, so "{news:42}" gives table "news" and
                // id 42. Any other non-empty ZdyUrl is returned as a finished address.
                var regex = @"^\{(?<table>[a-zA-Z_0-9-]+):(?<id>\d+)\}$";
                Match m = Regex.Match(fullFilePath, regex);
                if (m.Success)
                {
                    GroupCollection g = m.Groups;
                    table = g["table"].Value;
                    infoId = int.Parse(g["id"].Value);
                    // The target table is found in pa_info_table by name, ignoring case, to learn
                    // its site. An unknown table gives null.
                    var infoTable = QueryToDynamic.CacheQuery(context, "pa_info_table", c => ((string)c.Name).Equals(table, StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
                    if (infoTable == null)
                    {
                        return null;
                    }

                    int toSiteId = infoTable.SiteId;

                    // A custom address of the form {table:id} redirects to an article in another
                    // table; the domain is included only when that table belongs to a different
                    // site, so links across sites stay absolute. A chain of references that returns
                    // to an article already visited gives null.
                    return GetInfoUrl(table, toSiteId, infoId, (toSiteId != siteId), visited);
                }
                else
                {
                    return fullFilePath;
                }
            }

            string urlPrefix = GetSiteUrlPrefix(siteId, includeDomain);
            // For example, prefix "/news/", table "article" and filePath "42" give
            // "/news/article/42.cshtml". If the site is missing, the prefix is empty and the
            // result is "article/42.cshtml".
            return urlPrefix + table + "/" + filePath + ".cshtml";
        }
    }
}
