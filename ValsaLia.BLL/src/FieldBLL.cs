/*
 * Provides business operations over field-definition rows (FieldModel records keyed by table name
 * and field name), which describe another table's columns, their form types and per-audience
 * visibility flags. Most read methods start from GetList, the full set of field rows, and filter
 * it in memory by table name, ignoring case. GetFieldList picks visibility filters by audience and
 * page type, then narrows the result by role or member group. The GetCanUpdate* methods pick the
 * attachment or subtable fields a caller may save. The write methods go through FieldDAL and
 * schema helpers to add, check, alter, copy or drop columns and their related subtable or
 * attachment data, and GetFieldOptions turns a field's inline items or data-source table into
 * label/value options.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ValsaLia.DAL;
using ValsaLia.Common;
using ValsaLia.Utils;
using ValsaLia.Utils.ORM;
using System.Collections.Specialized;

namespace ValsaLia.BLL
{
    public class FieldBLL
    {
        /// <summary>
        /// Database context used by every method here and passed into the other BLL objects this
        /// class creates, so they all work on the same context object.
        /// </summary>
        private DataBaseContext _DbContext;
        public FieldBLL(DataBaseContext dbContext = null)
        {
            // Falls back to a context from DbHelper when none is injected.
            _DbContext = dbContext ?? DbHelper.DbContext();
        }

        public IEnumerable<FieldModel> GetList()
        {
            // Every lookup in this class starts from this full list of field rows; filtering by
            // table, name or id happens afterward in memory with LINQ.
            return _DbContext.DbSet<FieldModel>().CacheQuery(null);
        }

        /// <summary>
        /// Returns the visible fields of a table for one audience and page. The key is the audience
        /// plus "_" plus the lowercased page type, e.g. Member with "List" gives "member_list". A
        /// key with no case, such as "anonymous_list" or "admin_view", leaves filter null, so every
        /// field of the table is returned in Xuhao order.
        /// </summary>
        public IEnumerable<FieldModel> GetFieldList(string table, string pagetype, CurrentUser currentUser, FromEnum from= FromEnum.Admin)
        {
            Func<FieldModel,bool> filter = null;
            // Admin is the default for any FromEnum value not named in this switch.
            var fromStr = "admin";
            switch(from)
            {
                case FromEnum.Member:
                    fromStr = "member";
                    break;
                case FromEnum.Anonymous:
                    fromStr = "anonymous";
                    break;
            }
            // pagetype must not be null, because ToLower is called on it directly.
            pagetype = pagetype.ToLower();
            var key = fromStr + "_" + pagetype;
            switch(key)
            {
                case "admin_list":
                    filter = c => c.AdminListItem == 1;
                    break;
                case "admin_add":
                    filter = c => c.AdminCanAdd == 1;
                    break;
                case "admin_order":
                    // For order and search keys, a field must appear on at least one admin page
                    // (add, edit or list) and also be marked orderable or searchable.
                    filter = c => (c.AdminCanAdd == 1 || c.AdminCanEdit == 1 || c.AdminListItem == 1) && c.OrderItem == 1;
                    break;
                case "admin_edit":
                    filter = c => c.AdminCanEdit == 1;
                    break;
                case "admin_search":
                    filter = c => (c.AdminCanAdd == 1 || c.AdminCanEdit == 1 || c.AdminListItem == 1) && c.SearchType!="";
                    break;
                case "member_add":
                    filter = c => c.MemberCanAdd == 1;
                    break;
                case "member_list":
                    filter = c => c.MemberListItem == 1;
                    break;
                case "member_edit":
                    filter = c => c.MemberCanEdit == 1;
                    break;
                case "member_search":
                    filter = c => c.MemberListItem == 1 && c.SearchType != "";
                    break;
                case "member_order":
                    filter = c => (c.MemberCanAdd == 1 || c.MemberCanEdit == 1 || c.MemberListItem == 1) && c.OrderItem == 1;
                    break;
            }
            // Rows of the requested table sorted by Xuhao; the sequence is lazy, so the audience,
            // role and group filters below stack on it before it is enumerated.
            IEnumerable<FieldModel> data = GetList().Where(c => c.TableName.Equals(table, StringComparison.OrdinalIgnoreCase)).OrderBy(c => c.Xuhao);
            if(filter!=null)
            {
                data = data.Where(filter);
            }

            // The role restriction applies only to the admin list for users who are not super
            // admins. A field with empty RoleIds is visible to all; otherwise it needs a role id
            // shared with the user, e.g. field "3,7" and user "1,7" match on "7". Parts are
            // compared as exact strings after splitting on commas, and currentUser.RoleIds must
            // not be null here.
            if(key == "admin_list" && data!=null && (currentUser.IsSuperAdmin==false))
            {
                var roleIds = currentUser.RoleIds;
                var arrRoleId = roleIds.Split(',');

                Func<string, bool> condition = roleId =>
                {
                    return arrRoleId.Contains(roleId);
                };
                data = data.Where(item =>
                {
                    return string.IsNullOrEmpty(item.RoleIds)||item.RoleIds.Split(',').Where(condition).Count() > 0;
                });
            }

            // Member list fields are further limited by group: empty MemberGroupIds means every
            // group, otherwise the user's MemberGroupId as text must be one of the comma-separated
            // ids.
            if (from == FromEnum.Member && key == "member_list" && data != null)
            {
                var groupId = currentUser.MemberGroupId.ToString();

                data = data.Where(item =>
                {
                    return string.IsNullOrEmpty(item.MemberGroupIds)||item.MemberGroupIds.Split(',').Contains(groupId);
                });
            }
            return data;
        }

        public FieldModel GetData(int fieldId)
        {
            // Returns null when no field has this id.
            return GetList().Where(c => c.Id==fieldId).FirstOrDefault();
        }

        public IEnumerable<dynamic> GetOptions()
        {
            // Value/Text pairs built from Id and Remark across all tables, for dropdown use.
            return this.GetList().Select(c => new{ Value = c.Id, Text= c.Remark });
        }

        public IEnumerable<dynamic> GetOptions(string table)
        {
            return this.GetList().Where(c => c.TableName.Equals(table, StringComparison.OrdinalIgnoreCase)).Select(c => new { Value = c.Id, Text = c.Remark });
        }

        /// <summary>
        /// Maps field Name to Remark for the table's fields with OnlyItem == 1; Dictionary.Add
        /// throws if two such fields share the same Name.
        /// </summary>
        public Dictionary<string, string> GetOnlyOneFieldDictionary(string table)
        {
            var ret = new Dictionary<string, string>();
            foreach(var item in this.GetList().Where(c=>c.TableName.Equals(table,StringComparison.OrdinalIgnoreCase)&&c.OnlyItem==1))
            {
                ret.Add(item.Name, item.Remark);
            }
            return ret;
        }
        /// <summary>
        /// 得到子表名称
        /// </summary>
        /// <returns>The sub table name.</returns>
        /// <param name="fieldId">Field identifier.</param>
        public string GetSubTableName(int fieldId)
        {
            // Resolves the field by id, then asks SubTableBLL for the subtable registered under
            // this parent table and field name; either lookup failing throws.
            var data = GetData(fieldId);
            if (data == null)
            {
                throw new Exception("无效的field参数");
            }
            var field = data.Name;
            var table = data.TableName;
            var subTableDataTable = new SubTableBLL(_DbContext).GetName(table, field);
            if (subTableDataTable == null)
            {
                throw new Exception("未找对对应的subtable表");
            }
            return subTableDataTable;
        }
        /// <summary>
        /// 获取字段数据
        /// </summary>
        /// <param name="table">字段隶属于表名</param>
        /// <param name="field">字段名</param>
        /// <returns></returns>
        public dynamic GetData(string table, string field)
        {
         
            // A null or empty table or field returns null without searching.
            if(string.IsNullOrEmpty(table) || string.IsNullOrEmpty(field))
            {
                return null;
            }
            // Table and field names both match ignoring case; the first match or null is returned.
            return GetList().Where(c => c.TableName.Equals(table, StringComparison.OrdinalIgnoreCase) && c.Name.Equals(field, StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
        }

        /// <summary>
        /// 取得可以用来保存数据的字段
        /// </summary>
        /// <returns>The valid files.</returns>
        public IEnumerable<FieldModel> GetValueFieles(string table)
        {
            // Only these FieldType values count as stored data columns, so types such as
            // "subtable", "images" or "files" are left out; the FieldType match is case-sensitive.
            var fieldsType = "text,password,colorpicker,datepicker,radio,checkbox,select,cascader,datapicker,textarea,editor,image,file,zdy".Split(',');
            
            return GetList().Where(c=>fieldsType.Contains(c.FieldType)&&c.TableName.Equals(table,StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// 取得可以用来保存数据的字段
        /// </summary>
        /// <returns>The valid files.</returns>
        public IEnumerable<FieldModel> GetValueFieles(int infoTableId)
        {
            var tableBLL = new InfoTableBLL(_DbContext);
            // Maps the table id to its name; an unknown id yields an empty list rather than null.
            var table = tableBLL.GetTableName(infoTableId);
            if (table != null)
            {
                return this.GetValueFieles(table);
            }
            return new List<FieldModel>();
        }
        /// <summary>
        /// Collects the names of editor, image, file and textarea fields the audience may write on
        /// the given page. For Admin and Member a field is skipped only when the matching flag is 0
        /// for "edit" or "add", so any other pageType keeps them all. Every other FromEnum value is
        /// checked only against AnonymousCanAdd, whatever pageType is. Example: Admin with pageType
        /// "add" and AdminCanAdd 0 skips the field.
        /// </summary>
        public HashSet<string> GetCanUpdateAttachemntFields(string table, FromEnum fromEnum, string pageType="edit")
        {
            var newFields = new HashSet<string>();
            var fieldsType = new string[] { "editor", "images", "image", "file", "files","textarea" };
            foreach (var field in this.GetList().Where(c => fieldsType.Contains(c.FieldType) && c.TableName.Equals(table, StringComparison.OrdinalIgnoreCase)).ToList())
            {
                if(fromEnum==FromEnum.Admin)
                {
                    if(field.AdminCanEdit==0&&pageType=="edit")
                    {
                        continue;
                    }
                    if(field.AdminCanAdd == 0 && pageType == "add")
                    {
                        continue;
                    }
                }
                else if (fromEnum == FromEnum.Member)
                {
                    if (field.MemberCanEdit == 0 && pageType == "edit")
                    {
                        continue;
                    }
                    if (field.MemberCanAdd == 0 && pageType == "add")
                    {
                        continue;
                    }
                }
                else
                {
                    if (field.AnonymousCanAdd == 0)
                    {
                        continue;
                    }
                }

                newFields.Add(field.Name);
            }
            return newFields;
        }

        /// <summary>
        /// Applies the same permission rules as GetCanUpdateAttachemntFields, but to "subtable"
        /// fields, and returns the whole FieldModel rows rather than names.
        /// </summary>
        public IEnumerable<FieldModel> GetCanUpdateSubTableFields(string table, FromEnum fromEnum, string pageType = "edit")
        {
            var newFields = new List<FieldModel>();
            var fieldsType = new string[] { "subtable" };
            foreach (var field in this.GetList().Where(c => fieldsType.Contains(c.FieldType) && c.TableName.Equals(table, StringComparison.OrdinalIgnoreCase)).ToList())
            {
                if (fromEnum == FromEnum.Admin)
                {
                    if (field.AdminCanEdit == 0 && pageType == "edit")
                    {
                        continue;
                    }
                    if (field.AdminCanAdd == 0 && pageType == "add")
                    {
                        continue;
                    }
                }
                else if (fromEnum == FromEnum.Member)
                {
                    if (field.MemberCanEdit == 0 && pageType == "edit")
                    {
                        continue;
                    }
                    if (field.MemberCanAdd == 0 && pageType == "add")
                    {
                        continue;
                    }
                }
                else
                {
                    if (field.AnonymousCanAdd == 0)
                    {
                        continue;
                    }
                }

                newFields.Add(field);
            }
            return newFields;
        }

        public TipsInfo Add(MvcControllerContext context)
        {
            // The posted form values go to FieldDAL.Add as they are; the result is stored on
            // context.TipsInfo and also returned.
            NameValueCollection model = context.Data;

            
            var dal = new FieldDAL();
            context.TipsInfo=dal.Add(context.DbContext, model);

            return context.TipsInfo;
        }

        /// <summary>
        /// Validation only: a failure sets State 0 and Msg on context.TipsInfo, and a free name
        /// leaves it untouched. The name is checked twice, first against pa_field rows for the same
        /// table and then against the physical columns of that table.
        /// </summary>
        public void CheckExists(MvcControllerContext context)
        {
            NameValueCollection model = context.Data;
            var tipsInfo = context.TipsInfo;
            var tableName = model["tableName"];
            var name = model["name"];
            if(!StringHelper.IsStr(tableName))
            {
                tipsInfo.State = 0;
                tipsInfo.Msg = "tableName参数错误！";
                return;
            }
            if(!StringHelper.IsStr(name))
            {
                tipsInfo.State = 0;
                tipsInfo.Msg = "name参数错误！";
                return;
            }

            // tableName is bound as a parameter for the "tableName=@tableName" condition used in
            // the next call.
            _DbContext.SetDbParamter("tableName", tableName);
            if(DbDataBasicMethod.IsExists(_DbContext, "pa_field", "name", name, "tableName=@tableName"))
            {
                tipsInfo.State = 0;
                tipsInfo.Msg = "字段" + name + "已经存在，请重新填写！";
                return;
            }

            if(DbBasicMethod.ColumnIsExists(_DbContext,tableName, name))
            {
                tipsInfo.State = 0;
                tipsInfo.Msg = "字段" + name + "已经存在表中，请重新填写！";
                return;
            }
        }

        /// <summary>
        /// Passes the controller context's database context on, where it is used for the
        /// column-existence check.
        /// </summary>
        public void Delete(MvcControllerContext context,int id)
        {
            DataBaseContext dbContext = context.DbContext;
            this.Delete(dbContext, id);
        }



        /// <summary>
        /// Only non-system fields (sysField = 0) are handled; a system field or an unknown id does
        /// nothing.
        /// </summary>
        public void Delete(DataBaseContext dbContext, int id)
        {
            var model = _DbContext.QueryFirst("pa_field", "name,tableName,fieldType", "id =" + id + " and sysField=0");
            if (model!=null)
            {
                string field = model.Name;
                string table = model.TableName;
                string fieldType = model.FieldType;
                // The column is dropped only if it still exists, so a field whose column is
                // already gone is still processed below.
                if(DbBasicMethod.ColumnIsExists(dbContext,  table, field))
                {
                    DbBasicMethod.DropColumn(_DbContext, table, field);
                }
                var tableDAL = new TableDAL();

                var attachFieldsType= new string[] { "file", "files", "image", "images", "editor", "textarea" };
                // For attachment-bearing types, UpdateStateByParentFile is called with the field
                // name and state 0 on the parent table's attachment table, if one exists; for
                // "subtable" the subtable is removed through TableDAL.
                if(attachFieldsType.Contains(fieldType))
                {
                    var attachmentTableBLL = new AttachmentTableBLL(_DbContext);
                    var attachmentTable = attachmentTableBLL.GetNameByParentTable(table);
                    if(attachmentTable != null)
                    {
                        var attachmentDataBLL = new AttachmentDataBLL(attachmentTable, _DbContext);
                        attachmentDataBLL.UpdateStateByParentFile(field, 0);
                    }
                }
                else if(fieldType== "subtable")
                {
                    tableDAL.DelSubTable(_DbContext,table, field);
                }
            }
        }

        public void Edit(MvcControllerContext context)
        {
            // Reads both new and old (…Old) values from the posted form; comparing each pair
            // decides which schema changes run.
            NameValueCollection model = context.Data;
            var fieldDAL = new FieldDAL();
            var remark = StringHelper.Format<string>(model["remark"]);
            var tableName = StringHelper.Format<string>(model["tableName"]);
            var name = StringHelper.Format<string>(model["name"]);
            var fieldType = model["fieldType"];
            var subTableType = model["SubTableType"];
            var valueType = model["valueType"];
            var valueLength = StringHelper.Format<int>(model["valueLength"]);
            var decimalAccuracy = model["decimalAccuracy"];
            var decimalAccuracyOld = model["decimalAccuracyOld"];
            var valueLengthOld = StringHelper.Format<int>(model["valueLengthOld"]);
            var defaultValue = StringHelper.Format<string>(model["defaultValue"]);
            var defaultValueOld = StringHelper.Format<string>(model["defaultValueOld"]);
            // Text-like value types are forced to be non-orderable by writing "0" to orderItem in
            // the posted data itself, which is context.Data.
            if (valueType == "nvarchar" || valueType == "ntext"|| valueType == "nvarchar(max)")
            {
                model["orderItem"] = "0";
            }
            // The column definition is altered only when length or decimal accuracy changed.
            // Example: valueLength 50 against valueLengthOld 100 runs AlterField; equal values
            // with a new default run only AlterFieldDefault.
            if (valueLength != valueLengthOld||decimalAccuracy!=decimalAccuracyOld)
            {
                fieldDAL.AlterField(_DbContext, tableName, name, valueType, valueLength, decimalAccuracy, defaultValue);
            }
            //标记设置的默认值是否发生变化
            if(defaultValue!= defaultValueOld)
            {
                fieldDAL.AlterFieldDefault(_DbContext, tableName, name, valueType, valueLength, decimalAccuracy, defaultValue);
            }

            var maxNum = StringHelper.Format<int>(model["maxNum"]);
            // For subtable fields, remark, maxNum and SubTableType are written to the subtable
            // record.
            if (fieldType == "subtable")
            {
                var subTableBLL = new SubTableBLL(_DbContext);

                subTableBLL.UpdateSubTableInfo(_DbContext, remark, maxNum, tableName, name, subTableType);
            }
        }

        /// <summary>
        /// 复制表的字段到另外一个表
        /// </summary>
        /// <param name="sourceTable">源表名</param>
        /// <param name="targetTable">目标表名</param>
        /// <returns></returns>
        public TipsInfo CopyField(string sourceTable, string targetTable)
        {
            // Starts from a fresh TipsInfo; if the source table has no copyable fields, this
            // default is returned as it is.
            var tipsInfo=new TipsInfo();

            // The context is set to the pa_field system table before it is handed to AddBLL.Add
            // for each copied field.
            var context = new MvcControllerContext(_DbContext);
            
            context.Table = "pa_field";
            context.TableType = TableTypeEnum.SystemTable;
            
            
            var addBLL = new ValsaLia.BLL.AddBLL();
            var fieldDAL = new FieldDAL();
            foreach (var item in this.GetList().Where(c => c.TableName.Equals(sourceTable, StringComparison.OrdinalIgnoreCase)))
            {
                var field = item.Name;
                // Fields named title, thumbnail, content or thedate, in any case, are not copied.
                if(!new[] { "title", "thumbnail", "content", "thedate" }.Contains(field,StringComparer.OrdinalIgnoreCase))
                {
                    var data = new NameValueCollection();
                    // Every public property of the FieldModel is copied into the form data as a
                    // string; TableName is then overwritten with the target table.
                    foreach (var pro in item.GetType().GetProperties())
                    {
                        data.Add(pro.Name, ValsaLia.Utils.StringHelper.Format<string>(pro.GetValue(item)));
                    }
                    data["TableName"] = targetTable;

                    context.Data = data;
                    // Each field is written in two steps, AddBLL.Add and then FieldDAL.Add with
                    // the same data; the first result with State 0 is returned at once and ends
                    // the copy.
                    tipsInfo = addBLL.Add(context);
                    if (tipsInfo.State == 0)
                    {
                        return tipsInfo;
                    }

                    tipsInfo = fieldDAL.Add(_DbContext, data);
                    if (tipsInfo.State == 0)
                    {
                        return tipsInfo;
                    }
                }
                
            }

            return tipsInfo;
        }

        /// <summary>
        /// 得到字段选项，如果是联动菜单则返回第1级别
        /// </summary>
        /// <returns>The field options.</returns>
        public IEnumerable<dynamic> GetFieldOptions(CurrentUser user, string table, string fieldName, int infoId, bool isList = false)
        {
            // Looks the field up by table and name; an unknown field gives an empty list.
            dynamic field = GetData(table, fieldName);
            return field == null ? new List<dynamic>() : GetFieldOptions(user, (int)field.Id, infoId, isList);
        }

        /// <summary>
        /// Builds label/value options for select, radio, checkbox, cascader and datapicker fields;
        /// any other type or an unknown id returns an empty list. Both the inline Items and the
        /// data-source table can add options.
        /// </summary>
        public IEnumerable<dynamic> GetFieldOptions(CurrentUser user, int fieldId, int infoId,bool isList=false)
        {
            var options = new List<dynamic>();
            dynamic field = null;

            // A separate context from DbHelper is used below to read the stored value of the
            // record.
            DataBaseContext dbContext = DbHelper.DbContext();

            field = GetData(fieldId);
           
            if (field == null)
            {
                return options;
            }
            string fieldType = field.FieldType;
            if (fieldType != "select" && fieldType != "radio" && fieldType != "checkbox" && fieldType != "cascader"&& fieldType != "datapicker")
            {
                return options;
            }
            string fieldTable = field.TableName;
            string fieldName = field.Name;
            string dataType = field.ValueType;
            if (new string[] { "select", "radio", "checkbox" }.Contains(fieldType))
            {
                var datasource = field.Items;
                if (datasource != null)
                {
                    datasource = datasource.ToString();
                    // Items hold one option per line, in "value,text" or "text" form. Example:
                    // "1,Red\r\nBlue" gives {label "Red", value "1"} and {label "Blue", value
                    // "Blue"}. A line with more than one comma leaves text empty and is skipped.
                    datasource = datasource.Replace("\r\n", "\n");  //如果是 \n 将必须换成 "\n"
                    string[] items = datasource.Split(new string[] { "\n" }, StringSplitOptions.RemoveEmptyEntries);
                    for (var i = 0; i < items.Length; i++)
                    {
                        var text = "";
                        var value = "";
                        if (items[i].Split(',').Length == 2)
                        {
                            text = items[i].Split(',').Last();
                            value = items[i].Split(',').First();
                        }
                        else if (items[i].Split(',').Length == 1)
                        {
                            text = items[i].Split(',').First();
                            value = text;
                        }

                        if (!string.IsNullOrEmpty(text))
                        {
                            dynamic val = value;
                            // The value is converted to the column's ValueType (int, decimal,
                            // float, smallint or tinyint); any other type keeps the string.
                            if (dataType == "int")
                            {
                                val = StringHelper.Format<int>(value);
                            }
                            else if (dataType == "decimal")
                            {
                                val = StringHelper.Format<decimal>(value);
                            }
                            else if (dataType == "float")
                            {
                                val = StringHelper.Format<float>(value);
                            }
                            else if (dataType == "smallint")
                            {
                                val = StringHelper.Format<Int16>(value);
                            }
                            else if (dataType == "tinyint")
                            {
                                val = StringHelper.Format<byte>(value);
                            }

                            options.Add(new { label = text, value = val });
                        }
                    }

                }
            }


            //如果是子表数据
            var datasourceOpen = field.DatasourceOpen;
            if (datasourceOpen != null)
            {
                datasourceOpen = datasourceOpen.ToString();
            }
            var dataResource = field.DatasourceTable;
            if (dataResource != null)
            {
                dataResource = dataResource.ToString();
            }
            var textField = field.TextField;
            var zdyCondition = field.ZdyCondition;
            int SelectDataType = field.SelectDataType;
            var orderBy = field.Orderby;


            // Options from a data source need both a source table and a text field.
            if (!string.IsNullOrEmpty(dataResource) && !string.IsNullOrEmpty(textField))
            {
                // For a cascader outside list view, the tree options are returned in place of
                // anything gathered from Items.
                if (fieldType == "cascader" && !isList)
                {
                    //是级联
                    return CommonDataHelper.GetTreeOptions(user, dataResource, textField, zdyCondition, orderBy);
                }
                // With DatasourceOpen "1", select, checkbox and radio fields add every option from
                // the source table after the inline items and return at once.
                if (datasourceOpen == "1")
                {
                    if (fieldType == "select" || fieldType == "checkbox" || fieldType == "radio")
                    {
                        options.AddRange(CommonDataHelper.GetOptions(user, dataResource, textField, zdyCondition, orderBy));
                        return options;
                    }
                }
                // Datapicker fields, and cascaders in list view, load only the entries already
                // chosen by record infoId. The stored value is read from that record's column,
                // passed through StringHelper.Unique<int>, and used as an id filter: a result
                // containing a comma builds an IN filter, otherwise an equality.
                if (fieldType == "datapicker" || (fieldType == "cascader" && isList==true))
                {
                    if (infoId > 0)
                    {

                        dbContext.SetDbParamter("id", infoId);
                        var tagsValue = DbDataBasicMethod.GetField(dbContext,fieldTable, fieldName, "id=@id");
                        if (tagsValue != null)
                        {
                            var strWhere = "";
                            var cates = StringHelper.Unique<int>(tagsValue.ToString(), "",canZero:true);

                            if (!string.IsNullOrEmpty(cates))
                            {
                                if (cates.IndexOf(",") > 0)
                                {
                                    strWhere = "[id] in (" + cates + ")";
                                }
                                else
                                {
                                    strWhere = "[id]=" + cates;
                                }
                                // SelectDataType 1 asks for full-path labels; any other value uses
                                // plain labels.
                                if (SelectDataType == 1)
                                {
                                    options.AddRange(CommonDataHelper.GetFullPathOptions(user, dataResource, textField, strWhere, orderBy));
                                }
                                else
                                {
                                    options.AddRange(CommonDataHelper.GetOptions(user, dataResource, textField, strWhere, orderBy));
                                }
                            }
                        }

                    }
                }

            }

            return options;
        }
    }
}
