/*
 * Checks how fixed messages and the auto-responder settings are fetched from the gateway, cached
 * in their local files and read back when the gateway is down. It also checks how changes to them
 * are folded into the sync queue held in Telephone_sync.doc, and the per-month balance totals.
 * StopGateway is called partway through a test, so any constructor after it can only use the local
 * files.
 */
using System.IO;
using System.Linq;
using System.Xml;
using EvdaTia;
using Xunit;

namespace EvdaTia.Tests
{
    public class FixedTests : GatewayTest
    {
        /// <summary>
        /// Gives the queued actions as an array so the tests can apply Assert.Single and
        /// Assert.Empty to them.
        /// </summary>
        private static XmlNode[] Queued()
        {
            return Telephone_sync.doc.SelectNodes("/syncer/action").Cast<XmlNode>().ToArray();
        }

        [Fact]
        public void FixedMessagesAreDownloadedThenReadFromTheirFile()
        {
            MakeFixed fixedMessages = new MakeFixed(true);

            Assert.True(File.Exists(Settings.FileNameFixedmsg));
            Assert.Equal(new[] { "31", "32", "33" }, fixedMessages.FixedCollection.Select(f => f.Fixed_id));
            Assert.Equal("FR: Je vous rappelle dès que possible.", fixedMessages.FixedCollection[1].Fixed_header);

            // a corrupt file is downloaded again, and its messages are listed once
            File.WriteAllText(Settings.FileNameFixedmsg, "<response>");
            Assert.Equal(3, new MakeFixed(true).FixedCollection.Count);

            StopGateway();
            // With the gateway stopped, the languages can only come from the file written by the
            // calls above.
            Assert.Equal(new[] { "NL", "FR", "EN" }, new MakeFixed(true).FixedCollection.Select(f => f.Fixed_lng));

            // offline without a file: an empty list
            File.Delete(Settings.FileNameFixedmsg);
            Assert.Empty(new MakeFixed(true).FixedCollection);
        }

        [Fact]
        public void QueuedFixedMessageIsChangedOrDropped()
        {
            Telephone_sync.AddFixed("1765400000", "See you", "EN", "1765400000");
            // EditFixed with the same first argument is expected to rewrite the queued add_fixed,
            // not to queue a second action.
            Telephone_sync.EditFixed("1765400000", "See you soon", "EN", "1765400001");
            XmlNode add = Assert.Single(Queued());
            Assert.Equal("add_fixed", add.Attributes["name"].Value);
            Assert.Equal("See you soon", add["fixed_msg"].InnerText);

            // Deleting a fixed message that exists only as a queued add removes that add, so
            // nothing is left to send.
            Telephone_sync.DeleteFixed("1765400000");
            Assert.Empty(Queued());

            // a fixed message of the server: its edit is replaced by the delete
            Telephone_sync.EditFixed("31", "Ik bel terug.", "NL", "1765400002");
            Telephone_sync.DeleteFixed("31");
            XmlNode delete = Assert.Single(Queued());
            Assert.Equal("delete_fixed", delete.Attributes["name"].Value);
            Assert.Equal("31", delete["fixed_id"].InnerText);
        }

        [Fact]
        public void AutoResponderIsReadAndOneChangeQueued()
        {
            MakeInboxSettings inbox = new MakeInboxSettings(true);
            Assert.False(inbox.InboxSettings.IsAutoRespond);
            Assert.StartsWith("Thanks for your message.", inbox.InboxSettings.AutoRespondMessage);

            Telephone_sync.SetAutoResponder(true, "Closed today.");
            // Two changes in a row are expected to leave one update_autoresp holding the later
            // values, with false written as 0.
            Telephone_sync.SetAutoResponder(false, "Back tomorrow.");
            XmlNode update = Assert.Single(Queued());
            Assert.Equal("update_autoresp", update.Attributes["name"].Value);
            Assert.Equal("0", update["autoresp_act"].InnerText);
            Assert.Equal("Back tomorrow.", update["autoresp_desc"].InnerText);

            // offline without a file: no settings
            StopGateway();
            File.Delete(Settings.FileNameInboxSettings);
            // Null, not an empty string, is expected when neither the gateway nor the file can
            // supply the message.
            Assert.Null(new MakeInboxSettings(true).InboxSettings.AutoRespondMessage);
        }

        [Fact]
        public void BalanceCountsCreditsAndMessagesPerMonth()
        {
            // The totals are summed over every month in the collection, so they compare against
            // the account as a whole.
            MakeChart chart = new MakeChart();

            Assert.NotEmpty(chart.ChartCollection);
            Assert.Equal(6.0, chart.ChartCollection.Sum(m => m.Credits));
            Assert.Equal(8, chart.ChartCollection.Sum(m => m.Received));
            Assert.Equal(5, chart.ChartCollection.Sum(m => m.Send));
        }
    }
}
