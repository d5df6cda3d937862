/*
 * Builds the list of column/value pairs used to add or edit a row in a content table, taken from
 * posted form data. The subclass sets From, User, Table and DbContext and assigns _DbKeyValueList,
 * then calls the Set* helpers, each of which appends to that shared list. SetInfoTableField,
 * SetSubTableField and SetCategoryTableField fill the columns specific to one kind of table.
 * SetFieldsFromDB or SetFieldsFromConfig add the configurable fields, read from cached pa_field
 * rows or from an XML file under /Entities. CheckPermission decides whether the poster may write a
 * configured field, and a postType other than "add" is treated as an edit.
 */
using ValsaLia.Common;
using ValsaLia.Utils;
using ValsaLia.Utils.ORM;
using System;
using System.Collections.Specialized;
using System.Data;
using System.Linq;
using System.Web;
using System.Xml;

namespace ValsaLia.DAL
{
    /// <summary>
    /// 添加修改操作基类，把列类同的方法放到基类来。处理一个表的添加、修改，完全可以用一个方法来处理，而不用分开。
    /// </summary>
    public abstract class AddEditBase
    {
        protected TableTypeEnum TableType { get; set; }

        /// <summary>
        /// Who is posting; it picks the publishFrom code in SetInfoTableField and decides which
        /// permission flags SetFieldsFromDB reads.
        /// </summary>
        protected FromEnum From { get; set; }

        /// <summary>
        /// Supplies uid and username for new rows, plus the role ids and member group id checked by
        /// CheckPermission; it must be set before any helper that reads it.
        /// </summary>
        protected CurrentUser User;

        /// <summary>
        /// Target table name; it is matched against pa_field.TableName ignoring case and is also
        /// used to build the config file path.
        /// </summary>
        protected string Table { get; set; }

        protected NameValueCollection FormData;

        protected int DetailId;

        protected DataBaseContext DbContext;

        /// <summary>
        /// Collects the pairs appended by every Set* helper; it is not created here, so a subclass
        /// must assign it before calling them.
        /// </summary>
        protected DbKeyValueList _DbKeyValueList;

        /// <summary>
        /// 设置action表特有的字段的值
        /// 发布用户投稿、发布者发布文章、后台发布内容
        /// 分表 ，专页专表的表没有.
        /// </summary>
        /// <param name="form"></param>
        protected void SetInfoTableField(NameValueCollection form, string postType = "add")
        {
            // Creation-only columns: owner, default online and expire flags, origin and IP are
            // written on add and left untouched on edit.
            if (postType == "add")
            {
                _DbKeyValueList.Add("uid", User.Uid);
                _DbKeyValueList.Add("username", User.UserName);
                _DbKeyValueList.Add("isOnline", 1);
                _DbKeyValueList.Add("isExpire", 0);
                _DbKeyValueList.Add("isSubColumnData", 0);
                byte publishFrom = 0;
                // Maps the poster kind to the stored origin code: Publisher becomes Admin,
                // FrontUser becomes Member, and every other kind becomes Guest.
                if (this.From == FromEnum.Publisher)
                {
                    publishFrom = (byte)FromEnum.Admin;
                }
                else if (this.From == FromEnum.FrontUser)
                {
                    publishFrom = (byte)FromEnum.Member;
                }
                else
                {
                    publishFrom = (byte)FromEnum.Guest;
                }
                _DbKeyValueList.Add("publishFrom", publishFrom);
                _DbKeyValueList.Add("ip", StringHelper.Format<string>(form["_ip"]));
            }
            // These columns are written on both add and edit, but only when their key is present
            // in the form, so an edit that omits a key leaves the stored value alone.
            if (form["columnId"] != null)
            {
                int columnId = StringHelper.Format<int>(form["columnId"]);
                _DbKeyValueList.Add("columnId", columnId);
            }

            if (form["subColumnIds"] != null)
            {
                string subColumnIds = form["subColumnIds"];
                _DbKeyValueList.Add("subColumnIds", subColumnIds);
            }

            if (form["state"] != null)
            {
                short state = StringHelper.Format<short>(form["state"]);
                _DbKeyValueList.Add("state", state);
            }

            // The flag is derived, not copied: a present but blank thumbnail gives 0 and any
            // non-whitespace value gives 1, while the thumbnail text itself is not stored by this
            // method.
            if (form["thumbnail"] != null)
            {
                byte hasThumbnail = 0;
                if (!string.IsNullOrWhiteSpace(form["thumbnail"]))
                {
                    hasThumbnail = 1;
                }
                else
                {
                    hasThumbnail = 0;
                }
                _DbKeyValueList.Add("hasThumbnail", hasThumbnail);
            }

            if (form["isGood"] != null)
            {
                byte isGood = StringHelper.Format<byte>(form["isGood"]);
                _DbKeyValueList.Add("isGood", isGood);
            }
            if (form["isHot"] != null)
            {
                byte isHot = StringHelper.Format<byte>(form["isHot"]);
                _DbKeyValueList.Add("isHot", isHot);
            }
            if (form["isTop"] != null)
            {
                byte isTop = StringHelper.Format<byte>(form["isTop"]);
                _DbKeyValueList.Add("isTop", isTop);
            }
            if (form["clicks"] != null)
            {
                int clicks = StringHelper.Format<int>(form["clicks"]);
                _DbKeyValueList.Add("clicks", clicks);
            }
        }


