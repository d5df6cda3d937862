namespace ValsaLia.Utils
{
    /// <summary>
    /// 签名者接口
    /// </summary>
    public abstract class ISigner
    {
        /// <summary>
        /// 签名算法名称
        /// </summary>
        public abstract string SignerName
        {
            // Abstract getter, so each concrete signer must supply its own algorithm name.
            get;
        }

        /// <summary>
        /// 签名算法版本 
        /// </summary>
        public abstract string SignerVersion
        {
            // Abstract getter, so each concrete signer must report its own algorithm version.
            get;
        }

        /// <summary>
        /// 签名字符串
        /// </summary> 
        /// <param name="source">源字符串</param>
        /// <param name="accessSecret"></param>
        /// <returns>签名后字符串, Base64</returns>
        public abstract string SignString(string source, string accessSecret);
    }
}
