using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using Torritix.RALVORIA.ImageUploader.Client.Core.ExceptionHandling;
using Torritix.RALVORIA.ImageUploader.Library.Utility;

namespace Torritix.RALVORIA.ImageUploader.Client.Core.Common
{
    /// <summary>
    /// Reads the files the imaging wizard leaves in a wizard WIM (\Windows\Panther\DTRI\Logs):
    /// PARTITION_Info.XML, one Partition element per partition of the original disk, e.g.
    /// &lt;Partition Id="1" WimImageId="1" WimImageName="System" Function="ESP" Size="260"
    /// SizeUnit="MB" IfSizeChanges="DISALLOW" FileSystem="FAT32" Type="PRIMARY" Label="SYSTEM"
    /// DriveLetter="S" Bootable="true" /&gt; (Size "*" fills the disk), and BIOS_Info.XML with a
    /// SataMode element.
    /// </summary>
    public static class PartitionXmlParser
    {
        /// <param name="espImageIndex">The WIM image that holds the EFI boot files (its partition
        /// becomes the ESP), or -1.</param>
        /// <exception cref="UnsupportedWizardWimException">The file lists no partitions, a value
        /// is missing or unknown, or no partition holds the ESP image.</exception>
        public static List<PartitionInformation> ParsePartitionDetails(string partitionXmlFile, int espImageIndex)
        {
            var partitions = XDocument.Load(partitionXmlFile).Descendants("Partition").Select(Parse).ToList();
            if (partitions.Count == 0)
                throw new UnsupportedWizardWimException("The partition file lists no partitions.");

            if (espImageIndex > 0)
            {
                var esp = partitions.FirstOrDefault(p => p.WimImageId == espImageIndex);
                if (esp == null)
                    throw new UnsupportedWizardWimException(string.Format("No partition holds the ESP image {0}.", espImageIndex));
                esp.Function = PartitionFunction.ESP;
            }
            return partitions;
        }

        /// <summary>
        /// The SATA mode the BIOS file names; empty when it names none.
        /// </summary>
        public static string GetSataModeFromBiosXml(string biosXmlFile)
        {
            var sataMode = XDocument.Load(biosXmlFile).Descendants()
                .FirstOrDefault(e => string.Equals(e.Name.LocalName, "SataMode", StringComparison.OrdinalIgnoreCase));
            return sataMode == null ? string.Empty : sataMode.Value.Trim();
        }

        private static PartitionInformation Parse(XElement element)
        {
            var size = Value(element, "Size");
            return new PartitionInformation(Number(element, "WimImageId"), Value(element, "WimImageName"))
            {
                Id = Number(element, "Id"),
                Size = size == "*" ? -1 : Number(element, "Size"),
                SizeUnit = Enum<PartitionSizeUnit>(element, "SizeUnit"),
                IfSizeChanges = Enum<PartitionIfSizeChanges>(element, "IfSizeChanges"),
                FileSystem = Enum<PartitionFileSystem>(element, "FileSystem"),
                Type = Enum<PartitionType>(element, "Type"),
                Function = Enum<PartitionFunction>(element, "Function"),
                Label = Value(element, "Label"),
                DriveLetter = Value(element, "DriveLetter"),
                IsBootable = string.Equals(Value(element, "Bootable"), "true", StringComparison.OrdinalIgnoreCase)
            };
        }

        private static string Value(XElement element, string name)
        {
            var attribute = element.Attribute(name);
            if (attribute == null)
                throw new UnsupportedWizardWimException(string.Format("A partition has no {0}.", name));
            return attribute.Value;
        }

        private static int Number(XElement element, string name)
        {
            int number;
            if (!int.TryParse(Value(element, name), NumberStyles.Integer, CultureInfo.InvariantCulture, out number))
                throw new UnsupportedWizardWimException(string.Format("Partition {0} \"{1}\" is not a number.", name, Value(element, name)));
            return number;
        }

        private static T Enum<T>(XElement element, string name) where T : struct
        {
            T value;
            if (!System.Enum.TryParse(Value(element, name), true, out value) || !System.Enum.IsDefined(typeof(T), value))
                throw new UnsupportedWizardWimException(string.Format("Partition {0} \"{1}\" is not supported.", name, Value(element, name)));
            return value;
        }
    }
}
