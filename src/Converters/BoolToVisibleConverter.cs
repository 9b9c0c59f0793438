/*
 * Maps a boolean binding value to Visible when true, and to Collapsed when false, which also frees
 * the element's layout space.
 */
using System;
using System.Windows;

namespace seldanix.Converters
{
    class BoolToVisibleConverter : System.Windows.Data.IValueConverter
    {
        #region IValueConverter Member

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        { 
            // Parses the value's string form, so a bool or text such as "True" or "false" works;
            // any other text makes bool.Parse throw.
            bool ifShow = bool.Parse(value.ToString());
            if (ifShow)
            {
                return Visibility.Visible;
            }
            
            return Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
