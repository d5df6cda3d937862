/*
 * Exposes web API endpoints, registered through WebApiAttribute, that read, list, update, add,
 * edit and recycle rows of info tables, and that build info URLs and popup option lists. Most
 * endpoints first resolve a table name from a tableId or a table parameter, then hand the work to
 * a BLL class and return a JSON string. Add, Edit and Delete open a transaction on the context's
 * DbContext inside a using block, so the context is disposed once the response is built.
 * InitListCondition builds a parameterized filter on an MvcControllerContext: the condition text
 * goes into SqlCondition and the matching parameters go onto its DbContext.
 */
using ValsaLia.BLL;
using ValsaLia.Common;
using ValsaLia.Utils;
using ValsaLia.Utils.ORM;
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Collections.Generic;

namespace ValsaLia.Web.WebApi
{
  /// <summary>
  /// 信息内容接口
  /// </summary>
  public class InfoDataApi
  {

    #region 信息查询接口
    /// <summary>
    /// 获取信息匹配记录
    /// </summary>
    [WebApiAttribute("InfoData.GetData", "get", true, "通过table(或tableId,或ColumnId)和Id参数获取信息表的匹配行数据")]
    public static string GetData(HttpRequestBase requestBase)
    {
      NameValueCollection getParams = requestBase.QueryString;
      DataBaseContext dbContext = DbHelper.DbContext();
      int tableId = StringHelper.Format<int>(getParams["tableId"]);
      int columnId = StringHelper.Format<int>(getParams["columnId"]);
      string tableName = StringHelper.Format<string>(getParams["table"]);
      int id = StringHelper.Format<int>(getParams["id"]);
      // The id is checked before any table lookup, so an id that formats to zero or less returns
      // an empty string without touching the database.
      if (id <= 0)
      {
        return "";
      }
      InfoDataBLL bll = null;
      // The table is chosen in this order: tableId, then table, then columnId, whose info table
      // name comes from ColumnBLL. For example, tableId=5&table=news builds the BLL from 5 and
      // ignores the name.
      if (tableId > 0)
      {
        bll = new InfoDataBLL(tableId, dbContext);
      }
      else if (!string.IsNullOrEmpty(tableName))
      {
        bll = new InfoDataBLL(tableName, dbContext);
      }
      else if (columnId > 0)
      {
        tableName = new ColumnBLL(dbContext).GetInfoTable(columnId);
        bll = new InfoDataBLL(tableName, dbContext);
      }
      else
      {
        // If none of the three identify a table, the caller gets an empty string rather than a
        // JSON error.
        return "";
      }
      dynamic data = bll.GetData(id);
      return JsonHelper.JsonParse(data);
    }


    /// <summary>
    /// 获取整表的数据列表
    /// </summary>
    [WebApiAttribute("InfoData.GetList", "get", true, "通过table(或tableId)获取信息表的整表数据,分页需要传递pageinfo参数，值为pageinfo对象的序列化字符串，如果需要创建url，可传递参数：createUrl=1")]
    public static string GetList(HttpRequestBase requestBase)
    {
      string tableName = requestBase.QueryString["table"];
      int tableId = StringHelper.Format<int>(requestBase.QueryString["tableId"]);
      // Here the table name wins, and tableId is only looked up when table is absent, which is the
      // reverse of GetData's order.
      if (string.IsNullOrEmpty(tableName) && tableId > 0)
      {
        InfoTableBLL bll = new InfoTableBLL(DbHelper.DbContext());
        tableName = bll.GetTableName(tableId);
      }
      // Without a usable table name this returns null, not an empty string.
      if (!StringHelper.IsStr(tableName))
      {
        return null;
      }
      ListBLL listBLL = new ListBLL();
      string createUrl = requestBase.QueryString["createUrl"];
      MvcControllerContext mvcContext = CommonDatadApi.InitMvcControllerContext(requestBase, requestBase.QueryString, tableName);
      // Only tables of type 自定义表单 are listed; any other type yields null.
      if (mvcContext.TableType != TableTypeEnum.自定义表单)
      {
        return null;
      }
      var list = listBLL.List(mvcContext);
      // Only the exact value "1" triggers URL building. Each row is used as a dictionary and gains
      // an _Url key built from the table's SiteId and UrlSymbol and the row's Id.
      if (createUrl == "1")
      {
        var tableInfo = new InfoTableBLL(mvcContext.DbContext).GetData(tableName);
        int siteId = tableInfo.SiteId;
        string urlSymbol = tableInfo.UrlSymbol;
        foreach (var item in list)
        {
          IDictionary<string, dynamic> row = item;
          int id = row["Id"];
          row.Add("_Url", WebUrlBuildBLL.GetInfoUrl(mvcContext.DbContext, tableName, urlSymbol, siteId, id));
        }
      }
      // The URL building above uses the same DbContext, so it must run before this using block
      // disposes it.
      using (mvcContext.DbContext)
      {
        if (mvcContext.PageInfo == null)
        {
          return CommonDatadApi.Json(list);
        }
        else
        {
          // When the context carries PageInfo, it is passed to the JSON output along with the
          // rows.
          return CommonDatadApi.Json(list, mvcContext.PageInfo);
        }
      }
    }

