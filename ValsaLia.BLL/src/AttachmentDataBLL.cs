using System;
using System.Collections.Generic;
using System.Linq;
using ValsaLia.Common;
using ValsaLia.Utils;
using ValsaLia.Utils.ORM;

namespace ValsaLia.BLL
{
    /// <summary>
    /// 附件数据（pa_attachments_{id}）：state 0 为上传后未保存，1 为有效，-1 为已删除
    /// </summary>
    public class AttachmentDataBLL
    {
        private DataBaseContext _DbContext;
        private string _Table;
        public AttachmentDataBLL(string table, DataBaseContext dbContext = null)
        {
            _Table = table;
            _DbContext = dbContext ?? DbHelper.DbContext();
        }

        /// <summary>
        /// 有效附件数
        /// </summary>
        public int Count()
        {
            return Convert.ToInt32(DbDataBasicMethod.GetField(_DbContext, _Table, "count(*) as co", "[state]=1") ?? 0);
        }

        /// <summary>
        /// 一条父级数据的有效附件数
        /// </summary>
        public int Count(int parentId)
        {
            _DbContext.AddDbParamter("parentId", parentId);
            return Convert.ToInt32(DbDataBasicMethod.GetField(_DbContext, _Table, "count(*) as co", "[parentId]=@parentId and [state]=1") ?? 0);
        }

        /// <summary>
        /// 是否有有效附件
        /// </summary>
        public bool HasExistsData()
        {
            return DbDataBasicMethod.IsExists(_DbContext, _Table, "[state]=1");
        }

        /// <summary>
        /// 一个字段一条父级数据的有效附件
        /// </summary>
        public IEnumerable<dynamic> GetDataList(string parentField, int parentId, string fields, string orderBy, string sqlCondition = null)
        {
            _DbContext.AddDbParamter("parentField", parentField);
            _DbContext.AddDbParamter("parentId", parentId);
            var condition = "[parentField]=@parentField and [parentId]=@parentId and [state]=1" + (string.IsNullOrEmpty(sqlCondition) ? "" : " and " + sqlCondition);
            return QueryToDynamic.Query(_DbContext, _Table, fields, condition, orderBy).ToList();
        }

        public dynamic GetFirstData(string parentField, int parentId, string fields, string orderBy)
        {
            return GetDataList(parentField, parentId, fields, orderBy).FirstOrDefault();
        }

        /// <summary>
        /// 新增上传中的附件（父级数据保存时由 UpdateState 生效）
        /// </summary>
        public int Add(string name, string path, string thumbnail, string parentField, decimal size, int xuhao, CurrentUser user)
        {
            return Add(name, path, thumbnail, parentField, 0, size, xuhao, user);
        }

        /// <summary>
        /// 新增附件；有父级 id 时直接有效
        /// </summary>
        public int Add(string name, string path, string thumbnail, string parentField, int parentId, decimal size, int xuhao, CurrentUser user)
        {
            var data = new DbKeyValueList();
            data.Add("name", name);
            data.Add("domain", "");
            data.Add("path", path);
            data.Add("thumbnail", thumbnail);
            data.Add("parentField", parentField);
            data.Add("parentId", parentId);
            data.Add("size", size);
            data.Add("xuhao", xuhao);
            data.Add("state", parentId > 0 ? 1 : 0);
            data.Add("uid", user?.Uid ?? 0);
            data.Add("username", user?.UserName ?? "");
            data.Add("thedate", DateTime.Now);
            return DbDataBasicMethod.Insert(_DbContext, _Table, data, true);
        }

        /// <summary>
        /// 上传完成后写入保存位置
        /// </summary>
        public void UploadedUpdate(string domain, string path, string thumbnail, string name, decimal size, int id)
        {
            var data = new DbKeyValueList();
            data.Add("domain", domain ?? "");
            data.Add("path", path);
            data.Add("thumbnail", thumbnail ?? "");
            data.Add("name", name);
            data.Add("size", size);
            DbDataBasicMethod.Update(_DbContext, _Table, data, "[id]=" + id);
        }

        /// <summary>
        /// 保存父级数据时：content 为该字段的附件 id（以“,”隔开，按顺序），这些附件归到父级并生效，
        /// 该字段原有而不在其中的附件删除（state -1）
        /// </summary>
        public void UpdateState(CurrentUser user, string parentField, string content, int parentId)
        {
            var ids = StringHelper.Unique<int>(content).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            _DbContext.AddDbParamter("parentField", parentField);
            _DbContext.AddDbParamter("parentId", parentId);
            DbDataBasicMethod.Execute(_DbContext, "update [" + _Table + "] set [state]=-1 where [parentField]=@parentField and [parentId]=@parentId"
                + (ids.Length > 0 ? " and [id] not in(" + string.Join(",", ids) + ")" : ""));
            for (var i = 0; i < ids.Length; i++)
            {
                var data = new DbKeyValueList();
                data.Add("parentField", parentField);
                data.Add("parentId", parentId);
                data.Add("state", 1);
                data.Add("xuhao", i);
                DbDataBasicMethod.Update(_DbContext, _Table, data, "[id]=" + ids[i]);
            }
        }

        public void UpdateStateByParentFile(string parentField, int state)
        {
            _DbContext.AddDbParamter("parentField", parentField);
            DbDataBasicMethod.Update(_DbContext, _Table, "state", state, "[parentField]=@parentField");
        }

        public void UpdateStateByParentId(int parentId, int state)
        {
            _DbContext.AddDbParamter("parentId", parentId);
            DbDataBasicMethod.Update(_DbContext, _Table, "state", state, "[parentId]=@parentId");
        }

        public void SetState(string ids, int state)
        {
            ids = StringHelper.Unique<int>(ids);
            if (string.IsNullOrEmpty(ids)) return;
            DbDataBasicMethod.Update(_DbContext, _Table, "state", state, "[id] in(" + ids + ")");
        }

        /// <summary>
        /// 删除附件记录及文件
        /// </summary>
        public void Delete(string ids)
        {
            ids = StringHelper.Unique<int>(ids);
            if (string.IsNullOrEmpty(ids)) return;
            DeleteFiles("[id] in(" + ids + ")");
        }

        /// <summary>
        /// 清理无效附件：已删除的，和上传一天后仍未保存的
        /// </summary>
        public void ClearInvalidData()
        {
            _DbContext.AddDbParamter("expireDate", DateTime.Now.AddDays(-1));
            DeleteFiles("[state]=-1 or ([state]=0 and [thedate]<@expireDate)");
        }

        private void DeleteFiles(string condition)
        {
            var executedInit = _DbContext.ExecutedInitDbParamter;
            _DbContext.ExecutedInitDbParamter = false;
            var list = QueryToDynamic.Query(_DbContext, _Table, "[path],[thumbnail]", condition).ToList();
            _DbContext.ExecutedInitDbParamter = executedInit;
            foreach (var item in list)
            {
                foreach (string path in new[] { (string)item.Path, (string)item.Thumbnail })
                {
                    if (!string.IsNullOrEmpty(path) && path.StartsWith("/")) IOHelper.DelFile(path);
                }
            }
            DbDataBasicMethod.Delete(_DbContext, _Table, condition);
        }
    }
}
