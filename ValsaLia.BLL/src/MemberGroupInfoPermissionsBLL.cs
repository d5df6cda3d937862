/*
 * Stores and reads each member group's permissions on an information table, keeping one row per
 * group/table pair in the pa_member_group_info_permissions table. Set parses an admin form, adds
 * each chosen column's ancestor ids to the column list, and then either deletes the pair's row
 * (when open is 0) or updates or inserts it. Afterwards it clears the table's cache. The read
 * methods all go through QueryToDynamic.CacheQuery, so they see changes only after Set or one of
 * the bulk delete methods has cleared that cache.
 */
using ValsaLia.Common;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Dynamic;
using System.Linq;
using ValsaLia.Utils.ORM;

namespace ValsaLia.BLL
{
    /// <summary>
    /// 会员组对指定信息表的操作权限业务处理层
    /// </summary>
    public class MemberGroupInfoPermissionsBLL
    {
        /// <summary>
        /// Shared by every read and write in this instance; it is either passed in by the caller or
        /// created by DbHelper.DbContext().
        /// </summary>
        private DataBaseContext _DbContext;
        private string _Table;
        /// <summary>
        /// 构造方法，创建该类实例 
        /// </summary>
        public MemberGroupInfoPermissionsBLL(DataBaseContext dbContext =  null)
        {
            // Every query, delete and cache removal in this class targets this one table name.
            _Table = "pa_member_group_info_permissions";
            if (dbContext != null)
            {
                _DbContext = dbContext;
            }
            else
            {
                _DbContext = DbHelper.DbContext();
            }
        }
        
        /// <summary>
        /// 保存权限设置(由权限设置权序调用)
        /// </summary>
        /// <param name="form">表单集合</param>
        public void Set(NameValueCollection form)
        {
            int memberGroupId = Utils.StringHelper.Format<int>(form["memberGroupId"]);//会员组id
            int tableId = Utils.StringHelper.Format<int>(form["tableId"]);//表id
            int open = Utils.StringHelper.Format<int>(form["open"]);//开放该表权限
            int canAdd = Utils.StringHelper.Format<int>(form["canAdd"]);//允许添加信息
            int canEdit = Utils.StringHelper.Format<int>(form["canEdit"]);//允许编辑信息
            int canDelete = Utils.StringHelper.Format<int>(form["canDelete"]);//允许删除信息
            int addDefaultState = Utils.StringHelper.Format<int>(form["addDefaultState"]);//添加信息的默认状态
            int editDefaultState = Utils.StringHelper.Format<int>(form["editDefaultState"]);//编辑信息的默认状态
            int canSetTopProperty = Utils.StringHelper.Format<int>(form["canSetTopProperty"]);
            int canSetGoodProperty = Utils.StringHelper.Format<int>(form["canSetGoodProperty"]);
            int canSetHotProperty = Utils.StringHelper.Format<int>(form["canSetHotProperty"]);
            int canResubmitCheck = Utils.StringHelper.Format<int>(form["canResubmitCheck"]);
            int maxNum = Utils.StringHelper.Format<int>(form["maxNum"]);//最大发布数量
            // These are the columns the group may publish into; the loop below extends them with
            // their ancestor columns before saving.
            string columnIds = Utils.StringHelper.Format<string>(form["columnIds"]);//可以发布信息的栏目Ids
            //columnIds  +子栏目的parentId +祖级栏目的id 
            string[] columnIdsArr = columnIds.Split(',');
            string ids = "";
            // Tokens that fail IsInt, such as an empty entry from a trailing comma, are skipped.
            // Each valid id is followed by the parent id string that GetCacheParentIds returns for
            // it from the pa_column cache, with commas added after both.
            foreach (var item in columnIdsArr)
            {
                if (Utils.StringHelper.IsInt(item))
                {
                    ids += item + "," + CommonDataHelper.GetCacheParentIds("pa_column", int.Parse(item), null) + ",";
                }
            }
            // Unique<int> reduces the accumulated string to the stored columnIds value. Ancestors
            // shared by several chosen columns are appended once per column, so this is where the
            // repeats collapse.
            columnIds = Utils.StringHelper.Unique<int>(ids);

            // The check runs only after the column ids have been parsed, but a zero group id still
            // throws before anything is written or the cache is cleared.
            if (memberGroupId == 0)
            {
                throw new Exception("memberGroupId参数错误!");
            }
            InfoTableBLL infoTableBLL =  new InfoTableBLL();
            // A tableId that InfoTableBLL does not recognise throws here, so no row is changed.
            if (!infoTableBLL.IsExists(tableId))
            {
                throw new Exception("tableid不是信息表!");
            }
            // Closing a table removes the whole row instead of storing zeros. GetPermission then
            // reports CanAdmin 0 for this pair.
            if (open == 0)
            {
                Delete(memberGroupId, tableId);
            }
            else
            {
                // A null lookup result becomes 0, which means no row exists yet and the else
                // branch inserts one.
                int id = (int)(DbDataBasicMethod.GetField(_DbContext, _Table, "id", "memberGroupId=" + memberGroupId + " and [tableId]=" + tableId) ?? 0);//该表该会员组权限id
                DbKeyValueList dataList = new DbKeyValueList();
                dataList.Add("open", open);
                dataList.Add("memberGroupId", memberGroupId);
                dataList.Add("tableId", tableId);
                dataList.Add("canSetTopProperty", canSetTopProperty);
                dataList.Add("canSetGoodProperty", canSetGoodProperty);
                dataList.Add("canSetHotProperty", canSetHotProperty);
                dataList.Add("canAdd", canAdd);
                dataList.Add("canEdit", canEdit);
                dataList.Add("canDelete", canDelete);
                dataList.Add("canResubmitCheck", canResubmitCheck);
                dataList.Add("maxNum", maxNum);
                dataList.Add("addDefaultState", addDefaultState);
                dataList.Add("editDefaultState", editDefaultState);
                dataList.Add("columnIds", columnIds);
                
                // Update-or-insert on the existing id keeps at most one row per group/table pair
                // through this path.
                if (id > 0)
                {
                    DbDataBasicMethod.Update(_DbContext, _Table, dataList, "id=" + id);
                }
                else
                {
                    DbDataBasicMethod.Insert(_DbContext, _Table, dataList, true);
                }
            }
            // The cache is cleared in both the delete branch and the save branch, so later
            // CacheQuery reads pick up the new state.
            DbDataBasicMethod.RemoveCache(_DbContext, _Table);
        }

        
        
