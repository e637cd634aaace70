/*
 * Lets callers pass an Action to Dispatcher.Invoke with no extra arguments.
 */
using System;
using System.Windows.Threading;

namespace ASMS2.UI
{
    public static class DispatcherExtensions
    {
        public static void Invoke(this Dispatcher d, Action action)
        {
            d.Invoke(action, System.Array.Empty<object>());
        }
    }
}
