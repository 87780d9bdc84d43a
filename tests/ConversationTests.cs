/*
 * Checks the conversation list built from the gateway's messages. One test checks how each
 * conversation takes its recipient text, color and last address from the phonebook through Join.
 * The other checks how a sent reply shows in one number's conversation. Each test runs against the
 * fresh gateway and empty local folder that GatewayTest sets up.
 */
using System.Linq;
using System.Xml;
using EvdaTia;
using Xunit;

namespace EvdaTia.Tests
{
    public class ConversationTests : GatewayTest
    {
        [Fact]
        public void ConversationsAreJoinedWithThePhonebook()
        {
            MakeTelephonebook phonebook = new MakeTelephonebook(true);
            MakeConversation conversations = new MakeConversation(true, "", "");
            // Join is called after both objects were filled from the gateway; the asserts below
            // expect a number that is in no contact to keep the bare number as its Recipient.
            conversations.Join(phonebook);

            Conversation jan = conversations.ConversationCollection.First(c => c.Number == "32470112233");
            Assert.Equal("Jan Peeters - Drivers <+32470112233>", jan.Recipient);
            Assert.Equal("#1E88E5", jan.Recipient_color);
            Assert.Equal("Grote Markt 1, 1000 Brussel, Belgium", jan.LastAddress);
            Assert.Equal("32476998877", conversations.ConversationCollection.Single(c => c.Number == "32476998877").Recipient);
            Assert.Equal(4, conversations.ConversationCollection.Count(c => c.Readen == "0"));

            // a change of the contact still queued for the sync shows
            Telephone_sync.Update("Jan P.", "32470112233", "11", "1", "1765400000", "Drivers", "", "#FF00FF00", "1", "4821", "D-017");
            // Join is called again so that the queued Update, not yet sent to the gateway, is
            // picked up; the expected Recipient takes the new name and keeps the group name.
            conversations.Join(phonebook);
            Assert.Equal("Jan P. - Drivers <+32470112233>", conversations.ConversationCollection.First(c => c.Number == "32470112233").Recipient);
        }

        [Fact]
        public void SentMessageShowsInTheNumbersConversation()
        {
            // Send talks to the gateway at once, so the conversation read next already holds the
            // reply; resultcode 10 is the value the test expects back.
            XmlDocument answer = MakeConversation.Send("32476998877", "Yes, how can we help?");

            Assert.Equal("10", answer.SelectSingleNode("response/status/resultcode").InnerText);
            MakeConversation conversation = new MakeConversation(false, "", "32476998877");
            Assert.All(conversation.ConversationCollection, c => Assert.Equal("32476998877", c.Number));
            // The newer out message is expected ahead of the earlier in message, and that in
            // message is expected to end up marked as both read and replied.
            Assert.Equal(new[] { "out", "in" }, conversation.ConversationCollection.Select(c => c.SmsType));
            Assert.Equal("Yes, how can we help?", conversation.ConversationCollection[0].Message);
            // CheckString is expected to undo one level of &amp; escaping and leave the inner
            // &quot; as it is.
            Assert.Equal("Say &quot;hi&quot;", HtmlSwitch.CheckString("Say &amp;quot;hi&amp;quot;"));
            Assert.Equal("1", conversation.ConversationCollection[1].Readen);
            Assert.Equal("1", conversation.ConversationCollection[1].Replied);
        }
    }
}
