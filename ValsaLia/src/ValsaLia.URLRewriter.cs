/*
 * Rewrites friendly request paths onto /index.aspx with query-string parameters, in an ASP.NET
 * HTTP module. On each request start, the lowercased path is checked against excluded folders and
 * then against five path markers. The first marker found picks one helper, which parses the path
 * with a regex and builds the new target. Each helper returns the path unchanged when its pattern
 * does not match, so RewritePath then keeps the request where it was.
 */
using System;
using System.IO;

using System.Web;
using System.Configuration;
using System.Text.RegularExpressions;

namespace ValsaLia
{
    /// <summary>
    /// Http模块实现URL重写
    /// </summary>
    public class UrlReWriteModule : IHttpModule
	{
		/// <summary>
		/// Registers the handler once per application instance, so every request passes through
		/// context_BeginRequest before any page runs.
		/// </summary>
		public void Init(HttpApplication context)
		{
			context.BeginRequest += new System.EventHandler(context_BeginRequest);


		}
		public void Dispose()
		{

		}

        private void context_BeginRequest(object sender, System.EventArgs e)
		{
				HttpContext context = ((HttpApplication) sender).Context;
				// Lowercasing makes all the marker checks case-insensitive, and it also means the
				// captured groups reach the query string in lowercase.
				string Url = context.Request.Path.ToLower();

				//只有Url或/为域名根目录的情况下进行链接重写，以免“分栏管理员后台”被重写导致无法访问
				if(Url.IndexOf(ConfigurationManager.AppSettings["ManageDirectory"].ToString())>=0 || Url.IndexOf("/include/")>=0 || Url.IndexOf("/member/")>=0 || Url.IndexOf("/order/")>=0){
				}else{


					// The checks are tried in order and only the first hit rewrites, so a path
					// holding several markers is handled by the earliest branch.
					if (Url.IndexOf("/index.aspx")> 0){
						context.RewritePath(ValsaLia_Index_Url(Url ));
					}else if (Url.IndexOf("/lanmu_")>=0){
						context.RewritePath(ValsaLia_Lanmu_Url(Url ));
					}else if (Url.IndexOf("/nav_")>0){
						context.RewritePath(ValsaLia_Nav_Url(Url ));
                    }else if (Url.IndexOf("/category_") > 0){
						context.RewritePath(ValsaLia_Category_Url(Url ));
                     }else if (Url.IndexOf("/detail_")> 0){
						context.RewritePath(ValsaLia_Detail_Url(Url));
                    }
                }
		}

        /// <summary>
        /// 首页Url链接重写
        /// </summary>
        /// <param name="Url">传入的Url地址</param>
        /// <returns></returns>
        private string ValsaLia_Index_Url(string Url)
		{
            // Example: "/en/index.aspx" becomes "/index.aspx?language=en", and the group may be
            // empty, as in "//index.aspx".
            Regex re = new Regex(@"/([a-zA-Z]{0,2})/index.aspx", RegexOptions.IgnoreCase);
			if (re.IsMatch(Url))				
			{
				Match m = re.Match(Url, 0);
				return "/index.aspx"
                + "?language="+ m.Groups[1]
                ;

			}else
			{
				return Url;
			}
		}
        /// <summary>
        /// 独立页面Url链接重写
        /// </summary>
        /// <param name="Url">传入的Url地址</param>
        /// <returns></returns>
        private string ValsaLia_Lanmu_Url(string Url)
		{
            // Example: "/en/lanmu_5.aspx" becomes "/index.aspx?language=en&menuid=5".
            Regex re = new Regex(@"([a-zA-Z]{0,2})/lanmu_([0-9]+).aspx", RegexOptions.IgnoreCase);
			if (re.IsMatch(Url))				
			{
				Match m = re.Match(Url, 0);
				return "/index.aspx"
                + "?language="+ m.Groups[1]+ "&menuid="+ m.Groups[2]
                ;

			}else
			{
				return Url;
			}
		}
        /// <summary>
        /// 列表页Url链接重写
        /// </summary>
        /// <param name="Url">传入的Url地址</param>
        /// <returns></returns>
        private string ValsaLia_Nav_Url(string Url)
		{
            // Example: "/en/news/nav_3_12.aspx" gives
            // "/index.aspx?language=en&type=news&menuid=3&lanmuid=12".
            Regex re = new Regex(@"([a-zA-Z]{0,2})/([a-zA-Z]+)/nav_([0-9]+)_([0-9]+).aspx", RegexOptions.IgnoreCase);
			Regex re_1 = new Regex(@"([a-zA-Z]{0,2})/([a-zA-Z]+)/nav_([0-9]+)_([0-9]+)_([0-9]+).aspx", RegexOptions.IgnoreCase);

            // A three-number path such as "nav_3_12_2.aspx" fails the first pattern and falls to
            // re_1, which adds page=2.
            if (re.IsMatch(Url))				
			{
				Match m = re.Match(Url, 0);
				return "/index.aspx"
                + "?language="+ m.Groups[1]+ "&type="+ m.Groups[2]+ "&menuid="+ m.Groups[3]+ "&lanmuid="+ m.Groups[4]

                ;

			}else if (re_1.IsMatch(Url))				
			{
				Match m = re_1.Match(Url, 0);
				return "/index.aspx"
                + "?language="+ m.Groups[1]+ "&type="+ m.Groups[2]+ "&menuid="+ m.Groups[3]+ "&lanmuid="+ m.Groups[4]+ "&page="+ m.Groups[5]

                ;

			}else
			{
				return Url;
			}
		}

