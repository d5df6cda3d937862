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
        /// 会员收件箱绑定栏目id
        /// </summary>
        public int MemberNoticeColumnId { get; set; }
        /// <summary>
        /// 系统通知栏目id
        /// </summary>
        public int AdminNoticeColumnId { get; set; }
        /// <summary>
        /// 会员是否允许更改用户名
        /// </summary>
        public int CanModifyUsername { get; set; }
        /// <summary>
        /// 用户完善字段后才能跳转会员中心
        /// </summary>
        public int LoginedMustFillInformation { get; set; }
        /// <summary>
        /// 默认跳转链接，默认是会员中心首页
        /// </summary>
        public string HomeLink { get; set; }
    }
}
