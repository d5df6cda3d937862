/*
 * Deletes or recycles records named by a controller context. Both methods run the table and id
 * checks and return the check result on error. Otherwise they return whatever DeleteDAL reports.
 */
using ValsaLia.Common;
using ValsaLia.DAL;
using ValsaLia.Utils;
using ValsaLia.Utils.ORM;

namespace ValsaLia.BLL
{
    public class DeleteBLL
    {
        private InfoSubColumnSetBLL _InfoSubColumnSetBLL;
        public DeleteBLL()
        {
        }
        public TipsInfo Delete(MvcControllerContext context)
        {
            TipsInfo result = context.TipsInfo;
            CheckCrudParamsBLL checkCrudParamsBLL = new CheckCrudParamsBLL(context);
            result = checkCrudParamsBLL.CheckTableParams();
            result = checkCrudParamsBLL.CheckIdParams();
            // The outcome is read from the last returned TipsInfo; on error no DAL call is made.
            if (result.State == (int)TipsState.Error)
            {
                return result;
            }

            DeleteDAL dal = new DeleteDAL();
            result = dal.Delete(context);
            return result;
        }
        /// <summary>
        /// recycleState is handed to DeleteDAL.Recycle as given; this class puts no range on it.
        /// </summary>
        public TipsInfo Recycle(MvcControllerContext context, int recycleState)
        {
            TipsInfo result = context.TipsInfo;
            CheckCrudParamsBLL checkCrudParamsBLL = new CheckCrudParamsBLL(context);
            result = checkCrudParamsBLL.CheckTableParams();
            result = checkCrudParamsBLL.CheckIdParams();
            if (result.State == (int)TipsState.Error)
            {
                return result;
            }
            int id = context.Data["id"].Format<int>();
            DeleteDAL dal = new DeleteDAL();
            result = dal.Recycle(context, recycleState);
            return result;
        }
    }
}
