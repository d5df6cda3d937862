using System;
using System.Reflection;

namespace ValsaLia.Common
{
    /// <summary>
    /// WebApi描述类
    /// </summary>
    [Serializable]
    public class WebApiDescriptor
    {
        /// <summary>
        /// API执行ID
        /// </summary>
        public int Id { get; set; }
        /// <summary>
        /// API名称
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// API备注
        /// </summary>
        public string Remark { get; set; }
        /// <summary>
        /// 请求方式
        /// </summary>
        public string  HttpMethod { get; set; }
        /// <summary>
        /// 是面开启参数签名验证
        /// </summary>
        public bool CheckSignature { get; set; }
        /// <summary>
        /// 是否为公共API,不需要验签ID，任何人都能访问
        /// </summary>
        public bool IsPublic { get; set; }
        /// <summary>
        /// 自定义类的方法
        /// </summary>
        public MethodInfo MethodInfo { get; set; }
    }
}
