using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace ValsaLia.Common
{
    /// <summary>
    /// 系统字段表
    /// </summary>
    [Table("pa_field")]
    public class FieldModel
    {
        /// <summary>
        /// 编号
        /// </summary>
        public Int32 Id { get; set; }

        /// <summary>
        /// 数据表名称
        /// </summary>
        public String TableName { get; set; }
        /// <summary>
        /// 字段名
        /// </summary>
        public String Name { get; set; }
        /// <summary>
        /// 是否是系统字段
        /// </summary>
        public Byte SysField { get; set; }
        /// <summary>
        /// 字段备注
        /// </summary>
        public String Remark { get; set; }

        /// <summary>
        /// 输入控件类型 ftpUpload textUpload ajaxUpload singleSelection multipleSelection onlySelectionParent editorBasic editorCommonly editorComplete input textarea ftpUpload
        /// </summary>
        public String FieldType { get; set; }

        /// <summary>
        /// 值类型
        /// </summary>
        public String ValueType { get; set; }

        /// <summary>
        /// 表单提示
        /// </summary>
        public String FieldTip { get; set; }

        /// <summary>
        /// 默认值
        /// </summary>
        public String DefaultValue { get; set; }

        /// <summary>
        /// 字符串长度
        /// </summary>
        public Int32 ValueLength { get; set; }

        /// <summary>
        /// 是否有小数点位数
        /// </summary>
        public String DecimalAccuracy { get; set; }

        /// <summary>
        /// 配置项，单选框，多选框，单选下拉框，多选下拉框用到
        /// </summary>
        public String Items { get; set; }
        /// <summary>
        /// 是否开启图片水印
        /// </summary>
        public Byte Watermark { get; set; }

        /// <summary>
        /// 如果是上传图片，是否生成缩略图
        /// </summary>
        public Byte Thumbnail { get; set; }

        /// <summary>
        /// 缩略图宽
        /// </summary>
        public Int16 ThumbnailWidth { get; set; }

        /// <summary>
        /// 缩略图高
        /// </summary>
        public Int16 ThumbnailHeight { get; set; }
        /// <summary>
        /// 是否在改名称
        /// </summary>
        public Byte Rename { get; set; }

        /// <summary>
        /// 上传附件的类型及限制
        /// </summary>
        public String UploadExt { get; set; }

        /// <summary>
        /// 上传附件的最大字节数
        /// </summary>
        public Int32 UploadMaxsize { get; set; }

        /// <summary>
        /// 如果是上传图片，是否限制宽度
        /// </summary>
        public Int16 MaxImageWidth { get; set; }
        /// <summary>
        /// 是否开启多选
        /// </summary>
        public Byte IsMultipleSelect { get; set; }

        /// <summary>
        /// 是否开启必填
        /// </summary>
        public Byte MustItem { get; set; }

        /// <summary>
        /// 是否允许后台列表中编辑该值
        /// </summary>
        public Byte AdminListUpdate { get; set; }

        /// <summary>
        /// 是否允许会员列表中编辑该值
        /// </summary>
        public Byte MemberListUpdate { get; set; }

        /// <summary>
        /// 是否允许匿名访客列表中编辑该值
        /// </summary>
        public Byte AnonymousListUpdate { get; set; }

        /// <summary>
        /// 是后台管理员能新增这个值
        /// </summary>
        public Byte AdminCanAdd { get; set; }

        /// <summary>
        /// 是会员创建者能新增这个值
        /// </summary>
        public Byte MemberCanAdd { get; set; }

        /// <summary>
        /// 是匿名访客创建者能新增这个值
        /// </summary>
        public Byte AnonymousCanAdd { get; set; }

        /// <summary>
        /// 是后台管理员能编辑这个值
        /// </summary>
        public Byte AdminCanEdit { get; set; }

        /// <summary>
        /// 是会员创建者能编辑这个值
        /// </summary>
        public Byte MemberCanEdit { get; set; }

        /// <summary>
        /// 是匿名访客创建者能编辑这个值
        /// </summary>
        public Byte AnonymousCanEdit { get; set; }
        /// <summary>
        /// 有权限会员组IDs,用逗号分开
        /// </summary>
        public String MemberGroupIds { get; set; }

        /// <summary>
        /// 有权限的后台角色IDs,用逗号分开
        /// </summary>
        public String RoleIds { get; set; }

        /// <summary>
        /// 没有权限展示的内容
        /// </summary>
        public String NoPermissionContent { get; set; }

        /// <summary>
        /// 此字段值是否全局唯一
        /// </summary>
        public Byte OnlyItem { get; set; }
        /// <summary>
        /// 是否采集时取该项
        /// </summary>
        public Byte CollectionItem { get; set; }

        /// <summary>
        /// 是否自动排序
        /// </summary>
        public Byte OrderItem { get; set; }
        /// <summary>
        /// 是否是模糊搜索类型
        /// </summary>
        public String SearchType { get; set; }

        /// <summary>
        /// 是否将输入的HTML代码转化为文本
        /// </summary>
        public Byte Htmlencode { get; set; }

        /// <summary>
        /// 自定义函数
        /// </summary>
        public String ZdyContent { get; set; }

        /// <summary>
        /// 额外的内容
        /// </summary>
        public String AdditionalContent { get; set; }

        /// <summary>
        /// MySqlDbType.@VarChar,MySqlDbType.@Text,MySqlDbType.@DateTime,MySqlDbType.@Byte,MySqlDbType.@Short,MySqlDbType.@Int32,MySqlDbType.@Int64,MySqlDbType.@Decimal,MySqlDbType.@Double,MySqlDbType.@String
        /// </summary>
        public String DataType { get; set; }

        /// <summary>
        /// 可输入的字数限制
        /// </summary>
        public Int16 MaxNum { get; set; }

        /// <summary>
        /// 编辑器风格
        /// </summary>
        public String EditorStyle { get; set; }

        /// <summary>
        /// 编辑器宽
        /// </summary>
        public String EditorWidth { get; set; }
        /// <summary>
        /// 编辑器高
        /// </summary>
        public String EditorHeight { get; set; }

        /// <summary>
        /// 输入框参数
        /// </summary>
        public String InputParams { get; set; }

        /// <summary>
        /// 加载完成后执行JS脚本
        /// </summary>
        public String MountedJs { get; set; }

        /// <summary>
        /// 提交前执行JS脚本
        /// </summary>
        public String BeforeSubmitJs { get; set; }

        /// <summary>
        /// 表单提示
        /// </summary>
        public String Tips { get; set; }

        /// <summary>
        /// 是否在后台列表中显示该项
        /// </summary>
        public Byte AdminListItem { get; set; }

        /// <summary>
        /// 是否在会员列表中显示该项
        /// </summary>
        public Byte MemberListItem { get; set; }
        /// <summary>
        /// 转换的字数
        /// </summary>
        public Int32 ListWords { get; set; }

        /// <summary>
        /// 列宽
        /// </summary>
        public String ListWidth { get; set; }

        /// <summary>
        /// 有数据表
        /// </summary>
        public Byte DatasourceOpen { get; set; }

        /// <summary>
        /// 数据表
        /// </summary>
        public String DatasourceTable { get; set; }

        /// <summary>
        /// 按钮CLASS
        /// </summary>
        public String BtText { get; set; }

        /// <summary>
        /// 弹窗宽度
        /// </summary>
        public String WinWidth { get; set; }
        /// <summary>
        /// 弹窗高度
        /// </summary>
        public String WinHeight { get; set; }

        /// <summary>
        /// 排序方式
        /// </summary>
        public String Orderby { get; set; }

        /// <summary>
        /// 默认条数
        /// </summary>
        public Int16 Pagesize { get; set; }

        /// <summary>
        /// 是否默认选中
        /// </summary>
        public Byte Show { get; set; }

        /// <summary>
        /// 添加删除保护
        /// </summary>
        public Byte DeleteProtect { get; set; }

        /// <summary>
        /// 排序号
        /// </summary>
        public Int32 Xuhao { get; set; }

        /// <summary>
        /// 是否在终端展示
        /// </summary>
        public Byte ListItem { get; set; }
        /// <summary>
        /// 是否在详情中显示
        /// </summary>
        public Byte DetailItem { get; set; }

        /// <summary>
        /// 应用场景类型：内容;term:分类;admin:后台管理员:member:会员;role:角色
        /// </summary>
        public String SubTableType { get; set; }

        /// <summary>
        /// 筛选分类
        /// </summary>
        public String ZdyCondition { get; set; }

        /// <summary>
        /// 下拉列表的值
        /// </summary>
        public String ValueField { get; set; }

        /// <summary>
        /// 下拉列表的文本值
        /// </summary>
        public String TextField { get; set; }

        /// <summary>
        /// 文本值显示字段名称
        /// </summary>
        public String TextFieldName { get; set; }
        /// <summary>
        /// 父类选择的类型1,将字段存储为数组结构  0,将字段存储为该分类的ID
        /// </summary>
        public Byte SelectDataType { get; set; }
        /// <summary>
        /// 关联表是否是定制表
        /// </summary>
        public Byte IsMultiLevelTable { get; set; }
        /// <summary>
        /// 只能选择父级分类的最后一级
        /// </summary>
        public Byte OnlySelectFinal { get; set; }
    }
}
