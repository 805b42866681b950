using System.Xml.Linq;

namespace Torritix.RALVORIA.ImageUploader.Client.Core.Repository
{
    /// <summary>
    /// The repositories' data files, embedded in this assembly (Repository/Data).
    /// </summary>
    internal static class DataFile
    {
        public static XDocument Load(string name)
        {
            using (var stream = typeof(DataFile).Assembly.GetManifestResourceStream(name))
            {
                return XDocument.Load(stream);
            }
        }
    }
}
