using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace ASMS2.Common
{
    /// <summary>
    /// Logs the steps of a named piece of work with the time elapsed since it began, and its end.
    /// </summary>
    public sealed class MonitoringScope : IDisposable
    {
        private readonly string mName;
        /// <summary>
        /// Started when the scope is built, so every time counts from the scope's start.
        /// </summary>
        private readonly Stopwatch mWatch = Stopwatch.StartNew();

        /// <summary>A scope named as given; by default after the method that opens it.</summary>
        public MonitoringScope([CallerMemberName] string name = null)
        {
            mName = name;
            Logger.Debug($"{mName}: started");
        }

        public void Debug(string message)
        {
            // The time is since the start, not since the previous step.
            Logger.Debug($"{mName}: {message} after {mWatch.ElapsedMilliseconds} ms");
        }

        public void Dispose()
        {
            // Logs each time it is called, so the scope belongs in a using block.
            Logger.Debug($"{mName}: done in {mWatch.ElapsedMilliseconds} ms");
        }
    }
}
