using System.Globalization;

namespace Torritix.RALVORIA.ImageUploader.Client.Core
{
    /// <summary>
    /// Picks the UI culture: the LANG argument when it names a known culture, otherwise the culture of
    /// the user's system.
    /// </summary>
    public class CultureManager
    {
        private const string _defaultCulture = "en-US";

        public CultureManager() : this(null)
        {
        }

        public CultureManager(string cultureName)
        {
            CurrentCulture = CultureInfo.CurrentUICulture;
            if (!string.IsNullOrWhiteSpace(cultureName))
            {
                try
                {
                    CurrentCulture = CultureInfo.GetCultureInfo(cultureName.Trim(), true);
                }
                catch (CultureNotFoundException)
                {
                    Logging.InternalLogger.LogWarning("CultureManager", "Unknown culture {0}; using {1}.", cultureName, CurrentCulture.Name);
                }
            }
        }

        public CultureInfo CurrentCulture { get; private set; }

        /// <summary>
        /// A specific culture name (language-country) for the web services and help pages: a
        /// neutral culture gets its usual country, the invariant culture gives en-US.
        /// </summary>
        public string GetSafeCulture()
        {
            if (string.IsNullOrEmpty(CurrentCulture.Name))
                return _defaultCulture;
            if (CurrentCulture.IsNeutralCulture)
            {
                var specific = CultureInfo.CreateSpecificCulture(CurrentCulture.Name).Name;
                return string.IsNullOrEmpty(specific) ? _defaultCulture : specific;
            }
            return CurrentCulture.Name;
        }
    }
}
