/*
 * Builds an OleDb connection from application settings: when DbType is "1" it uses the SQL Server
 * string as is, otherwise it takes the Access string and maps its Data Source to a server file
 * path. Constr returns the resulting connection string, and GetString turns an array of indexes
 * into characters from a fixed table.
 */
using System.Data.SqlClient;
using System.Data.OleDb;
using System.Configuration;
using System.Text.RegularExpressions;
using System.Text;
using System.Web;
using System.Data;

namespace ValsaLia
{
    public class Conn
    {


        public OleDbConnection OleDbConn()
        {
            string sqlconn;
            //使用Web.config文件存储数据库连接字符串,可通过更改域连接字符串来兼容多种数据库系统
            if (ConfigurationManager.AppSettings["DbType"].ToString()=="1")
            {//是否是SQL Server时使用
                sqlconn = ConfigurationManager.AppSettings["SqlConnection"].ToString();
            }
            else
            {
                sqlconn = ConfigurationManager.AppSettings["AccessConnection"].ToString();
                // If the Access string does not match this pattern, it is used unchanged.
                Regex reg = new Regex("Provider=(?<Provider>.+);Data Source=(?<Path>.+)",RegexOptions.IgnoreCase);
                Match match = reg.Match(sqlconn);
                if (match.Success)
                { 
                    // MapPath runs through HttpContext.Current, so this branch needs an active web
                    // request.
                    sqlconn = "Provider="+match.Groups["Provider"].Value+";Data Source="+HttpContext.Current.Server.MapPath(match.Groups["Path"].Value);
                }

            }
            return new OleDbConnection(sqlconn);
        }

        public string Constr()
        {
            // Builds a connection, without opening it, only to read its string.
            return OleDbConn().ConnectionString;
        }

        /// <summary>
        /// 常用的随机密码生成1
        /// </summary>
        /// <param name="num">从字符串中取出的随机索引串</param>
        /// <returns></returns>
        public string GetString(int[] num)
        {
            string str = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789~!@#$%^&*()_+-={}[]:\";'<>?,./\\| ";
            StringBuilder strnumber = new StringBuilder();
            if (num.Length > 0)
            {

                for (int i = 0; i < num.Length; i++)
                {
                    // Each index must lie within the table, or an IndexOutOfRangeException is
                    // thrown; for example, {0, 26, 52} gives "aA0".
                    strnumber.Append(str[num[i]]);
                }
                return strnumber.ToString();
            }
            else
            {
                // An empty array yields an empty string.
                return "";
            }
        }

    }

}
