using System;
using System.IO;
using System.Linq;

namespace FileTransfer
{
    /// <summary>
    /// The app's options, kept as name=value lines in a file of the app's own folder
    /// </summary>
    public static class SettingsFile
    {
        public enum Option
        {
            /// <summary>
            /// Version name of the last start; "000" before the first
            /// </summary>
            codeVersion,
            /// <summary>
            /// Folder downloaded files are saved in
            /// </summary>
            downloadPath,
            /// <summary>
            /// Address of the exchange server
            /// </summary>
            serverAddress,
        }

        static string AppFolder => Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);

        static string FilePath => Path.Combine(AppFolder, "settings.txt");

        static string[] Lines => File.Exists(FilePath) ? File.ReadAllLines(FilePath) : new string[0];

        public static string GetOption(Option option)
        {
            string line = Lines.FirstOrDefault(l => l.StartsWith(option + "="));
            if (line != null)
            {
                return line.Substring(option.ToString().Length + 1);
            }
            switch (option)
            {
                case Option.codeVersion: return "000";
                case Option.downloadPath: return AppFolder;
                default: return "http://127.0.0.1:8093";
            }
        }

        public static void Update(Option option, string value)
        {
            File.WriteAllLines(FilePath, Lines.Where(l => !l.StartsWith(option + "=")).Append(option + "=" + value));
        }
    }
}
