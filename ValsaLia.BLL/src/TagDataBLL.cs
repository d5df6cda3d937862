/*
 * Maintains the pa_tag_data rows that link tag ids to data rows of one table, whose id is fixed at
 * construction. Each method binds its values as named parameters on the shared DataBaseContext
 * right before the delete, insert, existence check, query or count that uses them.
 */
using System.Collections.Generic;
using ValsaLia.Utils.ORM;
using ValsaLia.Utils;

namespace ValsaLia.BLL
{
	/// <summary>
	/// 标签数据表
	/// </summary>
	public class TagDataBLL
	{
		DataBaseContext _DbContext;
		/// <summary>
		/// Scopes inserts, lookups and most deletes to one table; DeleteByTableId uses its argument
		/// instead.
		/// </summary>
		int _TableId;
		private string _TagDataTable = "pa_tag_data";

		public TagDataBLL(int tableId, DataBaseContext dbContext)
		{
			this._DbContext = dbContext;
			this._TableId = tableId;
		}

		/// <summary>
		/// 根据标签Id删除记录
		/// </summary>
		public void DeleteByTagId(int tagId)
		{
			this._DbContext.SetDbParamter("tagId", tagId);
			this._DbContext.Delete(_TagDataTable, "tagId=@tagId");
		}

		/// <summary>
		/// 根据表格Id删除记录
		/// </summary>
		public void DeleteByTableId(int tableId)
		{
			this._DbContext.SetDbParamter("tableId", tableId);
			this._DbContext.Delete(_TagDataTable, "[tableId]=@tableId");
		}

		/// <summary>
		/// 根据表格Id和数据Id删除记录
		/// </summary>
		public void DeleteByInfoId(int tableDataId)
		{
			this._DbContext.SetDbParamter("tableId", this._TableId);
			this._DbContext.AddDbParamter("tableDataId", tableDataId);
			// Both conditions together remove only the tag links of this one data row in the
			// current table.
			this._DbContext.Delete(_TagDataTable, "tableId=@tableId and tableDataId=@tableDataId");
		}

		/// <summary>
		/// 清除当前表格的所有标签关联
		/// </summary>
		public void ClearTableTagData()
		{
			this._DbContext.SetDbParamter("tableId", this._TableId);
			this._DbContext.Delete(_TagDataTable, "tableId=@tableId");
		}

		public void AddTagData(int tagId, int infoId)
		{
			// Ids of zero or below and already existing links are skipped, so calling
			// AddTagData(3, 10) twice inserts one row.
			if (tagId > 0 && infoId > 0 && !this.TagDataIdExists(tagId, infoId))
			{
				DbKeyValueList paravalues = new DbKeyValueList();
				paravalues.Add("tagId", tagId);
				paravalues.Add("tableId", this._TableId);
				paravalues.Add("tableDataId", infoId);

				this._DbContext.Insert(_TagDataTable, paravalues, false);
			}
		}

		/// <summary>
		/// 增加前检测是否存在该记录
		/// </summary>
		private bool TagDataIdExists(int tagId, int infoId)
		{
			this._DbContext.SetDbParamter("tableId", this._TableId);
			this._DbContext.AddDbParamter("tableDataId", infoId);
			// Looks for a row with this tagId among the rows of the current table and data row.
			return this._DbContext.IsExists(_TagDataTable, "tagId",tagId, "tableId=@tableId and tableDataId=@tableDataId");
		}

		/// <summary>
		/// 获取关联的标签Id集合
		/// </summary>
		/// <param name="infoId">数据项目Id</param>
		public List<int> GetTagIdList(int infoId)
		{
			this._DbContext.SetDbParamter("tableId", this._TableId);
			this._DbContext.AddDbParamter("tableDataId", infoId);
			IEnumerable<object> obj = this._DbContext.Query(_TagDataTable, "tagId", "tableId=@tableId and tableDataId=@tableDataId");
			List<int> listids = new List<int>();
			// Each dynamic row is read through its TagId property and ids of zero or below are
			// left out, so tag ids 5, 0, 7 give [5, 7].
			foreach (dynamic entity in obj)
			{
				int id = (int)entity.TagId;
				if (id > 0)
				{
					listids.Add(id);
				}
			}
			return listids;
		}

		public int Count(int tagId)
		{
			this._DbContext.AddDbParamter("tagId", tagId);
			// Counts links to the tag across every table, not just the current one.
			return (int)this._DbContext.GetField( _TagDataTable, "count(*) as co","tagId=@tagId");
		}
	}
}
