// Stand-in for the commercial Aspose.Words library (not used here): only the members that
// ValsaLia.Utils.WordHelper calls. It turns the paragraphs of a .docx file into plain HTML.
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml.Linq;

namespace Aspose.Words
{
    public class Document
    {
        private static readonly XNamespace W = "http://schemas.openxmlformats.org/wordprocessingml/2006/main";
        private readonly string[] _Paragraphs;

        public Document(string fileName)
        {
            using (var zip = ZipFile.OpenRead(fileName))
            using (var stream = zip.GetEntry("word/document.xml").Open())
            {
                _Paragraphs = XDocument.Load(stream).Descendants(W + "p")
                    .Select(p => string.Concat(p.Descendants(W + "t").Select(t => t.Value))).ToArray();
            }
        }

        /// <summary>
        /// Ignores saveOptions and writes only each paragraph's text inside p tags, unlike
        /// Aspose.Words, which follows the options and keeps formatting, tables and images.
        /// </summary>
        public void Save(string fileName, Saving.SaveOptions saveOptions)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(fileName));
            var html = new StringBuilder("<html><body>");
            foreach (var p in _Paragraphs) html.Append("<p>").Append(WebUtility.HtmlEncode(p)).Append("</p>");
            File.WriteAllText(fileName, html.Append("</body></html>").ToString(), Encoding.UTF8);
        }
    }
}

namespace Aspose.Words.Saving
{
    public class SaveOptions
    {
    }

    public class HtmlSaveOptions : SaveOptions
    {
        public bool ExportRoundtripInformation { get; set; }
    }
}
