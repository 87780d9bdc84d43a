/*
 * Holds the program's global state in mutable static fields: login data, user options with their
 * ranges, values from the server, the program's state, local file paths and gateway addresses.
 * Paths and addresses are properties rebuilt on each read from Folder and BaseAddress, so changing
 * either changes everything built on it. reset returns the login fields and user options to their
 * starting values.
 */
using System;
using System.Configuration;
using System.IO;

namespace EvdaTia
{
    public static class Settings
    {
        public const string Version = "3.2.0";

        // login
        public static string Login = "";
        public static string Pass = "";
        public static string FailedLogin = "";
        public static bool IsSaved;

        // login settings
        public static string Origin = "qualarix.be";
        public static string CountryCode = "32";
        public static bool Proxy;
        public static bool AutoSync;
        /// <summary>
        /// Minutes, as Main's sync timer uses TimeSpan.FromMinutes; SyncTimeMin and SyncTimeMax are
        /// only bounds here, and nothing in this class clamps SyncTime to them.
        /// </summary>
        public static int SyncTime = 15;
        public static int SyncTimeMin = 5;
        public static int SyncTimeMax = 240;
        /// <summary>
        /// Seconds, as Main's refresh timer uses TimeSpan.FromSeconds; the default reloads every
        /// two minutes, inside the 60 to 3600 range below.
        /// </summary>
        public static int RefreshTime = 120;
        public static int RefreshTimeMin = 60;
        public static int RefreshTimeMax = 3600;
        public static bool NotifyOnRefresh;
        public static bool BugReport = true;
        public static bool MinimizeToTray = true;
        public static bool DevelopMode;

        // from the server and the program's state
        public static string Mac = "";
        public static int TrackId;
        public static int IsTS;
        public static int IsTasks;
        public static int UnReadSms;
        public static bool ConnectionProblem;
        public static bool IsSyncing;
        public static bool splashBusy;

        // avatars
        public static int SizeAvatar = 64;
        public static string NameStandardAvatar = "standard_avatar";

        // local files
        public static string Folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Qualarix", "ConversationClient") + Path.DirectorySeparatorChar;
        public static string FolderImages { get { return Folder + "images" + Path.DirectorySeparatorChar; } }
        public static string FileNameLogin { get { return Folder + "login.xml"; } }
        public static string FileNameTelephonebook { get { return Folder + "telephonebook.xml"; } }
        public static string FileNameFixedmsg { get { return Folder + "fixedmsg.xml"; } }
        public static string FileNameSyncer { get { return Folder + "syncer.xml"; } }
        public static string FileNameInboxSettings { get { return Folder + "inboxsettings.xml"; } }

        // the gateway: every address is built from the base address in App.config
        public static string BaseAddress = ConfigurationManager.AppSettings["BaseAddress"];
        public static string Check { get { return BaseAddress + "check"; } }
        public static string Inbox { get { return BaseAddress + "inbox"; } }
        public static string Outbox { get { return BaseAddress + "outbox"; } }
        public static string SyncTelephonebook { get { return BaseAddress + "phonebook"; } }
        public static string Conversation { get { return BaseAddress + "conversation"; } }
        public static string Send { get { return BaseAddress + "send"; } }
        public static string Balance { get { return BaseAddress + "balance"; } }
        public static string Update { get { return BaseAddress + "update"; } }
        public static string Tasks { get { return BaseAddress + "tasks"; } }
        public static string Hash { get { return BaseAddress + "avatar"; } }
        public static string AvatarUrl { get { return BaseAddress + "upload"; } }
        public static string Debug { get { return BaseAddress + "debug"; } }

        /// <summary>
        /// The defaults repeat the field initializers, so a changed default must be changed in both
        /// places; FailedLogin, DevelopMode, the ranges and the server values stay as they are.
        /// </summary>
        public static void reset()
        {
            Login = "";
            Pass = "";
            IsSaved = false;
            Origin = "qualarix.be";
            CountryCode = "32";
            Proxy = false;
            AutoSync = false;
            SyncTime = 15;
            RefreshTime = 120;
            NotifyOnRefresh = false;
            BugReport = true;
            MinimizeToTray = true;
        }
    }
}
