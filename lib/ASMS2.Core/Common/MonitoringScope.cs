using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;

namespace ASMS2.Common
{
    /// <summary>
    /// Logs the steps of a named piece of work with the time elapsed since it began, and its end.
    /// </summary>
    public sealed class MonitoringScope : IDisposable
    {
        private readonly string mName;
        private readonly Stopwatch mWatch = Stopwatch.StartNew();

        public MonitoringScope(string name)
        {
            mName = name;
            Logger.Debug($"{mName}: started");
        }

        /// <summary>Named after the file and member that begin it.</summary>
        public MonitoringScope([CallerFilePath] string file = "", [CallerMemberName] string member = "")
            : this($"{Path.GetFileNameWithoutExtension(file)}.{member}")
        {
        }

        public void Debug(string message)
        {
            Logger.Debug($"{mName}: {message} after {mWatch.ElapsedMilliseconds} ms");
        }

        public void Dispose()
        {
            Logger.Debug($"{mName}: done in {mWatch.ElapsedMilliseconds} ms");
        }
    }
}
