/*
 * Installs, toggles and removes the menu entries a plugin adds to either the admin or the member
 * menu tables, chosen once in the constructor. AddMenu reads the plugin's MenuItem.Config. For
 * each adminMenu or memberMenu block it creates one entrance menu row under a system node, then
 * inserts or updates one menu item row per child element. Open, close and remove act on every menu
 * row that carries the plugin name; removal also passes each row id to the matching menu-item
 * class. Named parameters are set on the shared DbContext just before the query that uses them.
 */
using System.Collections.Generic;
using ValsaLia.Utils;
using ValsaLia.Utils.ORM;
using System.Xml;
using ValsaLia.Common;
using System.Collections.Specialized;

namespace ValsaLia.BLL
{
    public class PluginMenuBLL
    {
        bool _IsAdmin;
        string _MenuTable;
        string _MenuItemTable;
        DataBaseContext _DbContext;
        /// <summary>
        /// isAdmin picks both the table pair and which menu-item class RemoveMenu uses.
        /// </summary>
        public PluginMenuBLL(bool isAdmin, DataBaseContext dbContext)
        {
            _IsAdmin = isAdmin;
            if (isAdmin)
            {
                _MenuTable = "pa_admin_menu";
                _MenuItemTable = "pa_admin_menu_item";
            }
            else
            {
                _MenuTable = "pa_member_menu";
                _MenuItemTable = "pa_member_menu_item";
            }
            _DbContext = dbContext;

        }

        /// <summary>
        /// Sets state to 0 on every menu row of the plugin; OpenMenu sets it back to 1. Menu item
        /// rows are not changed.
        /// </summary>
        public void CloseMenu(string pluginName)
        {
            _DbContext.SetDbParamter("pluginName", pluginName, 50);
            DbDataBasicMethod.Update(_DbContext, _MenuTable, "state", 0, "pluginName=@pluginName");
        }
        public void OpenMenu(string pluginName)
        {
            _DbContext.SetDbParamter("pluginName", pluginName, 50);
            DbDataBasicMethod.Update(_DbContext, _MenuTable, "state", 1, "pluginName=@pluginName");
        }

