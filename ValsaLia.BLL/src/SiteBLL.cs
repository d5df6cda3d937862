/*
 * Reads site rows from the pa_site table through QueryToDynamic.CacheQuery and answers every
 * lookup by filtering that list in memory. A request's domain and application path are resolved to
 * a site id and template directory, where null means the system default template. Sites are also
 * turned into value/label options and filtered to those a non-super administrator may manage,
 * using AdministratorBLL with the same database context.
 */
using ValsaLia.Common;
using ValsaLia.DAL;
using ValsaLia.Utils;
using ValsaLia.Utils.ORM;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Web;

namespace ValsaLia.BLL
{
    public class SiteBLL
    {
        private string _Table;
        private DataBaseContext _DbContext;

        public SiteBLL(DataBaseContext dbContext = null)
        {
            this._Table = "pa_site";
            // When no context is passed, one comes from DbHelper.DbContext(). AdministratorBLL
            // instances below receive this same context.
            this._DbContext = dbContext ?? DbHelper.DbContext();
        }

        public IEnumerable<dynamic> GetList()
        {
            return QueryToDynamic.CacheQuery(this._DbContext, this._Table);
        }

        public int GetDefaultSiteId()
        {
            // Takes the first row with IsDefault equal to 1. If none matches, the null-conditional
            // gives null and the result falls back to 0, so 0 means no default site.
            return this.GetList().Where(c => c.IsDefault == 1).FirstOrDefault()?.Id ?? 0;
        }

        /// <summary>
        /// 根据站点编号获取模板目录
        /// </summary>
        public string GetTemplateDirectory(int siteId)
        {
            string templateDirectory = null;
            // Returns null when no row's Id equals siteId.
            var siteItem = this.GetList().Where(item => item.Id.Equals(siteId)).FirstOrDefault();
            if (siteItem != null)
            {
                templateDirectory = siteItem.TemplateDirectory;
            }
            return templateDirectory;
        }

        /// <summary>
        /// 根据虚拟目录和域名获取模板目录
        /// </summary>
        public dynamic GetTemplateDirectory(string domain, string applicationPath, ref int siteId)
        {
            // siteId is reset first, so it is 0 on every path that returns null.
            siteId = 0;
            string templateDirectory = null;
            dynamic siteItem = null;

            //后台和会员中心使用系统默认模板
            var config = ConfigModelBase<SystemConfig>.Get();
            string adminDomain = StringHelper.DomainFormat(config.AdminDomain);
            string memberDomain = StringHelper.DomainFormat(config.MemberDomain);
            // While the admin area has no domain of its own, requests on its path use the default
            // template. The "member" path below follows the same rule.
            if (string.IsNullOrEmpty(adminDomain) && applicationPath.Equals(config.AdminPath, StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }
            if (string.IsNullOrEmpty(memberDomain) && applicationPath.Equals("member", StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }
            //支付页使用系统默认模板
            if (applicationPath.Equals("e", StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }

            //如果不是绑定站点，则不使用站点模板
            if (!string.IsNullOrEmpty(adminDomain) && domain.Equals(adminDomain, StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }
            if (!string.IsNullOrEmpty(memberDomain) && domain.Equals(memberDomain, StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }

            #region
            // The directory match wins over the domain. For example, if path "news" matches site
            // A's Directory and the domain matches site B, site A is chosen.
            if (!string.IsNullOrEmpty(applicationPath))
            {
                siteItem = this.GetList().Where(item => applicationPath.Equals(item.Directory, StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
            }

            if (siteItem == null)
            {
                // Falls back to a domain match only when no directory matched or the path was
                // empty.
                siteItem = this.GetList().Where(item => domain.Equals(item.Domain, StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
            }
            if (siteItem != null)
            {
                siteId = siteItem.Id;
                templateDirectory = siteItem.TemplateDirectory;
            }
            #endregion
            return templateDirectory;
        }

        /// <summary>
        /// 检测当前站点下是否存在栏目
        /// </summary>
        /// <param name="siteId">站点编号</param>
        /// <returns></returns>
        public bool HasColumn(int siteId)
        {
            return DbDataBasicMethod.IsExists(this._DbContext, "pa_column", "siteId", siteId);
        }

        /// <summary>
        /// 根据站点编号获取信息
        /// </summary>
        public dynamic GetData(int siteId)
        {
            return this.GetList().Where(item => item.Id == siteId).FirstOrDefault();
        }

        /// <summary>
        /// 根据选中的值获取已选中的选项(值,标题)
        /// </summary>
        /// <param name="ids"></param>
        /// <returns></returns>
        public IEnumerable<OptionsItem> GetSelectedOptions(string ids)
        {
            var optionsItems = new List<OptionsItem>();
            // After StringHelper.Unique<int> processes the list, an empty result yields an empty
            // option list.
            ids = StringHelper.Unique<int>(ids);
            if (string.IsNullOrEmpty(ids))
            {
                return optionsItems;
            }
            // Each Id is compared as a string with the split parts, so results follow GetList
            // order, not the order of ids.
            var items = this.GetList().Where(c => ids.Split(',').Contains((string)c.Id.ToString()));
            foreach (var item in items)
            {
                // Remark supplies the label shown for a site.
                optionsItems.Add(new OptionsItem { value = item.Id, label = item.Remark });
            }
            return optionsItems;
        }

        /// <summary>
        /// 获取选项集合
        /// </summary>
        public IEnumerable<OptionsItem> GetOptions()
        {
            var optionsItems = this.GetList().Select(c => new OptionsItem { value = c.Id, label = c.Remark });
            return optionsItems;
        }

        /// <summary>
        /// 获取可管理的站点选项集合
        /// </summary>
        public IEnumerable<OptionsItem> GetCanAdminOptions(ValsaLia.Utils.CurrentUser currentUser)
        {
            // Without a user, every site option is returned unfiltered.
            if (currentUser == null)
            {
                return this.GetOptions();
            }

            var optionsItems = this.GetOptions();
            var administratorBLL = new AdministratorBLL(this._DbContext);
            if (!currentUser.IsSuperAdmin)
            {
                var siteIdList = administratorBLL.GetAdminSiteIds(currentUser);
                // Non-super administrators keep only options whose value is in their permitted
                // site ids.
                optionsItems = optionsItems.Where(c => siteIdList.Contains(c.value));
            }

            return optionsItems;
        }

        public IEnumerable<dynamic> GetList(CurrentUser currentUser)
        {
            var items = this.GetList();
            // Unlike GetCanAdminOptions, currentUser must not be null here.
            if (currentUser.IsSuperAdmin)
            {
                return items;
            }

            //当前管理员有权限站点集合
            var administratorBLL = new AdministratorBLL(this._DbContext);
            var idsList = administratorBLL.GetAdminSiteIds(currentUser);
            // An administrator with no permitted sites gets an empty list.
            if (idsList.Count() == 0)
            {
                return new List<dynamic>();
            }
            items = items.Where(c => idsList.Contains(c.Id));
            return items;
        }
    }
}
