using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using ValsaLia.BLL;
using ValsaLia.Common;
using ValsaLia.Utils;
using Xunit;

namespace ValsaLia.Tests.Bll
{
    // The admin home's platform notice (NoticeBLL.GetCmsNotice), with CmsNoticeApi pointed at a
    // listener on this machine.
    [Collection("bll")]
    public class NoticeTests
    {
        [Fact]
        public void Platform_notice_falls_back_to_the_last_answer_when_the_api_fails()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/notice/";
            probe.Stop();
            var config = ConfigModelBase<CmsConfig>.Get();
            var api = config.CmsNoticeApi;
            config.CmsNoticeApi = url;
            try
            {
                using (var listener = new HttpListener())
                {
                    listener.Prefixes.Add(url);
                    listener.Start();
                    foreach (var title in new[] { "first", "second" })
                    {
                        var answer = Task.Run(() =>
                        {
                            var context = listener.GetContext();
                            var body = Encoding.UTF8.GetBytes("[{\"title\":\"" + title + "\"}]");
                            context.Response.OutputStream.Write(body, 0, body.Length);
                            context.Response.Close();
                        });
                        CacheHelper.Remove("CmsOfficialNotice");
                        Assert.Equal(title, (string)NoticeBLL.GetCmsNotice().Single().title);
                        answer.Wait();
                    }
                }
                CacheHelper.Remove("CmsOfficialNotice");
                Assert.Equal("second", (string)NoticeBLL.GetCmsNotice().Single().title);
            }
            finally
            {
                config.CmsNoticeApi = api;
                CacheHelper.Remove("CmsOfficialNotice");
            }
        }
    }
}
