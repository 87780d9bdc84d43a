/*
 * Startup loads any saved login into Settings, sets isFirstTime when the phonebook file is
 * missing, and shows the login window. The static fields hold the one shared instance of each
 * window and data model, and other classes read them through App. Proceed swaps the login window
 * for the main window. CloseMain stops the timers, calls the phonebook's MakeXml, closes the map
 * and the main window, and shows the login again. Reset shows a fresh, unsaved login.
 */
using System.IO;
using System.Windows;

namespace EvdaTia
{
    public partial class App : Application
    {
        /// <summary>
        /// Shared by reference across windows. A field stays null until its part is built, so
        /// readers such as CloseMain check it first.
        /// </summary>
        public static MakeNotes mn;
        public static MakeConversation mc;
        public static MakeTelephonebook mt;
        public static MainWindow mw;
        public static Main m;
        public static MakeFixed mf;
        public static MakeInboxSettings mis;
        public static MakeKeyWords mkw;
        public static FixedMsg fm;
        public static Telephonebook t;
        public static Logs log;
        public static Task mtask;
        public static AutoRespond ar;
        public static Design.BrisanexMap brisanexMap;
        public static bool isFirstTime;

        private static MainLogin mainLogin;

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            bool saved = new XmlSaveLogin().Read();
            isFirstTime = !File.Exists(Settings.FileNameTelephonebook);
            ShowLogin(saved);
        }

        private static void ShowLogin(bool saved)
        {
            // The new login window is shown before the old one closes, so at least one window
            // stays open the whole time. This matters when the application shuts down once its
            // last window closes.
            MainLogin previous = mainLogin;
            mainLogin = new MainLogin(saved);
            mainLogin.Show();
            if (previous != null)
            {
                previous.Close();
            }
        }

        // Login.startForm: the account is good, open the main window
        public static void Proceed()
        {
            mainLogin.Close();
            mainLogin = null;

            // mis has to be set before MainWindow is built, because the AutoRespond tab reads
            // App.mis.InboxSettings in its constructor.
            mn = new MakeNotes();
            mis = new MakeInboxSettings(true);

            mw = new MainWindow();
            mw.Start(Settings.IsSaved);
            mw.Show();
        }

        // Login's reset link: the local data is gone, log in anew
        public static void Reset()
        {
            isFirstTime = true;
            ShowLogin(false);
        }

        // menu Settings: back to the login window, without leaving the program
        public static void CloseMain()
        {
            // m, mt and brisanexMap stay null when that part was never opened, which is why each
            // one is checked. mw is used unchecked because this runs from the main window's menu.
            if (m != null)
            {
                m.StopTimers();
            }
            if (mt != null)
            {
                mt.MakeXml();
            }
            if (brisanexMap != null)
            {
                brisanexMap.Close();
            }
            mw.Close();
            ShowLogin(Settings.IsSaved);
        }
    }
}
