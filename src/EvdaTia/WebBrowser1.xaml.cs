/*
 * Looks up the number's last address in the currently loaded conversation list. If one is found,
 * it opens an OpenStreetMap search for it in the browser control. Otherwise it hides the browser
 * and shows a message naming the contact. The lookup reads App.mc, so a conversation list must
 * exist before this window is opened.
 */
using System;
using System.Linq;
using System.Windows;

namespace EvdaTia
{
    /// <summary>
    /// A contact's last known address (given by the gateway with its conversations) on a map.
    /// </summary>
    public partial class WebBrowser1 : Window
    {
        public WebBrowser1(string number, string name)
        {
            InitializeComponent();
            Title = name;

            string address = LastAddress(number);
            if (address == "")
            {
                lblAddress.Content = "No known address for " + name + " <+" + number + ">.";
                browser.Visibility = Visibility.Collapsed;
            }
            else
            {
                lblAddress.Content = address;
                browser.Navigate(new Uri(MapUrl(address)));
            }
        }

        private static string LastAddress(string number)
        {
            // Takes the first conversation in collection order that has this number and a
            // non-empty address. Numbers must match exactly as stored.
            Conversation conversation = App.mc.ConversationCollection.FirstOrDefault(c => c.Number == number && !string.IsNullOrEmpty(c.LastAddress));
            return conversation == null ? "" : conversation.LastAddress;
        }

        public static string MapUrl(string address)
        {
            // Also used by BrisanexMap. EscapeDataString turns, for example, "Main St 1" into
            // "Main%20St%201".
            return "https://www.openstreetmap.org/search?query=" + Uri.EscapeDataString(address);
        }
    }
}
