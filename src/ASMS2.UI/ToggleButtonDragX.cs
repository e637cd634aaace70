/*
 * Button that starts a move drag carrying itself once the mouse, with the left button held,
 * travels past the system drag threshold from where it was pressed. On drop it accepts text that
 * BrushConverter can parse, reports Copy when Ctrl is held and Move otherwise, and always marks
 * the drop handled.
 */
using ASMS2.BO;
using ASMS2.Common;
using DevExpress.XtraEditors;
using System;
using System.Runtime.InteropServices.ComTypes;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace ASMS2.UI
{
    public class ToggleButtonDragX : ToggleButtonX
    {
        private bool IsDragging;
        private Point _startPoint;

        protected override void OnPreviewMouseMove(MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed && !IsDragging)
            {
                Point position = e.GetPosition(null);

                // Either axis alone may exceed its threshold. For example, a press at (10,10) and
                // a move to (15,11) with a 4-pixel threshold starts a drag on X.
                if (Math.Abs(position.X - _startPoint.X) > SystemParameters.MinimumHorizontalDragDistance ||
                    Math.Abs(position.Y - _startPoint.Y) > SystemParameters.MinimumVerticalDragDistance)
                {
                    StartDrag(e);
                }
            }
        }

        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            // Records the press point that OnPreviewMouseMove measures the drag distance against.
            _startPoint = e.GetPosition(null);
        }

        private void StartDrag(MouseEventArgs e)
        {
            // DoDragDrop blocks until the drop ends, so IsDragging stops mouse moves during the
            // drag from starting a second one, and it resets afterwards.
            IsDragging = true;
            DataObject data = new DataObject();
            data.SetData("Object", this);
            DragDrop.DoDragDrop(this, data, DragDropEffects.Move);
            IsDragging = false;
        }

        protected override void OnDrop(DragEventArgs e)
        {
            base.OnDrop(e);
            if (e.Data.GetDataPresent(DataFormats.StringFormat))
            {
                string dataString = (string)e.Data.GetData(DataFormats.StringFormat);
                var converter = new BrushConverter();
                if (converter.IsValid(dataString))
                {
                    var newBrush = (Brush)converter.ConvertFromString(dataString);

                    // The effect is set only when the dropped text is a valid brush string;
                    // otherwise e.Effects is left as it came.
                    if (e.KeyStates.HasFlag(DragDropKeyStates.ControlKey))
                    {
                        //Copy
                        e.Effects = DragDropEffects.Copy;
                    }
                    else
                    {
                        // Move
                        e.Effects = DragDropEffects.Move;
                    }
                }
            }
            // Marked handled whatever the data was.
            e.Handled = true;
        }
    }
}
