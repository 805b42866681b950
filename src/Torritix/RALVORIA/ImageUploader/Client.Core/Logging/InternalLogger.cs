using System;
using System.Globalization;
using System.IO;
using System.Net.Http;
using System.Text;

namespace Torritix.RALVORIA.ImageUploader.Client.Core.Logging
{
    /// <summary>
    /// The client's log. Every entry goes to the local log file; entries are also sent to the web
    /// services ({ServiceUrl}log) once the local-only check returns true (the EULA is accepted).
    /// </summary>
    public static class InternalLogger
    {
        #region Fields

        private static readonly object _lock = new object();
        private static readonly Guid _sessionId = Guid.NewGuid();
        private static readonly HttpClient _httpClient = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
        private static Func<bool> _localOnlyCheck;

        #endregion

        #region Properties

        /// <summary>
        /// Identifies this run of the client in every entry.
        /// </summary>
        public static object SessionId
        {
            get { return _sessionId; }
        }

        /// <summary>
        /// The local log file.
        /// </summary>
        public static string LogFilePath
        {
            get { return Path.Combine(Path.GetTempPath(), "Torritix.ImageUploader.log"); }
        }

        /// <summary>
        /// Where entries are sent when not local only: appSettings "ServiceUrl" (or the local
        /// default service address) followed by "log".
        /// </summary>
        public static string RemoteLogUrl { get; set; } = Configuration.ServiceAddress.Url + "log";

        #endregion

        #region Public Methods

        /// <summary>
        /// Until the check returns true, entries stay in the local file only.
        /// </summary>
        public static void SetLocalOnlyCheck(Func<bool> check)
        {
            _localOnlyCheck = check;
        }

        public static void LogDebug(string source, string format, params object[] args)
        {
            Write("DEBUG", source, Format(format, args), false);
        }

        public static void LogInfo(string source, string format, params object[] args)
        {
            Write("INFO", source, Format(format, args), false);
        }

        public static void LogWarning(string source, string format, params object[] args)
        {
            Write("WARN", source, Format(format, args), false);
        }

        /// <summary>
        /// An entry with a longer detail (XML, file list) on the lines below it.
        /// </summary>
        public static void LogInfoDetail(string source, string message, string detail)
        {
            Write("INFO", source, message + Environment.NewLine + detail, false);
        }

        /// <param name="critical">Logged as FATAL instead of ERROR.</param>
        /// <param name="localOnly">Never sent to the web services.</param>
        public static void LogError(string source, int code, string message, Exception exception = null, bool critical = false, bool localOnly = false)
        {
            Write(critical ? "FATAL" : "ERROR", source, string.Format("[{0}] {1}{2}", code, message, Describe(exception)), localOnly);
        }

        public static void LogError(string source, int code, string format, params object[] args)
        {
            Write("ERROR", source, string.Format("[{0}] {1}", code, Format(format, args)), false);
        }

        public static void LogError(string source, string message, Exception exception = null)
        {
            Write("ERROR", source, message + Describe(exception), false);
        }

        #endregion

        #region Private Methods

        // Formats only when arguments are given, so a message with braces and no arguments is
        // written as it is.
        private static string Format(string format, object[] args)
        {
            if (args == null || args.Length == 0)
                return format;
            return string.Format(CultureInfo.InvariantCulture, format, args);
        }

        private static string Describe(Exception exception)
        {
            return exception == null ? string.Empty : Environment.NewLine + exception;
        }

        private static void Write(string level, string source, string message, bool localOnly)
        {
            var line = string.Format(CultureInfo.InvariantCulture, "{0:yyyy-MM-dd HH:mm:ss.fff} {1} {2} [{3}] {4}",
                                     DateTime.Now, _sessionId, level, source, message);
            lock (_lock)
            {
                try
                {
                    File.AppendAllText(LogFilePath, line + Environment.NewLine);
                }
                catch (IOException)
                {
                    // The log must never stop the client.
                }
            }

            if (localOnly || !IsRemoteAllowed())
                return;

            // Sent in the background; a failed send is noted in the local file only.
            _httpClient.PostAsync(RemoteLogUrl, new StringContent(line, Encoding.UTF8, "text/plain"))
                .ContinueWith(t =>
                {
                    if (t.IsFaulted || !t.Result.IsSuccessStatusCode)
                        Write("WARN", "InternalLogger", "Could not send the entry to the log service.", true);
                });
        }

        private static bool IsRemoteAllowed()
        {
            var check = _localOnlyCheck;
            return check != null && check();
        }

        #endregion
    }

    /// <summary>
    /// Codes the scan pages log with.
    /// </summary>
    public enum HybirErrorCodes
    {
        InvalidOperation = 2001,
        CantGetDiskInfo = 2002,
        Invalid_Scan_Count = 2003,
        CantUpdateScanCountDisplay = 2004,
        CannotUpdateProject = 2005,
        GenericScanFailure = 2006
    }

    /// <summary>
    /// Level of a project event log entry on the server.
    /// </summary>
    public enum LogLevelType
    {
        Information,
        Error
    }
}
