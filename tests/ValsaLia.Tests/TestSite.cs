using System;
using System.Net;
using System.Net.Http;

namespace ValsaLia.Tests
{
    // The running site that test.sh starts (VALSALIA_TEST_SITE), reached as a browser would, with cookies.
    public static class TestSite
    {
        public static string Url(string path)
        {
            return (Environment.GetEnvironmentVariable("VALSALIA_TEST_SITE") ?? "http://127.0.0.1:18080") + path;
        }

        public static HttpClient Browser()
        {
            var handler = new HttpClientHandler { CookieContainer = new CookieContainer(), AllowAutoRedirect = true };
            return new HttpClient(handler) { Timeout = TimeSpan.FromMinutes(3) };
        }
    }
}
