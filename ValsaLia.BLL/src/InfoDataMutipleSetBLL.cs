/*
 * Applies one batch edit to many info records at once, driven by the form collection in the
 * controller context. Each field takes part only when its marker key (such as _isHot or
 * __onlineDate) is present, so fields without a marker stay untouched. Plain columns are collected
 * into one update list and written per record. Tags, online and expire dates, templates, URLs and
 * sub-columns go to their own helper classes for every id. The tips object from the context is
 * returned as is on every path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ValsaLia.Utils.ORM;
using ValsaLia.Utils;
using ValsaLia.Common;
using System.Collections.Specialized;

namespace ValsaLia.BLL
{
    public class InfoDataMutipleSetBLL
    {
        private DataBaseContext _DbContext;
        private string _InfoTable;
        public InfoDataMutipleSetBLL(string infoTable, DataBaseContext dbContext)
        {
            _DbContext = dbContext;
            _InfoTable = infoTable;
        }
        /// <summary>
        /// 多选框插入更新
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        public TipsInfo Set(MvcControllerContext context)
        {
            var tips = context.TipsInfo;
            NameValueCollection data = context.Data;
            //副栏目处理
            string strSubColumnIds = StringHelper.Unique<int>(data["subColumnIds"], "", true);
            int[] subColumnIds = null;
            string ids = data["ids"];
            ids = StringHelper.Unique<int>(ids, "", true);
            // With no ids there is nothing to edit, so the method returns before touching any
            // table.
            if (string.IsNullOrEmpty(ids))
            {
                return tips;
            }
            // Only ids that format to a positive integer are kept.
            var idList = ids.Split(',').Select(it => StringHelper.Format<int>(it)).Where(it => it > 0).ToArray();

            DbKeyValueList dataList = new DbKeyValueList();
            int mainColumnId = 0;
            if (data["_columnId"] != null)
            {
                // The main column is read from columnId once the _columnId marker is present; a
                // value of zero or less is neither written to the row nor used for the sub-column
                // updates below.
                mainColumnId = StringHelper.Format<int>(data["columnId"]);
                if (mainColumnId > 0)
                    dataList.Add("columnId", mainColumnId);
            }
            if (data["_sub_column"] != null)
            {
                // An empty array still means "set sub-columns", so each record's existing
                // sub-column rows are cleared; null means they are left alone.
                if (string.IsNullOrEmpty(strSubColumnIds))
                    subColumnIds = new int[] { };
                else
                    subColumnIds = strSubColumnIds.Split(',').Select(it => StringHelper.Format<int>(it)).Where(it => it > 0).ToArray();
            }
            if (data["_isGood"] != null)
            {
                dataList.Add("isGood", StringHelper.Format<int>(data["isGood"]));
            }
            if (data["_isHot"] != null)
            {
                dataList.Add("isHot", StringHelper.Format<int>(data["isHot"]));
            }
            if (data["_isTop"] != null)
            {
                dataList.Add("isTop", StringHelper.Format<int>(data["isTop"]));
            }
            if (data["_tags"] != null)
            {
                // TagBLL.Add replaces each record's existing tag links with the submitted list;
                // the TagBLL constructor throws if the table is not registered.
                string tags = data["tags"];
                TagBLL tagBLL = new TagBLL(_InfoTable, _DbContext);
                TagDataBLL tagData = new TagDataBLL(tagBLL.TableId, _DbContext);
                foreach (var infoId in idList)
                {
                    tagBLL.Add(tags, infoId);
                }
            }
            if (data["_clicks"] != null)
            {
                dataList.Add("clicks", StringHelper.Format<int>(data["clicks"]));
            }
            if (data["__onlineDate"] != null)
            {
                string t = StringHelper.Format<string>(data["OnlineDate"]);
                InfoOnlineSetBLL infoOnlineSetBLL = new InfoOnlineSetBLL(_InfoTable, _DbContext);
                foreach (var infoId in idList)
                {
                    infoOnlineSetBLL.Set(t, infoId);
                }
            }
            if (data["__expireDate"] != null)
            {
                string t = StringHelper.Format<string>(data["ExpireDate"]);
                InfoExpireSetBLL infoExpireSetBLL = new InfoExpireSetBLL(_InfoTable, _DbContext);
                foreach (var infoId in idList)
                {
                    infoExpireSetBLL.Set(t, infoId);
                }
            }
            if (data["_template_set_templateDetail"] != null)
            {
                string templateDetail = StringHelper.Format<string>(data["templateDetail"]);
                Dictionary<string, object> templateData = new Dictionary<string, object>();
                templateData.Add("TemplateDetail", templateDetail);
                InfoTemplateSetBLL infoTemplateSetBLL = new InfoTemplateSetBLL(_InfoTable, _DbContext);
                foreach (var infoId in idList)
                {
                    infoTemplateSetBLL.Set(templateData, infoId);
                }
            }
            // Both stay null unless their markers are present, and are passed to UpdateByPset for
            // every record either way.
            string infoDataName = null;
            string infoDataUrl = null;
            if (data["_url_set_ZdyPath"] != null)
            {
                infoDataName = data["zdyPath"];
            }
            if (data["_url_set_ZdyUrl"] != null)
            {
                infoDataUrl = data["zdyUrl"];
            }
            // All collected column values go out in one update per record, keyed by id.
            if (dataList.Count > 0)
            {
                foreach (var infoId in idList)
                {
                    DbDataBasicMethod.Update(_DbContext, _InfoTable, dataList, "id=" + infoId);
                }
            }
            InfoDataUrlBLL infoDataUrlBLL = new InfoDataUrlBLL(_InfoTable, _DbContext);
            InfoSubColumnSetBLL subColBLL = new InfoSubColumnSetBLL(_InfoTable, _DbContext);
            foreach (var infoId in idList)
            {
                infoDataUrlBLL.UpdateByPset(infoId, mainColumnId, infoDataUrl, infoDataName);
                if (mainColumnId > 0)
                {
                    // Resets only the main-column row for the record.
                    subColBLL.Set(mainColumnId, null, infoId, true, false);
                }
                if (subColumnIds != null)
                {
                    // Replaces the non-main rows and refreshes the record's isSubColumnData flag;
                    // Set removes the main column id from the list first, so it is not stored as a
                    // sub-column.
                    subColBLL.Set(mainColumnId, subColumnIds.ToList(), infoId, false, true);
                }
            }
            return tips;
        }
    }
}
