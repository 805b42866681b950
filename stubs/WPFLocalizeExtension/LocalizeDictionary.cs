// Stand-in for the WPFLocalizeExtension package (WPFLocalizeExtension.Engine.LocalizeDictionary),
// which is not served here. The client only sets the culture its localized text follows, so this
// keeps that culture and hands it on to the thread's UI culture the resource lookups use.
using System.Globalization;
using System.Threading;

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
                Thread.CurrentThread.CurrentUICulture = value;
            }
        }
    }
}
