using System;

namespace Torritix.RALVORIA.ImageUploader.Client.Core.Common
{
    public static class UacHelper
    {
        /// <summary>
        /// True when the process runs elevated (administrator on Windows, root elsewhere).
        /// </summary>
        public static bool IsProcessElevated
        {
            get { return Environment.IsPrivilegedProcess; }
        }
    }
}