    /// <summary>
    /// 更新信息表中的字段
    /// </summary>
    [WebApiAttribute("InfoData.UpdateField", "post", true, "通过table(或tableId),id(或ids),fieldName,fieldValue参数更新信息表的字段值")]
    public static string UpdateField(HttpRequestBase requestBase)
    {
      // The tips object is only changed on validation failures; after the updates it is returned
      // as created.
      TipsInfo tips = new TipsInfo();
      NameValueCollection postParams = requestBase.Form;
      DataBaseContext dbContext = DbHelper.DbContext();
      int tableId = StringHelper.Format<int>(postParams["tableId"]);
      string tableName = StringHelper.Format<string>(postParams["table"]);
      string fieldName = StringHelper.Format<string>(postParams["fieldName"]);
      string fieldValue = StringHelper.Format<string>(postParams["fieldValue"]);
      int id = StringHelper.Format<int>(postParams["id"]);
      string ids = StringHelper.Format<string>(postParams["ids"]);
      ids = StringHelper.Unique<int>(ids);
      if (id <= 0 && string.IsNullOrEmpty(ids))
      {
        tips.State = 0;
        tips.Msg = "id或ids参数必须定义一个!";
        return JsonHelper.JsonParse(tips);
      }
      var idSet = new HashSet<int>();
      // A single positive id takes precedence, so id=4&ids=1,2 updates only row 4.
      if (id > 0)
      {
        idSet.Add(id);
      }
      else if (!string.IsNullOrEmpty(ids))
      {
        // ids is split on commas and parsed, and the HashSet drops any repeated id.
        idSet = new HashSet<int>(ids.Split(',').Select(c => int.Parse(c)));
      }
      // fieldName is used as the column key of the update, so it must pass StringHelper.IsStr.
      if (!StringHelper.IsStr(fieldName))
      {
        tips.State = 0;
        tips.Msg = "fieldName参数错误!";
        return JsonHelper.JsonParse(tips);
      }
      InfoTableBLL infoTableBLL = new InfoTableBLL(dbContext);
      // A tableId is turned into a name without an existence check, while a table name must pass
      // IsExists first.
      if (tableId > 0)
      {
        tableName = infoTableBLL.GetTableName(tableId);
      }
      else
      {
        if (!string.IsNullOrEmpty(tableName))
        {
          //判断是否有该表
          if (!infoTableBLL.IsExists(tableName))
          {
            tips.State = 0;
            tips.Msg = "tableId或table参数错误，未查到对应的信息表!";
            return JsonHelper.JsonParse(tips);
          }
        }
        else
        {
          tips.State = 0;
          tips.Msg = "tableId或table参数未定义!";
          return JsonHelper.JsonParse(tips);
        }
      }
      // Each id gets its own begin-update-commit cycle, so rows handled before a failing id stay
      // committed.
      foreach (var _id in idSet)
      {
        dbContext.TransactionBegin();
        DbKeyValueList kv = new DbKeyValueList();
        kv.Add(fieldName, fieldValue);
        // The WHERE text is built from the integer _id, e.g. "id=7".
        DbDataBasicMethod.Update(dbContext, tableName, kv, "id=" + _id.ToString());
        //子栏目同步
        var subBLL = new InfoSubColumnSetBLL(tableName, dbContext);
        dbContext.TransactionCommit();
      }
      return JsonHelper.JsonParse(tips);
    }
    #endregion


