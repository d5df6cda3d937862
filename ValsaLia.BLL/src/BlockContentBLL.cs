/*
 * Reads the rows of the pa_block_content table through QueryToDynamic.CacheQuery and turns each
 * row's JSON Content into a dynamic object. GetList supplies every row. GetBlockDataList keeps one
 * block's data rows (IsDataContent == 1) in Idx order, and GetBlockSet takes that block's settings
 * row (IsSetContent == 1). Empty Content becomes a placeholder object whose prop is "未设置".
 */
using ValsaLia.Common;
using ValsaLia.Utils;
using ValsaLia.Utils.ORM;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using System.Web;

namespace ValsaLia.BLL
{
	/// <summary>
	/// 简介:BlockContentBLL
	/// </summary>
	public class BlockContentBLL
	{
        private string _Table;
        private DataBaseContext _DbContext;
		public BlockContentBLL(DataBaseContext dbContext)
		{
            _DbContext = dbContext;
            _Table = "pa_block_content";
        }
        /// <summary>
        /// 获取所有区块设置
        /// </summary>
        /// <returns></returns>
        public IEnumerable<dynamic> GetList()
        {
            return QueryToDynamic.CacheQuery(_DbContext, _Table, null);
        }
        /// <summary>
        /// 获取区块设置
        /// </summary>
        /// <param name="blockId"></param>
        /// <returns></returns>
        public IEnumerable<dynamic> GetBlockDataList(int blockId)
        {
            // Filtering and ordering run with LINQ over the full result of GetList on every call.
            var list = GetList().Where(c => c.IsDataContent == 1 && c.BlockId == blockId).OrderBy(c => c.Idx);//非系统设置数据

            ICollection<dynamic> newList = new List<dynamic>();

            foreach (var item in list)
            {
                string jsonStr = item.Content;
                if (!string.IsNullOrEmpty(jsonStr))
                {
                    newList.Add(JsonHelper.DeserializeObject<dynamic>(jsonStr));
                }
                else
                {
                    // An empty Content still adds a placeholder, so the result has one entry per
                    // matching row.
                    newList.Add(new { prop = "未设置" });
                }
            }
            return newList;
        }

        /// <summary>
        /// 获取区块设置
        /// </summary>
        /// <param name="blockId"></param>
        /// <returns></returns>
        public IEnumerable<dynamic> GetBlockDataList(int blockId, Func<dynamic, bool> predicate)
        {
            IEnumerable<dynamic> list = GetBlockDataList(blockId);
            if (predicate != null)
            {
                // The predicate tests the deserialized objects, not the table rows. A null
                // predicate returns the whole list.
                list = list.Where(predicate);
            }
            return list;
        }
        
        public dynamic GetBlockSet(int blockId)
        {
            dynamic theReturn = null;
            // If a block has several settings rows, only the first is used. If it has none, the
            // method returns null.
            var t = GetList().Where(c => c.IsSetContent == 1 && c.BlockId == blockId).FirstOrDefault();
            if (t != null)
            {
                string jsonStr = t.Content;
                if (!string.IsNullOrEmpty(jsonStr))
                {
                    theReturn = JsonHelper.DeserializeObject<dynamic>(jsonStr);
                }
                else
                {
                    theReturn = new { prop = "未设置" };
                }
            }
            return theReturn;
        }
    }
}
