using System;

namespace ASMS2.UI
{
    public static class ASMS2WindowExtensions
    {
        /// <summary>Shows the exception in the main window, as ApplicationManager.ManageException does.</summary>
        public static void ManageException(this ASMS2Window window, Exception ex)
        {
            ApplicationManager.ManageException(ex);
        }
    }
}
