/*
 * Writes QuickControl's trace lines through System.Diagnostics.Trace; entry, exit and debug lines
 * carry the "QuickControl" category, and warnings and errors go through Trace's own warning and
 * error calls.
 */
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace QuickControlNativeLib
{
    /// <summary>
    /// QuickControl's trace log.
    /// </summary>
    public static class LOG
    {
        /// <summary>
        /// When the argument is left out, method gets the caller's name, so a bare LogEntry()
        /// inside Connect writes "Connect entry".
        /// </summary>
        public static void LogEntry([CallerMemberName] string method = "") => Trace.WriteLine(method + " entry", "QuickControl");

        public static void LogExit([CallerMemberName] string method = "") => Trace.WriteLine(method + " exit", "QuickControl");

        public static void Debug(string message) => Trace.WriteLine(message, "QuickControl");

        public static void Warning(string message) => Trace.TraceWarning(message);

        public static void Error(string message) => Trace.TraceError(message);
    }
}
