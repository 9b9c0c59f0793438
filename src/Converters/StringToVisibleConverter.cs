/*
 * Turns a bound value into a WPF Visibility: null or an empty string collapses the element, and
 * anything else (whitespace, or any non-string object) makes it visible.
 */
using System;
using System.Windows.Data;
using System.Windows;

namespace seldanix.Converters
{
    class StringToVisibleConverter:IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            if ((value == null)||((value as string) == ""))
            {
                return Visibility.Collapsed;
            }
            else
            {
                return Visibility.Visible;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            // Converting back is not supported, so bindings using this converter must be one-way.
            throw new NotImplementedException();
        }
    }
}