    /// <summary>
    /// 获取信息Url
    /// </summary>
    [WebApiAttribute("InfoData.GetUrl", "get", true, "通过table(或tableId)参数和Id参数获取信息Url地址")]
    public static string GetInfoUrl(HttpRequestBase requestBase)
    {
      NameValueCollection getParams = requestBase.QueryString;
      DataBaseContext dbContext = DbHelper.DbContext();
      int tableId = StringHelper.Format<int>(getParams["tableId"]);
      string tableName = StringHelper.Format<string>(getParams["table"]);
      var bll = new InfoTableBLL(dbContext);
      dynamic tableRow = null;
      // The table row is resolved before the id is checked. A tableId supplies both the row and
      // its Name, a table name supplies only the row, and an unknown table returns an empty
      // string.
      if (tableId > 0)
      {
        tableRow = bll.GetData(tableId);
        tableName = tableRow.Name;
      }
      else if (!string.IsNullOrEmpty(tableName))
      {
        tableRow = bll.GetData(tableName);
      }
      if (tableRow == null)
      {
        return "";
      }
      int id = StringHelper.Format<int>(getParams["id"]);
      if (id <= 0)
      {
        return "";
      }
      int siteId = tableRow.SiteId;
      string urlSymbol = tableRow.UrlSymbol;
      // The URL comes from the table row's SiteId and UrlSymbol together with the record id.
      string url = WebUrlBuildBLL.GetInfoUrl(dbContext, tableName, urlSymbol, siteId, id);
      return url;
    }


    #region 自定义信息数据添加修改删除
    /// <summary>
    /// 自定义信息添加数据
    /// </summary>
    [WebApiAttribute("InfoData.Add", "post", true, "自定义信息添加数据，必传参数：Table(或tableId)，其他参数参考对应信息表字段")]
    public static string InfoDataAdd(HttpRequestBase requestBase)
    {
      // The context is created first because its DbContext is needed to resolve tableId.
      MvcControllerContext mvcContext = new MvcControllerContext(null);
      // Unvalidated.Form reads the posted fields without ASP.NET request validation, so field
      // values containing markup are not rejected.
      FormCollection formParams = new FormCollection(requestBase.Unvalidated.Form);
      int tableId = StringHelper.Format<int>(formParams["tableId"]);
      string tableName = null;
      if (tableId > 0)
      {
        tableName = new InfoTableBLL(mvcContext.DbContext).GetTableName(tableId);
      }
      // The table parameter is the fallback when tableId is missing or resolves to an empty name.
      if (string.IsNullOrEmpty(tableName))
      {
        tableName = formParams["table"];
      }
      mvcContext.IncludeCustomField = true;
      mvcContext.IncludeAttachments = true;
      mvcContext.TableType = TableTypeEnum.自定义表单;
      mvcContext.Table = tableName;
      mvcContext.Data = formParams;
      // The current user is resolved from the posted form values and stored on the context before
      // AddBLL runs.
      mvcContext.CurrentUser = new MemberBLL(mvcContext.DbContext).GetUser(formParams);
      CommonDatadApi.SetFromEnum(mvcContext, requestBase);
      AddBLL bll = new AddBLL();
      using (mvcContext.DbContext)
      {
        // Add runs between TransactionBegin and TransactionCommit, and the using block disposes
        // the context after the result is serialized.
        mvcContext.DbContext.TransactionBegin();
        var tips = bll.Add(mvcContext);
        mvcContext.DbContext.TransactionCommit();
        return JsonHelper.JsonParse(tips);
      }
    }