       /// <summary>
        /// 商品列表Url链接重写
        /// </summary>
        /// <param name="Url">传入的Url地址</param>
        /// <returns></returns>
        private string ValsaLia_Category_Url(string Url)
		{
            // Example: "/en/shop/category_1_2_3.aspx" gives language=en, type=shop, menuid=1,
            // lanmuid=2 and categoryid=3.
            Regex re = new Regex(@"([a-zA-Z]{0,2})/([a-zA-Z]+)/category_([0-9]+)_([0-9]+)_([0-9]+).aspx", RegexOptions.IgnoreCase);
			Regex re_1 = new Regex(@"([a-zA-Z]{0,2})/([a-zA-Z]+)/category_([0-9]+)_([0-9]+)_([0-9]+)_([0-9]+).aspx", RegexOptions.IgnoreCase);
			// A four-number path fails this pattern and is matched by re_1, whose last number
			// becomes page.
			if (re.IsMatch(Url))				
			{
				Match m = re.Match(Url, 0);
				return "/index.aspx"
                + "?language="+ m.Groups[1]+ "&type="+ m.Groups[2]+ "&menuid="+ m.Groups[3]+ "&lanmuid="+ m.Groups[4]+ "&categoryid="+m.Groups[5]
                ;

			}else if (re_1.IsMatch(Url))				
			{
				Match m = re_1.Match(Url, 0);
				return "/index.aspx"
                + "?language="+ m.Groups[1]+ "&type="+ m.Groups[2]+ "&menuid="+ m.Groups[3]+ "&lanmuid="+ m.Groups[4]+ "&categoryid="+m.Groups[5]+ "&page="+ m.Groups[6]                
                ;

			}else
			{
				return Url;
			}
		}
        /// <summary>
        /// 内容页Url链接重写
        /// </summary>
        /// <param name="Url">传入的Url地址</param>
        /// <returns></returns>
        private string ValsaLia_Detail_Url(string Url)
		{
            // Example: "/en/news/detail_1_2_9.aspx" gives language=en, type=news, menuid=1,
            // lanmuid=2 and infoid=9.
            Regex re = new Regex(@"([a-zA-Z]{0,2})/([a-zA-Z]+)/detail_([0-9]+)_([0-9]+)_([0-9]+).aspx", RegexOptions.IgnoreCase);
			if (re.IsMatch(Url))				
			{
				Match m = re.Match(Url, 0);
				return "/index.aspx"
                + "?language="+ m.Groups[1]+ "&type="+ m.Groups[2]+ "&menuid="+ m.Groups[3]+ "&lanmuid="+ m.Groups[4]+ "&infoid="+ m.Groups[5]
                ;

			}else
			{
				// Returning the input path keeps the request on its original resource when the
				// detail pattern does not match.
				return Url;
			}
		}



	}
}
