/*
 * Binds this class to the admin menu table and a database context, taking the shared one from
 * Common.DbHelper when none is given.
 */
using System.Collections.Specialized;
using ValsaLia.Utils;
using ValsaLia.Utils.ORM;

namespace ValsaLia.BLL
{
    public class AdminMenuBLL : MenuBaseBLL
    {
        public AdminMenuBLL(DataBaseContext dbContext = null)
        {
            _Table = "pa_admin_menu";
            _DbContext = dbContext ?? Common.DbHelper.DbContext();
        }

        public void AddDefaultItem(NameValueCollection form, int menuId)
        {
            // Only a positive menu id gets a default item, added through an AdminMenuItemBLL on
            // the same context.
            if (menuId > 0)
            {
                //添加一个通用节点
                AdminMenuItemBLL ambll = new AdminMenuItemBLL(_DbContext);
                ambll.SetDefaultItem(form, menuId);
            }
        }
    }
}
