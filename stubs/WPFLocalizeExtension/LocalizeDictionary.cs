// Stand-in for the WPFLocalizeExtension package (WPFLocalizeExtension.Engine.LocalizeDictionary),
// which is not served here. The client only sets the culture its localized text follows, so this
// keeps that culture and makes it the threads' default UI culture, which the resource lookups use.
using System.Globalization;

namespace WPFLocalizeExtension.Engine
{
    public class LocalizeDictionary
    {
        private static readonly LocalizeDictionary _instance = new LocalizeDictionary();
        private CultureInfo _culture = CultureInfo.CurrentUICulture;

        public static LocalizeDictionary Instance
        {
            get { return _instance; }
        }

        public CultureInfo Culture
        {
            get { return _culture; }
            set
            {
                _culture = value;
                CultureInfo.DefaultThreadCurrentUICulture = value;
            }
        }
    }
}
