using System.IO;
using System.Linq;
using Torritix.RALVORIA.ImageUploader.Client.Core.Logging;
using Torritix.RALVORIA.ImageUploader.Client.Core.Models;

namespace Torritix.RALVORIA.ImageUploader.Client.Core.Repository
{
    public class DocumentWindowContentRepository
    {
        /// <summary>
        /// The named document (EULA, Licenses, Support, LogFile) with its window size; the log
        /// document holds the log file as it is now. Null for an unknown name.
        /// </summary>
        public DocumentWindowContent GetByName(string name)
        {
            var document = DataFile.Load("Documents.xml").Root.Elements("Document")
                .FirstOrDefault(e => (string)e.Attribute("Name") == name);
            if (document == null)
                return null;

            return new DocumentWindowContent
            {
                WindowTitle = (string)document.Attribute("Title"),
                WindowWidth = (double)document.Attribute("Width"),
                WindowHeight = (double)document.Attribute("Height"),
                Content = (string)document.Attribute("File") == "log" ? ReadLog() : document.Value
            };
        }

        private static string ReadLog()
        {
            if (!File.Exists(InternalLogger.LogFilePath))
                return string.Empty;
            // The logger keeps writing while the window shows the file.
            using (var stream = new FileStream(InternalLogger.LogFilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var reader = new StreamReader(stream))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
