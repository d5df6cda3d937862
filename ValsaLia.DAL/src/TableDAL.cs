/*
 * Creates, renames and drops SQL Server tables for custom content models, and keeps the metadata
 * rows in pa_field, pa_attachment_table, pa_sub_table and the per-type registry tables in step
 * with them. An info table comes with four companion tables named by suffix (_seo_set,
 * _template_set, _url_set, _sub_column_set) plus a registered attachment table, and Delete and
 * ModidyName walk the same suffixes, so a new companion has to be added to all three paths. Names
 * are spliced into SQL text: values in quotes go through SafeSqlValue and bracketed identifiers
 * through EscapeSqlIdentifier. Several steps pass values through named parameters set on the
 * shared DataBaseContext just before the helper call whose where clause uses them.
 */
using ValsaLia.Common;
using ValsaLia.Utils;
using ValsaLia.Utils.ORM;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace ValsaLia.DAL
{
    /// <summary>
    /// 数据访问类:数据建表操作
    /// </summary>
    public class TableDAL
    {
        /// <summary>
        /// 转义sql字符串中的单引号
        /// </summary>
        private static string SafeSqlValue(string value)
        {
            // Doubles every single quote so the value can sit inside a '...' literal, e.g. O'Neil
            // becomes O''Neil; null is returned unchanged.
            return value == null ? value : value.Replace("'", "''");
        }

        /// <summary>
        /// 转义方括号标识符中的右方括号
        /// </summary>
        private static string EscapeSqlIdentifier(string name)
        {
            // Doubles every closing bracket so the name can sit inside [...], e.g. a]b is written
            // as [a]]b]; null is returned unchanged and no other character is touched.
            return name == null ? name : name.Replace("]", "]]");
        }

        #region  删除表、索引、子库
        /// <summary>
        ///删除表、索引、子库
        /// </summary>
        /// <param name="tableName">表名</param>
        /// <returns></returns>
        public TipsInfo Delete(DataBaseContext dbContext ,string tableName,TableTypeEnum TableType=TableTypeEnum.list)
        {
              // Only the error branches set Msg and State, so on success the freshly constructed
              // TipsInfo is returned as is.
              TipsInfo info = new TipsInfo();
            //验证名称是否合法
            if (!string.IsNullOrEmpty(tableName))
            {
                // Steps run in order and the first exception stops the rest, so steps already
                // executed have run when the catch calls TransactionRollback; this method begins
                // no transaction of its own.
                try
                {
                    DropTable(dbContext,tableName);//删除表
                    // Registry rows are only marked state 0 here; neither this call nor
                    // DelSubTable drops the pa_attachments_ or pa_subtable_ tables themselves.
                    DelAttachmentTable(dbContext,tableName);//删除附表 
                    DelSubTable(dbContext,tableName);//删除子表表 
                    //搜索优化表
                    if (TableType== TableTypeEnum.info)
                    {
                        // Companion tables exist only for info tables; DropTable checks existence
                        // first, so a missing companion is skipped rather than failing.
                        DropTable(dbContext,tableName + "_seo_set");
                        DropTable(dbContext,tableName + "_template_set");
                        DropTable(dbContext, tableName + "_url_set");
                        DropTable(dbContext, tableName + "_sub_column_set");
                    }
                    //删除表字段
                    DbDataBasicMethod.Execute(dbContext,"delete from pa_field where tableName='" + SafeSqlValue(tableName) + "'");
                    
                }
                catch (Exception e)
                {
                    // The caller gets the exception message text; for DropTable failures that text
                    // has already been rewrapped once.
                    info.Msg = e.Message;
                    info.State = (int)TipsState.Error;
                    dbContext.TransactionRollback();
                }
            }
            else
            {
                // Reached only when tableName is null or empty; no other format check is made.
                info.Msg = "表名格式错误";
                info.State = (int)TipsState.Error;
            }
            return info;
        }
        /// <summary>
        ///删除表
        /// </summary>
        /// <param name="tableName">表名</param>
        /// <returns></returns>
        private void DropTable(DataBaseContext dbContext ,string tableName)
        {
            try
            {
                // The existence check turns dropping a missing table into a no-op instead of a SQL
                // error.
                if (DbBasicMethod.TableIsExists(dbContext,tableName))//表是否存在
                {
                    // For tableName news this runs drop table [news].
                    string sql = "drop table [" + EscapeSqlIdentifier(tableName) + "]";
                    DbDataBasicMethod.Execute(dbContext,sql);//其他操作
                }
            }
            catch (Exception e)
            {
                // Rethrows as a plain Exception carrying only the message, so callers lose the
                // original exception type and stack trace.
                throw new Exception(e.Message);
            }

        }

        /// <summary>
        /// Soft-deletes by setting state to 0 on every pa_attachment_table row whose parentTable
        /// matches, then evicts the pa_attachment_table cache entry so later cached reads reload
        /// the rows.
        /// </summary>
        public void DelAttachmentTable(DataBaseContext dbContext ,string tableName)
        {
            // The where clause refers to @tableName by name, so it has to be on the context before
            // Update runs.
            dbContext.SetDbParamter("@tableName", tableName);
            string where = $"parentTable=@tableName";
            ValsaLia.Utils.ORM.DbDataBasicMethod.Update(dbContext, "pa_attachment_table", "state", 0, where);
            ValsaLia.Utils.ORM.DbCacheHelper.Remove("pa_attachment_table");
        }

        /// <summary>
        /// With an empty fieldName every sub-table row of the parent is marked state 0; with a
        /// field name only that field's row, e.g. ("news","photos") filters on parentTable and
        /// parentField.
        /// </summary>
        public void DelSubTable(DataBaseContext dbContext, string tableName,string fieldName="")
        {
            dbContext.SetDbParamter("@tableName", tableName);
            string where = $"parentTable=@tableName";
            if (!string.IsNullOrEmpty(fieldName))
            {
                dbContext.AddDbParamter("@parentField", fieldName);
                where += $" and parentField=@parentField";
            }
            // Unlike DelAttachmentTable, no cache entry is removed after this update.
            ValsaLia.Utils.ORM.DbDataBasicMethod.Update(dbContext, "pa_sub_table", "state", 0, where);
        }
        #endregion

        #region 新建数据表
        /// <summary>
        /// 新建数据表
        /// </summary>
        /// <param name="tableName"></param>
        /// <returns></returns>
        public bool Add(DataBaseContext dbContext, System.Collections.Specialized.NameValueCollection data, TableTypeEnum tableType)
        {
            // Reads the name and remark keys from the form collection; a missing key arrives as
            // null.
            return Add(dbContext, data["name"], data["remark"], tableType);
        }

        public bool Add(DataBaseContext dbContext, string tableName, string remark, TableTypeEnum tableType = TableTypeEnum.list)
        {
            // Only category and info types create anything; list, which is the default, and any
            // other type return false without touching the database.
            if (tableType== TableTypeEnum.category)//分类表
            {
                return CreateCategoryTable(dbContext, tableName);
            }

            else if (tableType == TableTypeEnum.info)//信息表
            {
                return CreateInfoTable(dbContext, tableName, remark);
            }
            return false;
        }

        #region 创建自定义模型分类表
        /// <summary>
        /// 创建自定义模型分类表
        /// </summary>
        /// <param name="tableName"></param>
        public bool CreateCategoryTable(DataBaseContext dbContext,string tableName)
        {
            // Collects the metadata statements so they run together through the list overload of
            // Execute, after the CREATE TABLE has succeeded.
            List<string> sqlList = new List<string>();
            try
            {
                // The primary key constraint is named PK_ plus the escaped table name, e.g. PK_cat
                // for table cat.
                string sql = "CREATE TABLE [dbo].[" + EscapeSqlIdentifier(tableName) + "](\r\n    [id][int] IDENTITY(1,1) NOT NULL,\r\n\t[parentId] [int] default 0,\r\n\t[name] [nvarchar](250) NULL,\r\n\t[level] [int] default 1,\r\n\t[state] [tinyint] default 1,\r\n\t[xuhao] [int] default 1,\r\n\t[isFinal] [tinyint] default 1,\r\n CONSTRAINT [PK_" + EscapeSqlIdentifier(tableName) + "] PRIMARY KEY CLUSTERED \r\n(\r\n\t[id] ASC\r\n)WITH (PAD_INDEX  = OFF, STATISTICS_NORECOMPUTE  = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS  = ON, ALLOW_PAGE_LOCKS  = ON) ON [PRIMARY]\r\n\r\n) ON [PRIMARY]";
                DbDataBasicMethod.Execute(dbContext,sql);

                // Registers name as the one field row of a category table: required, a system
                // field, shown in the admin list, fuzzy search, order 1.
                sql = "insert into pa_field(tableName,[name],remark,fieldType,valueType,valueLength,mustItem,sysField,adminListItem,listWords,searchType,xuhao)";
                sql += "values('"+SafeSqlValue(tableName)+"','name','分类名称','text','nvarchar',50,1,1,1,50,'fuzzy',1)";
                sqlList.Add(sql);

                // Applies to every pa_field row of this table, which here is just the name row:
                // admins may add and edit, members and anonymous users may not.
                sql = "update pa_field set adminCanAdd=1,memberCanAdd=0,anonymousCanAdd=0,adminCanEdit=1,memberCanEdit=0,anonymousCanEdit=0,show=1 where tableName='" + SafeSqlValue(tableName) + "'";
                sqlList.Add(sql);
                // If this batch fails the new table already exists, yet the method logs the error
                // and returns false.
                DbDataBasicMethod.Execute(dbContext,sqlList);
                
                return true;
            
            }
            catch (Exception ex) {
                // Errors are logged and swallowed, so the caller only sees false.
                LogHelper.SaveLog(WebLogTypeEnum.系统异常,ex.Message, null);
                return false;
            }
        }
        #endregion
        #endregion

        #region 新建信息表
        /// <summary>
        /// 创建新信息表
        /// </summary>
        /// <param name="tableName"></param>
        /// <param name="remark"></param>
        private bool CreateInfoTable(DataBaseContext dbContext, string tableName, string remark)
        {
            List<string> sqlList = new List<string>();
            try
            {
                string
                     sql = "CREATE TABLE [dbo].[" + EscapeSqlIdentifier(tableName) + "](\r\n[id][int] IDENTITY(1,1) NOT NULL,\r\n[columnId] [int] default 0,\r\n[subColumnIds] [nvarchar] (250) NULL,\r\n\t[state] [smallint] default 1,\r\n\t[isGood] [tinyint] default 0,\r\n\t[isHot] [tinyint] default 0,\r\n\t[isTop] [tinyint] default 0,\r\n\t[publishFrom] [tinyint] default 0,\r\n\t[isOnline] [tinyint] default 1,\r\n\t[isExpire] [tinyint] default 0,\r\n\t[hasThumbnail] [tinyint] default 0,\r\n    [isSubColumnData] [tinyint] default 0,\r\n\t[uid] [int] default 0,\r\n\t[username] [nvarchar] (50) NULL,\r\n\t[clicks] [int] default 0,\r\n\t[title] [nvarchar] (150) NULL,\r\n\t[thumbnail] [varchar] (100) NULL,\r\n\t[content] [nvarchar] (2000) NULL,\r\n     [ip] [varchar] (150) NULL,\r\n\t[thedate] [datetime] DEFAULT (getdate()),\r\n CONSTRAINT [PK_" + EscapeSqlIdentifier(tableName) + "] PRIMARY KEY CLUSTERED \r\n(\r\n\t[id] ASC\r\n)WITH (PAD_INDEX  = OFF, STATISTICS_NORECOMPUTE  = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS  = ON, ALLOW_PAGE_LOCKS  = ON) ON [PRIMARY]\r\n) ON [PRIMARY]";
                DbDataBasicMethod.Execute(dbContext,sql);
                FieldDAL fieldService = new FieldDAL();
                //标题
                    sql = "insert into pa_field(tableName,[name],remark,fieldType,valueType,valueLength,mustItem,sysField,adminListItem,memberListItem,listWords,searchType,xuhao)";
                    // The last value in each insert is xuhao, giving title, thumbnail, content and
                    // thedate the orders 1 to 4.
                    sql += "values('" + SafeSqlValue(tableName) + "','title',N'标题','text','nvarchar',150,1,1,1,1,50,'fuzzy',1)";
                    sqlList.Add(sql);


                //缩略图
                sql = "insert into pa_field(tableName,[name],remark,fieldType,valueType,valueLength,uploadExt,uploadMaxsize,mustItem,sysField,thumbnail,[ThumbnailWidth],[ThumbnailHeight],rename,xuhao)";
                    // Thumbnail is an optional image field limited to the listed extensions, with
                    // thumbnail settings 400 by 400.
                    sql += "values('"+SafeSqlValue(tableName)+ "', 'thumbnail', N'缩略图', 'image', 'nvarchar', 100, '.jpg,.jpeg,.gif,.png', 1024, 0, 1,1,400,400,1,2)";
                    sqlList.Add(sql);

                //内容
                sql = "insert into pa_field(tableName,[name],remark,fieldType,valueType,valueLength,editorStyle,editorHeight,mustItem,sysField,adminListItem,memberListItem,listWords,xuhao)";
                    // Content uses the editor field type with style normal; unlike title it is not
                    // in the admin or member lists.
                    sql += "values('" + SafeSqlValue(tableName) + "','content',N'内容','editor','nvarchar',2000,'normal','400',1,1,0,0,50,3)";
                    sqlList.Add(sql);

                //发布时间
                sql = "insert into pa_field(tableName,[name],remark,fieldType,valueType,valueLength,orderItem,mustItem,sysField,adminListItem,memberListItem,listWords,xuhao)";
                    // thedate is marked as the order item and shown in both admin and member
                    // lists.
                    sql += "values('" + SafeSqlValue(tableName) + "','thedate',N'发布日期','datepicker','datetime',19,1,1,1,1,1,10,4)";
                    sqlList.Add(sql);
                
               

                //系统字段默认的权限
                sql = "update pa_field set adminCanAdd=1,memberCanAdd=1,anonymousCanAdd=1,adminCanEdit=1,memberCanEdit=1,anonymousCanEdit=0,show=1 where tableName='" + SafeSqlValue(tableName) + "'";
                // Covers all four field rows: members and anonymous users may add, and only
                // anonymous users may not edit, which differs from the category table's admin-only
                // rights.
                sqlList.Add(sql);
               
                    // This batch runs before any companion table is created, so a later CREATE
                    // failure leaves the main table and its field rows in place while the method
                    // returns false.
                    DbDataBasicMethod.Execute(dbContext,sqlList);

                //新增搜索优化表
                sql = "CREATE TABLE [dbo].[" + EscapeSqlIdentifier(tableName) + "_seo_set](\r\n\t[id] [int] IDENTITY(1,1) NOT NULL,\r\n\t[detailId] [int] NULL default 0,\r\n\t[title] [nvarchar](150) NULL,\r\n\t[keywords] [nvarchar](200) NULL,\r\n\t[description] [nvarchar](250) NULL,\r\n CONSTRAINT [PK_" + EscapeSqlIdentifier(tableName) + "_seo_set] PRIMARY KEY CLUSTERED \r\n(\r\n\t[id] ASC\r\n)WITH (PAD_INDEX  = OFF, STATISTICS_NORECOMPUTE  = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS  = ON, ALLOW_PAGE_LOCKS  = ON) ON [PRIMARY]\r\n) ON [PRIMARY]";

                // _seo_set holds title, keywords and description rows keyed by detailId.
                DbDataBasicMethod.Execute(dbContext,sql);

                //专属内容模板表
                sql = "CREATE TABLE [dbo].[" + EscapeSqlIdentifier(tableName) + "_template_set](\r\n\t[id] [int] IDENTITY(1,1) NOT NULL,\r\n\t[detailId] [int] NULL default 0,\r\n\t[templateDetail] [nvarchar](100) NULL,\r\n\t[wapTemplateDetail] [nvarchar](100) NULL,\r\n CONSTRAINT [PK_" + EscapeSqlIdentifier(tableName) + "_template_set] PRIMARY KEY CLUSTERED \r\n(\r\n\t[id] ASC\r\n)WITH (PAD_INDEX  = OFF, STATISTICS_NORECOMPUTE  = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS  = ON, ALLOW_PAGE_LOCKS  = ON) ON [PRIMARY]\r\n) ON [PRIMARY]";
                // _template_set holds templateDetail and wapTemplateDetail per detailId.
                DbDataBasicMethod.Execute(dbContext,sql);

                //专属地址表
                sql = "CREATE TABLE [dbo].[" + EscapeSqlIdentifier(tableName) + "_url_set](\r\n\t[id] [int] IDENTITY(1,1) NOT NULL,\r\n\t[detailId] [int] NULL default 0,\r\n\t[columnId] [int] NULL default 0,\r\n\t[zdyPath] [varchar](50) NULL,\r\n\t[zdyUrl] [nvarchar](150) NULL,\r\n CONSTRAINT [PK_" + EscapeSqlIdentifier(tableName) + "_url_set] PRIMARY KEY CLUSTERED \r\n(\r\n\t[id] ASC\r\n)WITH (PAD_INDEX  = OFF, STATISTICS_NORECOMPUTE  = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS  = ON, ALLOW_PAGE_LOCKS  = ON) ON [PRIMARY]\r\n) ON [PRIMARY]";
                // _url_set holds zdyPath and zdyUrl per detailId and columnId.
                DbDataBasicMethod.Execute(dbContext,sql);

                

                //从属栏目表
                sql = "CREATE TABLE [dbo].[" + EscapeSqlIdentifier(tableName) + "_sub_column_set](\r\n\t[id] [int] IDENTITY(1,1) NOT NULL,\r\n\t[detailId] [int] NULL default 0,\r\n\t[columnId] [int] NULL default 0,\r\n\t[isMainColumn] [tinyint] NULL default 0,\r\n CONSTRAINT [PK_" + EscapeSqlIdentifier(tableName) + "_sub_column_set] PRIMARY KEY CLUSTERED \r\n(\r\n\t[id] ASC\r\n)WITH (PAD_INDEX  = OFF, STATISTICS_NORECOMPUTE  = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS  = ON, ALLOW_PAGE_LOCKS  = ON) ON [PRIMARY]\r\n) ON [PRIMARY]";
                // _sub_column_set links a detailId to extra columnIds, with isMainColumn flagging
                // one of them.
                DbDataBasicMethod.Execute(dbContext,sql);


                //创建附表
                CreateAttachmentTable(dbContext, tableName, remark + "附件表");
               
                // Reached only when the main table, all four companions and the attachment setup
                // ran without exception.
                return true;

            }
            catch (Exception ex)
            {
                LogHelper.SaveLog(WebLogTypeEnum.系统异常, ex.Message, null);
                return false;
            }
        }
        #endregion

        #region 创建附表
        /// <summary>
        /// 创建附表
        /// </summary>
        /// <param name="parentTable"></param>
        public void CreateAttachmentTable(DataBaseContext dbContext, string parentTable,string remark)
        {
            dbContext.SetDbParamter("parentTable", parentTable);
            // Returns early when an active row (state=1) already exists for this parent, so a
            // repeat call creates no second table; rows soft-deleted to state 0 do not count, so
            // recreating a deleted table registers a new row.
            if (DbDataBasicMethod.IsExists(dbContext, "pa_attachment_table", "parentTable=@parentTable and state=1"))return;
            DbKeyValueList data = new DbKeyValueList();
            data.Add("parentTable", parentTable);
            data.Add("remark", remark);
            data.Add("name", "");
            data.Add("state", 1);
            // The row is inserted with an empty name first because the real name is built from the
            // identity id it receives.
            int id = DbDataBasicMethod.Insert(dbContext, "pa_attachment_table", data);

            // For id 17 the table is pa_attachments_17; the name is built even when id is not
            // positive.
            string newName = string.Format("pa_attachments_{0}", id);

            //更新表名
            if (id > 0)
            {
                dbContext.AddDbParamter("id", id);
                DbDataBasicMethod.Update(dbContext, "pa_attachment_table", "name", newName, "id=@id");
            }
          

            // newName is only a fixed prefix plus an integer, so it is used without
            // EscapeSqlIdentifier.
            string sql = "CREATE TABLE [dbo].[" + newName + "](\r\n[id] [int] IDENTITY(1,1) NOT NULL,\r\n[parentField] [varchar](50) NULL,\r\n\t[parentId] [int] default 0,\r\n\t[name] [nvarchar](50) NULL,\r\n    [domain] [nvarchar](150) NULL,\r\n\t[path] [nvarchar](150) NULL,\r\n\t[thumbnail] [nvarchar](150) NULL,\r\n\t[username] [nvarchar](50) NULL,\r\n\t[uid] [int] default 0,\r\n\t[state] [smallint] default 0,\r\n\t[xuhao] [int] default 0,\r\n\t[size] [decimal](12, 2)default 0,\r\n\t[thedate] [datetime] DEFAULT (getdate()),\r\n CONSTRAINT [PK_" + newName + "] PRIMARY KEY CLUSTERED \r\n(\r\n\t[id] ASC\r\n)WITH (PAD_INDEX  = OFF, STATISTICS_NORECOMPUTE  = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS  = ON, ALLOW_PAGE_LOCKS  = ON) ON [PRIMARY]\r\n\t) ON [PRIMARY]";
            DbDataBasicMethod.Execute(dbContext,sql);

           
        }

        #endregion


        #region 创建子表
        /// <summary>
        /// 创建子表
        /// </summary>
        /// <param name="parentTable"></param>
        public void CreateSubTable(DataBaseContext dbContext, string parentTable, string parentField, string fieldType, string subTableType, int maxNum, string remark)
        {
            dbContext.SetDbParamter("parentTable", parentTable);
            dbContext.AddDbParamter("parentField", parentField);
            // Uniqueness is per parent table and parent field among active rows, so one parent can
            // have several sub-tables, one per field.
            if (DbDataBasicMethod.IsExists(dbContext, "pa_sub_table", "parentTable=@parentTable and parentField=@parentField and state=1"))return;
            string newName = null;

            DbKeyValueList data = new DbKeyValueList();
            data.Add("name", "");
            data.Add("parentTable", parentTable);
            data.Add("parentField", parentField);
            data.Add("fieldType", fieldType);
            data.Add("subTableType", subTableType);
            data.Add("maxNum", maxNum);
            data.Add("remark", remark);
            data.Add("uid", 0);
            // thedate comes from the application server clock through DateTime.Now.
            data.Add("thedate", DateTime.Now);
            data.Add("state", 1);
            int id = DbDataBasicMethod.Insert(dbContext, "pa_sub_table", data);

            //更新表名
            if (id > 0)
            {
                // For id 5 the table is pa_subtable_5; when id is not positive newName stays null.
                newName = string.Format("pa_subtable_{0}", id);
                dbContext.SetDbParamter("id", id);
                DbDataBasicMethod.Update(dbContext, "pa_sub_table", "name", newName, "id=@id");
            }


            // Each sub-table row links back through parentId and parentGuid, with state, username
            // and uid columns.
            string sql = "CREATE TABLE [dbo].[" + newName + "](\r\n[id] [int] IDENTITY(1,1) NOT NULL,\r\n\t[parentId] [int] default 0,\r\n\t[parentGuid] [varchar](40) NULL,\r\n\t[state] [smallint] default 0,\r\n\t[username] [nvarchar](50) NULL,\r\n\t[uid] [int] default 0,\r\n CONSTRAINT [PK_" + newName + "] PRIMARY KEY CLUSTERED \r\n(\r\n\t[id] ASC\r\n)WITH (PAD_INDEX  = OFF, STATISTICS_NORECOMPUTE  = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS  = ON, ALLOW_PAGE_LOCKS  = ON) ON [PRIMARY]\r\n\t) ON [PRIMARY]";
            DbDataBasicMethod.Execute(dbContext,sql);

           
        }

        #endregion
        #region 修改数据表
        /// <summary>
        /// Renames a table and rewrites every metadata reference from oldName to newName; with
        /// isLoop true the caller owns the transaction, so this call neither begins nor commits.
        /// </summary>
        public TipsInfo ModidyName(DataBaseContext dbContext, string oldName, string newName, TableTypeEnum TableType = TableTypeEnum.info,bool isLoop=false)
        {
            TipsInfo info = new TipsInfo();
            // The comparison ignores case, so News to news is rejected as the same name.
            if (oldName.Equals(newName, StringComparison.OrdinalIgnoreCase))
            {
                info.Msg = "新表名和旧表名不能相同！";
                info.State = (int)TipsState.Error;
                return info;
            }
                // Only emptiness of newName is checked; oldName is used as given.
                if (!string.IsNullOrEmpty(newName))
                {
                    try
                    {
                    if (!isLoop)
                    {
                        dbContext.TransactionBegin();
                    }
                        //重命名表
                        DbBasicMethod.RenameTable(dbContext, oldName, newName);

                        //修改附表
                        IEnumerable<dynamic> list = ValsaLia.Utils.ORM.QueryToDynamic.Query(dbContext, "pa_attachment_table", "id,name,parentTable","[parentTable] = '"+ SafeSqlValue(oldName) + "'");
                        // Rows are rewritten one by one by id; the query has no state filter, so
                        // soft-deleted attachment rows follow the rename too.
                        foreach (dynamic item in list)
                        {
                            DbDataBasicMethod.Execute(dbContext,"update pa_attachment_table set [parentTable]='" + SafeSqlValue(newName) + "'  where [id]="  + (int)item.Id);
                        }

                    //修改子表
                    IEnumerable<dynamic> list2 = ValsaLia.Utils.ORM.QueryToDynamic.Query(dbContext, "pa_sub_table", "id,name,parentTable,parentField", "[parentTable] = '" + SafeSqlValue(oldName) + "'");
                    // Same per-row update for sub-table rows, again including rows with state 0.
                    foreach (dynamic item in list2)
                    {
                        DbDataBasicMethod.Execute(dbContext, "update pa_sub_table set [parentTable]='" + SafeSqlValue(newName) + "'  where [id]=" + (int)item.Id);
                    }

                    //搜索优化表
                    if (TableType == TableTypeEnum.info)
                    {
                        // The first three companions are renamed unconditionally, while
                        // _sub_column_set is renamed only when it exists.
                        DbBasicMethod.RenameTable(dbContext, oldName + "_seo_set", newName + "_seo_set");
                        DbBasicMethod.RenameTable(dbContext, oldName + "_template_set", newName + "_template_set");
                        DbBasicMethod.RenameTable(dbContext, oldName + "_url_set", newName + "_url_set");
                        if (DbBasicMethod.TableIsExists(dbContext, oldName + "_sub_column_set"))
                        {
                            DbBasicMethod.RenameTable(dbContext, oldName + "_sub_column_set", newName + "_sub_column_set");
                        }
                    }
                    //更新表名
                    DbDataBasicMethod.Execute(dbContext,"update pa_field set [tableName]='" + SafeSqlValue(newName) + "'  where [tableName]='" + SafeSqlValue(oldName) + "'");
                        // Which registry table holds the name depends on the type: info uses
                        // pa_info_table, sub uses pa_sub_table, category uses pa_category_table,
                        // and list updates none.
                        if (TableType == TableTypeEnum.info)
                        {
                            DbDataBasicMethod.Execute(dbContext, "update pa_info_table set [name]='" + SafeSqlValue(newName) + "'  where [name]='" + SafeSqlValue(oldName) + "'");
                        }
                        else if (TableType == TableTypeEnum.sub)
                        {
                            DbDataBasicMethod.Execute(dbContext, "update pa_sub_table set [name]='" + SafeSqlValue(newName) + "'  where [name]='" + SafeSqlValue(oldName) + "'");
                        }
                        else if (TableType == TableTypeEnum.category)
                        {
                            DbDataBasicMethod.Execute(dbContext, "update pa_category_table set [name]='" + SafeSqlValue(newName) + "'  where [name]='" + SafeSqlValue(oldName) + "'");
                        }
                        if (!isLoop)
                        {
                            // Commits only when this call began the transaction itself.
                            dbContext.TransactionCommit(); //提交事务
                        }
                    }
                    catch (Exception e)
                    {
                        info.Msg = e.Message;
                        info.State = (int)TipsState.Error;
                        // Rollback runs even when isLoop is true, so an error here rolls back
                        // through the caller's shared context.
                        dbContext.TransactionRollback();
                    }

                }
                else
                {
                    // Reached only when newName is null or empty.
                    info.Msg = "表名格式错误";
                    info.State = (int)TipsState.Error;
                }
            // On success the TipsInfo comes back as constructed; only the error branches set Msg
            // and State.
            return info;
        }
        #endregion
    }
}
