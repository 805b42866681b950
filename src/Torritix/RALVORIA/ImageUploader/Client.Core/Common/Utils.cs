using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Resources;

namespace Torritix.RALVORIA.ImageUploader.Client.Core.Common
{
    public static class Utils
    {
        /// <summary>
        /// The values of an enum as name -> localized text, for choice lists. The text is the
        /// resource Enum_[Type]_[Name] (any alias of the value, any case), else the name.
        /// </summary>
        public static IDictionary<string, string> GetDict(ResourceManager resources, CultureInfo culture, Type enumType)
        {
            var dict = new Dictionary<string, string>();
            var resourceSet = resources.GetResourceSet(culture, true, true);
            foreach (var value in Enum.GetValues(enumType).Cast<object>().Distinct())
            {
                var text = Enum.GetNames(enumType)
                               .Where(n => Enum.Parse(enumType, n).Equals(value))
                               .Select(n => resourceSet == null ? null : resourceSet.GetString(string.Format("Enum_{0}_{1}", enumType.Name, n), true))
                               .FirstOrDefault(t => t != null);
                dict[value.ToString()] = text ?? value.ToString();
            }
            return dict;
        }

        /// <summary>
        /// The GetDict entry of the named value (case ignored); the entry of the enum's default
        /// value when the name is not one of the enum.
        /// </summary>
        public static KeyValuePair<string, string> TryParse<TEnum>(string value, ResourceManager resources, CultureInfo culture) where TEnum : struct
        {
            TEnum parsed;
            if (!Enum.TryParse(value, true, out parsed))
                parsed = default(TEnum);
            var dict = GetDict(resources, culture, typeof(TEnum));
            return new KeyValuePair<string, string>(parsed.ToString(), dict[parsed.ToString()]);
        }

        public static string ArrayToString(string[] items, char separator)
        {
            return string.Join(separator.ToString(), items);
        }
    }
}
