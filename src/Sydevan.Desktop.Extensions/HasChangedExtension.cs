/*
 * Supplies, from XAML, a value converter that reports whether a bound DataRowView's value in a
 * given DataColumn differs from its original value. ProvideValue hands the column to a new
 * converter instance each time the extension is used.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

namespace Sydevan.Desktop.Extensions
{
    [MarkupExtensionReturnType(typeof(IValueConverter))]
    public class HasChangedExtension : MarkupExtension
    {
        public DataColumn Column { get; set; }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return new HasChangedValue
            {
                Column = Column
            };
        }

        #region Private Types

        private class HasChangedValue : IValueConverter
        {
            public DataColumn Column { get; set; }

            public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                if (value is DataRowView dataRowView && Column != null)
                {
                    DataRow row = dataRowView.Row;
                    // True only for Modified rows whose original and current values differ by
                    // object.Equals, so a value edited and then restored reads false, and Added
                    // rows read false too.
                    return (row.RowState == DataRowState.Modified && !object.Equals(row[Column, DataRowVersion.Original], row[Column]));
                }

                return false;
            }

            public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                throw new NotSupportedException();
            }
        }

        #endregion
    }
}
