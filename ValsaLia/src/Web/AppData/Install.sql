CREATE TABLE [dbo].[pa_site](
	[id] [int] IDENTITY(1,1) NOT NULL,
	[name] [nvarchar](100) NULL,
	[remark] [nvarchar](250) NULL,
	[directory] [nvarchar](50) NULL,
	[templateDirectory] [nvarchar](50) NULL,
	[domain] [nvarchar](150) NULL,
	[isDefault] [tinyint] NULL DEFAULT (0),
	[compression] [tinyint] NULL DEFAULT (0),
	[httpcacheSolutionId] [int] NULL DEFAULT (0),
 CONSTRAINT [PK_pa_site] PRIMARY KEY CLUSTERED ([id] ASC)
) ON [PRIMARY]
GO
CREATE TABLE [dbo].[pa_column](
	[id] [int] IDENTITY(1,1) NOT NULL,
	[siteId] [int] NULL DEFAULT (0),
	[parentId] [int] NULL DEFAULT (0),
	[name] [nvarchar](100) NULL,
	[path] [nvarchar](150) NULL,
	[level] [int] NULL DEFAULT (1),
	[isFinal] [tinyint] NULL DEFAULT (1),
	[xuhao] [int] NULL DEFAULT (0),
	[columnType] [tinyint] NULL DEFAULT (0),
	[tableId] [int] NULL DEFAULT (0),
	[show] [tinyint] NULL DEFAULT (1),
	[target] [nvarchar](20) NULL,
	[httpcacheSolutionId] [int] NULL DEFAULT (0),
	[zdyUrl] [nvarchar](250) NULL,
 CONSTRAINT [PK_pa_column] PRIMARY KEY CLUSTERED ([id] ASC)
) ON [PRIMARY]
GO
CREATE TABLE [dbo].[pa_column_seo_set](
	[id] [int] IDENTITY(1,1) NOT NULL,
	[columnId] [int] NULL DEFAULT (0),
	[title] [nvarchar](150) NULL,
	[keywords] [nvarchar](200) NULL,
	[description] [nvarchar](250) NULL,
 CONSTRAINT [PK_pa_column_seo_set] PRIMARY KEY CLUSTERED ([id] ASC)
) ON [PRIMARY]
GO
CREATE TABLE [dbo].[pa_column_template_set](
	[id] [int] IDENTITY(1,1) NOT NULL,
	[columnId] [int] NULL DEFAULT (0),
	[template] [nvarchar](100) NULL,
	[templateDetail] [nvarchar](100) NULL,
 CONSTRAINT [PK_pa_column_template_set] PRIMARY KEY CLUSTERED ([id] ASC)
) ON [PRIMARY]
GO
CREATE TABLE [dbo].[pa_column_content_set](
	[id] [int] IDENTITY(1,1) NOT NULL,
	[columnId] [int] NULL DEFAULT (0),
 CONSTRAINT [PK_pa_column_content_set] PRIMARY KEY CLUSTERED ([id] ASC)
) ON [PRIMARY]
GO
CREATE TABLE [dbo].[pa_field](
	[id] [int] IDENTITY(1,1) NOT NULL,
	[tableName] [nvarchar](50) NULL,
	[name] [nvarchar](50) NULL,
	[sysField] [tinyint] NULL DEFAULT (0),
	[remark] [nvarchar](100) NULL,
	[fieldType] [nvarchar](20) NULL,
	[valueType] [nvarchar](20) NULL,
	[fieldTip] [nvarchar](250) NULL,
	[defaultValue] [nvarchar](250) NULL,
	[valueLength] [int] NULL DEFAULT (0),
	[decimalAccuracy] [nvarchar](10) NULL,
	[items] [nvarchar](max) NULL,
	[watermark] [tinyint] NULL DEFAULT (0),
	[thumbnail] [tinyint] NULL DEFAULT (0),
	[thumbnailWidth] [smallint] NULL DEFAULT (0),
	[thumbnailHeight] [smallint] NULL DEFAULT (0),
	[rename] [tinyint] NULL DEFAULT (0),
	[uploadExt] [nvarchar](250) NULL,
	[uploadMaxsize] [int] NULL DEFAULT (0),
	[maxImageWidth] [smallint] NULL DEFAULT (0),
	[isMultipleSelect] [tinyint] NULL DEFAULT (0),
	[mustItem] [tinyint] NULL DEFAULT (0),
	[adminListUpdate] [tinyint] NULL DEFAULT (0),
	[memberListUpdate] [tinyint] NULL DEFAULT (0),
	[anonymousListUpdate] [tinyint] NULL DEFAULT (0),
	[adminCanAdd] [tinyint] NULL DEFAULT (0),
	[memberCanAdd] [tinyint] NULL DEFAULT (0),
	[anonymousCanAdd] [tinyint] NULL DEFAULT (0),
	[adminCanEdit] [tinyint] NULL DEFAULT (0),
	[memberCanEdit] [tinyint] NULL DEFAULT (0),
	[anonymousCanEdit] [tinyint] NULL DEFAULT (0),
	[memberGroupIds] [nvarchar](250) NULL,
	[roleIds] [nvarchar](250) NULL,
	[noPermissionContent] [nvarchar](500) NULL,
	[onlyItem] [tinyint] NULL DEFAULT (0),
	[collectionItem] [tinyint] NULL DEFAULT (0),
	[orderItem] [tinyint] NULL DEFAULT (0),
	[searchType] [nvarchar](20) NULL,
	[htmlencode] [tinyint] NULL DEFAULT (0),
	[zdyContent] [nvarchar](max) NULL,
	[additionalContent] [nvarchar](max) NULL,
	[dataType] [nvarchar](50) NULL,
	[maxNum] [smallint] NULL DEFAULT (0),
	[editorStyle] [nvarchar](50) NULL,
	[editorWidth] [nvarchar](20) NULL,
	[editorHeight] [nvarchar](20) NULL,
	[inputParams] [nvarchar](max) NULL,
	[mountedJs] [nvarchar](max) NULL,
	[beforeSubmitJs] [nvarchar](max) NULL,
	[tips] [nvarchar](500) NULL,
	[adminListItem] [tinyint] NULL DEFAULT (0),
	[memberListItem] [tinyint] NULL DEFAULT (0),
	[listWords] [int] NULL DEFAULT (0),
	[listWidth] [nvarchar](20) NULL,
	[datasourceOpen] [tinyint] NULL DEFAULT (0),
	[datasourceTable] [nvarchar](50) NULL,
	[btText] [nvarchar](50) NULL,
	[winWidth] [nvarchar](20) NULL,
	[winHeight] [nvarchar](20) NULL,
	[orderby] [nvarchar](100) NULL,
	[pagesize] [smallint] NULL DEFAULT (0),
	[show] [tinyint] NULL DEFAULT (0),
	[deleteProtect] [tinyint] NULL DEFAULT (0),
	[xuhao] [int] NULL DEFAULT (0),
	[listItem] [tinyint] NULL DEFAULT (0),
	[detailItem] [tinyint] NULL DEFAULT (0),
	[subTableType] [nvarchar](20) NULL,
	[zdyCondition] [nvarchar](500) NULL,
	[valueField] [nvarchar](50) NULL,
	[textField] [nvarchar](50) NULL,
	[textFieldName] [nvarchar](50) NULL,
	[selectDataType] [tinyint] NULL DEFAULT (0),
	[isMultiLevelTable] [tinyint] NULL DEFAULT (0),
	[onlySelectFinal] [tinyint] NULL DEFAULT (0),
 CONSTRAINT [PK_pa_field] PRIMARY KEY CLUSTERED ([id] ASC)
) ON [PRIMARY]
GO
CREATE TABLE [dbo].[pa_info_table](
	[id] [int] IDENTITY(1,1) NOT NULL,
	[name] [nvarchar](50) NULL,
	[remark] [nvarchar](100) NULL,
	[siteId] [int] NULL DEFAULT (0),
	[xuhao] [int] NULL DEFAULT (0),
	[urlSymbol] [nvarchar](50) NULL,
	[orderby] [nvarchar](100) NULL DEFAULT (N'id desc'),
	[pagesize] [int] NULL DEFAULT (20),
	[templateDetail] [nvarchar](100) NULL,
	[guestSubmit] [tinyint] NULL DEFAULT (0),
	[verificationCode] [tinyint] NULL DEFAULT (0),
	[submitDefaultState] [int] NULL DEFAULT (0),
 CONSTRAINT [PK_pa_info_table] PRIMARY KEY CLUSTERED ([id] ASC)
) ON [PRIMARY]
GO
CREATE TABLE [dbo].[pa_category_table](
	[id] [int] IDENTITY(1,1) NOT NULL,
	[name] [nvarchar](50) NULL,
	[remark] [nvarchar](100) NULL,
 CONSTRAINT [PK_pa_category_table] PRIMARY KEY CLUSTERED ([id] ASC)
) ON [PRIMARY]
GO
CREATE TABLE [dbo].[pa_sub_table](
	[id] [int] IDENTITY(1,1) NOT NULL,
	[name] [nvarchar](50) NULL,
	[parentTable] [nvarchar](50) NULL,
	[parentField] [nvarchar](50) NULL,
	[fieldType] [nvarchar](20) NULL,
	[subTableType] [nvarchar](20) NULL,
	[maxNum] [int] NULL DEFAULT (0),
	[remark] [nvarchar](100) NULL,
	[uid] [int] NULL DEFAULT (0),
	[thedate] [datetime] NULL DEFAULT (getdate()),
	[state] [tinyint] NULL DEFAULT (1),
 CONSTRAINT [PK_pa_sub_table] PRIMARY KEY CLUSTERED ([id] ASC)
) ON [PRIMARY]
GO
CREATE TABLE [dbo].[pa_attachment_table](
	[id] [int] IDENTITY(1,1) NOT NULL,
	[name] [nvarchar](50) NULL,
	[parentTable] [nvarchar](50) NULL,
	[parentField] [nvarchar](50) NULL,
	[remark] [nvarchar](100) NULL,
	[state] [tinyint] NULL DEFAULT (1),
	[thedate] [datetime] NULL DEFAULT (getdate()),
 CONSTRAINT [PK_pa_attachment_table] PRIMARY KEY CLUSTERED ([id] ASC)
) ON [PRIMARY]
GO
CREATE TABLE [dbo].[pa_attachments](
	[id] [int] IDENTITY(1,1) NOT NULL,
	[parentField] [varchar](50) NULL,
	[parentId] [int] NULL DEFAULT (0),
	[name] [nvarchar](50) NULL,
	[domain] [nvarchar](150) NULL,
	[path] [nvarchar](150) NULL,
	[thumbnail] [nvarchar](150) NULL,
	[username] [nvarchar](50) NULL,
	[uid] [int] NULL DEFAULT (0),
	[state] [smallint] NULL DEFAULT (0),
	[xuhao] [int] NULL DEFAULT (0),
	[size] [decimal](12,2) NULL DEFAULT (0),
	[thedate] [datetime] NULL DEFAULT (getdate()),
 CONSTRAINT [PK_pa_attachments] PRIMARY KEY CLUSTERED ([id] ASC)
) ON [PRIMARY]
GO
CREATE TABLE [dbo].[pa_expand_table](
	[id] [int] IDENTITY(1,1) NOT NULL,
	[name] [nvarchar](50) NULL,
	[remark] [nvarchar](100) NULL,
	[siteId] [int] NULL DEFAULT (0),
	[xuhao] [int] NULL DEFAULT (0),
 CONSTRAINT [PK_pa_expand_table] PRIMARY KEY CLUSTERED ([id] ASC)
) ON [PRIMARY]
GO
CREATE TABLE [dbo].[pa_expand_classify](
	[id] [int] IDENTITY(1,1) NOT NULL,
	[tableId] [int] NULL DEFAULT (0),
 CONSTRAINT [PK_pa_expand_classify] PRIMARY KEY CLUSTERED ([id] ASC)
) ON [PRIMARY]
GO
CREATE TABLE [dbo].[pa_member](
	[id] [int] IDENTITY(1,1) NOT NULL,
	[username] [nvarchar](50) NULL,
	[password] [nvarchar](50) NULL,
	[nickName] [nvarchar](50) NULL,
	[avatar] [nvarchar](250) NULL,
	[email] [nvarchar](100) NULL,
	[emailState] [tinyint] NULL DEFAULT (0),
	[mobile] [nvarchar](20) NULL,
	[mobileState] [tinyint] NULL DEFAULT (0),
	[memberGroupId] [int] NULL DEFAULT (0),
	[departmentId] [int] NULL DEFAULT (0),
	[state] [smallint] NULL DEFAULT (1),
	[logins] [int] NULL DEFAULT (0),
	[regIp] [nvarchar](50) NULL,
	[regDate] [datetime] NULL DEFAULT (getdate()),
	[lastIp] [nvarchar](50) NULL,
	[lastDate] [datetime] NULL,
	[guid] [nvarchar](50) NULL,
 CONSTRAINT [PK_pa_member] PRIMARY KEY CLUSTERED ([id] ASC)
) ON [PRIMARY]
GO
CREATE TABLE [dbo].[pa_member_group](
	[id] [int] IDENTITY(1,1) NOT NULL,
	[name] [nvarchar](50) NULL,
	[remark] [nvarchar](250) NULL,
	[canReg] [tinyint] NULL DEFAULT (0),
	[rank] [int] NULL DEFAULT (0),
	[isDefault] [tinyint] NULL DEFAULT (0),
 CONSTRAINT [PK_pa_member_group] PRIMARY KEY CLUSTERED ([id] ASC)
) ON [PRIMARY]
GO
CREATE TABLE [dbo].[pa_role](
	[id] [int] IDENTITY(1,1) NOT NULL,
	[name] [nvarchar](50) NULL,
	[remark] [nvarchar](250) NULL,
	[roleType] [tinyint] NULL DEFAULT (0),
 CONSTRAINT [PK_pa_role] PRIMARY KEY CLUSTERED ([id] ASC)
) ON [PRIMARY]
GO
CREATE TABLE [dbo].[pa_department](
	[id] [int] IDENTITY(1,1) NOT NULL,
	[parentId] [int] NULL DEFAULT (0),
	[name] [nvarchar](100) NULL,
	[level] [int] NULL DEFAULT (1),
	[isFinal] [tinyint] NULL DEFAULT (1),
	[xuhao] [int] NULL DEFAULT (0),
 CONSTRAINT [PK_pa_department] PRIMARY KEY CLUSTERED ([id] ASC)
) ON [PRIMARY]
GO
CREATE TABLE [dbo].[pa_administrator](
	[id] [int] IDENTITY(1,1) NOT NULL,
	[uid] [int] NULL DEFAULT (0),
	[username] [nvarchar](50) NULL,
	[remark] [nvarchar](250) NULL,
	[isSuperAdmin] [tinyint] NULL DEFAULT (0),
	[defaultSiteId] [int] NULL DEFAULT (0),
	[roleIds] [nvarchar](250) NULL,
	[adminSiteIds] [nvarchar](250) NULL,
	[adminMemberGroupIds] [nvarchar](250) NULL,
 CONSTRAINT [PK_pa_administrator] PRIMARY KEY CLUSTERED ([id] ASC)
) ON [PRIMARY]
GO
CREATE TABLE [dbo].[pa_admin](
	[id] [int] IDENTITY(1,1) NOT NULL,
	[uid] [int] NULL DEFAULT (0),
	[username] [nvarchar](50) NULL,
	[remark] [nvarchar](250) NULL,
	[roleId] [int] NULL DEFAULT (0),
	[siteIds] [nvarchar](250) NULL,
	[memberGroupIds] [nvarchar](250) NULL,
	[defaultSiteId] [int] NULL DEFAULT (0),
 CONSTRAINT [PK_pa_admin] PRIMARY KEY CLUSTERED ([id] ASC)
) ON [PRIMARY]
GO
CREATE TABLE [dbo].[pa_role_permissions](
	[id] [int] IDENTITY(1,1) NOT NULL,
	[roleId] [int] NULL DEFAULT (0),
	[menuIds] [nvarchar](max) NULL,
	[menuItemIds] [nvarchar](max) NULL,
 CONSTRAINT [PK_pa_role_permissions] PRIMARY KEY CLUSTERED ([id] ASC)
) ON [PRIMARY]
GO
CREATE TABLE [dbo].[pa_department_permissions](
	[id] [int] IDENTITY(1,1) NOT NULL,
	[departmentId] [int] NULL DEFAULT (0),
	[menuIds] [nvarchar](max) NULL,
	[menuItemIds] [nvarchar](max) NULL,
 CONSTRAINT [PK_pa_department_permissions] PRIMARY KEY CLUSTERED ([id] ASC)
) ON [PRIMARY]
GO
CREATE TABLE [dbo].[pa_member_group_permissions](
	[id] [int] IDENTITY(1,1) NOT NULL,
	[memberGroupId] [int] NULL DEFAULT (0),
	[menuIds] [nvarchar](max) NULL,
	[menuItemIds] [nvarchar](max) NULL,
 CONSTRAINT [PK_pa_member_group_permissions] PRIMARY KEY CLUSTERED ([id] ASC)
) ON [PRIMARY]
GO
CREATE TABLE [dbo].[pa_permission_menu](
	[id] [int] IDENTITY(1,1) NOT NULL,
	[menuId] [int] NULL DEFAULT (0),
	[roleId] [int] NULL DEFAULT (0),
	[memberGroupId] [int] NULL DEFAULT (0),
 CONSTRAINT [PK_pa_permission_menu] PRIMARY KEY CLUSTERED ([id] ASC)
) ON [PRIMARY]
GO
CREATE TABLE [dbo].[pa_permission_menu_item](
	[id] [int] IDENTITY(1,1) NOT NULL,
	[menuId] [int] NULL DEFAULT (0),
	[menuItemId] [int] NULL DEFAULT (0),
	[roleId] [int] NULL DEFAULT (0),
	[memberGroupId] [int] NULL DEFAULT (0),
 CONSTRAINT [PK_pa_permission_menu_item] PRIMARY KEY CLUSTERED ([id] ASC)
) ON [PRIMARY]
GO
CREATE TABLE [dbo].[pa_permission_information](
	[id] [int] IDENTITY(1,1) NOT NULL,
	[open] [tinyint] NULL DEFAULT (0),
	[departmentId] [int] NULL DEFAULT (0),
	[memberGroupId] [int] NULL DEFAULT (0),
	[uid] [int] NULL DEFAULT (0),
	[infoTableId] [int] NULL DEFAULT (0),
	[canAdd] [tinyint] NULL DEFAULT (0),
	[canEdit] [tinyint] NULL DEFAULT (0),
	[canDelete] [tinyint] NULL DEFAULT (0),
	[canDraft] [tinyint] NULL DEFAULT (0),
	[maxNum] [int] NULL DEFAULT (0),
	[addDefaultState] [int] NULL DEFAULT (0),
	[editDefaultState] [int] NULL DEFAULT (0),
	[columnIds] [nvarchar](max) NULL,
	[canSetState] [tinyint] NULL DEFAULT (0),
	[canPushData] [tinyint] NULL DEFAULT (0),
	[canMultipleSet] [tinyint] NULL DEFAULT (0),
	[canAdminRecycleBin] [tinyint] NULL DEFAULT (0),
	[onlyAdminMyself] [tinyint] NULL DEFAULT (0),
	[canSetSubmitState] [tinyint] NULL DEFAULT (0),
	[exportExcelEnabled] [tinyint] NULL DEFAULT (0),
	[importExcelEnabled] [tinyint] NULL DEFAULT (0),
 CONSTRAINT [PK_pa_permission_information] PRIMARY KEY CLUSTERED ([id] ASC)
) ON [PRIMARY]
GO
CREATE TABLE [dbo].[pa_admin_info_permissions](
	[id] [int] IDENTITY(1,1) NOT NULL,
	[open] [tinyint] NULL DEFAULT (0),
	[uid] [int] NULL DEFAULT (0),
	[tableId] [int] NULL DEFAULT (0),
	[listOnlyMyself] [tinyint] NULL DEFAULT (0),
	[listCanPush] [tinyint] NULL DEFAULT (0),
	[listCanChangeState] [tinyint] NULL DEFAULT (0),
	[listCanPset] [tinyint] NULL DEFAULT (0),
	[canAdd] [tinyint] NULL DEFAULT (0),
	[canEdit] [tinyint] NULL DEFAULT (0),
	[canDelete] [tinyint] NULL DEFAULT (0),
	[addDefaultState] [int] NULL DEFAULT (0),
	[editDefaultState] [int] NULL DEFAULT (0),
	[columnIds] [nvarchar](max) NULL,
 CONSTRAINT [PK_pa_admin_info_permissions] PRIMARY KEY CLUSTERED ([id] ASC)
) ON [PRIMARY]
GO
CREATE TABLE [dbo].[pa_department_info_permissions](
	[id] [int] IDENTITY(1,1) NOT NULL,
	[open] [tinyint] NULL DEFAULT (0),
	[departmentId] [int] NULL DEFAULT (0),
	[tableId] [int] NULL DEFAULT (0),
	[canSetTopProperty] [tinyint] NULL DEFAULT (0),
	[canSetGoodProperty] [tinyint] NULL DEFAULT (0),
	[canSetHotProperty] [tinyint] NULL DEFAULT (0),
	[canAdd] [tinyint] NULL DEFAULT (0),
	[canEdit] [tinyint] NULL DEFAULT (0),
	[canDelete] [tinyint] NULL DEFAULT (0),
	[maxNum] [int] NULL DEFAULT (0),
	[canResubmitCheck] [tinyint] NULL DEFAULT (0),
	[addDefaultState] [int] NULL DEFAULT (0),
	[editDefaultState] [int] NULL DEFAULT (0),
	[columnIds] [nvarchar](max) NULL,
 CONSTRAINT [PK_pa_department_info_permissions] PRIMARY KEY CLUSTERED ([id] ASC)
) ON [PRIMARY]
GO
CREATE TABLE [dbo].[pa_member_group_info_permissions](
	[id] [int] IDENTITY(1,1) NOT NULL,
	[open] [tinyint] NULL DEFAULT (0),
	[memberGroupId] [int] NULL DEFAULT (0),
	[tableId] [int] NULL DEFAULT (0),
	[canSetTopProperty] [tinyint] NULL DEFAULT (0),
	[canSetGoodProperty] [tinyint] NULL DEFAULT (0),
	[canSetHotProperty] [tinyint] NULL DEFAULT (0),
	[canAdd] [tinyint] NULL DEFAULT (0),
	[canEdit] [tinyint] NULL DEFAULT (0),
	[canDelete] [tinyint] NULL DEFAULT (0),
	[maxNum] [int] NULL DEFAULT (0),
	[canResubmitCheck] [tinyint] NULL DEFAULT (0),
	[addDefaultState] [int] NULL DEFAULT (0),
	[editDefaultState] [int] NULL DEFAULT (0),
	[columnIds] [nvarchar](max) NULL,
 CONSTRAINT [PK_pa_member_group_info_permissions] PRIMARY KEY CLUSTERED ([id] ASC)
) ON [PRIMARY]
GO
CREATE TABLE [dbo].[pa_info_subcolumn_set](
	[id] [int] IDENTITY(1,1) NOT NULL,
	[infoTable] [nvarchar](50) NULL,
	[infoTableId] [int] NULL DEFAULT (0),
	[detailId] [int] NULL DEFAULT (0),
	[subColumnId] [int] NULL DEFAULT (0),
	[targetInfoTable] [nvarchar](50) NULL,
	[targetInfoTableId] [int] NULL DEFAULT (0),
	[targetDetailId] [int] NULL DEFAULT (0),
 CONSTRAINT [PK_pa_info_subcolumn_set] PRIMARY KEY CLUSTERED ([id] ASC)
) ON [PRIMARY]
GO
CREATE TABLE [dbo].[pa_logining_user](
	[id] [int] IDENTITY(1,1) NOT NULL,
	[guid] [nvarchar](50) NULL,
	[uid] [int] NULL DEFAULT (0),
	[username] [nvarchar](50) NULL,
	[nickName] [nvarchar](50) NULL,
	[avatar] [nvarchar](250) NULL,
	[email] [nvarchar](100) NULL,
	[mobile] [nvarchar](20) NULL,
	[departmentId] [int] NULL DEFAULT (0),
	[memberGroupId] [int] NULL DEFAULT (0),
	[roleId] [int] NULL DEFAULT (0),
	[roleIds] [nvarchar](250) NULL,
	[isSuperadmin] [tinyint] NULL DEFAULT (0),
	[isAdministrator] [tinyint] NULL DEFAULT (0),
	[thedate] [datetime] NULL DEFAULT (getdate()),
	[updateDate] [datetime] NULL,
	[expireDate] [datetime] NULL,
	[ip] [nvarchar](50) NULL,
	[entryUrl] [nvarchar](500) NULL,
	[browser] [nvarchar](100) NULL,
	[state] [tinyint] NULL DEFAULT (1),
 CONSTRAINT [PK_pa_logining_user] PRIMARY KEY CLUSTERED ([id] ASC)
) ON [PRIMARY]
GO
CREATE TABLE [dbo].[pa_logining_user_event_log](
	[id] [int] IDENTITY(1,1) NOT NULL,
	[uid] [int] NULL DEFAULT (0),
	[fillInformation] [tinyint] NULL DEFAULT (0),
 CONSTRAINT [PK_pa_logining_user_event_log] PRIMARY KEY CLUSTERED ([id] ASC)
) ON [PRIMARY]
GO
CREATE TABLE [dbo].[pa_member_lock](
	[id] [int] IDENTITY(1,1) NOT NULL,
	[username] [nvarchar](50) NULL,
	[ip] [nvarchar](50) NULL,
	[thedate] [datetime] NULL DEFAULT (getdate()),
	[expireDate] [datetime] NULL,
 CONSTRAINT [PK_pa_member_lock] PRIMARY KEY CLUSTERED ([id] ASC)
) ON [PRIMARY]
GO
CREATE TABLE [dbo].[pa_member_login_error_log](
	[id] [int] IDENTITY(1,1) NOT NULL,
	[username] [nvarchar](50) NULL,
	[ip] [nvarchar](50) NULL,
	[thedate] [datetime] NULL DEFAULT (getdate()),
	[brower] [nvarchar](100) NULL,
 CONSTRAINT [PK_pa_member_login_error_log] PRIMARY KEY CLUSTERED ([id] ASC)
) ON [PRIMARY]
GO
CREATE TABLE [dbo].[pa_web_log](
	[id] [int] IDENTITY(1,1) NOT NULL,
	[logType] [int] NULL DEFAULT (0),
	[uid] [int] NULL DEFAULT (0),
	[username] [nvarchar](50) NULL,
	[url] [nvarchar](200) NULL,
	[ip] [nvarchar](50) NULL,
	[message] [nvarchar](500) NULL,
	[thedate] [datetime] NULL DEFAULT (getdate()),
 CONSTRAINT [PK_pa_web_log] PRIMARY KEY CLUSTERED ([id] ASC)
) ON [PRIMARY]
GO
CREATE TABLE [dbo].[pa_admin_menu](
	[id] [int] IDENTITY(1,1) NOT NULL,
	[parentId] [int] NULL DEFAULT (0),
	[level] [int] NULL DEFAULT (1),
	[name] [nvarchar](50) NULL,
	[namespace] [nvarchar](150) NULL,
	[controller] [nvarchar](50) NULL,
	[action] [nvarchar](50) NULL,
	[area] [nvarchar](50) NULL,
	[isFinal] [tinyint] NULL DEFAULT (1),
	[isExpand] [tinyint] NULL DEFAULT (0),
	[state] [tinyint] NULL DEFAULT (1),
	[isSys] [tinyint] NULL DEFAULT (0),
	[target] [nvarchar](20) NULL,
	[pluginName] [nvarchar](50) NULL,
	[sysNode] [nvarchar](50) NULL,
	[viewType] [tinyint] NULL DEFAULT (0),
	[zdyUrl] [nvarchar](250) NULL,
	[xuhao] [int] NULL DEFAULT (0),
	[isDefault] [tinyint] NULL DEFAULT (0),
 CONSTRAINT [PK_pa_admin_menu] PRIMARY KEY CLUSTERED ([id] ASC)
) ON [PRIMARY]
GO
CREATE TABLE [dbo].[pa_admin_menu_item](
	[id] [int] IDENTITY(1,1) NOT NULL,
	[menuId] [int] NULL DEFAULT (0),
	[namespace] [nvarchar](150) NULL,
	[controller] [nvarchar](50) NULL,
	[action] [nvarchar](50) NULL,
	[name] [nvarchar](50) NULL,
	[method] [nvarchar](10) NULL,
	[remark] [nvarchar](250) NULL,
	[category] [nvarchar](50) NULL,
	[isDefault] [tinyint] NULL DEFAULT (0),
 CONSTRAINT [PK_pa_admin_menu_item] PRIMARY KEY CLUSTERED ([id] ASC)
) ON [PRIMARY]
GO
CREATE TABLE [dbo].[pa_member_menu](
	[id] [int] IDENTITY(1,1) NOT NULL,
	[parentId] [int] NULL DEFAULT (0),
	[level] [int] NULL DEFAULT (1),
	[name] [nvarchar](50) NULL,
	[namespace] [nvarchar](150) NULL,
	[controller] [nvarchar](50) NULL,
	[action] [nvarchar](50) NULL,
	[area] [nvarchar](50) NULL,
	[isFinal] [tinyint] NULL DEFAULT (1),
	[isExpand] [tinyint] NULL DEFAULT (0),
	[state] [tinyint] NULL DEFAULT (1),
	[isSys] [tinyint] NULL DEFAULT (0),
	[target] [nvarchar](20) NULL,
	[pluginName] [nvarchar](50) NULL,
	[sysNode] [nvarchar](50) NULL,
	[viewType] [tinyint] NULL DEFAULT (0),
	[zdyUrl] [nvarchar](250) NULL,
	[xuhao] [int] NULL DEFAULT (0),
	[isDefault] [tinyint] NULL DEFAULT (0),
 CONSTRAINT [PK_pa_member_menu] PRIMARY KEY CLUSTERED ([id] ASC)
) ON [PRIMARY]
GO
CREATE TABLE [dbo].[pa_member_menu_item](
	[id] [int] IDENTITY(1,1) NOT NULL,
	[menuId] [int] NULL DEFAULT (0),
	[namespace] [nvarchar](150) NULL,
	[controller] [nvarchar](50) NULL,
	[action] [nvarchar](50) NULL,
	[name] [nvarchar](50) NULL,
	[method] [nvarchar](10) NULL,
	[remark] [nvarchar](250) NULL,
	[category] [nvarchar](50) NULL,
	[isDefault] [tinyint] NULL DEFAULT (0),
 CONSTRAINT [PK_pa_member_menu_item] PRIMARY KEY CLUSTERED ([id] ASC)
) ON [PRIMARY]
GO
CREATE TABLE [dbo].[pa_quick_menu](
	[id] [int] IDENTITY(1,1) NOT NULL,
	[uid] [int] NULL DEFAULT (0),
	[name] [nvarchar](50) NULL,
	[icon] [nvarchar](100) NULL,
	[link] [nvarchar](250) NULL,
	[target] [nvarchar](20) NULL,
	[xuhao] [int] NULL DEFAULT (0),
	[state] [tinyint] NULL DEFAULT (1),
 CONSTRAINT [PK_pa_quick_menu] PRIMARY KEY CLUSTERED ([id] ASC)
) ON [PRIMARY]
GO
CREATE TABLE [dbo].[pa_tag](
	[id] [int] IDENTITY(1,1) NOT NULL,
	[name] [nvarchar](50) NULL,
	[tableId] [int] NULL DEFAULT (0),
	[count] [int] NULL DEFAULT (0),
 CONSTRAINT [PK_pa_tag] PRIMARY KEY CLUSTERED ([id] ASC)
) ON [PRIMARY]
GO
CREATE TABLE [dbo].[pa_tag_data](
	[id] [int] IDENTITY(1,1) NOT NULL,
	[tagId] [int] NULL DEFAULT (0),
	[tableId] [int] NULL DEFAULT (0),
	[tableDataId] [int] NULL DEFAULT (0),
 CONSTRAINT [PK_pa_tag_data] PRIMARY KEY CLUSTERED ([id] ASC)
) ON [PRIMARY]
GO
CREATE TABLE [dbo].[pa_special_data](
	[id] [int] IDENTITY(1,1) NOT NULL,
	[specialId] [int] NULL DEFAULT (0),
	[tableDataId] [int] NULL DEFAULT (0),
 CONSTRAINT [PK_pa_special_data] PRIMARY KEY CLUSTERED ([id] ASC)
) ON [PRIMARY]
GO
CREATE TABLE [dbo].[pa_wait_online_data](
	[id] [int] IDENTITY(1,1) NOT NULL,
	[tableName] [nvarchar](50) NULL,
	[detailId] [int] NULL DEFAULT (0),
	[thedate] [datetime] NULL,
	[hasOperated] [tinyint] NULL DEFAULT (0),
 CONSTRAINT [PK_pa_wait_online_data] PRIMARY KEY CLUSTERED ([id] ASC)
) ON [PRIMARY]
GO
CREATE TABLE [dbo].[pa_wait_expire_data](
	[id] [int] IDENTITY(1,1) NOT NULL,
	[tableName] [nvarchar](50) NULL,
	[detailId] [int] NULL DEFAULT (0),
	[thedate] [datetime] NULL,
	[hasOperated] [tinyint] NULL DEFAULT (0),
 CONSTRAINT [PK_pa_wait_expire_data] PRIMARY KEY CLUSTERED ([id] ASC)
) ON [PRIMARY]
GO
CREATE TABLE [dbo].[pa_httpcache_solution](
	[id] [int] IDENTITY(1,1) NOT NULL,
	[name] [nvarchar](50) NULL,
	[cacheMaxPage] [int] NULL DEFAULT (0),
	[columnCacheMinutes] [int] NULL DEFAULT (0),
	[detailCacheMinutes] [int] NULL DEFAULT (0),
	[nocacheUrlKeywords] [nvarchar](500) NULL,
	[nocacheUrlParams] [nvarchar](500) NULL,
	[varyByDevice] [tinyint] NULL DEFAULT (0),
 CONSTRAINT [PK_pa_httpcache_solution] PRIMARY KEY CLUSTERED ([id] ASC)
) ON [PRIMARY]
GO
CREATE TABLE [dbo].[pa_accessKey](
	[id] [int] IDENTITY(1,1) NOT NULL,
	[accessKeyId] [nvarchar](50) NULL,
	[accessKeySecret] [nvarchar](100) NULL,
	[authorizations] [nvarchar](max) NULL,
 CONSTRAINT [PK_pa_accessKey] PRIMARY KEY CLUSTERED ([id] ASC)
) ON [PRIMARY]
GO
CREATE TABLE [dbo].[pa_block_content](
	[id] [int] IDENTITY(1,1) NOT NULL,
	[blockId] [int] NULL DEFAULT (0),
	[idx] [int] NULL DEFAULT (0),
	[content] [nvarchar](max) NULL,
	[isDataContent] [tinyint] NULL DEFAULT (0),
	[isSetContent] [tinyint] NULL DEFAULT (0),
 CONSTRAINT [PK_pa_block_content] PRIMARY KEY CLUSTERED ([id] ASC)
) ON [PRIMARY]
GO
INSERT INTO [pa_admin_menu]([parentId],[level],[name],[namespace],[controller],[action],[area],[isFinal],[isExpand],[state],[isSys],[target],[pluginName],[sysNode],[viewType],[zdyUrl],[xuhao],[isDefault]) VALUES(0,1,N'网站管理',N'',N'',N'',N'',0,1,1,1,N'',N'',N'',0,N'',1,0);
INSERT INTO [pa_admin_menu]([parentId],[level],[name],[namespace],[controller],[action],[area],[isFinal],[isExpand],[state],[isSys],[target],[pluginName],[sysNode],[viewType],[zdyUrl],[xuhao],[isDefault]) VALUES(1,2,N'站点设置',N'ValsaLia.Web.Areas.Admin.Controllers',N'SiteSet',N'Index',N'Admin',1,0,1,1,N'',N'',N'',0,N'',1,0);
INSERT INTO [pa_admin_menu]([parentId],[level],[name],[namespace],[controller],[action],[area],[isFinal],[isExpand],[state],[isSys],[target],[pluginName],[sysNode],[viewType],[zdyUrl],[xuhao],[isDefault]) VALUES(1,2,N'栏目管理',N'ValsaLia.Web.Areas.Admin.Controllers',N'Column',N'Index',N'Admin',1,0,1,1,N'',N'',N'',0,N'',2,0);
INSERT INTO [pa_admin_menu]([parentId],[level],[name],[namespace],[controller],[action],[area],[isFinal],[isExpand],[state],[isSys],[target],[pluginName],[sysNode],[viewType],[zdyUrl],[xuhao],[isDefault]) VALUES(1,2,N'标签管理',N'ValsaLia.Web.Areas.Admin.Controllers',N'Tag',N'Index',N'Admin',1,0,1,1,N'',N'',N'',0,N'',3,0);
INSERT INTO [pa_admin_menu]([parentId],[level],[name],[namespace],[controller],[action],[area],[isFinal],[isExpand],[state],[isSys],[target],[pluginName],[sysNode],[viewType],[zdyUrl],[xuhao],[isDefault]) VALUES(1,2,N'自定义路由',N'ValsaLia.Web.Areas.Admin.Controllers',N'CustomRoute',N'Index',N'Admin',1,0,1,1,N'',N'',N'',0,N'',4,0);
INSERT INTO [pa_admin_menu]([parentId],[level],[name],[namespace],[controller],[action],[area],[isFinal],[isExpand],[state],[isSys],[target],[pluginName],[sysNode],[viewType],[zdyUrl],[xuhao],[isDefault]) VALUES(0,1,N'内容模型',N'',N'',N'',N'',0,1,1,1,N'',N'',N'',0,N'',2,0);
INSERT INTO [pa_admin_menu]([parentId],[level],[name],[namespace],[controller],[action],[area],[isFinal],[isExpand],[state],[isSys],[target],[pluginName],[sysNode],[viewType],[zdyUrl],[xuhao],[isDefault]) VALUES(6,2,N'信息表',N'ValsaLia.Web.Areas.Admin.Controllers',N'InfoTable',N'Index',N'Admin',1,0,1,1,N'',N'',N'',0,N'',1,0);
INSERT INTO [pa_admin_menu]([parentId],[level],[name],[namespace],[controller],[action],[area],[isFinal],[isExpand],[state],[isSys],[target],[pluginName],[sysNode],[viewType],[zdyUrl],[xuhao],[isDefault]) VALUES(6,2,N'分类表',N'ValsaLia.Web.Areas.Admin.Controllers',N'CategoryTable',N'Index',N'Admin',1,0,1,1,N'',N'',N'',0,N'',2,0);
INSERT INTO [pa_admin_menu]([parentId],[level],[name],[namespace],[controller],[action],[area],[isFinal],[isExpand],[state],[isSys],[target],[pluginName],[sysNode],[viewType],[zdyUrl],[xuhao],[isDefault]) VALUES(6,2,N'附属表',N'ValsaLia.Web.Areas.Admin.Controllers',N'SubTable',N'Index',N'Admin',1,0,1,1,N'',N'',N'',0,N'',3,0);
INSERT INTO [pa_admin_menu]([parentId],[level],[name],[namespace],[controller],[action],[area],[isFinal],[isExpand],[state],[isSys],[target],[pluginName],[sysNode],[viewType],[zdyUrl],[xuhao],[isDefault]) VALUES(6,2,N'附件表',N'ValsaLia.Web.Areas.Admin.Controllers',N'AttachmentTable',N'Index',N'Admin',1,0,1,1,N'',N'',N'',0,N'',4,0);
INSERT INTO [pa_admin_menu]([parentId],[level],[name],[namespace],[controller],[action],[area],[isFinal],[isExpand],[state],[isSys],[target],[pluginName],[sysNode],[viewType],[zdyUrl],[xuhao],[isDefault]) VALUES(6,2,N'系统表',N'ValsaLia.Web.Areas.Admin.Controllers',N'Entities',N'Index',N'Admin',1,0,1,1,N'',N'',N'',0,N'',5,0);
INSERT INTO [pa_admin_menu]([parentId],[level],[name],[namespace],[controller],[action],[area],[isFinal],[isExpand],[state],[isSys],[target],[pluginName],[sysNode],[viewType],[zdyUrl],[xuhao],[isDefault]) VALUES(0,1,N'用户管理',N'',N'',N'',N'',0,1,1,1,N'',N'',N'',0,N'',3,0);
INSERT INTO [pa_admin_menu]([parentId],[level],[name],[namespace],[controller],[action],[area],[isFinal],[isExpand],[state],[isSys],[target],[pluginName],[sysNode],[viewType],[zdyUrl],[xuhao],[isDefault]) VALUES(12,2,N'会员组',N'ValsaLia.Web.Areas.Admin.Controllers',N'MemberGroup',N'Index',N'Admin',1,0,1,1,N'',N'',N'',0,N'',1,0);
INSERT INTO [pa_admin_menu]([parentId],[level],[name],[namespace],[controller],[action],[area],[isFinal],[isExpand],[state],[isSys],[target],[pluginName],[sysNode],[viewType],[zdyUrl],[xuhao],[isDefault]) VALUES(12,2,N'部门管理',N'ValsaLia.Web.Areas.Admin.Controllers',N'Department',N'Index',N'Admin',1,0,1,1,N'',N'',N'',0,N'',2,0);
INSERT INTO [pa_admin_menu]([parentId],[level],[name],[namespace],[controller],[action],[area],[isFinal],[isExpand],[state],[isSys],[target],[pluginName],[sysNode],[viewType],[zdyUrl],[xuhao],[isDefault]) VALUES(12,2,N'管理员',N'ValsaLia.Web.Areas.Admin.Controllers',N'Administrator',N'Index',N'Admin',1,0,1,1,N'',N'',N'',0,N'',3,0);
INSERT INTO [pa_admin_menu]([parentId],[level],[name],[namespace],[controller],[action],[area],[isFinal],[isExpand],[state],[isSys],[target],[pluginName],[sysNode],[viewType],[zdyUrl],[xuhao],[isDefault]) VALUES(12,2,N'后台用户',N'ValsaLia.Web.Areas.Admin.Controllers',N'Admin',N'Index',N'Admin',1,0,1,1,N'',N'',N'',0,N'',4,0);
INSERT INTO [pa_admin_menu]([parentId],[level],[name],[namespace],[controller],[action],[area],[isFinal],[isExpand],[state],[isSys],[target],[pluginName],[sysNode],[viewType],[zdyUrl],[xuhao],[isDefault]) VALUES(12,2,N'在线用户',N'ValsaLia.Web.Areas.Admin.Controllers',N'LoginingUser',N'Index',N'Admin',1,0,1,1,N'',N'',N'',0,N'',5,0);
INSERT INTO [pa_admin_menu]([parentId],[level],[name],[namespace],[controller],[action],[area],[isFinal],[isExpand],[state],[isSys],[target],[pluginName],[sysNode],[viewType],[zdyUrl],[xuhao],[isDefault]) VALUES(12,2,N'锁定用户',N'ValsaLia.Web.Areas.Admin.Controllers',N'MemberLock',N'Index',N'Admin',1,0,1,1,N'',N'',N'',0,N'',6,0);
INSERT INTO [pa_admin_menu]([parentId],[level],[name],[namespace],[controller],[action],[area],[isFinal],[isExpand],[state],[isSys],[target],[pluginName],[sysNode],[viewType],[zdyUrl],[xuhao],[isDefault]) VALUES(12,2,N'会员设置',N'ValsaLia.Web.Areas.Admin.Controllers',N'MemberSet',N'Index',N'Admin',1,0,1,1,N'',N'',N'',0,N'',7,0);
INSERT INTO [pa_admin_menu]([parentId],[level],[name],[namespace],[controller],[action],[area],[isFinal],[isExpand],[state],[isSys],[target],[pluginName],[sysNode],[viewType],[zdyUrl],[xuhao],[isDefault]) VALUES(0,1,N'系统设置',N'',N'',N'',N'',0,1,1,1,N'',N'',N'',0,N'',4,0);
INSERT INTO [pa_admin_menu]([parentId],[level],[name],[namespace],[controller],[action],[area],[isFinal],[isExpand],[state],[isSys],[target],[pluginName],[sysNode],[viewType],[zdyUrl],[xuhao],[isDefault]) VALUES(20,2,N'系统参数',N'ValsaLia.Web.Areas.Admin.Controllers',N'SysSet',N'Index',N'Admin',1,0,1,1,N'',N'',N'',0,N'',1,0);
INSERT INTO [pa_admin_menu]([parentId],[level],[name],[namespace],[controller],[action],[area],[isFinal],[isExpand],[state],[isSys],[target],[pluginName],[sysNode],[viewType],[zdyUrl],[xuhao],[isDefault]) VALUES(20,2,N'后台菜单',N'ValsaLia.Web.Areas.Admin.Controllers',N'AdminMenu',N'Index',N'Admin',1,0,1,1,N'',N'',N'',0,N'',2,0);
INSERT INTO [pa_admin_menu]([parentId],[level],[name],[namespace],[controller],[action],[area],[isFinal],[isExpand],[state],[isSys],[target],[pluginName],[sysNode],[viewType],[zdyUrl],[xuhao],[isDefault]) VALUES(20,2,N'缓存方案',N'ValsaLia.Web.Areas.Admin.Controllers',N'HttpCacheSolution',N'Index',N'Admin',1,0,1,1,N'',N'',N'',0,N'',3,0);
INSERT INTO [pa_admin_menu]([parentId],[level],[name],[namespace],[controller],[action],[area],[isFinal],[isExpand],[state],[isSys],[target],[pluginName],[sysNode],[viewType],[zdyUrl],[xuhao],[isDefault]) VALUES(20,2,N'访问密钥',N'ValsaLia.Web.Areas.Admin.Controllers',N'AccessKey',N'Index',N'Admin',1,0,1,1,N'',N'',N'',0,N'',4,0);
INSERT INTO [pa_admin_menu]([parentId],[level],[name],[namespace],[controller],[action],[area],[isFinal],[isExpand],[state],[isSys],[target],[pluginName],[sysNode],[viewType],[zdyUrl],[xuhao],[isDefault]) VALUES(20,2,N'接口管理',N'ValsaLia.Web.Areas.Admin.Controllers',N'WebApiAdmin',N'Index',N'Admin',1,0,1,1,N'',N'',N'',0,N'',5,0);
INSERT INTO [pa_admin_menu]([parentId],[level],[name],[namespace],[controller],[action],[area],[isFinal],[isExpand],[state],[isSys],[target],[pluginName],[sysNode],[viewType],[zdyUrl],[xuhao],[isDefault]) VALUES(0,1,N'工具',N'',N'',N'',N'',0,1,1,1,N'',N'',N'',0,N'',5,0);
INSERT INTO [pa_admin_menu]([parentId],[level],[name],[namespace],[controller],[action],[area],[isFinal],[isExpand],[state],[isSys],[target],[pluginName],[sysNode],[viewType],[zdyUrl],[xuhao],[isDefault]) VALUES(26,2,N'操作日志',N'ValsaLia.Web.Areas.Admin.Controllers',N'WebLog',N'Index',N'Admin',1,0,1,1,N'',N'',N'',0,N'',1,0);
INSERT INTO [pa_admin_menu]([parentId],[level],[name],[namespace],[controller],[action],[area],[isFinal],[isExpand],[state],[isSys],[target],[pluginName],[sysNode],[viewType],[zdyUrl],[xuhao],[isDefault]) VALUES(26,2,N'快捷菜单',N'ValsaLia.Web.Areas.Admin.Controllers',N'QuickMenu',N'Index',N'Admin',1,0,1,1,N'',N'',N'',0,N'',2,0);
INSERT INTO [pa_admin_menu]([parentId],[level],[name],[namespace],[controller],[action],[area],[isFinal],[isExpand],[state],[isSys],[target],[pluginName],[sysNode],[viewType],[zdyUrl],[xuhao],[isDefault]) VALUES(26,2,N'附件管理',N'ValsaLia.Web.Areas.Admin.Controllers',N'Attachments',N'Index',N'Admin',1,0,1,1,N'',N'',N'',0,N'',3,0);
INSERT INTO [pa_admin_menu]([parentId],[level],[name],[namespace],[controller],[action],[area],[isFinal],[isExpand],[state],[isSys],[target],[pluginName],[sysNode],[viewType],[zdyUrl],[xuhao],[isDefault]) VALUES(26,2,N'缓存管理',N'ValsaLia.Web.Areas.Admin.Controllers',N'CacheManager',N'Index',N'Admin',1,0,1,1,N'',N'',N'',0,N'',4,0);
INSERT INTO [pa_admin_menu]([parentId],[level],[name],[namespace],[controller],[action],[area],[isFinal],[isExpand],[state],[isSys],[target],[pluginName],[sysNode],[viewType],[zdyUrl],[xuhao],[isDefault]) VALUES(26,2,N'数据库管理',N'ValsaLia.Web.Areas.Admin.Controllers',N'DbManager',N'Index',N'Admin',1,0,1,1,N'',N'',N'',0,N'',5,0);
INSERT INTO [pa_admin_menu]([parentId],[level],[name],[namespace],[controller],[action],[area],[isFinal],[isExpand],[state],[isSys],[target],[pluginName],[sysNode],[viewType],[zdyUrl],[xuhao],[isDefault]) VALUES(26,2,N'模板安装',N'ValsaLia.Web.Areas.Admin.Controllers',N'FileManager',N'TemplateInstall',N'Admin',1,0,1,1,N'',N'',N'',0,N'',6,0);
INSERT INTO [pa_admin_menu]([parentId],[level],[name],[namespace],[controller],[action],[area],[isFinal],[isExpand],[state],[isSys],[target],[pluginName],[sysNode],[viewType],[zdyUrl],[xuhao],[isDefault]) VALUES(26,2,N'在线升级',N'ValsaLia.Web.Areas.Admin.Controllers',N'OnlineUpgrade',N'Index',N'Admin',1,0,1,1,N'',N'',N'',0,N'',7,0);
INSERT INTO [pa_admin_menu]([parentId],[level],[name],[namespace],[controller],[action],[area],[isFinal],[isExpand],[state],[isSys],[target],[pluginName],[sysNode],[viewType],[zdyUrl],[xuhao],[isDefault]) VALUES(0,1,N'应用',N'',N'',N'',N'',0,1,1,1,N'',N'',N'appAdminNode',0,N'',6,0);
INSERT INTO [pa_admin_menu]([parentId],[level],[name],[namespace],[controller],[action],[area],[isFinal],[isExpand],[state],[isSys],[target],[pluginName],[sysNode],[viewType],[zdyUrl],[xuhao],[isDefault]) VALUES(34,2,N'应用市场',N'ValsaLia.Web.Areas.Admin.Controllers',N'AppMarket',N'Index',N'Admin',1,0,1,1,N'',N'',N'',0,N'',1,0);
INSERT INTO [pa_admin_menu]([parentId],[level],[name],[namespace],[controller],[action],[area],[isFinal],[isExpand],[state],[isSys],[target],[pluginName],[sysNode],[viewType],[zdyUrl],[xuhao],[isDefault]) VALUES(34,2,N'安装应用',N'ValsaLia.Web.Areas.Admin.Controllers',N'PluginInstall',N'Index',N'Admin',1,0,1,1,N'',N'',N'',0,N'',2,0);
INSERT INTO [pa_admin_menu]([parentId],[level],[name],[namespace],[controller],[action],[area],[isFinal],[isExpand],[state],[isSys],[target],[pluginName],[sysNode],[viewType],[zdyUrl],[xuhao],[isDefault]) VALUES(34,2,N'应用升级',N'ValsaLia.Web.Areas.Admin.Controllers',N'PluginUpgrade',N'Index',N'Admin',1,0,1,1,N'',N'',N'',0,N'',3,0);
INSERT INTO [pa_admin_menu]([parentId],[level],[name],[namespace],[controller],[action],[area],[isFinal],[isExpand],[state],[isSys],[target],[pluginName],[sysNode],[viewType],[zdyUrl],[xuhao],[isDefault]) VALUES(34,2,N'我的应用',N'',N'',N'',N'',0,1,1,1,N'',N'',N'myAppNode',0,N'',4,0);
INSERT INTO [pa_admin_menu]([parentId],[level],[name],[namespace],[controller],[action],[area],[isFinal],[isExpand],[state],[isSys],[target],[pluginName],[sysNode],[viewType],[zdyUrl],[xuhao],[isDefault]) VALUES(12,2,N'角色管理',N'ValsaLia.Web.Areas.Admin.Controllers',N'Role',N'Index',N'Admin',1,0,1,1,N'',N'',N'',0,N'',8,0);
INSERT INTO [pa_admin_menu]([parentId],[level],[name],[namespace],[controller],[action],[area],[isFinal],[isExpand],[state],[isSys],[target],[pluginName],[sysNode],[viewType],[zdyUrl],[xuhao],[isDefault]) VALUES(12,2,N'会员管理',N'ValsaLia.Web.Areas.Admin.Controllers',N'Member',N'Index',N'Admin',1,0,1,1,N'',N'',N'',0,N'',9,0);
INSERT INTO [pa_admin_menu]([parentId],[level],[name],[namespace],[controller],[action],[area],[isFinal],[isExpand],[state],[isSys],[target],[pluginName],[sysNode],[viewType],[zdyUrl],[xuhao],[isDefault]) VALUES(34,2,N'已安装应用',N'ValsaLia.Web.Areas.Admin.Controllers',N'PluginAdmin',N'Index',N'Admin',1,0,1,1,N'',N'',N'',0,N'',5,0);
INSERT INTO [pa_admin_menu]([parentId],[level],[name],[namespace],[controller],[action],[area],[isFinal],[isExpand],[state],[isSys],[target],[pluginName],[sysNode],[viewType],[zdyUrl],[xuhao],[isDefault]) VALUES(1,2,N'模板管理',N'ValsaLia.Web.Areas.Admin.Controllers',N'TemplateManager',N'Index',N'Admin',1,0,1,1,N'',N'',N'',0,N'',5,0);
INSERT INTO [pa_admin_menu]([parentId],[level],[name],[namespace],[controller],[action],[area],[isFinal],[isExpand],[state],[isSys],[target],[pluginName],[sysNode],[viewType],[zdyUrl],[xuhao],[isDefault]) VALUES(26,2,N'文件管理',N'ValsaLia.Web.Areas.Admin.Controllers',N'FileManager',N'Index',N'Admin',1,0,1,1,N'',N'',N'',0,N'',8,0);
GO
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(2,N'ValsaLia.Web.Areas.Admin.Controllers',N'SiteSet',N'Index',N'查看',N'GET',N'',N'站点',1);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(2,N'ValsaLia.Web.Areas.Admin.Controllers',N'SiteSet',N'Edit',N'保存',N'POST',N'',N'站点',0);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(3,N'ValsaLia.Web.Areas.Admin.Controllers',N'Column',N'Index',N'查看',N'GET',N'',N'栏目',1);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(3,N'ValsaLia.Web.Areas.Admin.Controllers',N'Column',N'Add',N'添加',N'GET',N'',N'栏目',0);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(3,N'ValsaLia.Web.Areas.Admin.Controllers',N'Column',N'Add',N'添加保存',N'POST',N'',N'栏目',0);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(3,N'ValsaLia.Web.Areas.Admin.Controllers',N'Column',N'Edit',N'修改',N'GET',N'',N'栏目',0);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(3,N'ValsaLia.Web.Areas.Admin.Controllers',N'Column',N'Edit',N'修改保存',N'POST',N'',N'栏目',0);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(3,N'ValsaLia.Web.Areas.Admin.Controllers',N'Column',N'Delete',N'删除',N'POST',N'',N'栏目',0);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(3,N'ValsaLia.Web.Areas.Admin.Controllers',N'Column',N'ColumnAdd',N'添加栏目',N'POST',N'',N'栏目',0);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(3,N'ValsaLia.Web.Areas.Admin.Controllers',N'Column',N'ColumnEdit',N'修改栏目',N'POST',N'',N'栏目',0);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(3,N'ValsaLia.Web.Areas.Admin.Controllers',N'Column',N'ContentSet',N'内容设置',N'GET',N'',N'栏目',0);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(3,N'ValsaLia.Web.Areas.Admin.Controllers',N'Column',N'ContentSet',N'内容设置保存',N'POST',N'',N'栏目',0);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(3,N'ValsaLia.Web.Areas.Admin.Controllers',N'Column',N'SetMultiple',N'批量设置',N'GET',N'',N'栏目',0);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(3,N'ValsaLia.Web.Areas.Admin.Controllers',N'Column',N'SetMultiple',N'批量设置保存',N'POST',N'',N'栏目',0);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(3,N'ValsaLia.Web.Areas.Admin.Controllers',N'Column',N'clearRelativeInvalidate',N'清理无效数据',N'POST',N'',N'栏目',0);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(4,N'ValsaLia.Web.Areas.Admin.Controllers',N'Tag',N'Index',N'查看',N'GET',N'',N'标签',1);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(4,N'ValsaLia.Web.Areas.Admin.Controllers',N'Tag',N'Add',N'添加',N'GET',N'',N'标签',0);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(4,N'ValsaLia.Web.Areas.Admin.Controllers',N'Tag',N'Add',N'添加保存',N'POST',N'',N'标签',0);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(4,N'ValsaLia.Web.Areas.Admin.Controllers',N'Tag',N'Edit',N'修改',N'GET',N'',N'标签',0);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(4,N'ValsaLia.Web.Areas.Admin.Controllers',N'Tag',N'Edit',N'修改保存',N'POST',N'',N'标签',0);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(4,N'ValsaLia.Web.Areas.Admin.Controllers',N'Tag',N'Delete',N'删除',N'POST',N'',N'标签',0);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(4,N'ValsaLia.Web.Areas.Admin.Controllers',N'Tag',N'CountTagData',N'统计',N'POST',N'',N'标签',0);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(5,N'ValsaLia.Web.Areas.Admin.Controllers',N'CustomRoute',N'Index',N'查看',N'GET',N'',N'路由',1);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(5,N'ValsaLia.Web.Areas.Admin.Controllers',N'CustomRoute',N'Add',N'添加',N'GET',N'',N'路由',0);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(5,N'ValsaLia.Web.Areas.Admin.Controllers',N'CustomRoute',N'Add',N'添加保存',N'POST',N'',N'路由',0);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(5,N'ValsaLia.Web.Areas.Admin.Controllers',N'CustomRoute',N'Edit',N'修改',N'GET',N'',N'路由',0);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(5,N'ValsaLia.Web.Areas.Admin.Controllers',N'CustomRoute',N'Edit',N'修改保存',N'POST',N'',N'路由',0);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(5,N'ValsaLia.Web.Areas.Admin.Controllers',N'CustomRoute',N'Delete',N'删除',N'POST',N'',N'路由',0);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(5,N'ValsaLia.Web.Areas.Admin.Controllers',N'CustomRouteCategory',N'Index',N'查看',N'GET',N'',N'路由分类',1);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(5,N'ValsaLia.Web.Areas.Admin.Controllers',N'CustomRouteCategory',N'Add',N'添加',N'GET',N'',N'路由分类',0);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(5,N'ValsaLia.Web.Areas.Admin.Controllers',N'CustomRouteCategory',N'Add',N'添加保存',N'POST',N'',N'路由分类',0);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(5,N'ValsaLia.Web.Areas.Admin.Controllers',N'CustomRouteCategory',N'Edit',N'修改',N'GET',N'',N'路由分类',0);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(5,N'ValsaLia.Web.Areas.Admin.Controllers',N'CustomRouteCategory',N'Edit',N'修改保存',N'POST',N'',N'路由分类',0);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(5,N'ValsaLia.Web.Areas.Admin.Controllers',N'CustomRouteCategory',N'Delete',N'删除',N'POST',N'',N'路由分类',0);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(7,N'ValsaLia.Web.Areas.Admin.Controllers',N'InfoTable',N'Index',N'查看',N'GET',N'',N'信息表',1);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(7,N'ValsaLia.Web.Areas.Admin.Controllers',N'InfoTable',N'Add',N'添加',N'GET',N'',N'信息表',0);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(7,N'ValsaLia.Web.Areas.Admin.Controllers',N'InfoTable',N'Add',N'添加保存',N'POST',N'',N'信息表',0);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(7,N'ValsaLia.Web.Areas.Admin.Controllers',N'InfoTable',N'Edit',N'修改',N'GET',N'',N'信息表',0);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(7,N'ValsaLia.Web.Areas.Admin.Controllers',N'InfoTable',N'Edit',N'修改保存',N'POST',N'',N'信息表',0);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(7,N'ValsaLia.Web.Areas.Admin.Controllers',N'InfoTable',N'Delete',N'删除',N'POST',N'',N'信息表',0);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(7,N'ValsaLia.Web.Areas.Admin.Controllers',N'InfoTable',N'Copy',N'复制',N'GET',N'',N'信息表',0);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(7,N'ValsaLia.Web.Areas.Admin.Controllers',N'InfoTable',N'Copy',N'复制保存',N'POST',N'',N'信息表',0);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(7,N'ValsaLia.Web.Areas.Admin.Controllers',N'InfoTable',N'FormHtml',N'表单代码',N'GET',N'',N'信息表',0);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(7,N'ValsaLia.Web.Areas.Admin.Controllers',N'InfoTable',N'ClearInvalidData',N'清理无效数据',N'POST',N'',N'信息表',0);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(7,N'ValsaLia.Web.Areas.Admin.Controllers',N'Field',N'Index',N'查看',N'GET',N'',N'字段',1);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(7,N'ValsaLia.Web.Areas.Admin.Controllers',N'Field',N'Add',N'添加',N'GET',N'',N'字段',0);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(7,N'ValsaLia.Web.Areas.Admin.Controllers',N'Field',N'Add',N'添加保存',N'POST',N'',N'字段',0);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(7,N'ValsaLia.Web.Areas.Admin.Controllers',N'Field',N'Edit',N'修改',N'GET',N'',N'字段',0);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(7,N'ValsaLia.Web.Areas.Admin.Controllers',N'Field',N'Edit',N'修改保存',N'POST',N'',N'字段',0);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(7,N'ValsaLia.Web.Areas.Admin.Controllers',N'Field',N'Delete',N'删除',N'POST',N'',N'字段',0);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(7,N'ValsaLia.Web.Areas.Admin.Controllers',N'Field',N'UpdateItem',N'修改属性',N'POST',N'',N'字段',0);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(8,N'ValsaLia.Web.Areas.Admin.Controllers',N'CategoryTable',N'Index',N'查看',N'GET',N'',N'分类表',1);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(8,N'ValsaLia.Web.Areas.Admin.Controllers',N'CategoryTable',N'Add',N'添加',N'GET',N'',N'分类表',0);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(8,N'ValsaLia.Web.Areas.Admin.Controllers',N'CategoryTable',N'Add',N'添加保存',N'POST',N'',N'分类表',0);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(8,N'ValsaLia.Web.Areas.Admin.Controllers',N'CategoryTable',N'Edit',N'修改',N'GET',N'',N'分类表',0);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(8,N'ValsaLia.Web.Areas.Admin.Controllers',N'CategoryTable',N'Edit',N'修改保存',N'POST',N'',N'分类表',0);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(8,N'ValsaLia.Web.Areas.Admin.Controllers',N'CategoryTable',N'Delete',N'删除',N'POST',N'',N'分类表',0);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(8,N'ValsaLia.Web.Areas.Admin.Controllers',N'CategoryDataAdmin',N'Index',N'查看',N'GET',N'',N'分类数据',1);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(8,N'ValsaLia.Web.Areas.Admin.Controllers',N'CategoryDataAdmin',N'Add',N'添加',N'GET',N'',N'分类数据',0);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(8,N'ValsaLia.Web.Areas.Admin.Controllers',N'CategoryDataAdmin',N'Add',N'添加保存',N'POST',N'',N'分类数据',0);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(8,N'ValsaLia.Web.Areas.Admin.Controllers',N'CategoryDataAdmin',N'Edit',N'修改',N'GET',N'',N'分类数据',0);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(8,N'ValsaLia.Web.Areas.Admin.Controllers',N'CategoryDataAdmin',N'Edit',N'修改保存',N'POST',N'',N'分类数据',0);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(8,N'ValsaLia.Web.Areas.Admin.Controllers',N'CategoryDataAdmin',N'Delete',N'删除',N'POST',N'',N'分类数据',0);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(9,N'ValsaLia.Web.Areas.Admin.Controllers',N'SubTable',N'Index',N'查看',N'GET',N'',N'附属表',1);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(9,N'ValsaLia.Web.Areas.Admin.Controllers',N'SubTable',N'Edit',N'修改',N'GET',N'',N'附属表',0);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(9,N'ValsaLia.Web.Areas.Admin.Controllers',N'SubTable',N'Edit',N'修改保存',N'POST',N'',N'附属表',0);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(9,N'ValsaLia.Web.Areas.Admin.Controllers',N'SubTable',N'Delete',N'删除',N'POST',N'',N'附属表',0);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(9,N'ValsaLia.Web.Areas.Admin.Controllers',N'SubTable',N'FormHtml',N'表单代码',N'GET',N'',N'附属表',0);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(9,N'ValsaLia.Web.Areas.Admin.Controllers',N'SubTable',N'ClearAllInvalid',N'清理无效表',N'POST',N'',N'附属表',0);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(9,N'ValsaLia.Web.Areas.Admin.Controllers',N'SubTableDataAdmin',N'Index',N'查看',N'GET',N'',N'附属表数据',1);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(9,N'ValsaLia.Web.Areas.Admin.Controllers',N'SubTableDataAdmin',N'Add',N'添加',N'GET',N'',N'附属表数据',0);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(9,N'ValsaLia.Web.Areas.Admin.Controllers',N'SubTableDataAdmin',N'Add',N'添加保存',N'POST',N'',N'附属表数据',0);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(9,N'ValsaLia.Web.Areas.Admin.Controllers',N'SubTableDataAdmin',N'Edit',N'修改',N'GET',N'',N'附属表数据',0);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(9,N'ValsaLia.Web.Areas.Admin.Controllers',N'SubTableDataAdmin',N'Edit',N'修改保存',N'POST',N'',N'附属表数据',0);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(9,N'ValsaLia.Web.Areas.Admin.Controllers',N'SubTableDataAdmin',N'Delete',N'删除',N'POST',N'',N'附属表数据',0);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(9,N'ValsaLia.Web.Areas.Admin.Controllers',N'SubTableDataAdmin',N'ClearInvalidData',N'清理无效数据',N'POST',N'',N'附属表数据',0);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(10,N'ValsaLia.Web.Areas.Admin.Controllers',N'AttachmentTable',N'Index',N'查看',N'GET',N'',N'附件表',1);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(10,N'ValsaLia.Web.Areas.Admin.Controllers',N'AttachmentTable',N'Add',N'添加',N'GET',N'',N'附件表',0);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(10,N'ValsaLia.Web.Areas.Admin.Controllers',N'AttachmentTable',N'Add',N'添加保存',N'POST',N'',N'附件表',0);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(10,N'ValsaLia.Web.Areas.Admin.Controllers',N'AttachmentTable',N'Edit',N'修改',N'GET',N'',N'附件表',0);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(10,N'ValsaLia.Web.Areas.Admin.Controllers',N'AttachmentTable',N'Edit',N'修改保存',N'POST',N'',N'附件表',0);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(10,N'ValsaLia.Web.Areas.Admin.Controllers',N'AttachmentTable',N'Delete',N'删除',N'POST',N'',N'附件表',0);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(10,N'ValsaLia.Web.Areas.Admin.Controllers',N'AttachmentTable',N'ClearAllInvalid',N'清理无效表',N'POST',N'',N'附件表',0);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(10,N'ValsaLia.Web.Areas.Admin.Controllers',N'AttachmentDataAdmin',N'Index',N'查看',N'GET',N'',N'附件数据',1);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(10,N'ValsaLia.Web.Areas.Admin.Controllers',N'AttachmentDataAdmin',N'Delete',N'删除',N'POST',N'',N'附件数据',0);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(10,N'ValsaLia.Web.Areas.Admin.Controllers',N'AttachmentDataAdmin',N'ClearInvalidData',N'清理无效数据',N'POST',N'',N'附件数据',0);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(11,N'ValsaLia.Web.Areas.Admin.Controllers',N'Entities',N'Index',N'查看',N'GET',N'',N'系统表',1);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(11,N'ValsaLia.Web.Areas.Admin.Controllers',N'Entities',N'Add',N'添加',N'GET',N'',N'系统表',0);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(11,N'ValsaLia.Web.Areas.Admin.Controllers',N'Entities',N'Add',N'添加保存',N'POST',N'',N'系统表',0);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(11,N'ValsaLia.Web.Areas.Admin.Controllers',N'Entities',N'Edit',N'修改',N'GET',N'',N'系统表',0);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(11,N'ValsaLia.Web.Areas.Admin.Controllers',N'Entities',N'Edit',N'修改保存',N'POST',N'',N'系统表',0);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(11,N'ValsaLia.Web.Areas.Admin.Controllers',N'Entities',N'Delete',N'删除',N'POST',N'',N'系统表',0);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(11,N'ValsaLia.Web.Areas.Admin.Controllers',N'Entities',N'Set',N'字段设置',N'GET',N'',N'系统表',0);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(11,N'ValsaLia.Web.Areas.Admin.Controllers',N'Entities',N'UpdateConfig',N'字段设置保存',N'POST',N'',N'系统表',0);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(11,N'ValsaLia.Web.Areas.Admin.Controllers',N'EntitiesTable',N'Index',N'查看',N'GET',N'',N'系统表字段',1);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(11,N'ValsaLia.Web.Areas.Admin.Controllers',N'EntitiesTable',N'Add',N'添加',N'GET',N'',N'系统表字段',0);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(11,N'ValsaLia.Web.Areas.Admin.Controllers',N'EntitiesTable',N'Add',N'添加保存',N'POST',N'',N'系统表字段',0);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(11,N'ValsaLia.Web.Areas.Admin.Controllers',N'EntitiesTable',N'Edit',N'修改',N'GET',N'',N'系统表字段',0);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(11,N'ValsaLia.Web.Areas.Admin.Controllers',N'EntitiesTable',N'Edit',N'修改保存',N'POST',N'',N'系统表字段',0);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(11,N'ValsaLia.Web.Areas.Admin.Controllers',N'EntitiesTable',N'Delete',N'删除',N'POST',N'',N'系统表字段',0);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(11,N'ValsaLia.Web.Areas.Admin.Controllers',N'EntitiesTable',N'Set',N'字段设置',N'GET',N'',N'系统表字段',0);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(11,N'ValsaLia.Web.Areas.Admin.Controllers',N'EntitiesTable',N'UpdateConfig',N'字段设置保存',N'POST',N'',N'系统表字段',0);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(13,N'ValsaLia.Web.Areas.Admin.Controllers',N'MemberGroup',N'Index',N'查看',N'GET',N'',N'会员组',1);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(13,N'ValsaLia.Web.Areas.Admin.Controllers',N'MemberGroup',N'Add',N'添加',N'GET',N'',N'会员组',0);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(13,N'ValsaLia.Web.Areas.Admin.Controllers',N'MemberGroup',N'Add',N'添加保存',N'POST',N'',N'会员组',0);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(13,N'ValsaLia.Web.Areas.Admin.Controllers',N'MemberGroup',N'Edit',N'修改',N'GET',N'',N'会员组',0);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(13,N'ValsaLia.Web.Areas.Admin.Controllers',N'MemberGroup',N'Edit',N'修改保存',N'POST',N'',N'会员组',0);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(13,N'ValsaLia.Web.Areas.Admin.Controllers',N'MemberGroup',N'Delete',N'删除',N'POST',N'',N'会员组',0);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(13,N'ValsaLia.Web.Areas.Admin.Controllers',N'MemberGroup',N'UpdataListXuhao',N'排序',N'POST',N'',N'会员组',0);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(13,N'ValsaLia.Web.Areas.Admin.Controllers',N'MemberGroup',N'MenuPermission',N'菜单权限',N'GET',N'',N'会员组',0);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(13,N'ValsaLia.Web.Areas.Admin.Controllers',N'MemberGroup',N'SaveMenuPermission',N'菜单权限保存',N'POST',N'',N'会员组',0);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(13,N'ValsaLia.Web.Areas.Admin.Controllers',N'MemberGroup',N'InfoPermission',N'信息权限',N'GET',N'',N'会员组',0);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(13,N'ValsaLia.Web.Areas.Admin.Controllers',N'MemberGroup',N'SaveInfoPermission',N'信息权限保存',N'POST',N'',N'会员组',0);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(13,N'ValsaLia.Web.Areas.Admin.Controllers',N'MemberGroupPermissions',N'Index',N'查看',N'GET',N'',N'会员组菜单权限',1);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(13,N'ValsaLia.Web.Areas.Admin.Controllers',N'MemberGroupPermissions',N'Edit',N'保存',N'POST',N'',N'会员组菜单权限',0);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(13,N'ValsaLia.Web.Areas.Admin.Controllers',N'MemberGroupInfoPermissions',N'index',N'查看',N'GET',N'',N'会员组信息权限',1);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(13,N'ValsaLia.Web.Areas.Admin.Controllers',N'MemberGroupInfoPermissions',N'SaveSet',N'保存',N'POST',N'',N'会员组信息权限',0);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(14,N'ValsaLia.Web.Areas.Admin.Controllers',N'Department',N'Index',N'查看',N'GET',N'',N'部门',1);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(14,N'ValsaLia.Web.Areas.Admin.Controllers',N'Department',N'Add',N'添加',N'GET',N'',N'部门',0);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(14,N'ValsaLia.Web.Areas.Admin.Controllers',N'Department',N'Add',N'添加保存',N'POST',N'',N'部门',0);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(14,N'ValsaLia.Web.Areas.Admin.Controllers',N'Department',N'Edit',N'修改',N'GET',N'',N'部门',0);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(14,N'ValsaLia.Web.Areas.Admin.Controllers',N'Department',N'Edit',N'修改保存',N'POST',N'',N'部门',0);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(14,N'ValsaLia.Web.Areas.Admin.Controllers',N'Department',N'Delete',N'删除',N'POST',N'',N'部门',0);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(14,N'ValsaLia.Web.Areas.Admin.Controllers',N'Department',N'MenuPermission',N'菜单权限',N'GET',N'',N'部门',0);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(14,N'ValsaLia.Web.Areas.Admin.Controllers',N'Department',N'InfoPermission',N'信息权限',N'GET',N'',N'部门',0);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(14,N'ValsaLia.Web.Areas.Admin.Controllers',N'Department',N'SaveInfoPermission',N'信息权限保存',N'POST',N'',N'部门',0);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(14,N'ValsaLia.Web.Areas.Admin.Controllers',N'DepartmentPermissions',N'Index',N'查看',N'GET',N'',N'部门菜单权限',1);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(14,N'ValsaLia.Web.Areas.Admin.Controllers',N'DepartmentPermissions',N'Edit',N'保存',N'POST',N'',N'部门菜单权限',0);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(14,N'ValsaLia.Web.Areas.Admin.Controllers',N'DepartmentInfoPermissions',N'index',N'查看',N'GET',N'',N'部门信息权限',1);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(14,N'ValsaLia.Web.Areas.Admin.Controllers',N'DepartmentInfoPermissions',N'SaveSet',N'保存',N'POST',N'',N'部门信息权限',0);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(15,N'ValsaLia.Web.Areas.Admin.Controllers',N'Administrator',N'Index',N'查看',N'GET',N'',N'管理员',1);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(15,N'ValsaLia.Web.Areas.Admin.Controllers',N'Administrator',N'Add',N'添加',N'GET',N'',N'管理员',0);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(15,N'ValsaLia.Web.Areas.Admin.Controllers',N'Administrator',N'Add',N'添加保存',N'POST',N'',N'管理员',0);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(15,N'ValsaLia.Web.Areas.Admin.Controllers',N'Administrator',N'Edit',N'修改',N'GET',N'',N'管理员',0);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(15,N'ValsaLia.Web.Areas.Admin.Controllers',N'Administrator',N'Edit',N'修改保存',N'POST',N'',N'管理员',0);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(15,N'ValsaLia.Web.Areas.Admin.Controllers',N'Administrator',N'Delete',N'删除',N'POST',N'',N'管理员',0);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(15,N'ValsaLia.Web.Areas.Admin.Controllers',N'Administrator',N'InfoPermission',N'信息权限',N'GET',N'',N'管理员',0);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(15,N'ValsaLia.Web.Areas.Admin.Controllers',N'Administrator',N'SaveInfoPermission',N'信息权限保存',N'POST',N'',N'管理员',0);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(15,N'ValsaLia.Web.Areas.Admin.Controllers',N'AdminInfoPermissions',N'index',N'查看',N'GET',N'',N'管理员信息权限',1);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(15,N'ValsaLia.Web.Areas.Admin.Controllers',N'AdminInfoPermissions',N'SaveSet',N'保存',N'POST',N'',N'管理员信息权限',0);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(15,N'ValsaLia.Web.Areas.Admin.Controllers',N'RolePermissions',N'Index',N'查看',N'GET',N'',N'角色权限',1);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(15,N'ValsaLia.Web.Areas.Admin.Controllers',N'RolePermissions',N'Edit',N'保存',N'POST',N'',N'角色权限',0);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(16,N'ValsaLia.Web.Areas.Admin.Controllers',N'Admin',N'Index',N'查看',N'GET',N'',N'后台用户',1);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(16,N'ValsaLia.Web.Areas.Admin.Controllers',N'Admin',N'Add',N'添加',N'GET',N'',N'后台用户',0);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(16,N'ValsaLia.Web.Areas.Admin.Controllers',N'Admin',N'Add',N'添加保存',N'POST',N'',N'后台用户',0);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(16,N'ValsaLia.Web.Areas.Admin.Controllers',N'Admin',N'Edit',N'修改',N'GET',N'',N'后台用户',0);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(16,N'ValsaLia.Web.Areas.Admin.Controllers',N'Admin',N'Edit',N'修改保存',N'POST',N'',N'后台用户',0);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(16,N'ValsaLia.Web.Areas.Admin.Controllers',N'Admin',N'Delete',N'删除',N'POST',N'',N'后台用户',0);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(17,N'ValsaLia.Web.Areas.Admin.Controllers',N'LoginingUser',N'Index',N'查看',N'GET',N'',N'在线用户',1);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(17,N'ValsaLia.Web.Areas.Admin.Controllers',N'LoginingUser',N'Delete',N'删除',N'POST',N'',N'在线用户',0);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(18,N'ValsaLia.Web.Areas.Admin.Controllers',N'MemberLock',N'Index',N'查看',N'GET',N'',N'锁定用户',1);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(18,N'ValsaLia.Web.Areas.Admin.Controllers',N'MemberLock',N'Delete',N'删除',N'POST',N'',N'锁定用户',0);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(19,N'ValsaLia.Web.Areas.Admin.Controllers',N'MemberSet',N'Index',N'查看',N'GET',N'',N'会员设置',1);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(19,N'ValsaLia.Web.Areas.Admin.Controllers',N'MemberSet',N'Update',N'保存',N'POST',N'',N'会员设置',0);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(19,N'ValsaLia.Web.Areas.Admin.Controllers',N'MemberSet',N'RegAgreement',N'注册协议',N'GET',N'',N'会员设置',0);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(19,N'ValsaLia.Web.Areas.Admin.Controllers',N'MemberSet',N'RegAgreement',N'注册协议保存',N'POST',N'',N'会员设置',0);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(21,N'ValsaLia.Web.Areas.Admin.Controllers',N'SysSet',N'Index',N'查看',N'GET',N'',N'系统参数',1);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(21,N'ValsaLia.Web.Areas.Admin.Controllers',N'SysSet',N'Index',N'保存',N'POST',N'',N'系统参数',0);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(21,N'ValsaLia.Web.Areas.Admin.Controllers',N'SysSet',N'Upload',N'上传',N'POST',N'',N'系统参数',0);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(21,N'ValsaLia.Web.Areas.Admin.Controllers',N'SysSet',N'EmailTest',N'邮件测试',N'GET',N'',N'系统参数',0);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(21,N'ValsaLia.Web.Areas.Admin.Controllers',N'SysSet',N'EmailTest',N'发送测试邮件',N'POST',N'',N'系统参数',0);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(21,N'ValsaLia.Web.Areas.Admin.Controllers',N'SysSet',N'SmsTest',N'短信测试',N'GET',N'',N'系统参数',0);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(21,N'ValsaLia.Web.Areas.Admin.Controllers',N'SysSet',N'SmsTest',N'发送测试短信',N'POST',N'',N'系统参数',0);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(21,N'ValsaLia.Web.Areas.Admin.Controllers',N'SysSet',N'Restart',N'重启',N'POST',N'',N'系统参数',0);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(22,N'ValsaLia.Web.Areas.Admin.Controllers',N'AdminMenu',N'Index',N'查看',N'GET',N'',N'菜单',1);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(22,N'ValsaLia.Web.Areas.Admin.Controllers',N'AdminMenu',N'Add',N'添加',N'GET',N'',N'菜单',0);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(22,N'ValsaLia.Web.Areas.Admin.Controllers',N'AdminMenu',N'Add',N'添加保存',N'POST',N'',N'菜单',0);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(22,N'ValsaLia.Web.Areas.Admin.Controllers',N'AdminMenu',N'Edit',N'修改',N'GET',N'',N'菜单',0);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(22,N'ValsaLia.Web.Areas.Admin.Controllers',N'AdminMenu',N'Edit',N'修改保存',N'POST',N'',N'菜单',0);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(22,N'ValsaLia.Web.Areas.Admin.Controllers',N'AdminMenu',N'Delete',N'删除',N'POST',N'',N'菜单',0);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(22,N'ValsaLia.Web.Areas.Admin.Controllers',N'AdminMenu',N'ClearInvalid',N'清理无效数据',N'POST',N'',N'菜单',0);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(22,N'ValsaLia.Web.Areas.Admin.Controllers',N'AdminMenuItem',N'Index',N'查看',N'GET',N'',N'菜单项',1);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(22,N'ValsaLia.Web.Areas.Admin.Controllers',N'AdminMenuItem',N'Add',N'添加',N'GET',N'',N'菜单项',0);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(22,N'ValsaLia.Web.Areas.Admin.Controllers',N'AdminMenuItem',N'Add',N'添加保存',N'POST',N'',N'菜单项',0);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(22,N'ValsaLia.Web.Areas.Admin.Controllers',N'AdminMenuItem',N'Edit',N'修改',N'GET',N'',N'菜单项',0);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(22,N'ValsaLia.Web.Areas.Admin.Controllers',N'AdminMenuItem',N'Edit',N'修改保存',N'POST',N'',N'菜单项',0);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(22,N'ValsaLia.Web.Areas.Admin.Controllers',N'AdminMenuItem',N'Delete',N'删除',N'POST',N'',N'菜单项',0);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(23,N'ValsaLia.Web.Areas.Admin.Controllers',N'HttpCacheSolution',N'Index',N'查看',N'GET',N'',N'缓存方案',1);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(23,N'ValsaLia.Web.Areas.Admin.Controllers',N'HttpCacheSolution',N'Add',N'添加',N'GET',N'',N'缓存方案',0);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(23,N'ValsaLia.Web.Areas.Admin.Controllers',N'HttpCacheSolution',N'Add',N'添加保存',N'POST',N'',N'缓存方案',0);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(23,N'ValsaLia.Web.Areas.Admin.Controllers',N'HttpCacheSolution',N'Edit',N'修改',N'GET',N'',N'缓存方案',0);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(23,N'ValsaLia.Web.Areas.Admin.Controllers',N'HttpCacheSolution',N'Edit',N'修改保存',N'POST',N'',N'缓存方案',0);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(23,N'ValsaLia.Web.Areas.Admin.Controllers',N'HttpCacheSolution',N'Delete',N'删除',N'POST',N'',N'缓存方案',0);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(23,N'ValsaLia.Web.Areas.Admin.Controllers',N'HttpCacheSolution',N'Select',N'选择',N'GET',N'',N'缓存方案',0);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(24,N'ValsaLia.Web.Areas.Admin.Controllers',N'AccessKey',N'Index',N'查看',N'GET',N'',N'访问密钥',1);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(24,N'ValsaLia.Web.Areas.Admin.Controllers',N'AccessKey',N'Add',N'添加',N'GET',N'',N'访问密钥',0);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(24,N'ValsaLia.Web.Areas.Admin.Controllers',N'AccessKey',N'Add',N'添加保存',N'POST',N'',N'访问密钥',0);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(24,N'ValsaLia.Web.Areas.Admin.Controllers',N'AccessKey',N'Edit',N'修改',N'GET',N'',N'访问密钥',0);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(24,N'ValsaLia.Web.Areas.Admin.Controllers',N'AccessKey',N'Edit',N'修改保存',N'POST',N'',N'访问密钥',0);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(24,N'ValsaLia.Web.Areas.Admin.Controllers',N'AccessKey',N'Delete',N'删除',N'POST',N'',N'访问密钥',0);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(25,N'ValsaLia.Web.Areas.Admin.Controllers',N'WebApiAdmin',N'Index',N'查看',N'GET',N'',N'接口',1);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(25,N'ValsaLia.Web.Areas.Admin.Controllers',N'WebApiAdmin',N'Add',N'添加',N'GET',N'',N'接口',0);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(25,N'ValsaLia.Web.Areas.Admin.Controllers',N'WebApiAdmin',N'Add',N'添加保存',N'POST',N'',N'接口',0);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(25,N'ValsaLia.Web.Areas.Admin.Controllers',N'WebApiAdmin',N'Edit',N'修改',N'GET',N'',N'接口',0);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(25,N'ValsaLia.Web.Areas.Admin.Controllers',N'WebApiAdmin',N'Edit',N'修改保存',N'POST',N'',N'接口',0);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(25,N'ValsaLia.Web.Areas.Admin.Controllers',N'WebApiAdmin',N'Delete',N'删除',N'POST',N'',N'接口',0);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(25,N'ValsaLia.Web.Areas.Admin.Controllers',N'WebApiAdmin',N'AccessKey',N'密钥',N'GET',N'',N'接口',0);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(25,N'ValsaLia.Web.Areas.Admin.Controllers',N'WebApiAdmin',N'ApiList',N'接口列表',N'GET',N'',N'接口',0);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(25,N'ValsaLia.Web.Areas.Admin.Controllers',N'WebApiAdmin',N'AccessKeyList',N'密钥列表',N'GET',N'',N'接口',0);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(27,N'ValsaLia.Web.Areas.Admin.Controllers',N'WebLog',N'Index',N'查看',N'GET',N'',N'操作日志',1);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(27,N'ValsaLia.Web.Areas.Admin.Controllers',N'WebLog',N'Delete',N'删除',N'POST',N'',N'操作日志',0);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(28,N'ValsaLia.Web.Areas.Admin.Controllers',N'QuickMenu',N'Index',N'查看',N'GET',N'',N'快捷菜单',1);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(28,N'ValsaLia.Web.Areas.Admin.Controllers',N'QuickMenu',N'Add',N'添加保存',N'POST',N'',N'快捷菜单',0);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(29,N'ValsaLia.Web.Areas.Admin.Controllers',N'Attachments',N'Index',N'查看',N'GET',N'',N'附件',1);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(29,N'ValsaLia.Web.Areas.Admin.Controllers',N'Attachments',N'Delete',N'删除',N'POST',N'',N'附件',0);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(29,N'ValsaLia.Web.Areas.Admin.Controllers',N'Attachments',N'Clear',N'清理',N'POST',N'',N'附件',0);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(30,N'ValsaLia.Web.Areas.Admin.Controllers',N'CacheManager',N'Index',N'查看',N'GET',N'',N'缓存',1);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(30,N'ValsaLia.Web.Areas.Admin.Controllers',N'CacheManager',N'Delete',N'删除',N'POST',N'',N'缓存',0);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(31,N'ValsaLia.Web.Areas.Admin.Controllers',N'DbManager',N'Index',N'查看',N'GET',N'',N'数据库',1);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(31,N'ValsaLia.Web.Areas.Admin.Controllers',N'DbManager',N'SqlBackup',N'备份',N'POST',N'',N'数据库',0);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(31,N'ValsaLia.Web.Areas.Admin.Controllers',N'DbManager',N'ClearSqlLog',N'清理日志',N'POST',N'',N'数据库',0);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(31,N'ValsaLia.Web.Areas.Admin.Controllers',N'DbManager',N'RunSql',N'执行SQL',N'GET',N'',N'数据库',0);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(31,N'ValsaLia.Web.Areas.Admin.Controllers',N'DbManager',N'RunSql',N'执行SQL提交',N'POST',N'',N'数据库',0);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(32,N'ValsaLia.Web.Areas.Admin.Controllers',N'FileManager',N'TemplateInstall',N'查看',N'GET',N'',N'模板',1);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(32,N'ValsaLia.Web.Areas.Admin.Controllers',N'FileManager',N'TemplateInstall',N'安装',N'POST',N'',N'模板',0);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(32,N'ValsaLia.Web.Areas.Admin.Controllers',N'FileManager',N'ClearTemp',N'清理临时文件',N'POST',N'',N'模板',0);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(33,N'ValsaLia.Web.Areas.Admin.Controllers',N'OnlineUpgrade',N'Index',N'查看',N'GET',N'',N'升级',1);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(33,N'ValsaLia.Web.Areas.Admin.Controllers',N'OnlineUpgrade',N'GetUpgradeList',N'升级列表',N'GET',N'',N'升级',0);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(33,N'ValsaLia.Web.Areas.Admin.Controllers',N'OnlineUpgrade',N'DownLoad',N'下载升级',N'POST',N'',N'升级',0);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(33,N'ValsaLia.Web.Areas.Admin.Controllers',N'OnlineUpgrade',N'RestartApplication',N'重启',N'POST',N'',N'升级',0);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(35,N'ValsaLia.Web.Areas.Admin.Controllers',N'AppMarket',N'Index',N'查看',N'GET',N'',N'应用市场',1);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(35,N'ValsaLia.Web.Areas.Admin.Controllers',N'AppMarket',N'Install',N'安装',N'POST',N'',N'应用市场',0);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(36,N'ValsaLia.Web.Areas.Admin.Controllers',N'PluginInstall',N'Index',N'查看',N'GET',N'',N'安装应用',1);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(36,N'ValsaLia.Web.Areas.Admin.Controllers',N'PluginInstall',N'Index',N'安装',N'POST',N'',N'安装应用',0);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(36,N'ValsaLia.Web.Areas.Admin.Controllers',N'PluginInstall',N'Upload',N'上传',N'POST',N'',N'安装应用',0);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(37,N'ValsaLia.Web.Areas.Admin.Controllers',N'PluginUpgrade',N'Index',N'查看',N'GET',N'',N'应用升级',1);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(37,N'ValsaLia.Web.Areas.Admin.Controllers',N'PluginUpgrade',N'GetUpgradeList',N'升级列表',N'GET',N'',N'应用升级',0);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(37,N'ValsaLia.Web.Areas.Admin.Controllers',N'PluginUpgrade',N'DownLoad',N'下载升级',N'POST',N'',N'应用升级',0);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(37,N'ValsaLia.Web.Areas.Admin.Controllers',N'PluginUpgrade',N'RestartApplication',N'重启',N'POST',N'',N'应用升级',0);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(39,N'ValsaLia.Web.Areas.Admin.Controllers',N'Role',N'Index',N'查看',N'GET',N'',N'角色',1);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(39,N'ValsaLia.Web.Areas.Admin.Controllers',N'Role',N'Add',N'添加',N'GET',N'',N'角色',0);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(39,N'ValsaLia.Web.Areas.Admin.Controllers',N'Role',N'Add',N'添加保存',N'POST',N'',N'角色',0);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(39,N'ValsaLia.Web.Areas.Admin.Controllers',N'Role',N'Edit',N'修改',N'GET',N'',N'角色',0);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(39,N'ValsaLia.Web.Areas.Admin.Controllers',N'Role',N'Edit',N'修改保存',N'POST',N'',N'角色',0);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(39,N'ValsaLia.Web.Areas.Admin.Controllers',N'Role',N'Delete',N'删除',N'POST',N'',N'角色',0);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(40,N'ValsaLia.Web.Areas.Admin.Controllers',N'Member',N'Index',N'查看',N'GET',N'',N'会员',1);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(40,N'ValsaLia.Web.Areas.Admin.Controllers',N'Member',N'Add',N'添加',N'GET',N'',N'会员',0);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(40,N'ValsaLia.Web.Areas.Admin.Controllers',N'Member',N'Add',N'添加保存',N'POST',N'',N'会员',0);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(40,N'ValsaLia.Web.Areas.Admin.Controllers',N'Member',N'Edit',N'修改',N'GET',N'',N'会员',0);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(40,N'ValsaLia.Web.Areas.Admin.Controllers',N'Member',N'Edit',N'修改保存',N'POST',N'',N'会员',0);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(40,N'ValsaLia.Web.Areas.Admin.Controllers',N'Member',N'Delete',N'删除',N'POST',N'',N'会员',0);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(41,N'ValsaLia.Web.Areas.Admin.Controllers',N'PluginAdmin',N'Index',N'查看',N'GET',N'',N'已安装应用',1);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(41,N'ValsaLia.Web.Areas.Admin.Controllers',N'PluginAdmin',N'Open',N'启用',N'POST',N'',N'已安装应用',0);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(41,N'ValsaLia.Web.Areas.Admin.Controllers',N'PluginAdmin',N'Close',N'禁用',N'POST',N'',N'已安装应用',0);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(41,N'ValsaLia.Web.Areas.Admin.Controllers',N'PluginAdmin',N'Uninstall',N'卸载',N'POST',N'',N'已安装应用',0);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(42,N'ValsaLia.Web.Areas.Admin.Controllers',N'TemplateManager',N'Index',N'查看',N'GET',N'',N'模板',1);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(42,N'ValsaLia.Web.Areas.Admin.Controllers',N'TemplateManager',N'Edit',N'修改',N'GET',N'',N'模板',0);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(42,N'ValsaLia.Web.Areas.Admin.Controllers',N'TemplateManager',N'Edit',N'修改保存',N'POST',N'',N'模板',0);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(42,N'ValsaLia.Web.Areas.Admin.Controllers',N'TemplateManager',N'AddFile',N'新建文件',N'POST',N'',N'模板',0);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(42,N'ValsaLia.Web.Areas.Admin.Controllers',N'TemplateManager',N'AddDirectory',N'新建文件夹',N'POST',N'',N'模板',0);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(42,N'ValsaLia.Web.Areas.Admin.Controllers',N'TemplateManager',N'Rename',N'重命名',N'POST',N'',N'模板',0);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(42,N'ValsaLia.Web.Areas.Admin.Controllers',N'TemplateManager',N'Delete',N'删除',N'POST',N'',N'模板',0);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(43,N'ValsaLia.Web.Areas.Admin.Controllers',N'FileManager',N'Index',N'查看',N'GET',N'',N'文件',1);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(43,N'ValsaLia.Web.Areas.Admin.Controllers',N'FileManager',N'Edit',N'修改',N'GET',N'',N'文件',0);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(43,N'ValsaLia.Web.Areas.Admin.Controllers',N'FileManager',N'Edit',N'修改保存',N'POST',N'',N'文件',0);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(43,N'ValsaLia.Web.Areas.Admin.Controllers',N'FileManager',N'AddFile',N'新建文件',N'POST',N'',N'文件',0);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(43,N'ValsaLia.Web.Areas.Admin.Controllers',N'FileManager',N'AddDirectory',N'新建文件夹',N'POST',N'',N'文件',0);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(43,N'ValsaLia.Web.Areas.Admin.Controllers',N'FileManager',N'Rename',N'重命名',N'POST',N'',N'文件',0);
INSERT INTO [pa_admin_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(43,N'ValsaLia.Web.Areas.Admin.Controllers',N'FileManager',N'Delete',N'删除',N'POST',N'',N'文件',0);
GO
INSERT INTO [pa_member_menu]([parentId],[level],[name],[namespace],[controller],[action],[area],[isFinal],[isExpand],[state],[isSys],[target],[pluginName],[sysNode],[viewType],[zdyUrl],[xuhao],[isDefault]) VALUES(0,1,N'会员中心',N'',N'',N'',N'',0,1,1,1,N'',N'',N'',0,N'',1,0);
INSERT INTO [pa_member_menu]([parentId],[level],[name],[namespace],[controller],[action],[area],[isFinal],[isExpand],[state],[isSys],[target],[pluginName],[sysNode],[viewType],[zdyUrl],[xuhao],[isDefault]) VALUES(1,2,N'会员首页',N'ValsaLia.Web.Areas.Member.Controllers',N'Default',N'Home',N'Member',1,0,1,1,N'',N'',N'',0,N'',1,0);
INSERT INTO [pa_member_menu]([parentId],[level],[name],[namespace],[controller],[action],[area],[isFinal],[isExpand],[state],[isSys],[target],[pluginName],[sysNode],[viewType],[zdyUrl],[xuhao],[isDefault]) VALUES(0,1,N'账户设置',N'',N'',N'',N'',0,1,1,1,N'',N'',N'',0,N'',2,0);
INSERT INTO [pa_member_menu]([parentId],[level],[name],[namespace],[controller],[action],[area],[isFinal],[isExpand],[state],[isSys],[target],[pluginName],[sysNode],[viewType],[zdyUrl],[xuhao],[isDefault]) VALUES(3,2,N'账户安全',N'ValsaLia.Web.Areas.Member.Controllers',N'MyLogin',N'Security',N'Member',1,0,1,1,N'',N'',N'',0,N'',1,0);
INSERT INTO [pa_member_menu]([parentId],[level],[name],[namespace],[controller],[action],[area],[isFinal],[isExpand],[state],[isSys],[target],[pluginName],[sysNode],[viewType],[zdyUrl],[xuhao],[isDefault]) VALUES(3,2,N'个人资料',N'ValsaLia.Web.Areas.Member.Controllers',N'MyLogin',N'UserInfo',N'Member',1,0,1,1,N'',N'',N'',0,N'',2,0);
INSERT INTO [pa_member_menu]([parentId],[level],[name],[namespace],[controller],[action],[area],[isFinal],[isExpand],[state],[isSys],[target],[pluginName],[sysNode],[viewType],[zdyUrl],[xuhao],[isDefault]) VALUES(3,2,N'修改密码',N'ValsaLia.Web.Areas.Member.Controllers',N'MyLogin',N'ModifyPassword',N'Member',1,0,1,1,N'',N'',N'',0,N'',3,0);
INSERT INTO [pa_member_menu]([parentId],[level],[name],[namespace],[controller],[action],[area],[isFinal],[isExpand],[state],[isSys],[target],[pluginName],[sysNode],[viewType],[zdyUrl],[xuhao],[isDefault]) VALUES(3,2,N'绑定邮箱',N'ValsaLia.Web.Areas.Member.Controllers',N'MyLogin',N'EmailBind',N'Member',1,0,1,1,N'',N'',N'',0,N'',4,0);
INSERT INTO [pa_member_menu]([parentId],[level],[name],[namespace],[controller],[action],[area],[isFinal],[isExpand],[state],[isSys],[target],[pluginName],[sysNode],[viewType],[zdyUrl],[xuhao],[isDefault]) VALUES(3,2,N'绑定手机',N'ValsaLia.Web.Areas.Member.Controllers',N'MyLogin',N'MobileBind',N'Member',1,0,1,1,N'',N'',N'',0,N'',5,0);
INSERT INTO [pa_member_menu]([parentId],[level],[name],[namespace],[controller],[action],[area],[isFinal],[isExpand],[state],[isSys],[target],[pluginName],[sysNode],[viewType],[zdyUrl],[xuhao],[isDefault]) VALUES(3,2,N'登录日志',N'ValsaLia.Web.Areas.Member.Controllers',N'MyLogin',N'LoginLog',N'Member',1,0,1,1,N'',N'',N'',0,N'',6,0);
INSERT INTO [pa_member_menu]([parentId],[level],[name],[namespace],[controller],[action],[area],[isFinal],[isExpand],[state],[isSys],[target],[pluginName],[sysNode],[viewType],[zdyUrl],[xuhao],[isDefault]) VALUES(0,1,N'我的应用',N'',N'',N'',N'',0,1,1,1,N'',N'',N'myAppNode',0,N'',3,0);
GO
INSERT INTO [pa_member_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(2,N'ValsaLia.Web.Areas.Member.Controllers',N'Default',N'Home',N'查看',N'GET',N'',N'首页',1);
INSERT INTO [pa_member_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(2,N'ValsaLia.Web.Areas.Member.Controllers',N'Default',N'Index',N'框架',N'GET',N'',N'首页',0);
INSERT INTO [pa_member_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(2,N'ValsaLia.Web.Areas.Member.Controllers',N'Default',N'GetWebNotice',N'公告',N'GET',N'',N'首页',0);
INSERT INTO [pa_member_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(2,N'ValsaLia.Web.Areas.Member.Controllers',N'Default',N'CheckMustFillInformation',N'资料检查',N'GET',N'',N'首页',0);
INSERT INTO [pa_member_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(4,N'ValsaLia.Web.Areas.Member.Controllers',N'MyLogin',N'Security',N'查看',N'GET',N'',N'账户',1);
INSERT INTO [pa_member_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(5,N'ValsaLia.Web.Areas.Member.Controllers',N'MyLogin',N'UserInfo',N'查看',N'GET',N'',N'个人资料',0);
INSERT INTO [pa_member_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(5,N'ValsaLia.Web.Areas.Member.Controllers',N'MyLogin',N'GetInfo',N'读取',N'GET',N'',N'个人资料',0);
INSERT INTO [pa_member_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(5,N'ValsaLia.Web.Areas.Member.Controllers',N'MyLogin',N'ModifyInfo',N'保存',N'POST',N'',N'个人资料',0);
INSERT INTO [pa_member_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(6,N'ValsaLia.Web.Areas.Member.Controllers',N'MyLogin',N'ModifyPassword',N'查看',N'GET',N'',N'修改密码',0);
INSERT INTO [pa_member_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(6,N'ValsaLia.Web.Areas.Member.Controllers',N'MyLogin',N'IsEmptyPassword',N'检查',N'GET',N'',N'修改密码',0);
INSERT INTO [pa_member_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(6,N'ValsaLia.Web.Areas.Member.Controllers',N'MyLogin',N'ModifyPassword',N'保存',N'POST',N'',N'修改密码',0);
INSERT INTO [pa_member_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(7,N'ValsaLia.Web.Areas.Member.Controllers',N'MyLogin',N'EmailBind',N'查看',N'GET',N'',N'绑定邮箱',0);
INSERT INTO [pa_member_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(7,N'ValsaLia.Web.Areas.Member.Controllers',N'MyLogin',N'EmailBind',N'保存',N'POST',N'',N'绑定邮箱',0);
INSERT INTO [pa_member_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(8,N'ValsaLia.Web.Areas.Member.Controllers',N'MyLogin',N'MobileBind',N'查看',N'GET',N'',N'绑定手机',0);
INSERT INTO [pa_member_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(8,N'ValsaLia.Web.Areas.Member.Controllers',N'MyLogin',N'MobileBind',N'保存',N'POST',N'',N'绑定手机',0);
INSERT INTO [pa_member_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(9,N'ValsaLia.Web.Areas.Member.Controllers',N'MyLogin',N'LoginLog',N'查看',N'GET',N'',N'登录日志',0);
INSERT INTO [pa_member_menu_item]([menuId],[namespace],[controller],[action],[name],[method],[remark],[category],[isDefault]) VALUES(9,N'ValsaLia.Web.Areas.Member.Controllers',N'MyLogin',N'LoginLogList',N'列表',N'GET',N'',N'登录日志',0);
GO
INSERT INTO [pa_department]([parentId],[level],[name],[isFinal],[xuhao]) VALUES(0,1,N'默认部门',1,1);
GO
INSERT INTO [pa_permission_menu]([menuId],[roleId],[memberGroupId]) VALUES(1,0,1);
INSERT INTO [pa_permission_menu]([menuId],[roleId],[memberGroupId]) VALUES(2,0,1);
INSERT INTO [pa_permission_menu]([menuId],[roleId],[memberGroupId]) VALUES(3,0,1);
INSERT INTO [pa_permission_menu]([menuId],[roleId],[memberGroupId]) VALUES(4,0,1);
INSERT INTO [pa_permission_menu]([menuId],[roleId],[memberGroupId]) VALUES(5,0,1);
INSERT INTO [pa_permission_menu]([menuId],[roleId],[memberGroupId]) VALUES(6,0,1);
INSERT INTO [pa_permission_menu]([menuId],[roleId],[memberGroupId]) VALUES(7,0,1);
INSERT INTO [pa_permission_menu]([menuId],[roleId],[memberGroupId]) VALUES(8,0,1);
INSERT INTO [pa_permission_menu]([menuId],[roleId],[memberGroupId]) VALUES(9,0,1);
INSERT INTO [pa_permission_menu]([menuId],[roleId],[memberGroupId]) VALUES(10,0,1);
GO
INSERT INTO [pa_permission_menu_item]([menuId],[menuItemId],[roleId],[memberGroupId]) VALUES(2,1,0,1);
INSERT INTO [pa_permission_menu_item]([menuId],[menuItemId],[roleId],[memberGroupId]) VALUES(2,2,0,1);
INSERT INTO [pa_permission_menu_item]([menuId],[menuItemId],[roleId],[memberGroupId]) VALUES(2,3,0,1);
INSERT INTO [pa_permission_menu_item]([menuId],[menuItemId],[roleId],[memberGroupId]) VALUES(2,4,0,1);
INSERT INTO [pa_permission_menu_item]([menuId],[menuItemId],[roleId],[memberGroupId]) VALUES(4,5,0,1);
INSERT INTO [pa_permission_menu_item]([menuId],[menuItemId],[roleId],[memberGroupId]) VALUES(5,6,0,1);
INSERT INTO [pa_permission_menu_item]([menuId],[menuItemId],[roleId],[memberGroupId]) VALUES(5,7,0,1);
INSERT INTO [pa_permission_menu_item]([menuId],[menuItemId],[roleId],[memberGroupId]) VALUES(5,8,0,1);
INSERT INTO [pa_permission_menu_item]([menuId],[menuItemId],[roleId],[memberGroupId]) VALUES(6,9,0,1);
INSERT INTO [pa_permission_menu_item]([menuId],[menuItemId],[roleId],[memberGroupId]) VALUES(6,10,0,1);
INSERT INTO [pa_permission_menu_item]([menuId],[menuItemId],[roleId],[memberGroupId]) VALUES(6,11,0,1);
INSERT INTO [pa_permission_menu_item]([menuId],[menuItemId],[roleId],[memberGroupId]) VALUES(7,12,0,1);
INSERT INTO [pa_permission_menu_item]([menuId],[menuItemId],[roleId],[memberGroupId]) VALUES(7,13,0,1);
INSERT INTO [pa_permission_menu_item]([menuId],[menuItemId],[roleId],[memberGroupId]) VALUES(8,14,0,1);
INSERT INTO [pa_permission_menu_item]([menuId],[menuItemId],[roleId],[memberGroupId]) VALUES(8,15,0,1);
INSERT INTO [pa_permission_menu_item]([menuId],[menuItemId],[roleId],[memberGroupId]) VALUES(9,16,0,1);
INSERT INTO [pa_permission_menu_item]([menuId],[menuItemId],[roleId],[memberGroupId]) VALUES(9,17,0,1);
GO
