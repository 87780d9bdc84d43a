/*
 * The constructor fills the tab from App.mis. Saving checks the input, stores it in App.mis and
 * calls its MakeXml, then queues the change with Telephone_sync. The sync count is refreshed
 * through the phonebook tab when App.t exists, otherwise directly. On success the main window's
 * status label confirms the save, and any exception is logged instead.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace EvdaTia
{
    /// <summary>
    /// The Auto responder tab: shows and changes the gateway's auto response, queued for sync.
    /// </summary>
    public partial class AutoRespond : UserControl
    {
        public AutoRespond()
        {
            InitializeComponent();
            chkActive.IsChecked = App.mis.InboxSettings.IsAutoRespond;
            txtMessage.Text = App.mis.InboxSettings.AutoRespondMessage;
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                bool active = chkActive.IsChecked == true;
                // A blank or whitespace-only message only blocks turning the responder on;
                // switching it off with an empty message is allowed. The text is stored untrimmed.
                if (active && txtMessage.Text.Trim() == "")
                {
                    MessageBox.Show("(!)Message required to turn the auto responder on.");
                    return;
                }

                App.mis.InboxSettings.IsAutoRespond = active;
                App.mis.InboxSettings.AutoRespondMessage = txtMessage.Text;
                App.mis.MakeXml();
                Telephone_sync.SetAutoResponder(active, txtMessage.Text);

                // App.t is only set while the phonebook tab exists. Without it, Telephone_sync
                // counts the queued items itself.
                if (App.t != null)
                {
                    App.t.CountSyncItems();
                }
                else
                {
                    Telephone_sync.SyncCount();
                }
                App.mw.lblResponse.Content = "Auto responder saved!";
            }
            catch (Exception ex)
            {
                Logging.Log("autorespond save", ex);
            }
        }
    }
}
