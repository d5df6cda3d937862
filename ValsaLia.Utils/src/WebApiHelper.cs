/*
 * Builds signed HTTP calls to a web API and checks those signatures when requests arrive. Each
 * Post or Get adds AccessKeyId, a new SignatureNonce, a UTC Timestamp and a Signature header.
 * GetSignature computes the signature with HmacSha1 from those values and the sorted parameters
 * that GetQueryString flattens. The headers, cookies and request options then go to a new
 * HttpRequestHelper. CheckSignature rebuilds the same string from the incoming headers and form or
 * query values, and it rejects stale timestamps and signatures already in CacheHelper. Instance
 * settings are read on each call, so they can change between calls on one object.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Text;
using System.Web;

namespace ValsaLia.Utils
{
    /// <summary>
    /// WebApi的调用和验证类
    /// </summary>
    public class WebApiHelper
    {
        /// <summary>
        /// CookieDictionary用于存储请求时发送的Cookie信息
        /// <para>默认情况下，执行<see cref="HttpRequestHelper.Post(string,NameValueCollection)"/> <see cref="HttpRequestHelper.Post(string,Dictionary{string,string})"/><see cref="M:HttpRequestHelper.Get(string)"/> 请求时，会将服务器返回的cookie 保存到此字典中，当再次执行请求的时候，此字典中的Cookie</para>
        /// <para>也会在请求时发送，您可以通过此字典来进行登录后的页面访问</para>
        /// </summary>
        public Dictionary<string, string> CookieDictionary { get; set; }

        /// <summary>
        /// Http请求时候的Header信息
        /// </summary>
        public Dictionary<string, string> HeaderDictionary { get; set; }

        /// <summary>
        /// 是否允许302跳转
        /// </summary>
        public bool AllowAutoRedirect { get; set; }

        /// <summary>
        /// 从那个页面发起的请求，将作为http请求的referer 请求头，不设置的话将没有此请求头
        /// </summary>
        public string Referer { get; set; }

        /// <summary>
        /// 超时时间
        /// </summary>
        public int TimeoutSecond { private get; set; } = 5000;

        /// <summary>
        /// Holds the full request address once the Api setter has run; any relative path has
        /// already been prefixed with a host from SystemConfig.
        /// </summary>
        private string _api;

        /// <summary>
        /// 请求的Api名称，如 /E/API/GetArticleList/。
        /// <para>如果赋值中不包含http，则默认请求本系统内部的接口，将自动加上网站域名</para>
        /// <para>如果赋值中包含http，则请求外部接口，外部域名adwords.baidu.com</para>
        /// </summary>
        public string Api
        {
            get
            {
                return _api;
            }
            set
            {
                // Empty or null input falls back to "/e/api/" before prefixing, so _api is never
                // left empty.
                _api = value;
                if (string.IsNullOrEmpty(Api))
                {
                    _api = "/e/api/";
                }

                if (!(_api.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || _api.StartsWith("https://", StringComparison.OrdinalIgnoreCase)))
                {
                    //如果是本系统内部的接口，则加上网站域名
                    if (!string.IsNullOrEmpty(systemConfig.IntranetAddress))
                    {
                        _api = systemConfig.IntranetAddress + _api;
                    }
                    else
                    {
                        _api = systemConfig.Domain + _api;
                    }
                }
            }
        }

        #region 秘钥
        //访问秘钥信息
        private readonly SystemConfig systemConfig = SystemConfig.Get();
        /// <summary>
        /// 用户标识
        /// </summary>
        private string _AccessKeyId;
        /// <summary>
        /// 访问秘钥，该秘钥不能发给调用者
        /// </summary>
        private string _AccessKeySecret;
        #endregion

        #region 构造函数
        /// <summary>
        /// 初始化WebApi帮助类，默认调用的接口为该网站下的 /E/API/ 接口
        /// </summary>
        public WebApiHelper()
        {
            // Field initializers run before this body, so systemConfig is already loaded when the
            // Api setter reads it here; the keys also come from SystemConfig.
            this.Api = "/E/Api/";
            this._AccessKeyId = systemConfig.AccessKeyId;
            this._AccessKeySecret = systemConfig.AccessKeySecret;
        }

        /// <summary>
        /// 初始化WebApi帮助类，指定需要请求的Api，如果不指定Api，默认调用的接口为该网站下的 /E/API/ 接口
        /// </summary>
        /// <param name="api"></param>
        public WebApiHelper(string api)
        {
            this.Api = api;
            // The setter has already replaced an empty api with "/e/api/" and prefixed it; this
            // assignment overrides that, so the result is host + "/E/Api".
            if (string.IsNullOrEmpty(api))
            {
                this.Api = "/E/Api";
            }
            this._AccessKeyId = systemConfig.AccessKeyId;
            this._AccessKeySecret = systemConfig.AccessKeySecret;
        }

        /// <summary>
        /// 初始化WebApi帮助类，指定访问用的秘钥
        /// </summary>
        /// <param name="accessKeyId">秘钥标识AccessKeyId</param>
        /// <param name="accessKeySecret">访问秘钥</param>
        public WebApiHelper(string accessKeyId, string accessKeySecret)
        {
            // Explicit keys, but the address is still the local host + "/E/Api".
            this.Api = "/E/Api";
            this._AccessKeyId = accessKeyId;
            this._AccessKeySecret = accessKeySecret;
        }

        /// <summary>
        /// 初始化WebApi帮助类，指定请求的Api和访问的秘钥
        /// </summary>
        /// <param name="api">请求的Api路径</param>
        /// <param name="accessKeyId">秘钥标识AccessKeyId</param>
        /// <param name="accessKeySecret">访问秘钥</param>
        public WebApiHelper(string api, string accessKeyId, string accessKeySecret)
        {
            // No override here, so an empty api ends up as host + "/e/api/" through the setter.
            this.Api = api;
            this._AccessKeyId = accessKeyId;
            this._AccessKeySecret = accessKeySecret;
        }

        #endregion

        /// <summary>
        /// 使用post方式请求WebApi
        /// <para>当请求本系统内部接口时，header请求头中将自动判断是否携带了客户端的UserToken，如果有，将会读取Cookie中的UserToken，没有的话会读取Header中的UserToken</para>
        /// </summary>
        /// <returns></returns>
        public string Post()
        {
            // With no parameters, the signature covers only the key id, nonce and timestamp,
            // because the query part is empty.
            var postData = new Dictionary<string, string>();
            return this.Post(postData);
        }

        /// <summary>
        /// 以表单提交的方式请求WebApi
        /// <para>当请求本系统内部接口时，header请求头中将自动判断是否携带了客户端的UserToken，如果有，将会读取Cookie中的UserToken，没有的话会读取Header中的UserToken</para>
        /// </summary>
        /// <param name="formData">以表单的方式提交的请求内容</param>
        /// <returns></returns>
        public string Post(NameValueCollection formData)
        {
            // The form collection is turned into a dictionary by
            // IEnumerableHelper.FormatDictionary and then takes the common dictionary path.
            var postData = IEnumerableHelper.FormatDictionary(formData);
            return Post(postData);
        }

        /// <summary>
        /// 使用post方式请求WebApi
        /// <para>当请求本系统内部接口时，header请求头中将自动判断是否携带了客户端的UserToken，如果有，将会读取Cookie中的UserToken，没有的话会读取Header中的UserToken</para>
        /// </summary>
        /// <param name="postData">以“键值对”的方式提交的请求内容</param>
        /// <returns></returns>
        public string Post(Dictionary<string, string> postData)
        {
            // A null dictionary is treated as empty, so signing and sending still go ahead.
            if (postData == null)
            {
                postData = new Dictionary<string, string>();
            }

            // The format must be one that CheckSignature can parse; whole seconds only, in UTC.
            // The nonce uses the "N" Guid format, which gives 32 hex digits with no hyphens.
            var timeStamp = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss");
            var signatureNonce = Guid.NewGuid().ToString("N");
            // Item2 is the unencoded "key value" string used only for signing. The dictionary
            // itself is what gets sent. A query already embedded in Api is not signed for POST,
            // which matches CheckSignature reading only the form for POST.
            var query = GetQueryString(postData).Item2;
            var url = this.Api;

            Dictionary<string, string> headerData = new Dictionary<string, string>();
            // These four keys go in first. A HeaderDictionary entry with the same key and the same
            // case makes Dictionary.Add throw ArgumentException below.
            headerData.Add("AccessKeyId", _AccessKeyId);
            headerData.Add("SignatureNonce", signatureNonce);
            headerData.Add("Timestamp", timeStamp);
            headerData.Add("Signature", GetSignature(_AccessKeyId, _AccessKeySecret, query, signatureNonce, timeStamp));
            if (this.HeaderDictionary != null)
            {
                foreach (var item in HeaderDictionary)
                {
                    headerData.Add(item.Key, item.Value);
                }
            }

            // The lookup ignores case, so a caller-supplied "usertoken" header stops the automatic
            // one. Outside an ASP.NET request, HttpContext.Current is null and no token is added.
            if (!DictionaryHelper.ContainsKeyIgnoreCase(headerData, "UserToken"))
            {
                var currentRequest = HttpContext.Current?.Request;

                if (currentRequest != null)
                //读取UserToken，cookie中优先，其次header
                {
                    string userToken = currentRequest.Cookies["UserToken"]?.Value;
                    if (string.IsNullOrEmpty(userToken))
                    {
                        userToken = currentRequest.Headers["UserToken"];
                    }

                    // The value may be null when neither the cookie nor the header is present on
                    // the current request.
                    headerData.Add("UserToken", userToken);
                }
            }

            // A new HttpRequestHelper is built for each call and gets this object's
            // CookieDictionary, so the cookie handling described on that property applies across
            // calls.
            var data = new HttpRequestHelper()
            {
                Referer = this.Referer,
                TimeoutSecond = TimeoutSecond,
                HeaderDictionary = headerData,
                CookieDictionary = CookieDictionary,
                AllowAutoRedirect =AllowAutoRedirect
            }.Post(url, postData);

            return data;

        }

        /// <summary>
        /// 以Get方式请求WebApi
        /// <para>当请求本系统内部接口时，header请求头中将自动判断是否携带了客户端的UserToken，如果有，将会读取Cookie中的UserToken，没有的话会读取Header中的UserToken</para>
        /// </summary>
        /// <returns></returns>
        public string Get()
        {
            return this.Get(null);
        }

        /// <summary>
        /// 以Get方式请求WebApi
        /// <para>当请求本系统内部接口时，header请求头中将自动判断是否携带了客户端的UserToken，如果有，将会读取Cookie中的UserToken，没有的话会读取Header中的UserToken</para>
        /// </summary>
        /// <param name="queryString">以“键值对”的方式拼接的Url后的参数，如果Api 路径中已包含参数，拼接的时候将会自动加上&符号</param>
        /// <returns></returns>
        public string Get(Dictionary<string, string> queryString)
        {
            // Null is treated as an empty set of parameters.
            if (queryString == null)
            {
                queryString = new Dictionary<string, string>();
            }

            // Item1 is the URL-encoded "a=1&b=2" form that is appended to the address; signing
            // uses signData below instead.
            var query = GetQueryString(queryString);
            string url = this.Api;
            // Copying keeps the caller's dictionary unchanged while embedded parameters are merged
            // in.
            var signData = new Dictionary<string, string>(queryString);
            int queryIndex = url.IndexOf("?");
            if (queryIndex >= 0)
            {
                // HttpUtility.ParseQueryString returns a null key for parts with no "=", and those
                // are skipped, just as CheckSignature skips empty keys.
                var embedded = HttpUtility.ParseQueryString(url.Substring(queryIndex + 1));
                foreach (string key in embedded.AllKeys)
                {
                    if (string.IsNullOrEmpty(key))
                    {
                        continue;
                    }
                    if (signData.ContainsKey(key))
                    {
                        // The embedded value comes first because it sits earlier in the URL; the
                        // server's QueryString joins repeated keys with commas in that order. For
                        // example, Api "...?t=1" plus t=2 sends "?t=1&t=2", the server sees "1,2"
                        // and signData holds "1,2".
                        signData[key] = embedded[key] + "," + signData[key];
                    }
                    else
                    {
                        signData.Add(key, embedded[key]);
                    }
                }
            }
            // With an empty dictionary, Item1 is "", so the URL ends in a bare "?" or "&".
            if (url.IndexOf("?") < 0)
            {
                url = url + "?" + query.Item1;
            }
            else
            {
                url = url + "&" + query.Item1;
            }

            var timeStamp = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss");
            var signatureNonce = Guid.NewGuid().ToString("N");


            Dictionary<string, string> headerData = new Dictionary<string, string>();
            headerData.Add("AccessKeyId", _AccessKeyId);
            headerData.Add("SignatureNonce", signatureNonce);
            headerData.Add("Timestamp", timeStamp);
            // The parameters in the dictionary and any query already embedded in Api are signed
            // together, matching the whole query string that CheckSignature reads.
            headerData.Add("Signature", GetSignature(_AccessKeyId, _AccessKeySecret, GetQueryString(signData).Item2, signatureNonce, timeStamp));
            // The rule is the same as in Post: caller headers must not repeat the four signing
            // keys in the same case.
            if (this.HeaderDictionary != null)
            {
                foreach (var item in HeaderDictionary)
                {
                    headerData.Add(item.Key, item.Value);
                }
            }

            // The token comes from the current request only when no header of that name was
            // supplied, with the cookie first and then the header.
            if (!DictionaryHelper.ContainsKeyIgnoreCase(headerData, "UserToken"))
            {
                var currentRequest = HttpContext.Current?.Request;

                if (currentRequest !=null)
                //读取UserToken，cookie中优先，其次header
                {
                    string userToken = currentRequest.Cookies["UserToken"]?.Value;
                    if (string.IsNullOrEmpty(userToken))
                    {
                        userToken = currentRequest.Headers["UserToken"];
                    }

                    headerData.Add("UserToken", userToken);
                }
            }

            var data = new HttpRequestHelper()
            {
                Referer = this.Referer,
                TimeoutSecond = TimeoutSecond,
                HeaderDictionary = headerData,
                CookieDictionary = CookieDictionary,
                AllowAutoRedirect = AllowAutoRedirect
            }.Get(url);

            return data;
        }

        /// <summary>
        /// Both the sender and CheckSignature call this method, so any change to the format breaks
        /// verification unless both sides change. Example: id "k", nonce "n", timestamp T and query
        /// "a1b2" give "AccessKeyIdkSignatureNonce=nTimeStampTa1b2". That string is lowercased and
        /// signed with the secret, so values differing only in letter case sign the same.
        /// </summary>
        private static string GetSignature(string accessKeyId, string accessKeySecret, string query, string signatureNonce, string timeStamp)
        {
            if (query == null)
            {
                query = "";
            }
            query = $"AccessKeyId{accessKeyId}SignatureNonce={signatureNonce}TimeStamp{timeStamp}{query}";
            return new HmacSha1().SignString((query).ToLower(), accessKeySecret);
        }

        /// <summary>
        /// 验证WebApi签名
        /// </summary>
        /// <param name="request"></param>
        /// <param name="accessKeySecret"></param>
        /// <param name="timestampInterval">时间戳时间偏差范围，单位分钟，默认5分钟</param>
        /// <returns></returns>
        public static TipsInfo CheckSignature(HttpRequestBase request, string accessKeySecret, int timestampInterval = 5)
        {
            // Each failure sets State to 0 with a message and returns at once; on success the
            // TipsInfo is returned exactly as constructed.
            TipsInfo api = new TipsInfo();
            if (request == null)
            {
                api.State = 0;
                api.Msg = "request is null";
                return api;
            }

            // These header names must match the ones Post and Get add.
            string accessKeyId = request.Headers["AccessKeyId"];
            string signatureNonce = request.Headers["SignatureNonce"];
            string timeStamp = request.Headers["Timestamp"];
            string signature = request.Headers["Signature"];

            if (string.IsNullOrEmpty(accessKeyId))
            {
                api.State = 0;
                api.Msg = "AccessKeyId in the request header has not set";
                return api;
            }

            // StringHelper.IsDateTime screens the value before the DateTime.Parse call below.
            if (!StringHelper.IsDateTime(timeStamp))
            {
                api.State = 0;
                api.Msg = "Timestamp in the request header is error, Timestamp must be the GMT time and format is yyyy-MM-dd HH:mm:ss";
                return api;
            }

            if (string.IsNullOrEmpty(signatureNonce))
            {
                api.State = 0;
                api.Msg = "SignatureNonce in the request header is not set";
                return api;
            }
            if (string.IsNullOrEmpty(signature))
            {
                api.State = 0;
                api.Msg = "Signature in the request header is not set";
                return api;
            }

            // The caller resolves the secret from the AccessKeyId; an empty secret is reported as
            // an unknown key id.
            if (string.IsNullOrEmpty(accessKeySecret))
            {
                api.State = 0;
                api.Msg = "AccessKeyId is error, no matching AccessKeySecret";
                return api;
            }

            //验证时间戳
            var timeDelta = DateTime.Parse(DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss")) - DateTime.Parse(timeStamp);

            // Only negative values are reset; 0 is kept and requires the timestamp to fall within
            // the same second as the server clock.
            if (timestampInterval < 0)
            {
                timestampInterval = 5;
            }

            if (timeDelta.TotalMinutes > timestampInterval || timeDelta.TotalMinutes < -1 * timestampInterval)
            {
                api.State = 0;
                api.Msg = "Timestamp has exceeded the allowed time range";
                return api;
            }

            //将签名存储到缓存中，一定时间以内，禁止相同的签名进行请求
            string signatureCacheKey = "WebApiSignatureNonce_" + signature;
            if (CacheHelper.Get(signatureCacheKey) == null)
            {
                // The signature is cached before it is verified, so a request with a bad signature
                // also occupies its cache slot.
                // A timestamp stays valid for up to twice the window from now, plus the truncated
                // seconds, so the entry must outlive that span.
                CacheHelper.Add(signatureCacheKey, "", timestampInterval * 2 + 1);
            }
            else
            {
                api.State = 0;
                api.Msg = "SignatureNonce already exists, do not repeat the request";
                return api;
            }

            //拼接成get的参数形式 如：?id=1&type=2
            var method = request.HttpMethod;
            string query = null;
            var formData = new Dictionary<string, string>();
            if (method.Equals("post", StringComparison.OrdinalIgnoreCase))
            {
                // Unvalidated.Form reads the values without ASP.NET request validation, so markup
                // in form fields does not throw. Repeated form keys arrive comma-joined.
                var form = request.Unvalidated.Form;
                foreach (string key in form.AllKeys)
                {
                    if (!string.IsNullOrEmpty(key))
                    {
                        formData.Add(key, form[key]);
                    }
                }
                query = GetQueryString(formData).Item2;
            }
            else
            {
                var get = request.QueryString;
                foreach (string key in get.AllKeys)
                {
                    if (!string.IsNullOrEmpty(key))
                    {
                        formData.Add(key, get[key]);
                    }
                }
                query = GetQueryString(formData).Item2;
            }

            //接收到的签名和服务器计算出来的签名是否一致
            if (!GetSignature(accessKeyId, accessKeySecret, query, signatureNonce, timeStamp).Equals(signature))
            {
                api.State = 0;
                api.Msg = "invalid signature";
                return api;
            }

            return api;

        }

        /// <summary>
        /// 把数组所有元素排序，并按照“键=值”的模式进行拼接
        /// SignatureNonce-时间戳-全部参数进行参照ascii排序好的后进行拼接
        /// </summary>
        /// <param name="parames"></param>
        /// <returns></returns>
        private static Tuple<string, string> GetQueryString(Dictionary<string, string> parames)
        {
            // Item1 is the URL-encoded "k=v&k=v" string and Item2 is the raw "kvkv" string used
            // for signing; both are "" for null or empty input.
            if (parames == null)
            {
                return new Tuple<string, string>("", "");
            }

            if (parames.Count == 0)
            {
                return new Tuple<string, string>("", "");
            }

            // Sorting uses SortedDictionary's default string comparer, so the sender and
            // CheckSignature get the same order. Example: {b:"2", a:"1"} gives ("a=1&b=2",
            // "a1b2").
            IEnumerator<KeyValuePair<string, string>> dem = new SortedDictionary<string, string>(parames).GetEnumerator();
            StringBuilder str = new StringBuilder("");
            StringBuilder str2 = new StringBuilder("");
            while (dem.MoveNext())
            {
                var key = dem.Current.Key;
                var value = dem.Current.Value;
                if (!string.IsNullOrEmpty(key))
                {
                    // UrlEncode returns null for an empty value, and StringBuilder appends nothing
                    // for null, so an empty value produces "k=".
                    str.Append("&").Append(UrlEncode(key)).Append("=").Append(UrlEncode(value));
                    str2.Append(key).Append(value);
                }
            }
            // Substring(1) drops the leading "&" added before the first pair.
            return new Tuple<string, string>(str.ToString().Substring(1), str2.ToString());
        }

        /// <summary>
        /// 将字符串UrlEncode编码,UTF-8
        /// </summary>
        private static string UrlEncode(string value)
        {
            // Null is returned for empty input, which GetQueryString relies on StringBuilder to
            // ignore.
            if (string.IsNullOrEmpty(value))
            {
                return null;
            }
            else
            {
                return HttpUtility.UrlEncode(value, Encoding.UTF8);
            }
        }

    }
}
