/*
 * Deletes each member menu item whose menu no longer exists or whose menu has IsFinal set to 0,
 * deleting rows one at a time by id.
 */
using ValsaLia.Common;
using ValsaLia.Utils;
using ValsaLia.Utils.ORM;

namespace ValsaLia.BLL
{
	public class MemberMenuItemBLL : MenuItemBaseBLL
	{
		public MemberMenuItemBLL(DataBaseContext dbContext)
		
		{
			_Table = "pa_member_menu_item";
			_DbContext = dbContext;
		}
		
		//清理无效数据
		public void ClearInvalid()
		{
			MemberMenuBLL mm = new MemberMenuBLL(_DbContext);
			mm.RemoveCache();
			var list = GetList();
			foreach (var item in list)
			{
				int id = item.Id;
				int menuId = item.MenuId;
				if (!mm.IsExists(menuId))
				{
					DbDataBasicMethod.Delete(_DbContext, _Table, "id=" + id);
				}
				else
				{
					var model = mm.GetData(menuId);
					// An existing menu with IsFinal 0 loses its items too, so items survive only
					// under menus with a nonzero IsFinal.
					if (model.IsFinal == 0)
					{
						DbDataBasicMethod.Delete(_DbContext, _Table, "id=" + id);
					}
				}
			}
		}

	}
}
