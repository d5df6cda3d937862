/*
 * Provides the site administration endpoints. Each one takes the HTTP request and returns a JSON
 * string: delete, edit and add a record in pa_site, set the user's default site, and list the
 * sites the user may manage. The write endpoints share one flow. They resolve the user from a
 * UserToken header or cookie, then fill an MvcControllerContext with the form data and the
 * database context. They run the matching business class inside a transaction and, on State 1,
 * evict the table cache and the site's URL-prefix entry. Edit and add first pass the form through
 * SetRelative, which checks the template directory, normalises the domain and rejects duplicate
 * directory or domain values.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections;
using System.Collections.Specialized;
using System.Web;
using ValsaLia.Common;
using ValsaLia.BLL;
using ValsaLia.Utils;
using ValsaLia.Utils.ORM;

namespace ValsaLia.Web.WebApi
{
    public class SiteAdminApi
    {
//删除
[WebApi("SiteAdmin.Delete", "Post", true, "删除站点", false)]
public static string SiteDelete(HttpRequestBase requestBase)
{
    DataBaseContext dbContext=DbHelper.DbContext();
    var tipsInfo = new TipsInfo();
    NameValueCollection formData = requestBase.Form;
    int siteId = StringHelper.Format<int>(formData["id"]);

    var siteBll = new SiteBLL(dbContext);
    // The delete is refused while the site still has columns, before any context object or
    // transaction is built.
    if (siteBll.HasColumn(siteId))
    {
        tipsInfo.State = 0;
        tipsInfo.Msg = "当前站点下存在栏目，不能直接删除！";
        return JsonHelper.JsonParse(tipsInfo);
    }

    var systemInfo = new MvcControllerContext(null);
    systemInfo.CurrentUser = GetCurrentUser(requestBase, dbContext);
    systemInfo.Table = "pa_site";
    systemInfo.TipsInfo = tipsInfo;
    systemInfo.IncludeAttachments = true;
    systemInfo.IncludeCustomField = true;
    systemInfo.TableType = TableTypeEnum.Administrator;
    systemInfo.Data = formData;
    systemInfo.DbContext = dbContext;
    var deleteBLL = new DeleteBLL();
    // The using disposes the context created at the top only after commit, so HasColumn and
    // DeleteBLL both run on that one context.
    using (dbContext)
    {
        dbContext.TransactionBegin();
        tipsInfo = deleteBLL.Delete(systemInfo);
        dbContext.TransactionCommit();
    }

    // Caches are cleared only when the delete reports State 1, and the URL-prefix eviction uses
    // the id taken from the form.
    if (tipsInfo.State == 1)
    {
        DbCacheHelper.Remove(systemInfo.Table);
        WebUrlBuildBLL.RemoveSiteUrlPrefixDicKey(siteId);
    }

    return JsonHelper.JsonParse(tipsInfo);
}
//编辑
[WebApi("SiteAdmin.Edit", "Post", true, "站点编辑", false)]
public static string SiteEdit(HttpRequestBase requestBase)
{
    DataBaseContext dbContext=DbHelper.DbContext();
    var tipsInfo = new TipsInfo();
    // The form is copied into a fresh collection because SetRelative writes a normalised value
    // back into "domain", and the request's own Form collection is read-only.
    NameValueCollection formData = new NameValueCollection();
    foreach (var key in requestBase.Form.Keys)
    {
        formData.Add(key.ToString(), requestBase.Form[key.ToString()]);
    }
    var id = StringHelper.Format<int>(formData["id"]);

    var systemInfo = new MvcControllerContext(null);
    systemInfo.CurrentUser = GetCurrentUser(requestBase, dbContext);
    systemInfo.Table = "pa_site";
    systemInfo.TipsInfo = tipsInfo;
    systemInfo.IncludeAttachments = true;
    systemInfo.IncludeCustomField = true;
    systemInfo.TableType = TableTypeEnum.Administrator;
    systemInfo.Data = formData;
    systemInfo.DbContext = dbContext;

    // SetRelative validates and rewrites formData in place before EditBLL sees it. If it returns
    // State 0, its message goes back to the caller and the database is not written.
    tipsInfo = SetRelative(systemInfo);
    if (tipsInfo.State == 0)
    {
        return JsonHelper.JsonParse(tipsInfo);
    }
    var editBLL = new EditBLL();
    using (dbContext)
    {
        dbContext.TransactionBegin();
        tipsInfo = editBLL.Edit(systemInfo);
        dbContext.TransactionCommit();
    }

    if (tipsInfo.State == 1)
    {
        DbCacheHelper.Remove(systemInfo.Table);
        WebUrlBuildBLL.RemoveSiteUrlPrefixDicKey(id);
    }

    return JsonHelper.JsonParse(tipsInfo);
}
//添加
[WebApi("SiteAdmin.Add", "Post", true, "添加站点", false)]
public static string SiteAdd(HttpRequestBase requestBase)
{
    DataBaseContext dbContext=DbHelper.DbContext();
    var tipsInfo = new TipsInfo();
    NameValueCollection formData = new NameValueCollection();
    foreach (var key in requestBase.Form.Keys)
    {
        formData.Add(key.ToString(), requestBase.Form[key.ToString()]);
    }

    var createType = StringHelper.Format<int>(formData["CreateType"]);
    var copySiteId = StringHelper.Format<int>(formData["CopySiteId"]);
    var copyColumn = StringHelper.Format<int>(formData["CopyColumn"]);
    var copyInfoTable = StringHelper.Format<int>(formData["CopyInfoTable"]);

    var systemInfo = new MvcControllerContext(null);
    systemInfo.CurrentUser = GetCurrentUser(requestBase, dbContext);
    systemInfo.Table = "pa_site";
    systemInfo.TipsInfo = tipsInfo;
    systemInfo.IncludeAttachments = true;
    systemInfo.IncludeCustomField = true;
    systemInfo.TableType = TableTypeEnum.Administrator;
    systemInfo.Data = formData;
    systemInfo.DbContext = dbContext;

    tipsInfo = SetRelative(systemInfo);
    if (tipsInfo.State == 0)
    {
        return JsonHelper.JsonParse(tipsInfo);
    }
    var columnBLL = new ColumnBLL(dbContext);
    var addBLL = new AddBLL();
    using (dbContext)
    {
        dbContext.TransactionBegin();
        tipsInfo = addBLL.Add(systemInfo);

        // Columns are copied only when the add succeeded, CreateType is 1 and a source site is
        // given; for example CreateType=1 and CopySiteId=3 copy site 3's columns to
        // systemInfo.DetailId, read after Add, inside the same transaction.
        if (tipsInfo.State == 1 && createType == 1 && copySiteId > 0) //复制栏目数据
        {
            columnBLL.CopyColumn(copySiteId, systemInfo.DetailId);
        }
        dbContext.TransactionCommit();
    }

    if (tipsInfo.State == 1)
    {
        // The pa_column cache is cleared as well, since a copy may have added column rows.
        DbCacheHelper.Remove("pa_column");
        DbCacheHelper.Remove(systemInfo.Table);
        WebUrlBuildBLL.RemoveSiteUrlPrefixDicKey(systemInfo.DetailId);
    }

    return JsonHelper.JsonParse(tipsInfo);
}
//设置当前站点
[WebApi("SiteAdmin.SetCurrentSite", "Post", true, "设置默认管理站点", false)]
public static string SetCurrentSite(HttpRequestBase requestBase)
{
    NameValueCollection formData = requestBase.Form;
    DataBaseContext dbContext=DbHelper.DbContext();
    var tipsInfo = new TipsInfo();

    // A null user means the token was missing or did not match a logged-in user.
    var currentUser = GetCurrentUser(requestBase, dbContext);
    if (currentUser == null)
    {
        tipsInfo.State = 0;
        tipsInfo.Msg = "对不起，未登录或登录超时！";
        return JsonHelper.JsonParse(tipsInfo);
    }
    var id = StringHelper.Format<int>(formData["id"]);
    var adminBll = new AdministratorBLL(dbContext);
    var siteIdList = adminBll.GetAdminSiteIds(currentUser);

    // Super admins skip the membership check. Other users need the id in their GetAdminSiteIds
    // list; with a list of {2,5}, a request for id 4 is refused.
    if (!currentUser.IsSuperAdmin && !siteIdList.Contains(id))
    {
        tipsInfo.State = 0;
        tipsInfo.Msg = "对不起，您没有权限管理此站点！";
        return JsonHelper.JsonParse(tipsInfo);
    }

    var siteBll = new SiteBLL(dbContext);
    adminBll.SetDefaultSiteId(currentUser, id);

    return JsonHelper.JsonParse(tipsInfo);
}

[WebApi("SiteAdmin.CanAdminSiteList", "Get", true, "获取可管理的站点", false)]
public static string CanAdminSiteList(HttpRequestBase requestBase)
{
    // This endpoint reads its parameters from the query string, and returns an empty string rather
    // than JSON when no user is found.
    NameValueCollection formData = requestBase.QueryString;
    DataBaseContext dbContext=DbHelper.DbContext();
    var siteBll = new SiteBLL(dbContext);
    // The full site list is loaded first, then narrowed in memory by permission and by the
    // optional search.
    var list = siteBll.GetList();

    var currentUser = GetCurrentUser(requestBase, dbContext);
    if (currentUser == null)
        return "";
    var adminBll = new AdministratorBLL(dbContext);
    if (!currentUser.IsSuperAdmin)
    {
        var siteIdList = adminBll.GetAdminSiteIds(currentUser);
        list = list.Where(c => siteIdList.Contains(c.Id));
    }

    var pageInfo = new PageInfo();

    // currentPage and pagesize are applied only when they parse as integers; otherwise PageInfo
    // keeps its own values.
    if (StringHelper.IsInt(formData["currentPage"]))
    {
        pageInfo.CurrentPage = int.Parse(formData["currentPage"]);
    }

    var oldPageSize = pageInfo.PageSize;
    if (StringHelper.IsInt(formData["pagesize"]))
    {
        pageInfo.PageSize = int.Parse(formData["pagesize"]);
    }

    string searchField = formData["searchField"];
    string searchKeyword = formData["searchKeyword"];
    // Filtering happens only when both field and keyword are non-empty; a field name outside the
    // four cases leaves the list unfiltered. string.Contains is case-sensitive, so "News" does not
    // match "news".
    if (!string.IsNullOrEmpty(searchField) && !string.IsNullOrEmpty(searchKeyword))
    {
        switch (searchField)
        {
            case "remark":
                list = list.Where(c => ((string)c.Remark).Contains(searchKeyword));
                break;
            case "name":
                list = list.Where(c => ((string)c.Name).Contains(searchKeyword));
                break;
            case "domain":
                list = list.Where(c => ((string)c.Domain).Contains(searchKeyword));
                break;
            case "directory":
                list = list.Where(c => ((string)c.Directory).Contains(searchKeyword));
                break;
        }
    }

    // Split pages the filtered list according to pageInfo, and both are returned together as
    // pageinfo and list.
    var splitList = list.Split(pageInfo);
    var data = new
    {
        pageinfo = pageInfo,
        list = splitList
    };

    return JsonHelper.JsonParse(data);
}

[WebApi("SiteAdmin.GetAdminSiteOptions", "Get", true, "获取可管理的站点", false)]
[NotCheckMenuItemPermissions]
public static string GetAdminSiteOptions(HttpRequestBase requestBase)
{
    DataBaseContext dbContext=DbHelper.DbContext();
    var siteBll = new SiteBLL(dbContext);
    CurrentUser currentUser = GetCurrentUser(requestBase, dbContext);
    // This method carries NotCheckMenuItemPermissions, and the user is passed to
    // GetCanAdminOptions even when the token resolved to null.
    IEnumerable<OptionsItem> list = siteBll.GetCanAdminOptions(currentUser);
    return JsonHelper.JsonParse(list);
}

/// <summary>
/// 根据userToken获取当前用户
/// </summary>
/// <param name="requestBase"></param>
/// <param name="dbContext"></param>
/// <returns></returns>
private static CurrentUser GetCurrentUser(HttpRequestBase requestBase, DataBaseContext dbContext)
{
    // The header wins over the cookie. The null-conditional read keeps a missing cookie from
    // throwing, so a null token is passed on to GetUserByToken.
    string userToken = requestBase.Headers["UserToken"];
    if (string.IsNullOrEmpty(userToken))
    {
        userToken = requestBase.Cookies["UserToken"]?.Value;
    }
    var loginingUserBll = new LoginingUserBLL(dbContext);
    return loginingUserBll.GetUserByToken(userToken);
}

        /// <summary>
        /// 设置属相关
        /// </summary>
        /// <param name="mvcContext"></param>
        /// <returns></returns>
        private static TipsInfo SetRelative(MvcControllerContext mvcContext)
     {
         var tipsInfo = new TipsInfo();
         var formData = mvcContext.Data;

         // Both "domain" and "TemplateDirectory" must be present in the form, since Trim is called
         // on them directly.
         var domain = formData["domain"].Trim();
         var templateDirectory = formData["TemplateDirectory"].Trim();
         int id = StringHelper.Format<int>(formData["id"]);

         // The template folder is looked up under /Templates/; for example TemplateDirectory
         // "default" checks "/Templates/default".
         if (!IOHelper.DirectoryIsExists("/Templates/" + templateDirectory))
         {
             tipsInfo.State = 0;
             tipsInfo.Msg = "模板目录不存在，请修改为正确的模板目录";
             return tipsInfo;
         }

         var exsitsField = new Dictionary<string, string>();
         exsitsField.Add("directory", "站点目录");
         // The stored domain is the DomainFormat result. Uniqueness of the domain is checked only
         // when the trimmed input is non-empty, while the directory is always checked.
         formData["domain"] = StringHelper.DomainFormat(domain, true);
         if (!string.IsNullOrEmpty(domain))
         {
             exsitsField.Add("domain", "站点域名");
         }
         else
         {
             formData["domain"] = ""; //站点域名为空串的存储有问题，所以直接替换掉
         }
         var checkExistsbll = new CheckExistsBLL();
         //判断目录、域名是否重复
         tipsInfo = checkExistsbll.CheckExists(mvcContext, exsitsField,id,formData);
         if (tipsInfo.State == 0)
         {
             return tipsInfo;
         }
         // After validation passes, the URL-prefix entry for the form's id is dropped before the
         // caller saves.
         WebUrlBuildBLL.RemoveSiteUrlPrefixDicKey(id);
         return tipsInfo;
     }
    }
}
