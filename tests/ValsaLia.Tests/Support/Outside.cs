using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace ValsaLia.Tests
{
    public static class Outside
    {
        // What a stand-in saved (stubs/OutsideServices), waiting a little for it to arrive.
        public static string Received(string prefix, string marker)
        {
            var folder = Environment.GetEnvironmentVariable("VALSALIA_TEST_OUTSIDE");
            for (int i = 0; i < 50; i++)
            {
                var text = Directory.Exists(folder) ? Directory.GetFiles(folder, prefix + "-*").Select(File.ReadAllText).FirstOrDefault(c => c.Contains(marker)) : null;
                if (text != null) return text;
                Thread.Sleep(200);
            }
            return null;
        }

        // The code in the (Base64) body of the mail sent to the address.
        public static string MailCode(string email)
        {
            var mail = Received("mail", email);
            var body = Regex.Split(mail.Replace("\r", ""), "\n\n")[1];
            return Regex.Match(Encoding.UTF8.GetString(Convert.FromBase64String(Regex.Replace(body, "\\s", ""))), "\\d{4,}").Value;
        }
    }
}
