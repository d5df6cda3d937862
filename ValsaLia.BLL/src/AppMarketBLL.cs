/*
 * Fetches one page of plugin market entries from a configured HTTP endpoint, flags the entries
 * already installed locally, and asks a second configured endpoint to install a plugin. The
 * constructor loads CmsConfig, which supplies both endpoint URLs. GetList writes the paging totals
 * from the reply back into the caller's PageInfo. Install posts account, domain, plugin and IP
 * details, and adds an invalidate flag when the stored license fails CheckLincese. Exceptions from
 * the post or from parsing its reply are turned into a TipsInfo with State 0 and the exception
 * message.
 */
namespace ValsaLia.BLL
{
    using System;
    using System.Collections.Generic;
    using ValsaLia.Common;

public class AppMarketBLL
    {
        /// <summary>
        /// 当前使用网站配置文件
        /// </summary>
        public CmsConfig CmsConfig { get; set; }

        /// <summary>
        /// 初始化
        /// </summary>
        public AppMarketBLL()
        {
            // The config is read once here, so both methods use this instance's CmsConfig until
            // the property is reassigned.
            CmsConfig = Utils.ConfigModelBase<CmsConfig>.Get();
        }


        // 获取产品列表
        public IEnumerable<PluginMarketModel> GetList(Utils.PageInfo pageInfo, string free, string keyword, string classifyId)
        {
            string url = CmsConfig.PluginMarketApi;

            ValsaLia.Utils.HttpRequestHelper http = new Utils.HttpRequestHelper();
            Dictionary<string, string> pattameters = new Dictionary<string, string>();
            pattameters.Add("currentPage", pageInfo.CurrentPage.ToString());
            pattameters.Add("PageSize", pageInfo.PageSize.ToString());
            pattameters.Add("isFree", free);
            pattameters.Add("keyword", keyword);
            pattameters.Add("classifyId", classifyId);

            // The reply is read as dynamic and must carry PageInfo and Data members; a null parse
            // returns an empty list and leaves pageInfo untouched.
            var data = Utils.JsonHelper.DeserializeObject<dynamic>(http.Get(url, pattameters));
            List<PluginMarketModel> list = new List<PluginMarketModel>();
            if (data == null)
            {
                return list;
            }
            // These values overwrite the caller's PageInfo, so after the call it holds the
            // server's totals rather than the values that were sent.
            pageInfo.CurrentPage = data.PageInfo.CurrentPage;
            pageInfo.RecordCount = data.PageInfo.RecordCount;
            pageInfo.PageCount = data.PageInfo.PageCount;
            pageInfo.CurrentPage = data.PageInfo.CurrentPage;

            PluginAdminBLL pluginBLL = new PluginAdminBLL();
            foreach (var item in data.Data)
            {

                string pluginName = item.Name;
                PluginMarketModel mode = new PluginMarketModel();
                mode.Id = item.Id;
                mode.Title = item.Title;
                mode.Name = pluginName;
                mode.Price = item.Price;
                mode.Thumbnail = item.Thumbnail;
                mode.Description = item.Summary;
                mode.Url = item.Url;
                // IsInstalled is set to 1 only when a local plugin has the same Name; otherwise it
                // keeps the model's default value.
                if (pluginBLL.IsExists(pluginName))
                {
                    mode.IsInstalled = 1;
                }
                list.Add(mode);
            }


            return list;
        }

        // 安装插件
        public Utils.TipsInfo Install(int pluginId,string name)
        {
            Utils.TipsInfo tips = new Utils.TipsInfo(); 
            string url = CmsConfig.PluginInstallApi;
            ValsaLia.Utils.HttpRequestHelper http = new Utils.HttpRequestHelper();
            Dictionary<string, string> pattameters = new Dictionary<string, string>();
            var config = Utils.ConfigModelBase<Utils.SystemConfig>.Get();
            pattameters.Add("accessKeyId", config.AccessKeyId);
            pattameters.Add("domain", Utils.ConfigModelBase < Utils.SystemConfig>.Get().Domain);
            pattameters.Add("pluginId", pluginId.ToString());
            pattameters.Add("name", name);
            pattameters.Add("clientIp", Utils.StringHelper.GetClientIP());
            pattameters.Add("serverIp", Utils.StringHelper.GetServerIP());
            // The invalidate flag is sent only when the license check fails; a passing check
            // leaves the parameter out entirely.
            if (!CheckLincese(name))
            {
                pattameters.Add("invalidate", "false");
            }

             
            string result = null;  
            try
            {
                result = http.Post(url, pattameters); 
            }
            catch (Exception e)
            {
                tips.State = 0;
                tips.Msg = e.Message;
            }
            if (tips.State == 0)
            {
                return tips;
            }
            // An empty or null reply body counts as a failed install with a fixed message.
            if (string.IsNullOrEmpty(result))
            {
                tips.State = 0;
                tips.Msg = "对不起，安装失败!";
            }
            else
            {
                try
                { 
                    // On a successful parse the server's TipsInfo replaces the local object
                    // completely.
                    tips = ValsaLia.Utils.JsonHelper.DeserializeObject<Utils.TipsInfo>(result);
                }
                catch (Exception e)
                {
                    tips.State = 0;
                    tips.Msg = e.Message;
                }
            }

            return tips;
        }
        /// <summary>
        /// 检查License
        /// </summary>
        /// <param name="pluginName"></param>
        /// <returns></returns>
        private bool CheckLincese(string pluginName)
        {
            // The license is valid only if it equals, ignoring case, the signature of the plugin
            // name computed with the access key secret. An empty signature always fails, even when
            // the stored license is also empty.
            bool success = false;
            string mixedLincese = GetPluginsBLL.GetLicense(pluginName);
            string key = Utils.ConfigModelBase<Utils.SystemConfig>.Get().AccessKeySecret;
            string signedStr = Common.CommonHelper.GetSignString(pluginName, key);
            if (string.IsNullOrEmpty(signedStr))
            {
                success = false;
            }
            else if (signedStr.Equals(mixedLincese, StringComparison.OrdinalIgnoreCase))
            {
                success = true;
            }
            return success;
        }
    }
}
