using Dapper;

namespace ValsaLia.Utils.ORM
{
    /// <summary>
    /// 实现参数化Sql查询
    /// </summary>
    public class DynamicDbParameters : DynamicParameters
    {
        /// <summary>
        /// Starts with no parameters, so Dapper gets an empty parameter set.
        /// </summary>
        public DynamicDbParameters()
        {
        }

        /// <summary>
        /// 扩展 AppendDynamic 参数
        /// </summary>
        public DynamicDbParameters(object template) : base(template)
        {
        }
    }
}
