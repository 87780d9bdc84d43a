/*
 * Records an error by location: a non-null exception is printed to the console and its stack trace
 * is appended to the location text, which is then passed to a new Report when Settings.BugReport
 * is set.
 */
using System;
using System.Windows;
using BugReport;

namespace EvdaTia
{
    public static class Logging
    {
        private static string fileName = "";
        private static string line = "--------------------------------------------------------------------------------------------------";

        public static void Log(string location, Exception ex)
        {
            if (ex != null)
            {
                Console.WriteLine("Error: [" + location + "] " + ex.ToString());
                location = location + " ---------> " + new System.Diagnostics.StackTrace(ex).ToString();
            }

            // This also runs for a null exception, in which case only the plain location text is
            // reported.
            if (Settings.BugReport) new Report("conv", Settings.Version, Settings.Login, location, ex, Settings.Proxy);
        }

        public static void Send()
        {

        }
    }
}
