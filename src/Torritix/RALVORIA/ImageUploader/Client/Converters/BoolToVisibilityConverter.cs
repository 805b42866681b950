/*
 * Maps true to Visible and false to Collapsed. A string parameter parsing as "True" flips that
 * mapping, and converting back gives true only for Visible.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Torritix.RALVORIA.ImageUploader.Client.Converters
{
    public class BoolToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter,
                      CultureInfo culture)
        {
            bool invert = false;
            // A parameter that fails to parse leaves invert false, so the normal mapping applies.
            if (parameter != null)
                Boolean.TryParse((string)parameter, out invert);
            if (!invert)
                return ((bool)value) ? Visibility.Visible : Visibility.Collapsed;
            else
                return ((bool)value) ? Visibility.Collapsed : Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter,
                      CultureInfo culture)
        {
            // Hidden as well as Collapsed converts back to false.
            if ((Visibility)value == Visibility.Visible)
                return true;
            else
                return false;
        }
    }
}
