/*
 * Binding converter that negates a boolean in both directions, so a two-way binding stays
 * consistent. Any value that is not a Boolean makes the cast throw.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Torritix.RALVORIA.ImageUploader.Client.Converters
{
    public class BoolNotEqualsConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(Boolean)value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(Boolean)value;
        }
    }
}
