/*
 * Deletes rows of one model type, by id or by condition, and cascades the delete to tree children,
 * synced subtable rows and attachments. Delete(int) does the core work, in this order: load the
 * row, run the Executing hook, remove descendants if the model is multi-level, delete the row, run
 * Executed, clear subtable data, then remove attachments. It stops at the first result that is not
 * Success. The condition overload and both cascade helpers all call back into Delete(int). The
 * subtable path does this through a DeleteBLL built by reflection for the subtable type on the
 * same DbContext.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ValsaLia.Utils.ORM;
using ValsaLia.Utils.ORM.PropertyDescriptor;

namespace ValsaLia.Utils.BLL
{
    public class DeleteBLL<T> : IDelete<T> where T : class, new()
    {
        private DataBaseContext _DbContext;
        /// <summary>
        /// Holds the last result stored by the helpers and by the condition overload. It is
        /// returned as-is when a step finds nothing to delete, so it repeats whatever the last
        /// stored call reported.
        /// </summary>
        private TipsInfo _TipsInfo;

        public DeleteBLL(DataBaseContext dataBaseContext)
        {
            _TipsInfo = new TipsInfo();
            _DbContext = dataBaseContext;
        }

        /// <summary>
        /// Runs before anything is deleted and can stop the delete by returning a result that is
        /// not Success. That returned value becomes the result.
        /// </summary>
        public Func<T, TipsInfo> Executing { get; set; }
        /// <summary>
        /// Runs after the row is removed, and its return value replaces the result. A result that
        /// is not Success skips subtable and attachment cleanup.
        /// </summary>
        public Func<T, TipsInfo> Executed { get; set; }

        private string conditionLimit { get; set; }

        public TipsInfo Delete(int id)
        {
            T model = null;
            TipsInfo ti = new TipsInfo();
            model = _DbContext.DbSet<T>().Find(id);
            if (model == null)
            {
                ti.State = (int)TipsState.Error;
                ti.Msg = "无效的ID";
                return ti;
            }
            try
            {
                string parentTable = _DbContext.DbSet<T>().TableName;

                // Without an Executing hook, the steps below run only if a newly built TipsInfo
                // reports Success.
                if (Executing != null)
                {
                    ti = Executing(model);
                }
                if (ti.State == (int)TipsState.Success)
                {

                    // Descendants are removed before this row, depth-first.
                    if (model is MultipleLevelModelBase<T>)
                    {

                        ti = deleteChild(parentTable, id);
                    }
                    if (ti.State == (int)TipsState.Success)
                    {
                        _DbContext.DbSet<T>().Delete(id);
                    }
                }

                if (ti.State == (int)TipsState.Success && Executed != null)
                {
                    ti = Executed(model);
                }

                if (ti.State == (int)TipsState.Success)
                {
                    ti = DeleteSubtableData(id);
                }
  
                if (ti.State == (int)TipsState.Success)
                {
                    ti = deleteAttachment(parentTable, id);
                }


            }
            catch (Exception e)
            {
                // Any exception from the hooks, queries or nested deletes becomes an Error result
                // that carries the exception message, instead of propagating.
                ti.State = (int)TipsState.Error;
                ti.Msg = e.Message;
            }

            return ti;
        }

        /// <summary>
        /// Binds paramter on the context, loads the Id of every row that matches condition, and
        /// deletes each row through Delete(int). It returns the first Error. If no row matches, it
        /// returns the stored _TipsInfo unchanged.
        /// </summary>
        public TipsInfo Delete(string condition, object paramter)
        {
            string table = _DbContext.DbSet<T>().TableName;
            _DbContext.SetDbParamter(paramter);
            var list = QueryToDynamic.Query(_DbContext, table, "[Id]", condition, null, 0);
            foreach (var t in list)
            {
                int id = t.Id;
                _TipsInfo = Delete(id);
                if (_TipsInfo.State == (int)TipsState.Error)
                {
                    return _TipsInfo;
                }
            }
            return _TipsInfo;
        }

        /// <summary>
        /// For each sub-data mapping flagged SyncDelete, finds the subtable rows whose foreign key
        /// equals parentId and deletes them one by one, so their own cascades also run. For
        /// example, ForeignKey OrderId with parentId 7 builds the filter OrderId=7.
        /// </summary>
        private TipsInfo DeleteSubtableData(int parentId)
        {
            IEnumerable<ModelFieldMapped> subIeMappingList = _DbContext.DbSet<T>().ModelFieldMappingList.Where(c => c.IsSubDataMapped);
            if (subIeMappingList.Count() == 0)
            {
                return _TipsInfo;
            }
            Type openType = typeof(DeleteBLL<>);
            foreach (ModelFieldMapped f in subIeMappingList)
            {
                if (f.SubdataMappedDescriptor.SyncDelete)
                {
                    Type[] typeArgs = { f.PropertyType };

                    //创建DeleteBll对象，调用Delete方法。                   
                    Type makeDeleteBllType = openType.MakeGenericType(typeArgs);
                    // The single int parameter type selects Delete(int) rather than the condition
                    // overload.
                    System.Reflection.MethodInfo deleteMethod = makeDeleteBllType.GetMethod("Delete", new Type[] { typeof(int) });
                    object deleteBllObj = Activator.CreateInstance(makeDeleteBllType, _DbContext);
                    var sqlWhere = string.Format("{0}={1}", f.SubdataMappedDescriptor.ForeignKey, parentId);
                    var subtableIdLst = QueryToDynamic.Query(_DbContext, f.SubdataMappedDescriptor.SubtableName, "Id", sqlWhere, null, 0);
                    foreach (var data in subtableIdLst)
                    {
                        int subtableId = data.Id;
                        _TipsInfo = (TipsInfo)deleteMethod.Invoke(deleteBllObj, new object[] { subtableId });
                        if (_TipsInfo.State == (int)TipsState.Error)
                        {
                            return _TipsInfo;
                        }
                    }
                }
            }
            return _TipsInfo;
        }
        private TipsInfo deleteAttachment(string parentTable, int parentId)
        {
            // Attachments are removed only when the model has at least one attachment-mapped
            // field.
            int count = _DbContext.DbSet<T>().ModelFieldMappingList.Where(c => c.IsAttachmentMapped).Count();
            if (count == 0)
            {
                return _TipsInfo;
            }
            return AttachmentDataBLL.DeleteAttachment(parentTable, parentId);
        }

        /// <summary>
        /// For a chain 1→2→3, deleteChild(1) first recurses down to 3. It then deletes 3, and after
        /// that deletes 2. When Delete(2) calls deleteChild(2) again, no rows remain. A parentId of
        /// 0 returns at once.
        /// </summary>
        private TipsInfo deleteChild(string table, int parentId)
        {
            if (parentId == 0) return _TipsInfo;

            IEnumerable<dynamic> lst = QueryToDynamic.Query(_DbContext, table, "[Id]", "parentId = " + parentId, null, 0);
            if (lst == null)
            {
                return _TipsInfo;
            }
            foreach (var t in lst)
            {
                int id = t.Id;
                //删除子级的子级
                _TipsInfo = deleteChild(table, id);
                if (_TipsInfo.State == (int)TipsState.Error)
                {
                    return _TipsInfo;
                }

                //删除子级
                _TipsInfo = Delete(id);
                if (_TipsInfo.State == (int)TipsState.Error)
                {
                    return _TipsInfo;
                }

            }
            return _TipsInfo;
        }
    }
}
