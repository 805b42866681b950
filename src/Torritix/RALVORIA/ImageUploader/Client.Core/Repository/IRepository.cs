/*
 * Read-only source that returns every item of type T as a list.
 */
using System.Collections.Generic;

namespace Torritix.RALVORIA.ImageUploader.Client.Core.Repository
{
    public interface IRepository<T>
    {
        List<T> GetAll();
    }
}
