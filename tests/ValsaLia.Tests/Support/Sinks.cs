using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace ValsaLia.Tests.Support
{
    // Stands in for the Aliyun SMS service at the site's SmsApiUrl (Web.config, http://127.0.0.1:8092/):
    // keeps the query string of each SendSms call and answers {"Code":"OK"}.
    public sealed class SmsSink : IDisposable
    {
        private readonly HttpListener _Listener = new HttpListener();
        public readonly BlockingCollection<string> Received = new BlockingCollection<string>();

        public SmsSink(int port = 8092)
        {
            _Listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            _Listener.Start();
            new Thread(() =>
            {
                while (_Listener.IsListening)
                {
                    HttpListenerContext context;
                    try { context = _Listener.GetContext(); } catch { return; }
                    Received.Add(WebUtility.UrlDecode(context.Request.Url.Query));
                    var body = Encoding.UTF8.GetBytes("{\"Code\":\"OK\",\"Message\":\"OK\"}");
                    context.Response.ContentType = "application/json";
                    context.Response.OutputStream.Write(body, 0, body.Length);
                    context.Response.Close();
                }
            }) { IsBackground = true }.Start();
        }

        public void Dispose() { _Listener.Close(); }
    }

    // Stands in for the SMTP server of /Config/Email.config (127.0.0.1:2525): accepts every mail and
    // keeps its DATA text.
    public sealed class SmtpSink : IDisposable
    {
        private readonly TcpListener _Listener;
        public readonly BlockingCollection<string> Received = new BlockingCollection<string>();

        public SmtpSink(int port = 2525)
        {
            _Listener = new TcpListener(IPAddress.Loopback, port);
            _Listener.Start();
            new Thread(() =>
            {
                while (true)
                {
                    TcpClient client;
                    try { client = _Listener.AcceptTcpClient(); } catch { return; }
                    using (client)
                    using (var stream = client.GetStream())
                    using (var reader = new StreamReader(stream, Encoding.ASCII))
                    using (var writer = new StreamWriter(stream, Encoding.ASCII) { AutoFlush = true, NewLine = "\r\n" })
                    {
                        writer.WriteLine("220 sink");
                        var data = new StringBuilder();
                        bool inData = false;
                        string line;
                        while ((line = reader.ReadLine()) != null)
                        {
                            if (inData)
                            {
                                if (line == ".") { inData = false; Received.Add(data.ToString()); data.Clear(); writer.WriteLine("250 ok"); }
                                else data.AppendLine(line);
                                continue;
                            }
                            var command = line.Length >= 4 ? line.Substring(0, 4).ToUpperInvariant() : line;
                            if (command == "DATA") { inData = true; writer.WriteLine("354 go on"); }
                            else if (command == "QUIT") { writer.WriteLine("221 bye"); break; }
                            else writer.WriteLine("250 ok");
                        }
                    }
                }
            }) { IsBackground = true }.Start();
        }

        public void Dispose() { _Listener.Stop(); }
    }
}
