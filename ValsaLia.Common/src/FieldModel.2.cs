using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace ValsaLia.Common
{
    /// <summary>
    /// Maps to the pa_field table; each row describes one field of one content table and how forms
    /// and lists treat it.
    /// </summary>
    [Table("pa_field")]
    public class FieldModel
    {
        /// <summary>
        /// id
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// 表
        /// </summary>
        public string TableName { get; set; }

        /// <summary>
        /// 字段名
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 是否系统字段
        /// </summary>
        public byte SysField { get; set; }

        /// <summary>
        /// 备注
        /// </summary>
        public string Remark { get; set; }

        /// <summary>
        /// 字段类型
        /// </summary>
        public string FieldType { get; set; }

        /// <summary>
        /// 值类型
        /// </summary>
        public string ValueType { get; set; }

        /// <summary>
        /// 表单提示
        /// </summary>
        public string FieldTip { get; set; }

        /// <summary>
        /// 默认值
        /// </summary>
        public string DefaultValue { get; set; }

        /// <summary>
        /// 字段长度
        /// </summary>
        public int ValueLength { get; set; }

        /// <summary>
        /// 小数点位数
        /// </summary>
        public string DecimalAccuracy { get; set; }

        /// <summary>
        /// 其它选项
        /// </summary>
        public string Items { get; set; }

        /// <summary>
        /// 是否使用水印
        /// </summary>
        public byte Watermark { get; set; }

        /// <summary>
        /// 是否使用缩略图
        /// </summary>
        public byte Thumbnail { get; set; }

        /// <summary>
        /// 缩略图宽度
        /// </summary>
        public Int16 ThumbnailWidth { get; set; }

        /// <summary>
        /// 缩略图长度
        /// </summary>
        public Int16 ThumbnailHeight { get; set; }

        /// <summary>
        /// 是否重命名
        /// </summary>
        public byte Rename { get; set; }

        /// <summary>
        /// 上传扩展
        /// </summary>
        public string UploadExt { get; set; }

        /// <summary>
        /// 最大上传容量
        /// </summary>
        public int UploadMaxsize { get; set; }

        /// <summary>
        /// 图片的最大宽度
        /// </summary>
        public Int16 MaxImageWidth { get; set; }

        /// <summary>
        /// 是否可以多选
        /// </summary>
        public byte IsMultipleSelect { get; set; }

        /// <summary>
        /// 必填
        /// </summary>
        public byte MustItem { get; set; }

        /// <summary>
        /// 管理员列表可编辑
        /// </summary>
        public byte AdminListUpdate { get; set; }

        /// <summary>
        /// 会员列表可编辑
        /// </summary>
        public byte MemberListUpdate { get; set; }

        /// <summary>
        /// 匿名列表可编辑
        /// </summary>
        public byte AnonymousListUpdate { get; set; }

        /// <summary>
        /// 管理员新增
        /// </summary>
        public byte AdminCanAdd { get; set; }

        /// <summary>
        /// 会员新增
        /// </summary>
        public byte MemberCanAdd { get; set; }

        /// <summary>
        /// 匿名新增
        /// </summary>
        public byte AnonymousCanAdd { get; set; }

        /// <summary>
        /// 管理员可编辑
        /// </summary>
        public byte AdminCanEdit { get; set; }

        /// <summary>
        /// 会员可编辑
        /// </summary>
        public byte MemberCanEdit { get; set; }

        /// <summary>
        /// 匿名可编辑
        /// </summary>
        public byte AnonymousCanEdit { get; set; }

        /// <summary>
        /// 会员组ID
        /// </summary>
        public string MemberGroupIds { get; set; }

        /// <summary>
        /// 角色ID
        /// </summary>
        public string RoleIds { get; set; }

        /// <summary>
        /// 无权限提示
        /// </summary>
        public string NoPermissionContent { get; set; }

        /// <summary>
        /// 排重
        /// </summary>
        public byte OnlyItem { get; set; }

        /// <summary>
        /// 是否允许采集
        /// </summary>
        public byte CollectionItem { get; set; }

        /// <summary>
        /// 常用排序
        /// </summary>
        public byte OrderItem { get; set; }

        /// <summary>
        /// 搜索方式
        /// </summary>
        public string SearchType { get; set; }

        /// <summary>
        /// 是否进行HTML编码
        /// </summary>
        public byte Htmlencode { get; set; }

        /// <summary>
        /// 自定义参数
        /// </summary>
        public string ZdyContent { get; set; }

        /// <summary>
        /// 附加参数
        /// </summary>
        public string AdditionalContent { get; set; }

        /// <summary>
        /// 数据类型
        /// </summary>
        public string DataType { get; set; }

        /// <summary>
        /// 最大数量
        /// </summary>
        public Int16 MaxNum { get; set; }

        /// <summary>
        /// 编辑器样式
        /// </summary>
        public string EditorStyle { get; set; }

        /// <summary>
        /// 编辑器宽度
        /// </summary>
        public string EditorWidth { get; set; }

        /// <summary>
        /// 编辑器高度
        /// </summary>
        public string EditorHeight { get; set; }

        /// <summary>
        /// 输入参数
        /// </summary>
        public string InputParams { get; set; }

        /// <summary>
        /// 挂载JS
        /// </summary>
        public string MountedJs { get; set; }

        /// <summary>
        /// 提交前执行JS
        /// </summary>
        public string BeforeSubmitJs { get; set; }

        /// <summary>
        /// 自定义输入提示
        /// </summary>
        public string Tips { get; set; }

        /// <summary>
        /// 管理员端可搜索
        /// </summary>
        public byte AdminListItem { get; set; }

        /// <summary>
        /// 会员端可搜索
        /// </summary>
        public byte MemberListItem { get; set; }

        /// <summary>
        /// 列表显示字数
        /// </summary>
        public int ListWords { get; set; }

        /// <summary>
        /// 后台表格中的显示宽度
        /// </summary>
        public string ListWidth { get; set; }

        /// <summary>
        /// 是否以数据源的方式调用
        /// </summary>
        public byte DatasourceOpen { get; set; }

        /// <summary>
        /// 所打开的表名
        /// </summary>
        public string DatasourceTable { get; set; }

        /// <summary>
        /// BT按钮文本
        /// </summary>
        public string BtText { get; set; }

        /// <summary>
        /// BT窗口宽度
        /// </summary>
        public string WinWidth { get; set; }

        /// <summary>
        /// BT窗口高度
        /// </summary>
        public string WinHeight { get; set; }

        /// <summary>
        /// BT排序规则
        /// </summary>
        public string Orderby { get; set; }

        /// <summary>
        /// BT每页显示条数
        /// </summary>
        public Int16 Pagesize { get; set; }

        /// <summary>
        /// 后台管理员是否展示
        /// </summary>
        public byte Show { get; set; }

        /// <summary>
        /// 删除保护
        /// </summary>
        public byte DeleteProtect { get; set; }

        /// <summary>
        /// 序号
        /// </summary>
        public int Xuhao { get; set; }

        /// <summary>
        /// 列表项配置
        /// </summary>
        public byte ListItem { get; set; }

        /// <summary>
        /// 详情页配置
        /// </summary>
        public byte DetailItem { get; set; }

        /// <summary>
        /// 副表类型
        /// </summary>
        public string SubTableType { get; set; }

        /// <summary>
        /// BT表过滤条件
        /// </summary>
        public string ZdyCondition { get; set; }

        /// <summary>
        /// BT表值字段
        /// </summary>
        public string ValueField { get; set; }

        /// <summary>
        /// BT表显示字段
        /// </summary>
        public string TextField { get; set; }

        /// <summary>
        /// BT弹出页字段
        /// </summary>
        public string TextFieldName { get; set; }

        /// <summary>
        /// 数据来源：后台addedit.aspx弹出
        /// </summary>
        public byte SelectDataType { get; set; }

        /// <summary>
        /// 是否多级表
        /// </summary>
        public byte IsMultiLevelTable { get; set; }

        /// <summary>
        /// 只允许选择最后一级
        /// </summary>
        public byte OnlySelectFinal { get; set; }
    }
}
