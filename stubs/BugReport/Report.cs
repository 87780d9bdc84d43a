// Stand-in for the BugReport library's Report (not available here): appends error and feedback reports to a local file.
using System;
using System.Globalization;
using System.IO;

namespace BugReport
{
    // The maker's report service can't be had, so reports go to a local file instead.
    // The proxy flag chose the route to that service and is unused here.
    // The error constructor and what it calls must not use WinForms: it also runs where WinForms can't load.
    public class Report
    {
        private static readonly object fileLock = new object();

        // An error report, made for every logged error.
        public Report(string app, string version, string login, string location, Exception exception, bool proxy)
        {
            Append(app, version, login, location, exception == null ? "-" : exception.ToString());
        }

        // Feedback: asks the user for a text and stores it.
        public Report(string app, string version, string login, bool proxy)
        {
            string text = FeedbackDialog.Ask();
            if (string.IsNullOrWhiteSpace(text))
            {
                return;
            }

            if (Append(app, version, login, "feedback", text))
            {
                FeedbackDialog.Tell("Thank you. Your feedback was stored in " + FilePath(app));
            }
            else
            {
                FeedbackDialog.Tell("Your feedback could not be stored.");
            }
        }

        private static string FilePath(string app)
        {
            // Create: where the folder is missing (seen on Linux), GetFolderPath would give "" and so a path in the current folder.
            string local = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create);
            string folder = Path.Combine(local, "BugReport");
            return Path.Combine(folder, app + "-reports.txt");
        }

        // Failures are swallowed: a logger must not throw.
        private static bool Append(string app, string version, string login, string location, string text)
        {
            try
            {
                string file = FilePath(app);
                string time = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
                string entry = time + " | " + app + " | " + version + " | " + login + " | " + location + Environment.NewLine
                    + text + Environment.NewLine + Environment.NewLine;

                lock (fileLock)
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(file));
                    File.AppendAllText(file, entry);
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
