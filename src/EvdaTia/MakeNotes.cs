/*
 * Holds an observable collection of Notes and a contact id that MakeNotesStart sets; the class
 * itself never adds to the collection, so NotesCollection stays empty unless callers fill it.
 */
using System.Collections.ObjectModel;
using System.Windows;

namespace EvdaTia
{
    public class MakeNotes
    {
        private ObservableCollection<Notes> notes = new ObservableCollection<Notes>();
        private string contact_id;

        public void MakeNotesStart(string contact_id)
        {
            // Only stores the id and leaves the collection unchanged.
            this.contact_id = contact_id;
        }

        public ObservableCollection<Notes> NotesCollection
        {
            get {return notes;}
        }
    }

    public class Notes
    {
        public string Note_id { get; set; }
        public string Note_msg { get; set; }
        public string Contact_id { get; set; }
        public bool Note_isSynced { get; set; }
    }
}
