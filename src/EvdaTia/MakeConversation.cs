/*
 * Fetches the conversation list from the gateway with a logged-in POST and turns each conversation
 * element into a Conversation. It then joins phonebook data from App.mt to set the display label,
 * group, colour and picture. Pending changes in the sync queue override the label and colour.
 * Errors are logged only when the last request did not fail, and whatever was added before an
 * error stays in the collection. Send posts one message to a list of numbers.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Web;
using System.Xml;

namespace EvdaTia
{
    public class MakeConversation
    {
        /// <summary>
        /// The parsed answer. MyWebRequest.GetDoc gives an empty document when the response is
        /// empty or not XML, so Bind then finds no conversations.
        /// </summary>
        public XmlDocument doc { get; set; }
        private ObservableCollection<Conversation> conversations = new ObservableCollection<Conversation>();
        /// <summary>
        /// The number filter exactly as passed in. It is exposed through Number so callers can tell
        /// which list this is.
        /// </summary>
        private string number;

        // the conversations from the gateway, narrowed to a search text and a number when they are not empty
        public MakeConversation(bool boot, string search, string number)
        {
            this.number = number;
            try
            {
                // MyWebRequest appends this query after the username and password, so it must
                // start with "&". An empty search and number are still sent, as
                // "&search=&number=".
                MyWebRequest request = new MyWebRequest(boot, true, true, Settings.Conversation, "&search=" + HttpUtility.UrlEncode(search) + "&number=" + HttpUtility.UrlEncode(number));
                doc = request.GetDoc;
                Bind();
                Join(LoadedPhonebook());
            }
            catch (Exception e)
            {
                // MyWebRequest swallows its own network errors and sets ConnectionProblem, so an
                // exception here comes from Bind or Join. It is not logged while the last request
                // is marked as failed.
                if (!Settings.ConnectionProblem)
                    Logging.Log("makeconversation", e);
            }
        }

        public ObservableCollection<Conversation> ConversationCollection
        {
            get { return conversations; }
        }

        public string Number
        {
            get { return number; }
        }

        /// <summary>
        /// App.mt may still be null if the phonebook is not loaded. Join and JoinImages both accept
        /// null and then treat every number as unknown.
        /// </summary>
        private static MakeTelephonebook LoadedPhonebook()
        {
            return App.mt;
        }

        private void Bind()
        {
            // Tags are matched at any depth, and a missing field reads as "". Only readen "0"
            // colours the timestamp red; a missing readen gives "" and so black.
            foreach (XmlNode sms in doc.GetElementsByTagName("conversation"))
            {
                conversations.Add(new Conversation
                {
                    Msgid = MyWebRequest.Read(sms, "msgid"),
                    Readen = MyWebRequest.Read(sms, "readen"),
                    Replied = MyWebRequest.Read(sms, "replied"),
                    Number = MyWebRequest.Read(sms, "number"),
                    Timestamp = MyWebRequest.Read(sms, "timestamp"),
                    DateTime = MyWebRequest.Read(sms, "datetime"),
                    Timestamp_color = MyWebRequest.Read(sms, "readen") == "0" ? "Red" : "Black",
                    Message = HtmlSwitch.CheckString(MyWebRequest.Read(sms, "message")),
                    SmsType = MyWebRequest.Read(sms, "smstype"),
                    KeyWord = MyWebRequest.Read(sms, "keyword"),
                    Imei = MyWebRequest.Read(sms, "imei"),
                    Tta = MyWebRequest.Read(sms, "tta"),
                    Hash = MyWebRequest.Read(sms, "hash"),
                    LastAddress = MyWebRequest.Read(sms, "lastaddress"),
                    AsxValidAnApp = MyWebRequest.Read(sms, "asxvalidanapp"),
                    AsxPinAnApp = MyWebRequest.Read(sms, "asxpinanapp"),
                    AsxDriverNr = MyWebRequest.Read(sms, "drivernranapp")
                });
            }
        }

        // Puts the phonebook's name, group and colour to each number; a number in no contact shows as the number
        public void Join(MakeTelephonebook phonebook)
        {
            // Read once per Join. Telephone_sync.CheckEntry is only consulted when the syncer
            // holds pending items.
            bool queued = Telephone_sync.SyncerCount > 0;
            foreach (Conversation conversation in conversations)
            {
                // Numbers are matched by exact string equality, so the phonebook and the gateway
                // must write numbers the same way. With duplicate contacts, the first in the
                // collection wins.
                Contacts contact = phonebook == null ? null : phonebook.ContactsCollection.FirstOrDefault(c => c.Contact_number == conversation.Number);
                if (contact == null)
                {
                    conversation.Name = "";
                    conversation.Grname = "";
                    conversation.Contact_id = "";
                    conversation.Contact_grid = "";
                    conversation.Recipient_color = "#EEEEEE";
                    conversation.Recipient = conversation.Number;
                    continue;
                }

                Groups group = phonebook.GroupsCollection.FirstOrDefault(g => g.Contact_grid == contact.Contact_grid);
                conversation.Name = contact.Contact_name;
                // Example: contact "Ann" whose Contact_grid has no group gives Recipient "Ann -
                // Uncategorized <+3161234>". With group "Work" it gives "Ann - Work <+3161234>".
                conversation.Grname = group == null ? "Uncategorized" : group.Contact_grname;
                conversation.Contact_id = contact.Contact_id;
                conversation.Contact_grid = contact.Contact_grid;
                conversation.Recipient_color = contact.Recipient_color;
                conversation.Recipient = conversation.Name + " - " + conversation.Grname + " <+" + conversation.Number + ">";

                // a change still queued in the syncer file
                Conversation entry = queued ? Telephone_sync.CheckEntry(conversation.Number, null, contact.Contact_grid) : null;
                // A queued entry replaces only the label and colour. Name, Grname and the ids keep
                // the phonebook's values.
                if (entry != null)
                {
                    conversation.Recipient = entry.Recipient;
                    conversation.Recipient_color = entry.Recipient_color;
                }
            }

            // Picture errors are caught on their own, so the names already joined above are kept
            // even when images fail.
            try
            {
                JoinImages(phonebook);
            }
            catch (Exception e)
            {
                Logging.Log("makeconversation images", e);
            }
        }

        private void JoinImages(MakeTelephonebook phonebook)
        {
            ImageConverter imageConverter = new ImageConverter();
            foreach (Conversation conversation in conversations)
            {
                // Matches on the Contact_id that Join just set. Contacts without a picture, and
                // unknown numbers, get ImageConverter.GetImage of the conversation's Hash.
                Contacts contact = phonebook == null ? null : phonebook.ContactsCollection.FirstOrDefault(c => c.Contact_id == conversation.Contact_id);
                conversation.Image = contact != null && contact.Image != null ? contact.Image : imageConverter.GetImage(conversation.Hash);
            }
        }

        // Sends the message to the numbers (comma separated) from the originator
        public static XmlDocument Send(string numbers, string message)
        {
            // MyWebRequest catches network errors and GetDoc catches parse errors. A failed send
            // therefore returns an empty document instead of throwing.
            MyWebRequest request = new MyWebRequest(false, true, true, Settings.Send, "&originator=" + HttpUtility.UrlEncode(Settings.Origin) + "&recipients=" + HttpUtility.UrlEncode(numbers) + "&message=" + HttpUtility.UrlEncode(message));
            return request.GetDoc;
        }
    }
}
