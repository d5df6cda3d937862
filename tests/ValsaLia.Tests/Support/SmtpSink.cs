using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace ValsaLia.Tests.Support
{
    // Test stand-in for the SMTP server the site sends e-mail codes to (Config/Email.config: 127.0.0.1:2525):
    // accepts one message and keeps it.
    public sealed class SmtpSink : IDisposable
    {
        private readonly TcpListener _Listener;
        private readonly Task<string> _Message;

        public SmtpSink()
        {
            // Another process may hold the port for a while; wait for it.
            for (var tries = 0; ; tries++)
            {
                try
                {
                    _Listener = new TcpListener(IPAddress.Loopback, 2525);
                    _Listener.Start();
                    break;
                }
                catch (SocketException) when (tries < 240)
                {
                    Thread.Sleep(500);
                }
            }
            _Message = Task.Run(() => Receive());
        }

        private string Receive()
        {
            using (var client = _Listener.AcceptTcpClient())
            using (var stream = client.GetStream())
            using (var reader = new StreamReader(stream, Encoding.ASCII))
            using (var writer = new StreamWriter(stream, Encoding.ASCII) { NewLine = "\r\n", AutoFlush = true })
            {
                var message = new StringBuilder();
                writer.WriteLine("220 localhost");
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    var command = line.ToUpperInvariant();
                    if (command == "DATA")
                    {
                        writer.WriteLine("354 end with .");
                        while ((line = reader.ReadLine()) != null && line != ".") message.AppendLine(line);
                        writer.WriteLine("250 queued");
                    }
                    else if (command == "QUIT")
                    {
                        writer.WriteLine("221 bye");
                        break;
                    }
                    else
                    {
                        writer.WriteLine("250 ok");
                    }
                }
                return message.ToString();
            }
        }

        // The six-digit code in the body of the received message (base64 bodies decoded).
        public string Code()
        {
            Assert(_Message.Wait(TimeSpan.FromSeconds(30)), "no e-mail reached the SMTP sink");
            var parts = new Regex("\r?\n\r?\n").Split(_Message.Result, 2);
            var body = parts.Length > 1 ? parts[1] : parts[0];
            if (Regex.IsMatch(parts[0], "Content-Transfer-Encoding:\\s*base64", RegexOptions.IgnoreCase))
            {
                body = Encoding.UTF8.GetString(Convert.FromBase64String(Regex.Replace(body, "\\s", "")));
            }
            return Regex.Match(body, "\\d{6}").Value;
        }

        private static void Assert(bool condition, string message)
        {
            if (!condition) throw new TimeoutException(message);
        }

        public void Dispose()
        {
            _Listener.Stop();
        }
    }
}
