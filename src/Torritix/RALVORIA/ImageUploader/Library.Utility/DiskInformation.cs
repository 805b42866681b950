using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using Torritix.RALVORIA.ImageUploader.Client;

namespace Torritix.RALVORIA.ImageUploader.Library.Utility
{
    /// <summary>
    /// The disk an image is laid out on: its partition table, size and partitions. Its XML form is
    /// the IMUPInfo.xml uploaded with the image.
    /// </summary>
    public class DiskInformation
    {
        private static readonly XmlSerializer Serializer = new XmlSerializer(typeof(DiskInformation));

        public DiskInformation()
        {
            Partitions = new List<PartitionInformation>();
        }

        public DiskFormat Format { get; set; }

        public List<PartitionInformation> Partitions { get; set; }

        public ulong DiskSizeMB { get; set; }

        /// <summary>
        /// A deep copy, so the copy's partitions can be resized without touching these.
        /// </summary>
        public DiskInformation Copy()
        {
            using (var reader = new StringReader(DiskInformationToXmlString()))
            {
                return (DiskInformation)Serializer.Deserialize(reader);
            }
        }

        public string DiskInformationToXmlString()
        {
            using (var writer = new StringWriter())
            {
                Serializer.Serialize(writer, this);
                return writer.ToString();
            }
        }

        public void DiskInformationToXml(string path)
        {
            using (var writer = XmlWriter.Create(path, new XmlWriterSettings { Indent = true, Encoding = Encoding.UTF8 }))
            {
                Serializer.Serialize(writer, this);
            }
        }
    }
}
