// Stand-in for the maker's Rendario.Logging library: writing log entries to Trace.
using System;
using System.Diagnostics;
using System.Text;

namespace Rendario.Logging
{
    /// <summary>
    /// Writes log entries, one System.Diagnostics.Trace line each.
    /// </summary>
    public static class Log
    {
        /// <summary>
        /// Writes "[level] source: message", followed by the exception text when there is one.
        /// The level is a Level name such as "InternalError".
        /// </summary>
        public static void WriteException(string message, string level, string source, Exception exception)
        {
            StringBuilder entry = new StringBuilder();
            entry.Append('[').Append(level ?? string.Empty).Append("] ");
            entry.Append(source ?? string.Empty).Append(": ");
            entry.Append(message ?? string.Empty);
            if (exception != null)
            {
                entry.Append(Environment.NewLine).Append(exception.ToString());
            }

            Trace.WriteLine(entry.ToString());
        }

        /// <summary>
        /// Writes "[level] source: message", followed by the exception text when there is one.
        /// </summary>
        public static void WriteException(string message, Level level, string source, Exception exception)
        {
            WriteException(message, level.ToString(), source, exception);
        }
    }
}
