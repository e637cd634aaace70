/*
 * Writes each log message through Trace as one line: the local time to the millisecond, the level,
 * then the message.
 */
using System;
using System.Diagnostics;

namespace ASMS2.Common
{
    public static class Logger
    {
        public static void Debug(string message)
        {
            Write("DEBUG", message);
        }

        public static void Info(string message)
        {
            Write("INFO", message);
        }

        public static void Warn(string message)
        {
            Write("WARN", message);
        }

        public static void Error(string message)
        {
            Write("ERROR", message);
        }

        public static void Error(Exception ex)
        {
            // A null exception logs only the time and level, with an empty message.
            Write("ERROR", ex?.ToString());
        }

        private static void Write(string level, string message)
        {
            Trace.WriteLine($"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} {level} {message}");
        }
    }
}