        /// <summary>
        /// Deletes each menu row of the plugin one at a time and passes the same id to Delete on
        /// the admin or member menu-item class.
        /// </summary>
        public void RemoveMenu(string pluginName)
        {
            _DbContext.SetDbParamter("pluginName", pluginName, 50);
            var nods = QueryToDynamic.Query(_DbContext, _MenuTable, "id", "pluginName=@pluginName");
            int Id=0;
            foreach (var node in nods)
            {
                Id = node.Id;
                DbDataBasicMethod.Delete(_DbContext, _MenuTable, Id);
                if (_IsAdmin)
                {
                    AdminMenuItemBLL objAdminMenuItem = new AdminMenuItemBLL(_DbContext);
                    objAdminMenuItem.Delete(Id);
                }
                else {
                    MemberMenuItemBLL objMemberMenuItem = new MemberMenuItemBLL(_DbContext);
                    objMemberMenuItem.Delete(Id);
                }

            }
        }
        /// <summary>
        /// Returns without changes when the plugin ships no MenuItem.Config. Only blocks matching
        /// the current mode are used, and xuhao counts those blocks from 1, so the second adminMenu
        /// block becomes the entrance with order 2.
        /// </summary>
        public void AddMenu(string pluginName)
        {
            var path = "/AppPlugins/" + pluginName + "/MenuItem.Config";

            if (!IOHelper.FileIsExists(path))
                return;


            var pluginsFile = XmlHelper.LoadXmlDocument(path);
            var node = pluginsFile.SelectSingleNode("configuration");
            XmlNode xmlNode = null; 
            int xuhao=1;
            foreach (XmlNode childNode in node.ChildNodes)
            {
                xmlNode = null;
                if (_IsAdmin && childNode.Name.Equals("adminMenu"))
                {
                    xmlNode = childNode;
                }
                else if (!_IsAdmin && childNode.Name.Equals("memberMenu"))
                {
                    xmlNode = childNode;
                }
                if (xmlNode != null)
                {
                    this.AddEntranceMenuAndMenuItem(xmlNode, pluginName,xuhao);
                    xuhao++;
                }

            }
        }
        /// <summary>
        /// Entrance attributes on the block override values taken from its first child element. The
        /// name falls back to that child's name. The URL falls back to its zdyUrl, or else to a
        /// route built from it: plugin Blog with controller Post and action List gives
        /// /p/Blog/Post/List/.
        /// </summary>
        void AddEntranceMenuAndMenuItem(XmlNode nodeParent, string pluginName,int xuhao)
        {
            if (nodeParent == null)
                return;
            var childNodes = nodeParent.ChildNodes;
            XmlElement xe = nodeParent.SelectSingleNode("*") as XmlElement;
            var entranceName = "";
            var entranceUrl = "";
            var defaultNameSpace = "";
            int isDefaultIndex = 0;
            var installNode = "myAppNode";
            #region 合并属性
            XmlAttribute xa = nodeParent.Attributes["entranceName"];
            if (xa != null)
            {
                entranceName = xa.Value;
            }
            else
            {
                entranceName = xe?.Attributes["name"]?.Value;
            }
            xa = nodeParent.Attributes["entranceUrl"];
            if (xa != null)
            {
                entranceUrl = xa.Value;
            }
            else
            {
                entranceUrl = xe?.Attributes["zdyUrl"]?.Value;
                if (entranceUrl == null)
                {
                    entranceUrl = "/p/" + pluginName + "/" + xe?.Attributes["controller"]?.Value + "/" + xe?.Attributes["action"]?.Value +"/";
                }
            }
            // entranceItem is a zero-based index over child elements that marks one item as
            // default; when absent it stays 0, the first element.
            xa = nodeParent.Attributes["entranceItem"];
            if (xa != null)
            {
                isDefaultIndex = StringHelper.Format<int>(xa.Value);
            }
            xa = nodeParent.Attributes["nameSpace"];
            if (xa != null)
            {
                defaultNameSpace = xa.Value;
            }

            // Only myAppNode and appAdminNode are accepted; any other or empty value falls back to
            // myAppNode. This value is matched against sysNode to find the parent menu.
            xa = nodeParent.Attributes["installNode"];
            if (xa != null)
            {
                installNode = StringHelper.Format<string>(xa.Value);
                if (string.IsNullOrEmpty(installNode))
                {
                    installNode = "myAppNode";
                }
                if (installNode != "myAppNode" && installNode != "appAdminNode")
                {
                    installNode = "myAppNode";
                }
            }
            #endregion
            AdminMenuItemBLL objMenuItem = new AdminMenuItemBLL(_DbContext);
           
            var entranceMenuId = AddEntranceMenu(entranceName, entranceUrl, pluginName, installNode, xuhao);
            var nvcs = new List<NameValueCollection>();
            int j=0;
            // j advances for every element, including ones dropped for lacking a name, so
            // entranceItem counts positions in the file rather than kept items.
            foreach (XmlNode node in childNodes)
            {
                var _xe = node as XmlElement;
                if (_xe == null)
                    continue;
                var nvc = GetNameValueCollection(_xe, defaultNameSpace);
                if (nvc != null)
                {
                    if (j == isDefaultIndex)
                    {
                        nvc["isDefault"] = "1";
                    }
                    nvcs.Add(nvc);
                }
                j++;
            }
            // Items are parsed before this check but discarded when no entrance row could be
            // created.
            if (entranceMenuId == 0)
                return;
            foreach (var nvc in nvcs)
            {
                this.AddMenuItem(nvc, entranceMenuId);
            }
        }
        /// <summary>
        /// Places the entrance under the first non-final row whose sysNode equals installNode, one
        /// level deeper, as a final, enabled, non-system row with viewType 1 and the entrance URL
        /// in zdyUrl. Returns 0 without inserting when no such parent row exists; otherwise returns
        /// what Insert yields as the new row's id.
        /// </summary>
        int AddEntranceMenu(string entranceName, string entranceUrl, string pluginName, string installNode, int xuhao)
        {
            var obj = QueryToDynamic.QueryFirst(_DbContext, _MenuTable, "level,id", "isfinal=0 and sysNode='" + installNode + "'");
            if (obj == null)
            {
                return 0;
            }
            int level = obj.Level;
            int parentId = obj.Id;

            var viewType = 1;

            var insertData = new DbKeyValueList();
            insertData.Add("parentId", parentId);
            insertData.Add("level", level + 1);
            insertData.Add("name", entranceName);
            insertData.Add("nameSpace", "");
            insertData.Add("controller", "");
            insertData.Add("action", "");
            insertData.Add("area", "");
            insertData.Add("isFinal", "1");
            insertData.Add("isExpand", "0");
            insertData.Add("state", "1");
            insertData.Add("isSys", "0");
            insertData.Add("target", "");
            insertData.Add("pluginName", pluginName?.Trim());
            insertData.Add("sysNode", "");
            insertData.Add("viewType", viewType);
            insertData.Add("zdyUrl", entranceUrl);
            insertData.Add("xuhao", xuhao);
            _DbContext.SetDbParamter("pluginName", pluginName);
            var menuId = DbDataBasicMethod.Insert(_DbContext, _MenuTable, insertData, true);
            return menuId;

        }

