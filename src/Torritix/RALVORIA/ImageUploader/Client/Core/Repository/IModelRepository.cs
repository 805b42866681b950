using System.Collections.Generic;

namespace Torritix.RALVORIA.ImageUploader.Client.Core.Repository
{
    public interface IModelRepository
    {
        List<Page> GetAll();
    }
}
