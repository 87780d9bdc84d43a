/*
 * Fills the settings panel's boxes and check boxes from Settings; Login.proceed reads and checks
 * them through MainLogin.settings and copies them back.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace EvdaTia
{
    public partial class LoginSettings : UserControl
    {
        public LoginSettings()
        {
            InitializeComponent();

            txtOriginator.Text = Settings.Origin;
            txtCountryCode.Text = Settings.CountryCode;
            txtRefresh.Text = Settings.RefreshTime.ToString();
            chkSyncer.IsChecked = Settings.AutoSync;
            chkProxy.IsChecked = Settings.Proxy;
            chkReport.IsChecked = Settings.BugReport;
            txtSyncTime.Text = Settings.SyncTime.ToString();
            chkNotifyRefresh.IsChecked = Settings.NotifyOnRefresh;
            chkMinimizeToTray.IsChecked = Settings.MinimizeToTray;
        }

        /// <summary>
        /// The null check guards against the event arriving before txtSyncTime has been set.
        /// </summary>
        private void chkSyncer_Checked(object sender, RoutedEventArgs e)
        {
            if(txtSyncTime != null) { txtSyncTime.IsEnabled = true; }
        }

        private void chkSyncer_Unchecked(object sender, RoutedEventArgs e)
        {
            // Turning sync off puts 15 back and disables the box, so Login.proceed still parses a
            // number from it.
            txtSyncTime.Text = "15"; txtSyncTime.IsEnabled = false;
        }
    }
}
