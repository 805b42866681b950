using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace Torritix.RALVORIA.ImageUploader.Client.Converters
{
    public class CenterToolTipConverter : IMultiValueConverter
    {
        /// <summary>
        /// Sets the tool tip to center of the control it's attached to.
        /// Tool tip's parameters are: value 1 - controls width, value 2 - 
        /// tool tip's width.
        /// http://stackoverflow.com/questions/5113445/center-tool-tip-on-a-slider
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Either width can still be unset before layout has run; returning NaN then avoids an
            // invalid cast on the unboxing below.
            if (values.FirstOrDefault(v => v == DependencyProperty.UnsetValue) != null) return double.NaN;

            double actualWidth = (double)values[0];
            double actualToolTipWidth = (double)values[1];
            // Left offset that centres the tool tip: a control 200 wide with a tool tip 80 wide
            // gives 100 - 40 = 60.
            return actualWidth / 2 - actualToolTipWidth / 2;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