        /// <summary>
        /// Returns without changes unless nameSpace, controller, action, name and method are all
        /// non-empty. An existing item with the same nameSpace, controller, action and method
        /// anywhere in the item table is updated and moved to menuId; otherwise a new row is
        /// inserted.
        /// </summary>
        void AddMenuItem(NameValueCollection form, int menuId)
        {
            var theNameSpace = form["nameSpace"];
            var controller = form["controller"];
            var action = form["action"];
            var name = form["name"];
            var method = form["method"];
            if (string.IsNullOrEmpty(theNameSpace) || string.IsNullOrEmpty(controller) || string.IsNullOrEmpty(action) || string.IsNullOrEmpty(name) || string.IsNullOrEmpty(method))
                return;
            // The anonymous object's property names become the parameter names matched by the @
            // placeholders in the lookup.
            _DbContext.SetDbParamter(new { theNameSpace, controller, action, method });
            var exitsId = (int)(DbDataBasicMethod.GetField(_DbContext, _MenuItemTable, "id", "[nameSpace]=@theNameSpace and [controller]=@controller and [action]=@action and [method]=@method") ?? 0);

            var isDefault = StringHelper.Format<byte>(form["isDefault"]);

            var insertData = new DbKeyValueList();
            insertData.Add("menuId", menuId);
            insertData.Add("nameSpace", theNameSpace?.Trim());
            insertData.Add("controller", controller?.Trim());
            insertData.Add("action", action?.Trim());
            insertData.Add("name", name?.Trim());
            // The method is stored upper-cased, while the lookup above compares the value as
            // written in the file.
            insertData.Add("method", method.ToUpper());
            insertData.Add("remark", form["remark"]);
            insertData.Add("category", form["category"]);
            insertData.Add("isDefault", isDefault);
            if (exitsId == 0)
            {
                DbDataBasicMethod.Insert(_DbContext, _MenuItemTable, insertData, true);
            }
            else
            {
                _DbContext.SetDbParamter("id", exitsId);
                DbDataBasicMethod.Update(_DbContext, _MenuItemTable, insertData, "id=@id");
            }

        }

        /// <summary>
        /// Returns null when the element has no name attribute. Other missing attributes become
        /// empty strings, except nameSpace, which takes the block-level default. requestType is
        /// stored under the key method, and all present values are trimmed.
        /// </summary>
        NameValueCollection GetNameValueCollection(XmlElement xe, string defaultNameSpace)
        {
            var nvc = new NameValueCollection();
            var xa = xe.Attributes["name"];
            if (xa == null)
            {
                return null;
            }
            nvc["name"] = xa.Value.Trim();
            xa = xe.Attributes["zdyUrl"];
            if (xa == null)
            {
                nvc["zdyUrl"] = "";
            }
            else
            {
                nvc["zdyUrl"] = xa.Value.Trim();
            }
            xa = xe.Attributes["controller"];
            if (xa == null)
            {
                nvc["controller"] = "";
            }
            else
            {
                nvc["controller"] = xa.Value.Trim();
            }
            xa = xe.Attributes["action"];
            if (xa == null)
            {
                nvc["action"] = "";
            }
            else
            {
                nvc["action"] = xa.Value.Trim();
            }
            xa = xe.Attributes["requestType"];
            if (xa == null)
            {
                nvc["method"] = "";
            }
            else
            {
                nvc["method"] = xa.Value.Trim();
            }
            xa = xe.Attributes["nameSpace"];
            if (xa == null)
            {
                nvc["nameSpace"] = defaultNameSpace;
            }
            else
            {
                nvc["nameSpace"] = xa.Value.Trim();
            }
            xa = xe.Attributes["remark"];
            if (xa == null)
            {
                nvc["remark"] = "";
            }
            else
            {
                nvc["remark"] = xa.Value.Trim();
            }
            xa = xe.Attributes["category"];
            if (xa == null)
            {
                nvc["category"] = "";
            }
            else
            {
                nvc["category"] = xa.Value.Trim();
            }
            return nvc;
        }

        /// <summary>
        /// True when any row in the current menu table carries this plugin name.
        /// </summary>
        public bool IsExistsMenu(string pluginName)
        {
            return DbDataBasicMethod.IsExists(_DbContext, _MenuTable, "pluginName", pluginName);
        }


    }
    
    
}
