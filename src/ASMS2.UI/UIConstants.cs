/*
 * Shared colour and brushes for read-only text, the inactive caption colour and a slate-grey
 * brush, and for regular text, the system control-text brush.
 */
using System.Windows;
using System.Windows.Media;

namespace ASMS2.UI
{
    internal class UIConstants
    {
        public static Color READONLYLABELCOLOR = SystemColors.InactiveCaptionColor;
        public static SolidColorBrush READONLYBRUSH = new SolidColorBrush(Colors.SlateGray);
        public static SolidColorBrush REGULARBRUSH = SystemColors.ControlTextBrush;
    }
}
