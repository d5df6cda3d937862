/*
 * Holds an OAuth2 descriptor for each openId in the cache for 300 seconds, so a later request can
 * fetch it by openId. Creating an entry first removes any entry under the same key. AutoReg in
 * MemberRegBLL reads the entry once and then removes it, so each descriptor serves a single
 * registration.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ValsaLia.Common;
using ValsaLia.Utils;
using ValsaLia.Utils.ORM;

namespace ValsaLia.BLL
{
    /// <summary>
    /// 会员OAuth2描述BLL
    /// </summary>
    public class MemberOAuth2BLL
    {
        /// <summary>
        /// 创建会员OAuth2描述
        /// </summary>
        /// <param name="openId">openId</param> 
        /// <param name="oAuth2Descriptor">OAuth2描述</param> 
        public void CreateOAuth2(string openId, OAuth2Descriptor oAuth2Descriptor)
        {
            // An empty openId is ignored, so nothing is ever cached under the bare "OAuth2-" key.
            if (!string.IsNullOrEmpty(openId))
            {
                RemoveOAuth2(openId);
                CacheHelper.Add(GetCacheKey(openId), oAuth2Descriptor, 300);  //缓存5分钟                  
            }
        }
        /// <summary>
        /// 获取OAuth2描述
        /// </summary>
        /// <param name="openId">openId</param>
        /// <returns></returns>
        public OAuth2Descriptor GetOAuth2(string openId)
        {
            return CacheHelper.Get<OAuth2Descriptor>(GetCacheKey(openId));
        }
        /// <summary>
        /// 移除OAuth2描述
        /// </summary>
        /// <param name="openId">openId</param>
        public void RemoveOAuth2(string openId)
        {
            string cacheKey = GetCacheKey(openId);
            if (CacheHelper.Contains(cacheKey))
            {
                CacheHelper.Remove(cacheKey);
            }
        }
        private string GetCacheKey(string openId)
        {
            return "OAuth2-" + openId;
        }
    }
}
