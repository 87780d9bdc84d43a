/*
 * Runs the conversation tab: a grid of conversations taken from App.mc or, while one number is
 * filtered, from a private MakeConversation, plus recipient and message boxes that feed a send
 * request. A refresh timer rebuilds the conversations every Settings.RefreshTime seconds, and when
 * AutoSync is on a second timer runs Telephonebook_send().Start(false, true) every
 * Settings.SyncTime minutes. Every reload ends in Bind, which picks the collection by the filtered
 * field and reapplies the timestamp sort. Message edits pass through MessageCalculator, and the
 * value field keeps the rewritten text from being calculated again.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Xml;
using EvdaTia.Classes.Main;

namespace EvdaTia
{
    /// <summary>
    /// The Conversation tab: the conversations, the recipients, the message and sending.
    /// </summary>
    public partial class Main : UserControl
    {
        private DispatcherTimer refreshTimer = new DispatcherTimer();
        private DispatcherTimer syncTimer = new DispatcherTimer();
        /// <summary>
        /// Non-null while one number's conversation is shown; Refresh and RefreshConvOnly rebuild
        /// it too, and Bind uses it to choose the grid's collection.
        /// </summary>
        private MakeConversation filtered;
        /// <summary>
        /// Last text MessageCalculator produced; Calculate compares the box's text with it, so
        /// writing the text back doesn't start another calculation.
        /// </summary>
        private string value = "";
        /// <summary>
        /// Recipient text after the last ';', kept by txtNumbers_TextChanged; a combobox pick cuts
        /// this many characters off before adding the contact.
        /// </summary>
        private string typed = "";

        public Main()
        {
            InitializeComponent();
            dataGrid1.ItemsSource = App.mc.ConversationCollection;
            Sorting();
            fillComboboxes();

            // DispatcherTimer ticks run on the UI thread, so Refresh can set the grid directly;
            // with the default of 120 the grid reloads every two minutes.
            refreshTimer.Interval = TimeSpan.FromSeconds(Settings.RefreshTime);
            refreshTimer.Tick += (s, e) => Refresh(true);
            refreshTimer.Start();

            // The sync timer is only set up when AutoSync is on at construction; StopTimers still
            // calls Stop on it, which does nothing for a timer never started.
            if (Settings.AutoSync)
            {
                syncTimer.Interval = TimeSpan.FromMinutes(Settings.SyncTime);
                syncTimer.Tick += (s, e) => new Telephonebook_send().Start(false, true);
                syncTimer.Start();
            }
        }

        public void StopTimers()
        {
            refreshTimer.Stop();
            syncTimer.Stop();
        }

        public void Sorting()
        {
            // Clearing first keeps repeated calls from stacking identical sort descriptions; the
            // newest conversations come first.
            dataGrid1.Items.SortDescriptions.Clear();
            dataGrid1.Items.SortDescriptions.Add(new SortDescription("Timestamp", ListSortDirection.Descending));
        }

        public void fillComboboxes()
        {
            try
            {
                if (App.mf == null || !System.IO.File.Exists(Settings.FileNameFixedmsg))
                {
                    App.mf = new MakeFixed(false);
                }
                // Setting null first makes each combobox drop its old view even when the same
                // collection object is assigned again.
                cmbFixedMsg.ItemsSource = null;
                cmbFixedMsg.ItemsSource = App.mf.FixedCollection;

                cmbNumbers.ItemsSource = null;
                cmbNumbers.ItemsSource = App.mt.ContactsCollection;
                cmbNumbers.Items.SortDescriptions.Clear();
                cmbNumbers.Items.SortDescriptions.Add(new SortDescription("Contact_name", ListSortDirection.Ascending));

                cmbGroup.ItemsSource = null;
                cmbGroup.ItemsSource = App.mt.GroupsCollection;
                cmbGroup.Items.SortDescriptions.Clear();
                cmbGroup.Items.SortDescriptions.Add(new SortDescription("Contact_grname", ListSortDirection.Ascending));
            }
            catch (Exception ex)
            {
                Logging.Log("main fillcomboboxes", ex);
            }
        }

        // Loads the conversations again from the gateway
        public void Refresh(bool notify)
        {
            try
            {
                // A filter survives each timer tick because the filtered list is rebuilt for the
                // same number; notify is passed on to App.mw.ShowIcon.
                App.mc = new MakeConversation(false, "", "");
                if (filtered != null)
                {
                    filtered = new MakeConversation(false, "", filtered.Number);
                }
                Bind();
                App.mw.ShowIcon(false, notify);
            }
            catch (Exception ex)
            {
                Logging.Log("main refresh", ex);
            }
        }

        // Joins the loaded conversations with the phonebook again, without asking the gateway
        public void RefreshConvOnly()
        {
            try
            {
                App.mc.Join(App.mt);
                if (filtered != null)
                {
                    filtered.Join(App.mt);
                }
                Bind();
            }
            catch (Exception ex)
            {
                Logging.Log("main refreshconvonly", ex);
            }
        }

        private void Bind()
        {
            dataGrid1.ItemsSource = null;
            dataGrid1.ItemsSource = filtered == null ? App.mc.ConversationCollection : filtered.ConversationCollection;
            Sorting();
        }

        // Shows the full conversation of one number
        public void FilterConv(string number)
        {
            filtered = new MakeConversation(false, "", number);
            lblShowAll.Visibility = Visibility.Visible;
            Bind();
        }

        private void lblShowAll_LinkClicked(object sender, RoutedEventArgs e)
        {
            filtered = null;
            lblShowAll.Visibility = Visibility.Hidden;
            Bind();
        }

        /// <summary>
        /// Add a selection to the recipients with a ';' between the entries
        /// </summary>
        public void GetSelectionTelephonebook(string selection, bool isCombobox)
        {
            try
            {
                // Example: text "Ann;Bo" with typed "Bo" and a combobox pick of Bob gives "Ann;" +
                // "Bob;" = "Ann;Bob;"; a group pick keeps "Bo" and gives "Ann;Bo;" plus the
                // group's names. Empty text, or text ending in ';', just gets the selection
                // appended.
                if (txtNumbers.Text != "" && !txtNumbers.Text.EndsWith(";"))
                {
                    if (isCombobox)
                    {
                        txtNumbers.Text = txtNumbers.Text.Substring(0, txtNumbers.Text.Length - typed.Length);
                    }
                    else
                    {
                        txtNumbers.Text = txtNumbers.Text + ";";
                    }
                }
                txtNumbers.Text = txtNumbers.Text + selection;
                txtNumbers.Focus();
                txtNumbers.SelectionStart = txtNumbers.Text.Length;
            }
            catch (Exception ex)
            {
                Logging.Log("main getselectiontelephonebook", ex);
            }
        }

        private void txtNumbers_TextChanged(object sender, TextChangedEventArgs e)
        {
            // LastIndexOf gives -1 when there is no ';', so the +1 makes typed the whole text.
            typed = txtNumbers.Text.Substring(txtNumbers.Text.LastIndexOf(';') + 1);
        }

        private void cmbNumbers_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Contacts contact = cmbNumbers.SelectedItem as Contacts;
            if (contact != null)
            {
                GetSelectionTelephonebook(contact.Contact_name + ";", true);
                // Resetting lets the same contact be picked again; the SelectionChanged this
                // raises has no selected item and is skipped by the null check.
                cmbNumbers.SelectedIndex = -1;
            }
        }

        private void cmbGroup_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Groups group = cmbGroup.SelectedItem as Groups;
            if (group != null)
            {
                // Each contact whose Contact_grid matches adds its name and ';'; an empty group
                // adds nothing, though a pending ';' is still appended.
                string names = string.Concat(App.mt.ContactsCollection.Where(c => c.Contact_grid == group.Contact_grid).Select(c => c.Contact_name + ";"));
                GetSelectionTelephonebook(names, false);
                cmbGroup.SelectedIndex = -1;
            }
        }

        private void btnClear_Click(object sender, RoutedEventArgs e)
        {
            txtNumbers.Text = "";
        }

        private void cmbFixedMsg_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Fixed fixedMsg = cmbFixedMsg.SelectedItem as Fixed;
            if (fixedMsg != null)
            {
                txtMessage.Text = fixedMsg.Fixed_msg;
                txtMessage.Focus();
            }
        }

        private void txtMessage_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Calculate returns early when the text equals value, which ends the chain started by
            // the text rewrite in OnMessageChanged.
            new MessageCalculator().Calculate(value, sender, OnMessageChanged);
        }

        private void OnMessageChanged(string message, bool buttonEnable, string cost, string counter)
        {
            // value must be set before Text: assigning Text raises TextChanged again, and that
            // call stops only because the text now equals value.
            value = message;
            txtMessage.Text = message;
            btnSend.IsEnabled = buttonEnable;
            lblCountCost.Content = cost;
            lblCounter.Content = counter;
        }

        private void btnSend_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Trimming spaces and ';' treats text such as "; ;" as no recipient.
                if (txtNumbers.Text.Trim(' ', ';') == "")
                {
                    App.mw.lblResponse.Content = "(!) No recipient.";
                    return;
                }
                if (txtMessage.Text.Trim() == "")
                {
                    App.mw.lblResponse.Content = "(!) No message.";
                    return;
                }

                XmlDocument answer = MakeConversation.Send(Task.GetNumbers(txtNumbers.Text), txtMessage.Text);
                XmlNode resultcode = answer.SelectSingleNode("response/status/resultcode");
                // Without a resultcode node the reply has no status, so the label says so and the
                // message is kept.
                if (resultcode == null)
                {
                    App.mw.lblResponse.Content = "(!) Sending failed, no answer from the server.";
                    return;
                }

                App.mw.lblResponse.Content = answer.SelectSingleNode("response/status/resultmessage").InnerText;
                // Only result code "10" clears the message and the fixed-message choice and
                // reloads the conversations without notify; any other code only shows
                // resultmessage.
                if (resultcode.InnerText == "10")
                {
                    txtMessage.Text = "";
                    cmbFixedMsg.SelectedIndex = -1;
                    Refresh(false);
                }
            }
            catch (Exception ex)
            {
                Logging.Log("main send", ex);
            }
        }
    }
}
