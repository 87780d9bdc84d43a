/*
 * Runs the address book screen: a grid of contacts sorted and grouped by their group header, a
 * form to add, edit and delete a contact, a panel to rename or delete groups, and a notes list for
 * each contact. Every change goes both to the shared collections on App.mt and App.mn and through
 * Telephone_sync, whose pending count sets the sync button label. The contact or group the form is
 * working on is held in shared fields (contact_id, contact_grid, contact_grname, contact_grdesc,
 * isEdit, isNewGroup). The combobox handlers, EditFunction and AddFunction fill these fields, and
 * Add and AddEditContact read them when saving. Filtering works on the grid's default collection
 * view kept in view, and the group combobox and the search box each attach predicates to it.
 * Nearly every handler catches all exceptions and passes them to Logging.Log, so a failure leaves
 * the form partly updated instead of stopping the control.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Linq;

namespace EvdaTia
{
    public partial class Telephonebook : UserControl
    {
        /// <summary>
        /// Image element taken from the control's resources in the constructor. Every path that
        /// shows a contact photo writes its Source, and AddEditContact compares it with the stored
        /// contact image and copies it across.
        /// </summary>
        private System.Windows.Controls.Image imgAvatar;
        /// <summary>
        /// Default collection view of the contacts grid, fetched in fillCombobox. The group and
        /// search handlers attach filter predicates to it, and cmbGroup lists its Groups.
        /// </summary>
        ICollectionView view;
        /// <summary>
        /// Id of the contact the form is working on. A new contact gets a fresh TimeStamp and an
        /// edited contact keeps its existing id. Note filtering, saving, deleting and photo upload
        /// all match on this field.
        /// </summary>
        string contact_id;
        /// <summary>
        /// The row last opened by double-click, or the contact being removed in btnDelete_Click.
        /// </summary>
        Contacts userSelection;
        /// <summary>
        /// Group of the contact in the form, or of the group picked in the group panel. The three
        /// group combobox handlers, GetGroupNameDesc and btnAddGroup_Click set these fields, and
        /// the save paths read them. The form and the panel share them, so whichever handler ran
        /// last decides the group a save uses.
        /// </summary>
        string contact_grid, contact_grname, contact_grdesc;
        /// <summary>
        /// Creation time for a new group, set in btnAddGroup_Click and passed on when
        /// AddEditContact registers that group.
        /// </summary>
        string last_grid_update;
        /// <summary>
        /// Working field in which DoSelection builds the semicolon-joined list of checked contact
        /// names.
        /// </summary>
        string number;
        /// <summary>
        /// Values of the contact opened by double-click. AddEditContact compares them only when the
        /// contact's Tta is "1" and asxvalid is not blank. The public EditFunction overload leaves
        /// asxvalid and asxpin empty, which skips that comparison.
        /// </summary>
        string asxvalid, asxpin, asxdrivernr, asxregtime;
        /// <summary>
        /// True while the form edits an existing contact. It chooses update over insert in
        /// AddEditContact, turns off the duplicate-number check in Add, and must be set before a
        /// note can be added.
        /// </summary>
        bool isEdit;
        /// <summary>
        /// True while cmbInput is in free-text mode for a new group. Add then checks for a
        /// duplicate group, and AddEditContact creates the group before saving the contact.
        /// </summary>
        bool isNewGroup;
        /// <summary>
        /// Chooses whether btnGroupAdd_Click renames or deletes the group picked in the group
        /// panel.
        /// </summary>
        bool isDeleteGroup;
        /// <summary>
        /// Header text of the group chosen in cmbGroup; empty means no group restriction. The
        /// search predicates read it each time they run, so the name search is combined with
        /// whatever group is current.
        /// </summary>
        string groupFilter = "";

        /// <summary>
        /// This initialiser runs before the constructor body, so App.mn must already exist when the
        /// control is created. RefreshNotes fetches the same default view again and attaches the
        /// per-contact filter.
        /// </summary>
        ICollectionView notesView = CollectionViewSource.GetDefaultView(App.mn.NotesCollection);

        /// <summary>
        /// DataContext is set to App.mt before InitializeComponent so the XAML bindings resolve
        /// against it from the start. Sorting runs before fillCombobox so the view already groups
        /// rows when cmbGroup is bound to view.Groups. It runs again afterwards to reapply sorting
        /// and grouping and to clear the selection.
        /// </summary>
        public Telephonebook()
        {
            try
            {
                this.DataContext = App.mt;
                InitializeComponent();
                // The "as" cast yields null when the resource is missing or is not an Image, and
                // later writes to imgAvatar.Source would then throw inside the handlers' try
                // blocks.
                imgAvatar = this.FindResource("imgAvatar") as System.Windows.Controls.Image;
                btnUpload.Visibility = Visibility.Hidden;
                lblUpload.Visibility = Visibility.Hidden;
                lblError.Content = "";
                // Builds the expected number format from Settings.CountryCode followed by a sample
                // local part.
                lblNote.Content = "Number needs to have an international format: eg. " + Settings.CountryCode + "498765432";
                Sorting();
                fillCmbSelection();
                fillCombobox();
                Sorting();
                // The contact form stays hidden until a contact is added, opened by double-click,
                // or passed in through AddFunction.
                gridContact.Visibility = Visibility.Hidden;
                CountSyncItems();
            }
            catch (Exception ex)
            {
                Logging.Log("Telephonebook telephonebook", ex);
            }
        }

        /// <summary>
        /// Asks Telephone_sync for its pending count on every call. A count of 3 makes the button
        /// read "Sync to server [3 items]".
        /// </summary>
        public void CountSyncItems()
        {
            btnSync.Content = string.Format("Sync to server [{0} items]", Telephone_sync.SyncCount());
        }

        /// <summary>
        /// Sorts rows by group header and then by name, and groups them by header; these groups are
        /// the entries cmbGroup shows. Both lists are cleared first so repeated calls do not stack
        /// duplicate descriptions. The selection is cleared so no row stays highlighted after a
        /// reload.
        /// </summary>
        private void Sorting()
        {
            try
            {
                dataGrid1.Items.SortDescriptions.Clear();
                dataGrid1.Items.SortDescriptions.Add(new SortDescription("Contact_header", ListSortDirection.Ascending));
                dataGrid1.Items.SortDescriptions.Add(new SortDescription("Contact_name", ListSortDirection.Ascending));
                dataGrid1.Items.GroupDescriptions.Clear();
                dataGrid1.Items.GroupDescriptions.Add(new PropertyGroupDescription("Contact_header"));
                // Counting after the descriptions change keeps the label in step with the rebuilt
                // view.
                Counter();
                dataGrid1.SelectedIndex = -1;
            }
            catch (Exception ex)
            {
                Logging.Log("Telephonebook sorting", ex);
            }
        }

        // Sort and reload datagrid
        public void Refresh()
        {
            try
            {
                // Setting ItemsSource to null and back forces the grid to rebind to whatever
                // App.mt.ContactsCollection currently holds, including when that collection has
                // been replaced elsewhere.
                dataGrid1.ItemsSource = null;
                dataGrid1.ItemsSource = App.mt.ContactsCollection;
                // fillCombobox must run after the rebind because it fetches view from the new
                // ItemsSource. Sorting then applies order and grouping to that view, and
                // cmbGroup's group list depends on it.
                fillCombobox();
                Sorting();
                CountSyncItems();
            }
            catch (Exception ex)
            {
                Logging.Log("Telephonebook refresh", ex);
            }
        }

        /// <summary>
        /// The order of these entries matters: btnSelection_Click and cmbSelection_SelectionChanged
        /// branch on index 0 for send, 1 for delete and 2 for change group.
        /// </summary>
        private void fillCmbSelection()
        {
            cmbSelection.Items.Add("Send to selection");
            cmbSelection.Items.Add("Delete selection");
            cmbSelection.Items.Add("Change group selection to");
            cmbSelection.SelectedIndex = 0;
        }

        private void fillCombobox()
        {
            try
            {
                // All sources are cleared first, so each combobox is detached before being bound
                // again.
                cmbInputGroup.ItemsSource = null;
                cmbInput.ItemsSource = null;
                cmbSelectionGroup.ItemsSource = null;
                cmbGroup.ItemsSource = null;

                // Every filter predicate added later is attached to this view, so it is fetched
                // again whenever the grid's ItemsSource changes, as Refresh does.
                view = CollectionViewSource.GetDefaultView(dataGrid1.ItemsSource);
                // cmbGroup lists the view's header groups. It only has entries once Sorting has
                // added the Contact_header group description.
                cmbGroup.ItemsSource = view.Groups;
                // All three group pickers show App.mt.GroupsCollection. Their SelectionChanged
                // handlers map the picked header text back to a Groups entry.
                cmbInput.ItemsSource = App.mt.GroupsCollection;
                cmbSelectionGroup.ItemsSource = App.mt.GroupsCollection;
                cmbInputGroup.ItemsSource = App.mt.GroupsCollection;

            }
            catch (Exception ex)
            {
                Logging.Log("Telephonebook fillcombobox", ex);
            }
        }

        /// <summary>
        /// dataGrid1.Items reflects the filtered view, so rows hidden by the current filter are not
        /// counted. With 12 visible rows the label reads "(12 contacts)".
        /// </summary>
        private void Counter()
        {
            lblCount.Content = "(" + dataGrid1.Items.Count.ToString() + " contacts)";
        }

        /// <summary>
        /// Restricts the grid to one group. The selected value's text becomes both the description
        /// label and groupFilter. A row passes only when its Contact_header equals that text
        /// exactly.
        /// </summary>
        private void cmbGroup_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The clear link appears whenever the selection changes, including when it changes to
            // nothing.
            lblClearFilter.Visibility = Visibility.Visible;
            if (cmbGroup.SelectedValue != null)
            {
                if (cmbGroup.SelectedValue.ToString() != "")
                {
                    lblGroupDesc.Content = "Description: " + cmbGroup.SelectedValue.ToString();
                    groupFilter = cmbGroup.SelectedValue.ToString();
                    // += combines this predicate with any attached earlier, and a combined
                    // delegate returns the result of the last one added, so this newest predicate
                    // decides which rows show. Assigning Filter makes the view run the predicates
                    // over every row again.
                    view.Filter += delegate (object a)
                    {
                        Contacts ct = (Contacts)a;
                        // Rows without a header never match a group, so they are hidden while a
                        // group is chosen.
                        if (ct != null && !string.IsNullOrWhiteSpace(ct.Contact_header))
                        {
                            if (ct.Contact_header.Equals(groupFilter))
                            {
                                return true;
                            }
                        }
                        return false;
                    };
                    Counter();
                }
            }
        }

        /// <summary>
        /// Replaces the local address book with the server copy. When a local file exists, the user
        /// must confirm first. The warning is stronger when the syncer file exists, which is while
        /// local changes are waiting to be sent. Without a local file the download runs at once.
        /// Reset and RefreshConvOnly run on every path, including after Cancel.
        /// </summary>
        private void btnDownload_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string text = "";
                if (File.Exists(Settings.FileNameTelephonebook))
                {
                    if (File.Exists(Settings.FileNameSyncer))
                    {
                        text = "(!)Addressbook is not synced with the server ! Delete local file and import from server? Warning: this will override your local addressbook!";
                    }
                    else
                    {
                        text = "(!)Local addressbook detected! Delete local file and import from server? Warning: this will override your local addressbook!";
                    }
                    // Cancel is the default result, so pressing Enter in the dialog does not wipe
                    // the local data.
                    if (MessageBox.Show(text, "Internet import...", MessageBoxButton.OKCancel, MessageBoxImage.Asterisk, MessageBoxResult.Cancel) == MessageBoxResult.OK)
                    {
                        if (File.Exists(Settings.FileNameFixedmsg))
                        {
                            File.Delete(Settings.FileNameFixedmsg);
                        }
                        // The pending-changes file is deleted and Telephone_sync is started again
                        // before the address book file is deleted and downloaded.
                        if (File.Exists(Settings.FileNameSyncer))
                        {
                            File.Delete(Settings.FileNameSyncer);
                            Telephone_sync.Start();
                        }
                        File.Delete(Settings.FileNameTelephonebook);
                        Telephonebook_send telephonebook_Send = new Telephonebook_send();
                        // DownloadTele refills App.mt. The main window's comboboxes and this grid
                        // are refreshed only after it returns.
                        telephonebook_Send.DownloadTele(true);
                        App.m.fillComboboxes();
                        // ToList takes a copy, so notes can be removed from the collection during
                        // the loop. Notes whose id has ten or more characters are dropped.
                        // btnAddNote_Click makes ids with TimeStamp, so a note created at
                        // 1000000000 seconds or later has exactly ten characters and is removed
                        // here.
                        foreach (Notes notes in App.mn.NotesCollection.ToList())
                        {
                            if (notes.Note_id.Length >= 10)
                            {
                                App.mn.NotesCollection.Remove(notes);
                            }
                        }
                        Refresh();
                        RefreshNotes();
                        App.m.Refresh(false);
                        // The border goes back to the default brush and the search text is
                        // cleared, so no earlier filter text stays after the import.
                        BrushConverter brushConverter;
                        brushConverter = new BrushConverter();
                        Brush background = (Brush)brushConverter.ConvertFrom("#FFDBAE3A");
                        border1.Background = background;
                        txtSearch.Text = "";
                    }
                }
                else
                {
                    Telephonebook_send telephonebook_Send = new Telephonebook_send();
                    telephonebook_Send.DownloadTele(true);
                    App.m.fillComboboxes();
                    Refresh();
                }
                Reset();
                App.m.RefreshConvOnly();
            }
            catch (Exception ex)
            {
                Logging.Log("Telephonebook btndownload", ex);
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Reset();
        }

        /// <summary>
        /// Hands the upload to Telephonebook_send.Start and resets the form. The sync count label
        /// is not updated here; it changes on the next Refresh or CountSyncItems call.
        /// </summary>
        private void btnSync_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Telephonebook_send telephonebook_Send = new Telephonebook_send();
                telephonebook_Send.Start(true, true);
                Reset();
            }
            catch (Exception ex)
            {
                Logging.Log("Telephonebook btnsync", ex);
            }
        }

        // Return all fields to their default view
        private void Reset()
        {
            // Besides clearing text and hiding both panels, this sets isEdit to false, so the next
            // save counts as a new contact. isNewGroup and the contact and group fields keep their
            // values until another handler sets them.
            try
            {
                txtName.Text = "";
                txtNumber.Text = "";
                cmbInput.SelectedIndex = -1;
                btnAddGroup.Content = "+";
                txtGrdesc.Text = "";
                txtGrdesc.Visibility = Visibility.Hidden;
                lblGrDesc.Visibility = Visibility.Hidden;
                BrushConverter brushConverter = new BrushConverter();
                Brush background = (Brush)brushConverter.ConvertFrom("#FFDBAE3A");              
                border1.Background = background;
                // #EEEEEE is the neutral colour that EditFunction and AddFunction treat as no
                // colour chosen, so the picker starts there.
                System.Windows.Media.Color selectedColor = (System.Windows.Media.Color)ColorConverter.ConvertFromString("#EEEEEE");
                colorPicker1.SelectedColor = selectedColor;
                cmbInput.IsEditable = false;
                // NaN restores the default drop-down height after new-group mode has set it to 0.
                cmbInput.MaxDropDownHeight = Double.NaN;
                cmbInput.IsTextSearchEnabled = true;
                btnDelete.Visibility = Visibility.Hidden;
                lblError.Content = "";
                lblErrorGroup.Content = "";
                btnAdd.Content = "Add contact";
                txtNotes.Text = "";
                // The notes grid must drop its ItemsSource before Items.Clear, because WPF throws
                // when Items is changed directly while ItemsSource is in use.
                dataGridNotes.ItemsSource = null;
                dataGridNotes.Items.Clear();
                gridContact.Visibility = Visibility.Hidden;
                btnDelete.Visibility = Visibility.Hidden;
                gridGroup.Visibility = Visibility.Hidden;
                txtGroupDesc.Text = "";
                txtGroupname.Text = "";
                txtGroupDesc.Visibility = Visibility.Hidden;
                txtGroupname.Visibility = Visibility.Hidden;
                lblGrDesc.Visibility = Visibility.Hidden;
                lblGrName.Visibility = Visibility.Hidden;
                txtName.Focus();
                isEdit = false;
                imgAvatar.Source = null;
                btnUpload.Visibility = Visibility.Hidden;
                lblUpload.Visibility = Visibility.Hidden;
            }
            catch (Exception ex)
            {
                Logging.Log("telephonebook reset", ex);
            }
        }

        private void btnAddContact_Click(object sender, RoutedEventArgs e)
        {
            // Notes are turned off because a new contact is not saved yet; btnAddNote_Click also
            // refuses while isEdit is false.
            btnAddNote.IsEnabled = false;

            // Add contact
            try
            {
                Reset();
                // Reset cleared the avatar, so the standard placeholder is shown for the new entry
                // along with the upload controls.
                imgAvatar.Source = ImageConverter.standardAvatar;
                btnUpload.Visibility = Visibility.Visible;
                lblUpload.Visibility = Visibility.Visible;
                gridContact.Visibility = Visibility.Visible;
                // The TimeStamp string, such as "1000000000", becomes the new contact's id. The
                // group fields are emptied, so AddEditContact files the contact under
                // Uncategorized unless a group is picked.
                contact_id = TimeStamp();
                contact_grid = "";
                contact_grdesc = "";
                contact_grname = "";
                number = "";
                last_grid_update = "";
            }
            catch (Exception ex)
            {
                Logging.Log("Telephonebook btnaddcontact", ex);
            }
        }

        private void dataGrid1_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                // Opens the double-clicked row in the form. The Asx fields are cleared first so
                // values from a contact opened earlier do not carry over. EditFunction then sets
                // asxvalid and asxpin from the row.
                asxdrivernr = "";
                asxpin = "";
                asxvalid = "";
                asxregtime = "";
                userSelection = (Contacts)dataGrid1.SelectedItem;
                // A double-click on empty space or a group header selects no item, and nothing
                // happens.
                if (userSelection != null)
                {
                    EditFunction(userSelection.Contact_name, userSelection.Contact_number, userSelection.Contact_id, userSelection.Contact_grid, userSelection.Recipient_color, userSelection.Image, userSelection.Tta, userSelection.Imei, userSelection.AsxValidAnApp, userSelection.AsxPinAnApp);
                }
            }
            catch (Exception ex)
            {
                Logging.Log("telephonebook datagrid mousedoubleclick", ex);
            }
        }

        // Initiate edit function
        public void EditFunction(string name, string number, string contactid, string contactgrid, string color, System.Windows.Media.ImageSource image, string tta, string imei)
        {
            // Callers outside the grid pass no Asx values. With asxvalid empty, AddEditContact
            // skips the Asx comparison for this contact.
            EditFunction(name, number, contactid, contactgrid, color, image, tta, imei, "", "");
        }

        // Initiate edit function
        private void EditFunction(string name, string number, string contactid, string contactgrid, string color, System.Windows.Media.ImageSource image, string tta, string imei, string asxvalid, string asxpin)
        {
            // Notes are allowed here because the contact already exists; btnAddContact_Click turns
            // them off again.
            btnAddNote.IsEnabled = true;
            try
            {
                // Reset runs first because it clears isEdit, the notes grid and the avatar. The
                // lines below then fill the form and set isEdit at the end.
                Reset();
                this.asxvalid = asxvalid;
                this.asxpin = asxpin;
                // When Telephone_sync has a conversation entry for this number and group, its
                // colour replaces the one passed in.
                Conversation entry = Telephone_sync.CheckEntry(null, number, contactgrid);
                if (entry != null)
                    color = entry.Recipient_color;
                txtName.Focus();
                BrushConverter brushConverter = new BrushConverter();
                Brush background;
                // "#EEEEEE" counts as no colour and gives the border the default brush. Any other
                // value is parsed and used as the border colour.
                if (color != "#EEEEEE")
                {
                    background = (Brush)brushConverter.ConvertFrom(color);
                    border1.Background = background;
                }
                else
                {
                    background = (Brush)brushConverter.ConvertFrom("#FFDBAE3A");
                    border1.Background = background;
                }
                // ConvertFromString throws on a null or malformed colour string. The catch then
                // logs it, and only the border has changed from what Reset left.
                System.Windows.Media.Color selectedColor = (System.Windows.Media.Color)ColorConverter.ConvertFromString(color);
                colorPicker1.SelectedColor = selectedColor;
                txtName.Text = name;
                txtNumber.Text = number;
                imgAvatar.Source = image;
                btnUpload.Visibility = Visibility.Visible;
                lblUpload.Visibility = Visibility.Visible;
                // contact_id must be set before RefreshNotes, whose filter compares each note's
                // Contact_id with this field.
                contact_id = contactid;
                RefreshNotes();
                // contact_grid must be set before GetGroupNameDesc, which looks the group up by it
                // and also fills contact_grname and contact_grdesc. An id with no matching group
                // returns null, and the picker then shows nothing.
                contact_grid = contactgrid;
                cmbInput.SelectedValue = GetGroupNameDesc();
                lblError.Content = "";
                txtGrdesc.Visibility = Visibility.Hidden;
                cmbInput.MaxDropDownHeight = Double.NaN;
                cmbInput.IsEditable = false;
                cmbInput.IsTextSearchEnabled = true;
                btnAdd.Content = "Edit contact";
                isEdit = true;
                gridContact.Visibility = Visibility.Visible;
                btnDelete.Visibility = Visibility.Visible;
            }
            catch (Exception ex)
            {
                Logging.Log("Telephonebook editfunction", ex);
            }
        }

        private void AsxValidation()
        {
        }

        // Refresh notes grid
        public void RefreshNotes()
        {
            // Shows only the notes of the contact in contact_id. The predicate reads contact_id
            // when it runs, not when it is attached, so it follows later changes to the field.
            // Each call adds another predicate with +=. The last one added decides, and they all
            // make the same comparison, so the result does not change.
            try
            {
                dataGridNotes.ItemsSource = null;
                notesView = CollectionViewSource.GetDefaultView(App.mn.NotesCollection);
                notesView.Filter += delegate (object a)
                {
                    // Filter
                    if (((Notes)a).Contact_id == contact_id)
                    {
                        return true;
                    }
                    return false;
                };
                // The grid gets the filtered view, not the raw collection, so it shows only
                // matching notes.
                dataGridNotes.ItemsSource = notesView;
                App.m.RefreshConvOnly();
            }
            catch (Exception ex)
            {
                Logging.Log("Telephonebook refreshnotes", ex);
            }
        }

        // Initiate add function
        public void AddFunction(string number, string contactid, string color, System.Windows.Media.ImageSource image)
        {
            // Prepares the form to save a new contact from a number, id, colour and image supplied
            // by the caller. isEdit stays false, so Add runs the duplicate-number check and
            // AddEditContact inserts a new entry. The group is cleared, so saving without picking
            // one files the contact under Uncategorized.
            try
            {
                Reset();
                gridGroup.Visibility = Visibility.Hidden;
                BrushConverter brushConverter = new BrushConverter();
                Brush background;
                if (color != "#EEEEEE")
                {
                    background = (Brush)brushConverter.ConvertFrom(color);
                    border1.Background = background;
                }
                else
                {
                    background = (Brush)brushConverter.ConvertFrom("#FFDBAE3A");
                    border1.Background = background;
                }
                System.Windows.Media.Color selectedColor = (System.Windows.Media.Color)ColorConverter.ConvertFromString(color);
                colorPicker1.SelectedColor = selectedColor;
                txtNumber.Text = number;
                imgAvatar.Source = image;
                btnUpload.Visibility = Visibility.Visible;
                lblUpload.Visibility = Visibility.Visible;
                txtName.Text = "";
                contact_id = contactid;
                contact_grid = "";
                cmbInput.SelectedIndex = -1;
                lblError.Content = "";
                txtGrdesc.Visibility = Visibility.Hidden;
                cmbInput.MaxDropDownHeight = Double.NaN;
                cmbInput.IsEditable = false;
                cmbInput.IsTextSearchEnabled = true;
                btnAdd.Content = "Add contact";
                isEdit = false;
                gridContact.Visibility = Visibility.Visible;
                // The delete button is shown for this entry too. btnDelete_Click looks contact_id
                // up in ContactsCollection, and when nothing matches, the null result throws and
                // the exception is logged.
                btnDelete.Visibility = Visibility.Visible;
                txtName.Focus();
            }
            catch (Exception ex)
            {
                Logging.Log("Telephonebook addfunction", ex);
            }
        }

        private void btnSelection_Click(object sender, RoutedEventArgs e)
        {
            // Applies the action picked in cmbSelection to every contact whose checkbox is set.
            // The three ifs are exclusive because the index has a single value.
            try
            {
                number = "";
                bool boolean = false;
                if (cmbSelection.SelectedIndex == 0)
                {
                    DoSelection();
                }
                if (cmbSelection.SelectedIndex == 1)
                {
                    // An index loop is used because entries are removed during the walk. After a
                    // removal, i is decremented so the item that moved into slot i is checked too.
                    // For example, with checked contacts at 2 and 3, removing 2 moves the old 3
                    // into slot 2, and i-- looks at slot 2 again.
                    for (int i = 0; i < App.mt.ContactsCollection.Count; i++)
                    {
                        if (App.mt.ContactsCollection[i].CheckBool)
                        {
                            boolean = true;
                            // The notes of each deleted contact are removed first, using the same
                            // decrement for ii.
                            for (int ii = 0; ii < App.mn.NotesCollection.Count; ii++)
                            {
                                if (App.mn.NotesCollection[ii].Contact_id == App.mt.ContactsCollection[i].Contact_id)
                                {
                                    App.mn.NotesCollection.Remove(App.mn.NotesCollection[ii]);
                                    ii--;
                                }
                            }
                            // The deletion is recorded in Telephone_sync while the contact is
                            // still at index i, before the local entry is removed.
                            Telephone_sync.Delete(App.mt.ContactsCollection[i].Contact_id);
                            App.mt.ContactsCollection.Remove(App.mt.ContactsCollection[i]);
                            i--;
                        }
                    }
                    if (boolean)
                    {
                        boolean = false;
                        App.mw.lblResponse.Content = "Contacts deleted!";
                        Refresh();
                    }
                    else
                    {
                        App.mw.lblResponse.Content = "(!) Nothing selected";
                    }
                }
                if (cmbSelection.SelectedIndex == 2)
                {
                    // contact_grid, contact_grname and contact_grdesc come from
                    // cmbSelectionGroup_SelectionChanged, so a group has to be picked there first.
                    if (cmbSelectionGroup.SelectedIndex == -1)
                    {
                        App.mw.lblResponse.Content = "(!) No group was selected";
                    }
                    else
                    {
                        for (int i = 0; i < App.mt.ContactsCollection.Count; i++)
                        {
                            if (App.mt.ContactsCollection[i].CheckBool)
                            {
                                boolean = true;
                                // Each checked contact gets the picked group id and its "name
                                // (description)" header. It is then sent to Telephone_sync with a
                                // fresh TimeStamp as its update time.
                                App.mt.ContactsCollection[i].Contact_grid = contact_grid;
                                App.mt.ContactsCollection[i].Contact_header = GetGroupNameDesc();
                                Telephone_sync.Update(App.mt.ContactsCollection[i].Contact_name, App.mt.ContactsCollection[i].Contact_number, App.mt.ContactsCollection[i].Contact_id, App.mt.ContactsCollection[i].Contact_grid, TimeStamp(), contact_grname, contact_grdesc, App.mt.ContactsCollection[i].Recipient_color,App.mt.ContactsCollection[i].AsxValidAnApp, App.mt.ContactsCollection[i].AsxPinAnApp, App.mt.ContactsCollection[i].AsxDriverNr);
                            }
                        }
                        if (boolean)
                        {
                            boolean = false;
                            Refresh();
                            cmbSelectionGroup.SelectedIndex = -1;
                            cmbSelectionGroup.Visibility = Visibility.Hidden;
                            App.mw.lblResponse.Content = "Contacts updated!";
                        }
                        else
                        {
                            App.mw.lblResponse.Content = "(!) Nothing selected";
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logging.Log("Telephonebook btnselection", ex);
            }
        }

        /// <summary>
        /// Opens a conversation for the checked contacts
        /// </summary>
        public void DoSelection()
        {
            // Joins the names of all checked contacts, each followed by a semicolon, so Anna and
            // Bob give "Anna;Bob;". The string goes to App.m.GetSelectionTelephonebook, and the
            // conversation view is opened.
            try
            {
                number = "";
                bool boolean = false;
                for (int i = 0; i < App.mt.ContactsCollection.Count; i++)
                {
                    if (App.mt.ContactsCollection[i].CheckBool)
                    {
                        boolean = true;
                        number = number + App.mt.ContactsCollection[i].Contact_name + ";";
                    }
                }
                if (boolean)
                {
                    boolean = false;
                    App.m.GetSelectionTelephonebook(number, false);
                    App.mw.OpenConv();
                }
                else
                {
                    App.mw.lblResponse.Content = "(!) Nothing selected";
                }
            }
            catch (Exception ex)
            {
                Logging.Log("telephonebook doselection", ex);
            }
        }

        /// <summary>
        /// Returns false when a group has the same name as the combobox text and the same
        /// description as txtGrdesc, both compared ignoring case; "Sales"/"north" matches
        /// "SALES"/"North". It appends to lblError instead of replacing it. After logging an
        /// exception it also returns false.
        /// </summary>
        private bool CheckDoubleGroup()
        {
            try
            {
                foreach (Groups gr in App.mt.GroupsCollection)
                {
                    if (gr.Contact_grname.ToLower() == cmbInput.Text.ToLower() && gr.Contact_grdesc.ToLower() == txtGrdesc.Text.ToLower())
                    {
                        lblError.Content += "(!) Duplicate group found. ";
                        return false;
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                Logging.Log("Telephonebook checkdoublegroup", ex);
            }
            return false;
        }

        /// <summary>
        /// Looks up the group whose id is contact_grid and returns its header text; name "Sales"
        /// with description "North" gives "Sales (North)". This format is used for Contact_header
        /// throughout this control. It also copies the group's name and description into
        /// contact_grname and contact_grdesc. Returns null when no group has that id or after
        /// logging an exception.
        /// </summary>
        private string GetGroupNameDesc()
        {
            try
            {
                foreach (Groups gr in App.mt.GroupsCollection)
                {
                    if (gr.Contact_grid == contact_grid)
                    {
                        contact_grname = gr.Contact_grname;
                        contact_grdesc = gr.Contact_grdesc;
                        return gr.Contact_grname + " (" + gr.Contact_grdesc + ")";
                    }
                }
            }
            catch (Exception ex)
            {
                Logging.Log("Telephonebook getgroupnamedesc", ex);
            }
            return null;
        }

        // Add fields to database locally
        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            Add();
        }

        // Add fields to database locally
        private void Add()
        {
            // Checks the form and then saves through AddEditContact. Each check appends to
            // lblError, so several problems are listed together. boolean ends false if any check
            // failed, and then nothing is saved and the form stays open.
            try
            {
                lblError.Content = "";
                bool boolean = true;
                // The number is passed through XmlTelephonebook.ParseInteger and written back, so
                // the checks below and the saved value use the parsed form.
                txtNumber.Text = XmlTelephonebook.ParseInteger(txtNumber.Text);

                // Error checking
                if (txtName.Text == "" || (txtName.Text == "Name..."))
                {
                    lblError.Content += "No given name. ";
                    txtName.Focus();
                    boolean = false;
                }
                if (txtNumber.Text == "" || (txtNumber.Text == "Number..."))
                {
                    txtNumber.Focus();
                    lblError.Content += "No given number. ";
                    boolean = false;
                }
                // For a new group, CheckDoubleGroup replaces the result so far. This branch runs
                // only when name and number passed, so no earlier failure is overwritten.
                if (isNewGroup && boolean)
                {
                    boolean = CheckDoubleGroup();
                    if (cmbInput.Text == "" || cmbInput.Text == "Groupname...")
                    {
                        lblError.Content += "Enter new groupname.";
                        boolean = false;
                    }
                }
                else
                {
                    // The duplicate scan runs whenever the new-group branch is not taken. For a
                    // new contact whose number already exists, the form switches to editing that
                    // contact, reports the duplicate and does not save. A second press then saves
                    // as an edit.
                    for (int i = 0; i < App.mt.ContactsCollection.Count; i++)
                    {
                        // Check for double entries
                        if (App.mt.ContactsCollection[i].Contact_number == txtNumber.Text && !isEdit)
                        {
                            imgAvatar.Source = App.mt.ContactsCollection[i].Image;
                            txtName.Text = App.mt.ContactsCollection[i].Contact_name;
                            txtNumber.Text = App.mt.ContactsCollection[i].Contact_number;
                            contact_id = App.mt.ContactsCollection[i].Contact_id;
                            contact_grid = App.mt.ContactsCollection[i].Contact_grid;
                            cmbInput.SelectedValue = GetGroupNameDesc();
                            btnAdd.Content = "Edit contact";
                            App.mw.lblResponse.Content = "Duplicate number found!";
                            btnDelete.Visibility = Visibility.Visible;
                            isEdit = true;
                            boolean = false;
                            break;
                        }
                    }
                }
                // The border is reset before AddEditContact, which hides the form and reloads the
                // grid. Reset then clears the fields.
                if (boolean)
                {
                    BrushConverter brushConverter = new BrushConverter();
                    Brush background = (Brush)brushConverter.ConvertFrom("#FFDBAE3A");
                    border1.Background = background;
                    AddEditContact();
                    Reset();
                }
            }
            catch (Exception ex)
            {
                Logging.Log("Telephonebook btnadd", ex);
            }
        }

        // Saving new or editted contact locally
        private void AddEditContact()
        {
            // Settles the group first, then updates or inserts the contact. A new group is
            // registered with Telephone_sync and added to GroupsCollection. With nothing picked,
            // the contact goes to group "0", Uncategorized, which is created locally if missing so
            // GetGroupNameDesc can find it. Otherwise the group fields already hold the group
            // picked in cmbInput_SelectionChanged.
            try
            {
                btnDelete.Visibility = Visibility.Hidden;
                if (isNewGroup) // New group
                {
                    contact_grdesc = txtGrdesc.Text;
                    contact_grname = cmbInput.Text;
                    // contact_grid and last_grid_update were set from TimeStamp when
                    // btnAddGroup_Click switched to new-group mode.
                    Telephone_sync.NewGroup(contact_grid, contact_grname, contact_grdesc, last_grid_update);
                    isNewGroup = false;
                    // The header is built the same way as in GetGroupNameDesc, for example "Sales
                    // (North)", so the new group is listed and matched like existing ones.
                    App.mt.GroupsCollection.Add(new Groups
                    {
                        Contact_grid = contact_grid,
                        Last_grid_update = last_grid_update,
                        Contact_grname = contact_grname,
                        Contact_grdesc = contact_grdesc,
                        Contact_header = contact_grname + " (" + contact_grdesc + ")"
                    });
                }
                else if (cmbInput.SelectedIndex == -1) // None setting -> Uncategorized
                {
                    contact_grid = "0";
                    contact_grname = "Uncategorized";
                    contact_grdesc = "";
                    checkUncategorizedGroup();
                }
                string last_contact_update;
                // One timestamp serves both the local entry and the sync call, so both carry the
                // same update time.
                last_contact_update = TimeStamp();

                if (isEdit)//EDIT
                {
                    // edit records whether any field changed. Only then is Last_contact_update
                    // moved and the change sent to Telephone_sync.
                    bool edit = false;
                    foreach (Contacts contact in App.mt.ContactsCollection)
                    {
                        if (contact.Contact_id == contact_id)
                        {
                            // Logic to update only edited values
                            if (contact.Contact_name != txtName.Text)
                            {
                                contact.Contact_name = txtName.Text;
                                edit = true;
                            }
                            if (contact.Contact_number != txtNumber.Text)
                            {
                                contact.Contact_number = txtNumber.Text;
                                edit = true;
                            }
                            if (contact.Contact_grid != contact_grid)
                            {
                                contact.Contact_grid = contact_grid;
                                edit = true;
                            }
                            // GetGroupNameDesc is called for the comparison and again for the
                            // assignment. Both calls read contact_grid, which was updated just
                            // above.
                            if (contact.Contact_header != GetGroupNameDesc())
                            {
                                contact.Contact_header = GetGroupNameDesc();
                                edit = true;
                            }
                            // Color.ToString gives "#AARRGGBB", so the neutral colour appears as
                            // "#FFEEEEEE". Neither form of the neutral value overwrites a stored
                            // colour.
                            if (contact.Recipient_color != colorPicker1.SelectedColor.ToString())
                            {
                                if (colorPicker1.SelectedColor.ToString() != "#FFEEEEEE" && colorPicker1.SelectedColor.ToString() != "#EEEEEE")
                                {
                                    contact.Recipient_color = colorPicker1.SelectedColor.ToString();
                                    edit = true;
                                }
                            }
                            // This is a reference comparison: an uploaded image or the one shown
                            // in the form counts as a change whenever it is a different object.
                            if (contact.Image != imgAvatar.Source)
                            {
                                contact.Image = imgAvatar.Source;
                                edit = true;
                            }
                            // Asx values are compared only for contacts with Tta "1", and only
                            // when the form was opened with an asxvalid value. Turning validity on
                            // stores the PIN and turning it off clears it. While it stays on, a
                            // different PIN replaces the old one.
                            if (contact.Tta == "1" && !string.IsNullOrWhiteSpace(asxvalid))
                            {
                                if (asxvalid == "1" && contact.AsxValidAnApp != "1")
                                {
                                    contact.AsxValidAnApp = "1";
                                    contact.AsxPinAnApp = asxpin;
                                    edit = true;
                                }
                                if (asxvalid == "0" && contact.AsxValidAnApp == "1")
                                {
                                    contact.AsxValidAnApp = "0";
                                    contact.AsxPinAnApp = "";
                                    edit = true;
                                }
                                if (asxvalid == "1" && contact.AsxValidAnApp == "1" && !contact.AsxPinAnApp.Equals(asxpin))
                                {
                                    contact.AsxPinAnApp = asxpin;
                                    edit = true;
                                }
                                if ((!string.IsNullOrWhiteSpace(asxdrivernr)) && (!asxdrivernr.Equals(contact.AsxDriverNr)))
                                {
                                    edit = true;
                                    contact.AsxDriverNr = asxdrivernr;
                                }
                            }
                            if (edit)
                            {
                                contact.Last_contact_update = last_contact_update;
                            }
                        }
                    }
                    if (edit)
                    {
                        // Sync receives the form values rather than the contact object's, so the
                        // name, number, group and colour shown in the form are what Telephone_sync
                        // stores.
                        Telephone_sync.Update(txtName.Text, txtNumber.Text, contact_id, contact_grid, last_contact_update, contact_grname, contact_grdesc, colorPicker1.SelectedColor.ToString(), asxvalid, asxpin, asxdrivernr);
                        App.m.RefreshConvOnly();
                        App.mw.lblResponse.Content = "Contact edited!";
                    }
                    isEdit = false;
                }
                else // NEW
                {
                    // New contacts are sent with empty Asx values.
                    Telephone_sync.Add(txtName.Text, txtNumber.Text, contact_grid, last_contact_update, contact_id, contact_grname, contact_grdesc, colorPicker1.SelectedColor.ToString(), "", "", "");
                    App.m.RefreshConvOnly();
                    // Hash takes the current FileUpload.Hash, the same static value
                    // btnUpload_Click copies after calling FileUpload.SendFile for a photo picked
                    // before saving.
                    App.mt.ContactsCollection.Add(new Contacts
                    {
                        Contact_id = contact_id,
                        Contact_grid = contact_grid,
                        Last_contact_update = last_contact_update,
                        Contact_name = txtName.Text,
                        Contact_number = txtNumber.Text,
                        Contact_header = GetGroupNameDesc(),
                        Recipient_color = colorPicker1.SelectedColor.ToString(),
                        Image = imgAvatar.Source,
                        Hash= FileUpload.Hash
                    });
                    App.mw.lblResponse.Content = "Contact added!";
                }
                gridContact.Visibility = Visibility.Hidden;
                // Refresh rebinds the grid and rebuilds its view, so the new or edited row is
                // sorted into its group.
                Refresh();
            }
            catch (Exception ex)
            {
                Logging.Log("telephonebook addeditcontact", ex);
            }
        }

        private void checkUncategorizedGroup()
        {
            // Adds the Uncategorized group, with id "0" and header "Uncategorized ()", when no
            // group has that name. The check looks at the name only. The header follows
            // GetGroupNameDesc's format with an empty description.
            bool boolean = false;
            foreach (Groups gr in App.mt.GroupsCollection)
            {
                if (gr.Contact_grname == "Uncategorized")
                {
                    boolean = true;
                    break;
                }
            }
            if (!boolean)
            {
                App.mt.GroupsCollection.Add(new Groups
                {
                    Contact_grid = "0",
                    Contact_grname = "Uncategorized",
                    Contact_grdesc = "",
                    Last_grid_update = TimeStamp(),
                    Contact_header = "Uncategorized ()"
                });
            }
        }

        // Get timestamp
        private static string TimeStamp()
        {
            // Whole seconds since the Unix epoch in UTC; the long cast drops the fraction, so
            // 1000000000.7 seconds gives "1000000000". The value serves as id for contacts, groups
            // and notes and as update time.
            string timestamp = ((long)(DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, 0)).TotalSeconds).ToString();
            return timestamp;
        }

        private void cmbInput_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Maps the picked header back to its group and fills the three group fields. When
                // no header matches, the previous values stay.
                if (cmbInput.SelectedValue != null)
                {
                    foreach (Groups gr in App.mt.GroupsCollection)
                    {
                        if (gr.Contact_header == cmbInput.SelectedValue.ToString())
                        {
                            contact_grid = gr.Contact_grid;
                            contact_grdesc = gr.Contact_grdesc;
                            contact_grname = gr.Contact_grname;
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logging.Log("telephonebook cmbinput selectionchanged", ex);
            }
        }

        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Deletes the contact in contact_id: first the sync record, then the local entry,
                // then its notes. When no contact has that id, FirstOrDefault returns null and the
                // next line throws. The exception is logged and nothing is removed.
                BrushConverter brushConverter = new BrushConverter();
                Brush background = (Brush)brushConverter.ConvertFrom("#FFDBAE3A");
                border1.Background = background;
                userSelection = App.mt.ContactsCollection.FirstOrDefault(c => c.Contact_id == contact_id);
                Telephone_sync.Delete(userSelection.Contact_id);
                App.mt.ContactsCollection.Remove(userSelection);
                // Walking by index with ii-- after a removal keeps the note that slides into the
                // freed slot from being skipped.
                for (int ii = 0; ii < App.mn.NotesCollection.Count; ii++)
                {
                    if (App.mn.NotesCollection[ii].Contact_id == userSelection.Contact_id)
                    {
                        App.mn.NotesCollection.Remove(App.mn.NotesCollection[ii]);
                        ii--;
                    }
                }
                App.mw.lblResponse.Content = "Contact deleted!";
                CollectionViewSource.GetDefaultView(dataGrid1.ItemsSource);
                gridContact.Visibility = Visibility.Hidden;
                btnDelete.Visibility = Visibility.Hidden;
                Refresh();
                App.m.RefreshConvOnly();
            }
            catch (Exception ex)
            {
                Logging.Log("Telephonebook btndelete", ex);
            }
        }

        private void cmbSelection_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Shows the group picker only for "Change group selection to", which is index 2.
                if (cmbSelection.SelectedValue != null)
                {
                    if (cmbSelection.SelectedIndex == 2)
                    {
                        cmbSelectionGroup.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        cmbSelectionGroup.Visibility = Visibility.Hidden;
                    }
                }
            }
            catch (Exception ex)
            {
                Logging.Log("telephonebook cmbselection selectionchanged", ex);
            }
        }

        private void cmbSelectionGroup_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Fills the group fields that btnSelection_Click uses for the change-group action.
                if (cmbSelectionGroup.SelectedValue != null)
                {
                    foreach (Groups gr in App.mt.GroupsCollection)
                    {
                        if (gr.Contact_header == cmbSelectionGroup.SelectedValue.ToString())
                        {
                            contact_grid = gr.Contact_grid;
                            contact_grname = gr.Contact_grname;
                            contact_grdesc = gr.Contact_grdesc;
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logging.Log("telephonebook cmbselectiongroup selectionchanged", ex);
            }
        }

        private void lblClearFilter_LinkClicked(object sender, RoutedEventArgs e)
        {
            try
            {
                // Adds a predicate that accepts every row. Because the last added predicate
                // decides, all rows show again. groupFilter is cleared so later search predicates
                // no longer require a group.
                lblClearFilter.Visibility = Visibility.Hidden;
                view.Filter += delegate (object a)
                {
                    return true;
                };
                lblGroupDesc.Content = "";
                Counter();
                groupFilter = "";
            }
            catch (Exception ex)
            {
                Logging.Log("Telephonebook lblclearfilter", ex);
            }
        }

        private void btnAddGroup_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Switches cmbInput between choosing an existing group and typing a new one. In
                // new-group mode the box becomes editable, and a drop-down height of 0 keeps the
                // list from opening. Text search is turned off so typing does not jump to an
                // existing entry.
                if (!isNewGroup)
                {
                    btnAddGroup.Content = "-";
                    cmbInput.IsEditable = true;
                    cmbInput.Text = "";
                    cmbInput.MaxDropDownHeight = 0;
                    txtGrdesc.Visibility = Visibility.Visible;
                    lblDescr.Visibility = Visibility.Visible;
                    isNewGroup = true;
                    // TimeStamp supplies the new group's id and creation time, and AddEditContact
                    // uses both when the contact is saved.
                    contact_grid = TimeStamp();
                    cmbInput.IsTextSearchEnabled = false;
                    last_grid_update = TimeStamp();
                    cmbInput.Focus();
                }
                else if (isNewGroup)
                {
                    // Back to picking an existing group: the picker settings and isNewGroup are
                    // restored.
                    btnAddGroup.Content = "+";
                    cmbInput.IsEditable = false;
                    cmbInput.MaxDropDownHeight = Double.NaN;
                    txtGrdesc.Visibility = Visibility.Hidden;
                    lblDescr.Visibility = Visibility.Hidden;
                    cmbInput.IsTextSearchEnabled = true;
                    isNewGroup = false;
                    cmbInput.Focus();
                }
            }
            catch (Exception ex)
            {
                Logging.Log("Telephonebook btnaddgroup", ex);
            }
        }

        private void btnEditGroup_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Opens the group panel for renaming. cmbInputGroup is cleared, so
                // btnGroupAdd_Click asks for a pick before acting.
                BrushConverter brushConverter = new BrushConverter();
                Brush background = (Brush)brushConverter.ConvertFrom("#FFDBAE3A");
                border1.Background = background;
                btnGroupAdd.Content = "Edit group";
                gridContact.Visibility = Visibility.Hidden;
                gridGroup.Visibility = Visibility.Visible;
                cmbInputGroup.IsEnabled = true;
                lblErrorGroup.Content = "";
                isDeleteGroup = false;
                cmbInputGroup.SelectedIndex = -1;
                txtGroupDesc.IsEnabled = true;
                txtGroupname.IsEnabled = true;
                txtGroupDesc.Visibility = Visibility.Visible;
                txtGroupname.Visibility = Visibility.Visible;
                lblGrName.Visibility = Visibility.Visible;
                lblGrDesc.Visibility = Visibility.Visible;
                txtGroupDesc.Text = "";
                txtGroupname.Text = "";
            }
            catch (Exception ex)
            {
                Logging.Log("Telephonebook btneditgroup", ex);
            }
        }

        private void btnCancelGroup_Click(object sender, RoutedEventArgs e)
        {
            // Closes the panel without any change.
            gridGroup.Visibility = Visibility.Hidden;
        }

        private void btnGroupAdd_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Runs the panel's action on the group picked in cmbInputGroup, whose handler
                // fills contact_grid. Renaming requires a name and refuses the Uncategorized
                // group, matched by its header "Uncategorized ()". Deleting removes the group in
                // Telephone_sync and then removes its contacts and the group from the local
                // collections.
                lblErrorGroup.Content = "";
                if (cmbInputGroup.SelectedIndex == -1)
                {
                    lblErrorGroup.Content = "(!)No group selected.";
                }
                else if (!isDeleteGroup)
                {
                    // Edit grid
                    if (txtGroupname.Text == "Groupname..." || txtGroupname.Text == "")
                    {
                        lblErrorGroup.Content += "No groupname entered. ";
                        contact_grname = "";
                    }
                    else if (cmbInputGroup.SelectedValue.ToString() == "Uncategorized ()")
                    {
                        lblErrorGroup.Content = "(!)Uncategorized is not used as a group.";
                    }
                    else
                    {
                        // The placeholder "Groupdescription..." counts as an empty description.
                        if (txtGroupDesc.Text == "Groupdescription...")
                        {
                            contact_grdesc = "";
                        }
                        else
                        {
                            contact_grdesc = txtGroupDesc.Text;
                        }
                        contact_grname = txtGroupname.Text;
                        // The header is rebuilt as "name (description)"; renaming to "Sales" with
                        // "South" gives "Sales (South)". Member contacts get the same text, so the
                        // grid grouping and the group filter still match them.
                        foreach (Groups gr in App.mt.GroupsCollection)
                        {
                            if (gr.Contact_grid == contact_grid)
                            {
                                gr.Contact_grdesc = contact_grdesc;
                                gr.Contact_grname = contact_grname;
                                gr.Contact_header = contact_grname + " (" + contact_grdesc + ")";
                            }
                        }
                        foreach (Contacts contact in App.mt.ContactsCollection)
                        {
                            if (contact.Contact_grid == contact_grid)
                            {
                                contact.Contact_header = contact_grname + " (" + contact_grdesc + ")";
                            }
                        }
                        // The rename reaches Telephone_sync only after both local collections are
                        // updated.
                        Telephone_sync.EditGroup(contact_grid, contact_grname, contact_grdesc);
                        App.mw.lblResponse.Content = "Group updated!";
                        Refresh();
                        gridGroup.Visibility = Visibility.Hidden;
                    }
                }
                else // Delete group
                {
                    Telephone_sync.DeleteGroup(contact_grid);
                    App.mw.lblResponse.Content = "Group deleted!";
                    // Delete all contacts assigned with this group
                    bool boolean = false;
                    // Changing a collection inside foreach invalidates its enumerator. So each
                    // pass removes one matching contact, breaks out, and starts again, and the
                    // loop ends after a pass that finds none.
                    do
                    {
                        boolean = false;
                        foreach (Contacts contact in App.mt.ContactsCollection)
                        {
                            if (contact.Contact_grid == contact_grid)
                            {
                                App.mt.ContactsCollection.Remove(contact);
                                boolean = true;
                                break;
                            }
                        }
                    } while (boolean);
                    // The group itself is removed the same way, stopping at the first match.
                    foreach (Groups gr in App.mt.GroupsCollection)
                    {
                        if (gr.Contact_grid == contact_grid)
                        {
                            App.mt.GroupsCollection.Remove(gr);
                            break;
                        }
                    }
                    Refresh();
                    gridGroup.Visibility = Visibility.Hidden;
                }
            }
            catch (Exception ex)
            {
                Logging.Log("Telephonebook btngroupadd", ex);
            }
        }

        private void btnDeleteGroup_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Opens the group panel for deleting. The name and description fields are disabled
                // and hidden because only the pick matters.
                BrushConverter brushConverter = new BrushConverter();
                Brush background = (Brush)brushConverter.ConvertFrom("#FFDBAE3A");
                border1.Background = background;
                btnGroupAdd.Content = "Delete group";
                txtGroupDesc.IsEnabled = false;
                txtGroupname.IsEnabled = false;
                lblErrorGroup.Content = "";
                gridContact.Visibility = Visibility.Hidden;
                gridGroup.Visibility = Visibility.Visible;
                isDeleteGroup = true;
                txtGroupDesc.Text = "";
                txtGroupname.Text = "";
                txtGroupDesc.Visibility = Visibility.Hidden;
                txtGroupname.Visibility = Visibility.Hidden;
                lblGrDesc.Visibility = Visibility.Hidden;
                lblGrName.Visibility = Visibility.Hidden;
            }
            catch (Exception ex)
            {
                Logging.Log("Telephonebook btndeletegroup", ex);
            }
        }

        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                // The header checkbox marks every contact in the collection, including rows hidden
                // by the current filter, so a selection action also applies to them. Items.Refresh
                // redraws the rows with the new values.
                foreach (Contacts contact in App.mt.ContactsCollection)
                {
                    contact.CheckBool = true;
                }
                dataGrid1.Items.Refresh();
            }
            catch (Exception ex)
            {
                Logging.Log("Telephonebook checkbox_checked", ex);
            }
        }
        private void CheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            try
            {
                // Clears the mark on every contact, visible or filtered out.
                foreach (Contacts contact in App.mt.ContactsCollection)
                {
                    contact.CheckBool = false;
                }
                dataGrid1.Items.Refresh();
            }
            catch (Exception ex)
            {
                Logging.Log("Telephonebook checkbox_unchecked", ex);
            }
        }

        private void cmbInputGroup_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Fills the group fields that btnGroupAdd_Click acts on.
                if (cmbInputGroup.SelectedValue != null)
                {
                    foreach (Groups gr in App.mt.GroupsCollection)
                    {
                        if (gr.Contact_header == cmbInputGroup.SelectedValue.ToString())
                        {
                            contact_grid = gr.Contact_grid;
                            contact_grname = gr.Contact_grname;
                            contact_grdesc = gr.Contact_grdesc;
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logging.Log("telephonebook cmbinputgroup selectionchanged", ex);
            }
        }

        private void cmbSearch_TextChanged(object sender, TextChangedEventArgs e)
        {            
        }

        private void txtSearch_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Replaces the grid filter on each keystroke. Non-blank text keeps rows whose name
            // contains it, ignoring case, so "an" keeps "Anna" and "Johan". When a group is
            // chosen, the row's header must also equal groupFilter. Empty text keeps only the
            // group restriction, or every row when there is none.
            TextBox txt = (TextBox)sender;
            try
            {
                if (txt != null)
                {
                    if (!string.IsNullOrWhiteSpace(txt.Text))
                    {
                        // The predicate reads txt.Text and groupFilter when it runs, so each
                        // refresh of the view uses their current values.
                        view.Filter += delegate (object a)
                        {
                            Contacts ct = (Contacts)a;
                            if(ct != null)
                            {
                                if(!string.IsNullOrWhiteSpace(ct.Contact_name) && ct.Contact_name.ToLower().Contains(txt.Text.ToLower()))
                                {
                                    if (!string.IsNullOrWhiteSpace(groupFilter))
                                    {
                                        if (!string.IsNullOrWhiteSpace(ct.Contact_header) && groupFilter.Equals(ct.Contact_header))
                                        {
                                            return true;
                                        }
                                    }
                                    else
                                    {
                                        return true;
                                    }
                                }
                            }
                            return false;
                        };
                    }
                    else if (txt.Text == "" || txt.Text == null)
                    {
                        view.Filter += delegate (object a)
                        {
                            if (!string.IsNullOrWhiteSpace(groupFilter))
                            {
                                Contacts ct = (Contacts)a;
                                if (ct != null && !string.IsNullOrWhiteSpace(ct.Contact_header) && ct.Contact_header.Equals(groupFilter))
                                {
                                    return true;
                                }
                            }
                            else
                            {
                                return true;
                            }
                            return false;
                        };
                    }
                }
            }
            catch (Exception ex)
            {
                Logging.Log("Telephonebook txtsearch changed", ex);
            }
        }

        private void btnAddNote_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Notes can be added only to an existing contact, which isEdit marks. The note id
                // comes from TimeStamp. The note is stored locally with Note_isSynced true and
                // passed to Telephone_sync.AddNote, and then the count label and the notes grid
                // are refreshed.
                if (isEdit)
                {
                    if (txtNotes.Text != "")
                    {
                        string note_id;
                        note_id = TimeStamp();
                        App.mn.NotesCollection.Add(new Notes { Note_id = note_id, Contact_id = contact_id, Note_msg = txtNotes.Text, Note_isSynced = true });
                        Telephone_sync.AddNote(note_id, contact_id, txtNotes.Text);
                        Telephone_sync.SyncCount();
                        CountSyncItems();
                        RefreshNotes();
                        txtNotes.Text = "";
                    }
                    else
                    {
                        App.mw.lblResponse.Content = "(!) No given note.";
                    }
                }
                else
                {
                    App.mw.lblResponse.Content = "(!) Can't add note to a new contact.";
                }
            }
            catch (Exception ex)
            {
                Logging.Log("Telephonebook btnaddnote", ex);
            }
        }

        private void MenuItem_Click_1(object sender, RoutedEventArgs e)
        {
            try
            {
                // Deletes the selected note, matched by both note id and contact id. The loop
                // breaks right after the removal because the collection changed inside foreach.
                Notes currentCell = dataGridNotes.SelectedValue as Notes;
                if (currentCell != null)
                {
                    foreach (Notes contact in App.mn.NotesCollection)
                    {
                        if (currentCell.Note_id == contact.Note_id && currentCell.Contact_id == contact.Contact_id)
                        {
                            Telephone_sync.DeleteNote(contact.Contact_id, contact.Note_id);
                            App.mn.NotesCollection.Remove(contact);
                            break;
                        }
                    }
                    // The sync count label and the notes grid are refreshed after the loop,
                    // whether or not a match was found.
                    Telephone_sync.SyncCount();
                    CountSyncItems();
                    RefreshNotes();
                    App.m.RefreshConvOnly();
                }
            }
            catch (Exception ex)
            {
                Logging.Log("Telephonebook btndeletnote", ex);
            }
        }

        private void txtNotes_GotFocus(object sender, RoutedEventArgs e)
        {
            // IsDefault makes Enter in the notes box press the add-note button.
            btnAddNote.IsDefault = true;
        }

        private void UserControl_Loaded_1(object sender, RoutedEventArgs e)
        {
            // Keyboard focus starts in the search box when the control loads.
            txtSearch.Focus();
        }

        private void DataGrid1_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        private void MenuItem_fullConv(object sender, RoutedEventArgs e)
        {
            try
            {
                // Works on exactly one selected row: it filters the main conversation list by that
                // contact's number and opens it. A selection of several rows is refused with a
                // message.
                if (dataGrid1.SelectedIndex != -1)
                {
                    if (dataGrid1.SelectedItems.Count > 1)
                    {
                        App.mw.lblResponse.Content = "(!) Not allowed with multiple selections.";
                    }
                    else
                    {
                        App.mw.lblResponse.Content = "...";
                        Contacts contact;
                        contact = (Contacts)dataGrid1.SelectedItem;
                        App.m.FilterConv(contact.Contact_number);
                        App.mw.OpenConv();
                    }
                }
            }
            catch (Exception ex)
            {
                Logging.Log("telephonebook fullconv", ex);
            }
        }

        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Copies the selected rows one per line as "name - number". TrimEnd drops only the
                // final line break, so two rows give "Anna - 123", a newline, then "Bob - 456".
                if (dataGrid1.SelectedIndex != -1)
                {
                    App.mw.lblResponse.Content = "...";
                    string copytxt = "";
                    foreach (Contacts contact in dataGrid1.SelectedItems)
                    {
                        copytxt = copytxt + contact.Contact_name + " - " + contact.Contact_number + Environment.NewLine;
                    }
                    System.Windows.Clipboard.SetText(copytxt.TrimEnd('\r', '\n'));
                }
            }
            catch (Exception ex)
            {
                Logging.Log("telephonebook copyclipboard", ex);
            }
        }

        private void btnMap_Click(object sender, RoutedEventArgs e)
        {
            // Reads the button's Tag and the Tag of the "imageMap" image in its template and
            // passes both to a topmost WebBrowser1 window. ShowDialog blocks until that window
            // closes.
            System.Windows.Controls.Button btn = (System.Windows.Controls.Button)sender;
            System.Windows.Controls.Image imgMap = (System.Windows.Controls.Image)btn.Template.FindName("imageMap", btn);
            WebBrowser1 map = new WebBrowser1(btn.Tag.ToString(), imgMap.Tag.ToString());
            map.Topmost = true;
            map.ShowDialog();
        }

        private void btnUpload_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Lets the user pick a photo and uploads it for the contact in the form.
                Microsoft.Win32.OpenFileDialog openFileDialog = new Microsoft.Win32.OpenFileDialog();
                openFileDialog.DefaultExt = ".jpg";
                openFileDialog.Filter = "JPG Files (*.jpg)|*.jpg|PNG Files (*.png)|*.png|JPEG Files (*.jpeg)|*.jpeg|GIF Files (*.gif)|*.gif";
                bool showDialog = openFileDialog.ShowDialog() == true;
                if (showDialog)
                {
                    string filePath = openFileDialog.FileName;
                    // A number is needed because FileUpload.SendFile receives it together with the
                    // file.
                    if (txtNumber.Text != null && txtNumber.Text != "")
                    {
                        string number = XmlTelephonebook.ParseInteger(txtNumber.Text);
                        // A contact already in the collection sends its stored Hash; an unsaved
                        // contact sends an empty string.
                        Contacts contact = App.mt.ContactsCollection.Where(f => f.Contact_id == contact_id).FirstOrDefault();
                        string hash = "";
                        if (contact != null)
                            hash = contact.Hash;
                        ImageSource image = FileUpload.SendFile(filePath, number, hash);

                        // When SendFile returns null, the avatar and the contacts are left
                        // unchanged.
                        if(image != null)
                        {
                            // For an existing contact, every entry with this id or this number
                            // gets the new hash and image, so duplicates of the number show the
                            // same photo. For a contact not yet saved, only the form's avatar
                            // changes, and AddEditContact later copies FileUpload.Hash into the
                            // new entry.
                            List<Contacts> contactWithTempHash = App.mt.ContactsCollection.Where(f => f.Contact_id == contact_id || f.Contact_number == number).ToList();
                            if(contact_id != null)
                                if(contact != null)
                                {
                                    //Contact already exists
                                    //Update photo
                                    foreach(Contacts c in contactWithTempHash)
                                    {
                                        c.Hash = FileUpload.Hash;
                                        c.Image = image;
                                    }
                                    
                                }

                                
                            imgAvatar.Source = image;
                            App.m.Refresh(false);
                        }
                    }
                    else
                    {
                        MessageBox.Show("(!) Contact phone number must be entered first.");
                    }
                }
            }
            catch (Exception ex)
            {
                Logging.Log("tele btnupload", ex);
            }
        }

        private void btnClearFilter_Click(object sender, RoutedEventArgs e)
        {
            // Emptying the search box fires txtSearch_TextChanged, which leaves only the group
            // restriction.
            txtSearch.Text = "";
        }

        private void cmbSearch_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            
        }
    }
}
