/*
 * Checks that phonebook, fixed-message and inbox-setting changes queued through the static
 * Telephone_sync reach the gateway. Each test queues actions, runs the send worker through
 * SyncToServer, then inspects the queue count and the queued XML. Some tests also rebuild the
 * phonebook, fixed messages or inbox settings after deleting their local files, and compare the
 * rebuilt values with what was sent.
 */
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using EvdaTia;
using Xunit;

namespace EvdaTia.Tests
{
    public class SyncTests : GatewayTest
    {
        [Fact]
        public void QueuedChangesReachTheGateway()
        {
            new MakeTelephonebook(true);
            Telephone_sync.NewGroup("1765400001", "Night shift", "drivers at night", "1765400001");
            Telephone_sync.Add("Lotte Smet", "32476000001", "1765400001", "1765400002", "1765400002", "Night shift", "", "#FF00FF00", "", "", "");
            Telephone_sync.AddNote("1765400003", "1765400002", "new driver");
            Telephone_sync.Update("Marc Dubois", "32472334455", "13", "1", "1765400004", "Drivers", "", "#FF123456", "", "", "");
            Telephone_sync.DeleteNote("11", "21");
            Telephone_sync.AddFixed("1765400005", "On my way.", "EN", "1765400005");
            Telephone_sync.SetAutoResponder(true, "Closed today.");

            SyncToServer();

            // A sync in which every queued action succeeds leaves the queue empty.
            Assert.Equal(0, Telephone_sync.SyncerCount);
            // The local phonebook file is deleted before MakeTelephonebook(true) runs again, so
            // the assertions below read the rebuilt collection.
            System.IO.File.Delete(Settings.FileNameTelephonebook);
            MakeTelephonebook phonebook = new MakeTelephonebook(true);
            Contacts lotte = phonebook.ContactsCollection.Single(c => c.Contact_name == "Lotte Smet");
            // The header joins the group name and its description as "name (description)", here
            // "Night shift" and "drivers at night".
            Assert.Equal("Night shift (drivers at night)", lotte.Contact_header);
            // The id queued for the new contact was the 10-character "1765400002". A different
            // length shows that the contact now carries another id.
            Assert.NotEqual(10, lotte.Contact_id.Length);
            // The Update call passed an empty group description, yet the header shows "Delivery
            // drivers", so the description is not taken from the queued value.
            Assert.Equal("Drivers (Delivery drivers)", phonebook.ContactsCollection.Single(c => c.Contact_name == "Marc Dubois").Contact_header);
            System.IO.File.Delete(Settings.FileNameFixedmsg);
            Assert.Equal("On my way.", new MakeFixed(true).FixedCollection.Last().Fixed_msg);
            Assert.True(new MakeInboxSettings(true).InboxSettings.IsAutoRespond);
        }

        [Fact]
        public void GroupEditBesideAQueuedNewContactReachesTheGateway()
        {
            new MakeTelephonebook(true);
            Telephone_sync.Add("Lien Goossens", "32476000002", "2", "1765400001", "1765400001", "Office", "Head office staff", "#FF00FF00", "", "", "");
            // The edit targets group "2", the same group the queued new contact belongs to. The
            // expected header carries the edited name and description rather than those given to
            // Add.
            Telephone_sync.EditGroup("2", "Office team", "Head office and reception");
            SyncToServer();

            System.IO.File.Delete(Settings.FileNameTelephonebook);
            MakeTelephonebook phonebook = new MakeTelephonebook(true);
            Assert.Equal("Office team (Head office and reception)", phonebook.ContactsCollection.Single(c => c.Contact_name == "Lien Goossens").Contact_header);
        }

        [Fact]
        public void FailedNewContactLeavesTheNextActionsAsQueued()
        {
            // Group "99" named "Gone" is expected to make this add fail at the gateway.
            Telephone_sync.Add("Lotte Smet", "32476000001", "99", "1765400001", "1765400001", "Gone", "Old drivers", "#FF00FF00", "", "", "");
            Telephone_sync.AddNote("1765400002", "1765400001", "new driver");
            Telephone_sync.Update("Marc Dubois", "32472334455", "13", "1", "1765400003", "Drivers", "Delivery drivers", "#FF123456", "", "", "");
            // Each queued action keeps its own contact_grdesc node, in the order the actions were
            // queued.
            Assert.Equal(new[] { "Old drivers", "Delivery drivers" }, Telephone_sync.doc.SelectNodes("/syncer/action/contact_grdesc").Cast<System.Xml.XmlNode>().Select(n => n.InnerText));
            SyncToServer();

            // Of the three queued actions, two stay in the queue after the failed add.
            Assert.Equal(2, Telephone_sync.SyncerCount);
            // The note still points at "1765400001", the id the failed contact was queued with.
            Assert.Equal("1765400001", Telephone_sync.doc.SelectSingleNode("/syncer/action[@name='add_note']/contact_id").InnerText);
        }

        // Telephonebook_send's worker (its constructor and Start name the main window)
        private static void SyncToServer()
        {
            // GetUninitializedObject creates the instance without running any constructor, so all
            // its fields hold default values.
            object send = RuntimeHelpers.GetUninitializedObject(typeof(Telephonebook_send));
            // GetAttribs is private, hence the NonPublic | Instance lookup; it is invoked with no
            // arguments.
            typeof(Telephonebook_send).GetMethod("GetAttribs", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(send, null);
        }
    }
}
