using System;

namespace ValsaLia.BLL
{
    /// <summary>
    /// 安装插件、系统组件信息
    /// </summary>
    public class AppInstallInfo
    {
        /// <summary>
        /// 应用类别
        /// </summary>
        public string AppType { get; set; }
        /// <summary>
        /// 应用名称
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// 安装包HTTP文件(加密的http文件地址)
        /// </summary>
        public string HttpPackage { get; set; }
        /// <summary>
        /// Sql脚本文件地址
        /// </summary>
        public string HttpSqlFile { get; set; }
        /// <summary>
        /// 安装包GUID标记
        /// </summary>
        public string Guid { get; set; }
        /// <summary>
        /// 安装包绝对路径
        /// </summary>
        public string Package { get; set; }
        /// <summary>
        /// 是否覆盖安装
        /// </summary>
        public bool OverlayFile { get; set; }
        /// <summary>
        /// 安装授权码(为了商业版授权处理)
        /// </summary>
        public string License { get; set; }
        /// <summary>
        /// 是本地安装吗
        /// </summary>
        public bool IsLocalInstall { get; set; }

        /// <summary>
        /// 应用卡片中相关数据信息
        /// </summary>
        public string Url { get; set; }
        /// <summary>
        /// 作者
        /// </summary>
        public string Author { get; set; }
        /// <summary>
        /// 应用信息卡  标题
        /// </summary>
        public string Title { get; set; }
        /// <summary>
        /// 应用信息卡 应用摘要
        /// </summary>
        public string Summary { get; set; }
    }
}
