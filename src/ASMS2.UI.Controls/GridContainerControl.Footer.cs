/*
 * Writes one footer message of the grid container into a numbered slot of InfoBar, adding empty
 * text blocks first until that slot exists.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ASMS2.UI.Controls
{
    public partial class GridContainerControl
    {
        /// <summary>Shows the message, in the colour, as the footer's message at that place.</summary>
        public void SetFooterMessage(string message, Color color, int index)
        {
            // For example, with two items and index 4, blocks 2 to 4 are added, and 2 and 3 stay
            // blank.
            while (InfoBar.Items.Count <= index)
            {
                InfoBar.Items.Add(new TextBlock { Margin = new Thickness(4, 2, 4, 2), VerticalAlignment = VerticalAlignment.Center });
            }
            var text = (TextBlock)InfoBar.Items[index];
            text.Text = message;
            text.Foreground = new SolidColorBrush(color);
        }
    }
}
