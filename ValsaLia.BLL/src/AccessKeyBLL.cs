/*
 * Looks up an access key's secret and authorizations by key id among the rows GetList reads from
 * the pa_accessKey table.
 */
using System.Collections.Generic;
using System.Linq;
using ValsaLia.DAL;
using ValsaLia.Utils.ORM;
using ValsaLia.Common;

namespace ValsaLia.BLL
{
    public class AccessKeyBLL
    {
        DataBaseContext _DbContext;
        string _Table;

        public AccessKeyBLL(DataBaseContext dbContext = null)
        {
            _Table = "pa_accessKey";
            _DbContext = dbContext ?? DbHelper.DbContext();
        }

        public string GetAccessKeySecret(string accessKeyId, out string authorizations)
        {
            // Filtering runs over the whole returned list; if ids repeat, the first matching row
            // wins.
            var m = GetList().Where(c => c.AccessKeyId == accessKeyId).FirstOrDefault();

            // Set before the null check so an unknown id yields null for both outputs.
            authorizations = null;

            if (m == null)
            {
                return null;
            }

            authorizations = m.Authorizations;
            return m.AccessKeySecret;
        }

        public IEnumerable<dynamic> GetList()
        {
            return QueryToDynamic.CacheQuery(_DbContext, _Table);
        }
    }
}
