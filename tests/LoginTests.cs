/*
 * Checks the login call that returns the account's keywords and fills its rights into Settings,
 * and the server's message for a wrong password. It also checks the saved-login file round trip
 * through Settings.reset and the number normalising that uses the country code set in GatewayTest.
 */
using EvdaTia;
using Xunit;

namespace EvdaTia.Tests
{
    public class LoginTests : GatewayTest
    {
        [Fact]
        public void GoodLoginGivesTheAccountsKeywordsAndRights()
        {
            MakeKeyWords check = new MakeKeyWords();

            Assert.Equal("10", check.Status);
            // Each keyword header is expected as the text, the type in brackets and the number
            // with a plus sign.
            Assert.Collection(check.keyWordsCollection,
                k => Assert.Equal("INFO (SMS) <+3212345>", k.keywordHeader),
                k => Assert.Equal("QLX (MSG) <+3212346>", k.keywordHeader));
            Assert.Equal(7, Settings.TrackId);
            Assert.Equal(0, Settings.IsTS);
            Assert.Equal(1, Settings.IsTasks);
        }

        [Fact]
        public void WrongPasswordGivesTheServersMessage()
        {
            Settings.Pass = "wrong";

            MakeKeyWords check = new MakeKeyWords();

            Assert.NotEqual("10", check.Status);
            Assert.Equal("Wrong login or password.", check.Message);
        }

        [Fact]
        public void SavedLoginIsReadBackAtTheNextStart()
        {
            // The folder from GatewayTest starts empty, so there is no saved login to read yet.
            Assert.False(new XmlSaveLogin().Read());

            Settings.Origin = "0470112233";
            Settings.AutoSync = true;
            Settings.SyncTime = 30;
            Settings.RefreshTime = 300;
            new XmlSaveLogin().Write();
            // reset clears Settings, so the asserts below pass only if Read restores every value
            // from the file.
            Settings.reset();

            Assert.True(new XmlSaveLogin().Read());
            Assert.True(Settings.IsSaved);
            Assert.Equal("demo", Settings.Login);
            Assert.Equal("demo123", Settings.Pass);
            Assert.Equal("0470112233", Settings.Origin);
            Assert.True(Settings.AutoSync);
            Assert.Equal(30, Settings.SyncTime);
            Assert.Equal(300, Settings.RefreshTime);
        }

        [Fact]
        public void NumbersGetTheCountryCode()
        {
            // The leading 0 is replaced by the country code 32, and spaces, slashes, dots and the
            // plus sign are dropped; text with no digits gives an empty string.
            Assert.Equal("32470112233", XmlTelephonebook.ParseInteger("0470 11 22 33"));
            Assert.Equal("32470112233", XmlTelephonebook.ParseInteger("+32 470/11.22.33"));
            Assert.Equal("", XmlTelephonebook.ParseInteger("Jan"));
        }
    }
}
