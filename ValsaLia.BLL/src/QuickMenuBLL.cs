/*
 * Manages per-user quick-menu rows in pa_quick_menu through a database context passed in by the
 * caller, which this class keeps but does not dispose. AddDefaultMenu seeds a user's menu from
 * /config/QuickMenu.json only when that user has no rows yet, and DeleteByUid removes all of a
 * user's rows. Each method adds its uid parameter to the shared context before the query that uses
 * it.
 */
using ValsaLia.Utils;
using ValsaLia.Utils.ORM;
using System.Collections.Generic;

namespace ValsaLia.BLL
{
    public class QuickMenuBLL
    {

        #region 构造函数

        private string _Table;
        private ValsaLia.Utils.ORM.DataBaseContext   _DbContext;
     

        public QuickMenuBLL(ValsaLia.Utils.ORM.DataBaseContext dbContext)
        {
            this._Table = "pa_quick_menu";
            this._DbContext = dbContext;
        }
       #endregion
        public void DeleteByUid(int uid)
        {
            _DbContext.AddDbParamter("uid", uid);
            // The condition "@uid=uid" matches the same rows as "uid=@uid".
            DbDataBasicMethod.Delete(_DbContext, _Table, "@uid=uid");
        }

        public void AddDefaultMenu(int uid)
        {
            // The JSON file is read and parsed on every call, even when the user already has rows.
            string fileText = IOHelper.ReadFile("/config/QuickMenu.json", "UTF-8");
            var list = JsonHelper.DeserializeObject<IEnumerable<QuickMenuModel>>(fileText);

            _DbContext.AddDbParamter("uid", uid);
            // Users who already have any menu row are left unchanged, so repeated calls do not
            // duplicate the defaults.
            if (!DbDataBasicMethod.IsExists(_DbContext, _Table, "uid=@uid"))
            {
                foreach (var item in list)
                {
                    var kvl = new DbKeyValueList();
                    kvl.Add("uid", uid);
                    kvl.Add("name", item.Name);
                    kvl.Add("Icon", item.Icon);
                    kvl.Add("Link", item.Link);
                    kvl.Add("Target", item.Target);
                    kvl.Add("Xuhao", item.Xuhao);
                    // Every seeded row is stored with State 1.
                    kvl.Add("State", 1);
                    DbDataBasicMethod.
                        Insert(_DbContext, _Table, kvl, true);
                }
            }            
        }

        /// <summary>
        /// Shape of each entry in QuickMenu.json; Xuhao is read as a string.
        /// </summary>
        public class QuickMenuModel
        {
            public string Name { get; set; }
            public string Icon { get; set; }
            public string Link { get; set; }
            public string Target { get; set; }
            public string Xuhao { get; set; }
        }
    }
}
