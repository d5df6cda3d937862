/*
 * Decides, per HTTP request, how long page output may be cached and whether that cache varies by
 * device, using cache solution rows loaded from the pa_httpcache_solution table. The static
 * constructor runs Init before first use, and Init can be called again to reload the rows.
 * GetHttpSolution reports through its ref parameters: duration -1 turns caching off, 0 gives no
 * cache time, and any other value is seconds.
 */
using ValsaLia.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;

namespace ValsaLia.BLL
{
    /// <summary>
    /// Http缓存方案BLL基类
	/// <para>摘要：http缓存方案</para>
    /// Table：pa_httpcache_solution
    /// </summary>
    public abstract class HttpCacheSolutionBLL
    {
        /// <summary>
        /// Shared by all requests and replaced as a whole each time Init runs.
        /// </summary>
        private static IEnumerable<dynamic> _HttpCacheSolutionList;

        static HttpCacheSolutionBLL()
        {
            Init();
        }

        public static void Init()
        {
            _HttpCacheSolutionList = ValsaLia.Utils.ORM.QueryToDynamic.Query(Common.DbHelper.DbContext(), "pa_httpcache_solution", null, null, null, 0, null);
        }

        /// <summary>
        /// 自动生成静态的http请求配置
        /// </summary>
        /// <param name="httpContext"></param>
        /// <param name="duration">信息页或栏目页的缓存时间</param>
        /// <param name="varyByDevice">信息页或栏目页的设备缓存</param>
        public static void GetHttpSolution(HttpContextBase httpContext, bool isInfoPage, int currentPage, int httpcacheSolutionId, ref double duration, ref byte varyByDevice)
        {
            //如果为0，表示不开启缓存
            if (httpcacheSolutionId == 0)
            {
                duration = -1;
                return;
            }
            //带有指定key的请求开启禁用缓存
            if(!string.IsNullOrEmpty(httpContext.Request.QueryString["http-no-cache"]))
            {
                duration = -1;
                return;
            }
            // Picks the first row whose Id matches; an unknown id falls through to the disabled
            // case below.
            var model = _HttpCacheSolutionList.Where(c => c.Id == httpcacheSolutionId).FirstOrDefault();
            if (model == null)
            {
                duration = -1;
                return;
            }
            if (isInfoPage)
            {
                // Minutes become seconds, so a DetailCacheMinutes of 5 gives a duration of 300.
                duration = (int)model.DetailCacheMinutes * 60;
            }
            else
            {
                duration = (int)model.ColumnCacheMinutes * 60;
            }
            //如缓存时间设置为0则返回
            if (duration == 0)
            {
                // Returning here leaves varyByDevice as the caller passed it in.
                return;
            }
            varyByDevice = model.VaryByDevice;
            //当前页超过预计缓存的最大页码
            int cacheMaxPage = model.CacheMaxPage;
            if (cacheMaxPage <= 0)
            {
                // A non-positive maximum means only the first page is cached: with CacheMaxPage 0
                // and currentPage 2, duration becomes 0.
                cacheMaxPage = 1;
            }
            if (currentPage > cacheMaxPage)
            {
                duration = 0;
                return;
            }
            //带有指定关键词的URL参数将禁用缓存
            string url = httpContext.Request.RawUrl;
            string nocacheUrlParams = model.NocacheUrlParams;
            string nocacheUrlKeywords = model.NocacheUrlKeywords;
            if (!string.IsNullOrEmpty(nocacheUrlParams))
            {
                foreach (var param in nocacheUrlParams.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    // A listed parameter that is present with any value, even an empty one,
                    // disables caching.
                    if (httpContext.Request.QueryString[param.Trim()] != null)
                    {
                        // varyByDevice has already been set by this point, so a -1 result can
                        // still come with a changed device flag.
                        duration = -1;
                        return;
                    }
                }
            }
            if (!string.IsNullOrEmpty(nocacheUrlKeywords))
            {
                foreach (var key in nocacheUrlKeywords.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    // A match anywhere in the raw URL, including position 0, disables caching.
                    if (url.IndexOf(key, StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        duration = -1;
                        return;
                    }
                }
            }
        }
    }
}