    /// <summary>
    /// 自定义信息修改数据
    /// </summary>
    [WebApiAttribute("InfoData.Edit", "post", true, "自定义信息修改记录，必传参数：Table(或tableId),Id，其他参数参考对应信息表字段")]
    public static string InfoDataEdit(HttpRequestBase requestBase)
    {
      // Uses the same setup as InfoDataAdd; the only difference is the call to EditBLL.Edit.
      MvcControllerContext mvcContext = new MvcControllerContext(null);
      FormCollection formParams = new FormCollection(requestBase.Unvalidated.Form);
      int tableId = StringHelper.Format<int>(formParams["tableId"]);
      string tableName = null;
      if (tableId > 0)
      {
        tableName = new InfoTableBLL(mvcContext.DbContext).GetTableName(tableId);
      }
      if (string.IsNullOrEmpty(tableName))
      {
        tableName = formParams["table"];
      }
      mvcContext.IncludeCustomField = true;
      mvcContext.IncludeAttachments = true;
      mvcContext.TableType = TableTypeEnum.自定义表单;
      mvcContext.Table = tableName;
      mvcContext.Data = formParams;
      mvcContext.CurrentUser = new MemberBLL(mvcContext.DbContext).GetUser(formParams);
      CommonDatadApi.SetFromEnum(mvcContext, requestBase);
      EditBLL bll = new EditBLL();
      using (mvcContext.DbContext)
      {
        mvcContext.DbContext.TransactionBegin();
        var tips = bll.Edit(mvcContext);
        mvcContext.DbContext.TransactionCommit();
        return JsonHelper.JsonParse(tips);
      }
    }

    /// <summary>
    /// 自定义信息删除数据（仅放入回收站）
    /// </summary>
    [WebApiAttribute("InfoData.Delete", "post", true, "自定义信息删除（仅放入回收站）记录，必传参数：Table(或tableId),Id(多个id用半角逗号隔开)")]
    public static string InfoDataDelete(HttpRequestBase requestBase)
    {
      // Unlike Add and Edit, this reads the validated Form collection.
      FormCollection formParams = new FormCollection(requestBase.Form);
      DataBaseContext dbContext = DbHelper.DbContext();
      int tableId = StringHelper.Format<int>(formParams["tableId"]);
      string tableName = null;
      if (tableId > 0)
      {
        tableName = new InfoTableBLL(dbContext).GetTableName(tableId);
      }
      if (string.IsNullOrEmpty(tableName))
      {
        tableName = formParams["table"];
      }
      // The id parameter may hold several comma-separated ids, passed through
      // StringHelper.Unique<int>.
      string ids = StringHelper.Unique<int>(formParams["id"]);
      TipsInfo tips = new TipsInfo();
      // Table and id failures return through CommonDatadApi.Json, while the final result uses
      // JsonHelper.JsonParse.
      if (!StringHelper.IsStr(tableName))
      {
        tips.State = 0;
        tips.Msg = "Table参数错误";
        return CommonDatadApi.Json(tips);
      }
      if (string.IsNullOrEmpty(ids))
      {
        tips.State = 0;
        tips.Msg = "id参数错误";
        return CommonDatadApi.Json(tips);
      }
      string[] idarray = ids.Split(',');
      MvcControllerContext mvcContext = new MvcControllerContext(null);
      mvcContext.IncludeCustomField = true;
      mvcContext.IncludeAttachments = true;
      mvcContext.Table = tableName;
      mvcContext.TableType = TableTypeEnum.自定义表单;
      DeleteBLL bll = new DeleteBLL();
      using (mvcContext.DbContext)
      {
        // All ids share one transaction that is committed after the loop.
        mvcContext.DbContext.TransactionBegin();
        for (int i = 0; i < idarray.Length; i++)
        {
          // Each id is written into mvcContext.Data["id"] in turn before Recycle runs. Because
          // tips is reassigned each time, id=3,8 makes two Recycle calls and returns only the
          // result for 8.
          mvcContext.Data["id"] = idarray[i];
          tips = bll.Recycle(mvcContext, -3);
        }
        mvcContext.DbContext.TransactionCommit();
      }
      return JsonHelper.JsonParse(tips);
    }