        /// <summary>
        /// 获取权限
        /// </summary>
        /// <param name="tableId">信息表id</param>
        /// <param name="memberGroupId">会员组id</param>
        /// <returns></returns>
        public dynamic GetPermission(int tableId, int memberGroupId)
        {
            // Every key starts at 0, so callers can read every property of the returned object
            // even when the group has no row for the table.
            ExpandoObject ret = new ExpandoObject();
            var retc = (IDictionary<string, object>)ret;
            retc.Add("CanAdmin", 0);
            retc.Add("CanSetTopProperty", 0);
            retc.Add("CanSetGoodProperty", 0);
            retc.Add("CanSetHotProperty", 0);
            retc.Add("CanAdd", 0);
            retc.Add("CanEdit", 0);
            retc.Add("CanDelete", 0);
            retc.Add("CanResubmitCheck", 0);
            retc.Add("AddDefaultState", 0);
            retc.Add("EditDefaultState", 0);
            retc.Add("MaxNum", 0);
            // Reads from the cached copy of the table, filtered to this group/table pair.
            var tableQuery = QueryToDynamic.CacheQuery(_DbContext, _Table, c => c.TableId == tableId && c.MemberGroupId == memberGroupId);
            if (tableQuery.Count() > 0)
            {
                var model = tableQuery.FirstOrDefault();
                // Having a row is what grants CanAdmin 1. Set deletes the row when open is 0, so a
                // stored row stands for an open table.
                retc["CanAdmin"] = 1;
                retc["CanSetTopProperty"] = model.CanSetTopProperty;
                retc["CanSetGoodProperty"] = model.CanSetGoodProperty;
                retc["CanSetHotProperty"] = model.CanSetHotProperty;
                retc["CanAdd"] = model.CanAdd;
                retc["CanEdit"] = model.CanEdit;
                retc["CanDelete"] = model.CanDelete;
                retc["CanResubmitCheck"] = model.CanResubmitCheck;
                retc["AddDefaultState"] = model.AddDefaultState;
                retc["EditDefaultState"] = model.EditDefaultState;
                retc["MaxNum"] = model.MaxNum;
            }
            else
            {
                
                retc["CanAdmin"] = 0;
            }
            return ret;
        }
        /// <summary>
        /// 得到该会员组的可操作 的信息表Ids
        /// </summary>
        /// <param name="memberGroupId"></param>
        /// <returns></returns>
        public string GetCanAdminTableIds(int memberGroupId)
        {
            // Builds a comma-joined list of table ids; for example, rows with TableId 3 and 8 give
            // "3,8". A group with no rows gets an empty string.
            string ids = "";
            var tableQuery = QueryToDynamic.CacheQuery(_DbContext, _Table, c => c.MemberGroupId == memberGroupId);
            foreach (var item in tableQuery)
            {
                if (ids != "")
                {
                    ids += ",";
                }
                ids += item.TableId;
            }
            return ids;
        }

