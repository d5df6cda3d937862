namespace ValsaLia.Utils
{
    /// <summary>
    /// 阿里云短信配置
    /// </summary>
    public class AliYunSmsSetting
    {
        /// <summary>
        /// accessKeyId
        /// </summary>
        public string AccessKeyId { get; set; }

        /// <summary>
        /// accessSecret
        /// </summary>
        public string AccessKeySecret { get; set; }

        /// <summary>
        /// signName 
        /// </summary>
        public string SignName { get; set; }
    }
}
