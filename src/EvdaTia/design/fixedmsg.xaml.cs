/*
 * Code-behind for a WPF control that keeps a list of fixed messages, each with a text, a language
 * code, an id and a last-update stamp. Double-clicking a grid row loads it into the editor and
 * switches the control into edit mode. The Add button then either updates that row or appends a
 * new one, and the Delete button removes it. Every change is applied to the shared
 * App.mf.FixedCollection, pushed through Telephone_sync, rebound into the grid and the main
 * window's combobox, and followed by Reset, which leaves edit mode.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using EvdaTia.Classes.Main;

namespace EvdaTia
{
    public partial class FixedMsg : UserControl
    {
        /// <summary>
        /// Set by a double-click and cleared by Reset; it decides whether btnAdd_Click updates the
        /// selected row or adds a new one.
        /// </summary>
        bool isEdit;
        /// <summary>
        /// The row loaded for editing; btnAdd_Click and btnDelete_Click find the collection entry
        /// by its Fixed_id.
        /// </summary>
        Fixed userSelection;
        /// <summary>
        /// Last message text handed back by the calculator callback, passed in again on the next
        /// text change.
        /// </summary>
        string value = "";

        public FixedMsg()
        {
            // Set before InitializeComponent so that XAML bindings resolve against App.mf as soon
            // as they are created.
            DataContext = App.mf;

            InitializeComponent();
            // Delete and Cancel apply only to a loaded row, so they stay hidden until a
            // double-click.
            btnDelete.Visibility = Visibility.Hidden; btnCancel.Visibility = Visibility.Hidden;
            
            FillCombobox();
        }

        private void Sorting()
        {
            dataGrid1.Items.SortDescriptions.Clear();
            dataGrid1.Items.SortDescriptions.Add(new SortDescription("Last_fixed_update", ListSortDirection.Descending));
        }

        private void FillCombobox()
        {
            cmbLanguage.Items.Add("Nederlands");
            cmbLanguage.Items.Add("Français");
            cmbLanguage.Items.Add("English");
            cmbLanguage.Items.Add("Deutsch");
            cmbLanguage.Items.Add("Other");
            // Index 0 is the default language, and Reset also returns to it.
            cmbLanguage.SelectedIndex = 0;
        }

        private void datagrid1_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                userSelection = (Fixed)dataGrid1.SelectedItem;
                if (userSelection != null)
                {
                    isEdit = true;
                    txtMessage.Text = userSelection.Fixed_msg;

                    // The stored code is mapped back to the display name so that it matches a
                    // combobox item; for example, "FR" becomes "Français".
                    cmbLanguage.SelectedValue = SelectionCmb(userSelection.Fixed_lng);
                    btnAdd.Content = "Edit"; btnDelete.Visibility = Visibility.Visible; btnCancel.Visibility = Visibility.Visible;
                    // Puts the caret after the loaded text.
                    txtMessage.SelectionStart = txtMessage.Text.Length;
                    txtMessage.Focus();
                }
            }
            catch (Exception ex) { Logging.Log("fixedmsg datagrid mousedoubleclick", ex); }
        }

        /// <summary>
        /// Maps in both directions: a display name becomes its code and a code becomes its display
        /// name. Any other input yields "".
        /// </summary>
        private string SelectionCmb(string language)
        {
            if (language == "Nederlands")
                return "NL";
            else if (language == "English")
                return "EN";
            else if (language == "Deutsch")
                return "DE";
            else if (language == "Français")
                return "FR";
            else if (language == "Other")
                return "O";
            else if (language == "NL")
                return "Nederlands";
            else if (language == "EN")
                return "English";
            else if (language == "DE")
                return "Deutsch";
            else if (language == "FR")
                return "Français";
            else if (language == "O")
                return "Other";
            return "";
        }

        private void Reset()
        {
            txtMessage.Text = "";
            cmbLanguage.SelectedIndex = 0;
            btnAdd.Content = "Add"; btnDelete.Visibility = Visibility.Hidden; btnCancel.Visibility = Visibility.Hidden; isEdit = false;

            // Walks up the visual tree to the nearest enclosing TabControl. It stops at the root
            // if there is none, and in that case neither sync check runs.
            TabControl tabcontrolParent = null;
            DependencyObject toplevel = VisualTreeHelper.GetParent(this as DependencyObject);
            while (toplevel != null && tabcontrolParent == null)
            {
                tabcontrolParent = toplevel as TabControl;
                toplevel = VisualTreeHelper.GetParent(toplevel);
            }
            if (tabcontrolParent != null)
            {
                bool phonebookLoaded = false;
                foreach (TabItem item in tabcontrolParent.Items)
                {
                    // A tab headed "Phonebook" chooses App.t.CountSyncItems; otherwise the main
                    // window checks Telephone_sync.SyncerCount.
                    if (item.Header.ToString() == "Phonebook") { phonebookLoaded = true; break; }
                }
                if (phonebookLoaded) { App.t.CountSyncItems(); }
                else { App.mw.CheckSyncer(Telephone_sync.SyncerCount); }
            }
            // Clears the grid selection so that no stale row stays highlighted after the editor is
            // emptied.
            dataGrid1.SelectedIndex = -1;
        }

        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // An empty message adds or edits nothing.
                if (txtMessage.Text != "")
                {
                    // Turns the chosen display name into the stored code; for example, "English"
                    // becomes "EN".
                    string lan = SelectionCmb(cmbLanguage.SelectedValue.ToString());
                    if (isEdit)
                    {
                        // Updates the matching entry in place, then stops at the first id match.
                        foreach (Fixed fixedlist in App.mf.FixedCollection)
                        {
                            if (fixedlist.Fixed_id == userSelection.Fixed_id)
                            {
                                fixedlist.Fixed_msg = txtMessage.Text; fixedlist.Fixed_lng = lan;
                                fixedlist.Last_fixed_update = TimeStamp();
                                break;
                            }
                        }
                        Refresh();
                        // Sync receives a fresh timestamp, taken separately from the one stored on
                        // the entry.
                        Telephone_sync.EditFixed(userSelection.Fixed_id, txtMessage.Text, lan, TimeStamp());
                        Reset();
                    }
                    else
                    {
                        // The Unix-seconds timestamp doubles as the new entry's id.
                        string id = TimeStamp();
                        App.mf.FixedCollection.Add(new Fixed
                        {
                            Fixed_id = id,
                            Fixed_msg = txtMessage.Text,
                            Fixed_lng = lan,
                            Last_fixed_update = TimeStamp()
                        });
                        Refresh();
                        Telephone_sync.AddFixed(id, txtMessage.Text, lan, TimeStamp());
                        Reset();
                    }
                }
            }
            catch (Exception ex) { Logging.Log("Fixedmsg btnadd", ex); }
        }

        public void Refresh()
        {
            // Setting the source to null first makes each control re-read the collection, because
            // assigning the same instance again would not count as a change.
            dataGrid1.ItemsSource = null; dataGrid1.ItemsSource = App.mf.FixedCollection;

            App.m.cmbFixedMsg.ItemsSource = null;
            App.m.cmbFixedMsg.ItemsSource = App.mf.FixedCollection;
        }

        static private string TimeStamp()
        {
            // Ticks since 1970-01-01 are converted to whole seconds, with the fraction truncated;
            // for example, 90.7 seconds gives "90".
            TimeSpan date = new TimeSpan(DateTime.UtcNow.Ticks - new DateTime(1970, 1, 1, 0, 0, 0).Ticks);
            return ((long)date.TotalSeconds).ToString();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Reset();
        }

        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                foreach (Fixed fixedlist in App.mf.FixedCollection)
                {
                    // The loop breaks right after Remove, so enumeration does not continue over
                    // the changed collection.
                    if (fixedlist.Fixed_id == userSelection.Fixed_id)
                    {
                        App.mf.FixedCollection.Remove(fixedlist);
                        Telephone_sync.DeleteFixed(fixedlist.Fixed_id);
                        break;
                    }
                }
                Reset();
                Refresh();
            }
            catch (Exception ex) { Logging.Log("Fixedmsg btndelete", ex); }
        }

        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // A SelectedIndex of -1 means no row is selected, so nothing is copied.
                if (dataGrid1.SelectedIndex != -1)
                    Clipboard.SetText(((Fixed)dataGrid1.SelectedValue).Fixed_msg);
            }
            catch (Exception ex) { Logging.Log("fixedmsg copyclipboard", ex); }
        }

        private void txtMessage_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                var messageCalculator = new MessageCalculator();
                // The calculator receives the previous text and the TextBox, and reports back
                // through OnMessageChanged.
                messageCalculator.Calculate(value,sender,OnMessageChanged);
            }
            catch (Exception ex) { Console.WriteLine(ex.ToString()); }
        }
        
        /// <summary>
        /// Stores the returned text for the next call and applies it to the editor, the Add
        /// button's enabled state and both counter labels.
        /// </summary>
        private void OnMessageChanged(string message, bool buttonEnable, string cost, string counter)
        {
            value = message;
            txtMessage.Text = message;
            btnAdd.IsEnabled = buttonEnable; 
            lblCountCost.Content = cost; 
            lblCounter.Content = counter;
        }

    }
}
