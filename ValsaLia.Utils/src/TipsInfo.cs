using System;

namespace ValsaLia.Utils
{
    /// <summary>
    /// Defaults describe success (State 1, HttpCode OK, Msg "success"), so an untouched instance
    /// reports success.
    /// </summary>
    [Serializable]
    public class TipsInfo
    {
        /// <summary>
        /// 返回状态
        /// </summary>
        public int State { get; set; } = 1;
        /// <summary>
        /// http状态吗
        /// </summary>
        public HttpCodeEnum HttpCode { get; set; } = HttpCodeEnum.OK;

        /// <summary>
        /// 返回描述
        /// </summary>
        public string Msg { get; set; } = "success";

        /// <summary>
        /// 返回详情
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// 返回数据
        /// </summary>
        public dynamic Data { get; set; }

        /// <summary>
        /// 返回Else头
        /// </summary>
        public object Header { get; set; }
    }
}
