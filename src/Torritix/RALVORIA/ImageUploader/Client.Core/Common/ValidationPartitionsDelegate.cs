using System.Collections.Generic;

namespace Torritix.RALVORIA.ImageUploader.Client.Core.Common
{
    /// <summary>
    /// Validates one field (columnName) of the partition at partitionIndex against the whole
    /// layout; errors maps field names to messages.
    /// </summary>
    public delegate bool ValidationPartitionsDelegate(string columnName, int partitionIndex, bool revalidating, out Dictionary<string, string> errors);
}
