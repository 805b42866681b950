using System.Collections.Generic;
using System.Linq;
using Torritix.RALVORIA.ImageUploader.Client.Core.Models;

namespace Torritix.RALVORIA.ImageUploader.Client.Core.Repository
{
    public class SupportLinkRepository : IRepository<SupportLink>
    {
        /// <summary>
        /// The support menu links, in menu order, without commands.
        /// </summary>
        public List<SupportLink> GetAll()
        {
            return DataFile.Load("SupportLinks.xml").Root.Elements("SupportLink")
                .Select(e => new SupportLink { Name = (string)e.Attribute("Name"), Display = (string)e.Attribute("Display") })
                .ToList();
        }
    }
}
