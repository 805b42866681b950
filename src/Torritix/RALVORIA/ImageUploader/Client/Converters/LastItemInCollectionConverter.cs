/*
 * Reports whether an item's container is the last one in its owning ItemsControl. The bound value
 * must be a ContentPresenter generated as an item container.
 */
using System;
using System.Windows.Controls;
using System.Windows.Data;

namespace Torritix.RALVORIA.ImageUploader.Client.Converters
{
    public class LastItemInCollectionConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var container = value as ContentPresenter;
            var itemsControl = ItemsControl.ItemsControlFromItemContainer(container);
            // With 4 items the last container has index 3, which equals Count - 1 and yields true;
            // every other container yields false.
            int index = itemsControl.ItemContainerGenerator.IndexFromContainer(container);

            return index == itemsControl.Items.Count - 1;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
