/*
 * Pass-through value converter that stops in the debugger on every conversion in either direction.
 * The value comes back unchanged, so attaching it to a binding lets you inspect the traffic
 * without altering it.
 */
using System;
using System.Windows.Data;
using System.Windows;
using ASMS2.BO;
using System.Windows.Media.Media3D;
using ASMS2.ClientSVC;

namespace ASMS2.UI
{
    public class DatabindingDebugConverter : System.Windows.Data.IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            System.Diagnostics.Debugger.Break();
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            System.Diagnostics.Debugger.Break();
            return value;
        }

        #endregion
    }
}