    #endregion

    /// <summary>
    /// 获取弹窗选项（Options）
    /// </summary>
    [WebApiAttribute("InfoData.GetPopupOptions", "get", true, "获取信息分页选项数据集，支持按栏目搜索，需传递Table(或tableId)参数，支持按label搜索")]
    public static string GetPopupOptions(HttpRequestBase requestBase)
    {
      // The query string is wrapped in a FormCollection so it can be read by key like the POST
      // endpoints.
      FormCollection getParams = new FormCollection(requestBase.QueryString);
      DataBaseContext dbContext = DbHelper.DbContext();
      int tableId = StringHelper.Format<int>(getParams["tableId"]);
      string tableName = null;
      if (tableId > 0)
      {
        tableName = new InfoTableBLL(dbContext).GetTableName(tableId);
      }
      if (string.IsNullOrEmpty(tableName))
      {
        tableName = getParams["table"];
      }
      if (string.IsNullOrEmpty(tableName))
      {
        return null;
      }
      string orderBy = getParams["orderBy"];
      string valueField = getParams["valueField"];
      string labelField = getParams["labelField"];
      // These defaults apply when a parameter is missing. Only table=news gives options with value
      // id and label title, newest first by thedate.
      if (string.IsNullOrEmpty(labelField))
      {
        labelField = "title";
      }
      if (string.IsNullOrEmpty(valueField))
      {
        valueField = "id";
      }
      if (string.IsNullOrEmpty(orderBy))
      {
        orderBy = "thedate desc";//默认按时间降序
      }
      PopupDataListBLL bll = new PopupDataListBLL(dbContext);
      // The raw query string is handed over whole, so PopupDataListBLL sees every request
      // parameter, not just the ones read here.
      PopupDataSorce sorce = bll.PopupDataList(requestBase.QueryString, tableName, valueField, labelField, orderBy, true);
      return JsonHelper.JsonParse(sorce);
    }

