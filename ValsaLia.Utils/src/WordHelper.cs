/*
 * Converts a Word document to HTML with Aspose.Words and returns the physical path of the HTML
 * file.
 */
using System.IO;
using Aspose.Words;
using Aspose.Words.Saving;

namespace ValsaLia.Utils
{
    public class WordHelper
    {
        public static string DocToHtml(string wordFile)
        {
            wordFile = IOHelper.MapPath(wordFile);
            Document doc = new Document(wordFile);
            HtmlSaveOptions saveOptions = new HtmlSaveOptions();
            saveOptions.ExportRoundtripInformation = true;
            // Each call writes to a new GUID-named folder under /upload/~temp/, so concurrent
            // conversions never share a file. Nothing here removes the folder.
            string htmlPath = IOHelper.MapPath("/upload/~temp/" + StringHelper.NewGuid("N") + "/doc.html");
            Directory.CreateDirectory(Path.GetDirectoryName(htmlPath));
            doc.Save(htmlPath, saveOptions);
            return htmlPath;
        }
    }
}
