using System;

namespace ValsaLia.Utils
{
    /// <summary>
    /// 标记 Web API 方法（public static string 方法名(HttpRequestBase)），由 ApiAdminBLL.InitApiMethod 登记
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false, Inherited = false)]
    public class WebApiAttribute : Attribute
    {
        /// <param name="name">方法名，如 Site.GetList</param>
        /// <param name="remark">说明</param>
        public WebApiAttribute(string name, string remark)
            : this(name, null, true, remark)
        {
        }

        /// <param name="name">方法名，如 Site.GetList</param>
        /// <param name="httpMethod">get 或 post</param>
        /// <param name="checkSignature">是否验证签名</param>
        /// <param name="remark">说明</param>
        /// <param name="isPublic">是否公开</param>
        public WebApiAttribute(string name, string httpMethod, bool checkSignature, string remark, bool isPublic = true)
        {
            Name = name;
            HttpMethod = httpMethod;
            CheckSignature = checkSignature;
            Remark = remark;
            IsPublic = isPublic;
        }

        public string Name { get; set; }
        public string HttpMethod { get; set; }
        public bool CheckSignature { get; set; }
        public string Remark { get; set; }
        public bool IsPublic { get; set; }
    }
}
