/*
 * Manages the registry of info tables, the rows of pa_info_table read through
 * QueryToDynamic.CacheQuery, and the create, copy and delete operations on them. Almost every
 * lookup goes through GetList(), which loads the cached rows, orders them by Xuhao, and then
 * filters them in memory by Id, Name, SiteId or UrlSymbol. Name and alias matches ignore case. Add
 * and CopyTable take their form values from an MvcControllerContext and create the table through
 * TableDAL. Delete removes the table first, and only if that succeeds does it clean up settings,
 * caches, permissions and tags.
 */
using ValsaLia.DAL;
using ValsaLia.Utils;
using ValsaLia.Utils.ORM;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;

namespace ValsaLia.BLL
{
    public class InfoTableBLL
    {
        /// <summary>
        /// Either the context passed to the constructor or a fresh one from
        /// Common.DbHelper.DbContext(). Every method uses it except Add, which uses
        /// context.DbContext.
        /// </summary>
        private DataBaseContext _DbContext;
        private string _Table;

        public InfoTableBLL(DataBaseContext dbContext = null)
        {
            // Registry table that GetList reads and whose row Delete removes at the end.
            _Table = "pa_info_table";
            _DbContext = dbContext ?? Common.DbHelper.DbContext();
        }

        /// <summary>
        /// Throws when name fails StringHelper.IsStr. If TableDAL.Add returns false, it sets State
        /// 0 and a message on context.TipsInfo. On success it leaves TipsInfo as it was.
        /// </summary>
        public void Add(Common.MvcControllerContext context)
        {
            NameValueCollection formData = context.Data;
            string name = StringHelper.Format<string>(formData["name"]);
            string remark = StringHelper.Format<string>(formData["remark"]);

            if (!StringHelper.IsStr(name))
            {
                throw new Exception("无效的name参数！");
            }
            bool tableAdd = new TableDAL().Add(context.DbContext, name, remark, Common.TableTypeEnum.信息表);
            if (!tableAdd)
            {
                context.TipsInfo.State = 0;
                context.TipsInfo.Msg = "添加失败！";
                return;
            }
        }

        /// <summary>
        /// Runs its checks in a fixed order: the target name must be free, then the source must
        /// exist, then AddBLL.Add(context) must not return State 0. Only after that does it create
        /// the table and copy the source's fields. The result is whatever FieldBLL.CopyField
        /// returns.
        /// </summary>
        public TipsInfo CopyTable(Common.MvcControllerContext context)
        {
            TipsInfo tipsInfo = context.TipsInfo;

            NameValueCollection formData = context.Data;
            string sourceTable = StringHelper.Format<string>(formData["sourceTable"]);
            string name = StringHelper.Format<string>(formData["name"]);
            string remark = StringHelper.Format<string>(formData["remark"]);

            // The name check is case-insensitive, so "News" is reported as existing when "news" is
            // registered.
            if (this.IsExists(name))
            {
                tipsInfo.State = 0;
                tipsInfo.Msg = "表名已经存在，请更换表名！";
                return tipsInfo;
            }
            if (!this.IsExists(sourceTable))
            {
                tipsInfo.State = 0;
                tipsInfo.Msg = "复制源表不存在！";
                return tipsInfo;
            }
            AddBLL addBLL = new AddBLL();
            tipsInfo = addBLL.Add(context);
            if (tipsInfo.State == 0)
            {
                return tipsInfo;
            }
            TableDAL tableDAL = new TableDAL();
            tableDAL.Add(_DbContext, name, remark, Common.TableTypeEnum.信息表);
            FieldBLL fieldBLL = new FieldBLL(_DbContext);

            tipsInfo = fieldBLL.CopyField(sourceTable, name);
            return tipsInfo;
        }

