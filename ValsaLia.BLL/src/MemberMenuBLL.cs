/*
 * Points the shared menu logic at the member menu table, and seeds a menu's default items through
 * the item logic using the same database context.
 */
using ValsaLia.Common;
using System.Collections.Specialized;
using ValsaLia.Utils;
using ValsaLia.Utils.ORM;

namespace ValsaLia.BLL
{
	public class MemberMenuBLL : MenuBaseBLL
	{

		public MemberMenuBLL(DataBaseContext dbContext = null)
			: base()
		{
			_Table = "pa_member_menu";
			_DbContext = dbContext ?? DbHelper.DbContext();
		}

		//添加默认菜单
		public void AddDefaultItem(NameValueCollection form, int menuId)
		{
			// An id of zero or less adds no items.
			if (menuId > 0)
			{
				MemberMenuItemBLL mmib = new MemberMenuItemBLL(_DbContext);
				mmib.SetDefaultItem(form, menuId);
			}
		}		

	}
}
