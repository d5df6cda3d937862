/*
 * Serves read-only site data as JSON strings, with each endpoint creating its own database context
 * through DbHelper. Queries are delegated to SiteBLL, AdministratorBLL, WebUrlBuildBLL or
 * PopupDataListBLL. Parameters come from the query string and are converted with
 * StringHelper.Format. Lookups keyed by an id stop early with an empty string or null when the id
 * is not above zero. GetCurrentSiteData and GetList each feed an id from one call into another and
 * reuse one context for that chain.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Web.Mvc;
using ValsaLia.Utils;
using ValsaLia.Common;
using ValsaLia.BLL;

namespace ValsaLia.Web.WebApi
{
    public class SiteDataApi
    {


        [WebApi("Site.GetCurrentSiteData", "get", true, "根据当前管理员uid或usertoken参数，获取当前正在管理的站点数据")]
        public static string GetCurrentSiteData(System.Web.HttpRequestBase requestBase)
        {
            var queryData = requestBase.QueryString;
            int uid = StringHelper.Format<int>(queryData["uid"]);
            string usertoken = StringHelper.Format<string>(queryData["usertoken"]);
            var dbContext = DbHelper.DbContext();
            // The token is consulted only when uid is not positive, so an explicit uid takes
            // precedence over usertoken.
            if (uid <= 0 && !string.IsNullOrEmpty(usertoken))
            {
                var loginingUserBLL = new LoginingUserBLL(dbContext);
                var userInfo = loginingUserBLL.GetUserByToken(usertoken);
                if (userInfo != null)
                {
                    uid = userInfo.Uid;
                }
            }
            // Reached with a non-positive uid when neither parameter identifies a user or the
            // token matched nobody; the answer is an empty string, not null.
            if (uid <= 0)
            {
                return "";
            }
            // The administrator's default site id chooses the row, so uid 5 whose default site is
            // 2 returns the data of site 2.
            int siteId = new AdministratorBLL(dbContext).GetDefaultSiteId(uid);
            dynamic data = new SiteBLL(dbContext).GetData(siteId);
            if (data == null)
            {
                return "";
            }
            return JsonHelper.JsonParse(data);
        }

        [WebApi("Site.GetData", "get", true, "根据id参数获取站点表(pa_site)匹配行数据")]
        public static string GetData(System.Web.HttpRequestBase requestBase)
        {
            var queryData = requestBase.QueryString;
            Int32 id = StringHelper.Format<Int32>(queryData["id"]);
            // Ids of zero or below are rejected before querying and answered with an empty string.
            if (id <= 0)
            {
                return "";
            }
            dynamic data = new SiteBLL(DbHelper.DbContext()).GetData(id);
            if (data == null)
            {
                return "";
            }
            return JsonHelper.JsonParse(data);
        }

        [WebApi("Site.GetUrl","get",true,"根据id参数获取站点的Url前缀，必传参数：id")]
        public static string GetUrl(System.Web.HttpRequestBase requestBase)
        {
           
            var queryData = requestBase.QueryString;
            Int32 id = StringHelper.Format<Int32>(queryData["id"]);
            // Unlike GetData, a non-positive id here yields null rather than an empty string.
            if (id <= 0)
            {
                return null;
            }
            // The third argument is true, the same value GetList passes when it attaches _Url to
            // each row.
            return WebUrlBuildBLL.GetSiteUrlPrefix(DbHelper.DbContext(), id, true);
        }

        [WebApi("Site.GetList", "get", true, "获取站点表(pa_site)的整表数据,如果需要创建url，请传递参数：createUrl=1")]
        public static string GetList(System.Web.HttpRequestBase requestBase)
        {
            var queryData = requestBase.QueryString;
            var createUrl = queryData["createUrl"];
            var dbContext = DbHelper.DbContext();
            var list = new SiteBLL(dbContext).GetList();
            // Url prefixes are computed only when createUrl is exactly the string 1, and any other
            // value returns the bare rows.
            if (createUrl == "1")
            {
                // Each row is handled as a string-keyed dictionary so that a computed _Url field
                // can be attached to it before serialisation.
                foreach (IDictionary<string, object> item in list)
                {
                    // The row's Id value must be an int for this cast, and it is read before the
                    // try below.
                    int siteId = (int)item["Id"];
                    // A failure while computing one site's url is swallowed, so that row lacks a
                    // fresh _Url while the loop goes on to the remaining rows.
                    try
                    {
                        // Adds the key when it is absent and assigns it otherwise, because Add
                        // throws when the key already exists.
                        if (!item.ContainsKey("_Url"))
                        {
                            item.Add("_Url", WebUrlBuildBLL.GetSiteUrlPrefix(dbContext, siteId, true));
                        }
                        else
                        {
                            item["_Url"] = WebUrlBuildBLL.GetSiteUrlPrefix(dbContext, siteId, true);
                        }
                    }
                    catch { }
                }
            }
            return JsonHelper.JsonParse(list);            
        }


        [WebApi("Site.GetOptions", "get", true, "获取站点表(pa_site)的所有选项数据")]
        public static string GetOptions(System.Web.HttpRequestBase requestBase)
        {
            var list = new SiteBLL(DbHelper.DbContext()).GetOptions();
            return JsonHelper.JsonParse(list);
        }

        [WebApi("Site.GetSelectedOptions", "get", true, "根据ids参数,获取站点表(pa_site)选项数据集，只输出label和value属性")]
        public static string GetSelectedOptions(System.Web.HttpRequestBase requestBase)
        {
            var queryData = requestBase.QueryString;
            string ids = queryData["ids"];
            // The ids string is passed to SiteBLL as received, with no parsing or check here.
            var list = new SiteBLL(DbHelper.DbContext()).GetSelectedOptions(ids);
            return JsonHelper.JsonParse(list);
        }

        [WebApi("Site.GetPopupOptions", "get", true, "获取站点表(pa_site)分页选项数据,用于前端数据选择器作为数据源")]
        public static string GetPopupOptions(System.Web.HttpRequestBase requestBase)
        {
            var queryData = requestBase.QueryString;
            // Passes pa_site as the table, id and remark as the two column names and id desc as
            // the ordering, and hands the whole query string to PopupDataListBLL.
            var result = new PopupDataListBLL(DbHelper.DbContext()).PopupDataList(queryData, "pa_site", "id", "remark", "id desc");
            return JsonHelper.JsonParse(result);
        }
    }   
}
