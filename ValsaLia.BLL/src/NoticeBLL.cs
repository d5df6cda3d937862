/*
 * Builds notice lists for the member and admin views and fetches a remote platform notice feed.
 * The two instance entry points read a column id from the member-center config and pass it to
 * GetInfoList. GetInfoList resolves the column to its table, reads the newest published rows and
 * attaches a page URL to each, with every lookup sharing the context given to the constructor.
 * GetCmsNotice is static and layers an in-memory cache, a remote request and a local file copy.
 */
using System.Collections.Generic;
using System.Linq;
using ValsaLia.Utils;
using ValsaLia.Common;
using ValsaLia.Utils.ORM;

namespace ValsaLia.BLL
{
    /// <summary>
    /// 通知公告
    /// </summary>
    public class NoticeBLL
    {
        private DataBaseContext _DbContext;
        public NoticeBLL(DataBaseContext dbContext = null)
        {
            // Without a supplied context a new one is created, and the column, table and URL
            // lookups below all reuse it.
            _DbContext = dbContext ?? DbHelper.DbContext();
        }

        /// <summary>
        /// 学员端公告
        /// </summary>
        /// <param name="showNum">显示数量</param>
        public IEnumerable<dynamic> GetMemberNotice(int showNum)
        {
            int columnId = ConfigModelBase<MemberCenterConfig>.Get().MemberNoticeColumnId;

            return GetInfoList(columnId, showNum);
        }

        /// <summary>
        /// 管理员公告
        /// </summary>
        /// <param name="showNum">显示数量</param>
        public IEnumerable<dynamic> GetAdminNotice(int showNum)
        {
            int columnId = ConfigModelBase<MemberCenterConfig>.Get().AdminNoticeColumnId;

            return GetInfoList(columnId, showNum);
        }


        /// <summary>
        /// 获取会员中心通知
        /// </summary>
        private IEnumerable<dynamic> GetInfoList(int columnId, int showNum)
        {
            IEnumerable<dynamic> list = new List<dynamic>();
            ColumnBLL columnBLL = new ColumnBLL(_DbContext);
            dynamic column = columnBLL.GetData(columnId);
            // A missing column or table yields an empty list rather than an error.
            if (column == null)
            {
                return list;
            }
            int tableId = column.TableId;
            InfoTableBLL tableBLL = new InfoTableBLL(_DbContext);
            dynamic table = tableBLL.GetData(tableId);
            if (table == null)
            {
                return list;
            }
            string tableName = table.Name;
            int siteId = table.SiteId;
            string urlSymbol = table.UrlSymbol;
            // Zero or negative counts fall back to ten, so GetMemberNotice(0) returns at most 10
            // notices.
            if (showNum <= 0)
            {
                showNum = 10;
            }
            InfoData infoData = new InfoData(tableName);
            // Only rows that are published, online and not expired are read, newest date first,
            // limited to showNum; ToList runs the query once, so the rows the loop extends are the
            // ones returned.
            list = infoData.GetList(showNum, columnId, "id,columnId,title,thedate", "state=1 and isOnline=1 and IsExpire=0", null, "thedate desc").ToList();
            foreach (var item in list)
            {
                // Each row is treated as a string-keyed dictionary and gains a Url entry built
                // from its table, site and id.
                string url = WebUrlBuildBLL.GetInfoUrl(_DbContext, tableName, urlSymbol, siteId, (int)item.Id);
                ((IDictionary<string, dynamic>)item).Add("Url", url);
            }
            return list;
        }


        /// <summary>
        /// 平台通知
        /// </summary>
        /// <returns></returns>
        public static IEnumerable<dynamic> GetCmsNotice()
        {
            string key = "CmsOfficialNotice";
            // A cached list is returned as is, skipping the request and file work until the entry
            // added below expires.
            var list = CacheHelper.Get<IEnumerable<dynamic>>(key);
            if (list != null)
            {
                return list;
            }

            string path = "/AppData/temp/CmsOfficialNoticeData.json";
            if (!IOHelper.FileIsExists(path))
            {
                // Creating an empty file first lets the fallback read below succeed before any
                // feed has been saved.
                IOHelper.CreateFile(path, "", false);
            }
            string data = null;
            var config = ConfigModelBase<CmsConfig>.Get();
            string api = config.CmsNoticeApi;
            if (string.IsNullOrEmpty(api))
            {
                // Without a configured endpoint nothing is fetched or cached.
                return new List<dynamic>();
            }
            try
            {
                HttpRequestHelper requestHelper = new HttpRequestHelper();
                requestHelper.TimeoutSecond = 30;
                data = requestHelper.Get(api);
            }
            catch
            {
                data = null;
            }
            // A non-empty response overwrites the local copy; an exception or an empty response
            // falls back to the last saved copy, which may itself be empty.
            if (!string.IsNullOrEmpty(data))
            {
                IOHelper.UpdateFile(path, data);
            }
            else
            {
                data = IOHelper.ReadFile(path, "UTF-8");
            }
            if (!string.IsNullOrEmpty(data))
            {
                try
                {
                    list = JsonHelper.DeserializeObject<IEnumerable<dynamic>>(data);
                }
                catch
                {
                    // Unparseable JSON yields an empty list instead of an exception.
                    list = new List<dynamic>();
                }
            }
            if (list == null)
            {
                list = new List<dynamic>();
            }
            // Even an empty result is cached, with an expiry value of 60, so the feed is requested
            // again only after that entry lapses.
            CacheHelper.Add(key, list, 60);
            return list;
        }
    }
}
