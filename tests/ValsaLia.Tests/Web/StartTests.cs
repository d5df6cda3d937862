using Xunit;

namespace ValsaLia.Tests.Web
{
    // The program starts under fastcgi-mono-server4 behind nginx; uninstalled, every page leads to the installer.
    public class StartTests
    {
        [Fact]
        public void Uninstalled_site_opens_the_installer_first_step()
        {
            using (var browser = TestSite.Browser())
            {
                var response = browser.GetAsync(TestSite.Url("/")).Result;
                Assert.Equal(System.Net.HttpStatusCode.OK, response.StatusCode);
                Assert.EndsWith("/Initialization/Install", response.RequestMessage.RequestUri.AbsolutePath.TrimEnd('/'));
                Assert.Contains("第一步", response.Content.ReadAsStringAsync().Result);
            }
        }
    }
}
