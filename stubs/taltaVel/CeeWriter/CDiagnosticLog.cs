// Stand-in for the host shell's taltaVel.CeeWriter.CDiagnosticLog: the shared diagnostic log.
// Each line is written with its time to %LOCALAPPDATA%\taltaVel\Diagnostic.log.
using System;
using System.IO;

namespace taltaVel.CeeWriter
{
    public class CDiagnosticLog
    {
        static readonly CDiagnosticLog logHandler = new CDiagnosticLog();
        readonly string logPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "taltaVel", "Diagnostic.log");

        public static CDiagnosticLog GetLogHandler()
        {
            return logHandler;
        }

        public void AddLog(string text)
        {
            lock (this)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(logPath));
                File.AppendAllText(logPath, DateTime.Now.ToString("s") + " " + text + Environment.NewLine);
            }
        }
    }
}
