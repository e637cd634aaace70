using System;

namespace Sydevan.Data
{
    /// <summary>An error that the user is warned of rather than shown as a failure.</summary>
    public class WarningException : Exception
    {
        public WarningException(string message) : base(message)
        {
        }
    }
}
