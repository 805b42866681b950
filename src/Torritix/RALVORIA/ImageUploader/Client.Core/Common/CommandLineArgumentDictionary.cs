using System;
using System.Collections.Generic;

namespace Torritix.RALVORIA.ImageUploader.Client.Core.Common
{
    /// <summary>
    /// The program's arguments as names and values: /NAME, /NAME:value or /NAME=value ("-" may
    /// stand for "/"). Names are matched without regard to case.
    /// </summary>
    public class CommandLineArgumentDictionary
    {
        private readonly Dictionary<string, string> _arguments = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        /// <exception cref="FormatException">An argument does not start with / or -, or has no name.</exception>
        public CommandLineArgumentDictionary(string[] args)
        {
            foreach (var arg in args)
            {
                if (arg.Length < 2 || (arg[0] != '/' && arg[0] != '-'))
                    throw new FormatException(string.Format("Argument \"{0}\" is not formatted correctly; use /NAME or /NAME:value.", arg));

                var separator = arg.IndexOfAny(new[] { ':', '=' });
                var name = separator < 0 ? arg.Substring(1) : arg.Substring(1, separator - 1);
                if (name.Length == 0)
                    throw new FormatException(string.Format("Argument \"{0}\" has no name.", arg));

                _arguments[name] = separator < 0 ? string.Empty : arg.Substring(separator + 1);
            }
        }

        public IDictionary<string, string> Arguments
        {
            get { return _arguments; }
        }

        public event EventHandler<CommandLineArgumentDictionaryChangedEventArgs> ArgumentsChanged;

        /// <summary>
        /// Adds or replaces an argument (a second launch hands its arguments over this way) and
        /// tells the listeners.
        /// </summary>
        public void UpdateArg(string key, string value)
        {
            _arguments[key] = value;

            var handler = ArgumentsChanged;
            if (handler != null)
                handler(this, new CommandLineArgumentDictionaryChangedEventArgs(key));
        }
    }

    public class CommandLineArgumentDictionaryChangedEventArgs : EventArgs
    {
        public CommandLineArgumentDictionaryChangedEventArgs(string key)
        {
            Key = key;
        }

        public string Key { get; private set; }
    }
}
