/*
 * Loads one model, either by id or as the first row that matches a condition. It then fills the
 * model's attachment, sub-data and related-data properties through the shared BLL helpers, and
 * finally passes the model to the Executed hook.
 */
using System;
using System.Reflection;
using ValsaLia.Utils.ORM;

namespace ValsaLia.Utils.BLL
{
    public class GetDetailDataBLL<T> : IGetDetailData<T> where T : class, new()
    {
        private DataBaseContext _DbContext;
        public Action<T> Executed { get; set; }
        public GetDetailDataBLL(DataBaseContext dataBaseContext)
        {
            _DbContext = dataBaseContext;
        }

        /// <summary>
        /// If no row is found, returns null and skips both the detail loading and the Executed
        /// hook.
        /// </summary>
        public T GetData(int id)
        {
            DbSet<T> dbSet = _DbContext.DbSet<T>();
            T tModel = dbSet.Find(id);
            if (tModel != null)
            {
                SetDetailData(dbSet, tModel, id);
                if (Executed != null)
                {
                    Executed(tModel);
                }
            }
            return tModel;
        }

        public T GetData(string condition, string orderBy, object dbParameters = null)
        {
            DbSet<T> dbSet = _DbContext.DbSet<T>();
            T tModel = dbSet.QueryFirst(condition, orderBy, dbParameters);
            if (tModel != null)
            {
                // Id is looked up case-insensitively, and its value is unboxed with (int), so it
                // has to hold an int. If there is no Id property, the row is returned without
                // detail data and without an Executed call.
                PropertyInfo piId = dbSet.ModelType.GetProperty("Id", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.IgnoreCase);
                if (piId != null)
                {
                    int id = (int)piId.GetValue(tModel, null);
                    SetDetailData(dbSet, tModel, id);
                    if (Executed != null)
                    {
                        Executed(tModel);
                    }
                }
            }
            return tModel;
        }

        /// <summary>
        /// Passes true to all three helpers, where the list loaders pass false.
        /// </summary>
        private void SetDetailData(DbSet<T> dbSet, T model, int detailId)
        {
            //附件
            AttachmentDataBLL.SetAttachmentListProperty<T>(dbSet, model, detailId, true);
            //子数据
            SubdataBLL.SetSubdata(_DbContext, model, detailId, true);
            //关联数据
            RelateDataBLL.SetRelateData(_DbContext, model, true);
        }
    }
}
