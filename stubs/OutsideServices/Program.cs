// OutsideServices: stand-ins, on 127.0.0.1, for the outside servers the site talks to, reached through
// the settings the site already has. Each saves what it receives as a file in the folder given on the
// command line, so tests can read it.
//  - an SMTP server (Config/Email.config host/port, 127.0.0.1:2525): accepts every message and saves
//    it as mail-*.eml;
//  - the Aliyun SMS service (Web.config appSetting SmsApiUrl, http://127.0.0.1:8092/): answers the
//    SendSms request with {"Code":"OK"} and saves its query parameters as sms-*.txt;
//  - the maker's remote APIs (Config/CmsConfig.config, http://127.0.0.1:8090/{PluginMarket,
//    TemplateMarket, CmsInformation, CmsNotice, CmsUpgrade, PluginInstall, PluginUpgrade,
//    PluginLicense}): answer with nothing to install or upgrade and save each request as api-*.txt.
//
// Usage: dotnet OutsideServices.dll <folder> [smtpPort=2525] [smsPort=8092] [apiPort=8090]
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

static class Program
{
    static string Folder;
    static int Count;

    static void Main(string[] args)
    {
        Folder = Path.GetFullPath(args[0]);
        Directory.CreateDirectory(Folder);
        int smtpPort = args.Length > 1 ? int.Parse(args[1]) : 2525;
        int smsPort = args.Length > 2 ? int.Parse(args[2]) : 8092;
        int apiPort = args.Length > 3 ? int.Parse(args[3]) : 8090;

        var smtp = new TcpListener(IPAddress.Loopback, smtpPort);
        smtp.Start();
        Task.Run(() => { while (true) { var client = smtp.AcceptTcpClient(); Task.Run(() => Smtp(client)); } });
        Http(smsPort, Sms);
        Http(apiPort, Api);
        Console.WriteLine($"SMTP 127.0.0.1:{smtpPort}, SMS http://127.0.0.1:{smsPort}/, APIs http://127.0.0.1:{apiPort}/, saving to {Folder}");
        Thread.Sleep(Timeout.Infinite);
    }

    static void Save(string prefix, string text)
    {
        var name = $"{prefix}-{DateTime.Now:yyyyMMddHHmmssfff}-{Interlocked.Increment(ref Count)}";
        File.WriteAllText(Path.Combine(Folder, name + ".tmp"), text);
        File.Move(Path.Combine(Folder, name + ".tmp"), Path.Combine(Folder, name + (prefix == "mail" ? ".eml" : ".txt")));
    }

    static void Smtp(TcpClient client)
    {
        using (client)
        using (var stream = client.GetStream())
        using (var reader = new StreamReader(stream, new UTF8Encoding(false)))
        using (var writer = new StreamWriter(stream, new UTF8Encoding(false)) { NewLine = "\r\n", AutoFlush = true })
        {
            writer.WriteLine("220 127.0.0.1 SMTP stand-in");
            var envelope = new StringBuilder();
            string line;
            while ((line = reader.ReadLine()) != null)
            {
                var command = line.Length >= 4 ? line.Substring(0, 4).ToUpperInvariant() : line.ToUpperInvariant();
                // EHLO advertises only 8BITMIME, with no AUTH or STARTTLS. Every command not
                // handled here, AUTH included, gets 250 OK, so any sender and recipient is
                // accepted, unlike a real SMTP server, which can refuse them.
                if (command == "EHLO") { writer.WriteLine("250-127.0.0.1"); writer.WriteLine("250 8BITMIME"); }
                else if (command == "MAIL" || command == "RCPT") { envelope.AppendLine("X-Envelope: " + line); writer.WriteLine("250 OK"); }
                else if (command == "DATA")
                {
                    writer.WriteLine("354 End data with <CR><LF>.<CR><LF>");
                    var data = new StringBuilder(envelope.ToString());
                    while ((line = reader.ReadLine()) != null && line != ".") data.AppendLine(line.StartsWith("..") ? line.Substring(1) : line);
                    Save("mail", data.ToString());
                    envelope.Clear();
                    writer.WriteLine("250 OK queued");
                }
                else if (command == "QUIT") { writer.WriteLine("221 Bye"); return; }
                else writer.WriteLine("250 OK");
            }
        }
    }

    static void Http(int port, Func<HttpListenerRequest, string, string> answer)
    {
        var listener = new HttpListener();
        listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        listener.Start();
        Task.Run(() =>
        {
            while (true)
            {
                var context = listener.GetContext();
                string body;
                using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8)) body = reader.ReadToEnd();
                var bytes = Encoding.UTF8.GetBytes(answer(context.Request, body));
                context.Response.ContentType = "application/json; charset=utf-8";
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        });
    }

    /// <summary>
    /// Always answers OK without checking the signature, the access key or the parameters, unlike
    /// the Aliyun SMS service, which rejects bad requests.
    /// </summary>
    static string Sms(HttpListenerRequest request, string body)
    {
        var text = new StringBuilder();
        foreach (string key in request.QueryString) text.AppendLine(key + "=" + request.QueryString[key]);
        Save("sms", text.ToString());
        return "{\"Code\":\"OK\",\"Message\":\"OK\"}";
    }

    static string Api(HttpListenerRequest request, string body)
    {
        Save("api", request.HttpMethod + " " + request.RawUrl + "\n" + body);
        switch (request.Url.AbsolutePath.Trim('/').ToLowerInvariant())
        {
            case "pluginmarket":
            case "templatemarket":
                return "{\"PageInfo\":{\"CurrentPage\":1,\"PageSize\":15,\"RecordCount\":0,\"PageCount\":0},\"Data\":[]}";
            case "cmsnotice":
                return "[]";
            case "cmsupgrade":
            case "pluginupgrade":
                return "{\"State\":1,\"Msg\":\"已是最新版本，没有可用的升级\",\"Data\":[]}";
            case "plugininstall":
                return "{\"State\":0,\"Msg\":\"没有可安装的应用\",\"Data\":null}";
            case "pluginlicense":
                return "{\"State\":0,\"Msg\":\"没有该应用的授权\",\"Data\":null}";
            default:
                return "{\"State\":1,\"Msg\":\"\",\"Data\":null}";
        }
    }
}
