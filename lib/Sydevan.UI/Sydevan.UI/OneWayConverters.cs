using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Sydevan.UI
{
    /// <summary>
    /// Converters of bound values that only convert toward the target.
    /// </summary>
    public static class OneWayConverters
    {
        /// <summary>Visible when the value is not null, else collapsed.</summary>
        public static readonly IValueConverter VisibleWhenNotNull = new OneWayConverter(x => x != null ? Visibility.Visible : Visibility.Collapsed);

        /// <summary>True when the value is a T.</summary>
        public static IValueConverter TrueWhenTypeIs<T>()
        {
            return new OneWayConverter(x => x is T);
        }

        private class OneWayConverter : IValueConverter
        {
            private readonly Func<object, object> mConvert;

            public OneWayConverter(Func<object, object> convert)
            {
                mConvert = convert;
            }

            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                return mConvert(value);
            }

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                throw new NotSupportedException();
            }
        }
    }
}
