using System.Data.Common;

namespace ValsaLia.Utils.ORM
{
    /// <summary>
    /// 事务状态
    /// </summary>
    public enum CurrentTransactionState
    {
        /// <summary>
        /// 未开启为0
        /// </summary>
        NotEnabled = 0,
        /// <summary>
        /// 开始为1
        /// </summary>
        Beign = 1,
        /// <summary>
        /// 已提交为3
        /// </summary>
        Commited = 3,
        /// <summary>
        /// 已回滚为2
        /// </summary>
        RollBack = 2
    }
}
