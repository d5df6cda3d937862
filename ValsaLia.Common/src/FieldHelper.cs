/*
 * Builds comma-separated, bracketed column lists for SQL selects: one for list views, one for
 * detail views and one for edit views of a table. Each public method starts from a fixed set of
 * columns chosen by table type. It then walks the dynamic field metadata rows whose TableName
 * matches the table, ignoring case, and appends only the fields flagged for that view. Each field
 * name has its first character upper-cased before it is bracketed. Fields typed images, files or
 * subtable are either dropped or selected as a constant 0 under their own name, so their real
 * columns are never read.
 */
using System.Collections.Generic;
using System.Linq;
using ValsaLia.Utils;

namespace ValsaLia.Common
{
    public class FieldHelper
    {
        /// <summary>
        /// Returns the fixed leading columns for the three custom table types and "*" for any other
        /// type, so appended fields then produce a list such as "*,[Name]".
        /// </summary>
        static string GetDefaultField(string tableName, TableTypeEnum tableTypeEnum)
        {
            var defFields = "";
            if (tableTypeEnum == TableTypeEnum.CustomInfoTable)
            {
                defFields = "[Id],[ColumnId],[State],[IsGood],[IsHot],[IsTop],[HasThumbnail],[IsSubColumnData],[Uid],[Username],[Clicks]";
            }
            else if (tableTypeEnum == TableTypeEnum.CustomCategoryTable)
            {
                defFields = "[Id],[IsFinal],[Level],[ParentId],[State],[Xuhao]";
            }
            else if (tableTypeEnum == TableTypeEnum.CustomSubTable)
            {
                defFields = "[Id],[State],[ParentId],[Uid],[Username],[Thedate]";
            }
            else
            {
                defFields = "*";
            }
            return defFields;
        }
        public static string GetListItemFields(IEnumerable<dynamic> allFieldList, TableTypeEnum tableTypeEnum, string table)
        {
            var defFields = GetDefaultField(table, tableTypeEnum);
            var otherFields = allFieldList.Where(c => ((string)c.TableName).Equals(table, System.StringComparison.OrdinalIgnoreCase));
            // Example: a CustomSubTable field "title" of type text with ListItem 1 yields
            // "[Id],[State],[ParentId],[Uid],[Username],[Thedate],[Title]".
            foreach (var r in otherFields)
            {
                string inputType = r.FieldType;
                string fieldName = StringHelper.FirstCharUpper(r.Name);
                if ((byte)r.ListItem == 0) continue;
                // List views leave these field types out entirely.
                if (new string[] { "images", "files", "subtable" }.Contains(inputType)) continue;
                defFields += ",[" + fieldName + "]";
            }
            return defFields;
        }

        public static string GetDetailItemFields(IEnumerable<dynamic> allFieldList, TableTypeEnum tableTypeEnum, string table)
        {
            var defFields = GetDefaultField(table, tableTypeEnum);
            var otherFields = allFieldList.Where(c => ((string)c.TableName).Equals(table, System.StringComparison.OrdinalIgnoreCase));
            foreach (var r in otherFields)
            {
                string inputType = r.FieldType;
                string fieldName = StringHelper.FirstCharUpper(r.Name);
                if ((byte)r.DetailItem == 0) continue;
                // Detail views keep the column name in the result but select 0 in its place.
                if (inputType == "images" || inputType == "files" || inputType == "subtable")
                {
                    defFields += ",0 as [" + fieldName + "]";
                }
                else
                {
                    defFields += ",[" + fieldName + "]";
                }
            }
            return defFields;
        }

        public static string GetEditItemFields(IEnumerable<dynamic> allFieldList, TableTypeEnum tableTypeEnum, string table, FromEnum fromEnum)
        {
            string defFields = GetDefaultField(table, tableTypeEnum);

            // Info tables also expose their publishing-state columns when edited.
            if (tableTypeEnum == ValsaLia.Common.TableTypeEnum.CustomInfoTable)
            {
                defFields += ",[IsOnline],[IsExpire],[PublishFrom]";
            }

            var otherFields = allFieldList.Where(c => ((string)c.TableName).Equals(table, System.StringComparison.OrdinalIgnoreCase));
            foreach (var r in otherFields)
            {
                string inputType = r.FieldType;
                string fieldName = StringHelper.FirstCharUpper(r.Name);
                // Stays 0 when fromEnum is neither Admin nor Member, so only the default columns
                // come back.
                var formCanEdit = default(byte);
                if (fromEnum == FromEnum.Admin)
                {
                    formCanEdit = (byte)r.AdminCanEdit;
                }
                else if (fromEnum == FromEnum.Member)
                {
                    formCanEdit = (byte)r.MemberCanEdit;
                }
                if (formCanEdit == 0) continue;
                if (inputType == "images" || inputType == "files" || inputType == "subtable")
                {
                    defFields += ",0 as [" + fieldName + "]";
                }
                else
                {
                    defFields += ",[" + fieldName + "]";
                }
            }
            return defFields;

        }
    }
}
