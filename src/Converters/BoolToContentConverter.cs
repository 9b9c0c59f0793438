/*
 * Turns a boolean binding value into button text, pause when true and start when false, and only
 * converts one way.
 */
using System;
using System.Windows.Data;

namespace seldanix.Converters
{
    class BoolToContentConverter : IValueConverter
    {
        #region IValueConverter 成员

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Parsing ToString() accepts real booleans and "True"/"false" strings; null throws
            // NullReferenceException, other text FormatException.
            if (bool.Parse(value.ToString()))
            {
                return "暂 停";
            }
            return "开 始";
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Throws, so bindings using this converter must stay one-way.
            throw new NotSupportedException();
        }

        #endregion
    }
}
