/*
 * Builds site, column and content URLs from database records and caches site prefixes and column
 * URLs by ID in static concurrent dictionaries shared by the whole process. Each kind has two
 * caches: one with the domain and one without. Column and content URLs are built on the site
 * prefix from GetSiteUrlPrefix. Cached values never expire on their own, so callers must call the
 * Remove methods after a site or column changes. Column entries built from a site prefix stay
 * cached until their own key is removed.
 */
using ValsaLia.Utils;
using ValsaLia.Utils.ORM;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace ValsaLia.BLL
{
    public class WebUrlBuildBLL
    {
        /// <summary>
        /// 站点ID-站点URL前缀字典
        /// </summary>
        private static ConcurrentDictionary<int, string> _SiteUrlPrefixNoDomainDictionary = new ConcurrentDictionary<int, string>();
        /// <summary>
        /// Holds the with-domain prefix for each site, so that both forms of the same site can be
        /// cached side by side.
        /// </summary>
        private static ConcurrentDictionary<int, string> _SiteUrlPrefixHasDomainDictionary = new ConcurrentDictionary<int, string>();

        /// <summary>
        /// 栏目ID-栏目URL字典
        /// </summary>
        private static ConcurrentDictionary<int, string> _ColumnUrlDictionary = new ConcurrentDictionary<int, string>();
        /// <summary>
        /// Holds the with-domain URL for each column, next to the plain one.
        /// </summary>
        private static ConcurrentDictionary<int, string> _ColumnUrlHasDomainDictionary = new ConcurrentDictionary<int, string>();

        /// <summary>
        /// Drops both cached forms for the site, so the next call reads the site record again.
        /// </summary>
        public static void RemoveSiteUrlPrefixDicKey(int siteId)
        {
            if (_SiteUrlPrefixHasDomainDictionary.ContainsKey(siteId) || _SiteUrlPrefixNoDomainDictionary.ContainsKey(siteId))
            {
                string url;
                _SiteUrlPrefixNoDomainDictionary.TryRemove(siteId, out url);
                _SiteUrlPrefixHasDomainDictionary.TryRemove(siteId, out url);
            }
        }
        public static void RemoveColumnUrlDicKey(int columnId)
        {
            if (_ColumnUrlDictionary.ContainsKey(columnId) || _ColumnUrlHasDomainDictionary.ContainsKey(columnId))
            {
                string url;
                _ColumnUrlDictionary.TryRemove(columnId, out url);
                _ColumnUrlHasDomainDictionary.TryRemove(columnId, out url);
            }
        }

        /// <summary>
        /// 获取站点URL前缀
        /// </summary>
        /// <param name="siteId"></param>
        /// <param name="includeDomain">是否包含域名</param>
        public static string GetSiteUrlPrefix(DataBaseContext dbContext, int siteId, bool includeDomain = false)
        {
            // Picks the cache that matches the requested form, because the same site gives
            // different prefixes with and without the domain.
            ConcurrentDictionary<int, string> dictionary;
            if (includeDomain)
            {
                dictionary = _SiteUrlPrefixHasDomainDictionary;
            }
            else
            {
                dictionary = _SiteUrlPrefixNoDomainDictionary;
            }
            if (dictionary.ContainsKey(siteId))
            {
                return dictionary[siteId];
            }
            var siteDetail = new SiteBLL(dbContext).GetList()
                .Where(item => item.Id == siteId).FirstOrDefault();
            // A missing site gives an empty string that is not cached, so a site added later is
            // found on the next call.
            if (siteDetail == null)
            {
                return "";//没有找到对应站点则返回空
            }
            string domain = siteDetail.Domain;//域名
            string directory = siteDetail.Directory;//目录
            string url = "";
            // A site without its own domain lives in a directory under the system domain. For
            // directory "news" the prefix is "/news/", or the configured domain followed by
            // "/news/".
            if (string.IsNullOrWhiteSpace(domain))
            {
                if (includeDomain)
                {
                    url = SystemConfig.Get().Domain + '/' + directory + '/';//前缀为 当前域名+目录
                }
                else
                {
                    url = "/" + directory + '/';//前缀为 ‘/’+目录
                }
            }
            else
            {
                if (includeDomain)
                {
                    // Domain may list several names separated by commas, and only the first is
                    // used. For "a.com,b.com" the prefix is "a.com/". Without the domain, such a
                    // site is served from its root, "/".
                    url = domain.Split(',')[0] + '/';//前缀为 域名
                }
                else
                {
                    url = "/";
                }
            }
            // TryAdd keeps whichever value another thread stored first.
            dictionary.TryAdd(siteId, url);//添加到字典中
            return url;
        }

        /// <summary>
        /// 获取栏目URL
        /// </summary>
        /// <param name="columnId">栏目ID</param>
        /// <param name="includeDomain">是否包含域名</param>
        public static string GetColumnUrl(DataBaseContext dbContext, int columnId, bool includeDomain = false)
        {
            if (includeDomain)
            {
                if (_ColumnUrlHasDomainDictionary.ContainsKey(columnId))
                {
                    return _ColumnUrlHasDomainDictionary[columnId];
                }
            }
            else
            {
                if (_ColumnUrlDictionary.ContainsKey(columnId))
                {
                    return _ColumnUrlDictionary[columnId];
                }
            }
            var columnDetail = new ColumnBLL(dbContext).GetList()
                .Where(item => item.Id == columnId).FirstOrDefault();
            // A missing column gives an empty string and nothing is cached.
            if (columnDetail == null)
            {
                return "";//没有找到对应栏目则返回空
            }
            string columnUrl = columnDetail.ZdyUrl;//栏目URL
            // A custom column URL is returned as it stands, whatever includeDomain is, so both
            // caches then hold the same value.
            if (string.IsNullOrEmpty(columnUrl))
            {
                int siteId = columnDetail.SiteId;
                string siteUrl = GetSiteUrlPrefix(dbContext, siteId, includeDomain);//站点URL
                string tmpUrl = columnDetail.Path;//栏目路径
                // A trailing slash is added only to a non-empty path. Path "list" under prefix
                // "/news/" gives "/news/list/", and an empty path gives just the prefix.
                if (!tmpUrl.EndsWith("/") && tmpUrl != "")
                {
                    tmpUrl = tmpUrl + '/';
                }
                columnUrl = siteUrl + tmpUrl;
            }
            if (includeDomain)
            {
                _ColumnUrlHasDomainDictionary.TryAdd(columnId, columnUrl);//添加到字典中
            }
            else
            {
                _ColumnUrlDictionary.TryAdd(columnId, columnUrl);//添加到字典中
            }
            return columnUrl;
        }

        /// <summary>
        /// 获取内容URL
        /// </summary>
        /// <param name="table">数据表</param> 
        /// <param name="infoId">数据ID</param> 
        /// <param name="includeDomain">是否包含域名</param>
        public static string GetInfoUrl(DataBaseContext dbContext, string table, string urlSymbol, int siteId, int infoId, bool includeDomain = false)
        {
            // Each public call starts a fresh visited set that ignores case, so table names
            // differing only in case count as the same item.
            return GetInfoUrl(dbContext, table, urlSymbol, siteId, infoId, includeDomain, new HashSet<string>(StringComparer.OrdinalIgnoreCase));
        }

        private static string GetInfoUrl(DataBaseContext dbContext, string table, string urlSymbol, int siteId, int infoId, bool includeDomain, HashSet<string> visited)
        {
            // Non-positive IDs give null here, whereas the site and column methods give an empty
            // string when nothing is found.
            if (siteId <= 0 || infoId <= 0)
            {
                return null;
            }
            // Keys take the form table:id. Meeting a key a second time stops the chain of
            // references.
            if (!visited.Add(table + ":" + infoId))
            {
                return null;
            }
            var detailModel = new InfoDataUrlBLL(table, dbContext).GetList()
                .Where(c => c.DetailId == infoId).FirstOrDefault();
            string detailPath = null;
            string zdyUrl = null;
            // The URL record is optional. Without it, or with an empty custom path, the item's ID
            // becomes the file name.
            if (detailModel != null)
            {
                detailPath = detailModel.ZdyPath;
                zdyUrl = detailModel.ZdyUrl;
            }
            if (string.IsNullOrEmpty(detailPath))
            {
                detailPath = infoId.ToString();
            }
            if (!string.IsNullOrEmpty(zdyUrl))
            {
                // A custom URL such as "{article:12}" points to another item and is resolved
                // recursively. Any other non-empty value is returned as the final URL.
                string pattern = @"^\{(?<table>[a-zA-Z_0-9-]+):(?<id>\d+)\}$";
                Match m = Regex.Match(zdyUrl, pattern);
                if (m.Success)
                {
                    var g = m.Groups;
                    table = g["table"].Value;
                    // Digits beyond the int range make int.Parse throw.
                    infoId = int.Parse(g["id"].Value);
                    var tableModel = new InfoTableBLL(dbContext).GetList()
                        .Where(c => ((string)c.Name).Equals(table, StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
                    // A reference to a table that is not registered gives null.
                    if (tableModel == null)
                    {
                        return null;
                    }
                    int newSiteId = tableModel.SiteId;
                    // A reference resolves through the referenced table's site and url symbol; the
                    // domain is included only when that site differs from the current one, so
                    // cross-site links stay absolute. A reference that leads back to an item
                    // already visited gives null.
                    return GetInfoUrl(dbContext, table, tableModel.UrlSymbol, newSiteId, infoId, siteId != newSiteId, visited);
                }
                else
                {
                    return zdyUrl;
                }
            }
            // With no URL symbol, the table name serves as the folder name.
            if (string.IsNullOrEmpty(urlSymbol))
            {
                urlSymbol = table;
            }
            string siteUrl = GetSiteUrlPrefix(dbContext, siteId, includeDomain);
            // For prefix "/news/", symbol "article" and path "12", the result is
            // "/news/article/12.cshtml".
            return siteUrl + urlSymbol + '/' + detailPath + ".cshtml";
        }
    }
}
