/*
 * Site administration endpoints, each a static method bound by the WebApi attribute to a name and
 * HTTP verb, which reads request values and returns a JSON string. Add, edit and delete build an
 * MvcControllerContext for the pa_site table and pass it to AddBLL, EditBLL or DeleteBLL inside a
 * transaction on one DataBaseContext. Add and edit first go through SetRelative and stop when its
 * State is 0. After a successful change, the cached pa_site data and the site's URL prefix entry
 * are dropped. GetCurrentUser resolves the caller from a UserToken header or cookie.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Web;
using ValsaLia.BLL;
using ValsaLia.Common;
using ValsaLia.Utils;
using ValsaLia.Utils.ORM;

namespace ValsaLia.Web.WebApi
{
    public class SiteAdminApi
    {
        /// <summary>
        /// 删除站点
        /// </summary>
        /// <param name="requestBase"></param>
        /// <returns></returns>
        [WebApi("SiteAdmin.Delete", "Post", true, "删除站点")]
        public static string SiteDelete(HttpRequestBase requestBase)
        {
            // One context serves the column check, the user lookup and the delete; the using block
            // below disposes it.
            DataBaseContext DbContext = DbHelper.DbContext();
            TipsInfo TipsInfo = new TipsInfo();
            NameValueCollection NameValueCollection = requestBase.Form;
            int Id = StringHelper.Format<int>(NameValueCollection["id"], "");
            SiteBLL bll = new SiteBLL(DbContext);
            // Deletion is refused while the site still has columns, so State 0 and a message are
            // returned before any transaction starts.
            if (bll.HasColumn(Id))
            {
                TipsInfo.State = 0;
                TipsInfo.Msg = "当前站点下存在栏目，不能直接删除！";
                return JsonHelper.JsonParse<TipsInfo>(TipsInfo);
            }

            // The context names the target table, says attachments and custom fields are included,
            // and carries the posted form as Data for the delete.
            MvcControllerContext context = new MvcControllerContext(null);
            context.CurrentUser = GetCurrentUser(requestBase, DbContext);
            context.Table = "pa_site";
            context.TipsInfo = TipsInfo;
            context.IncludeAttachments = true;
            context.IncludeCustomField = true;
            context.TableType = TableTypeEnum.TextTable;
            context.Data = NameValueCollection;
            context.DbContext = DbContext;
            DeleteBLL DeleteBLL = new DeleteBLL();
            using (DbContext)
            {
                // The commit runs whatever State DeleteBLL reports; only the cache clean-up below
                // depends on success.
                DbContext.TransactionBegin();
                TipsInfo = DeleteBLL.Delete(context);
                DbContext.TransactionCommit();
            }
            // State 1 means success: cached pa_site data and this site's entry in the URL prefix
            // dictionary are dropped, so later reads rebuild them.
            if (TipsInfo.State == 1)
            {
                DbCacheHelper.Remove(context.Table);
                WebUrlBuildBLL.RemoveSiteUrlPrefixDicKey(Id);
            }

            return JsonHelper.JsonParse<TipsInfo>(TipsInfo);
        }

        /// <summary>
        /// 编辑站点
        /// </summary>
        /// <param name="requestBase"></param>
        /// <returns></returns>
        [WebApi("SiteAdmin.Edit", "Post", true, "站点编辑")]
        public static string SiteEdit(HttpRequestBase requestBase)
        {
            DataBaseContext DbContext = DbHelper.DbContext();
            TipsInfo TipsInfo = new TipsInfo();
            // The form is copied into a new collection because SetRelative writes the normalized
            // domain back into Data, and Request.Form is read-only.
            NameValueCollection formCollection = new NameValueCollection();
            foreach (string key in requestBase.Form.Keys)
            {
                formCollection.Add(key, requestBase.Form[key]);
            }
            int Id = StringHelper.Format<int>(formCollection["id"], "");
            MvcControllerContext context = new MvcControllerContext(null);
            context.CurrentUser = GetCurrentUser(requestBase, DbContext);
            context.Table = "pa_site";
            context.TipsInfo = TipsInfo;
            context.IncludeAttachments = true;
            context.IncludeCustomField = true;
            context.TableType = TableTypeEnum.TextTable;
            context.Data = formCollection;
            context.DbContext = DbContext;

            // SetRelative validates and normalizes the data before any write; on State 0 its
            // message is returned unchanged.
            TipsInfo = SetRelative(context);
            if (TipsInfo.State == 0)
            {
                return JsonHelper.JsonParse<TipsInfo>(TipsInfo);
            }
            EditBLL EditBLL = new EditBLL();
            using (DbContext)
            {
                DbContext.TransactionBegin();
                TipsInfo = EditBLL.Edit(context);
                DbContext.TransactionCommit();
            }
            if (TipsInfo.State == 1)
            {
                DbCacheHelper.Remove(context.Table);
                WebUrlBuildBLL.RemoveSiteUrlPrefixDicKey(Id);
            }

            return JsonHelper.JsonParse<TipsInfo>(TipsInfo);
        }

        /// <summary>
        /// 添加站点
        /// </summary>
        /// <param name="requestBase"></param>
        /// <returns></returns>
        [WebApi("SiteAdmin.Add", "Post", true, "添加站点")]
        public static string SiteAdd(HttpRequestBase requestBase)
        {
            DataBaseContext DbContext = DbHelper.DbContext();
            TipsInfo TipsInfo = new TipsInfo();
            // The form is copied for the same reason as in SiteEdit: SetRelative rewrites the
            // domain entry.
            NameValueCollection formCollection = new NameValueCollection();
            foreach (string key in requestBase.Form.Keys)
            {
                formCollection.Add(key, requestBase.Form[key]);
            }

            // CreateType 1 with a positive CopySiteId asks for the new site to receive copies of
            // another site's columns; any other combination adds the site without copying.
            int CreateType = StringHelper.Format<int>(formCollection["CreateType"], "");
            int CopySiteId = StringHelper.Format<int>(formCollection["CopySiteId"], "");
            MvcControllerContext context = new MvcControllerContext(null);
            context.CurrentUser = GetCurrentUser(requestBase, DbContext);
            context.Table = "pa_site";
            context.TipsInfo = TipsInfo;
            context.IncludeAttachments = true;
            context.IncludeCustomField = true;
            context.TableType = TableTypeEnum.TextTable;
            context.Data = formCollection;
            context.DbContext = DbContext;

            TipsInfo = SetRelative(context);
            if (TipsInfo.State == 0)
            {
                return JsonHelper.JsonParse<TipsInfo>(TipsInfo);
            }

            ColumnBLL columnbll = new ColumnBLL(DbContext);
            AddBLL AddBLL = new AddBLL();
            using (DbContext)
            {
                DbContext.TransactionBegin();
                TipsInfo = AddBLL.Add(context);
                // DetailId, read after the add, is used as the new site's id, and the column copy
                // runs inside the same transaction.
                if (TipsInfo.State == 1 && CreateType == 1 && CopySiteId > 0)
                {
                    columnbll.CopyColumn(CopySiteId, context.DetailId);
                }

                // The commit happens only when State is 1; State reflects AddBLL alone, so
                // CopyColumn's outcome does not change it.
                if (TipsInfo.State == 1)
                {
                    DbContext.TransactionCommit();
                }
            }
            if (TipsInfo.State == 1)
            {
                //添加站点后需要清空站点数据缓存
                DbCacheHelper.Remove("pa_column");
                DbCacheHelper.Remove(context.Table);
                // The URL prefix entry is keyed by the new id held in context.DetailId.
                WebUrlBuildBLL.RemoveSiteUrlPrefixDicKey(context.DetailId);
            }

            return JsonHelper.JsonParse<TipsInfo>(TipsInfo);
        }

        [WebApi("SiteAdmin.SetCurrentSite", "Post", true, "设置默认管理站点")]
        public static string SetCurrentSite(HttpRequestBase requestBase)
        {
            NameValueCollection formCollection = requestBase.Form;
            var dbContext = DbHelper.DbContext();
            TipsInfo TipsInfo = new TipsInfo();
            CurrentUser CurrentUser = GetCurrentUser(requestBase, dbContext);
            // This handler checks for a logged-in user itself and answers State 0 when the token
            // resolves to no user.
            if (CurrentUser == null)
            {
                TipsInfo.State = 0;
                TipsInfo.Msg = "对不起，未登录或登录超时！";
                return JsonHelper.JsonParse<TipsInfo>(TipsInfo);
            }

            int Id = StringHelper.Format<int>(formCollection["id"], "");
            AdministratorBLL bll = new AdministratorBLL(dbContext);
            var siteIdList = bll.GetAdminSiteIds(CurrentUser);
            // Super admins may choose any id; others only an id returned by GetAdminSiteIds.
            // Example: a non-super admin with sites {3, 7} asking for id 5 is refused.
            if (!CurrentUser.IsSuperAdmin && !siteIdList.Contains(Id))
            {
                TipsInfo.State = 0;
                TipsInfo.Msg = "对不起，您没有权限管理此站点！";
                return JsonHelper.JsonParse<TipsInfo>(TipsInfo);
            }

            // On success the TipsInfo created at the start is returned unchanged, so the response
            // carries its default State and Msg.
            bll.SetDefaultSiteId(CurrentUser, Id);
            return JsonHelper.JsonParse<TipsInfo>(TipsInfo);
        }

        [WebApi("SiteAdmin.CanAdminSiteList", "Get", true, "获取可管理的站点")]
        public static string CanAdminSiteList(HttpRequestBase requestBase)
        {
            NameValueCollection DicRequest = requestBase.QueryString;
            var dbContext = DbHelper.DbContext();
            // The whole site list is loaded first, then narrowed in memory by permission, search
            // and paging.
            IEnumerable<dynamic> enumerable = new SiteBLL(dbContext).GetList();
            var LoginUser = GetCurrentUser(requestBase, dbContext);
            if (LoginUser == null)
            {
                // An unresolved user gets an empty string, not JSON.
                return "";
            }
            AdministratorBLL bll = new AdministratorBLL(dbContext);
            //如果不是超级管理员则非信息属于管理站点范围内的
            if (!LoginUser.IsSuperAdmin)
            {
                var siteIdList = bll.GetAdminSiteIds(LoginUser);
                // This is a deferred LINQ filter; the predicate runs when the sequence is split
                // into a page below.
                enumerable = enumerable.Where(c => siteIdList.Contains(c.Id));
            }
            PageInfo PageInfo = new PageInfo();
            // Page number and size are taken only when they parse as integers; otherwise PageInfo
            // keeps its own defaults.
            if (StringHelper.IsInt(DicRequest["currentPage"]))
            {
                PageInfo.CurrentPage = int.Parse(DicRequest["currentPage"]);
            }

            if (StringHelper.IsInt(DicRequest["pagesize"]))
            {
                PageInfo.PageSize = int.Parse(DicRequest["pagesize"]);
            }

            var seachField = DicRequest["searchField"];
            var searchKeyword = DicRequest["searchKeyword"];
            // Filtering needs both a field and a keyword. The field values are mutually exclusive,
            // so at most one filter applies, and an unknown field leaves the list unfiltered.
            // Matching is a case-sensitive substring test.
            if (!string.IsNullOrEmpty(seachField) && !string.IsNullOrEmpty(searchKeyword))
            {
                //搜索站点名
                if (seachField == "remark")
                {
                    enumerable = enumerable.Where(c => ((string)c.Remark).Contains(searchKeyword));
                }
                //搜索工程名
                if (seachField == "name")
                {
                    enumerable = enumerable.Where(c => ((string)c.Name).Contains(searchKeyword));
                }

                //搜索域名
                if (seachField == "domain")
                {
                    enumerable = enumerable.Where(c => ((string)c.Domain).Contains(searchKeyword));
                }

                //搜索目录
                if (seachField == "directory")
                {
                    enumerable = enumerable.Where(c => ((string)c.Directory).Contains(searchKeyword));
                }
            }

            // Split takes one page from the filtered sequence according to PageInfo; the response
            // pairs PageInfo with that page.
            IEnumerable<object> SiteList = IEnumerableHelper.Split(enumerable, PageInfo);
            return JsonHelper.JsonParse(new
            {
                info = PageInfo,
                data = SiteList
            });
        }

        [WebApi("SiteAdmin.GetAdminSiteOptions", "Get", true, "获取可管理的站点")]
        [NotCheckMenuItemPermissions]
        public static string GetAdminSiteOptions(HttpRequestBase requestBase)
        {
            var dbContext = DbHelper.DbContext();
            SiteBLL SiteBLL = new SiteBLL(dbContext);
            // The user is not checked for null here; whatever GetUserByToken returns goes straight
            // to GetCanAdminOptions.
            CurrentUser CurrentUser = GetCurrentUser(requestBase, dbContext);
            return JsonHelper.JsonParse<IEnumerable<OptionsItem>>(SiteBLL.GetCanAdminOptions(CurrentUser));
        }

        private static CurrentUser GetCurrentUser(HttpRequestBase requestBase, DataBaseContext dbContext)
        {
            // The UserToken header wins, and the cookie of the same name is used only when the
            // header is missing or empty. If both are absent, null goes to GetUserByToken.
            string token = requestBase.Headers["UserToken"];
            if (string.IsNullOrEmpty(token))
            {
                token = requestBase.Cookies["UserToken"]?.Value;
            }
            return new LoginingUserBLL(dbContext).GetUserByToken(token);
        }

        /// <summary>
        /// 设置
        /// </summary>
        /// <param name="mvcContext"></param>
        /// <returns></returns>
        private static TipsInfo SetRelative(MvcControllerContext mvcContext)
        {
            TipsInfo r = new TipsInfo();
            NameValueCollection DicRequest = mvcContext.Data;
            string domain = DicRequest["domain"].Trim();
            string templateDirectory = DicRequest["TemplateDirectory"].Trim();
            int Id = StringHelper.Format<int>(DicRequest["id"], "");
            // The template directory is checked first, so a missing template stops the request
            // before domain handling and uniqueness checks.
            if (!IOHelper.DirectoryIsExists("/Templates/" + templateDirectory))
            {
                r.State = 0;
                r.Msg = "模板目录不存在，请修改为正确的模板目录";
                return r;
            }
            // Maps each field to test for uniqueness to its label. Directory is always checked;
            // domain only when one was given.
            Dictionary<string, string> Dictionary = new Dictionary<string, string>();
            Dictionary.Add("directory", "站点目录");
            // The stored domain is the formatted one, while the emptiness test below uses the
            // trimmed input. An empty input is stored as an empty string, so it takes no part in
            // the uniqueness check.
            DicRequest["domain"] = StringHelper.DomainFormat(domain, true);
            if (!string.IsNullOrEmpty(domain))
            {
                Dictionary.Add("domain", "站点域名");
            }
            else
            {
                DicRequest["domain"] = "";
            }

            //验证唯一性
            r = new CheckExistsBLL().CheckExists(mvcContext, Dictionary, Id, mvcContext.Data);
            // A clash reported by CheckExists is returned as is, and the caller then skips the
            // write.
            if (r.State == 0)
            {
                return r;
            }

            // This is reached only when validation passes. The URL prefix entry for Id is dropped
            // here, before the write, and dropped again by SiteEdit after a successful edit.
            WebUrlBuildBLL.RemoveSiteUrlPrefixDicKey(Id);

            return r;
        }
    }
}
