using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Torritix.RALVORIA.ImageUploader.Client.Core.Common;
using Torritix.RALVORIA.ImageUploader.Library.Utility;

namespace Torritix.RALVORIA.ImageUploader.Client.Core.Repository
{
    /// <summary>
    /// The partitions an image file describes.
    /// </summary>
    public class PartitionRepository : IRepository<PartitionInformation>
    {
        private const string _partitionXmlInImage = @"Windows\Panther\DTRI\Logs\PARTITION_Info.XML";
        private readonly string _wimFile;

        public PartitionRepository(string wimFile)
        {
            _wimFile = wimFile;
        }

        /// <summary>
        /// The layout the imaging wizard recorded in the WIM (PARTITION_Info.XML, its ESP found by
        /// its EFI boot files); one partition per image when the WIM holds no such file.
        /// </summary>
        public List<PartitionInformation> GetAll()
        {
            var tempPath = PartitionHelper.CreateTempFolder();
            try
            {
                var wimAccessor = new Utility(_wimFile, tempPath, "", null).WimAccessor;
                var partitionXml = Path.Combine(tempPath, Path.GetFileName(_partitionXmlInImage));
                for (int i = 1; i <= wimAccessor.ImageCount; i++)
                {
                    if (wimAccessor.TryExtractFile(i, tempPath, _partitionXmlInImage, partitionXml))
                    {
                        var espIndex = Enumerable.Range(1, wimAccessor.ImageCount).FirstOrDefault(n => PartitionHelper.IsEspPartition(_wimFile, n) == true);
                        return PartitionXmlParser.ParsePartitionDetails(partitionXml, espIndex == 0 ? -1 : espIndex);
                    }
                }
                return Generic(wimAccessor);
            }
            finally
            {
                Directory.Delete(tempPath, true);
            }
        }

        /// <summary>
        /// One MB-sized partition per image of the WIM, as large as the image's content.
        /// </summary>
        public List<PartitionInformation> GetAllGeneric()
        {
            var tempPath = PartitionHelper.CreateTempFolder();
            try
            {
                return Generic(new Utility(_wimFile, tempPath, "", null).WimAccessor);
            }
            finally
            {
                Directory.Delete(tempPath, true);
            }
        }

        private static List<PartitionInformation> Generic(IWimAccessor wimAccessor)
        {
            return wimAccessor.Images.Select(image => new PartitionInformation(image.Index, image.Name)
            {
                Id = image.Index,
                Size = Math.Ceiling(image.TotalBytes / (1024.0 * 1024.0)),
                SizeUnit = PartitionSizeUnit.MB
            }).ToList();
        }
    }
}