        /// <summary>
        /// 设置action_subtable表特有的字段的值
        /// </summary>
        /// <param name="form"></param>
        protected void SetSubTableField(NameValueCollection form, string postType = "add")
        {
            if (postType == "add")
            {
                // On add, the child row is linked to its parent by both id and guid and owned by
                // the current user.
                string parentGuid = StringHelper.Format<string>(form["parentGuid"]);
                int parentId = StringHelper.Format<int>(form["parentId"]);

                // The parsed id is written back into the form, so later readers of
                // form["parentId"] see the same integer that was stored.
                form["parentId"] = parentId.ToString();
                _DbKeyValueList.Add("parentId", parentId);
                _DbKeyValueList.Add("parentGuid", parentGuid);
                _DbKeyValueList.Add("uid", User.Uid);
                _DbKeyValueList.Add("username", User.UserName);
                int state = 0;
                // A child attached to a parent (parentId > 0) starts with state 1, and one without
                // a parent (parentId 0) starts at 0.
                if (parentId > 0)
                {
                    state = 1;
                }
                _DbKeyValueList.Add("state", state);
            }
        }


        /// <summary>
        /// 设置表action_category表特有的字段值
        /// </summary>
        /// <param name="form"></param>
        protected void SetCategoryTableField(NameValueCollection form, string postType = "add")
        {
            if (postType == "add")
            {
                // isFinal is required when adding a category: a non-integer value aborts the add
                // with an exception before any pair is appended.
                if (!StringHelper.IsInt(form["isFinal"]))
                {
                    throw new Exception("提交的数据缺少isFinal字段的值!");
                }
                int parentId = StringHelper.Format<int>(form["parentId"]);
                _DbKeyValueList.Add("parentId", parentId);

                byte isFinal = StringHelper.Format<byte>(form["isFinal"]);
                _DbKeyValueList.Add("isFinal", isFinal);
            }
            // state and xuhao are appended on both add and edit whether or not the form contains
            // them, so a missing key still produces a formatted value.
            byte state = StringHelper.Format<byte>(form["state"]);
            _DbKeyValueList.Add("state", state);

            int xuhao = StringHelper.Format<int>(form["xuhao"]);
            _DbKeyValueList.Add("xuhao", xuhao);
        }


        /// <summary>
        /// Returns true when permissionsIds is empty, which means the field is unrestricted.
        /// Otherwise the comma-separated ids are compared as strings. With isAdmin set, a super
        /// admin passes, and any other admin needs at least one id shared with their RoleIds; for
        /// example, "2,5" against "5,7" passes on 5. For members, the list must contain the member
        /// group id.
        /// </summary>
        protected bool CheckPermission(string permissionsIds, CurrentUser user, bool isAdmin = true)
        {
            if (string.IsNullOrEmpty(permissionsIds))
            {
                return true;
            }
            string[] ids = permissionsIds.Split(',');
            string memberGroupId = user.MemberGroupId.ToString();
            string roleIds = user.RoleIds;
            string[] arrRoleIds = roleIds.Split(',');
            if (isAdmin)
            {
                if (user.IsSuperAdmin)
                {
                    //如果是超级管理员，直接放行
                    return true;
                }
                Func<string, bool> isUserRole = roleId => arrRoleIds.Contains(roleId); //管理员的roleIds包含ids集合中任一roleId即可
                int count = ids.Where(isUserRole).Count();
                return count > 0;
            }
            else
            {
                return ids.Contains(memberGroupId);

            }
        }

