using System;
using ASMS2.Common;

namespace Sydevan.UI
{
    /// <summary>
    /// Shows errors and messages to the user through the presenters the application sets (the main window's).
    /// </summary>
    public static class WpfHelpers
    {
        public static Action<string> UIErrorPresenter { get; set; }
        public static Action<string> UISuccessPresenter { get; set; }
        public static Action<string> UIWarningPresenter { get; set; }

        public static void ProcessException(Exception ex)
        {
            Logger.Error(ex);
            UIErrorPresenter?.Invoke(ex.Message);
        }

        public static void ProcessMessage(UserMessage message)
        {
            UISuccessPresenter?.Invoke(message.Text);
        }
    }
}
