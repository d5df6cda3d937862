/*
 * Finds Web API methods by reflection and pages through them for an admin listing. InitApiMethod
 * scans the assemblies loaded from a bin path and keeps a static descriptor for each public static
 * string method marked with WebApiAttribute that takes one HttpRequestBase. PageList reads paging
 * and keyword values from the request data, fills the PageInfo and returns one page of the public
 * descriptors. InitApiMethod must run first, or WebApiMethods is null and PageList's Count call
 * throws.
 */
using System.Collections.Specialized;
using System.Linq;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Security.Cryptography;
using System.Web;
using ValsaLia.Utils;
using ValsaLia.Common;

namespace ValsaLia.BLL
{
    public class ApiAdminBLL
    {
        static List<WebApiDescriptor> _WebApiMethods;

        public List<WebApiDescriptor> WebApiMethods
        {
            get { return _WebApiMethods; }
        }

        public IEnumerable<WebApiDescriptor> PageList(MvcControllerContext context)
        {
            NameValueCollection nvc = context.Data;
            PageInfo pi = context.PageInfo;
            int currentPage = 1;
            // Only a numeric value overwrites pi.CurrentPage; otherwise the PageInfo keeps its
            // current page.
            if (nvc["currentPage"].IsInt())
            {
                currentPage = int.Parse(nvc["currentPage"]);
                pi.CurrentPage = currentPage;
            }

            int pageSize = pi.PageSize;
            if (nvc["pagesize"].IsInt())
            {
                pageSize = int.Parse(nvc["pagesize"]);
                pi.PageSize = pageSize;
            }

            string keyword = nvc["searchKeyword"];

            //生成记录数，和页数
            int recordCount = WebApiMethods.Count();
            // Ceiling division, for example 23 records at size 10 gives 23 / 10 + 1 = 3 pages. A
            // pagesize of 0 makes the modulo throw DivideByZeroException.
            int pageCount = (recordCount % pageSize) == 0 ? recordCount / pageSize : (recordCount / pageSize) + 1;

            // Both counts cover every scanned method, before the public and keyword filters below
            // are applied.
            pi.RecordCount = recordCount;
            pi.PageCount = pageCount;

            // With a keyword present, pagesize is parsed again when it is numeric.
            if (!string.IsNullOrEmpty(keyword) && nvc["pagesize"].IsInt())
            {
                pageSize = int.Parse(nvc["pagesize"]);
                pi.PageSize = pageSize;
            }

            //进行条件过滤
            var list = WebApiMethods.Where(c => c.IsPublic);
            if (!string.IsNullOrEmpty(keyword))
                list = list.Where(c => c.Name.IndexOf(keyword, StringComparison.OrdinalIgnoreCase) >= 0).ToList();


            // Split is given the PageInfo whose CurrentPage and PageSize were set above.
            return list.Split(pi);
        }


        /// <summary>
        /// 扫描所有的Api方法
        /// </summary>
        public static void InitApiMethod()
        {
            // The list is built once per process and shared by all instances through the static
            // field.
            if (_WebApiMethods == null)
            {
                if (_WebApiMethods != null) return;

                _WebApiMethods = new List<WebApiDescriptor>();

                Type[] types = GetTypes();

                int i = 1;
                // Ids start at 1 and follow discovery order, so after the sort by name they no
                // longer match list positions.
                for (int j = 0; j < types.Count(); j++)
                {
                    foreach (MethodInfo mi in types[j].GetMethods())
                    {
                        if (mi.IsDefined(typeof(WebApiAttribute), false))
                        {
                            if (mi.IsStatic && mi.ReturnType == typeof(string))
                            {
                                ParameterInfo[] pi = mi.GetParameters();
                                // Only a method with exactly one HttpRequestBase parameter is
                                // registered; other marked methods are skipped.
                                if (pi.Length == 1 && pi[0].ParameterType.Equals(typeof(HttpRequestBase)))
                                {
                                    Attribute att = mi.GetCustomAttribute(typeof(WebApiAttribute));

                                    Type type = att.GetType();
                                    // Attribute values are read by property name through
                                    // reflection, so the attribute must expose Name, Remark,
                                    // HttpMethod, CheckSignature and IsPublic with these types.
                                    string Name = (string) type.GetProperty("Name").GetValue(att, null);
                                    string Remark = (string) type.GetProperty("Remark").GetValue(att, null);
                                    string HttpMethod = (string) type.GetProperty("HttpMethod").GetValue(att, null);
                                    bool CheckSignature = (bool) type.GetProperty("CheckSignature").GetValue(att, null);
                                    bool IsPublic = (bool) type.GetProperty("IsPublic").GetValue(att, null);

                                    WebApiDescriptor wad = new WebApiDescriptor()
                                    {
                                        Id = i,
                                        Name = Name,
                                        Remark = Remark,
                                        CheckSignature = CheckSignature,
                                        HttpMethod = HttpMethod,
                                        MethodInfo = mi,
                                        IsPublic = IsPublic,
                                    };

                                    _WebApiMethods.Add(wad);
                                    i++;
                                }
                            }
                        }
                    }
                }

                _WebApiMethods = _WebApiMethods.OrderBy(c => c.Name).ToList();
            }
        }

        private static Type[] GetTypes()
        {
            List<Type> typelist = new List<Type>();

            // Keeps non-dynamic assemblies whose CodeBase contains "/bin/" after its first
            // character.
            Assembly[] assemblys = AppDomain.CurrentDomain.GetAssemblies().Where(c => !c.IsDynamic)
                .Where(c => c.CodeBase.IndexOf("/bin/", StringComparison.OrdinalIgnoreCase) > 0).ToArray();

            // Picks types with at least one public static method that carries WebApiAttribute
            // directly.
            Func<Type, bool> func = new Func<Type, bool>(delegate(Type t)
            {
                return t.GetMethods(BindingFlags.Public | BindingFlags.Static)
                    .Where(m => m.IsDefined(typeof(WebApiAttribute), false)).Count() > 0;
            });

            for (int i = 0; i < assemblys.Length; i++)
            {
                Type[] types = null;
                try
                {
                    // An assembly whose exported types cannot be loaded is skipped instead of
                    // stopping the scan.
                    types = assemblys[i].GetExportedTypes();
                }
                catch
                {
                    continue;
                }

                types = types.Where(func).ToArray();

                if (types.Count() > 0) typelist.AddRange(types);
            }

            return typelist.ToArray();
        }
    }
}
