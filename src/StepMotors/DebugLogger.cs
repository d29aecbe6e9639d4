/*
 * Writes timestamped console log lines for debug builds. Each line carries a millisecond local
 * time, the managed thread id and a category. The Enable flags do nothing by themselves: callers
 * pass one into WriteVerbose to gate noisy output.
 */
using System;
using System.Diagnostics;
using System.Threading;

namespace StepMotors
{
    public static class DebugLogger
    {
        public static bool EnableVerboseModbus { get; set; } = false;

        public static bool EnableVerboseSerial { get; set; } = false;

        public static bool EnablePollingTrace { get; set; } = false;

        /// <summary>
        /// Because of Conditional("DEBUG"), calls to these writers, argument expressions included,
        /// are removed from code compiled without DEBUG.
        /// </summary>
        [Conditional("DEBUG")]
        public static void Write(string category, string message)
        {
            Console.WriteLine(Format(category, message));
        }

        [Conditional("DEBUG")]
        public static void WriteVerbose(string category, string message, bool enabled)
        {
            if (enabled)
            {
                Write(category, message);
            }
        }

        [Conditional("DEBUG")]
        public static void Error(string category, Exception exception, string message)
        {
            Write(category, $"{message}. Exception=>{exception}");
        }

        private static string Format(string category, string message)
        {
            return $"[{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff}][T{Thread.CurrentThread.ManagedThreadId}][{category}] {message}";
        }
    }
}
