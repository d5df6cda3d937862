using ValsaLia.Utils;

namespace ValsaLia.Common
{
    /// <summary>
    /// 会员中心配置
    /// </summary>
    [ConfigFile("/Config/MemberCenter.config")]
    public class MemberCenterConfig : ConfigModelBase<MemberCenterConfig>
    {
        /// <summary>
        /// 会员公告栏目ID
        /// </summary>
        public int MemberNoticeColumnId { get; set; }

        /// <summary>
        /// 管理员公告栏目ID
        /// </summary>
        public int AdminNoticeColumnId { get; set; }

        /// <summary>
        /// 允许修改用户名
        /// </summary>
        public int CanModifyUsername { get; set; }

        /// <summary>
        /// 登录后必须完善信息
        /// </summary>
        public int LoginedMustFillInformation { get; set; }

        /// <summary>
        /// 会员中心首页链接
        /// </summary>
        public string HomeLink { get; set; }
    }
}
