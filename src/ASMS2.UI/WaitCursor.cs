using System;
using System.Windows;
using System.Windows.Input;

namespace ASMS2.UI
{
    //I created a small Wait Cursor class that can be used as below to display the cursor while a long-lasting operation is underway.
    public class WaitCursor : IDisposable
    {
        private Cursor _previousCursor;

        public WaitCursor()
        {
            // Saving the current override lets nested WaitCursors restore the outer cursor instead
            // of clearing it.
            _previousCursor = Mouse.OverrideCursor;

            Mouse.OverrideCursor = Cursors.Wait;
        }

        #region IDisposable Members

        public void Dispose()
        {
            Mouse.OverrideCursor = _previousCursor;
        }

        #endregion
    }
}
