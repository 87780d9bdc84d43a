/*
 * Edits scheduled tasks in a WPF user control: a grid lists tasks loaded by MakeTasks, and a form
 * beside it either adds a new task or, after a double click on a row, updates or deletes that task
 * by posting form-encoded fields to Settings.Tasks through MyWebRequest. The begin and end time
 * boxes are typed in overwrite mode over a fixed HH:MM mask. Two recipient lists, OK and NOT OK,
 * hold semicolon-separated contact names or numbers that autocomplete from the contacts
 * collection, each through its own filtered view. In those lists Delete and Backspace remove a
 * whole entry, and a flag per list tells the TextChanged handler whether a change came from typing
 * (filter and open the dropdown) or from code (close it). Picking a group appends its member names
 * through a background worker behind a modal progress dialog, and GetNumbers turns names into
 * contact numbers before sending.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace EvdaTia
{
    /// <summary>
    /// Interaction logic for tasks.xaml
    /// </summary>
    public partial class Task : UserControl
    {
        #region global vars

        /// <summary>
        /// Rebuilt on every Refresh; its tasksCollection is the grid's items source and also
        /// supplies the count label.
        /// </summary>
        private MakeTasks mt;
        /// <summary>
        /// Row picked by the last double click. Send reads its Task_id for update_task and
        /// btnDelete_Click for delete_task; Reset does not clear it.
        /// </summary>
        private Tasks userselection;
        /// <summary>
        /// Own view over the shared contacts collection for the OK contact combobox, so filtering
        /// it leaves the NOT OK list untouched.
        /// </summary>
        ICollectionView viewOk;
        /// <summary>
        /// True while the OK recipient text is being changed by code or by Delete/Backspace;
        /// txtNumbersOk_TextChanged then closes the dropdown instead of filtering. Any other key in
        /// the box sets it back to false.
        /// </summary>
        private bool isDelBackKeyOk;
        /// <summary>
        /// Index of the last ';' before the caret in the OK list, or 0 when there is none; used to
        /// cut out the fragment being typed.
        /// </summary>
        private int indexOk;
        /// <summary>
        /// Fragment of the OK entry currently being typed, without its leading ';'. The contact
        /// filter reads it when it runs, and GetSelectionTelephonebook removes it when a combobox
        /// pick replaces it.
        /// </summary>
        private string textOk = "";
        /// <summary>
        /// Group picked in either group combobox; MyWorker_DoWork matches contacts against its
        /// Contact_grid.
        /// </summary>
        private Groups guserselection;
        /// <summary>
        /// Progress dialog shared by both group handlers; it is assigned before RunWorkerAsync so
        /// that MyWorker_RunWorkerCompleted closes the dialog that is being shown.
        /// </summary>
        private ProgressDialog pd;
        /// <summary>
        /// Buffer that MyWorker_DoWork fills with one "name;" per group member and that is read
        /// after the dialog closes; each group handler clears it first because the OK and NOT OK
        /// sides share it.
        /// </summary>
        private string number;

        /// <summary>
        /// NOT OK counterparts of the OK view, flag, index and fragment above, used the same way by
        /// the Nok handlers.
        /// </summary>
        ICollectionView viewNok;
        private bool isDelBackKeyNok;
        private int indexNok;
        private string textNok = "";
        #endregion

        /// <summary>
        /// Builds the combobox views, then adds the status choices so that index 0 is Off and index
        /// 1 is On. Send posts that same index as status, and the double click maps Status back to
        /// it. Finally it sets the empty form and loads the grid; any exception is logged and not
        /// thrown.
        /// </summary>
        public Task()
        {
            try
            {
                InitializeComponent();
                fillComboboxes();

                cmbStatus.Items.Add("Off");
                cmbStatus.Items.Add("On");
                cmbStatus.SelectedIndex = 1;

                Reset();
                Refresh();
            }
            catch (Exception allEx)
            {
                Logging.Log("task", allEx);
            }
        }

        /// <summary>
        /// Reloads tasks by constructing a new MakeTasks and binding its collection, then sorts the
        /// rows, reports the load in the main window's status label and shows the count, e.g. "3
        /// task(s)".
        /// </summary>
        private void Refresh()
        {
            try
            {
                // The old source is cleared before the new collection is bound, and Sorting runs
                // after binding so the sort applies to the new items.
                dataGrid1.ItemsSource = null;
                mt = new MakeTasks();

                dataGrid1.ItemsSource = mt.tasksCollection;

                Sorting();

                App.mw.lblResponse.Content = "Tasks loaded.";
                this.dataGrid1.Focus();

                lblCount.Content = mt.tasksCollection.Count + " task(s)";
            }
            catch (Exception allEx)
            {
                Logging.Log("Task refresh", allEx);
            }
        }

        /// <summary>
        /// Sorts grid rows by each task's Sort property, highest first. Clear runs first so
        /// repeated calls do not stack a second description on top of the first.
        /// </summary>
        public void Sorting()
        {
            try
            {
                //see http://stackoverflow.com/questions/18663372/sorting-date-in-wpf-datagrid
                //and http://msdn.microsoft.com/en-us/library/7kdck6yd.aspx
                this.dataGrid1.Items.SortDescriptions.Clear();
                this.dataGrid1.Items.SortDescriptions.Add(new SortDescription("Sort", ListSortDirection.Descending));
            }
            catch (Exception allEx)
            {
                Logging.Log("task sorting", allEx);
            }
        }

        /// <summary>
        /// Whole seconds since the Unix epoch for the current UTC time, as a decimal string; the
        /// Int64 cast drops the fraction, so 90.7 seconds gives "90".
        /// </summary>
        private static string TimeStamp()
        {
            return ((Int64)(DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0)).TotalSeconds).ToString();
        }
        
            
        #region Button controls

        /// <summary>
        /// Validates the form, posts it as an add or an update, then reloads the grid and clears
        /// the form; nothing is sent when a check fails.
        /// </summary>
        private void btnAdd_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (CheckFields())
            {
                Send();
                Refresh();
                Reset();
            }           
        }

        /// <summary>
        /// Checks the form in a fixed order, stops at the first failure, shows one message and
        /// returns false. Name, keyword and message texts are compared with "" untrimmed, while the
        /// recipient check trims, so a list of only spaces counts as empty there. A message text is
        /// required only for a recipient list that is filled.
        /// </summary>
        private bool CheckFields()
        {
            DateTime longTime;
            try
            {
                if (txtName.Text == "")
                {
                    MessageBox.Show("(!)Name required.");
                    return false;
                }
                else if (txtKeyword.Text == "")
                {
                    MessageBox.Show("(!)Keyword required.");
                    return false;
                }
                else if (txtNumbersNok.Text.Trim() == "" && txtNumbersOk.Text.Trim() == "")
                {
                    MessageBox.Show("(!)Recipient required.");
                    return false;
                }
                else if (txtNumbersNok.Text != "" && txtTextNok.Text == "")
                {
                    MessageBox.Show("(!)Text required for Recipients NOT OK.");
                    return false;
                }
                else if (txtNumbersOk.Text != "" && txtTextOk.Text == "")
                {
                    MessageBox.Show("(!)Text required for Recipients OK.");
                    return false;
                }
                else if (!DateTime.TryParse(txtBeginTime.Text, out longTime))
                {
                    MessageBox.Show("(!)Invalid begintime.");
                    return false;
                }
                else if (!DateTime.TryParse(txtEndTime.Text, out longTime))
                {
                    MessageBox.Show("(!)Invalid endtime.");
                    return false;
                }
                else if (int.Parse(txtBeginTime.Text.Replace(":", "")) >= int.Parse(txtEndTime.Text.Replace(":", "")))
                {
                    MessageBox.Show("(!)Begintime must be < endtime.");
                    return false;
                }
                else if (chkMon.IsChecked == false && chkTue.IsChecked == false && chkWed.IsChecked == false && chkThu.IsChecked == false && chkFri.IsChecked == false && chkSat.IsChecked == false && chkSun.IsChecked == false)
                {
                    MessageBox.Show("(!)No days selected.");
                    return false;
                }
                else if (!DateTime.TryParse(datePicker1.Text, out longTime))
                {
                    MessageBox.Show("(!)Invalid start date.");
                    return false;
                }
            }
            catch (Exception allEx)
            {
                Logging.Log("task checkfield", allEx);
            }
            return true;
        }

        /// <summary>
        /// Builds a form-encoded body and posts it to Settings.Tasks, showing the reply in the main
        /// window's status label. Free-text fields are trimmed and URL-encoded; times go as HHMM
        /// digits, e.g. "08:05" as "0805"; recipients pass through GetNumbers and leave as
        /// comma-separated numbers; status is the combobox index. Every pair, the first included,
        /// starts with '&amp;'.
        /// </summary>
        private void Send()
        {
            try
            {
                //tname, tdesc, begintime, endtime, recipient nok, recipients ok,text nok, text ok, status, keyword,action
                string postData = "";
                postData += "&tname=" + System.Web.HttpUtility.UrlEncode(txtName.Text.Trim());
                postData += "&tdesc=" + System.Web.HttpUtility.UrlEncode(txtDesc.Text.Trim());
                postData += "&keyword=" + System.Web.HttpUtility.UrlEncode(txtKeyword.Text.Trim());
                postData += "&beginhhmm=" + txtBeginTime.Text.Replace(":", "");
                postData += "&endhhmm=" + txtEndTime.Text.Replace(":", "");
                postData += "&recipients_nok=" + GetNumbers(txtNumbersNok.Text);
                postData += "&recipients_ok=" + GetNumbers(txtNumbersOk.Text);
                postData += "&text_nok=" + System.Web.HttpUtility.UrlEncode(txtTextNok.Text.Trim());
                postData += "&text_ok=" + System.Web.HttpUtility.UrlEncode(txtTextOk.Text.Trim());
                postData += "&status=" + cmbStatus.SelectedIndex.ToString();

                // The button caption works as the edit-mode switch: the double click sets it to
                // "Edit" and Reset sets it back to "Add". Only in edit mode is the selected task's
                // Task_id sent as uid.
                if (btnAdd.Content.ToString() == "Edit")
                {
                    postData += "&action=update_task" + "&uid=" + userselection.Task_id;
                }
                else
                {   
                    postData += "&action=add_task";
                }
                // Weekdays are sent as digits with Sunday as 0, e.g. Mon and Wed ticked gives
                // "1,3"; startexec is the chosen day in Unix seconds from GetDate.
                postData += "&weekdays=" + GetWeekDays();
                postData += "&startexec=" + GetDate((DateTime)datePicker1.SelectedDate);
                MyWebRequest task = new MyWebRequest(false, false, true, Settings.Tasks, postData);
                App.mw.lblResponse.Content = task.GetResponse;
            }
            catch (Exception allEx)
            {
                Logging.Log("task send", allEx);
            }
        }

        /// <summary>
        /// Converts the given time to UTC and returns whole seconds since the Unix epoch as text.
        /// ToUniversalTime treats an unspecified-kind picker date as local time, so the value moves
        /// by the machine's UTC offset; exactly one day after the epoch in UTC gives "86400".
        /// </summary>
        private string GetDate(DateTime timeStamp)
        {
            return ((Int64)(timeStamp.ToUniversalTime() - new DateTime(1970, 1, 1, 0, 0, 0)).TotalSeconds).ToString();
        }

        /// <summary>
        /// Lists the ticked days as digits from Sunday 0 to Saturday 6, always in that order and
        /// joined by commas, then cuts the trailing comma: Sun and Sat give "0,6", and no ticks
        /// give "".
        /// </summary>
        private string GetWeekDays()
        {
            string weekDays = "";
            try
            {
                if (chkSun.IsChecked == true) { weekDays += "0" + ","; }
                if (chkMon.IsChecked == true) { weekDays += "1" + ","; }
                if (chkTue.IsChecked == true) { weekDays += "2" + ","; }
                if (chkWed.IsChecked == true) { weekDays += "3" + ","; }
                if (chkThu.IsChecked == true) { weekDays += "4" + ","; }
                if (chkFri.IsChecked == true) { weekDays += "5" + ","; }
                if (chkSat.IsChecked == true) { weekDays += "6" + ","; }
                if (weekDays.Length > 0)
                    weekDays = weekDays.Substring(0, weekDays.Length - 1);

            }
            catch (Exception ex)
            {
                Logging.Log("task getweekdays", ex);
            }
            return weekDays;
        }
        /// <summary>
        /// Reloads the grid from a new MakeTasks without touching the form, so an edit in progress
        /// stays in place.
        /// </summary>
        private void btnRefresh_Click(object sender, RoutedEventArgs e)
        {
            Refresh();
        }
        #endregion

        #region Time controls

        /// <summary>
        /// Blocking keys which cannot be pressed when changing textbox.  
        /// </summary>
        private void txtTimeBegin_SelectionChanged(object sender, RoutedEventArgs e)
        {
            // Marking the routed event handled stops it from bubbling on to parent handlers.
            e.Handled = true;
        }

        /// <summary>
        /// Blocking keys which cannot be pressed when changing textbox. 
        /// </summary>
        private void txtEndTime_SelectionChanged(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// Makes the begin time box an overwrite field over a fixed mask such as "00:00". Tab
        /// passes through. Backspace, Delete and non-digit keys are swallowed, so they cannot
        /// change the text's length. A digit key is left unhandled, so after this handler removes
        /// one character, the box inserts the typed digit at the caret in that character's place.
        /// </summary>
        private void txtBeginTime_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key != Key.Tab)
                {
                    bool number = false;
                    if (e.Key == Key.Back || e.Key == Key.Delete)
                    {
                        e.Handled = true;
                    }
                    else if ((e.Key >= Key.D0 && e.Key <= Key.D9) || (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9))
                    {
                        number = true;
                    }
                    else
                    {
                        e.Handled = true;
                    }
                    if (number == true)
                    {
                        int cursorPos = txtBeginTime.SelectionStart;
                        // At the end of the text there is nothing to overwrite, so input wraps
                        // back to the first character.
                        if (cursorPos == txtBeginTime.Text.Length) { cursorPos = 0; }
                        // Ordinary position: remove the character under the caret and put the
                        // caret back, so the digit lands in its place. For example, "12:34" with
                        // the caret at 3 and key 5 gives "12:54".
                        if (txtBeginTime.Text.Substring(cursorPos, 1) != ":")
                        {
                            txtBeginTime.Text = txtBeginTime.Text.Remove(cursorPos, 1);
                            txtBeginTime.SelectionStart = cursorPos;
                        }
                        else
                        {
                            // Caret just before the colon: step over it and overwrite the first
                            // minute digit, so "12:34" with the caret at 2 and key 5 also becomes
                            // "12:54" and the colon stays.
                            cursorPos = cursorPos + 1;
                            txtBeginTime.Text = txtBeginTime.Text.Remove(cursorPos, 1);
                            txtBeginTime.SelectionStart = cursorPos;
                        }
                    }
                }
            }
            catch (Exception allEx)
            {
                Logging.Log("task txtbegintime_preview", allEx);
            }
        }

        /// <summary>
        /// Same overwrite logic as the begin time handler, applied to the end time box; both keep
        /// the HH:MM shape that CheckFields and Send rely on.
        /// </summary>
        private void txtEndTime_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key != Key.Tab)
                {
                    bool number = false;
                    if (e.Key == Key.Back || e.Key == Key.Delete)
                    {
                        e.Handled = true;
                    }
                    else if ((e.Key >= Key.D0 && e.Key <= Key.D9) || (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9))
                    {
                        number = true;
                    }
                    else
                    {
                        e.Handled = true;
                    }
                    if (number == true)
                    {
                        int cursorPos = txtEndTime.SelectionStart;
                        if (cursorPos == txtEndTime.Text.Length) { cursorPos = 0; }
                        if (txtEndTime.Text.Substring(cursorPos, 1) != ":")
                        {
                            txtEndTime.Text = txtEndTime.Text.Remove(cursorPos, 1);
                            txtEndTime.SelectionStart = cursorPos;
                        }
                        else
                        {
                            cursorPos = cursorPos + 1;
                            txtEndTime.Text = txtEndTime.Text.Remove(cursorPos, 1);
                            txtEndTime.SelectionStart = cursorPos;
                        }
                    }
                }
            }
            catch (Exception allEx)
            {
                Logging.Log("task txendtime_preview", allEx);
            }
        }

        #endregion

        #region train

        /// <summary>
        /// Loads the double-clicked task into the form and switches to edit mode with Cancel and
        /// Delete shown; a double click with no selected row changes nothing.
        /// </summary>
        private void dataGrid1_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                userselection = (Tasks)dataGrid1.SelectedItem;
                if (userselection != null)
                {

                    btnAdd.Content = "Edit";
                    btnCancel.Visibility = Visibility.Visible;
                    btnDelete.Visibility = Visibility.Visible;

                    txtName.Text = userselection.Task_name;
                    txtDesc.Text = userselection.Task_desc;
                    txtEndTime.Text = userselection.Endhhmm;
                    txtBeginTime.Text = userselection.Beginhhmm;

                    // Both flags are raised before the recipient boxes are filled, so their
                    // TextChanged handlers treat the change as code and close the dropdowns
                    // instead of filtering contacts.
                    isDelBackKeyNok = true;
                    isDelBackKeyOk = true;
                    // Stored recipients are comma-separated; the form shows them with ';', the
                    // separator used by the key and autocomplete handlers.
                    txtNumbersNok.Text = userselection.Recipients_nok.Replace(",", ";");
                    txtNumbersOk.Text = userselection.Recipients_ok.Replace(",", ";"); 

                    txtTextNok.Text = userselection.Text_nok;
                    txtTextOk.Text = userselection.Text_ok;

                    // A filled message text is enabled here; the recipient TextChanged handlers
                    // also enable it while their list is non-empty.
                    if (txtTextNok.Text != "")
                    {
                        txtTextNok.IsEnabled = true;
                    }
                    if (txtTextOk.Text != "")
                    {
                        txtTextOk.IsEnabled = true;
                    }
                    txtKeyword.Text = userselection.Keyword;

                    // Any status other than "On" maps to index 0, Off.
                    if (userselection.Status == "On")
                    {
                        cmbStatus.SelectedIndex = 1;
                    }
                    else
                    {
                        cmbStatus.SelectedIndex = 0;
                    }

                    //days
                    //sun.mon.tue.wed.thu.fri.sat
                    SetWeekdays(userselection.Weekdays);

                    //start
                    DateTime longtime;
                    // An unreadable StartExec falls back to tomorrow and tells the user, so the
                    // picker still holds a date for a later Send.
                    if (DateTime.TryParse(userselection.StartExec, out longtime))
                    {
                        datePicker1.SelectedDate = longtime;
                    }
                    else
                    {
                        datePicker1.SelectedDate = DateTime.Now.AddDays(1);
                        MessageBox.Show("Invalid start date.");
                    }
                }
            }
            catch (Exception allEx)
            {
                Logging.Log("task datagrid mousedoubleclick", allEx);
            }
        }

        /// <summary>
        /// Clears all seven day boxes, then ticks those named in a comma list of three-letter
        /// English day names, e.g. "Mon,Fri". Matching is exact and case-sensitive, tokens that
        /// match no name tick nothing, and an empty string leaves every box cleared.
        /// </summary>
        private void SetWeekdays(string weekDays)
        {
            try
            {
                chkSun.IsChecked = false;
                chkMon.IsChecked = false;
                chkTue.IsChecked = false;
                chkWed.IsChecked = false;
                chkThu.IsChecked = false;
                chkFri.IsChecked = false;
                chkSat.IsChecked = false;
                if (weekDays != "")
                {
                    foreach (var item in weekDays.Split(','))
                    {
                        if (item == "Sun") { chkSun.IsChecked = true; }
                        if (item == "Mon") { chkMon.IsChecked = true; }
                        if (item == "Tue") { chkTue.IsChecked = true; }
                        if (item == "Wed") { chkWed.IsChecked = true; }
                        if (item == "Thu") { chkThu.IsChecked = true; }
                        if (item == "Fri") { chkFri.IsChecked = true; }
                        if (item == "Sat") { chkSat.IsChecked = true; }
                    }
                }
            }
            catch (Exception ex)
            {
                Logging.Log("task setweekdays", ex);
            }
        }



        /// <summary>
        /// Leaves edit mode without sending anything; userselection still holds the last
        /// double-clicked row.
        /// </summary>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Reset();
        }

        /// <summary>
        /// Returns the form to add mode: empty texts, both times "00:00", status On, message texts
        /// disabled until recipients are entered, Monday to Friday ticked, and a start date of
        /// tomorrow. DisplayDateStart stops the picker from offering days before today. Group
        /// selections and contact filters are not touched here.
        /// </summary>
        private void Reset()
        {
            try
            {
                txtName.Text = "";
                txtDesc.Text = "";
                txtNumbersNok.Text = "";
                txtNumbersOk.Text = "";
                txtKeyword.Text = "";
                txtTextNok.Text = "";
                txtTextOk.Text = "";
                txtBeginTime.Text = "00:00";
                txtEndTime.Text = "00:00";
                cmbStatus.SelectedIndex = 1;
                txtTextOk.IsEnabled = false;
                txtTextNok.IsEnabled = false;
                btnAdd.Content = "Add";
                btnDelete.Visibility = Visibility.Hidden;
                btnCancel.Visibility = Visibility.Hidden;

                //days
                chkSun.IsChecked = false;
                chkMon.IsChecked = true;
                chkTue.IsChecked = true;
                chkWed.IsChecked = true;
                chkThu.IsChecked = true;
                chkFri.IsChecked = true;
                chkSat.IsChecked = false;
 
                //start
                datePicker1.SelectedDate = DateTime.Today.AddDays(1);
                datePicker1.DisplayDateStart = DateTime.Today;
            }
            catch (Exception allEx)
            {
                Logging.Log("task reset", allEx);
            }
        }

        /// <summary>
        /// Delete is made visible only by the double click, which sets userselection before showing
        /// it.
        /// </summary>
        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            DeleteTask(userselection.Task_id);
        }

        /// <summary>
        /// Posts delete_task with the given id to Settings.Tasks, shows the reply, then clears the
        /// form and reloads the grid. Reset comes first so a form that was editing the deleted task
        /// leaves edit mode.
        /// </summary>
        private void DeleteTask(string id)
        {
            try
            {
                string postData = "&action=delete_task" + "&uid=" + id;

                MyWebRequest deleteTask = new MyWebRequest(false, false, true, Settings.Tasks, postData);
                App.mw.lblResponse.Content = deleteTask.GetResponse;
                Reset();
                Refresh(); 
            }
            catch (Exception allEx)
            {
                Logging.Log("task deletetask", allEx);
            }
        }
        #endregion

        #region Combobox controls

        /// <summary>
        /// Binds the four recipient comboboxes. Each contact combobox gets its own
        /// ListCollectionView over App.mt.ContactsCollection, so the OK and NOT OK filters work
        /// apart. Contacts sort by Contact_name and groups by Contact_grname, both A to Z. Each
        /// source is set to null first, so a repeat call replaces the previous binding.
        /// </summary>
        public void fillComboboxes()
        {
            try
            {
                viewOk = new ListCollectionView(App.mt.ContactsCollection);
                cmbNumbersOk.ItemsSource = null;
                cmbNumbersOk.ItemsSource = viewOk;
                cmbNumbersOk.Items.SortDescriptions.Clear();
                cmbNumbersOk.Items.SortDescriptions.Add(new SortDescription("Contact_name", ListSortDirection.Ascending));

                cmbGroupOk.ItemsSource = null; 
                cmbGroupOk.ItemsSource = App.mt.GroupsCollection;
                cmbGroupOk.Items.SortDescriptions.Clear();
                cmbGroupOk.Items.SortDescriptions.Add(new SortDescription("Contact_grname", ListSortDirection.Ascending));


                viewNok = new ListCollectionView(App.mt.ContactsCollection);
                cmbNumbersNok.ItemsSource = null;
                cmbNumbersNok.ItemsSource = viewNok;
                cmbNumbersNok.Items.SortDescriptions.Clear();
                cmbNumbersNok.Items.SortDescriptions.Add(new SortDescription("Contact_name", ListSortDirection.Ascending));


                cmbGroupNok.ItemsSource = null;
                cmbGroupNok.ItemsSource = App.mt.GroupsCollection;
                cmbGroupNok.Items.SortDescriptions.Clear();
                cmbGroupNok.Items.SortDescriptions.Add(new SortDescription("Contact_grname", ListSortDirection.Ascending));

            }
            catch (Exception allEx)
            {
                Logging.Log("task fillcmbgroup", allEx);
            }
        }


        /// <summary>
        /// Routes keys in the OK recipient box. Delete and Backspace raise isDelBackKeyOk before
        /// calling the entry-removal helpers, because those helpers set Text and TextChanged fires
        /// during the call; the key is then marked handled so the box does not also delete a single
        /// character. Any other key leaves the flag false, so the next change filters contacts. Tab
        /// closes both OK dropdowns.
        /// </summary>
        private void txtNumbersOk_PreviewKeyDown(object sender, KeyEventArgs e)
        {
 
            if (e.Key != Key.Tab)
            {
                if (e.Key == Key.Delete)
                {
                    isDelBackKeyOk = true;
                    DeleteKeyOk();
                    e.Handled = true;
                }
                else
                {
                    isDelBackKeyOk = false;
                }
                if (e.Key == Key.Back)
                {
                    isDelBackKeyOk = true;
                    BackKeyOk();
                    e.Handled = true;
                    return;
                }
                // Delete also reaches this line, so the flag is true only while DeleteKeyOk runs
                // and is false again for the next keystroke.
                isDelBackKeyOk = false;
            }
            else
            {
                cmbGroupOk.IsDropDownOpen = false;
                cmbNumbersOk.IsDropDownOpen = false;

            }
        }

        /// <summary>
        /// Deletes the whole ';'-separated entry at the caret and does nothing with the caret at
        /// the end. With the caret on a ';', it removes that ';' and the following entry up to the
        /// next ';' or to the end: "ab;cd;ef" with the caret at 2 gives "ab;ef".
        /// </summary>
        private void DeleteKeyOk()
        {
            try
            {
                int numberStart;
                int newPosition = 0;
                int cursorPos = 0;

                cursorPos = txtNumbersOk.SelectionStart;
                if (cursorPos != txtNumbersOk.Text.Length)
                {
                    if (txtNumbersOk.Text.Substring(cursorPos, 1) == ";")
                    {
                        numberStart = txtNumbersOk.Text.IndexOf(";", (cursorPos + 1));
                        if (numberStart != -1)
                        {
                            //internal
                            txtNumbersOk.Text = txtNumbersOk.Text.Remove(cursorPos, (numberStart - cursorPos));
                        }
                        else
                        {
                            //external
                            txtNumbersOk.Text = txtNumbersOk.Text.Remove(cursorPos, (txtNumbersOk.Text.Length - cursorPos));
                        }
                    }
                    else
                    {
                        //find new possible begin
                        newPosition = txtNumbersOk.Text.Substring(0, cursorPos).LastIndexOf(";");
                        //find end
                        numberStart = txtNumbersOk.Text.IndexOf(";", cursorPos);
                        // Caret inside an entry: the span runs from the previous ';' up to the
                        // next one. For "ab;cd;ef" with the caret at 4, newPosition 2 and
                        // numberStart 5 remove ";cd", leaving "ab;ef". With no earlier ';', the
                        // span starts at 0 and includes the following ';', so a caret at 1 gives
                        // "cd;ef".
                        if (newPosition == -1)
                        {
                            newPosition = 0;
                            if (numberStart != -1) //boundary
                            {
                                numberStart = numberStart + 1;
                            }

                        }
                        // No later ';' means the entry is the last one, so everything from the
                        // start point to the end goes: a caret at 7 in "ab;cd;ef" leaves "ab;cd".
                        if (numberStart != -1)
                        {
                            txtNumbersOk.Text = txtNumbersOk.Text.Remove(newPosition, (numberStart - newPosition));
                        }
                        else
                        {
                            numberStart = 0;
                            txtNumbersOk.Text = txtNumbersOk.Text.Remove(newPosition, (txtNumbersOk.Text.Length - newPosition));
                        }
                    }
                }
                // After an inside-entry removal with an earlier ';', the caret goes just past that
                // ';', e.g. to 3 in "ab;ef". When newPosition is 0, the box keeps its own caret.
                if (newPosition != 0)
                {
                    //new possible position
                    txtNumbersOk.SelectionStart = newPosition + 1;
                }
            }
            catch (Exception allEx)
            {
                Logging.Log("task deletekey", allEx);
            }
        }  

        /// <summary>
        /// Backspace counterpart that removes the whole entry before the caret and does nothing at
        /// position 0. With the caret just after a ';', the entry ending there goes together with
        /// that ';': "ab;cd;ef" with the caret at 6 keeps the ';' at 2 and removes "cd;", giving
        /// "ab;ef".
        /// </summary>
        private void BackKeyOk()
        {
            try
            {
                int numberStart, newPosition, cursorPos;
                cursorPos = txtNumbersOk.SelectionStart;
                if (cursorPos != 0)
                {

                    if (txtNumbersOk.Text.Substring(cursorPos - 1, 1) == ";")
                    {
                        //find new possible begin position
                        numberStart = cursorPos;
                        newPosition = txtNumbersOk.Text.Substring(0, (numberStart - 1)).LastIndexOf(";");
                        if (newPosition != -1)
                        {
                            txtNumbersOk.Text = txtNumbersOk.Text.Remove(newPosition + 1, numberStart - newPosition - 1);
                        }
                        else
                        {
                            // No earlier ';' means everything before the caret is removed, so a
                            // caret at 3 in "ab;cd" gives "cd"; newPosition stays -1, and the
                            // caret then goes to 0.
                            txtNumbersOk.Text = txtNumbersOk.Text.Remove(0, numberStart);
                        }
                    }
                    else
                    {
                        //find new possible begin position
                        newPosition = txtNumbersOk.Text.Substring(0, cursorPos).LastIndexOf(";");
                        //find end
                        numberStart = txtNumbersOk.Text.IndexOf(";", cursorPos);

                        // Inside an entry, it removes the same span as DeleteKeyOk: from the
                        // previous ';' to the next one, or from 0 through the first ';' when the
                        // entry comes first.
                        if (newPosition == -1)
                        {
                            newPosition = 0;
                            if (numberStart != -1) //boundary
                            {
                                numberStart = numberStart + 1;
                            }
                        }
                        if (numberStart != -1)
                        {
                            txtNumbersOk.Text = txtNumbersOk.Text.Remove(newPosition, numberStart - newPosition);
                        }
                        else
                        {
                            numberStart = 0;
                            txtNumbersOk.Text = txtNumbersOk.Text.Remove(newPosition, (txtNumbersOk.Text.Length - newPosition));
                        }
                    }
                    // newPosition + 1 is just after the kept ';', where the next entry now starts.
                    if (newPosition != 0)
                    {
                        //new possible position
                        txtNumbersOk.SelectionStart = newPosition+1; //Holds or sets the character position immediately following the current selection.
                    }
                }
            }
            catch (Exception allEx)
            {
                Logging.Log("task backkey", allEx);
            }
        }

        /// <summary>
        /// Keeps the OK message box enabled only while the list has text, and drives autocomplete.
        /// While typing, the text between the last ';' before the caret and the caret becomes
        /// textOk: "ab;Sa" with the caret at 5 gives ";Sa" and then "Sa"; with no ';', it is
        /// everything before the caret. The dropdown then shows contacts whose names start with
        /// that fragment. Changes from code or Delete/Backspace only close the dropdown.
        /// </summary>
        private void txtNumbersOk_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (txtNumbersOk.Text == "")
                {

                    txtTextOk.IsEnabled = false;
                    // An empty list clears the filter so the whole contact list shows again.
                    viewOk.Filter = delegate(object a)
                    {
                        return true;
                    };
                }
                else
                {
                    txtTextOk.IsEnabled = true;
                    if (isDelBackKeyOk == false)
                    {
                        textOk = txtNumbersOk.Text.Substring(0, txtNumbersOk.SelectionStart);
                        if (textOk.LastIndexOf(";") == -1)
                        {
                            indexOk = 0;
                        }
                        else
                        {
                            indexOk = textOk.LastIndexOf(";");
                        }

                        //filter
                        textOk = txtNumbersOk.Text.Substring(indexOk, (txtNumbersOk.SelectionStart - indexOk));
                        if ((textOk.Length > 0) && (textOk.Substring(0, 1) == ";"))
                        {
                            textOk = textOk.Substring(1, (textOk.Length - 1));
                        }

                        cmbNumbersOk.IsDropDownOpen = true;
                        // The delegate reads the field textOk each time it runs, so a later change
                        // to textOk changes what it matches.
                        viewOk.Filter = delegate(object a)
                        {
                            if (((Contacts)a).Contact_name.ToString().ToLower().StartsWith(textOk.ToLower()))
                            {
                                return true;
                            }
                            return false;
                        };
                    }
                    else
                    {
                        cmbNumbersOk.IsDropDownOpen = false;
                    }
                }
            }
            catch (Exception allEx)
            {
                Logging.Log("task txtnumbers textchanged", allEx);
            }
        }
 
        /// <summary>
        /// Adds the picked contact's name plus ';' to the OK list. The filter is cleared first so
        /// the full list is back for the next search; afterwards the caret moves to the end and
        /// focus returns to the text box.
        /// </summary>
        private void cmbNumbersOk_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                Contacts selection = (Contacts)cmbNumbersOk.SelectedItem;
                if (cmbNumbersOk.SelectedValue != null)
                {
                    viewOk.Filter = delegate(object a)
                    {
                        return true;
                    };
                    GetSelectionTelephonebook(selection.Contact_name + ";", true);
                }
                txtNumbersOk.SelectionStart = txtNumbersOk.Text.Length; //cursor
                txtNumbersOk.Focus();
            }
            catch
            {
            }
        }


        /// <summary>
        /// Add selection from the combobox to the list Numbers with a ';' between selection 
        /// </summary>
        /// <param name="selection">Holds the selection</param>
        /// <param name="isCombobox">Holds whether selection is made from the combobox</param>
        public void GetSelectionTelephonebook(string selection, bool isCombobox)
        {
            // isDelBackKeyOk is set first so the Text changes below do not reopen and refilter the
            // dropdown. When the list does not end in ';', a combobox pick removes the last
            // occurrence of the typed fragment textOk so that the full name replaces it ("ab;Sa"
            // plus "Sales;" becomes "ab;Sales;"); other callers get a ';' appended instead.
            try
            {
                isDelBackKeyOk = true;
                if (txtNumbersOk.Text != "")
                {
                    //place ';' before 
                    if (txtNumbersOk.Text.Substring(txtNumbersOk.Text.Length - 1, 1) != ";")
                    {
                        if (isCombobox)
                        {
                            if (textOk != null && textOk != "")
                            {
                                txtNumbersOk.Text = txtNumbersOk.Text.Remove(txtNumbersOk.Text.LastIndexOf(textOk), textOk.Length);
                            }
                        }
                        else
                        {
                            txtNumbersOk.Text = txtNumbersOk.Text + ";";
                        }
                    }
                }
                txtNumbersOk.Text = txtNumbersOk.Text + selection;
                txtNumbersOk.Focus();
                txtNumbersOk.SelectionStart = txtNumbersOk.Text.Length; //cursor to end
            }
            catch (Exception allEx)
            {
                Logging.Log("task getselectiontelephone", allEx);
            }
        }

        /// <summary>
        /// Appends every member of the picked OK group. A BackgroundWorker collects the names into
        /// number while ShowDialog blocks this handler; MyWorker_RunWorkerCompleted closes the
        /// dialog, and then the collected "name;name;" text is added to the list. A null selection,
        /// as after a clear, appends nothing.
        /// </summary>
        private void cmbGroupOk_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                number = "";
                guserselection = (Groups)cmbGroupOk.SelectedItem;
                if (guserselection != null)
                {
                    //save
                    isDelBackKeyOk = true;

                    

                    BackgroundWorker backgroundWorker = new BackgroundWorker();
                    pd = new ProgressDialog("Loading ...");
                    backgroundWorker.DoWork += MyWorker_DoWork;
                    backgroundWorker.RunWorkerCompleted += MyWorker_RunWorkerCompleted;
                    backgroundWorker.RunWorkerAsync();
                    pd.ShowDialog();

                    //put in txtbox
                    txtNumbersOk.Text = txtNumbersOk.Text + number;
                    txtNumbersOk.SelectionStart = txtNumbersOk.Text.Length;
                    txtNumbersOk.Focus();
                }

            }
            catch (Exception allEx)
            {
                Logging.Log("task cmbgroup selectionchanged", allEx);
            }
        }

        /// <summary>
        /// Closes the modal dialog when the worker finishes, which lets the waiting group handler
        /// continue past ShowDialog.
        /// </summary>
        private void MyWorker_RunWorkerCompleted(object Sender, RunWorkerCompletedEventArgs e)
        {
            pd.Close();
        }

        /// <summary>
        /// Runs on the worker thread and appends "Contact_name;" for each contact whose
        /// Contact_grid equals the picked group's, in collection order; a group with no members
        /// leaves number empty.
        /// </summary>
        private void MyWorker_DoWork(object Sender, DoWorkEventArgs e)
        {
            foreach (Contacts contact in App.mt.ContactsCollection)
            {
                if (contact.Contact_grid == guserselection.Contact_grid)
                {
                    number = number + contact.Contact_name + ";";
                }
            }
        }

        /// <summary>
        /// Get the numbers if valid.
        /// </summary>
        internal static string GetNumbers(string numberSend)
        {
            // Turns a recipient list into comma-separated numbers. Commas count as separators just
            // like ';', and empty tokens are skipped. If ParseInteger returns at least three
            // characters fewer than the token (a token of 10 with a result of 7: 7 < 8), the token
            // is treated as a name and replaced by the number of the first contact whose name
            // matches it, ignoring case, or by nothing if none matches. Otherwise a non-blank
            // result is used directly. On an exception, the error is logged and null is returned.
            try
            {
                numberSend = numberSend.Replace(",", ";");
                string localNumbers = "";

                foreach (string number in numberSend.Split(';'))
                {
                    if (number != "")
                    {
                        string parsed = XmlTelephonebook.ParseInteger(number);
                        //a name was given instead of number
                        if (parsed.Length < number.Length - 2)
                        {
                            foreach (Contacts contact in App.mt.ContactsCollection)
                            {
                                if (contact.Contact_name.ToLower() == number.ToLower())
                                {
                                    localNumbers = localNumbers + contact.Contact_number + ",";
                                    break;
                                }
                            }
                        }
                        else
                        {
                            if (parsed.Trim() != "")
                            {
                                localNumbers = localNumbers + XmlTelephonebook.ParseInteger(number) + ",";
                            }
                        }
                    }
                }
                // Drops the trailing comma the loop leaves, so "123,456," becomes "123,456".
                if ((localNumbers != "") && (localNumbers.IndexOf(",", localNumbers.Length - 1) != -1))
                {
                    localNumbers = localNumbers.Substring(0, localNumbers.Length - 1);
                }
                return localNumbers;
            }
            catch (Exception allEx)
            {
                Logging.Log("task getnumber", allEx);
            }
            return null;
        }

        /// <summary>
        /// Empties the OK side: message text disabled and cleared, list cleared, filter reset. If a
        /// group was selected, the index change to -1 raises cmbGroupOk_SelectionChanged with a
        /// null item, which appends nothing.
        /// </summary>
        private void btnClearOk_Click(object sender, RoutedEventArgs e)
        {
            txtTextOk.IsEnabled = false;
            txtTextOk.Text = "";
            txtNumbersOk.Text = "";
            cmbGroupOk.SelectedIndex = -1;
            viewOk.Filter = delegate(object a)
            {
                return true;
            };
        }

        /// <summary>
        /// Context-menu delete of the selected grid row; it works without edit mode and does
        /// nothing when no row is selected.
        /// </summary>
        private void MenuItem_Click_1(object sender, RoutedEventArgs e)
        {
            Tasks selectedEntry = (Tasks)dataGrid1.SelectedItem;
            if (selectedEntry != null)
            {
                DeleteTask(selectedEntry.Task_id);
            }
        }



        #endregion

        #region nok


        /// <summary>
        /// Same key routing as txtNumbersOk_PreviewKeyDown, applied to the NOT OK list and its
        /// flag; the flag is raised before DeleteKeyNok or BackKeyNok so their Text changes count
        /// as code.
        /// </summary>
        private void txtNumbersNok_PreviewKeyDown(object sender, KeyEventArgs e)
        {

            if (e.Key != Key.Tab)
            {
                if (e.Key == Key.Delete)
                {
                    isDelBackKeyNok = true;
                     DeleteKeyNok();
                    e.Handled = true;
                }
                else
                {
                    isDelBackKeyNok = false;
                }
                if (e.Key == Key.Back)
                {
                    isDelBackKeyNok = true;
                    BackKeyNok();
                    e.Handled = true;
                    return;
                }
                isDelBackKeyNok = false;
            }
            else
            {
                cmbGroupNok.IsDropDownOpen = false;
                cmbNumbersNok.IsDropDownOpen = false;

            }
        }

        /// <summary>
        /// NOT OK version of cmbNumbersOk_SelectionChanged: clears viewNok's filter, then appends
        /// the picked name and ';'.
        /// </summary>
        private void cmbNumbersNok_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                Contacts selection = (Contacts)cmbNumbersNok.SelectedItem;
                if (cmbNumbersNok.SelectedValue != null)
                {
                    viewNok.Filter = delegate(object a)
                    {
                        return true;
                    };
                    GetSelectionTelephonebookNok(selection.Contact_name + ";", true);
                }
                txtNumbersNok.SelectionStart = txtNumbersNok.Text.Length; //cursor
                txtNumbersNok.Focus();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Add selection from the combobox to the list Numbers with a ';' between selection 
        /// </summary>
        /// <param name="selection">Holds the selection</param>
        /// <param name="isCombobox">Holds whether selection is made from the combobox</param>
        public void GetSelectionTelephonebookNok(string selection, bool isCombobox)
        {
            // Same rules as GetSelectionTelephonebook, using textNok to find the typed fragment
            // that a combobox pick replaces, and isDelBackKeyNok to keep the dropdown from being
            // refiltered.
            try
            {
                isDelBackKeyNok = true;
                if (txtNumbersNok.Text != "")
                {
                    //place ';' before 
                    if (txtNumbersNok.Text.Substring(txtNumbersNok.Text.Length - 1, 1) != ";")
                    {
                        if (isCombobox)
                        {
                            if (textNok != null && textNok != "")
                            {
                                txtNumbersNok.Text = txtNumbersNok.Text.Remove(txtNumbersNok.Text.LastIndexOf(textNok), textNok.Length);
                            }
                        }
                        else
                        {
                            txtNumbersNok.Text = txtNumbersNok.Text + ";";
                        }
                    }
                }
                txtNumbersNok.Text = txtNumbersNok.Text + selection;
                txtNumbersNok.Focus();
                txtNumbersNok.SelectionStart = txtNumbersNok.Text.Length; //cursor to end
            }
            catch (Exception allEx)
            {
                Logging.Log("task getselectiontelephone", allEx);
            }
        }

        /// <summary>
        /// NOT OK version of cmbGroupOk_SelectionChanged. It shares number, guserselection, pd and
        /// both worker handlers with the OK side, and the modal dialog blocks the form while a load
        /// runs.
        /// </summary>
        private void cmbGroupNok_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                number = "";
                guserselection = (Groups)cmbGroupNok.SelectedItem;
                if (guserselection != null)
                {
                    //save
                    isDelBackKeyNok = true;



                    BackgroundWorker backgroundWorker = new BackgroundWorker();
                    pd = new ProgressDialog("Loading ...");
                    backgroundWorker.DoWork += MyWorker_DoWork;
                    backgroundWorker.RunWorkerCompleted += MyWorker_RunWorkerCompleted;
                    backgroundWorker.RunWorkerAsync();
                    pd.ShowDialog();

                    //put in txtbox
                    txtNumbersNok.Text = txtNumbersNok.Text + number;
                    txtNumbersNok.SelectionStart = txtNumbersNok.Text.Length;
                    txtNumbersNok.Focus();
                }

            }
            catch (Exception allEx)
            {
                Logging.Log("task cmbgroup selectionchanged", allEx);
            }
        }

        /// <summary>
        /// Clears the NOT OK side the way btnClearOk_Click clears the OK side, including the group
        /// index reset.
        /// </summary>
        private void btnClearNok_Click(object sender, RoutedEventArgs e)
        {
            txtTextNok.IsEnabled = false;
            txtTextNok.Text = "";
            txtNumbersNok.Text = "";
            cmbGroupNok.SelectedIndex = -1;
            viewNok.Filter = delegate(object a)
            {
                return true;
            };
        }

        /// <summary>
        /// Entry deletion for the NOT OK list, with the same spans and caret rule as DeleteKeyOk: a
        /// caret on ';' removes that ';' and the next entry, and a caret inside an entry removes
        /// from the previous ';' to the next.
        /// </summary>
        private void DeleteKeyNok()
        {
            try
            {
                int numberStart;
                int newPosition = 0;
                int cursorPos = 0;

                cursorPos = txtNumbersNok.SelectionStart;
                if (cursorPos != txtNumbersNok.Text.Length)
                {
                    if (txtNumbersNok.Text.Substring(cursorPos, 1) == ";")
                    {
                        numberStart = txtNumbersNok.Text.IndexOf(";", (cursorPos + 1));
                        if (numberStart != -1)
                        {
                            //internal
                            txtNumbersNok.Text = txtNumbersNok.Text.Remove(cursorPos, (numberStart - cursorPos));
                        }
                        else
                        {
                            //external
                            txtNumbersNok.Text = txtNumbersNok.Text.Remove(cursorPos, (txtNumbersNok.Text.Length - cursorPos));
                        }
                    }
                    else
                    {
                        //find new possible begin
                        newPosition = txtNumbersNok.Text.Substring(0, cursorPos).LastIndexOf(";");
                        //find end
                        numberStart = txtNumbersNok.Text.IndexOf(";", cursorPos);
                        if (newPosition == -1)
                        {
                            newPosition = 0;
                            if (numberStart != -1) //boundary
                            {
                                numberStart = numberStart + 1;
                            }

                        }
                        if (numberStart != -1)
                        {
                            txtNumbersNok.Text = txtNumbersNok.Text.Remove(newPosition, (numberStart - newPosition));
                        }
                        else
                        {
                            numberStart = 0;
                            txtNumbersNok.Text = txtNumbersNok.Text.Remove(newPosition, (txtNumbersNok.Text.Length - newPosition));
                        }
                    }
                }
                if (newPosition != 0)
                {
                    //new possible position
                    txtNumbersNok.SelectionStart = newPosition + 1;
                }
            }
            catch (Exception allEx)
            {
                Logging.Log("task deletekey", allEx);
            }
        }

        /// <summary>
        /// Backspace entry removal for the NOT OK list with the same spans as BackKeyOk, e.g.
        /// "ab;cd;ef" with the caret at 6 gives "ab;ef".
        /// </summary>
        private void BackKeyNok()
        {
            try
            {
                int numberStart, newPosition, cursorPos;
                cursorPos = txtNumbersNok.SelectionStart;
                if (cursorPos != 0)
                {

                    if (txtNumbersNok.Text.Substring(cursorPos - 1, 1) == ";")
                    {
                        //find new possible begin position
                        numberStart = cursorPos;
                        newPosition = txtNumbersNok.Text.Substring(0, (numberStart - 1)).LastIndexOf(";");
                        if (newPosition != -1)
                        {
                            txtNumbersNok.Text = txtNumbersNok.Text.Remove(newPosition + 1, numberStart - newPosition - 1);
                        }
                        else
                        {
                            txtNumbersNok.Text = txtNumbersNok.Text.Remove(0, numberStart);
                        }
                    }
                    else
                    {
                        //find new possible begin position
                        newPosition = txtNumbersNok.Text.Substring(0, cursorPos).LastIndexOf(";");
                        //find end
                        numberStart = txtNumbersNok.Text.IndexOf(";", cursorPos);

                        if (newPosition == -1)
                        {
                            newPosition = 0;
                            if (numberStart != -1) //boundary
                            {
                                numberStart = numberStart + 1;
                            }
                        }
                        if (numberStart != -1)
                        {
                            txtNumbersNok.Text = txtNumbersNok.Text.Remove(newPosition, numberStart - newPosition);
                        }
                        else
                        {
                            numberStart = 0;
                            txtNumbersNok.Text = txtNumbersNok.Text.Remove(newPosition, (txtNumbersNok.Text.Length - newPosition));
                        }
                    }
                    if (newPosition != 0)
                    {
                        //new possible position
                        txtNumbersNok.SelectionStart = newPosition+1; //Holds or sets the character position immediately following the current selection.
                    }
                }
            }
            catch (Exception allEx)
            {
                Logging.Log("task backkey", allEx);
            }
        }
        /// <summary>
        /// NOT OK autocomplete, like txtNumbersOk_TextChanged: an empty list disables the message
        /// and clears the filter, and typing filters viewNok by the fragment after the last ';'
        /// before the caret.
        /// </summary>
        private void txtNumbersNok_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (txtNumbersNok.Text == "")
                {

                    txtTextNok.IsEnabled = false;
                    viewNok.Filter = delegate(object a)
                    {
                        return true;
                    };
                }
                else
                {
                    txtTextNok.IsEnabled = true;
                    if (isDelBackKeyNok == false)
                    {
                        textNok = txtNumbersNok.Text.Substring(0, txtNumbersNok.SelectionStart);
                        if (textNok.LastIndexOf(";") == -1)
                        {
                            indexNok = 0;
                        }
                        else
                        {
                            indexNok = textNok.LastIndexOf(";");
                        }

                        //filter
                        textNok = txtNumbersNok.Text.Substring(indexNok, (txtNumbersNok.SelectionStart - indexNok));
                        if ((textNok.Length > 0) && (textNok.Substring(0, 1) == ";"))
                        {
                            textNok = textNok.Substring(1, (textNok.Length - 1));
                        }

                        cmbNumbersNok.IsDropDownOpen = true;
                        viewNok.Filter = delegate(object a)
                        {
                            // The match is a case-insensitive prefix test, so "sa" matches both
                            // "Sales" and "SAMPLE".
                            if (((Contacts)a).Contact_name.ToString().ToLower().StartsWith(textNok.ToLower()))
                            {
                                return true;
                            }
                            return false;
                        };
                    }
                    else
                    {
                        cmbNumbersNok.IsDropDownOpen = false;
                    }
                }
            }
            catch (Exception allEx)
            {
                Logging.Log("task txtnumbers textchanged", allEx);
            }
        }
        #endregion
    }
}
