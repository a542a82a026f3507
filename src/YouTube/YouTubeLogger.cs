using System;
using System.Diagnostics;

namespace YouTube
{
    /// <summary>
    /// Writes the plugin's log through System.Diagnostics.Trace, so that the host's trace listeners
    /// receive it.
    /// </summary>
    internal static class YouTubeLogger
    {
        private const string Category = "YouTube";

        public static void Log(string message)
        {
            Trace.WriteLine(message, Category);
        }

        public static void Log(Exception exception)
        {
            Trace.WriteLine(exception.ToString(), Category);
        }
    }
}
