using System;
using System.Collections.Generic;
using System.Net.Http;
using Xunit;

namespace ValsaLia.Tests.Web
{
    [CollectionDefinition("site")]
    public class SiteCollection : ICollectionFixture<SiteFixture>
    {
    }

    // The site that test.sh starts, shared by the tests that go through HTTP. It keeps what the site
    // answered before it was installed, then walks the installer once (with a refused step of each
    // kind first) the way a browser does, and keeps the answers for the tests.
    public class SiteFixture
    {
        public const string AdminName = "admin";
        public const string AdminPassword = "admin123";
        public const string AdminPath = "admin";

        private readonly object _Lock = new object();

        public SiteFixture()
        {
            using (var browser = TestSite.Browser())
            {
                var response = browser.GetAsync(TestSite.Url("/")).Result;
                FirstPageUrl = response.RequestMessage.RequestUri.AbsolutePath;
                FirstPage = response.Content.ReadAsStringAsync().Result;
            }
        }

        public string FirstPageUrl { get; private set; }
        public string FirstPage { get; private set; }
        public string UnreachableDatabaseAnswer { get; private set; }
        public string SetConfigAnswer { get; private set; }
        public string WeakPasswordAnswer { get; private set; }
        public string SetAdminerAnswer { get; private set; }
        public string OverPage { get; private set; }

        public void EnsureInstalled()
        {
            lock (_Lock)
            {
                if (OverPage != null) return;
                using (var browser = TestSite.Browser())
                {
                    browser.GetAsync(TestSite.Url("/Initialization/Install/Step3/")).Result.EnsureSuccessStatusCode();
                    var config = new Dictionary<string, string>
                    {
                        { "dbServer", "127.0.0.1,1" }, { "dbName", "valsalia_test" }, { "dbUser", "sa" }, { "dbPass", "test" },
                        { "Domain", TestSite.Url("").Replace("127.0.0.1", "localhost") }, { "AdminPath", AdminPath }, { "DomainConstraint", "" }
                    };
                    UnreachableDatabaseAnswer = Post(browser, "/Initialization/Install/SetConfig/", config);
                    config["dbServer"] = Environment.GetEnvironmentVariable("VALSALIA_TEST_SQL") ?? "127.0.0.1,14331";
                    // The step rewrites Web.config, and the restart that follows can cut its own answer short: a
                    // browser would send it again.
                    for (var i = 0; i < 3 && (SetConfigAnswer ?? "").IndexOf("State", StringComparison.Ordinal) < 0; i++)
                    {
                        SetConfigAnswer = Post(browser, "/Initialization/Install/SetConfig/", config);
                        WaitFor("/Initialization/Install/Step4/", "第四步");
                    }
                    WeakPasswordAnswer = Post(browser, "/Initialization/Install/SetAdminer/", new Dictionary<string, string> { { "username", AdminName }, { "password", "12" } });
                    // The restart after SetConfig can also come while this step runs, and cut it short: sent again too.
                    for (var i = 0; i < 3 && (SetAdminerAnswer ?? "").IndexOf("State", StringComparison.Ordinal) < 0; i++)
                    {
                        SetAdminerAnswer = Post(browser, "/Initialization/Install/SetAdminer/", new Dictionary<string, string> { { "username", AdminName }, { "password", AdminPassword } });
                        WaitFor("/Initialization/Install/Step4/", "第四步");
                    }
                    OverPage = browser.GetAsync(TestSite.Url("/Initialization/Install/Over/")).Result.Content.ReadAsStringAsync().Result;
                }
                System.Threading.Thread.Sleep(2000);
                WaitFor("/" + AdminPath + "/login/", "后台登录");
            }
        }

        // The installer's steps rewrite Web.config, which restarts the site: wait until it answers again.
        private static void WaitFor(string path, string text)
        {
            for (var i = 0; i < 40; i++)
            {
                using (var browser = TestSite.Browser())
                {
                    browser.Timeout = TimeSpan.FromSeconds(15);
                    try
                    {
                        if (browser.GetAsync(TestSite.Url(path)).Result.Content.ReadAsStringAsync().Result.Contains(text)) return;
                    }
                    catch (AggregateException)
                    {
                    }
                }
                System.Threading.Thread.Sleep(1000);
            }
        }

        public static string Post(HttpClient browser, string path, Dictionary<string, string> form)
        {
            return browser.PostAsync(TestSite.Url(path), new FormUrlEncodedContent(form)).Result.Content.ReadAsStringAsync().Result;
        }
    }
}
