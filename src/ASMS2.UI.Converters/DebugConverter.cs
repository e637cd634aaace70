/*
 * Identity value converter: Convert and ConvertBack both return the incoming value unchanged,
 * ignoring the target type, parameter and culture.
 */
using System;
using System.Windows.Data;

namespace ASMS2.UI.Converters
{
    public class DebugConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value;
        }
    }
}