        public IEnumerable<dynamic> GetList()
        {
            IEnumerable<dynamic> datas = QueryToDynamic.CacheQuery(_DbContext, _Table);
            // Ordering here gives every list and every FirstOrDefault lookup below the same Xuhao
            // order.
            return datas.OrderBy(c => c.Xuhao);
        }
        public IEnumerable<object> GetOptions()
        {
            // Projects each table to a value/text pair, taking Id as the value and Remark as the
            // text.
            var options = GetList().Select(c => new { value = c.Id, text = c.Remark });
            return options;
        }
        /// <summary>
        /// 加载弹窗选择项
        /// </summary>
        public PopupDataSorce GetPopupOptions(int defaultSietId)
        {
            SiteBLL siteBLL = new SiteBLL(_DbContext);
            // A value of zero or less is replaced by the site id from SiteBLL.GetDefaultSiteId.
            if (defaultSietId <= 0)
            {
                defaultSietId = siteBLL.GetDefaultSiteId();
            }

            // The first popup list holds only the tables of the chosen site.
            PopupDataSorce data = new PopupDataSorce
            {
                Data = GetList().Where(c => c.SiteId == defaultSietId)
                .Select(c => new { value = c.Id, text = c.Remark }),
            };

            // This single classify entry offers the site options with the current site
            // preselected, so the popup can switch sites.
            PopupDataClassify classifySite = new PopupDataClassify();
            classifySite.Field = "SiteId";
            classifySite.Remark = "请选择所属站点";
            classifySite.IsCascader = false;
            classifySite.SelectedValue = defaultSietId; ;
            classifySite.Options = siteBLL.GetOptions();

            data.Classify = new List<PopupDataClassify>();
            data.Classify.Add(classifySite);



            return data;
        }
        /// <summary>
        /// 是否存在表名
        /// </summary>
        public bool IsExists(string tableName)
        {
            if (!StringHelper.IsStr(tableName))
            {
                return false;
            }
            // An empty or invalid name returns false above, before any rows are scanned.
            int count = GetList().Where(c => ((string)c.Name).Equals(tableName, StringComparison.OrdinalIgnoreCase)).Count();
            return count > 0;
        }
        /// <summary>
        /// 判断是否存在信息表别名
        /// </summary>
        public bool IsExists(int siteId, string urlSymbol, int id)
        {
            if (string.IsNullOrEmpty(urlSymbol))
            {
                return false;
            }
            dynamic data = GetData(siteId, urlSymbol);

            if (data == null)
            {
                return false;
            }
            if (id > 0)
            {
                if (data.Id == id)
                {
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// 判断是否存在信息表id
        /// </summary>
        public bool IsExists(int tableId)
        {
            // Counts the rows whose Id equals tableId.
            int count = GetList().Where(c => c.Id == tableId).Count();
            return count > 0;
        }

        /// <summary>
        /// 获取信息表id
        /// </summary>
        public int GetTableId(string tableName)
        {
            dynamic data = GetList().Where(c => ((string)c.Name).Equals(tableName, StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
            if (data == null)
            {
                return 0;
            }
            return data.Id;
        }
        /// <summary>
        /// 获取信息表名称
        /// </summary>
        public string GetTableName(int infoTableId)
        {
            dynamic data = GetList().Where(c => c.Id == infoTableId).FirstOrDefault();
            if (data == null)
            {
                return null;
            }
            return data.Name;
        }
        /// <summary>
        /// 获取
        /// </summary>
        public dynamic GetData(int siteId, string urlSymbol)
        {
            // Filters to the site first, then matches the alias ignoring case.
            return GetList().Where(c => c.SiteId == siteId).Where(c => ((string)c.UrlSymbol).Equals(urlSymbol, StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
        }
        public string GetRemark(string tableName)
        {
            dynamic data = GetList().Where(c => ((string)c.Name).Equals(tableName, StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
            if (data == null)
            {
                return null;
            }
            return data.Remark;
        }
        public string GetRemark(int infoTableId)
        {
            dynamic data = GetList().Where(c => c.Id == infoTableId).FirstOrDefault();
            if (data == null)
            {
                return null;
            }
            return data.Remark;
        }
        public dynamic GetData(int infoTableId)
        {
            return GetList().Where(c => c.Id == infoTableId).FirstOrDefault();
        }

        /// <summary>
        /// An empty ids string becomes "0". After StringHelper.Unique&lt;int&gt;, the string is
        /// split on commas, and a row is kept when the string form of its Id equals one of the
        /// entries. For example, "3,5" returns tables 3 and 5 ordered by Xuhao.
        /// </summary>
        public IEnumerable<dynamic> GetList(string ids)
        {
            if (string.IsNullOrEmpty(ids))
            {
                ids = "0";
            }
            ids = StringHelper.Unique<int>(ids);
            string[] arrIds = ids.Split(',');

            return GetList().Where(c => arrIds.Contains((string)c.Id.ToString())).OrderBy(c => c.Xuhao);
        }

        public dynamic GetData(string tableName)
        {
            return GetList()
                .Where(c => ((string)c.Name).Equals(tableName, StringComparison.OrdinalIgnoreCase))
                .FirstOrDefault();
        }
        /// <summary>
        /// 删除表
        /// </summary>
        public TipsInfo Delete(int id)
        {
            // An unknown id yields State 0 with "无效的id" before TableDAL is called.
            string tableName = GetTableName(id);
            TipsInfo tipsInfo = new TipsInfo();
            if (string.IsNullOrEmpty(tableName))
            {
                tipsInfo.State = 0;
                tipsInfo.Msg = "无效的id";
                return tipsInfo;
            }
            TableDAL tableDAL = new TableDAL();
            tipsInfo = tableDAL.Delete(_DbContext, tableName, Common.TableTypeEnum.信息表);
            // The related cleanup runs only when TableDAL reports State 1. The registry row is
            // deleted last, and the TipsInfo returned is the one from TableDAL.
            if (tipsInfo.State == 1)
            {
                InfoOnlineSetBLL setBLL = new InfoOnlineSetBLL(tableName, _DbContext);
                setBLL.Delete();
                InfoExpireSetBLL expireSetBLL = new InfoExpireSetBLL(tableName, _DbContext);
                expireSetBLL.Delete();
                InfoDataUrlBLL urlLLL = new InfoDataUrlBLL(tableName, _DbContext);
                urlLLL.RemoveCache();
                PermissionInformationSetBLL.DeleteByTableId(id, _DbContext);

                TagBLL tagBLL = new TagBLL(tableName, _DbContext);
                tagBLL.UpdateTableId();
                //删除数据
                DbDataBasicMethod.Delete(_DbContext, _Table, id);
            }
            return tipsInfo;
        }
    }

}
