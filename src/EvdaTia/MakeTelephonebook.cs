/*
 * Loads the phonebook XML file into observable collections of groups and contacts, asking the
 * gateway for it first when no local file exists, and writes the collections back to that file.
 * Construction runs makeConnection only if the file is missing, then Bind reads groups before
 * contacts, because each contact takes its header from its group. Images and notes are loaded
 * after the lists, each in its own try; notes go into the shared App.mn collection on the
 * dispatcher thread. MakeXml writes groups, contacts and App.mn's notes with the element names
 * Bind reads, so a saved file loads again the same way.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Xml;

namespace EvdaTia
{
    public class Contacts
    {
        public string Contact_id { get; set; }
        public string Contact_grid { get; set; }
        public string Contact_name { get; set; }
        public string Contact_number { get; set; }
        /// <summary>
        /// Derived in Bind from the contact's group; MakeXml doesn't write it, so it is rebuilt on
        /// every load.
        /// </summary>
        public string Contact_header { get; set; }
        /// <summary>
        /// Bind puts "#EEEEEE" in when the stored color is empty, and MakeXml then saves that
        /// value.
        /// </summary>
        public string Recipient_color { get; set; }
        /// <summary>
        /// Filled by LoadImages from Hash after the lists are built; not saved to the file.
        /// </summary>
        public ImageSource Image { get; set; }
        public string Hash { get; set; }
        public string Tta { get; set; }
        public string Imei { get; set; }
        public string AsxValidAnApp { get; set; }
        public string AsxPinAnApp { get; set; }
        public string AsxDriverNr { get; set; }
        public string Last_contact_update { get; set; }
        /// <summary>
        /// Neither read nor written by this class.
        /// </summary>
        public bool CheckBool { get; set; }
    }

    public class Groups
    {
        public string Contact_grid { get; set; }
        public string Contact_grname { get; set; }
        public string Contact_grdesc { get; set; }
        /// <summary>
        /// Name then description in parentheses, e.g. name "Drivers" and description "North" give
        /// "Drivers (North)"; built in Bind, not saved.
        /// </summary>
        public string Contact_header { get; set; }
        public string Last_grid_update { get; set; }
    }

    public class MakeTelephonebook
    {
        /// <summary>
        /// Static, so the bootStart of the most recent constructor is what makeConnection passes to
        /// MyWebRequest, for every instance.
        /// </summary>
        static private bool boot = true;
        private XmlDocument doc;
        /// <summary>
        /// Bind only appends, so each instance loads once into its empty collections; a later
        /// makeConnection call rewrites the file without reloading these.
        /// </summary>
        private ObservableCollection<Contacts> contacts = new ObservableCollection<Contacts>();
        private ObservableCollection<Groups> groups = new ObservableCollection<Groups>();

        public MakeTelephonebook(bool bootStart)
        {
            try
            {
                boot = bootStart;
                doc = new XmlDocument();

                // An existing file is used as it is; if the download doesn't save a file, Bind
                // finds none and returns with empty lists.
                if (!File.Exists(Settings.FileNameTelephonebook))
                {
                    makeConnection();
                }
                Bind();
            }
            catch (Exception e)
            {
                Logging.Log("maketelephonebook start", e);
            }
        }

        public void makeConnection()
        {
            MyWebRequest request = new MyWebRequest(boot, true, true, Settings.SyncTelephonebook, "&action=download_phonebook");
            XmlNode resultcode = request.GetDoc.SelectSingleNode("response/status/resultcode");

            // Only result code "10" saves the reply; otherwise the file is left as it was.
            if (resultcode != null && resultcode.InnerText == "10")
            {
                // Save needs the folder to exist; CreateDirectory also makes any missing parent
                // folders.
                if (!Directory.Exists(Settings.Folder))
                {
                    Directory.CreateDirectory(Settings.Folder);
                }
                request.GetDoc.Save(Settings.FileNameTelephonebook);
            }
        }

        public ObservableCollection<Contacts> ContactsCollection
        {
            get { return contacts; }
        }

        public ObservableCollection<Groups> GroupsCollection
        {
            get { return groups; }
        }

        private void Bind()
        {
            if (!File.Exists(Settings.FileNameTelephonebook))
            {
                return;
            }
            // A malformed file throws here, before anything is added, and the constructor's catch
            // logs it, leaving both lists empty.
            doc.Load(Settings.FileNameTelephonebook);

            // Groups are read first so the contact loop can look them up; GetElementsByTagName
            // finds the elements at any depth in the document.
            foreach (XmlNode group in doc.GetElementsByTagName("group"))
            {
                groups.Add(new Groups
                {
                    Contact_grid = MyWebRequest.Read(group, "contact_grid"),
                    Contact_grname = MyWebRequest.Read(group, "contact_grname"),
                    Contact_grdesc = MyWebRequest.Read(group, "contact_grdesc"),
                    Contact_header = MyWebRequest.Read(group, "contact_grname") + " (" + MyWebRequest.Read(group, "contact_grdesc") + ")",
                    Last_grid_update = MyWebRequest.Read(group, "last_grid_update")
                });
            }

            foreach (XmlNode contact in doc.GetElementsByTagName("contact"))
            {
                // The first group with the same Contact_grid wins; a contact with no match gets
                // the header "Uncategorized ()".
                Groups group = groups.FirstOrDefault(g => g.Contact_grid == MyWebRequest.Read(contact, "contact_grid"));
                contacts.Add(new Contacts
                {
                    Contact_id = MyWebRequest.Read(contact, "contact_id"),
                    Contact_grid = MyWebRequest.Read(contact, "contact_grid"),
                    Contact_name = MyWebRequest.Read(contact, "contact_name"),
                    Contact_number = MyWebRequest.Read(contact, "contact_number"),
                    Contact_header = group == null ? "Uncategorized ()" : group.Contact_header,
                    Recipient_color = MyWebRequest.Read(contact, "recipient_color") == "" ? "#EEEEEE" : MyWebRequest.Read(contact, "recipient_color"),
                    Hash = MyWebRequest.Read(contact, "hash"),
                    Tta = MyWebRequest.Read(contact, "tta"),
                    Imei = MyWebRequest.Read(contact, "imei"),
                    AsxValidAnApp = MyWebRequest.Read(contact, "asxvalidanapp"),
                    AsxPinAnApp = MyWebRequest.Read(contact, "asxpinanapp"),
                    AsxDriverNr = MyWebRequest.Read(contact, "drivernranapp"),
                    Last_contact_update = MyWebRequest.Read(contact, "last_contact_update")
                });
            }

            // the images and the notes are WPF and App state: kept apart so the phonebook itself always loads
            try
            {
                LoadImages();
            }
            catch (Exception e)
            {
                Logging.Log("maketelephonebook images", e);
            }
            try
            {
                AddNotes(doc.GetElementsByTagName("note"));
            }
            catch (Exception e)
            {
                Logging.Log("maketelephonebook notes", e);
            }
        }

        private void LoadImages()
        {
            ImageConverter imageConverter = new ImageConverter();
            foreach (Contacts contact in contacts)
            {
                contact.Image = imageConverter.GetImage(contact.Hash);
            }
        }

        // the phonebook is made by workers, the notes grid shows App.mn: it is changed on the program's own thread
        private static void AddNotes(XmlNodeList notes)
        {
            // Invoke waits for the dispatcher to run the loop, so the notes are in App.mn before
            // Bind returns.
            Application.Current.Dispatcher.Invoke(() =>
            {
                foreach (XmlNode note in notes)
                {
                    string note_id = MyWebRequest.Read(note, "note_id");
                    string contact_id = MyWebRequest.Read(note, "contact_id");
                    // A note is skipped when App.mn already holds the same note_id and contact_id
                    // pair, so loading the phonebook again doesn't duplicate notes.
                    if (!App.mn.NotesCollection.Any(n => n.Note_id == note_id && n.Contact_id == contact_id))
                    {
                        // Notes from the file come in marked synced; MakeXml doesn't store
                        // Note_isSynced, so any note written and read back is marked synced.
                        App.mn.NotesCollection.Add(new Notes { Note_id = note_id, Contact_id = contact_id, Note_msg = HtmlSwitch.CheckString(MyWebRequest.Read(note, "note_desc")), Note_isSynced = true });
                    }
                }
            });
        }

        public void MakeXml()
        {
            try
            {
                // XmlWriter.Create replaces the file's contents; the using block disposes the
                // writer even when a write throws, and the outer catch logs the exception instead
                // of passing it on.
                using (XmlWriter writer = XmlWriter.Create(Settings.FileNameTelephonebook))
                {
                    writer.WriteStartDocument();
                    // The root is "response", as in the gateway's reply, and groups are written
                    // before contacts, the order Bind reads them in.
                    writer.WriteStartElement("response");

                    foreach (Groups group in groups)
                    {
                        writer.WriteStartElement("group");
                        writer.WriteElementString("contact_grid", group.Contact_grid);
                        writer.WriteElementString("contact_grname", group.Contact_grname);
                        writer.WriteElementString("contact_grdesc", group.Contact_grdesc);
                        writer.WriteElementString("last_grid_update", group.Last_grid_update);
                        writer.WriteEndElement();
                    }

                    foreach (Contacts contact in contacts)
                    {
                        // Header, image and CheckBool are not written; Bind derives or loads them
                        // again.
                        writer.WriteStartElement("contact");
                        writer.WriteElementString("contact_id", contact.Contact_id);
                        writer.WriteElementString("contact_grid", contact.Contact_grid);
                        writer.WriteElementString("contact_name", contact.Contact_name);
                        writer.WriteElementString("contact_number", contact.Contact_number);
                        writer.WriteElementString("recipient_color", contact.Recipient_color);
                        writer.WriteElementString("hash", contact.Hash);
                        writer.WriteElementString("tta", contact.Tta);
                        writer.WriteElementString("imei", contact.Imei);
                        writer.WriteElementString("asxvalidanapp", contact.AsxValidAnApp);
                        writer.WriteElementString("asxpinanapp", contact.AsxPinAnApp);
                        writer.WriteElementString("drivernranapp", contact.AsxDriverNr);
                        writer.WriteElementString("last_contact_update", contact.Last_contact_update);
                        writer.WriteEndElement();
                    }

                    // Notes have their own try, so a failure there still lets the document be
                    // closed and the groups and contacts kept.
                    try
                    {
                        WriteNotes(writer);
                    }
                    catch (Exception e)
                    {
                        Logging.Log("maketelephonebook makexml notes", e);
                    }

                    writer.WriteEndElement();
                    writer.WriteEndDocument();
                    writer.Flush();
                    writer.Close();
                }
            }
            catch (Exception e)
            {
                Logging.Log("maketelephonebook makexml", e);
            }
        }

        private static void WriteNotes(XmlWriter writer)
        {
            // Writes every note in App.mn, whichever contact it belongs to.
            foreach (Notes note in App.mn.NotesCollection)
            {
                writer.WriteStartElement("note");
                writer.WriteElementString("note_id", note.Note_id);
                writer.WriteElementString("contact_id", note.Contact_id);
                writer.WriteElementString("note_desc", note.Note_msg);
                writer.WriteEndElement();
            }
        }
    }
}
