/*
 * Updates one entity and its related data through a DbSet taken from the context given to the
 * constructor. Each step returns a TipsInfo, and the next step runs only while its state is
 * Success. The steps are the optional Executing hook, the field-limited update, attachment state,
 * sub-data in "edit" mode, and the optional Executed hook. Any exception becomes an Error result
 * carrying its message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ValsaLia.Utils;
using ValsaLia.Utils.ORM;

namespace ValsaLia.Utils.BLL
{
    public class EditBLL<T> : IEdit<T> where T : class, new()
    {
        private DataBaseContext _DbContext;

        public Func<T, TipsInfo> Executing { get; set; }
        public Func<T, TipsInfo> Executed { get; set; }

        public EditBLL(DataBaseContext dataBaseContext = null)
        {
            _DbContext = dataBaseContext;
        }


        public TipsInfo Edit(T tModel)
        {
            TipsInfo ti = new TipsInfo();
            try
            {
                DbSet<T> dbSet = _DbContext.DbSet<T>();
                if (Executing != null)
                {
                    ti = Executing(tModel);
                }
                if (ti.State == (int)TipsState.Success)
                {
                    // Zero affected rows is read as no row matching the model's id, so the method
                    // stops before the attachment and sub-data steps.
                    if (dbSet.Update(tModel, GetLimitFields(dbSet)) == 0)
                    {
                        ti.Msg = "无效的id";
                        ti.State = (int)TipsState.Error;
                        return ti;
                    }
                }
                // The Id lookup ignores case and runs even when an earlier step failed, so a
                // missing Id replaces that earlier message.
                PropertyInfo piId = dbSet.ModelType.GetProperty("Id", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.IgnoreCase);
                if (piId == null)
                {
                    ti.State = (int)TipsState.Error;
                    ti.Msg = "实体中的Id属性未设置";
                    return ti;
                }
                // The cast requires an int Id; any other type throws, and the catch turns that
                // into an Error result.
                int id = (int)piId.GetValue(tModel, null);
                if (ti.State == (int)TipsState.Success)
                {
                    ti = updateAttachmentState(dbSet, tModel, id);
                }
                if (ti.State == (int)TipsState.Success)
                {
                    ti = SubdataBLL.AddOrEditSubdata(_DbContext, tModel, id, "edit");
                }
                if (ti.State == (int)TipsState.Success && Executed != null)
                {
                    ti = Executed(tModel);
                }
            }
            catch (Exception e)
            {
                ti.State = (int)TipsState.Error;
                ti.Msg = e.Message;
            }

            return ti;
        }

        private TipsInfo updateAttachmentState(DbSet<T> dbSet, T tModel, int id)
        {
            return AttachmentDataBLL.UpdateAttachmentState(dbSet, tModel, id);
        }

        private IEnumerable<string> GetLimitFields(DbSet<T> dbSet)
        {
            // Returns null when every field allows editing, so Update gets no restriction. For
            // example, with Name editable and CreateTime not, only "Name" is returned.
            if (dbSet.ModelFieldMappingList.Where(c => !c.AllowEdit).Count() <= 0)
            {
                return null;
            }
            return dbSet.ModelFieldMappingList.Where(c => c.AllowEdit).Select(c => c.FieldName);
        }
    }
}
