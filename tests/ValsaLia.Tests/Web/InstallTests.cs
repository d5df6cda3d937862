/*
 * Checks the installer recorded by the shared SiteFixture: the page an uninstalled site opens
 * first, the answers of the config and administrator steps, and the state after the restart. Tests
 * call EnsureInstalled and then only read the answers and pages the fixture kept. They also send a
 * few requests to confirm the installer is closed.
 */
using System.Net;
using Xunit;

namespace ValsaLia.Tests.Web
{
    // The program starts under fastcgi-mono-server4 behind nginx; uninstalled, it opens the installer,
    // whose steps create the database through the SQL Server replacement and restart the site installed.
    [Collection("site")]
    public class InstallTests
    {
        private readonly SiteFixture _Site;

        public InstallTests(SiteFixture site)
        {
            _Site = site;
        }

        [Fact]
        public void Uninstalled_site_opens_the_installer_first_step()
        {
            // TrimEnd removes any trailing slash so that only the path itself is compared.
            Assert.Equal("/Initialization/Install", _Site.FirstPageUrl.TrimEnd('/'));
            Assert.Contains("第一步", _Site.FirstPage);
        }

        [Fact]
        public void Installer_creates_the_database_and_the_administrator_and_the_site_restarts_installed()
        {
            _Site.EnsureInstalled();
            Assert.Contains("\"State\":1", _Site.SetConfigAnswer);
            Assert.Contains("\"State\":1", _Site.SetAdminerAnswer);
            Assert.Contains("/" + SiteFixture.AdminPath + "/login/", _Site.OverPage);
            using (var browser = TestSite.Browser())
            {
                var installer = browser.GetAsync(TestSite.Url("/Initialization/Install/Step3/")).Result.Content.ReadAsStringAsync().Result;
                // After installation, the installer's step pages answer with a notice that the
                // wizard is closed.
                Assert.Contains("安装向导已关闭", installer);
                var login = browser.GetAsync(TestSite.Url("/" + SiteFixture.AdminPath + "/login/")).Result;
                // RequestUri is the address after redirects, so this shows the login page was not
                // redirected back to the installer.
                Assert.DoesNotContain("/Initialization/Install", login.RequestMessage.RequestUri.AbsolutePath);
            }
        }

        [Fact]
        public void Installer_refuses_an_unreachable_database_and_a_weak_password_with_its_own_messages()
        {
            _Site.EnsureInstalled();
            Assert.Contains("数据库连接失败", _Site.UnreachableDatabaseAnswer);
            Assert.Contains("密码强度不满足", _Site.WeakPasswordAnswer);
        }
    }
}
