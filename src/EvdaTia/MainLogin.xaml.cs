/*
 * Builds the login window by emptying the tab control and filling it with a Login tab and a
 * Settings tab, then focuses the login field. The Settings control is kept in a static field, so
 * other code can reach it through the class. Pressing F9 and then F11 before the first unlock
 * turns on develop mode and writes refresh and sync values into both Settings and that control.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;

namespace EvdaTia
{
    /// <summary>
    /// Interaction logic for MainLogin.xaml
    /// </summary>
    public partial class MainLogin : Window
    {
        /// <summary>
        /// The constructor replaces this with a new control, so it refers to the control from the
        /// most recently built window.
        /// </summary>
        public static LoginSettings settings = new LoginSettings();
        /// <summary>
        /// Collects the unlock keys: F9 resets it to "1" and F11 appends "2". For example, F9 then
        /// F11 gives "12", but F9, F11, F11 gives "122" and only matches again after another F9.
        /// </summary>
        private string develop = "";
        /// <summary>
        /// Set once the key sequence has matched, so the sequence is ignored for the rest of this
        /// window's life.
        /// </summary>
        private bool boot = false;
        public Login login;

        public MainLogin(bool saved)
        {
            try
            {
                InitializeComponent();

                    if (tabcontrol != null)
                    {
                        if (tabcontrol.Items.Count > 0)
                        {
                            foreach (System.Windows.Controls.TabItem item in tabcontrol.Items)
                            {
                                item.Template = null;
                                tabcontrol.Items.Remove(item);
                            }
                        }
                    }

                System.Windows.Controls.TabItem generalTab = new System.Windows.Controls.TabItem();     //login tabje maken
                generalTab.Header = "Login";         //tab naam
                login = new Login(saved); //login controle maken
                generalTab.Content = login;            //controle in het tabje plaatsen

                tabcontrol.Items.Add(generalTab);


                System.Windows.Controls.TabItem generalTab2 = new System.Windows.Controls.TabItem();     //instellingen tabje maken
                generalTab2.Header = "Settings";         //tab naam
                settings = new LoginSettings(); //instellingen controle maken
                generalTab2.Content = settings;            //controle in het tabje plaatsen

                tabcontrol.Items.Add(generalTab2);

                login.txtLogin.Focus();

                // When develop mode is already on at construction, the sync and report boxes are
                // unchecked, while the key sequence below checks the sync box.
                if (Settings.DevelopMode)
                {
                    Settings.RefreshTimeMin = 15;
                    settings.chkSyncer.IsChecked = false;
                    settings.chkReport.IsChecked = false;
                    MessageBox.Show("Debug mode on.");
                }
            }
            catch (Exception ex)
            {
                Logging.Log("MainLogin mainlogin", ex);
            }
        }

        private void grid1_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        private void button2_Click(object sender, RoutedEventArgs e)
        {
            // Ends the whole process with exit code 0, not just this window.
            System.Environment.Exit(0);
        }

        private void Window_PreviewKeyDown_1(object sender, KeyEventArgs e)
        {
            if (!boot)
            {
                if (e.Key == Key.F9)
                {
                    develop = "1";
                }

                if (e.Key == Key.F11)
                {
                    develop = develop + "2";
                }

                if (develop == "12")
                {
                    MessageBox.Show("Debug mode on.");
                    Settings.DevelopMode = true;
                    Settings.RefreshTimeMin = 15;
                    settings.chkSyncer.IsChecked = true;
                    settings.txtRefresh.Text = "15";
                    settings.chkReport.IsChecked = false;
                    Settings.SyncTimeMin = 1;
                    settings.txtSyncTime.Text = "1";
                    boot = true;
                }
            }
        }

        private void Hyperlink_Click_1(object sender, RoutedEventArgs e)
        {
            // Hands the link's URI to the shell's default handler, and marks the event handled so
            // it is not routed further.
            Process.Start(new ProcessStartInfo(((System.Windows.Documents.Hyperlink)sender).NavigateUri.ToString()));
            e.Handled = true;
        }

        private void Window_Loaded_1(object sender, RoutedEventArgs e)
        {
            lblVersion.Content = "v " + Settings.Version; 
        }

        private void Tabcontrol_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
           
        }
    }
}
