/*
 * Loads single records for display and builds blank models for add forms. Detail validates the
 * context, reads one row by id plus an optional extra condition, and blanks attachment and
 * sub-table fields through FormatModel. GetEmptyModel builds a map from each field to its default
 * for a table, using the live table columns and the FieldBLL field definitions. It caches that map
 * in a static dictionary guarded by _CacheLock and returns a fresh copy, with empty date fields
 * set to the current time. ClearDetailModel empties the cache so the next call rebuilds it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ValsaLia.Common;
using ValsaLia.DAL;
using ValsaLia.Utils;
using ValsaLia.Utils.ORM;

namespace ValsaLia.BLL
{
    /// <summary>
    /// Cached per-table result of GetEmptyModel: field names with their default values, plus the
    /// datetime fields that get the current time when their default is empty.
    /// </summary>
    public class DefaultModelDescriptor
    {
        public Dictionary<string, string> ModelDictionary { get; set; } = new Dictionary<string, string>();
        public HashSet<string> DateFieldList { get; set; } = new HashSet<string>();
    }

    public class DetailBLL
    {
        private DataBaseContext _DbContext;
        /// <summary>
        /// Keyed by lower-case table name and shared by all instances; each read and write takes
        /// _CacheLock.
        /// </summary>
        private static Dictionary<string, DefaultModelDescriptor> _AddEmptyModelCache;
        private static readonly object _CacheLock = new object();
        static DetailBLL()
        {
            _AddEmptyModelCache = new Dictionary<string, DefaultModelDescriptor>();
        }
        public static void ClearDetailModel()
        {
            lock (_CacheLock)
            {
                _AddEmptyModelCache.Clear();
            }
        }
        public object Detail(MvcControllerContext context)
        {
            _DbContext = context.DbContext;
            CheckCrudParamsBLL checkBLL = new CheckCrudParamsBLL(context);
            TipsInfo tipsInfo = checkBLL.CheckTableParams();
            tipsInfo = checkBLL.CheckIdParams();
            if (tipsInfo.State == (int) TipsState.Error)
            {
                throw new Exception(tipsInfo.Msg);
            }
            string table = context.Table;
            int id = context.Data["id"].Format<int>();
            // A missing or non-positive id falls back to context.DetailId, which AddBLL and
            // EditBLL set after a write.
            if (id <= 0)
            {
                id = context.DetailId;
            }
            string condition = context.SqlCondition;
            // The extra condition is appended after the id test, so it gets a leading and unless
            // it already starts with one; for example "state=1" becomes " and state=1".
            if (string.IsNullOrWhiteSpace(condition)==false)
            {
                condition = condition.Trim();
                if(condition.StartsWith("and")==false)
                {
                    condition = " and " + condition;
                }
            }
            // The id is bound as the @id parameter used in the WHERE text below.
            _DbContext.AddDbParamter("@id", id);

            EditDAL dal = new EditDAL();
            dynamic model = _DbContext.QueryFirst(table,"*", "[id]=@id "+ condition);
            if (model != null)
            {
                FormatModel(table, (IDictionary<string, object>)model, _DbContext);
            }
            return model;
        }
        public void FormatModel(string table, IDictionary<string, object> dic, DataBaseContext dbContext)
        {
            FieldBLL fieldBLL = new FieldBLL(dbContext);
            // Each images, files or subtable field defined for the table is set to an empty string
            // under its name with the first letter upper-cased, and added when the row has no such
            // key; other columns are left as read.
            IEnumerable<FieldModel> filedModelList = fieldBLL.GetList().Where(c => c.TableName.Equals(table, StringComparison.OrdinalIgnoreCase));
            var subFieldList = filedModelList.Where(c => c.FieldType == "images" || c.FieldType == "files" || c.FieldType == "subtable");
            if (subFieldList.Count() > 0)
            {
                foreach (FieldModel field in subFieldList)
                {
                    string key = field.Name.FirstCharUpper();
                    if (dic.ContainsKey(key))
                    {
                        dic[key] = "";
                    }
                    else
                    {
                        dic.Add(key, "");
                    }
                }
            }
        }
        public Dictionary<string, string> GetEmptyModel(string table, DataBaseContext dbContext)
        {
            // Lower-casing makes the cache key independent of the caller's casing.
            table = table.ToLower();
            Dictionary<string, string> modelDictionary;
            DefaultModelDescriptor defaultModelDescriptor;
            bool cached;
            lock (_CacheLock)
            {
                cached = _AddEmptyModelCache.TryGetValue(table, out defaultModelDescriptor);
            }
            if (cached)
            {
                modelDictionary = defaultModelDescriptor.ModelDictionary;
            }
            else
            {
                modelDictionary = new Dictionary<string, string>();
                defaultModelDescriptor = new DefaultModelDescriptor();

                FieldBLL fieldBLL = new FieldBLL(dbContext);
                IEnumerable<FieldModel> filedModelList = fieldBLL.GetList().Where(c => c.TableName.Equals(table, StringComparison.OrdinalIgnoreCase));

                // The dictionary follows the table's actual columns. A column with a FieldBLL
                // definition takes its DefaultValue, with null becoming empty, and datetime
                // columns are recorded for the time fill below; columns without a definition
                // default to empty.
                var list = DbBasicMethod.GetTableFields(dbContext, table);
                foreach (string field in list)
                {
                    string defaultValue = "";
                    FieldModel filed = filedModelList.Where(c => c.Name.Equals(field, StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
                    if (filed != null)
                    {
                        string valueType = filed.ValueType;
                        defaultValue = filed.DefaultValue;
                        if (defaultValue == null)
                        {
                            defaultValue = "";
                        }
                        string[] numberTypeList = new string[] {"int", "smallint", "tinyint", "decimal" };
                        if (string.IsNullOrEmpty(defaultValue) && numberTypeList.Contains(valueType))
                        {
                            defaultValue = "";
                        }
                        else if (valueType == "datetime")
                        {
                            defaultModelDescriptor.DateFieldList.Add(field.FirstCharUpper());
                        }
                    }
                    modelDictionary.Add(field.FirstCharUpper(), defaultValue);
                }
                // Attachment and sub-table fields defined for the table but absent from its
                // columns still get an empty entry.
                var subFieldList = filedModelList.Where(c => c.FieldType == "images" || c.FieldType == "files" || c.FieldType == "subtable");
                foreach (FieldModel field in subFieldList)
                {
                    string key= field.Name.FirstCharUpper();
                    if (modelDictionary.ContainsKey(key) == false)
                    {
                        modelDictionary.Add(key, "");
                    }
                }
                // The Dictionary is not thread-safe, so access is locked; a concurrent request may
                // add the same table first, in which case its entry is kept.
                lock (_CacheLock)
                {
                    if (_AddEmptyModelCache.ContainsKey(table)==false)
                    {
                        try
                        {
                            defaultModelDescriptor.ModelDictionary = modelDictionary;
                            _AddEmptyModelCache.Add(table, defaultModelDescriptor);
                        }
                        catch
                        {
                        }
                    }
                }
            }
            // Callers receive a copy, so changes they make do not reach the cached dictionary.
            Dictionary<string, string> dic = new Dictionary<string, string>();
            
            var dateFieldList = defaultModelDescriptor.DateFieldList;
            foreach (var kv in modelDictionary)
            {
                dic.Add(kv.Key, kv.Value);
            }
            // Each recorded datetime field whose default is empty gets the current local time as
            // yyyy-MM-dd HH:mm:ss; a field with a set default keeps it.
            foreach (string field in dateFieldList)
            {
                string value = dic[field];
                if (string.IsNullOrEmpty(value))
                {
                    value= DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                    dic[field] = value;
                }
            }
            return dic;
        }
    }
}