    internal static void InitListCondition(MvcControllerContext mvcContext)
    {
      NameValueCollection getParams = mvcContext.Data;
      #region 信息数据查询条件
      //对应的state类型
      short currentState = 1;
      // state defaults to 1 and is replaced only by a value that parses as a short.
      if (StringHelper.IsShort(getParams["state"]))
      {
        currentState = StringHelper.Format<short>(getParams["state"]);
      }
      string sqlCondition = "[state]=@state";
      mvcContext.DbContext.AddDbParamter("state", currentState);
      //前台仅显示原生数据
      if (StringHelper.IsByte(getParams["ShowSubColumnData"]))
      {
        // The isSubColumnData=0 filter is added unless ShowSubColumnData parses as a byte equal to
        // 1. A missing or invalid value also applies the filter.
        byte showSubColumnData = StringHelper.Format<byte>(getParams["ShowSubColumnData"]);
        if (showSubColumnData != 1)
        {
          mvcContext.DbContext.AddDbParamter("isSubColumnData", 0);
          sqlCondition += " and isSubColumnData=@isSubColumnData";
        }
      }
      else
      {
        mvcContext.DbContext.AddDbParamter("isSubColumnData", 0);
        sqlCondition += " and isSubColumnData=@isSubColumnData";
      }

      //是否推荐
      if (StringHelper.IsByte(getParams["isGood"]))
      {
        // Each optional flag is ANDed in only when it parses as a byte, and values that don't
        // parse are ignored rather than rejected. For example, isHot=1&isTop=x adds only " and
        // isHot=@isHot".
        byte isGood = StringHelper.Format<byte>(getParams["isGood"]);
        mvcContext.DbContext.AddDbParamter("isGood", isGood);
        sqlCondition += " and isGood=@isGood";
      }
      //是否热门
      if (StringHelper.IsByte(getParams["isHot"]))
      {
        byte isHot = StringHelper.Format<byte>(getParams["isHot"]);
        mvcContext.DbContext.AddDbParamter("isHot", isHot);
        sqlCondition += " and isHot=@isHot";
      }
      //是否置顶
      if (StringHelper.IsByte(getParams["isTop"]))
      {
        byte isTop = StringHelper.Format<byte>(getParams["isTop"]);
        mvcContext.DbContext.AddDbParamter("isTop", isTop);
        sqlCondition += " and isTop=@isTop";
      }
      //是否有缩略图
      if (StringHelper.IsByte(getParams["hasThumbnail"]))
      {
        byte hasThumbnail = StringHelper.Format<byte>(getParams["hasThumbnail"]);
        mvcContext.DbContext.AddDbParamter("hasThumbnail", hasThumbnail);
        sqlCondition += " and hasThumbnail=@hasThumbnail";
      }
      if (StringHelper.IsInt(getParams["uid"]))
      {
        // uid is applied only when it parses as an int.
        int uid = StringHelper.Format<int>(getParams["uid"]);
        mvcContext.DbContext.AddDbParamter("uid", uid);
        sqlCondition += " and uid=@uid";
      }
      if (StringHelper.IsUserName(getParams["username"]))
      {
        // username is applied only when StringHelper.IsUserName accepts it, and it is then bound
        // as a parameter.
        string userName = getParams["username"];
        mvcContext.DbContext.AddDbParamter("userName", userName);
        sqlCondition += " and userName=@userName";
      }

      //回复状态
      if (StringHelper.IsByte(getParams["replyState"]))
      {
        byte replyState = StringHelper.Format<byte>(getParams["replyState"]);
        mvcContext.DbContext.AddDbParamter("replyState", replyState);
        sqlCondition += " and replyState=@replyState";
      }
      //文章是否在线
      if (StringHelper.IsByte(getParams["isOnline"]))
      {
        byte isOnline = StringHelper.Format<byte>(getParams["isOnline"]);
        mvcContext.DbContext.AddDbParamter("isOnline", isOnline);
        sqlCondition += " and isOnline=@isOnline";
      }
      //过期信息
      if (StringHelper.IsByte(getParams["isExpire"]))
      {
        byte isExpire = StringHelper.Format<byte>(getParams["isExpire"]);
        mvcContext.DbContext.AddDbParamter("isExpire", isExpire);
        sqlCondition += " and isExpire=@isExpire";
      }

      //所属栏目
      string columnIds = "";
      if (StringHelper.IsInt(getParams["columnId"]))
      {
        columnIds = getParams["columnId"];
      }
      // A non-empty columnIds overrides columnId when both are given.
      if (!string.IsNullOrEmpty(getParams["columnIds"]))
      {
        columnIds = getParams["columnIds"];
      }
      columnIds = StringHelper.Unique<int>(columnIds);
      //栏目
      string strNodeId = CommonDataHelper.GetIdAndChildrenIds(columnIds, "pa_column");
      // strNodeId comes from CommonDataHelper.GetIdAndChildrenIds for the pa_column table, and an
      // empty result adds no column filter.
      if (!string.IsNullOrEmpty(strNodeId))
      {
        // A single integer is bound as @columnId. Anything else is concatenated into the IN list
        // as text, e.g. "3,7,9" becomes " and columnId in(3,7,9)".
        if (StringHelper.IsInt(strNodeId))
        {
          mvcContext.DbContext.AddDbParamter("columnId", int.Parse(strNodeId));
          sqlCondition += " and columnId=@columnId";
        }
        else
        {
          sqlCondition = sqlCondition + " and columnId in(" + strNodeId + ")";
        }
      }
      // The parameters are already on DbContext, so this condition must run against that same
      // context.
      mvcContext.SqlCondition = sqlCondition;
      #endregion
    }
  }
}
