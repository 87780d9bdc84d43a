/*
 * Shows message logs in three views (inbox, outbox and scheduled) in one grid, and lets the user
 * search, export, copy and act on a selected row. Each view method marks its button and records
 * the active view in selected and isInboxActive. It then shows the last loaded collection at once
 * and builds a fresh MakeLogs object on a BackgroundWorker, while a modal ProgressDialog held in
 * pd blocks the page until the worker's completion handler closes it. The selected field later
 * decides which cached collection export and search use, and isInboxActive decides whether grid
 * rows are cast as LogsInbox or LogsOutbox. Export binds the active collection to an off-screen
 * ExtendedDataGrid and writes it to Excel or CSV at a path chosen in a save dialog. Context
 * actions split the Sender or Recipient text at "<" to open the conversation view or the telephone
 * book.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.ComponentModel;
using System.Windows.Threading;
using Microsoft.Win32;
using ExtendedGrid;
using ExtendedGrid.Core.Classes;
using ExtendedGrid.Classes;

namespace EvdaTia
{
    public partial class Logs : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Last loaded outbox logs; built with false as the first constructor argument, and kept
        /// between visits so the grid can show them before a reload finishes.
        /// </summary>
        private MakeLogsOutbox mlo;
        /// <summary>
        /// Last loaded scheduled logs, the same type as mlo but built with true as the first
        /// constructor argument.
        /// </summary>
        private MakeLogsOutbox mlos;
        /// <summary>
        /// Last loaded inbox logs; null until the first inbox load succeeds, and left unchanged if
        /// a later load throws.
        /// </summary>
        private MakeLogsInbox mli;

        /// <summary>
        /// Active view: 1 inbox, 2 outbox, 3 scheduled. Search, export and the clear-filter link
        /// branch on it, and any other value makes them do nothing.
        /// </summary>
        private int selected;
        /// <summary>
        /// True only in the inbox view; row handlers use it to choose the LogsInbox or LogsOutbox
        /// cast, since outbox and scheduled rows share one type.
        /// </summary>
        private bool isInboxActive;

        /// <summary>
        /// The one progress dialog currently shown. Each load or export replaces it, and the
        /// matching completion handler closes whichever instance is stored here.
        /// </summary>
        private ProgressDialog pd;
        /// <summary>
        /// Off-screen grid used only as the source for file export; Export replaces it with a new
        /// instance and adds columns to that fresh grid.
        /// </summary>
        private ExtendedGrid.ExtendedGridControl.ExtendedDataGrid dataGridExcel;
        /// <summary>
        /// Save path picked by the user, stored here so the export worker can read it.
        /// </summary>
        private string dialog;

        public Logs()
        {
            // Runs before any control is touched, because the calls below use named XAML elements.
            InitializeComponent();

            FillCombobox();

            // Loads the unfiltered inbox as the first view, so construction blocks on the modal
            // progress dialog until that load ends.
            Inbox(null);
        }

        private void FillCombobox()
        {
            // Index 0 must stay Excel and index 1 CSV; btnExport_Click and MyWorkerExport_DoWork
            // branch on these indexes.
            cmbExport.Items.Add("Excel");
            cmbExport.Items.Add("CSV");
        }
        
        private void btnInbox_Click(object sender, RoutedEventArgs e)
        {
            Inbox(null);
        }

        private void btnOutbox_Click(object sender, RoutedEventArgs e)
        {
            Outbox(null);
        }

        private void btnSheduled_Click(object sender, RoutedEventArgs e)
        {
            Scheduled(null);
        }
        
        /// <summary>
        /// Switches to the inbox view and reloads it. A non-null search is passed unchanged to
        /// MakeLogsInbox and makes the clear-filter link visible; null clears the search box
        /// instead.
        /// </summary>
        public void Inbox(string search)
        {
            btnInbox.Background = Brushes.DarkGray;
            btnOutbox.Background = Brushes.LightGray;
            btnScheduled.Background = Brushes.LightGray;

            btnInbox.Focus();

            selected = 1;
            isInboxActive = true;

            if (search != null)
            {
                lblClearFilter.Visibility = Visibility.Visible;
            }
            else
            {
                txtSearch.Text = "";
                lblClearFilter.Visibility = Visibility.Hidden;
            }

            // Inbox rows have a sender but no request, recipient or status fields, so only the
            // sender element is shown.
            smsreq.Visibility = Visibility.Hidden;
            recipient.Visibility = Visibility.Hidden;
            sender.Visibility = Visibility.Visible;
            status.Visibility = Visibility.Hidden;

            // Shows the previous inbox result right away so the grid is not blank, or clears it if
            // nothing has loaded yet.
            if (mli != null)
            {
                dataGrid1.ItemsSource = mli.logsInboxCollection;
                lblCount.Content = mli.logsInboxCollection.Count;
            }
            else { dataGrid1.ItemsSource = null; }

            // The worker runs first and ShowDialog comes after it. ShowDialog's modal loop then
            // keeps the UI thread pumping, so the worker's Dispatcher.Invoke and its completion
            // handler can run while the dialog is open.
            BackgroundWorker proc = new BackgroundWorker();
            pd = new ProgressDialog("Loading ...");

            proc.DoWork += new DoWorkEventHandler(myWorker_inbox_DoWork);
            proc.RunWorkerCompleted += new RunWorkerCompletedEventHandler(myWorker_inbox_RunWorkerCompleted);
            proc.RunWorkerAsync(search);
            pd.ShowDialog();
        }

        /// <summary>
        /// Ends the modal wait started in Inbox, on success or failure, because DoWork catches its
        /// own exceptions.
        /// </summary>
        private void myWorker_inbox_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            pd.Close();
        }

        /// <summary>
        /// Runs on a worker thread: builds the inbox collection there, then hands the grid binding
        /// to the UI thread, because controls may only be touched on the thread that owns them.
        /// </summary>
        private void myWorker_inbox_DoWork(object s, DoWorkEventArgs e)
        {
            try
            { 
                string search = (string)e.Argument;

                // If this constructor throws, mli keeps its old value and the grid keeps showing
                // the cached rows bound in Inbox.
                mli = new MakeLogsInbox(search);

                Dispatcher.Invoke(DispatcherPriority.Normal, new System.Action(() =>
                {
                    if (mli != null)
                    {
                        dataGrid1.ItemsSource = mli.logsInboxCollection;
                        lblCount.Content = mli.logsInboxCollection.Count;
                    }
                }));
            }
            catch (Exception ex)
            {
                // Load errors are logged only when no connection problem is flagged in Settings.
                if(!Settings.ConnectionProblem)
                    Logging.Log("Logs inbox", ex);
            }
        }

        /// <summary>
        /// Switches to the outbox view and reloads it, following the same order as Inbox: mark the
        /// button, set the view state, show the cached rows, then load on a worker behind the modal
        /// dialog.
        /// </summary>
        public void Outbox(string search)
        {
            btnInbox.Background = Brushes.LightGray;
            btnOutbox.Background = Brushes.DarkGray;
            btnScheduled.Background = Brushes.LightGray;

            btnOutbox.Focus();

            selected = 2;
            isInboxActive = false;

            if (search != null)
            {
                lblClearFilter.Visibility = Visibility.Visible;
            }
            else 
            {
                txtSearch.Text = "";
                lblClearFilter.Visibility = Visibility.Hidden;
            }
            
            // Outbox rows carry request, recipient and status fields but no sender, which is the
            // reverse of the inbox layout.
            smsreq.Visibility = Visibility.Visible;
            recipient.Visibility = Visibility.Visible;
            sender.Visibility = Visibility.Hidden;
            status.Visibility = Visibility.Visible;

            if (mlo != null)
            {
                dataGrid1.ItemsSource = mlo.logsOutboxCollection;
                lblCount.Content = mlo.logsOutboxCollection.Count;
            }
            else { dataGrid1.ItemsSource = null; }

            BackgroundWorker proc = new BackgroundWorker();
            pd = new ProgressDialog("Loading ...");

            proc.DoWork += new DoWorkEventHandler(myWorker_outbox_DoWork);
            proc.RunWorkerCompleted += new RunWorkerCompletedEventHandler(myWorker_outbox_RunWorkerCompleted);
            proc.RunWorkerAsync(search);
            pd.ShowDialog();
        }

        private void myWorker_outbox_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            pd.Close();
        }

        /// <summary>
        /// Worker-thread load for the outbox. The false flag separates it from the scheduled load,
        /// which uses the same MakeLogsOutbox type.
        /// </summary>
        private void myWorker_outbox_DoWork(object s, DoWorkEventArgs e)
        {
            try 
            { 
                string search = (string)e.Argument;

                mlo = new MakeLogsOutbox(false, search);

                Dispatcher.Invoke(DispatcherPriority.Normal, new System.Action(() =>
                {
                    if (mlo != null)
                    {
                        dataGrid1.ItemsSource = mlo.logsOutboxCollection;
                        lblCount.Content = mlo.logsOutboxCollection.Count;
                    }
                }));
            }
            catch (Exception ex)
            {
                // As with the inbox, failures are logged only when Settings.ConnectionProblem is
                // false.
                if (!Settings.ConnectionProblem)
                    Logging.Log("Logs outbox", ex);
            }
        }

        /// <summary>
        /// Switches to the scheduled view. It shares the outbox column layout and row type, and
        /// isInboxActive stays false so row handlers cast to LogsOutbox.
        /// </summary>
        private void Scheduled(string search)
        {
            btnInbox.Background = Brushes.LightGray;
            btnOutbox.Background = Brushes.LightGray;
            btnScheduled.Background = Brushes.DarkGray;

            btnScheduled.Focus();

            selected = 3;
            isInboxActive = false;

            if (search != null)
            {
                lblClearFilter.Visibility = Visibility.Visible;
            }
            else
            {
                txtSearch.Text = "";
                lblClearFilter.Visibility = Visibility.Hidden;
            }

            smsreq.Visibility = Visibility.Visible;
            recipient.Visibility = Visibility.Visible;
            sender.Visibility = Visibility.Hidden;
            status.Visibility = Visibility.Visible;

            if (mlos != null)
            {
                dataGrid1.ItemsSource = mlos.logsOutboxCollection;
                lblCount.Content = mlos.logsOutboxCollection.Count;
            }
            else { dataGrid1.ItemsSource = null; }

            BackgroundWorker proc = new BackgroundWorker();
            pd = new ProgressDialog("Loading ...");

            proc.DoWork += new DoWorkEventHandler(myWorker_scheduled_DoWork);
            proc.RunWorkerCompleted += new RunWorkerCompletedEventHandler(myWorker_scheduled_RunWorkerCompleted);
            proc.RunWorkerAsync(search);
            pd.ShowDialog();
        }

        private void myWorker_scheduled_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            pd.Close();
        }

        /// <summary>
        /// Worker-thread load for scheduled logs, stored in mlos so it never overwrites the outbox
        /// cache in mlo.
        /// </summary>
        private void myWorker_scheduled_DoWork(object s, DoWorkEventArgs e)
        {
            try 
            { 
                string search = (string)e.Argument;

                mlos = new MakeLogsOutbox(true, search);

                Dispatcher.Invoke(DispatcherPriority.Normal, new System.Action(() =>
                {
                    if (mlos != null)
                    {
                        dataGrid1.ItemsSource = mlos.logsOutboxCollection;
                        lblCount.Content = mlos.logsOutboxCollection.Count;
                    }
                }));
            }
            catch (Exception ex)
            {
                if (!Settings.ConnectionProblem)
                    Logging.Log("Logs scheduled", ex);
            }
        }

        /// <summary>
        /// Opens a conversation with the double-clicked row's contact. It takes the text before
        /// "&lt;" minus one more character as the name, and falls back to the number when the name
        /// is empty or "?".
        /// </summary>
        private void dataGrid1_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (dataGrid1.SelectedValue != null)
                {
                    string recipient;
                    int pos;

                    if (isInboxActive)
                    {
                        LogsInbox l = (LogsInbox)dataGrid1.SelectedValue;

                        pos = l.Sender.IndexOf("<");
                        // Substring(0, pos - 1) drops the character just before "<". If there is
                        // no "<" (pos -1) or it is the first character, the length is negative,
                        // the call throws, and the catch below logs it.
                        recipient = l.Sender.Substring(0, pos - 1);

                        if (recipient == "" || recipient == "?")
                        {
                            // Skips "<" and the character after it, and drops the last character.
                            // For example, "? <+4912>" has pos 2 and length 9, so Substring(4, 4)
                            // gives "4912".
                            recipient = l.Sender.Substring(pos + 2, l.Sender.Length - pos - 3);
                        }

                        // The trailing ";" matches the form passed to GetSelectionTelephonebook;
                        // outbox rows get the same suffix.
                        recipient += ";";
                    }
                    else
                    {
                        LogsOutbox l = (LogsOutbox)dataGrid1.SelectedValue;

                        pos = l.Recipient.IndexOf("<");
                        recipient = l.Recipient.Substring(0, pos - 1);

                        if (recipient == "" || recipient == "?")
                        {
                            recipient = l.Recipient.Substring(pos + 2, l.Recipient.Length - pos - 3);
                        }

                        recipient += ";";
                    }

                    // The selection is handed over before the tab closes, so the conversation view
                    // opened next can pick it up.
                    App.m.GetSelectionTelephonebook(recipient, false);

                    TabItem currentTab = (TabItem)App.mw.tabcontrol.SelectedItem;
                    // Clears the template before removing the tab from the main window's tab
                    // control, then opens the conversation tab in its place.
                    currentTab.Template = null;
                    App.mw.tabcontrol.Items.Remove(currentTab);
                    App.mw.OpenConv();
                }
            }
            catch (Exception ex)
            {
                Logging.Log("Logs datagridmouseclick", ex);
            }
        }

        /// <summary>
        /// Opens the telephone book for the single selected row. An unnamed sender or recipient
        /// (empty or "?") becomes a new contact built from its number; otherwise the first contact
        /// whose name equals the parsed name is edited.
        /// </summary>
        private void MenuItem_Click_1(object sender, RoutedEventArgs e)
        {
            try
            {
                if (dataGrid1.SelectedIndex != -1)
                {
                    // Multi-selection is refused because only one contact can be added or edited
                    // at a time.
                    if (dataGrid1.SelectedItems.Count > 1)
                    {
                        App.mw.lblResponse.Content = "(!) Not allowed with multiple selections.";
                    }
                    else
                    {
                        App.mw.lblResponse.Content = "...";

                        string number;
                        int pos;

                        if (isInboxActive)//inbox
                        {
                            LogsInbox l = (LogsInbox)dataGrid1.SelectedValue;

                            pos = l.Sender.IndexOf("<");
                            number = l.Sender.Substring(0, pos - 1);

                            if (number == "" || number == "?")//new contact
                            {
                                number = l.Sender.Substring(pos + 2, l.Sender.Length - pos - 3);

                                App.mw.OpenTelephonebook();
                                // A new contact gets the current Unix-seconds timestamp from
                                // TimeStamp, the colour "#EEEEEE" and the standard avatar.
                                App.t.AddFunction(number, TimeStamp(), "#EEEEEE", ImageConverter.standardAvatar);
                            }
                            else//existing contact
                            {
                                // Matches on contact name, not number; when no contact has that
                                // name, nothing opens and no message replaces the "..." response.
                                foreach (Contacts rk in App.mt.ContactsCollection)
                                {
                                    if (rk.Contact_name == number)
                                    {
                                        App.mw.OpenTelephonebook();
                                        App.t.EditFunction(rk.Contact_name, rk.Contact_number, rk.Contact_id, rk.Contact_grid, rk.Recipient_color, rk.Image, rk.Tta, rk.Imei);

                                        break;
                                    }
                                }
                            }
                        }
                        else//outbox, scheduled
                        {
                            LogsOutbox l = (LogsOutbox)dataGrid1.SelectedValue;

                            pos = l.Recipient.IndexOf("<");
                            number = l.Recipient.Substring(0, pos - 1);

                            if (number == "" || number == "?")//new contact
                            {
                                number = l.Recipient.Substring(pos + 2, l.Recipient.Length - pos - 3);

                                App.mw.OpenTelephonebook();
                                App.t.AddFunction(number, TimeStamp(), "#EEEEEE", ImageConverter.standardAvatar);
                            }
                            else//existing contact
                            {
                                foreach (Contacts rk in App.mt.ContactsCollection)
                                {
                                    if (rk.Contact_name == number)
                                    {
                                        App.mw.OpenTelephonebook();
                                        App.t.EditFunction(rk.Contact_name, rk.Contact_number, rk.Contact_id, rk.Contact_grid, rk.Recipient_color, rk.Image, rk.Tta, rk.Imei);

                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logging.Log("Logs menuitemclick1", ex);
            }
        }

        /// <summary>
        /// Exports the active view's cached rows. The file name is "cc_" + view + "_" + login + "_"
        /// + date, and the combo choice picks Excel or CSV. An empty collection skips the export.
        /// </summary>
        private void btnExport_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // This grid is replaced inside Export before any columns are added.
                dataGridExcel = new ExtendedGrid.ExtendedGridControl.ExtendedDataGrid();
                bool exp = true;

                if (cmbExport.SelectedIndex != -1)
                {
                    string fn = "";

                    if (selected == 1)//inbox
                    {
                        // If the view has never loaded, mli is null and this throws; the catch
                        // below closes pd and logs the error. The same holds for mlo and mlos
                        // below.
                        if (mli.logsInboxCollection.Count == 0)
                        {
                            exp = false;
                        }
                        else
                        {
                            fn = "inbox_" + Settings.Login + "_" + TimeStampFilename();
                        }
                    }
                    else if (selected == 2)//outbox
                    {
                        if (mlo.logsOutboxCollection.Count == 0)
                        {
                            exp = false;
                        }
                        else
                        {
                            fn = "outbox_" + Settings.Login + "_" + TimeStampFilename();
                        }
                    }
                    else if (selected == 3)//scheduled
                    {
                        if (mlos.logsOutboxCollection.Count == 0)
                        {
                            exp = false;
                        }
                        else
                        {
                            fn = "scheduled_" + Settings.Login + "_" + TimeStampFilename();
                        }
                    }

                    if (exp)
                    {
                        if (cmbExport.SelectedIndex == 0)//excel
                        {
                            dialog = OpenDialog("cc_" + fn + ".xlsx");
                            // Export deletes any existing file at the path, builds the columns and
                            // binds the rows; the worker runs only when that succeeds and the
                            // dialog was not cancelled.
                            if (dialog != null && Export(dialog))
                            {
                                // The worker only keeps the progress dialog up; the file is
                                // written on the UI thread inside MyWorkerExport_DoWork.
                                BackgroundWorker excelbw = new BackgroundWorker();
                                pd = new ProgressDialog("Export running ...");

                                excelbw.DoWork += new DoWorkEventHandler(MyWorkerExport_DoWork);
                                excelbw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(MyWorkerExport_RunWorkerCompleted);

                                excelbw.RunWorkerAsync();

                                pd.ShowDialog();
                            }
                        }

                        if (cmbExport.SelectedIndex == 1)//csv
                        {
                            dialog = OpenDialog("cc_" + fn + ".csv");
                            if (dialog != null && Export(dialog))
                            {
                                BackgroundWorker csvbw = new BackgroundWorker();
                                pd = new ProgressDialog("Export csv running ...");

                                csvbw.DoWork += new DoWorkEventHandler(MyWorkerExport_DoWork);
                                csvbw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(MyWorkerExport_RunWorkerCompleted);

                                csvbw.RunWorkerAsync();

                                pd.ShowDialog();
                            }
                        }
                    }

                    // Reset only after the modal dialog closes, because the export worker reads
                    // SelectedIndex to choose the format. It runs even when the export was skipped
                    // or cancelled.
                    cmbExport.SelectedIndex = -1;
                }
            }
            catch (Exception ex)
            {
                pd.Close();
                Logging.Log("logs btnexport", ex);
            }
        }

        private void MyWorkerExport_RunWorkerCompleted(object Sender, RunWorkerCompletedEventArgs e)
        {
            pd.Close();
        }

        /// <summary>
        /// Writes the file through Dispatcher.Invoke, because dataGridExcel was created on the UI
        /// thread and can only be used there. Its own errors are shown to the user instead of
        /// logged.
        /// </summary>
        private void MyWorkerExport_DoWork(object Sender, DoWorkEventArgs e)
        {
            try 
            { 
                Dispatcher.Invoke(DispatcherPriority.Normal, new System.Action(() =>
                {
                    try 
                    { 
                        // Any index other than 0 is treated as CSV; the value is still the user's
                        // choice because btnExport_Click resets it only after this completes.
                        if (cmbExport.SelectedIndex == 0)//excel
                        {
                            dataGridExcel.ExportToExcel("Conversation client export", dialog, ExtendedGrid.Classes.ExcelTableStyle.Light1, true);
                        }
                        else//csv
                        {
                            dataGridExcel.ExportToCsv("Conversation client export", dialog, true);
                        }
                    }
                    catch (System.IO.FileNotFoundException)
                    {
                        // A missing file at this point is reported as Excel not being available.
                        MessageBox.Show("(!) Export failed. Excel not found.");
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show("(!) Export failed. " + ex.Message);
                    }

                }));
            }
            catch (Exception ex)
            {
                Logging.Log("logs myworkerexport", ex);
            }
        }

        /// <summary>
        /// Prepares dataGridExcel for the active view. It returns false if an existing file at the
        /// path cannot be deleted, if selected is not 1, 2 or 3, or on any other error.
        /// </summary>
        private bool Export(string dialog)
        {
            try 
            { 
                if (System.IO.File.Exists(dialog))
                {
                    try
                    {
                        System.IO.File.Delete(dialog);
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.Message);
                        // Clears the combo so a failed overwrite leaves no export choice pending.
                        cmbExport.SelectedIndex = -1;

                        return false;
                    }
                }

                // A fresh grid each time keeps columns from an earlier export from piling up,
                // since the two column helpers only add columns.
                dataGridExcel = new ExtendedGrid.ExtendedGridControl.ExtendedDataGrid();

                if (selected == 1)//inbox
                {
                    InboxExport();

                    dataGridExcel.ItemsSource = mli.logsInboxCollection;
                    return true;
                }
                else if (selected == 2)//outbox
                {
                    OutboxExport();

                    dataGridExcel.ItemsSource = mlo.logsOutboxCollection;
                    return true;
                }
                else if (selected == 3)//scheduled
                {
                    // Scheduled rows have the outbox shape, so they reuse the outbox columns.
                    OutboxExport();

                    dataGridExcel.ItemsSource = mlos.logsOutboxCollection;
                    return true;
                }
            }
            catch (Exception ex)
            {
                Logging.Log("logs export", ex);
            }

            return false;
        }

        /// <summary>
        /// Adds the four inbox export columns in file order (Smsrecv, Sender, Message, Cost), each
        /// header matching its bound property name.
        /// </summary>
        private void InboxExport()
        {
            ExtendedGrid.Microsoft.Windows.Controls.DataGridTextColumn smsrecv_Column = new ExtendedGrid.Microsoft.Windows.Controls.DataGridTextColumn()
            {
                Binding = new System.Windows.Data.Binding("Smsrecv"),
                Header = "Smsrecv"
            };
            dataGridExcel.Columns.Add(smsrecv_Column);

            ExtendedGrid.Microsoft.Windows.Controls.DataGridTextColumn sender_Column = new ExtendedGrid.Microsoft.Windows.Controls.DataGridTextColumn()
            {
                Binding = new System.Windows.Data.Binding("Sender"),
                Header = "Sender"
            };
            dataGridExcel.Columns.Add(sender_Column);

            ExtendedGrid.Microsoft.Windows.Controls.DataGridTextColumn message_Column = new ExtendedGrid.Microsoft.Windows.Controls.DataGridTextColumn()
            {
                Binding = new System.Windows.Data.Binding("Message"),
                Header = "Message"
            };
            dataGridExcel.Columns.Add(message_Column);

            ExtendedGrid.Microsoft.Windows.Controls.DataGridTextColumn cost_Column = new ExtendedGrid.Microsoft.Windows.Controls.DataGridTextColumn()
            {
                Binding = new System.Windows.Data.Binding("Cost"),
                Header = "Cost"
            };
            dataGridExcel.Columns.Add(cost_Column);
        }

        /// <summary>
        /// Adds six columns in file order: Smsreq, Smsrecv, Recipient, Message, Status, Cost. Each
        /// header matches the property it binds.
        /// </summary>
        private void OutboxExport()
        {
            ExtendedGrid.Microsoft.Windows.Controls.DataGridTextColumn smsrecv_Column = new ExtendedGrid.Microsoft.Windows.Controls.DataGridTextColumn()
            {
                Binding = new System.Windows.Data.Binding("Smsreq"),
                Header = "Smsreq"
            };
            dataGridExcel.Columns.Add(smsrecv_Column);

            ExtendedGrid.Microsoft.Windows.Controls.DataGridTextColumn smsreq_Column = new ExtendedGrid.Microsoft.Windows.Controls.DataGridTextColumn()
            {
                Binding = new System.Windows.Data.Binding("Smsrecv"),
                Header = "Smsrecv"
            };
            dataGridExcel.Columns.Add(smsreq_Column);

            ExtendedGrid.Microsoft.Windows.Controls.DataGridTextColumn recipient_Column = new ExtendedGrid.Microsoft.Windows.Controls.DataGridTextColumn()
            {
                Binding = new System.Windows.Data.Binding("Recipient"),
                Header = "Recipient"
            };
            dataGridExcel.Columns.Add(recipient_Column);

            ExtendedGrid.Microsoft.Windows.Controls.DataGridTextColumn message_Column = new ExtendedGrid.Microsoft.Windows.Controls.DataGridTextColumn()
            {
                Binding = new System.Windows.Data.Binding("Message"),
                Header = "Message"
            };
            dataGridExcel.Columns.Add(message_Column);

            ExtendedGrid.Microsoft.Windows.Controls.DataGridTextColumn status_Column = new ExtendedGrid.Microsoft.Windows.Controls.DataGridTextColumn()
            {
                Binding = new System.Windows.Data.Binding("Status"),
                Header = "Status"
            };
            dataGridExcel.Columns.Add(status_Column);

            ExtendedGrid.Microsoft.Windows.Controls.DataGridTextColumn cost_Column = new ExtendedGrid.Microsoft.Windows.Controls.DataGridTextColumn()
            {
                Binding = new System.Windows.Data.Binding("Cost"),
                Header = "Cost"
            };
            dataGridExcel.Columns.Add(cost_Column);
        }

        /// <summary>
        /// Asks for a save path with the given default name. It returns the chosen path, or null
        /// when the user cancels or the dialog throws.
        /// </summary>
        private string OpenDialog(string filename)
        {
            try
            {
                Microsoft.Win32.SaveFileDialog ofd = new Microsoft.Win32.SaveFileDialog();

                ofd.FileName = filename;

                if (ofd.ShowDialog() == true)
                {
                    return ofd.FileName;
                }
            }
            catch (Exception ex)
            {
                Logging.Log("logs opendialog", ex);
            } 

            return null;
        }

        /// <summary>
        /// Search button: reloads the active view with "&amp;q=" plus the typed text as its search
        /// argument. Empty text is rejected with a message and reloads nothing.
        /// </summary>
        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            if (txtSearch.Text != "")
            {
                if (selected == 1)//inbox
                {
                    Inbox("&q=" + txtSearch.Text);
                }
                else if (selected == 2)//outbox
                {
                    Outbox("&q=" + txtSearch.Text);
                }
                else if (selected == 3)//scheduled
                {
                    Scheduled("&q=" + txtSearch.Text);
                }
            }
            else
            {
                App.mw.lblResponse.Content = "(!) No text entered.";
            }
        }
        
        /// <summary>
        /// Today's date in the current culture's short format with "/" removed, so the file name
        /// has no path separators. Cultures that use other separators keep them.
        /// </summary>
        private static string TimeStampFilename()
        {
            DateTime myDateTime = DateTime.Now;

            myDateTime = myDateTime.Date;

            return myDateTime.ToShortDateString().Replace("/", "");
        }

        /// <summary>
        /// Whole seconds since 1970-01-01 as a string. The cast to Int64 truncates the fraction,
        /// and UtcNow keeps the value independent of the local time zone.
        /// </summary>
        private static string TimeStamp()
        {
            return ((System.Int64)(DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0)).TotalSeconds).ToString();
        }

        /// <summary>
        /// Clear-filter link: reloads the active view with no search argument and hides the link.
        /// If selected is not 1, 2 or 3, only the text and label are reset.
        /// </summary>
        private void Hyperlink_Click_1(object sender, RoutedEventArgs e)
        {
            if (selected == 1)//inbox
            {
                Inbox(null);
            }
            else if (selected == 2)//outbox
            {
                Outbox(null);
            }
            else if (selected == 3)//sheduled
            {
                Scheduled(null);
            }

            txtSearch.Text = "";
            lblClearFilter.Visibility = Visibility.Hidden;
        }

        private void txtSearch_GotFocus(object sender, RoutedEventArgs e)
        {
            // Makes Enter in the search box trigger the search button while the box has focus.
            btnSearch.IsDefault = true;
        }

        /// <summary>
        /// Shows the full conversation for the single selected row. It always uses the number after
        /// "&lt;", skipping "&lt;" and the next character and dropping the last one, and never the
        /// name.
        /// </summary>
        private void MenuItem_fullConv(object sender, RoutedEventArgs e)
        {
            try
            {
                if (dataGrid1.SelectedIndex != -1)
                {
                    if (dataGrid1.SelectedItems.Count > 1)
                    {
                        App.mw.lblResponse.Content = "(!) Not allowed with multiple selections.";
                    }
                    else
                    {
                        App.mw.lblResponse.Content = "...";
                        string recipient;
                        int pos;

                        if (isInboxActive)//inbox
                        {
                            LogsInbox l = (LogsInbox)dataGrid1.SelectedValue;

                            pos = l.Sender.IndexOf("<");
                            recipient = l.Sender.Substring(pos + 2, l.Sender.Length - pos - 3);
                        }
                        else //outbox, scheduled
                        {
                            LogsOutbox l = (LogsOutbox)dataGrid1.SelectedValue;

                            pos = l.Recipient.IndexOf("<");
                            recipient = l.Recipient.Substring(pos + 2, l.Recipient.Length - pos - 3);
                        }

                        // The filter is applied before the logs tab is removed, so the
                        // conversation view opens already filtered.
                        App.m.FilterConv(recipient);

                        TabItem currentTab = (TabItem)App.mw.tabcontrol.SelectedItem;
                        currentTab.Template = null;
                        App.mw.tabcontrol.Items.Remove(currentTab);
                        App.mw.OpenConv();
                    }
                }
            }
            catch (Exception ex)
            {
                Logging.Log("logs fullconv", ex);
            }
        }

        /// <summary>
        /// Copies the Message of every selected row to the clipboard, one per line, in the order
        /// SelectedItems returns them.
        /// </summary>
        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (dataGrid1.SelectedIndex != -1)
                {
                    App.mw.lblResponse.Content = "...";

                    if (isInboxActive)
                    {
                        string value = "";
                        foreach (LogsInbox l in dataGrid1.SelectedItems)
                        {
                            value += l.Message + Environment.NewLine;
                        }

                        // Trims the newline after the last message. Any CR or LF at the end of the
                        // last message itself is trimmed as well.
                        Clipboard.SetText(value.TrimEnd(new char[] { '\r', '\n' }));
                    }
                    else
                    {
                        string value = "";
                        foreach (LogsOutbox l in dataGrid1.SelectedItems)
                        {
                            value += l.Message + Environment.NewLine;
                        }

                        Clipboard.SetText(value.TrimEnd(new char[] { '\r', '\n' }));
                    }

                }
            }
            catch (Exception ex)
            {
                Logging.Log("logs copyclipboard", ex);
            }
        }
    }
}