        /// <summary>
        /// 从pa_field表取出所有字段的信息
        /// </summary>
        /// <param name="form"></param>
        /// <param name="postType"></param>
        protected void SetFieldsFromDB(NameValueCollection form, string postType = "add")
        {
            // Field definitions come through the cache and are filtered to rows whose TableName
            // equals this table, ignoring case.
            var allFields = this.DbContext.CacheQuery("pa_field", c => ((string)c.TableName).Equals(this.Table, StringComparison.OrdinalIgnoreCase));
            foreach (var field in allFields)
            {
                string memberGroupIds = (string)field.MemberGroupIds; //内容可以访问此内容的用户组id
                string adminRoleIds = (string)field.RoleIds;
                byte canOperate;
                // Anonymous posts use only AnonymousCanAdd, even on edit, and skip the group or
                // role check. Front users are checked against MemberGroupIds and everyone else
                // against RoleIds. A failed check skips the field without any error.
                if (this.From == FromEnum.AnonymousPublish)
                {
                    canOperate = field.AnonymousCanAdd;
                }
                else if (this.From == FromEnum.FrontUser)
                {
                    if (postType == "add")
                    {
                        canOperate = field.MemberCanAdd;
                    }
                    else
                    {
                        canOperate = field.MemberCanEdit;
                    }
                    bool check = this.CheckPermission(memberGroupIds, User, false);
                    if (!check)  //如果是用户权限不足
                    {
                        continue;
                    }
                }
                else
                {
                    if (postType == "add")
                    {
                        canOperate = field.AdminCanAdd;
                    }
                    else
                    {
                        canOperate = field.AdminCanEdit;
                    }
                    bool check = this.CheckPermission(adminRoleIds, User, true);
                    if (!check) //如果是管理员权限不足
                    {
                        continue;
                    }
                }
                // Only a flag of exactly 1 lets the field be written.
                if (canOperate == 1)
                {
                    string fieldName = (string)field.Name;
                    string valueType = (string)field.ValueType; //字符串型,整数型
                    int valueLength = field.ValueLength;  //取得数据库中此字段的长度
                    string fieldType = field.FieldType;

                    string fieldVal = form[fieldName];
                    // A field absent from the form is stored as an empty string on add, so the
                    // column still gets a value; on edit it is skipped and the stored value stays.
                    if (fieldVal == null) //如果前台form提交数据中没有fieldName此字段的数据
                    {
                        if (postType == "add")
                        {
                            fieldVal = "";
                        }
                        else
                        {
                            continue;
                        }
                    }
                    // A null Htmlencode counts as 0, meaning no encoding.
                    string htmlencode = (field.Htmlencode ?? 0).ToString();
                    // images, files and subtable fields are never appended by this loop.
                    if (fieldType == "images" || fieldType == "files" || fieldType == "subtable")
                    { //"images","files","subtable"三个关键字是保留给框架的
                    }
                    else
                    {
                        //针对字符串类型的数据作 Html编码
                        if (htmlencode == "1")
                        {
                            fieldVal = HttpUtility.HtmlEncode(fieldVal);
                        }
                        // Truncation runs after HTML encoding, so the limit applies to the encoded
                        // text. For example, with valueLength 5, "a<b" becomes "a&lt;b" (6 chars)
                        // and is cut to "a&lt;". Negative lengths and lengths of 4000 or more skip
                        // truncation.
                        if (valueLength >= 0 && valueLength < 4000)
                        {
                            if (fieldVal.Length > valueLength) //避免错误：将截断字符串或二进制数据
                            {
                                fieldVal = fieldVal.Substring(0, valueLength);
                            }
                        }
                        // The value-type text from pa_field is turned into a CLR type, the string
                        // is converted to it, and the column length travels with the pair.
                        Type t = StringHelper.TransformValueType(valueType);
                        _DbKeyValueList.Add(fieldName, StringHelper.Format(fieldVal, t), valueLength);
                    }
                }
            }
        }

        /// <summary>
        /// 在没配置后台数据库情况下，从配置文件取出所有字段配置信息
        /// </summary>
        /// <param name="form"></param>
        /// <param name="postType"></param>
        protected void SetFieldsFromConfig(NameValueCollection form, string postType = "add")
        {
            // Each child of the configuration element describes one field, and its element name
            // serves as both the form key and the column name.
            XmlDocument doc = XmlHelper.LoadXmlDocument("/Entities/" + Table + ".config", true);

            XmlNode xn = doc.SelectSingleNode("configuration");

            //遍历Item节点
            int valueLength = -1;
            foreach (XmlNode xnl in xn.ChildNodes)
            {
                string canVal;
                if (postType == "add")
                {
                    // Either canAdd or canEdit is read depending on postType; a node lacking that
                    // attribute, valueType or valueLength fails here with a null reference.
                    canVal = xnl.Attributes["canAdd"].Value;
                }
                else
                {
                    canVal = xnl.Attributes["canEdit"].Value;
                }

                string fieldName = xnl.Name;
                string valueType = xnl.Attributes["valueType"].Value;
                valueLength = StringHelper.Format<int>(xnl.Attributes["valueLength"].Value);

                string fieldVal = form[fieldName];
                // The absent-key rule matches SetFieldsFromDB: empty on add, skipped on edit.
                if (fieldVal == null)
                {
                    if (postType == "add")
                    {
                        fieldVal = "";
                    }
                    else
                    {
                        continue;
                    }
                }
                // Unlike the database path, there is no permission check, HTML encoding or
                // truncation here; valueLength is only passed along with the value.
                if (canVal == "1")
                {
                    Type t = StringHelper.TransformValueType(valueType);
                    _DbKeyValueList.Add(fieldName, StringHelper.Format(fieldVal, t), valueLength);
                }
            }
        }

    }
}
