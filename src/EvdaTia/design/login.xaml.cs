/*
 * Checks the login form together with the shared settings panel at MainLogin.settings. When every
 * check passes, it copies all values into Settings and builds App.mkw. If that object's Status is
 * "10", it marks the login saved, writes it with XmlSaveLogin and calls App.Proceed. The validate
 * field is shared by proceed and the check methods: any failing check clears it, and only a true
 * value lets the copy happen. A reset link unlocks saved credentials, empties the settings folder
 * and resets the application.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace EvdaTia
{
    public partial class Login : UserControl
    {
        /// <summary>
        /// Set to true at the start of each proceed call and cleared by any failing check in
        /// proceed or the check methods.
        /// </summary>
        bool validate;

        /// <summary>
        /// When saved is true, the credential boxes are locked and the reset link is the only way
        /// to change them. A stored login equal to Settings.FailedLogin is not shown, while the
        /// stored password is always copied in.
        /// </summary>
        public Login(bool saved)
        {
            try
            {
                InitializeComponent();
                MyWebRequest.GetHostIpMacAddress();
                if (Settings.Login != Settings.FailedLogin) txtLogin.Text = Settings.Login;
                txtPassword.Password = Settings.Pass;
                lblError.Content = "";
                if (saved)
                {
                    txtLogin.IsEnabled = false;
                    txtPassword.IsEnabled = false;
                    lblReset.Visibility = Visibility.Visible;
                }
                else
                {
                    txtLogin.IsEnabled = true;
                    txtPassword.IsEnabled = true;
                    lblReset.Visibility = Visibility.Hidden;
                }
            }
            catch (Exception ex) { Logging.Log("Login login", ex); }
        }

        private void button1_Click(object sender, RoutedEventArgs e)
        {
            proceed();
        }

        /// <summary>
        /// Runs every check before deciding, so several missing fields are reported together. The
        /// empty-field checks append through addError, but the format and range checks overwrite
        /// lblError, so one of their messages replaces what was gathered before it.
        /// </summary>
        public void proceed()
        {
            try
            {
                lblError.Content = "";
                validate = true;
                if (txtLogin.Text == "") { addError("Login is required.", true); validate = false; }
                if (txtPassword.Password == "") { addError("Password is required.", true); validate = false; }
                // Each format check runs only when its box is not empty, so an empty box gives one
                // message, not two.
                if (MainLogin.settings.txtOriginator.Text == "") { addError("From is required (Use: qualarix.be).", true); validate = false; }
                else checkOriginator();
                if (MainLogin.settings.txtCountryCode.Text == "") { addError("CountryCode is required (Example: 32).", true); validate = false; }
                if (MainLogin.settings.txtRefresh.Text == "") { addError("Refresh time is required (Standard: 120).", true); validate = false; }
                else checkRefreshTime();
                // Sync time is checked only while auto sync is ticked.
                if (MainLogin.settings.chkSyncer.IsChecked == true)
                {
                    if (MainLogin.settings.txtSyncTime.Text == "") { addError("Sync time is required (Standard: 15 min).", true); validate = false; }
                    else checkSyncTime();
                }
                if (validate)
                {
                    Settings.Login = txtLogin.Text;
                    Settings.Pass = txtPassword.Password;
                    Settings.CountryCode = MainLogin.settings.txtCountryCode.Text;
                    Settings.Origin = MainLogin.settings.txtOriginator.Text;
                    Settings.Proxy = (bool)MainLogin.settings.chkProxy.IsChecked;
                    Settings.AutoSync = (bool)MainLogin.settings.chkSyncer.IsChecked;
                    // Sync time is parsed even with auto sync off; the settings panel fills that
                    // box from Settings.SyncTime and writes 15 into it on unchecking.
                    Settings.SyncTime = int.Parse(MainLogin.settings.txtSyncTime.Text);
                    Settings.RefreshTime = int.Parse(MainLogin.settings.txtRefresh.Text);
                    Settings.NotifyOnRefresh = (bool)MainLogin.settings.chkNotifyRefresh.IsChecked;
                    Settings.BugReport = (bool)MainLogin.settings.chkReport.IsChecked;
                    Settings.MinimizeToTray = (bool)MainLogin.settings.chkMinimizeToTray.IsChecked;
                    App.mkw = new MakeKeyWords();
                    // Only a Status of "10" goes on to saving; any other status shows the object's
                    // Message, and the values already copied into Settings stay there.
                    if (App.mkw.Status == "10")
                        checkSaved(validate);
                    else
                        lblError.Content = App.mkw.Message;
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged only while no connection problem is flagged in Settings.
                if (Settings.ConnectionProblem == false)
                    Logging.Log("login buttonclick", ex);
            }
        }

        /// <summary>
        /// With add true, the text is appended after earlier errors with a trailing space; with
        /// false, it replaces them.
        /// </summary>
        private void addError(string error, bool add = true)
        {
            if (add) lblError.Content += error + " ";
            else lblError.Content = error;
        }

        /// <summary>
        /// Marks the login as saved before XmlSaveLogin writes it, then hands over to App.Proceed
        /// through startForm.
        /// </summary>
        private void checkSaved(bool validate)
        {
            try
            {
                if (validate == true)
                {
                    validate = false;
                    Settings.IsSaved = true;
                    XmlSaveLogin xsl = new XmlSaveLogin();
                    xsl.Write();
                    startForm();
                }
            }
            catch (Exception ex) { Logging.Log("Login checksaved", ex); }
        }

        private void checkRefreshTime()
        {
            try
            {
                // A non-number or out-of-range value empties the box and overwrites lblError. The
                // bounds Settings.RefreshTimeMin and RefreshTimeMax are themselves accepted.
                if (!int.TryParse(MainLogin.settings.txtRefresh.Text, out int number)) { lblError.Content = "No valid refresh time. Standard: 120"; MainLogin.settings.txtRefresh.Text = ""; validate = false; }
                else
                {
                    if (number > Settings.RefreshTimeMax || number < Settings.RefreshTimeMin) { lblError.Content = "Refresh time must be between " + Settings.RefreshTimeMin + " and " + Settings.RefreshTimeMax + " seconds."; MainLogin.settings.txtRefresh.Text = ""; validate = false; }
                }
            }
            catch (Exception ex) { Logging.Log("Login chechrefreshtime", ex); }
        }

        private void checkSyncTime()
        {
            try
            {
                // Same rule as the refresh check, with the SyncTimeMin and SyncTimeMax bounds in
                // minutes.
                if (!int.TryParse(MainLogin.settings.txtSyncTime.Text, out int number)) { lblError.Content = "No valid sync time. Standard: 15min"; MainLogin.settings.txtSyncTime.Text = ""; validate = false; }
                else
                {
                    if (number > Settings.SyncTimeMax || number < Settings.SyncTimeMin) { lblError.Content = "Sync time must be between " + Settings.SyncTimeMin + " and " + Settings.SyncTimeMax + " min."; MainLogin.settings.txtSyncTime.Text = ""; validate = false; }
                }
            }
            catch (Exception ex) { Logging.Log("Login checksynctime", ex); }
        }

        private void checkOriginator()
        {
            try
            {
                // A value that parses as a number has no length limit, but it must still match the
                // pattern. Other values must be letters, digits, dots or hyphens, at most 11
                // characters. Example: "qualarix.be" has 11 characters and is not a number, so it
                // passes; "qualarix.com" has 12 and fails.
                bool onlyNumbers = double.TryParse(MainLogin.settings.txtOriginator.Text, out double number);
                string pattern = "^[0-9a-zA-Z.-]+$";
                if (Regex.IsMatch(MainLogin.settings.txtOriginator.Text, pattern))
                {
                    if (!onlyNumbers && MainLogin.settings.txtOriginator.Text.Length > 11) { lblError.Content = "From must be alphanumeric nr max. 11 chars."; validate = false; }
                }
                else { lblError.Content = "From must be a numeric" + Environment.NewLine + "or alphanumeric nr."; validate = false; }
            }
            catch (Exception ex) { Logging.Log("Login checkorigin", ex); }
        }

        private void startForm()
        {
            try { App.Proceed(); }
            catch (Exception ex) { Logging.Log("login startform", ex); }
        }

        /// <summary>
        /// Unlocks the credential boxes and deletes every file and subfolder inside
        /// Settings.Folder, keeping the folder itself. It then resets Settings and the application.
        /// </summary>
        private void lblReset_LinkClicked(object sender, RoutedEventArgs e)
        {
            try
            {
                txtLogin.IsEnabled = true;
                txtPassword.IsEnabled = true;

                // When the folder does not exist, only the deletion is skipped; the resets still
                // run.
                if (Directory.Exists(Settings.Folder))
                {
                    DirectoryInfo folder = new DirectoryInfo(Settings.Folder);
                    foreach (FileInfo file in folder.GetFiles()) { file.Delete(); }
                    foreach (DirectoryInfo subDirectory in folder.GetDirectories()) { subDirectory.Delete(true); }
                }
                Settings.reset();
                App.Reset();
            }
            catch (Exception ex) { Logging.Log("login lblreset", ex); }
        }

        /// <summary>
        /// Making button1 the default lets Enter in the password box trigger proceed.
        /// </summary>
        private void txtPassword_GotFocus(object sender, RoutedEventArgs e)
        {
            button1.IsDefault = true;
        }
    }
}