        /// <summary>
        /// 获取指定会员组，信息表，添加或是编辑的默认状态
        /// </summary>
        /// <param name="memberGroupId"></param>
        /// <param name="tableId"></param>
        /// <param name="postType"></param>
        /// <returns></returns>
        public int GetDefaultState(int memberGroupId,int tableId,string postType)
        {
            // Stays 0 when the group has no row for the table.
            int state = 0;
            var tableInfo = QueryToDynamic.CacheQuery(_DbContext, _Table, c => c.MemberGroupId == memberGroupId && c.TableId == tableId).FirstOrDefault();
            if (tableInfo != null)
            {
                // Only the exact string "add" selects the add state. Any other value, including
                // null, returns the edit default state.
                if(postType == "add")
                {
                    state = tableInfo.AddDefaultState;
                }
                else
                {
                    state = tableInfo.EditDefaultState;
                }
            }
            return state;
        }
        /// <summary>
        /// 获取指定会员组对应指定表的信息
        /// </summary>
        /// <param name="memberGroupId"></param>
        /// <param name="tableId"></param>
        /// <returns></returns>
        public dynamic GetData(int memberGroupId, int tableId)
        {
            // Returns the cached row as a dynamic object, or null when the pair has no row.
            return QueryToDynamic.CacheQuery(_DbContext, _Table, c => c.MemberGroupId == memberGroupId && c.TableId == tableId).FirstOrDefault();
        }


        /// <summary>
        /// 根据会员组权限ID删除数据
        /// </summary>
        /// <param name="memberGroupId">会员组id</param>
        public void DeleteByMemberGroupId(int memberGroupId)
        {
            // Removes the group's rows for every table, then clears the cache so readers stop
            // seeing them.
            DbDataBasicMethod.Delete(_DbContext, _Table, "memberGroupId=" + memberGroupId);
            DbDataBasicMethod.RemoveCache(_DbContext, _Table);
        }

        /// <summary>
        /// 根据信息表权限ID删除数据
        /// </summary>
        /// <param name="tableId">信息表id</param>
        public void DeleteByTableId(int tableId)
        {
            // Removes every group's row for this table, then clears the cache.
            DbDataBasicMethod.Delete(_DbContext, _Table, "[tableId]=" + tableId);
            DbDataBasicMethod.RemoveCache(_DbContext, _Table);
        }

        /// <summary>
        /// 根据memberGroupId和tableId删除数据
        /// </summary>
        /// <param name="memberGroupId"></param>
        /// <param name="tableId"></param>
        public void Delete(int memberGroupId, int tableId)
        {
            // Unlike the two bulk deletes, this method leaves the cache alone. Set clears the
            // cache itself after calling it.
            DbDataBasicMethod.Delete(_DbContext, _Table, "memberGroupId = " + memberGroupId + " and [tableId]=" + tableId);
        }


    }
}
