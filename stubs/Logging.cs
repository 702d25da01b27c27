// Stands in for the TrackIt logging service (TrackIt.Utility.Common.Logging): one line to standard error a call.
using System;
using System.Diagnostics;

namespace TrackIt.Utility.Common.Logging
{
    public static class Log
    {
        public static void Debug(string category, string message)
        {
            Write("DEBUG", category, message);
        }

        public static void Debug(string format, params object[] args)
        {
            Write("DEBUG", null, 0 == args.Length ? format : string.Format(format, args));
        }

        public static void Error(string message)
        {
            Write("ERROR", null, message);
        }

        public static void Error(Exception ex, string message)
        {
            Write("ERROR", null, message + " " + ex.Message);
        }

        public static void Warn(string category, string message)
        {
            Write("WARN", category, message);
        }

        public static void InfoForce(string category, string message)
        {
            Write("INFO", category, message);
        }

        /// <summary>
        /// Logs the entry into a traced call and starts timing it.
        /// </summary>
        public static Stopwatch TraceIn(string category)
        {
            Write("TRACE", category, "in");
            return Stopwatch.StartNew();
        }

        public static void TraceOut(string category, Stopwatch sw)
        {
            Write("TRACE", category, "out after " + sw.ElapsedMilliseconds + " ms");
        }

        private static void Write(string level, string category, string message)
        {
            Console.Error.WriteLine(level + " [" + (category ?? "-") + "] " + message);
        }
    }
}
