/*
 * Manages tags for one info table. Tag names live in pa_Tag, scoped by a table id, and the links
 * from records to tags go through TagDataBLL. Both constructors resolve or check that table id and
 * throw when it is invalid, so later calls run against a registered table. Add replaces a record's
 * tag links, reusing or creating tag rows by name; GetTags and GetTagsList read them back, and
 * CountData refreshes each tag's stored count.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ValsaLia.Utils.ORM;
using ValsaLia.Utils;

namespace ValsaLia.BLL
{
    public class TagBLL
    {
        private DataBaseContext _DbContext;
        /// <summary>
        /// 标签表id
        /// </summary>
        public int TableId { get; private set; }
        /// <summary>
        /// Used by all tag queries; tags from different info tables are kept apart by the tableId
        /// column.
        /// </summary>
        string tagTable = "pa_Tag";
        /// <summary>
        /// 标签操作
        /// </summary>
        /// <param name="infoTable">详细表名</param>
        /// <param name="dbContext">数据库操作</param>
        public TagBLL(string infoTable, DataBaseContext dbContext)
        {
            _DbContext = dbContext;
            InfoTableBLL infoTableBll = new InfoTableBLL(_DbContext);
            TableId = infoTableBll.GetTableId(infoTable);
            // A non-positive id from the lookup means the name is not registered.
            if (TableId <= 0)
            {
                throw new Exception("无效的table参数!");
            }
        }
        /// <summary>
        /// 标签操作
        /// </summary>
        /// <param name="infoTableId">详细表Id</param>
        /// <param name="dbContext">数据库操作</param>
        public TagBLL(int infoTableId, DataBaseContext dbContext)
        {
            _DbContext = dbContext;
            InfoTableBLL infoTableBll = new InfoTableBLL(_DbContext);
            TableId = infoTableId;
            if (!infoTableBll.IsExists(infoTableId))
            {
                throw new Exception("无效的tableId参数!");
            }
        }
        /// <summary>
        /// 添加标签
        /// </summary>
        /// <param name="tags">标签分割“，”</param>
        /// <param name="infoId">详细页Id</param>
        public TipsInfo Add(string tags, int infoId)
        {
            // Splits on ASCII commas only; empty pieces, such as the middle one in "a,,b", are
            // skipped in the loop.
            string[] tagArr = tags.Split(',');
            TipsInfo tips = new TipsInfo();
            if (infoId <= 0)
            {
                // Ids of zero or below return before the old links are removed.
                return tips;
            }
            int tagId = 0;
            TagDataBLL tdBLL = new TagDataBLL(TableId, _DbContext);
            //删除原来关系
            tdBLL.DeleteByInfoId(infoId);
            if (tagArr.Length > 0)
            {
                foreach (string item in tagArr)
                {
                    if (!string.IsNullOrEmpty(item))
                    {
                        // Reuses an existing tag row with the same trimmed name or inserts a new
                        // one, then links it to the record.
                        tagId = AddTag(item);
                        tdBLL.AddTagData(tagId, infoId);
                    }
                }
            }
            return tips;
        }
        /// <summary>
        /// 统计
        /// </summary>
        public void CountData()
        {
            TagDataBLL bll = new TagDataBLL(TableId, _DbContext);
            _DbContext.SetDbParamter("tableId", TableId);
            // Each tag id of this table is counted through TagDataBLL and written back to its
            // count column, one update per tag.
            var list = QueryToDynamic.Query(_DbContext, tagTable, "id", "tableId=@tableId");
            int count = 0;
            foreach (var item in list)
            {
                int id = item.Id;
                count = bll.Count(id);
                _DbContext.SetDbParamter("id", id);
                DbDataBasicMethod.Update(_DbContext, tagTable, "count",
                    count, "id=@id");
            }
        }
        /// <summary>
        /// 添加一个标签，如果已有直接返回其Id
        /// </summary>
        /// <param name="tagName"></param>
        /// <returns></returns>
        int AddTag(string tagName)
        {
            // Trimming before the lookup makes " news" and "news" the same tag.
            tagName = tagName.Trim();
            int tagId = GetTagId(tagName);
            if (tagId == 0)
            {
                DbKeyValueList dataList = new DbKeyValueList();
                dataList.Add("name", tagName);
                dataList.Add("tableId", TableId);
                dataList.Add("Count", 0);
                // New tags start with Count 0, and the value Insert returns is used as the tag id.
                tagId = DbDataBasicMethod.Insert(_DbContext, tagTable, dataList);
            }
            return tagId;
        }
        /// <summary>
        /// 更新tableId
        /// </summary>
        public void UpdateTableId()
        {
            // Moves every tag of this table to tableId 0, then deletes the table's tag links.
            _DbContext.AddDbParamter("tableId", TableId);
            DbDataBasicMethod.Update(_DbContext, tagTable, "tableId", 0, "tableId=@tableId");
            TagDataBLL tdBLL = new TagDataBLL(TableId, _DbContext);
            tdBLL.DeleteByTableId(TableId);
        }
        /// <summary>
        /// 获取标签Id
        /// </summary>
        /// <param name="tagName"></param>
        /// <returns></returns>
        public int GetTagId(string tagName)
        {
            _DbContext.SetDbParamter("name", tagName);
            _DbContext.AddDbParamter("tableId", TableId);
            object tagId = DbDataBasicMethod.GetField(_DbContext, tagTable, "id", "tableId=@TableId and name=@name");
            // A missing row gives null, which becomes 0 so that AddTag knows to insert.
            tagId = tagId ?? 0;
            return (int)tagId;
        }
        /// <summary>
        /// 判断标签是否存在
        /// </summary>
        /// <param name="tagName"></param>
        /// <returns></returns>
        bool TagIsExists(string tagName)
        {
            _DbContext.SetDbParamter("tableId", TableId);
            return DbDataBasicMethod.IsExists(_DbContext, tagTable, "name", tagName, "tableId=@TableId");
        }
        /// <summary>
        /// 获取详细页标签
        /// </summary>
        /// <param name="infoId">详细页id</param>
        /// <param name="jseparator">分割字符</param>
        /// <returns></returns>
        public string GetTags(int infoId, string jseparator = ",")
        {
            List<int> tagDataIdList = new TagDataBLL(TableId, _DbContext).GetTagIdList(infoId);
            List<string> tagNames = new List<string>();
            foreach (var id in tagDataIdList)
            {
                // One query per linked tag id; tags whose name is missing or empty are left out of
                // the joined string.
                string n = (string)DbDataBasicMethod.GetField(_DbContext, tagTable, "name", "id=" + id.ToString());
                n = n ?? "";
                if (!string.IsNullOrEmpty(n))
                {
                    tagNames.Add(n);
                }
            }
            return string.Join(jseparator, tagNames);
        }
        /// <summary>
        /// 获取详细页标签集
        /// </summary>
        /// <param name="infoId"></param>
        /// <returns></returns>
        public IEnumerable<dynamic> GetTagsList(int infoId)
        {
            List<int> tagDataIdList = new TagDataBLL(TableId, _DbContext).GetTagIdList(infoId);
            List<dynamic> list = new List<dynamic>();
            foreach (var id in tagDataIdList)
            {
                // Tags whose row is not found are skipped, so the result can be shorter than the
                // list of linked ids.
                dynamic tag = QueryToDynamic.QueryFirst(_DbContext, tagTable, "*", "id=" + id.ToString());
                if (tag != null)
                {
                    list.Add(tag);
                }
            }
            return list;
        }
    }
}
