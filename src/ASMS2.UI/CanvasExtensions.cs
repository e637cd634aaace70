using System.Windows;
using System.Windows.Controls;

namespace ASMS2.UI
{
    /// <summary>Places of the elements of a canvas (the buttons of the product group diagrams).</summary>
    public static class CanvasExtensions
    {
        /// <summary>The element's place on its canvas: its left and top.</summary>
        public static Point GetPosition(this UIElement element)
        {
            return new Point(Canvas.GetLeft(element), Canvas.GetTop(element));
        }
    }
}
