using System;

namespace ValsaLia.Utils
{
    /// <summary>
    /// 一次性的 Http 令牌：按键（会话 id）保存在缓存中，在有效分钟数内验证
    /// </summary>
    public class HttpTokenHelper
    {
        private readonly string _CacheKey;
        private readonly int _TimeOutMinutes;

        public HttpTokenHelper(string key, int timeOutMinutes)
        {
            _CacheKey = "http_token_" + key;
            _TimeOutMinutes = timeOutMinutes;
        }

        /// <summary>
        /// 取令牌；没有时 notExistsCreate 为 true 则新建
        /// </summary>
        public string Get(bool notExistsCreate = false)
        {
            var token = CacheHelper.Get<string>(_CacheKey);
            if (string.IsNullOrEmpty(token) && notExistsCreate)
            {
                token = StringHelper.NewGuid("N");
                CacheHelper.Add(_CacheKey, token, _TimeOutMinutes);
            }
            return token;
        }

        /// <summary>
        /// 验证令牌
        /// </summary>
        public TipsInfo Validate(string token)
        {
            var tipsInfo = new TipsInfo();
            var saved = CacheHelper.Get<string>(_CacheKey);
            if (string.IsNullOrEmpty(token) || !token.Equals(saved, StringComparison.Ordinal))
            {
                tipsInfo.State = 0;
                tipsInfo.Msg = "无效或过期的令牌，请刷新后重试！";
            }
            return tipsInfo;
        }

        public void Remove()
        {
            CacheHelper.Remove(_CacheKey);
        }
    }
}
