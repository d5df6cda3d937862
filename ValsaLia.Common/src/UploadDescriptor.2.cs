/*
 * Carries the settings and state of an upload as settable properties with no logic of its own.
 * Upload code can pass one object instead of many arguments. Unset numbers default to 0, bools to
 * false and strings to null.
 */
using ValsaLia.Utils;

namespace ValsaLia.Common
{
    public class UploadDescriptor
    {
        public CurrentUser CurrentUser { get; set; }
        public string LimitName { get; set; }
        public string Name { get; set; }
        public string PluginName { get; set; }
        public int Xuhao { get; set; }
        public bool IsImage { get; set; }
        public string FileType { get; set; }
        public bool BuildWatermark { get; set; }
        public bool BuildThumbnail { get; set; }
        public string ThumbnailPath { get; set; }
        public int ThumbnailWidth { get; set; }
        public int ThumbnailHeight { get; set; }
        public int MaxImageWidth { get; set; }
        public string SaveFilePath { get; set; }
        public string TableName { get; set; }
        public string FieldName { get; set; }
        /// <summary>
        /// Size is decimal, unlike the int width and height fields, so it can hold fractional
        /// values.
        /// </summary>
        public decimal Size { get; set; }
        public int AttachmentTableId { get; set; }
        public int AttachmentDataId { get; set; }
        /// <summary>
        /// The chunk count, index and MD5 fields stay 0 or null unless a caller fills them.
        /// </summary>
        public int ChunksCount { get; set; }
        public int ChunkIndex { get; set; }
        public string ChunkMd5 { get; set; }
        public string FileMd5 { get; set; }
        public bool IsMerge { get; set; }
        public bool IsEditorUpload { get; set; }
        public bool DelateRepeat { get; set; }
        public string RemoteDomain { get; set; }
    }
}
