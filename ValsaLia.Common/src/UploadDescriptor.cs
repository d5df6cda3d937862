using ValsaLia.Utils;

namespace ValsaLia.Common
{
    /// <summary>
    /// 上传模型
    /// </summary>
    public class UploadDescriptor
    {
        /// <summary>
        /// 当前登录用户
        /// </summary>
        public CurrentUser CurrentUser { get; set; }
        /// <summary>
        /// 本次上传的原始文件名，如果不设置则自动依次为：file1，file2，file3……以此类推
        /// </summary>
        public string LimitName { get; set; }
        /// <summary>
        /// post提交给表单的字段名
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// 第三方插件保存的数据表产品名称，如果不指定插件，请设置为内容管理系统的CMS
        /// </summary>
        public string PluginName { get; set; }
        /// <summary>
        /// 排序号
        /// </summary>
        public int Xuhao { get; set; }
        /// <summary>
        /// 是否是图片
        /// </summary>
        public bool IsImage { get; set; }
        /// <summary>
        /// 图片，文件，视频
        /// </summary>
        public string FileType { get; set; }
        /// <summary>
        /// 是否生成水印图
        /// </summary>
        public bool BuildWatermark { get; set; }
        /// <summary>
        /// 是否生成缩略图
        /// </summary>
        public bool BuildThumbnail { get; set; }
        /// <summary>
        /// 缩略图路径
        /// </summary>
        public string ThumbnailPath { get; set; }
        /// <summary>
        /// 缩略图宽度
        /// </summary>
        public int ThumbnailWidth { get; set; }
        /// <summary>
        /// 缩略图高度
        /// </summary>
        public int ThumbnailHeight { get; set; }
        /// <summary>
        /// 限定图片宽度
        /// </summary>
        public int MaxImageWidth { get; set; }
        /// <summary>
        /// 保存的路径，如果没有任何指定，则默认保存在[Config]/upload/yyyy-MM/dd/文件名
        /// </summary>
        public string SaveFilePath { get; set; }
        /// <summary>
        /// 附件存放的数据表
        /// </summary>
        public string TableName { get; set; }
        /// <summary>
        /// 附件存放的字段名
        /// </summary>
        public string FieldName { get; set; }
        /// <summary>
        /// 字节数
        /// </summary>
        public decimal Size { get; set; }
        /// <summary>
        /// 附件存放的数据行编号
        /// </summary>
        public int AttachmentTableId { get; set; }
        /// <summary>
        /// 附件存放的数据行字段编号
        /// </summary>
        public int AttachmentDataId { get; set; }
        /// <summary>
        /// 总分片数
        /// </summary>
        public int ChunksCount { get; set; }
        /// <summary>
        /// 当前分片索引
        /// </summary>
        public int ChunkIndex { get; set; }
        /// <summary>
        /// 当前文件分片Md5
        /// </summary>
        public string ChunkMd5 { get; set; }
        /// <summary>
        /// 原始文件Md5
        /// </summary>
        public string FileMd5 { get; set; }
        /// <summary>
        /// 是否需要合并所有文件块
        /// </summary>
        public bool IsMerge { get; set; }
        /// <summary>
        /// 是否是编辑器上传
        /// </summary>
        public bool IsEditorUpload { get; set; }
        /// <summary>
        /// 是否显示重复文件，默认避免重复
        /// </summary>
        public bool DelateRepeat { get; set; }
        /// <summary>
        /// 附件独立域名，如果设置了域名在上传完成返回的附件路径中，自动使用该域名
        /// </summary>
        public string RemoteDomain { get; set; }
    }
}
