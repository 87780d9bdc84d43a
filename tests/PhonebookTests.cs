/*
 * Checks the phonebook download and its local file, then the rules by which Telephone_sync keeps
 * its queue of pending actions in doc. A change to an item still queued as an add is folded into
 * that add, or cancels it. Deletes of items that came from the server are queued while other
 * changes are pending. The tests read the queue through SyncerCount and the /syncer/action nodes.
 */
using System.IO;
using System.Linq;
using System.Xml;
using EvdaTia;
using Xunit;

namespace EvdaTia.Tests
{
    public class PhonebookTests : GatewayTest
    {
        /// <summary>
        /// The tests call this again after each change instead of keeping an earlier list.
        /// </summary>
        private static XmlNodeList Queued()
        {
            return Telephone_sync.doc.SelectNodes("/syncer/action");
        }

        [Fact]
        public void PhonebookIsDownloadedThenKeptInItsFile()
        {
            MakeTelephonebook phonebook = new MakeTelephonebook(true);

            Assert.True(File.Exists(Settings.FileNameTelephonebook));
            // Groups are expected in this order, each header being the name with the description
            // in brackets, which is empty for the first group.
            Assert.Equal(new[] { "Uncategorized ()", "Drivers (Delivery drivers)", "Office (Head office staff)" }, phonebook.GroupsCollection.Select(g => g.Contact_header));
            Contacts jan = phonebook.ContactsCollection.Single(c => c.Contact_name == "Jan Peeters");
            Assert.Equal("Drivers (Delivery drivers)", jan.Contact_header);
            Assert.Equal("32470112233", jan.Contact_number);
            Assert.Equal("356938035643809", jan.Imei);
            Assert.Equal("D-017", jan.AsxDriverNr);

            // The added contact is written to the file with MakeXml while the gateway is up; the
            // gateway is then stopped, so the next load must come from the file.
            phonebook.ContactsCollection.Add(new Contacts { Contact_id = "1765400000", Contact_grid = "2", Contact_name = "Lotte Smet", Contact_number = "32476000001", Contact_header = "Office (Head office staff)", Recipient_color = "#FF00FF00" });
            phonebook.MakeXml();
            StopGateway();

            MakeTelephonebook again = new MakeTelephonebook(true);
            // The count includes the contact added above, read back from the file along with its
            // group header and color.
            Assert.Equal(7, again.ContactsCollection.Count);
            Contacts lotte = again.ContactsCollection.Single(c => c.Contact_id == "1765400000");
            Assert.Equal("Office (Head office staff)", lotte.Contact_header);
            Assert.Equal("#FF00FF00", lotte.Recipient_color);
        }

        [Fact]
        public void QueueKeepsOneActionPerChange()
        {
            // a new contact deleted before a sync leaves nothing
            Telephone_sync.Add("Lotte", "32476000001", "2", "1765400000", "1765400001", "Office", "", "#FFEEEEEE", "", "", "");
            // Delete and Update find the queued add by the fifth argument given to Add.
            Telephone_sync.Delete("1765400001");
            Assert.Equal(0, Telephone_sync.SyncerCount);

            // an edit of a new contact stays its one add_contact, with the new values
            Telephone_sync.Add("Lotte", "32476000001", "2", "1765400000", "1765400002", "Office", "", "#FFEEEEEE", "", "", "");
            Telephone_sync.Update("Lotte Smet", "32476000002", "1765400002", "1", "1765400010", "Drivers", "", "#FF112233", "", "", "");
            XmlNode add = Assert.Single(Queued().Cast<XmlNode>());
            Assert.Equal("add_contact", add.Attributes["name"].Value);
            Assert.Equal("Lotte Smet", add["contact_name"].InnerText);
            Assert.Equal("32476000002", add["contact_number"].InnerText);
            // The color is expected without its first two hex digits: #FF112233 becomes #112233.
            Assert.Equal("#112233", add["recipient_color"].InnerText);

            // an edit of a new group changes its add_group
            Telephone_sync.NewGroup("1765400003", "Team", "night", "1765400003");
            Telephone_sync.EditGroup("1765400003", "Crew", "day");
            XmlNode group = Queued().Cast<XmlNode>().Single(a => a.Attributes["name"].Value == "add_group");
            Assert.Equal("Crew", group["contact_grname"].InnerText);
            Assert.Equal("day", group["contact_grdesc"].InnerText);

            // a note added and deleted before a sync leaves nothing
            Telephone_sync.AddNote("1765400004", "11", "call back");
            Telephone_sync.DeleteNote("11", "1765400004");
            // Two actions remain, the add_contact and the add_group, because the note's add and
            // delete cancel out.
            Assert.Equal(2, Telephone_sync.SyncerCount);
        }

        [Fact]
        public void DeletesOfServerItemsAreQueuedEvenWithOtherChangesPending()
        {
            Telephone_sync.AddNote("1765400004", "11", "call back");
            // Contact 11 is the one the queued note belongs to.
            Telephone_sync.Delete("11");

            Telephone_sync.Add("Lotte", "32476000001", "2", "1765400000", "1765400001", "Office", "", "#FFEEEEEE", "", "", "");
            Telephone_sync.DeleteGroup("2");

            // Only the two deletes are expected: the queued note for contact 11 and the new
            // contact in group 2 leave no action of their own.
            Assert.Equal(new[] { "delete_contact", "delete_group" }, Queued().Cast<XmlNode>().Select(a => a.Attributes["name"].Value));
        }
    }
}
