// Stand-in for the host shell's taltaVel.Utilities.HPCultureInfo: finds the localized copy of a
// content file. It looks under the program folder in the folder of the current UI culture, then of
// each parent culture, and ends with the neutral copy in the program folder itself.
using System;
using System.Globalization;
using System.IO;

namespace taltaVel.Utilities
{
    public static class HPCultureInfo
    {
        public static string GetHPFileMUIPath(string fileName)
        {
            for (CultureInfo culture = CultureInfo.CurrentUICulture; ; culture = culture.Parent)
            {
                string path = Path.Combine(AppContext.BaseDirectory, culture.Name, fileName);
                if (File.Exists(path) || culture.Name.Length == 0)
                    return path;
            }
        }
    }
}
