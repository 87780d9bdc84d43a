/*
 * Holds one message row as string properties for display, plus an image. Its only computed member,
 * Contact_notes, rebuilds its text on every read by joining the notes in App.mn.NotesCollection
 * whose Contact_id matches this row's Contact_id.
 */
using System.Windows.Media;

namespace EvdaTia
{
    public class Conversation
    {
        /// <summary>
        /// Separator flag used by GetNotes on this instance. It is true until the first match, so
        /// no leading newline is written, and it is set back to true before GetNotes returns.
        /// </summary>
        private bool firstNote = true;
        public string Msgid { get; set; }
        public string Readen { get; set; }
        public string Replied { get; set; }
        public string Recipient { get; set; }
        public string Name { get; set; }
        public string Number { get; set; }
        public string Grname { get; set; }
        public string Recipient_color { get; set; }
        public string Timestamp { get; set; }
        public string DateTime { get; set; }
        public string Timestamp_color { get; set; }
        public string Message { get; set; }
        public string Contact_id { get; set; }
        public string Contact_grid { get; set; }
        public string SmsType { get; set; }

        public string Contact_notes
        {
            get
            {
                return GetNotes(Contact_id);
            }
        }

        public string KeyWord { get; set; }

        /// <summary>
        /// Matches by exact string equality and returns an empty string when nothing matches.
        /// Example: notes "a" then "b" for the id give "a", a newline, then "b".
        /// </summary>
        public string GetNotes(string contactid)
        {
            var notestext = "";
            foreach (var collection in App.mn.NotesCollection)
            {
                if (collection.Contact_id == contactid)
                {
                    if (!firstNote)
                    {
                        notestext += System.Environment.NewLine;
                    }
                    notestext += collection.Note_msg;
                    firstNote = false;
                }
            }
            firstNote = true;
            return notestext;
        }

        public string Imei { get; set; }
        public string Tta { get; set; }

        public ImageSource Image { get; set; }
        public string Hash { get; set; }
        public string LastAddress { get; set; }
        public string AsxValidAnApp { get; set; }
        public string AsxPinAnApp { get; set; }
        public string AsxDriverNr { get; set; }
    }
}
