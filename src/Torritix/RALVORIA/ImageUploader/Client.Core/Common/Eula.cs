using System;
using System.Globalization;
using System.IO;

namespace Torritix.RALVORIA.ImageUploader.Client.Core.Common
{
    /// <summary>
    /// Acceptance of the end user licence agreement, kept as a file in the program folder.
    /// </summary>
    public static class Eula
    {
        private const string _acceptanceFileName = "EulaAccepted.log";

        private static string AcceptanceFile
        {
            get { return Path.Combine(AppContext.BaseDirectory, _acceptanceFileName); }
        }

        public static bool EulaAccepted
        {
            get { return File.Exists(AcceptanceFile); }
        }

        /// <summary>
        /// Records that the current user accepted the EULA now.
        /// </summary>
        public static void GenerateNewEulaAcceptanceFile()
        {
            File.WriteAllText(AcceptanceFile, string.Format(CultureInfo.InvariantCulture, "Accepted by {0} on {1:u}",
                                                            Environment.UserName, DateTime.UtcNow));
            Logging.InternalLogger.LogInfo("Eula", "EULA accepted.");
        }
    }
}
